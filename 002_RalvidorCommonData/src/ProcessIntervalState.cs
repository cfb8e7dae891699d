/*
 * Outcomes of an interval check numbered 0 to 4, with OK as 0 and therefore the default.
 */
namespace Ralvidor.CommonData
{
	public enum ProcessIntervalState
	{
		OK												= 0,
		None											= 1,
		Singular										= 2,
		Coincide										= 3,
		Swallowed										= 4,
	}
}
