/*
 * Three ways to handle zero values, numbered 0 to 2, with Valid as the default.
 */
namespace Ralvidor.CommonData
{
	public enum ZeroValueMode
	{
		Valid											= 0,
		Invalid											= 1,
		Ignore											= 2,
	}
}
