/*
 * Window description flags in bits 1 to 5, with bit 0 unnamed and All setting every bit.
 */
namespace Ralvidor.CommonData
{
	public enum WindowDescriptionParameters : uint
	{
		ViewMode										= 0x00000002,
		RangeMode										= 0x00000004,
		ValueMode										= 0x00000008,
		NormalizationMode								= 0x00000010,
		AsymmetryMode									= 0x00000020,

		All												= 0xFFFFFFFF,
	}
}
