/*
 * Three time reference modes numbered 0 to 2, with Absolute as the default.
 */
namespace Ralvidor.CommonData
{
	public enum TimeMode
	{
		Absolute										= 0,
		ZeroTime										= 1,
		ProbeTime										= 2,
	}
}
