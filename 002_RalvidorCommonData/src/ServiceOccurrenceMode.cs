/*
 * Service occurrence flags in bits 0 to 3, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum ServiceOccurrenceMode
	{
		None		= 0,
		WaveScan	= 1,
		MeasureInterval = 2,
		Comb		= 4,
		SelectedInterval = 8,
	}
}
