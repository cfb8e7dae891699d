/*
 * Byte-sized band requirements: bits 0 and 1 apply to a bank, and bit 4 to a filler.
 */
namespace Ralvidor.CommonData
{
	public enum RequiredBandsMode : byte
	{
		None											= 0,

		BandSetForBank									= 1 << 0,
		ExpressionForBank								= 1 << 1,

		BandSetForFiller								= 1 << 4,
	}
}
