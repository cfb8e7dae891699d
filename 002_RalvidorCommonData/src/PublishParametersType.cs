/*
 * Publish parameter kinds. Each base kind is a single bit, and its Tables variant is that bit plus
 * TablesMask, which is bit 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishParametersType
	{
		None											= 0x00000000,

		InstantMeasures									= 0x00001000,
		InstantSpectum									= 0x00002000,
		InstantTopos									= 0x00004000,

		EEG												= 0x00010000,
		Dashboard										= 0x00020000,
		Measures										= 0x00040000,
		MeasuresTables									= 0x00040001,
		Mapping											= 0x00080000,
		Spectrum										= 0x00100000,
		SpectrumTables									= 0x00100001,
		Indices											= 0x00200000,
		IndicesTables									= 0x00200001,
		Coherence										= 0x00400000,
		CoherenceTables									= 0x00400001,
		Correlation										= 0x00800000,
		CorrelationTables								= 0x00800001,

		BiofeedbackReport								= 0x01000000,

		/// <summary>
		/// Clearing this bit turns a Tables variant back into its base kind. For example,
		/// SpectrumTables 0x00100001 becomes Spectrum 0x00100000.
		/// </summary>
		TablesMask										= 0x00000001,
	}
}
