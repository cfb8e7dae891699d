/*
 * Two scale kinds; Standard is 0 and is therefore the default value.
 */
namespace Ralvidor.CommonData
{
	public enum GradientScaleType
	{
		Standard,
		Impedance
	}
}
