/*
 * Trend request targets numbered 0 to 6. ExceptSelected and ExceptPointed are Selected and Pointed
 * plus 4.
 */
namespace Ralvidor.CommonData
{
	public enum TrendRequestMode
	{
		DoesNotMatter									= 0,

		Selected										= 1,
		Pointed											= 2,
		Exact											= 3,

		All												= 4,
		ExceptSelected									= 5,
		ExceptPointed									= 6,
	}
}
