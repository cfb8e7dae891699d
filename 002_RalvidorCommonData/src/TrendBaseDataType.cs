/*
 * Trend data type codes, not independent bits, with each group filling one hex field. For example,
 * HR 0x30000 equals SleepStages plus BodyPos numerically, so values are compared by equality.
 */
namespace Ralvidor.CommonData
{
	public enum TrendBaseDataType : uint
	{
		None											= 0x00000000,
		SleepStages										= 0x00010000,
		BodyPos											= 0x00020000,
		HR												= 0x00030000,
		Spikes											= 0x00040000,
		DataEvents										= 0x00050000,
		Saturation										= 0x00100000,
		Pulse											= 0x00200000,
		Chaser											= 0x00300000,
		Impedance										= 0x00400000,
		BioFeedBack										= 0x00500000,
		DC												= 0x00600000,
		Battery											= 0x00700000,
		BioFeedBackTotal								= 0x00A00000,
		AmpChase										= 0x00E00000,
		Random											= 0x00F00000,
		/// <summary>
		/// From here on the codes use the top byte, running from 0x01000000 to 0x09000000.
		/// </summary>
		Shredder										= 0x01000000,
		Envelope										= 0x02000000,
		Slicer											= 0x03000000,
		FFTEx											= 0x04000000,
		Bands											= 0x05000000,
		AEEG											= 0x06000000,
		Expressions										= 0x07000000,
		HystoBands										= 0x08000000,
		FFTCore											= 0x09000000,
		/// <summary>
		/// Unknown is bit 31 alone, and All sets every bit.
		/// </summary>
		Unknown											= 0x80000000,
		All												= 0xFFFFFFFF,
	}
}
