/*
 * Vertical scale interaction choices 1 and 2, with Both as 3, their union.
 */
namespace Ralvidor.CommonData
{
	public enum VerticalScaleInteractionMode
	{
		Sensitivity_Value_Per_cm						=1,
		Sensitivity_Value_Per_mm						=2,
		Both											=3,
	}
}
