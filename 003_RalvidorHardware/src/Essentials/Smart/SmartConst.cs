using System;
using Ralvidor.Hardware;

namespace Ralvidor.Essentials.Smart
{
	/// <summary>
	/// Codes of the Smart device protocol: packet types, commands, confirmation statuses, info and
	/// event subtypes, with the helpers that interpret them.
	/// </summary>
	/// <remarks>
	/// A Smart frame is 0xA5, type, address, data count, checksum, the data bytes and 0x5A; the
	/// checksum is the low byte of type + address + count.
	/// </remarks>
	public static class SmartConst
	{
		/// <summary>
		/// Frame type byte. Byte-sized because the core checks the received byte with
		/// Enum.IsDefined.
		/// </summary>
		public enum PacketType : byte
		{
			Undefined = 0,
			Confirm = 1,
			CONFIRM = Confirm,
			Info = 2,
			Event = 3,
			SIGNAL_D1X2 = 0x12,
			SIGNAL_D1X4 = 0x14,
			SIGNAL_D1X8 = 0x18,
			SIGNAL_D2X2 = 0x22,
			/// <summary>
			/// Fixed 778 data bytes, whatever the count byte says.
			/// </summary>
			SignalDump = 0x30,
			/// <summary>
			/// Fixed 394 data bytes, whatever the count byte says.
			/// </summary>
			SMCalibration = 0x31,
		}

		/// <summary>
		/// Command byte sent in a command frame and echoed in its confirmation.
		/// </summary>
		public enum DeviceCommand : byte
		{
			Ping = 0x01,
			GetStatus,
			GetState,
			GetDeviceInfo,
			GetBatteryInfo,
			GetSD,
			GetInfo2,
			GetInfo64,
			RequestInfo,
			READ_INFO,
			READ_INFO_IDS,
			READ_INFO_ADVANCED,
			READ_RELEASE,
			READ_GAIN,
			GET_COMMON_EL_INFO,
			DeviceRequestLock,
			DeviceRelease,
			DeviceSetPort,
			Ready,
			START = 0x20,
			Start,
			START_EEG_SYNC,
			START_EEG_X2,
			START_EEG_X4,
			START_EEG_X8,
			START_TEST_SIGNAL,
			START_TEST_SIGNAL_X4,
			START_TEST_SIGNAL_X8,
			StartExternalED,
			StartInternalTestED3,
			STOP,
			FIRST_SWITCH,
			SWITCH_ADVANCED,
			WRITE_GAIN = 0x30,
			WRITE_REFERENTS,
			SHORT_OUTPUTS,
			IMPEDANCE_ENABLE,
			IMPEDANCE_DISABLE,
			SET_IMP_PULSE_MODE,
			SET_250HZ_OUT_ENABLED,
			SET_500HZ_OUT_ENABLED,
			SetImpedanceThr,
			SetSamplingFrequency1,
			SetSamplingFrequency24,
			SetAccelOn,
			SetAccelOff,
			SetStandByTime,
			Stim = 0x40,
			STIM_SINGLE,
			STIM_SINGLE_AND_AWAIT,
			INIT_STIM_PARMS,
			SETUP_STIM_PARMS,
			CMD_START_STIM_PERIODIC,
			CMD_STOP_STIM_PERIODIC,
			ToggleSD = 0x50,
			SetHeader,
			SetHeaderChunk,
			StopSetHeader,
			StartShortHeader,
			StartMediumHeader,
			StartFullHeader,
			ReadAccessPoint = 0x60,
			WriteAccessPoint,
			CheckAccessPoint,
			CMD_WAKEUP_BOOT = 0x70,
			CMD_START_FIRMWARE,
			NotifyDeviceAboutFirmwareSize,
			UpdateFLashCommand,
			UpdateAlternateSignatureCommand,
			BlockReceived,
		}

		/// <summary>
		/// Status byte of a confirmation. The success names are one code.
		/// </summary>
		public enum ConfirmStatus : byte
		{
			OK = 0,
			SUCCESS = OK,
			Successfull = OK,
			Accepted,
			AcceptedAndLocked,
			Locked,
			AccessDenied,
			BUSY,
			NOLINK,
			NOTCOMLPETE,
			Error,
			Fail = Error,
			UNKNOWN_COMMAND,
			UNSUPPORTED,
			NOT_SUPPORTED_IN_CURRENT_MODE,
			NotYetDefined,
			DiskFull,
			FlagsDoesNotChange,
			FirmwareSignatureOK,
			FirmwareDataBlockSaved,
			FirmwareExchangeOK,
			FirmwareTimeoutExchange,
		}

		/// <summary>
		/// Subtype of an info frame, its first data byte.
		/// </summary>
		public enum InfoType : byte
		{
			Device = 1,
			DeviceID,
			DeviceInfo,
			DeviceState,
			CURRENT_STATE,
			IDS,
			IDS_EXTENDED,
			RELEASE,
			GAINS,
			MODULE_INFO,
			SDInfo,
			DC_CAPACITY,
			EmitterParameters,
			EmitterAnData,
			FullElParams,
			SmartRecorder64Info,
			READ_ACCESS_POINT,
		}

		/// <summary>
		/// Subtype of an event frame, its first data byte.
		/// </summary>
		public enum EventType : byte
		{
			BatteryStatusChanged = 1,
			BatteryUsage,
			USBDetection,
			ElectrodesFlags,
			ElectrodeFlagsUpdated,
			RecordLengthUpdate,
			StimulationUsage,
			ErrorEvent,
			NewSharedBatch,
			NewSharedResult,
			SharedBufferStateChanged,
			MeasurementComplete,
			MeasurementMessage,
			MeasurementTriggered,
		}

		/// <summary>
		/// Auxiliary hardware a device supports; single bits meant to be combined.
		/// </summary>
		public enum AuxiliarySupportHardwareCode : ushort
		{
			AuxStimulator = 0x0001,
		}

		/// <summary>
		/// Signal frames carry samples; every other type is a reply or an event.
		/// </summary>
		public static bool IsSignalPacket(PacketType packetType)
		{
			switch (packetType)
			{
				case PacketType.SIGNAL_D1X2:
				case PacketType.SIGNAL_D1X4:
				case PacketType.SIGNAL_D1X8:
				case PacketType.SIGNAL_D2X2:
				case PacketType.SignalDump:
				case PacketType.SMCalibration:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Microvolts per count of a 24-bit sample for a gain code: the 4.5 V reference spread over
		/// 2^23 counts and divided by the gain the code selects (1, 2, 4, 6, 8, 12, 24). Codes
		/// beyond the table use the largest gain.
		/// </summary>
		public static float GetStandardUnitsPerSample(int GainCode)
		{
			int[] gains = { 1, 2, 4, 6, 8, 12, 24 };
			int code = Math.Max(0, Math.Min(GainCode, gains.Length - 1));
			return (float)(4.5e6 / 8388608.0 / gains[code]);
		}

		/// <summary>
		/// The protocol mode of a Smart device follows from its device ID: 92 speaks the first
		/// network protocol, 97 the third and every other device the second.
		/// </summary>
		public static ProtocolMode GetProtocolModeForVersion(int DeviceID)
		{
			switch (DeviceID)
			{
				case 92:
					return ProtocolMode.NetworkV1;
				case 97:
					return ProtocolMode.NetworkV3;
				default:
					return ProtocolMode.NetworkV2;
			}
		}

		/// <summary>
		/// Reads the protocol mode from the name a Smart device enumerates with, by its prefix
		/// (case-insensitive). Names of no known device give NOTHING for the low-level bridge
		/// classes and Unknown for the others.
		/// </summary>
		public static ProtocolMode GetProtocolModeForCommonSmartDevice(ProtocolClassID ProtocolClass, string Name)
		{
			string n = (Name ?? string.Empty).Trim().ToUpperInvariant();
			if (n.StartsWith("SBCI"))
			{
				return ProtocolMode.OPERATE_SMART_BCI;
			}
			if (n.StartsWith("SBFB"))
			{
				return ProtocolMode.OPERATE_SMART_BFB;
			}
			if (n.StartsWith("MTSR"))
			{
				return ProtocolMode.TMSi;
			}
			if (n.StartsWith("BTA"))
			{
				return ProtocolMode.BluetoothAndroid;
			}
			if (n.StartsWith("SMART"))
			{
				return ProtocolMode.OPERATE_SMART;
			}
			if (ProtocolClass == ProtocolClassID.CL_SmartCL || ProtocolClass == ProtocolClassID.CL_Bt122)
			{
				return ProtocolMode.NOTHING;
			}
			return ProtocolMode.Unknown;
		}
	}
}
