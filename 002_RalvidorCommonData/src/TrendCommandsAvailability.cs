/*
 * Flags for trend command availability, one bit each and combinable, with the colour selectors in
 * bits 16 to 19.
 */
namespace Ralvidor.CommonData
{
	public enum TrendCommandsAvailability : uint
	{
		None											= 0x00000000,
		ChannelSelect									= 0x00000001,

		/// <summary>
		/// Bit 0x2, between ChannelSelect and GradientScaleSelect, is not named by any member.
		/// </summary>
		GradientScaleSelect								= 0x00000004,
		BandSelect										= 0x00000008,

		ScaleControl1									= 0x00000010,
		ScaleControl2									= 0x00000020,
		WidenessControl									= 0x00000040,
		PowerAmpControl									= 0x00000080,
		NormalizationControl							= 0x00000100,

		ColorForeSelect									= 0x00010000,
		ColorBackSelect									= 0x00020000,
		ColorGridSelect									= 0x00040000,
		ColorSecondarySelect							= 0x00080000,
		/// <summary>
		/// Names the trend catalogue uses for the controls above.
		/// </summary>
		Bands											= BandSelect,
		MouseWheel_ChgScale1							= ScaleControl1,
		MouseWheel_ChgScale2							= ScaleControl2,
		AllowValueMode									= PowerAmpControl,

		/// <summary>
		/// These four take bits 0x200 to 0x1000, which lie between NormalizationControl and the
		/// colour bits.
		/// </summary>
		ExtendedSet										= 0x00000200,
		ImpedanceEdgeSelect								= 0x00000400,
		Tokenizer										= 0x00000800,
		Expressions										= 0x00001000,
	}
}
