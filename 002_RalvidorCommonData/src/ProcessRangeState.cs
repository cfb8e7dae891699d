/*
 * Sequential values from 0, so OK is the default value.
 */
namespace Ralvidor.CommonData
{
	public enum ProcessRangeState
	{
		OK,
		None,
		Singular,
		Coincide,
		Swallowed,
	}
}
