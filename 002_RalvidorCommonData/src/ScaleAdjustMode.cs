/*
 * Four scale adjustment modes numbered 0 to 3, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum ScaleAdjustMode
	{
		None											= 0,
		Additive										= 1,
		Multiplicative									= 2,
		ReverseMultiplicative							= 3,
	}
}
