namespace Ralvidor.Essentials
{
	/// <summary>
	/// Outcome of a core's poll of its transport for received bytes.
	/// </summary>
	public enum GetAvailableStatus
	{
		Undefined = 0,
		OK,
		DataAvailable,
		EnoughData,
		NoData,
		NoAvailableData,
		NoDataAvailable,
		NothingAvailable,
		NothingAvailableForRead,
		Continued,
		Stopped,
		Undone,
		CodeNone,
		UnKnown,
		Error,
		ERROR,
		Fail,
		Fail2,
		GetAvailableFail,
		ReadFail,
		ReadError,
		TimeoutReadResult,
		DeviceError,
		PhysicalFail,
		NotConnected,
		ConnectionTerminatedByRemote,
		ErrFromCore,
		InvalidCoreSetting,
		FTD2XX_Error,
		Exception,
	}

	/// <summary>
	/// Transport modes of the low-level library; the value is passed to the native calls as the
	/// device mode.
	/// </summary>
	public enum LowLevelDeviceMode
	{
		None = 0,
		VCOM,
		VIRTUALCOMPORT,
		Bluetooth,
		Bt122,
		Lan,
		SilabsCPBridge,
		SmartFtdiBridge,
		Bootloader,
		SMARTBLUETOOTHGX,
		SMARTBLUETOOTHSX,
		SMARTBLUETOOTHIO,
		SMARTBLUETOOTHIOK,
	}

	/// <summary>
	/// Result of a low-level library enumeration.
	/// </summary>
	public enum LowLevelLibraryEnumerateResult
	{
		None = 0,
		OK,
		OK_NODEVICES,
		NoDevices,
		EnumerateFind,
		EnumerateNotFound,
		EnumerateHasFail,
		EnumerateAdapterFail,
		EnumerateGetListFail,
		EnumerateModuleFail,
		WARNING,
		UNKNOWN,
		ERROR,
		FAIL,
		Fail,
		FAIL_EXCEPTION,
		FAIL_SERVICE_FAIL,
		FAIL_SERVICE_NO_INITIALIZED,
		ServiceNotStarted,
		ConnectionFail,
	}

	/// <summary>
	/// Debug trace flags of the low-level library; single bits meant to be combined.
	/// </summary>
	public enum Ctl_Mode
	{
		Ctl_Common = 0x01,
		Ctl_Read = 0x02,
		Ctl_Write = 0x04,
		Ctl_In = 0x08,
		Ctl_PktRead = 0x10,
		Ctl_PktWrite = 0x20,
		Ctl_PktIn = 0x40,
	}

	/// <summary>
	/// Identifies a stream of channel data; the value is the channel ID a stream packet carries.
	/// </summary>
	public enum ChannelStreamID
	{
		EEG = 0,
		DATA_1_HANDSET = 1,
	}

	/// <summary>
	/// Electrode type flags a device reports; the value is the raw flag word.
	/// </summary>
	public enum ElectrodeHardwareFlags
	{
		None = 0,
		/// <summary>
		/// The electrode masks and dry flags the device reports are not reliable.
		/// </summary>
		Invalid = 0xFF,
	}

	/// <summary>
	/// Electrode commutation systems in ascending order of restriction; the lower 16 bits hold the
	/// system and the sign bit marks outer electrodes.
	/// </summary>
	public enum CommutationElectrodeSystem
	{
		None = 0,
		IncRes = 1,
		EEG10_20 = 2,
		Bipolar = 3,
	}

	public static class CommutationElectrodeSystemExtentions
	{
		/// <summary>
		/// The monopolar systems can take outer electrodes; the bipolar one and None cannot.
		/// </summary>
		public static bool IsOutersCompatible(this CommutationElectrodeSystem system)
		{
			CommutationElectrodeSystem s = system & (CommutationElectrodeSystem)0xffff;
			return s == CommutationElectrodeSystem.IncRes || s == CommutationElectrodeSystem.EEG10_20;
		}
	}

	/// <summary>
	/// Why an IP address string was rejected.
	/// </summary>
	public enum IPAddressParseError
	{
		NoError = 0,
		WrongNumberOfParts,
		PartIsEmpty,
		PartIsNotANumber,
		PartHasInvalidNumber,
	}

	/// <summary>
	/// Flash channel bits of a stimulator.
	/// </summary>
	public enum DeviceFlags : byte
	{
		Left = 0x01,
		Right = 0x02,
	}

	/// <summary>
	/// Parameter block selector, sent as the first byte of a parameter block.
	/// </summary>
	public enum DeviceParameter : byte
	{
		StimulParams = 1,
		SoundParams = 2,
	}

	/// <summary>
	/// Audio device IDs of the Essentials vendor.
	/// </summary>
	public enum DeviceID_Essentials
	{
		Unit = 1,
	}

	/// <summary>
	/// Audio device IDs of the Ralvidor vendor.
	/// </summary>
	public enum DeviceID_Ralvidor
	{
		Default = 1,
		SatsumaMusic_BT = 2,
		PhonoIntHeadphonesWithSync = 3,
	}

	/// <summary>
	/// Audio device IDs of the Windows vendor.
	/// </summary>
	public enum DeviceID_Windows
	{
		Multimedia = 1,
	}

	/// <summary>
	/// Optional channel configurations of an emitter factory; single bits meant to be combined.
	/// </summary>
	public enum ExtraChannelConfig
	{
		POLY = 0x01,
		POLYToEEG = 0x02,
		EEGClosed = 0x04,
		Neutral = 0x08,
		REF2 = 0x10,
		SMART_AIR_INTERFACE = 0x20,
	}

	/// <summary>
	/// Front panel keys of a device keyboard.
	/// </summary>
	public enum KeyCode
	{
		SwitchState = 0,
		ThresholdDown = 1,
		ThresholdUp = 2,
	}

	/// <summary>
	/// Error source reported in place of a confirmation status: no core, the command or the
	/// response. The values sit above every confirmation status so the two never collide.
	/// </summary>
	public enum SmartCoreErrorCode : byte
	{
		NoCore = 0xFD,
		Command = 0xFE,
		Responce = 0xFF,
	}

	/// <summary>
	/// Which stimulator is attached to a Smart device.
	/// </summary>
	public enum StimulatorState
	{
		Disconnected = 0,
		A = 1,
		B = 2,
	}

	/// <summary>
	/// Reasons that restrict online impedance measurement; single bits meant to be combined, and
	/// Clear when nothing restricts it.
	/// </summary>
	public enum ImpedanceRestrictionCode
	{
		Clear = 0,
		DeviceIsNotReady = 0x01,
		ImpedanceRegimeWasNotSwitchedOn = 0x02,
		DryEarOnSomeElectrode = 0x04,
		InTestSignalMode = 0x08,
		HWHIRES_ONDEMAND_ONLY = 0x10,
		Restricted_250HZ = 0x20,
		Restrict_500 = 0x40,
	}

	/// <summary>
	/// Flags of a device description kept in the depository.
	/// </summary>
	[System.Flags]
	public enum DeviceDescriptionLinkFlags
	{
		/// <summary>
		/// The description waits to be enrolled into the depository.
		/// </summary>
		Enroll = 0x01,
	}
}
