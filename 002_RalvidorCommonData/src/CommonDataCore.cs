namespace Ralvidor.CommonData
{
	/// <summary>
	/// Values are grouped in ranges: references and derived leads below 0x40, BIO from 0x40, REO
	/// from 0x5a, scalp electrodes from 0x80, service channels near 0xff, COMPLEX from 0x1f4 and
	/// markers near 0x3e7.
	/// </summary>
	public enum UID : int
	{
		RF		= 0x00,
		AV		= 0x01,
		AVL		= 0x02,
		AVR		= 0x03,
		AVW		= 0x04,
		N		= 0x07,
		N1		= 0x08,
		N2		= 0x09,
		A1		= 0x0A,
		A2		= 0x0B,
		AARF	= 0x0C, // RF = (A1 + A2)/2

		/// <summary>
		/// BIOnN is always BIOn + 0x10, for example BIO3 0x42 and BIO3N 0x52.
		/// </summary>
		BIO1	= 0x40,
		BIO2	= 0x41,
		BIO3	= 0x42,
		BIO4	= 0x43,
		BIO5	= 0x44,
		BIO6	= 0x45,
		BIO7	= 0x46,
		BIO8	= 0x47,

		BIO1N	= 0x50,
		BIO2N	= 0x51,
		BIO3N	= 0x52,
		BIO4N	= 0x53,
		BIO5N	= 0x54,
		BIO6N	= 0x55,
		BIO7N	= 0x56,
		BIO8N	= 0x57,

		REOB1	= 0x5a,
		REOB2	= 0x5b,
		REOB3	= 0x5c,
		REOB4	= 0x5d,
		REOB5	= 0x5e,
		REOB6	= 0x5f,
		REOB7	= 0x60,
		REOB8	= 0x61,

		REOD1	= 0x64,
		REOD2	= 0x65,
		REOD3	= 0x66,
		REOD4	= 0x67,
		REOD5	= 0x68,
		REOD6	= 0x69,
		REOD7	= 0x6a,
		REOD8	= 0x6b,

		CHR		= 0x6e,
		SAT		= 0x6f,

		/// <summary>
		/// The scalp electrodes run without gaps from 0x80 to 0xBF, so a range check on these two
		/// ends covers all of them.
		/// </summary>
		FP1		= 0x80,
		FP2		= 0x81,
		F7		= 0x82,
		F3		= 0x83,
		FZ		= 0x84,
		F4		= 0x85,
		F8		= 0x86,
		T3		= 0x87,
		C3		= 0x88,
		CZ		= 0x89,
		C4		= 0x8A,
		T4		= 0x8B,
		T5		= 0x8C,
		P3		= 0x8D,
		PZ		= 0x8E,
		P4		= 0x8F,
		T6		= 0x90,
		O1		= 0x91,
		O2		= 0x92,
		FPZ		= 0x93,
		OZ		= 0x94,
		PG1		= 0x95,
		PG2		= 0x96,
		NZ		= 0x97,
		FT7		= 0x98,
		FC3		= 0x99,
		FCZ		= 0x9A,
		FC4		= 0x9B,
		FT8		= 0x9C,
		TP7		= 0x9D,
		CP3		= 0x9E,
		CPZ		= 0x9F,
		CP4		= 0xA0,
		TP8		= 0xA1,
		FC5		= 0xA2,
		FC6		= 0xA3,
		C5		= 0xA4,
		C1		= 0xA5,
		C2		= 0xA6,
		C6		= 0xA7,
		CP5		= 0xA8,
		CP1		= 0xA9,
		CP2		= 0xAA,
		CP6		= 0xAB,
		P5		= 0xAC,
		P1		= 0xAD,
		P2		= 0xAE,
		P6		= 0xAF,
		PO7		= 0xB0,
		PO3		= 0xB1,
		POZ		= 0xB2,
		PO4		= 0xB3,
		PO8		= 0xB4,
		AF7		= 0xB5,
		AF3		= 0xB6,
		AFZ		= 0xB7,
		AF4		= 0xB8,
		AF8		= 0xB9,
		F5		= 0xBA,
		F1		= 0xBB,
		F2		= 0xBC,
		F6		= 0xBD,
		FC1		= 0xBE,
		FC2		= 0xBF,

		EVENT	= 0xfa,
		INFO	= 0xfb,

		AADIFF	= 0xfd, // A1 - A2
		A1_ACT	= 0xfe,
		A2_ACT	= 0xff,

		/// <summary>
		/// COMPLEXn is always COMPLEX0 + n, so COMPLEX127 is 0x1f4 + 127 = 0x273.
		/// </summary>
		COMPLEX0		= 0x1f4,
		COMPLEX1		= 0x1f5,
		COMPLEX2		= 0x1f6,
		COMPLEX3		= 0x1f7,
		COMPLEX4		= 0x1f8,
		COMPLEX5		= 0x1f9,
		COMPLEX6		= 0x1fa,
		COMPLEX7		= 0x1fb,
		COMPLEX8		= 0x1fc,
		COMPLEX9		= 0x1fd,
		COMPLEX10		= 0x1fe,
		COMPLEX11		= 0x1ff,
		COMPLEX12		= 0x200,
		COMPLEX13		= 0x201,
		COMPLEX14		= 0x202,
		COMPLEX15		= 0x203,
		COMPLEX16		= 0x204,
		COMPLEX17		= 0x205,
		COMPLEX18		= 0x206,
		COMPLEX19		= 0x207,
		COMPLEX20		= 0x208,
		COMPLEX21		= 0x209,
		COMPLEX22		= 0x20a,
		COMPLEX23		= 0x20b,
		COMPLEX24		= 0x20c,
		COMPLEX25		= 0x20d,
		COMPLEX26		= 0x20e,
		COMPLEX27		= 0x20f,
		COMPLEX28		= 0x210,
		COMPLEX29		= 0x211,
		COMPLEX30		= 0x212,
		COMPLEX31		= 0x213,
		COMPLEX32		= 0x214,
		COMPLEX33		= 0x215,
		COMPLEX34		= 0x216,
		COMPLEX35		= 0x217,
		COMPLEX36		= 0x218,
		COMPLEX37		= 0x219,
		COMPLEX38		= 0x21a,
		COMPLEX39		= 0x21b,
		COMPLEX40		= 0x21c,
		COMPLEX41		= 0x21d,
		COMPLEX42		= 0x21e,
		COMPLEX43		= 0x21f,
		COMPLEX44		= 0x220,
		COMPLEX45		= 0x221,
		COMPLEX46		= 0x222,
		COMPLEX47		= 0x223,
		COMPLEX48		= 0x224,
		COMPLEX49		= 0x225,
		COMPLEX50		= 0x226,
		COMPLEX51		= 0x227,
		COMPLEX52		= 0x228,
		COMPLEX53		= 0x229,
		COMPLEX54		= 0x22a,
		COMPLEX55		= 0x22b,
		COMPLEX56		= 0x22c,
		COMPLEX57		= 0x22d,
		COMPLEX58		= 0x22e,
		COMPLEX59		= 0x22f,
		COMPLEX60		= 0x230,
		COMPLEX61		= 0x231,
		COMPLEX62		= 0x232,
		COMPLEX63		= 0x233,
		COMPLEX64		= 0x234,
		COMPLEX65		= 0x235,
		COMPLEX66		= 0x236,
		COMPLEX67		= 0x237,
		COMPLEX68		= 0x238,
		COMPLEX69		= 0x239,
		COMPLEX70		= 0x23a,
		COMPLEX71		= 0x23b,
		COMPLEX72		= 0x23c,
		COMPLEX73		= 0x23d,
		COMPLEX74		= 0x23e,
		COMPLEX75		= 0x23f,
		COMPLEX76		= 0x240,
		COMPLEX77		= 0x241,
		COMPLEX78		= 0x242,
		COMPLEX79		= 0x243,
		COMPLEX80		= 0x244,
		COMPLEX81		= 0x245,
		COMPLEX82		= 0x246,
		COMPLEX83		= 0x247,
		COMPLEX84		= 0x248,
		COMPLEX85		= 0x249,
		COMPLEX86		= 0x24a,
		COMPLEX87		= 0x24b,
		COMPLEX88		= 0x24c,
		COMPLEX89		= 0x24d,
		COMPLEX90		= 0x24e,
		COMPLEX91		= 0x24f,
		COMPLEX92		= 0x250,
		COMPLEX93		= 0x251,
		COMPLEX94		= 0x252,
		COMPLEX95		= 0x253,
		COMPLEX96		= 0x254,
		COMPLEX97		= 0x255,
		COMPLEX98		= 0x256,
		COMPLEX99		= 0x257,
		COMPLEX100		= 0x258,
		COMPLEX101		= 0x259,
		COMPLEX102		= 0x25a,
		COMPLEX103		= 0x25b,
		COMPLEX104		= 0x25c,
		COMPLEX105		= 0x25d,
		COMPLEX106		= 0x25e,
		COMPLEX107		= 0x25f,
		COMPLEX108		= 0x260,
		COMPLEX109		= 0x261,
		COMPLEX110		= 0x262,
		COMPLEX111		= 0x263,
		COMPLEX112		= 0x264,
		COMPLEX113		= 0x265,
		COMPLEX114		= 0x266,
		COMPLEX115		= 0x267,
		COMPLEX116		= 0x268,
		COMPLEX117		= 0x269,
		COMPLEX118		= 0x26a,
		COMPLEX119		= 0x26b,
		COMPLEX120		= 0x26c,
		COMPLEX121		= 0x26d,
		COMPLEX122		= 0x26e,
		COMPLEX123		= 0x26f,
		COMPLEX124		= 0x270,
		COMPLEX125		= 0x271,
		COMPLEX126		= 0x272,
		COMPLEX127		= 0x273,

		/// <summary>
		/// This is 0x273 + 2 = 0x275, so it skips 0x274; as an exclusive upper bound it takes in
		/// 0x274 as well.
		/// </summary>
		COMPLEXLAST		= COMPLEX127 + 2,

		/// <summary>
		/// NOP (0x3de) to INVALID (0x3e7) lie above COMPLEXLAST, so a COMPLEX range test never
		/// matches them.
		/// </summary>
		NOP			= 0x3de,
		NOREF		= 0x3df,

		SEP			= 0x3e6,
		INVALID		= 0x3e7,
		/// <summary>
		/// Names the library uses for leads above: BIO is the first polygraphic input, TOPO_FP1/2
		/// the frontopolar electrodes, UID_NONE no lead.
		/// </summary>
		BIO		= BIO1,
		TOPO_FP1	= FP1,
		TOPO_FP2	= FP2,
		UID_NONE	= NOP,

		/// <summary>
		/// EEG inputs of a biofeedback device, as filtered signal and as complete data.
		/// </summary>
		EEG1	= 0x70,
		EEG2	= 0x71,
		EEG1_CompleteData = 0x72,
		EEG2_CompleteData = 0x73,

		/// <summary>
		/// End of the single-byte lead range (references, BIO, REO, scalp and service leads).
		/// </summary>
		GUID_UIDEND	= 0x100,

		/// <summary>
		/// Trend slot placeholders, numbered by their decimal value: T990 is "no lead" (NOP) and
		/// T991 "chosen automatically" (NOREF).
		/// </summary>
		T640SlotID	= 640,
		T641SlotID	= 641,
		T990SlotID	= 990,
		T991SlotID	= 991,

		/// <summary>
		/// Placeholders in channel appointments, replaced by the device's own values when the
		/// appointment is applied.
		/// </summary>
		INFO_PROPERTY_DEVICE_INDEX						= 0x300,
		INFO_PROPERTY_BFB_DEVICE_INDEX					= 0x301,
		INFO_PROPERTY_CHANNEL_COMMON_GROUND				= 0x302,
		INFO_PROPERTY_CHANNEL_COMMON_MASTOIDS			= 0x303,
		INFO_PROPERTY_CHANNEL_COMMON_REFERENCE_POSITION	= 0x304,

		/// <summary>
		/// An average-matrix line or value that applies to every lead.
		/// </summary>
		TO_ALL	= 0x3e0,

		/// <summary>
		/// Ear, ground and electrode inputs that are not scalp positions.
		/// </summary>
		E1	= 0x0D,
		E2	= 0x0E,
		GND	= 0x0F,

		/// <summary>
		/// Service channels, interface codes and device-specific signals of the hardware layer.
		/// </summary>
		RESERVED	= 0x400,
		EMITTER_INFO_FIELD	= 0x401,
		MAIN_SIG_REF	= 0x402,
		OUT_EEG_PROTOTYPE	= 0x403,
		IN_ACC	= 0x404,
		ACCELEROMETER4	= 0x405,
		A0108RAW_HAZ	= 0x406,
		AW	= 0x407,
		DC4i	= 0x408,
		STIMULATION_REGIME_1	= 0x409,
		Trigger	= 0x40a,
		SyncMarker	= 0x40b,
		Timing	= 0x40c,
		Battery	= 0x40d,
		InputsInformation	= 0x40e,
		IMPEDANCE01	= 0x40f,
		EEG_EEG_PLAY	= 0x410,
		Signal_Direct_Farmed	= 0x411,
		BrainMaster03	= 0x412,
		EXTERNAL_ANALOGUE	= 0x413,
		ZERO_PULSE	= 0x414,
		URM300_HbT	= 0x415,
		SpO2_Sensor	= 0x416,
		Pulse	= 0x417,
		PLESM	= 0x418,
		Hemoglobin	= 0x419,

		/// <summary>
		/// Referent and bipolar inputs of particular amplifiers.
		/// </summary>
		DC3	= 0x440,
		DC9	= 0x441,
		EX8	= 0x442,
		BIP_MARK_REF_1	= 0x443,
		BIP_MARK_REF_2	= 0x444,
		LE_BipolarPair19_20	= 0x445,
		BION	= 0x446,
		Cathode	= 0x447,
		R2	= 0x448,
		EMG1	= 0x449,

		/// <summary>
		/// Input groups and switched outputs of auxiliary devices.
		/// </summary>
		Input_A	= 0x460,
		Input_B	= 0x461,
		Input_C	= 0x462,
		Input_D	= 0x463,
		Inputs_1_16	= 0x464,
		Inputs_17_26	= 0x465,
		Inputs_17_32	= 0x466,
		Inputs_21_36	= 0x467,
		Inputs_25_40	= 0x468,
		Refs_1_15_3_9_F_Out	= 0x469,
		Refs_1_15_4_8_F_Out	= 0x46a,
		Refs_5_18_3_9_F_Out	= 0x46b,
		Refs_5_18_3_9_M_OutABC	= 0x46c,
		Refs_5_18_4_8_F_Out	= 0x46d,
		Refs_5_18_4_8_M_OutABC	= 0x46e,
		Gnd_1_2_3	= 0x46f,
		Gnd_4_5_6	= 0x470,
		Elictrode_1_15_Exterior	= 0x471,
		Elictrode_2_16_Exterior	= 0x472,
		USB_DAC_A	= 0x473,
		USB_DAC_B	= 0x474,
		USB_DAC_C	= 0x475,
		USB_DAC_D	= 0x476,
		USB_Isoelectric	= 0x477,
		USB_Trigger	= 0x478,

		/// <summary>
		/// EEG channel n of an amplifier is its n-th input, whichever electrode is put on it; the
		/// inputs follow the scalp electrodes from 0xC0 on (EEG_Ch_1 is 0xC0).
		/// </summary>
		EEG_Ch_1	= 0xC0 + 0,
		EEG_Ch_2	= 0xC0 + 1,
		EEG_Ch_3	= 0xC0 + 2,
		EEG_Ch_4	= 0xC0 + 3,
		EEG_Ch_5	= 0xC0 + 4,
		EEG_Ch_6	= 0xC0 + 5,
		EEG_Ch_7	= 0xC0 + 6,
		EEG_Ch_8	= 0xC0 + 7,
		EEG_Ch_9	= 0xC0 + 8,
		EEG_Ch_10	= 0xC0 + 9,
		EEG_Ch_11	= 0xC0 + 10,
		EEG_Ch_12	= 0xC0 + 11,
		EEG_Ch_13	= 0xC0 + 12,
		EEG_Ch_14	= 0xC0 + 13,
		EEG_Ch_15	= 0xC0 + 14,
		EEG_Ch_16	= 0xC0 + 15,
		EEG_Ch_17	= 0xC0 + 16,
		EEG_Ch_18	= 0xC0 + 17,
		EEG_Ch_19	= 0xC0 + 18,
		EEG_Ch_20	= 0xC0 + 19,
		EEG_Ch_21	= 0xC0 + 20,
		EEG_Ch_22	= 0xC0 + 21,

		/// <summary>
		/// Calibration file codes. A code that names a lead is that lead's value (U064_ECG + i is
		/// BIO(i+1), U090-U097 are REOB1-8, U100-U107 REOD1-8); the others are no lead and take
		/// values of their own from 0xE0 on, so an FP1 line is no parameters line.
		/// </summary>
		U001_UNKNOWN	= 0xE0,
		U002_PARTIAL_SG_PREAMPLIFIER	= 0xE1,
		U003_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS	= 0xE2,
		U004_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS	= 0xE3,
		U007_PARTIAL_OHM_METER	= 0xE4,
		U008_GEN1_INTERNAL_TEST_SIGNAL	= 0xE5,
		U009_PHANTOM_TEST_SIGNAL	= 0xE6,
		U012_PARTIAL_TB_PREAMPLIFIER	= 0xE7,
		U064_ECG	= 64,
		U090_PARTIAL_REF_TB_PREAMPLIFIER	= 90,
		U091_PARTIAL_REF_SG_PREAMPLIFIER	= 91,
		U092_PARTIAL_REF_TB_PREAMPLIFIER_MI_CHANNELS	= 92,
		U093_PARTIAL_REF_SG_PREAMPLIFIER_MI_CHANNELS	= 93,
		U094_PARTIAL_REF_TB_PREAMPLIFIER	= 94,
		U095_PARTIAL_REF_SG_PREAMPLIFIER	= 95,
		U096_PARTIAL_REF_TB_PREAMPLIFIER_MI_CHANNELS	= 96,
		U097_PARTIAL_REF_SG_PREAMPLIFIER_MI_CHANNELS	= 97,
		U100_PARTIAL_TB_PREAMPLIFIER	= 100,
		U101_PARTIAL_SG_PREAMPLIFIER	= 101,
		U102_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS	= 102,
		U103_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS	= 103,
		U104_PARTIAL_TB_PREAMPLIFIER	= 104,
		U105_PARTIAL_SG_PREAMPLIFIER	= 105,
		U106_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS	= 106,
		U107_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS	= 107,
		U128_PARAMETERS	= 0xE8,
		U130_SPIROMETER_FLOW	= 0xE9,
		U134_SPIROMETER_FLOW_2	= 0xEA,
		U151_CB1	= 0xEB,
		U253_INTERNAL_TEST_PREAMPLIFIER	= 0xEC,

		/// <summary>
		/// Other names the hardware layer uses for the leads above. Input is the input-interface
		/// code of the programs, 990 (NOP).
		/// </summary>
		ECG	= BIO1,
		EMPTY	= NOP,
		HR_PULSE	= CHR,
		HeartbeatRate	= CHR,
		Input	= NOP,
		None	= NOP,
		Nonin_InfraPlethCHRExternal	= CHR,
		Nonin_InfraPlethSatuarationExternal	= SAT,
		PPG_SAT	= SAT,
		PULSE_RATE	= CHR,
		REF	= RF,
		ReferentCommon	= RF,
		ReferentLeftEar	= A1,
		ReferentRightEar	= A2,
		SATURATION	= SAT,
		SpO2	= SAT,
		SpO2_HR	= CHR,
		SpO2_Saturation	= SAT,
	}

	///<summary>Unified Signal Types ID</summary>
	public enum USTID : uint
	{
		None				= 0,
		Average				= 1,
		EEGCentral			= 0x1000,
		/// <summary>
		/// The EEG groups carry a sphere bit (0x10000000 inner, 0x20000000 outer) plus one low
		/// group bit, so masking with EEGSphereInner or EEGSphereOuter selects a whole shell.
		/// </summary>
		EEGBase				= 0x10000002,
		EEGExt				= 0x10000004,
		/// <summary>
		/// EEGExt2 and BIOBase are both 0x10, so Enum.ToString and equality tests cannot tell them
		/// apart.
		/// </summary>
		EEGExt2				= 0x10,
		EEGExt3				= 0x10000020,
		EEGExtLo			= 0x10000040,
		EEGExtHi			= 0x10000080,
		EEGExtOut			= 0x20000100,
		EEGSup				= 0x20000200,
		EEGSphereInner		= 0x10000000,
		EEGSphereOuter		= 0x20000000,
		BIOBase				= 0x10,
		BIOSup				= 0x20,
	}

	/// <summary>
	/// The type bits are single flags; EMI (0xffff) covers EEG through PULSE but not SRV or REF,
	/// while ANY covers every bit.
	/// </summary>
	public enum UTID : uint
	{
		NOP			= 0x00000,
		EEG			= 0x00010,
		BIO			= 0x00020,
		REO			= 0x00040,
		MIO			= 0x00080,
		PULSE		= 0x00100,
		SRV			= 0x10000,
		REF			= 0x20000,
		EMI			= 0xffff,
		ANY			= 0xffffffff,
		/// <summary>
		/// Channel type masks of trend kinds and filters, tested with UIDDefaultsEx.BelongsUIDTypeSet.
		/// </summary>
		SimpleRefEEG = EEG | REF,
		RR			= BIO | PULSE,
		R0			= EEG | BIO,
		FP			= EEG | BIO,
		Impedance	= EEG | BIO | REF,
		All			= EMI,

		/// <summary>
		/// Channel type names of the hardware layer: a mark is a scalp electrode, a referent a
		/// reference input, a poly channel a polygraphic input, and triggers and status words are
		/// service channels.
		/// </summary>
		MARK			= EEG,
		Mark			= EEG,
		Referent		= REF,
		Reference		= REF,
		POLY_CHANNEL	= BIO,
		PolyIn			= BIO,
		Trigger			= SRV,
		STATUS			= SRV,
		SpO2			= PULSE,

		/// <summary>
		/// Device kinds a protocol names when it reconciles its emitters; single bits inside EMI
		/// above the channel types.
		/// </summary>
		DEV_MA40		= 0x00200,
		FLOW_NODE		= 0x00400,
		Binary			= 0x00800,
		LEADING_EDGE	= 0x01000,
		Nonin_Streaming	= 0x02000,
		Oxymeter		= 0x04000,
		FlashBuffer		= 0x08000,
	}
}

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Defines the direction or type of view navigation.
	/// </summary>
	public enum ViewOperation : uint
	{
		/// <summary>
		/// No movement or scrolling.
		/// The view is stopped.
		/// </summary>
		Stop		=	0,

		/// <summary>
		/// Zero bit determine the navigation direction.
		/// To forward in the case of Move operation.
		/// To left in the case of Scroll operation.
		/// To open for Switch operation.
		/// </summary>
		DirectionForward	= 0x01,

		/// <summary>
		/// First bit determine the navigation direction.
		/// To backward in the case of Move operation.
		/// To right in the case of Scroll operation.
		/// To close for Switch operation.
		/// </summary>
		DirectionBackward	= 0x02,

		/// <summary>
		/// Indicates a switch to an unknown state.
		/// </summary>
		DirectionUndetermined	= 0x03,

		/// <summary>
		/// Bits to determine the view navigation direction.
		/// </summary>
		DirectionMask	= 0x0f,

		/// <summary>
		/// No operation yet.
		/// Ideal view.
		/// </summary>
		Nop		= 0x000,

		/// <summary>
		/// Move (shift) the view.
		/// </summary>
		Move	= 0x100,

		/// <summary>
		/// Scroll (shift) the view.
		/// </summary>
		Scroll	= 0x200,

		/// <summary>
		/// Open or close the view.
		/// </summary>
		Switch	= 0x400,
		
		/// <summary>
		/// Select signals or map (window).
		/// </summary>
		SelectChannel	= 0x800,

		/// <summary>
		/// Move view until the next/previous occurrence.
		/// </summary>
		Occurrence		= 0x1000,

		/// <summary>
		/// Bits of the operation type.
		/// </summary>
		OperationMask	= 0xff00,

		/// <summary>
		/// Move or scroll the view by the entire record.
		/// </summary>
		Entire	= 0x10000,

		/// <summary>
		/// Move or scroll the view by a screen.
		/// </summary>
		Screen	= 0x40000,

		/// <summary>
		/// Move or scroll the view by a second.
		/// </summary>
		Second	= 0x80000,

		/// <summary>
		/// Move or scroll the view by a tick.
		/// </summary>
		Tick	= 0x100000,
		
		/// <summary>
		/// "Mouse" mode for Move or Scroll operation.
		/// </summary>
		Pixel	= 0x200000,

		/// <summary>
		/// Unit (granularity) of view moving.
		/// </summary>
		UnitMask				= 0xff0000,

		/// <summary>
		/// The window shifting is taking place because of naviagtion by GoTo command.
		/// All other window should follow this movement.
		/// </summary>
		Exact		= 0x10000000,

		/// <summary>
		/// Broadcasting of movement.
		/// </summary>
		Broadcasted	= 0x20000000,

		/// <summary>
		/// Initial navigation by GoTo command.
		/// </summary>
		ExactInit	= 0x40000000 | Exact,

		//Mouse scroll

		/// <summary>
		/// One pixel of mouse movement.
		/// </summary>
		StepPixel1	= 0x010000,

		/// <summary>
		/// Two pixel of mouse movement.
		/// </summary>
		StepPixel2	= 0x020000,

		/// <summary>
		/// Four pixels of mouse movement.
		/// </summary>
		StepPixel4	= 0x040000,

		/// <summary>
		/// Eight pixels of mouse movement.
		/// </summary>
		StepPixel8	= 0x080000,

		/// <summary>
		/// Maximum step in pixels.
		/// </summary>
		StepPixelMax	= 0x100000,

		/// <summary>
		/// Full page for loader or fast navigation.
		/// </summary>
		StepPage		= 0x200000,

		/// <summary>
		/// Type of EEG/ABR signal granularity.
		/// </summary>
		StepMask		= 0xff0000,

		//View scroll mode
		
		/// <summary>
		/// Continuous scrolling.
		/// t = 0
		/// </summary>
		Continuous	= 0x1000000,

		/// <summary>
		/// Infinitive continuous scrolling.
		/// </summary>
		Infinitive	= 0x2000000,

		//Occurrence control
		
		/// <summary>
		/// Lock on the current occurrence.
		/// </summary>
		OccurrenceLock	= 0x010000,

		//Gain and speed control

		/// <summary>
		/// Gain parameter state control.
		/// </summary>
		Gain	= 0x020000,

		/// <summary>
		/// Speed parameter state control.
		/// </summary>
		Speed	= 0x40000,

		//Snap control, don't touch checked.

		/// <summary>
		/// Don't touch checked.
		/// </summary>
		SnapOff	= None,

		/// <summary>
		/// Don't touch unchecked.
		/// </summary>
		SnapOn	= 0x100000,

		//Properties editing (moving, scrolling, etc)

		/// <summary>
		/// Object is not active, can't be edited or moved.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// Object is active, may be edited or moved.
		/// </summary>
		Active = 0x100000,

		/// <summary>
		/// Mouse zoom on.
		/// </summary>
		ZoomOn = 0x200000,

		/// <summary>
		/// Mouse zoom off.
		/// </summary>
		ZoomOff = 0x400000,

		/// <summary>
		/// Ignore mouse scroll to locate view.
		/// </summary>
		Locate = 0x1000000,

		/// <summary>
		/// Ignore mouse scroll to delete view.
		/// </summary>
		Delete = 0x2000000,

		/// <summary>
		/// ON/OFF
		/// </summary>
		SwitchState = 0x4000000,

		/// <summary>
		/// Enable/disable moving of marker tail (if marker has tail)
		/// </summary>
		MoveTail	= 0x8000000,

		/// <summary>
		/// Operation is applied for global setting
		/// </summary>
		Context = 0x10000000,

		/// <summary>
		/// Moves in relation to current ViewPause
		/// </summary>
		PlaceInLocation = 0x0100000,

		/// <summary>
		/// Moves in relation to current time
		/// </summary>
		PlaceInTime = 0x00200000,

		/// <summary>
		/// Relocate exactly
		/// </summary>
		PlaceExact = 0x00400000,

		/// <summary>
		/// Relocate exactly and sets label at the end of the waveform
		/// </summary>
		PlaceMeasure = 0x00800000,

		/// <summary>
		/// ViewOperation packs three fields: bits 0-3 hold the direction, bits 8-15 the operation
		/// type and bits 16-23 the unit or modifier. Many members below share values inside those
		/// fields, so the meaning of a value depends on the operation type it is combined with. For
		/// example, Entire, StepPixel1 and OccurrenceLock are all 0x10000, and SnapOff equals None
		/// and Nop (0). Read each field through its mask before comparing. DirectionUndetermined is
		/// Forward | Backward, so test the direction with ==, not HasFlag. Context has the same
		/// value as Exact (0x10000000), and ExactInit is 0x50000000, which includes the Exact bit.
		/// The Place values sit inside UnitMask, and PlaceMask (0x0f00000) covers PlaceInLocation
		/// through PlaceMeasure.
		/// </summary>
		PlaceMask = 0x0f00000,

		/// <summary>
		/// The GlobalType values are a numbered field, not flags. Label 0x050000 is Probe |
		/// MarkerLeft, Art 0x060000 is Probe | MarkerRight, and Epoch 0x070000 is Probe |
		/// MarkersBoth. So HasFlag(GlobalTypeProbe) is also true for all three; compare (value
		/// &amp; GlobalTypeMask) with ==.
		/// </summary>
		GlobalTypeMarkerLeft	= 0x010000,
		GlobalTypeMarkerRight	= 0x020000,
		GlobalTypeMarkersBoth	= GlobalTypeMarkerLeft | GlobalTypeMarkerRight,
		GlobalTypeProbe			= 0x040000,
		GlobalTypeLabel			= 0x050000,
		GlobalTypeArt			= 0x060000,
		GlobalTypeEpoch			= 0x070000,
		GlobalTypeMask			= 0x0f0000,
	}

	/// <summary>
	/// The IDs have gaps, so treat any other number as not defined here, and do not index arrays
	/// with it. Several names of one vendor share its number; the names of no vendor share
	/// Unknown.
	/// </summary>
	public enum VendorID
	{
		Ralvidor = 0,
		BrainMaster = 1,
		RalvidorInc = 2,
		RalvidorLtd = 3,
		RalvidorWifi = 4,
		WifiBt = 5,
		ElectropointGold = 6,
		Windows = 9,
		MKS = 10,
		Farmed = 11,
		NONIN = 12,
		CSA = 13,
		QIANG = 14,
		NIC = 15,
		Neromag = 16,
		Biotrace = 17,
		SEnSOR = 18,
		Shimmer = 19,
		ITL = 20,
		MKP = 21,
		COMBIUM = 22,
		RENLELIA_L_STD = 23,
		VENDORID_MW = 24,
		VENDORID_UNICENTRE = 25,
		VID_BlueGiga = 26,
		Microsoft = 27,
		MULTIMEDIA = 28,
		Essentials = 29,
		Flow = 30,
		GENERAL = 31,
		Common = 32,
		Default = 33,
		Dummy = 34,
		FAKE_SELL = 35,
		/// <summary>
		/// Vendor of the placeholder row 0 of the version tables.
		/// </summary>
		Reserved = 998,
		Unknown = 999,

		RALVIDOR = Ralvidor,
		VENDORID_MKS = MKS,
		FARM = Farmed,
		Undefined = Unknown,
		Unspecified = Unknown,
		None = Unknown,
		NO_VENDOR = Unknown,
	}
	
	/// <summary>
	/// These codes use bits 16-20 and leave the low 16 bits clear. Most of them are combinations of
	/// several bits, not single flags. For example, WrongFORMATSignature 3&lt;&lt;16 is RIFF |
	/// WAVE, NotSupported 5&lt;&lt;16 is RIFF | DATA, SamplingRateNotSupported 7&lt;&lt;16 is RIFF
	/// | WAVE | DATA, and ChannelNumberNotSupported 9&lt;&lt;16 is RIFF | BitsPerSample. Use == to
	/// test for one code; a bit test such as HasFlag(WrongRIFFSignature) also matches several other
	/// codes.
	/// </summary>
	public enum WaveCoreError : uint
	{
		WrongRIFFSignature			= 1 << 16,
		WrongWAVESignature			= 1 << 17,
		WrongFORMATSignature		= 3 << 16,
		WrongDATASignature			= 1 << 18,
		NotSupported				= 5 << 16,
		PCMNotSupported				= 3 << 17,
		SamplingRateNotSupported	= 7 << 16,
		BitsPerSampleNotSupported	= 1 << 19,
		ChannelNumberNotSupported	= 9 << 16,

		/// <summary>
		/// This is the only code in bit 20, so it never collides with the codes above.
		/// </summary>
		ChunkHeaderCorrupted		= 1 << 20
	}
}
