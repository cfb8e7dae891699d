/*
 * Video layout modes numbered 0 to 3, with Auto as 0 and the default.
 */
namespace Ralvidor.CommonData
{
	public enum VideoLayoutMode
	{
		Auto											= 0,
		SplitVertically									= 1,
		SplitHorizontally								= 2,
		SideBySide										= 3,
	}
}
