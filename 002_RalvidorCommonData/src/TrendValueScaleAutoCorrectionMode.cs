/*
 * Scale auto-correction modes numbered 0 to 2, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendValueScaleAutoCorrectionMode
	{
		None											= 0,
		MinMax											= 1,
		Variation										= 2,
	}
}
