/*
 * Four sleep stage search directions numbered 0 to 3, with Current as 0.
 */
namespace Ralvidor.CommonData
{
	public enum SleepStageLocateOptions
	{
		Current											= 0,
		Next											= 1,
		Previous										= 2,
		Ahead											= 3,
	}
}
