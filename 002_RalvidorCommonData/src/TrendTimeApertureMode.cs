/*
 * Byte-sized aperture modes. None is 0xFF and sets every bit, so it also passes a FactorMask test.
 */
namespace Ralvidor.CommonData
{
	public enum TrendTimeApertureMode : byte
	{
		Sweep											= 0x1,
		Factor											= 0x20,
		AEEGFactor										= 0x40,

		FactorMask										= 0xF0,

		None											= 0xff,
	}
}
