/*
 * Export flags, mostly one bit each. Auto 0x11 is View plus Text, WinEEG 0xF0 is Text, Binary, EDF
 * and BrainLoc together, and WinHRV adds bit 0x04 to WinEEG.
 */
namespace Ralvidor.CommonData
{
	public enum SimpleExportMode
	{
		Auto											= 0x0011,
		View											= 0x0001,
		Input											= 0x0002,
		Text											= 0x0010,
		Binary											= 0x0020,
		EDF												= 0x0040,
		BrainLoc										= 0x0080,
		WinEEG											= 0x00F0,
		WinHRV											= 0x00F4,
		ProcessByChannels								= 0x0100,
		ProcessByTicks									= 0x0200,
		Hidden											= 0x0400,
		Output											= 0x0800,
		Intervals										= 0x1000,
		Time											= 0x2000,
		Channels										= 0x4000,
		ExcludeBaseLine									= 0x8000,
		IncludeSignalBaseLine							= 0x10000,
		Raw												= 0x20000,
	}
}
