/*
 * Identifiers of session information fields as plain codes, consecutive from 0 to 28 with no gaps,
 * so each field has exactly one number.
 */
namespace Ralvidor.CommonData
{
	public enum SessionInfoFieldID
	{
		ChannelCount									= 0,
		TotalTicks										= 1,
		TotalTime										= 2,
		TargetTime										= 3,
		BytesPersSample									= 4,
		BitsPersSample									= 5,
		UnitsPerSample									= 6,
		InputRange										= 7,
		ReferentOperationMode							= 8,
		ChannelUIDS										= 9,
		SamplingFrequency								= 10,
		ElectrodesType									= 11,
		InfoValue_ImpedanceData							= 12,
		InfoValue_DCData								= 13,
		InfoValue_Battery								= 14,
		DataCompression									= 15,
		AccelerometerChannel_							= 16,
		Errors											= 17,
		OriginalMontageName								= 18,
		CommutationName									= 19,

		/// <summary>
		/// Codes 20 to 28 are set apart from the first group by a blank line but continue the same
		/// numbering without a gap.
		/// </summary>
		RegisterTime									= 20,
		LastOpenTime									= 21,
		RecordStartTime									= 22,
		RecordStopTime									= 23,
		RecordStopCause									= 24,
		ActualFileLocation								= 25,
		ApplicationVersion								= 26,
		SessionName										= 27,
		MediaTracks										= 28,
	}
}
