/*
 * Script command identifiers as consecutive plain codes 0 to 17, not bits, so each command is
 * compared by equality; None is 0.
 */
namespace Ralvidor.CommonData
{
	public enum ScriptCommandID
	{
		None											= 0,
		Wait											= 1,
		InputEEGStart									= 2,
		InputITStart									= 3,
		InputTSStart									= 4,
		Stop											= 5,
		RecordSwitch									= 6,
		ReadFile										= 7,
		WriteFile										= 8,
		ReadMemory										= 9,
		WriteMemory										= 10,
		FitOffset										= 11,
		FitGain											= 12,
		FitITGain										= 13,
		FitTS											= 14,
		Deselect										= 15,
		Select											= 16,
		Apply											= 17,
	}
}
