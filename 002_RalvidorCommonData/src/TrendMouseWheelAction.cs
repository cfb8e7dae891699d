/*
 * Mouse wheel actions numbered 0 to 2, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendMouseWheelAction
	{
		None											= 0,
		ChangeScale1									= 1,
		ChangeScale2									= 2,
	}
}
