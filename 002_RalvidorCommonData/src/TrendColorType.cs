/*
 * Trend color roles numbered 0 to 4, with Unknown as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendColorType
	{
		Unknown											= 0,
		Fore											= 1,
		Back											= 2,
		Grid											= 3,
		Secondary										= 4,
	}
}
