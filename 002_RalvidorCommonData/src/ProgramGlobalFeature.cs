/*
 * Program-wide features with consecutive values 0 to 9, so each has its own code and Protection is
 * the default.
 */
namespace Ralvidor.CommonData
{
	public enum ProgramGlobalFeature
	{
		Protection										= 0,
		Media											= 1,
		Libraries										= 2,
		Recents											= 3,
		DockLayout										= 4,
		ShortCuts										= 5,
		BackUp											= 6,
		Splash											= 7,
		PerformanceCounters								= 8,
		SystemLibrariesCheck							= 9,
	}
}
