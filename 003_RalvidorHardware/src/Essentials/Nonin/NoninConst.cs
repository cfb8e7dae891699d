using System;

namespace Ralvidor.Essentials.Nonin
{
	/// <summary>
	/// Codes of the pulse oximeter serial protocol. Replies are single ACK or NAK bytes, operation
	/// answers framed as STX, operation code, length, payload, ETX, or streaming frames whose first
	/// byte has its top bit set.
	/// </summary>
	public static class NoninConst
	{
		public const byte STX = 0x02;
		public const byte ETX = 0x03;

		/// <summary>
		/// The reply kinds; ACK, NAK and Operation are the bytes that start them on the wire.
		/// </summary>
		public enum PacketType : byte
		{
			Unknown = 0,
			Operation = STX,
			ACK = 0x06,
			NAK = 0x15,
			OperationAnswer = 0x40,
			Streaming = 0x80,
		}

		/// <summary>
		/// Operation code, the byte after STX.
		/// </summary>
		public enum OperationCode : byte
		{
			OpSetDataFormat = 0x70,
			OpSetBluetoothTimeout = 0x71,
			GetModel = 0x72,
			GetRevisionInfo = 0x73,
			OpDeviceOperationalModeActive = 0x74,
			OpDeviceOperationalModeSleep = 0x75,
		}

		/// <summary>
		/// Streaming data format, sent as the format byte of OpSetDataFormat. The Bluetooth signal
		/// stream is format 7, five-byte frames with a 16-bit plethysmogram.
		/// </summary>
		public enum StreamingDataFormat : byte
		{
			Unknown = 0,
			TimestampPDF7 = 7,
			BluetoothSignals = TimestampPDF7,
			PARSED_8BIT = 8,
			PARSED_TIMESTAMP_SST_VAL_DST_8BIT = 0x0B,
			PARSED_TIMESTAMP_AND_CONTINUOUS_SC_AND_SEARCH_STATUS = 0x0C,
			NextPacket = 0x0D,
			Sleep = 0x0F,
		}

		/// <summary>
		/// Width of the plethysmogram value in a streaming frame.
		/// </summary>
		public enum SignalPacketPrecision
		{
			Bit8,
			Bit16,
		}

		/// <summary>
		/// Format 7 carries a 16-bit plethysmogram; the parsed formats carry 8 bits.
		/// </summary>
		public static SignalPacketPrecision GetPrecision(StreamingDataFormat Format)
		{
			return Format == StreamingDataFormat.TimestampPDF7 ? SignalPacketPrecision.Bit16 : SignalPacketPrecision.Bit8;
		}

		public static bool OperationCodeValid(byte Code)
		{
			return Enum.IsDefined(typeof(OperationCode), Code);
		}
	}
}
