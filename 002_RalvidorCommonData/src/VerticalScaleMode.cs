/*
 * Vertical scale modes: plain codes 0 to 3 and logarithmic codes 10 and 11.
 */
namespace Ralvidor.CommonData
{
	public enum VerticalScaleMode : uint
	{
		None											= 0x00000000,
		FixedLevels										= 0x00000001,
		SingleBase										= 0x00000002,
		DoubleBase										= 0x00000003,

		Log10											= 10,
		Log10Split										= 11,
	}
}
