/*
 * Statistics update levels numbered 0 to 2, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum UpdateStatsMode
	{
		None											= 0,
		Basic											= 1,
		Extended										= 2,
	}
}
