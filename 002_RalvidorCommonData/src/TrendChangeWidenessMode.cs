/*
 * Four ways to change trend wideness, numbered 0 to 3, with ResetValue as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendChangeWidenessMode
	{
		ResetValue										= 0,
		ChangeValue										= 1,
		SetExactValue									= 2,
		SetPercentValue									= 3,
	}
}
