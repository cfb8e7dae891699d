/*
 * Info area modes: None is 0 and Value is 1.
 */
namespace Ralvidor.CommonData
{
	public enum TrendInfoAreaMode
	{
		None											= 0,
		Value											= 1,
	}
}
