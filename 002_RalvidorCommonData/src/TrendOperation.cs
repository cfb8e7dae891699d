/*
 * Trend operation codes, not bits, so they are compared by equality. For example, PublishToFile
 * 0x300000 equals the Clipboard and Conclusion codes combined.
 */
namespace Ralvidor.CommonData
{
	public enum TrendOperation
	{
		MoveToBeginSingle								= 0x00000001,
		MoveToEndSingle									= 0x00000002,
		MoveUp											= 0x00000003,
		MoveDown										= 0x00000004,
		Properties										= 0x00000005,
		Add												= 0x00000008,
		AddClone										= 0x00000009,
		Clone											= 0x00000010,
		Remove											= 0x00000020,
		/// <summary>
		/// The six Gain operations share the marker bit 0x10000000 above their codes 0x40 to 0x90,
		/// so that bit alone picks them out.
		/// </summary>
		Gain1UpSingle									= 0x10000000 + 0x00000040,
		Gain1DownSingle									= 0x10000000 + 0x00000050,
		Gain1ResetSingle								= 0x10000000 + 0x00000060,
		Gain2UpSingle									= 0x10000000 + 0x00000070,
		Gain2DownSingle									= 0x10000000 + 0x00000080,
		Gain2ResetSingle								= 0x10000000 + 0x00000090,
		Recalculate										= 0x00001000,
		OccurrencesRebuild								= 0x00004000,
		OccurrencesClear								= 0x00005000,
		PublishToClipboard								= 0x00100000,
		PublishToConclusion								= 0x00200000,
		PublishToFile									= 0x00300000,
	}
}
