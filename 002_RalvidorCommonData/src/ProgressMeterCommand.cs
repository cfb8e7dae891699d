/*
 * Declares the handler delegate for progress-meter events and the meter commands. The commands are
 * numbered 0 to 9, so a default value is Nop.
 */
namespace Ralvidor.CommonData
{
	public delegate void ProgressMeterEventHandler(object sender, ProgressMeterCommandEventArgs e);

	public enum ProgressMeterCommand
	{
		Nop												= 0,
		SetValueMax										= 1,
		SetValueMin										= 2,
		SetValue										= 3,
		Advance											= 4,
		Reset											= 5,
		SetText											= 6,
		SetTextAsFileName								= 7,
		Complete										= 8,
		Hide											= 9,
	}
}
