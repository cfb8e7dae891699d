/*
 * Speed permission bits. AllowedMask 0x0F spans the Factor and Sweep bits, BothAllowed and Default
 * are both 0x03, and the remaining bits lie above the mask.
 */
namespace Ralvidor.CommonData
{
	public enum SpeedModePermissions : byte
	{
		FactorAllowed									= 0x01,
		SweepAllowed									= 0x02,
		AllowedMask										= 0x0F,
		BothAllowed										= SweepAllowed | FactorAllowed,

		SweepCustomAllowed								= 0x10,
		Sweep10Allowed									= 0x20,

		SweepSnappped									= 0x80,

		Default											= BothAllowed,
	}
}
