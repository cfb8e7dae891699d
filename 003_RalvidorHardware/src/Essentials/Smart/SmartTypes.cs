using System;
using Ralvidor.Hardware;

namespace Ralvidor.Essentials.Smart
{
	/// <summary>
	/// State of the memory card of a Smart device. Devices report three bits (0 to 7); the first
	/// network protocol names its idle and recording states READY_TO_RECORD and RECORDING.
	/// </summary>
	public enum SDCardState
	{
		None = 0,
		READY_TO_RECORD = None,
		Record = 1,
		RECORDING = Record,
		SDHC_Record = 2,
		SDHC_NoRecord = 3,
		SDHC_Switch = 4,
		FORMATTING = 5,
		/// <summary>
		/// All three state bits set.
		/// </summary>
		SD_FLAG_ALL = 7,
	}

	/// <summary>
	/// How much of the record header a Smart recorder stores on its card.
	/// </summary>
	public enum SmartHeaderMode
	{
		HEADER_AUTO = 0,
		Short,
		Medium,
		Full,
	}

	public static class HeaderModeExtentions
	{
		/// <summary>
		/// Short, Medium and Full name the header explicitly; HEADER_AUTO leaves it to the device.
		/// </summary>
		public static bool IsExtended(this SmartHeaderMode Mode)
		{
			return Mode == SmartHeaderMode.Short || Mode == SmartHeaderMode.Medium || Mode == SmartHeaderMode.Full;
		}
	}

	/// <summary>
	/// The protocol classes the Smart protocols tell apart, by their role.
	/// </summary>
	public static class ProtocolClass
	{
		public const ProtocolClassID Direct = ProtocolClassID.PROTOCOL_SMART_USB;
		public const ProtocolClassID Standby = ProtocolClassID.PROTOCOL_SMART_WINUSB;
		public const ProtocolClassID SmartToms = ProtocolClassID.PROTOCOL_SMART_REMOTE;
		public const ProtocolClassID SmartUpper = ProtocolClassID.PROTOCOL_SMART_REMOTE_USB;
		public const ProtocolClassID SmartBLE = ProtocolClassID.PROTOCOL_SMART_BLE;
		public const ProtocolClassID SmartBLE_Standby = ProtocolClassID.PROTOCOL_SMART_BLE2;
		public const ProtocolClassID SmartBFB = ProtocolClassID.BFB;
		public const ProtocolClassID Protocol_1049122 = (ProtocolClassID)1049122;
		public const ProtocolClassID RALVIDOR_SMART_EEG_BT = ProtocolClassID.PROTOCOL_RALVIDOR_COM_BT;
		public const ProtocolClassID RALVIDOR_SMART_EEG_BT2 = ProtocolClassID.LLVCP_Bluetooth;
		public const ProtocolClassID RALVIDOR_SMART_EEG_BT3 = ProtocolClassID.LLVCP_BluetoothL;
		public const ProtocolClassID RALVIDOR_SMART_EEG_BT_3161 = ProtocolClassID.LLVCP_BluetoothL_V2;
	}

	/// <summary>
	/// Protocol modes the Smart protocols test for.
	/// </summary>
	public static class ModeFlags
	{
		/// <summary>
		/// The advanced command set keeps a parameter status and drives the accelerometer.
		/// </summary>
		public const ProtocolMode Advanced = ProtocolMode.NetworkV2;
	}

	/// <summary>
	/// Start header of a card record: the date and time of the start (year since 2000, month,
	/// day, hour, minute, second) and the record length in seconds, little-endian 32 bit.
	/// </summary>
	public class SmartStartHeader
	{
		public DateTime HeaderDateTime;

		/// <summary>
		/// 0xFFFFFFFE asks for a record without end.
		/// </summary>
		public uint RecordLength;

		public byte[] GetContents()
		{
			byte[] b = new byte[10];
			b[0] = (byte)(HeaderDateTime.Year - 2000);
			b[1] = (byte)HeaderDateTime.Month;
			b[2] = (byte)HeaderDateTime.Day;
			b[3] = (byte)HeaderDateTime.Hour;
			b[4] = (byte)HeaderDateTime.Minute;
			b[5] = (byte)HeaderDateTime.Second;
			ByteProcess.PutInt(b, 6, unchecked((int)RecordLength));
			return b;
		}
	}

	/// <summary>
	/// The access-point record a Wi-Fi capable Smart device keeps, as the device stores it; it is
	/// read from an access-point info and written back unchanged.
	/// </summary>
	public struct WifiSettings
	{
		private readonly byte[] contents;

		public WifiSettings(byte[] Contents)
		{
			contents = Contents;
		}

		/// <summary>
		/// A copy of the record; empty when none was read.
		/// </summary>
		public byte[] GetContents()
		{
			return contents == null ? new byte[0] : (byte[])contents.Clone();
		}
	}
}
