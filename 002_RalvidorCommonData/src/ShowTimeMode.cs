/*
 * Two time display modes: Edge is 0 and Interval is 1.
 */
namespace Ralvidor.CommonData
{
	public enum ShowTimeMode
	{
		Edge											= 0,
		Interval										= 1,
	}
}
