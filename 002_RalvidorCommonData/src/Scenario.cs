/*
 * Sixteen-bit scenario kinds numbered 0 to 2, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum Scenario : ushort
	{
		None											= 0,
		UseTestTrials									= 1,
		Demonstration									= 2,
	}
}
