using System;
using System.Text;

namespace Ralvidor.Essentials.Nonin
{
	/// <summary>
	/// A packet received from a pulse oximeter.
	/// </summary>
	public class PacketBase : IThreadablePacket
	{
		public NoninConst.PacketType packetType;

		/// <summary>
		/// The bytes of the packet as received; empty for single-byte ACK and NAK replies.
		/// </summary>
		protected byte[] packetdata;

		public PacketBase(NoninConst.PacketType packetType, byte[] buffer)
		{
			this.packetType = packetType;
			packetdata = buffer ?? new byte[0];
		}

		public int GetPacketTypeCode()
		{
			return (int)packetType;
		}

		public int GetPacketSubTypeCode()
		{
			return 0;
		}
	}

	/// <summary>
	/// Streaming frame of five bytes: status (top bit set, bit 0 marks the first frame of a
	/// 25-frame block, bit 4 the sensor alarm), plethysmogram high and low byte, the data byte
	/// of the block position, and a checksum.
	/// </summary>
	public class PacketSignals : PacketBase
	{
		private readonly NoninConst.SignalPacketPrecision precision;

		public PacketSignals(byte[] buffer, NoninConst.SignalPacketPrecision precision)
			: base(NoninConst.PacketType.Streaming, buffer)
		{
			this.precision = precision;
		}

		private int Get(int Index)
		{
			return Index < packetdata.Length ? packetdata[Index] : 0;
		}

		/// <summary>
		/// The plethysmogram sample: both bytes at 16-bit precision, the high byte alone at 8 bits.
		/// </summary>
		public int PlethData
		{
			get { return precision == NoninConst.SignalPacketPrecision.Bit16 ? (Get(1) << 8) | Get(2) : Get(1); }
		}

		/// <summary>
		/// The status byte in bits 0 to 7 and the data byte in bits 8 to 15.
		/// </summary>
		public int ServiceData
		{
			get { return Get(0) | (Get(3) << 8); }
		}
	}

	/// <summary>
	/// Operation request: STX, operation code, payload length, payload, ETX.
	/// </summary>
	public class PacketOperation
	{
		public PacketOperation(NoninConst.OperationCode OpCode, byte[] Data)
		{
			int count = Data == null ? 0 : Data.Length;
			Contents = new byte[3 + count + 1];
			Contents[0] = NoninConst.STX;
			Contents[1] = (byte)OpCode;
			Contents[2] = (byte)count;
			if (count > 0)
			{
				Array.Copy(Data, 0, Contents, 3, count);
			}
			Contents[Contents.Length - 1] = NoninConst.ETX;
		}

		public byte[] Contents { get; private set; }

		public int ContentsLength { get { return Contents.Length; } }
	}

	/// <summary>
	/// Reply to an operation: a bare ACK or NAK, or an answer framed like the request, whose
	/// payload starts at byte 3.
	/// </summary>
	public class PacketOperationAnswer : PacketBase
	{
		public PacketOperationAnswer(NoninConst.PacketType packetType)
			: base(packetType, null)
		{
		}

		public PacketOperationAnswer(byte[] buffer)
			: base(NoninConst.PacketType.OperationAnswer, buffer)
		{
		}

		/// <summary>
		/// The payload, or an empty array for ACK and NAK.
		/// </summary>
		public byte[] Payload
		{
			get
			{
				if (packetdata.Length < 4)
				{
					return new byte[0];
				}
				int len = Math.Min(packetdata[2], packetdata.Length - 4);
				byte[] p = new byte[len];
				Array.Copy(packetdata, 3, p, 0, len);
				return p;
			}
		}

		/// <summary>
		/// Result code of a Bluetooth timeout operation, the first payload byte; -1 without one.
		/// </summary>
		public int BlueToothTimeoutResult()
		{
			byte[] p = Payload;
			return p.Length > 0 ? p[0] : -1;
		}

		/// <summary>
		/// Firmware revision: the first three payload bytes are major, minor and build.
		/// </summary>
		public void GetRevisionInfo(ref byte Major, ref byte Minor, ref byte Build)
		{
			byte[] p = Payload;
			if (p.Length >= 3)
			{
				Major = p[0];
				Minor = p[1];
				Build = p[2];
			}
		}

		/// <summary>
		/// Model number of a GetModel answer for item 5: the echoed item byte, then ASCII text.
		/// </summary>
		public string GetModelName()
		{
			return GetText();
		}

		/// <summary>
		/// Serial number of a GetModel answer for item 2: the echoed item byte, then ASCII text.
		/// </summary>
		public string GetSerialNumber()
		{
			return GetText();
		}

		private string GetText()
		{
			byte[] p = Payload;
			if (p.Length < 2)
			{
				return string.Empty;
			}
			return Encoding.ASCII.GetString(p, 1, p.Length - 1).TrimEnd('\0', ' ');
		}
	}
}
