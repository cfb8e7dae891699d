/*
 * Tip control modes numbered 0 to 2, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TipControlMode
	{
		None											= 0,
		Automatic										= 1,
		Manual											= 2,
	}
}
