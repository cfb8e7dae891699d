/*
 * Identifiers of trend adjustment groups numbered 0 to 5, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendAdjustGroupID
	{
		None											= 0,
		Impedance										= 1,
		DSA												= 2,
		DSA_Weighted									= 3,
		Slicer											= 4,
		DC												= 5,
	}
}
