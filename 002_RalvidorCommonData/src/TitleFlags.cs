/*
 * Byte-sized title flags in bits 0, 1, 4, 5 and 7, which can be combined.
 */
namespace Ralvidor.CommonData
{
	public enum TitleFlags : byte
	{
		FullTitle										= 0x01,
		CompactTitle									= 0x02,
		Description										= 0x10,
		MeasureUnits									= 0x20,

		Split											= 0x80,
	}
}
