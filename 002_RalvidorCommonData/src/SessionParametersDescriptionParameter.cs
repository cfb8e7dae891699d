/*
 * Session parameter flags. Filters 0xF0 holds the three filter bits plus the unnamed 0x80, while
 * BandFilter 0x100 lies outside it.
 */
namespace Ralvidor.CommonData
{
	public enum SessionParametersDescriptionParameter : uint
	{
		None											= 0x00000000,

		Gain											= 0x00000001,
		Speed											= 0x00000002,

		LowFilter										= 0x00000010,
		HighFilter										= 0x00000020,
		NotchFilter										= 0x00000040,
		Filters											= 0x000000F0,

		BandFilter										= 0x00000100,

		All												= 0xFFFFFFFF,
	}
}
