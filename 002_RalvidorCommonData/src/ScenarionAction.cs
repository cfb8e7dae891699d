/*
 * Three scenario actions numbered 0 to 2, with Auto as the default.
 */
namespace Ralvidor.CommonData
{
	public enum ScenarionAction
	{
		Auto											= 0,
		Manual											= 1,
		Request											= 2,
	}
}
