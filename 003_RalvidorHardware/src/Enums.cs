/*
 * Enumerations shared by the hardware layer for device capabilities, connection states, error and
 * result codes, device identifiers and stimulation settings. Some are bit sets whose members are
 * powers of two and can be combined with bitwise operators; the rest are plain ordinal lists.
 * Where a value has no explicit number it is one more than the previous member, so inserting a
 * member shifts every later value of that enum.
 */
namespace Ralvidor.Hardware
{
	public enum AckWaitMode
	{
		None,
		Forced,
		Flow
	}

	/// <summary>
	/// Members are single bits, so one ushort can report several capabilities, for example 1 | 2 =
	/// 3 for wave loading plus the generator.
	/// </summary>
	public enum AudioCapabilitiesFlags: ushort
	{
		None = 0,
		WaveLoadSupport = 1,
		GeneratorSupport = 2,
		ShapeChangeSupport= 16,
		NoiseChangeSupport= 32,

		GeneratorSplitChannelSupport = 128,
		AutonomousPlayBackSupported = 4096,
	}

	enum AuxiliaryConnectionState
	{
		Undetermined = 0,
		Connected = 1,
		Disconnected = 2
	} 
	
	/// <summary>
	/// Single-bit members in a ushort; WindowsAudio (4096) is declared after DigitalSensor (32768),
	/// and declaration order does not change the values.
	/// </summary>
	public enum AuxiliarySupportHardware : ushort
	{
		None,
		Goggles=1,
		Stationary=2,
		MCS=4,
		SmartPhoto=8,
		Phono=16,
		PhonoInternal=32,
		SmartPhono=128,
		PulseInternal=256,
		DigitalSensor=32768,
		WindowsAudio=4096
	}

    public enum CalibrationProfileIOResult
    {
        OK,
        UnknownError,
        ControlSumError,
        NothingToWrite,
        ExtractValueError,
        ExtractValueZero,
        UnsufficientElements,
        FileNotFound,
        WrongBufferSize
    }

    /// <summary>
    /// The values without numbers run on from OK = 0, so ConnectDeviceNotFound is 1.
    /// </summary>
    enum CoreErrorCode
	{
		OK = 0,
		ConnectDeviceNotFound,
		OpenBySerialNumberFail,
		OpenByAddressFail,
		OpenByDescFail,
		OpenUnknownFail,
		OpenTargetParseFail,
		OpenParametersFail,
		CloseFail,
		OpenConnectFail,
		CloseDisconnectFail,
		PacketFirstDelimiterError,
		PacketLastDelimiterError,
		PacketCheckSumError,
		PacketStatusError,
		PacketDataRetrieveError,
		PacketTypeError,
		PacketTypeUnknown,
		SetupReferentsFail,
		AdapterFail,
		EnumerateFail,
		EnumerateNoDevices,
		EnumerateFailServiceFail,
		ReadFail,
		WriteFail,
		PugreFail,
		AvailableFail,
		TimeOut,
		VirtualFIFOCollapse,
		ConnectionTerminated,
		UnknownError,
		PacketParse_InsufficentDataLength,
		PacketParse_InvalidCRC,
		PacketParse_InvalidData,
		PacketParse_InvalidLength,
		PacketParse_InvalidPacketType,
		PacketParse_StateMachineError,
		PacketParse_UnsupportedOptionTag,

		// Names the cores use for "no error"; they all equal OK, which ClearError sets.
		None = OK,
		NoError = OK,
		Success = OK,
		Clear = OK,
		Nothing = OK
	}

    enum BLEEnumerateResult
	{
		OK,
		AdapterFail,
		EnumerateFail,
		EnumerateNoDevices,
		EnumerateException,
		Unknown
	}

	/// <summary>
	/// Unknown is 0 and the rest count upward in declaration order, so the position of each member
	/// fixes its numeric value.
	/// </summary>
	enum IID
	{
		Unknown,
	    A12,
		BT14,
		BW14,
		CT16,
		CW16,
		DT16,
		DW16,
		DF16,
		EDC,
		EAC,
		L32,
		E24,
		NVX52,
		A12_EX,
		BT14_EX,
		BW14_EX,
		CT16_EX,
		CW16_EX,
		DT16_EX,
		DW16_EX,
		DF16_EX,
		EDC_EX,
		EAC_EX,
		L32EX,
		EAUX,
		NVX52EX,
		L32EV,
		PLYEEG,
		PLYECG1,
		PLYECG2,
		PLYADC,
		BCI,
		BCI64,
		BCIHI,
		R1,
		R1_D,
		R1_EX,
		CHR,
		SAT,
		PLETH,
		CHR32,
		SAT32,
		PLETH32,
		MKSEMG,
		AD
	}

	public enum ImpedanceSwitchResult
	{
		Unknown,
		SwitchedOn,
		SwitchedOff,
		SwitchError,
		Restricted
	}

	/// <summary>
	/// Bits in one byte; None is 0 and Unknown uses the top bit, 128.
	/// </summary>
	public enum InternalStorageState: byte
	{
		None,
		RecordOff = 1,
		RecordOn = 2,
		Switch = 4,
		Error = 8,
		NotSupported = 16,
		Unknown = 128
	}

	public enum AmplitudeEvaluationMode
	{
		MinMax,
		RMS
	}

	public enum CreateCommutationMode
	{
		Disabled,
        StandardModel,
		FullComplexModelDetect,
        FullComplexModel24,
        FullComplexModel32,
        FullComplexModel64
	}

	public enum DeviceLongOperationStage
	{
		None,
		Initialize,
		BlockCountDetect,
		WrittingBlock,
		WrittingComplete
	}

	/// <summary>
	/// DoesNotMatter through Dependent are 0 to 3, then the numbering jumps to Slave = 8 and
	/// Auxuliary = 9.
	/// </summary>
	public enum DeviceLinkHierarchy: byte
	{
		DoesNotMatter,
		StandAlone,
		Main,
		Dependent,
		Slave = 8,
		Auxuliary = 9
	}

	public enum ElectrodeNumericMode
	{
		Unknown,
		Switchable,
		Restricted,
		Mandatory,
		Restricted2
	}
	
	/// <summary>
	/// None is the empty pattern. Side and colour bits sit in the low byte, and layout bits start
	/// at 256.
	/// </summary>
	public enum FlashPatternFlags : uint
	{
		None = 0,
		Left = 1,
		Right = 2,
		Red = 4,
		White = 8,
		Odd = 256,
		Even = 512,
		Chess = 1024
	}

    public enum SamplingFrequencyMode
    {
        Default,
        DataInput,
        MemoryRecord
    }

    public enum StimulationAuxType: byte
	{
		Flash = 0,
		Audio = 1,
		EmbeddedStimulator = 2,
		/// <summary>
		/// None takes the largest byte value, 255, away from the kinds numbered from 0.
		/// </summary>
		None = 255
	}

	/// <summary>
	/// Single bits, so a device can report Mode, Power and Pattern together as 7.
	/// </summary>
	public enum StimulatorSupportModes: ushort
	{
		None = 0,
		Mode = 1,
		Power = 2,
		Pattern = 4
	}

	public enum SwitchImpedanceResult
	{
		OK,
		Failed,
		NotAllowed
	}

	public enum SwitchRecordResult
	{
		Unknown,
		SwitchedToOn,
		SwitchedToOff,
		Error,
		WrongStateAlreadyOn,
		WrongStateAlreadyOff,
		WrongStateUnknown,
		StableStateWaitFail,
		InitParameterFail,
		StorageNotAvailable,
		SendCommandFail,
		ConfirmCommandFail,
		DiskFull,
		HeaderError,
		Aborted,
		Cancel
	}

	public enum TestSignalSupportMode
	{
		None,
		EEEGOnly,
		All
	}
}
