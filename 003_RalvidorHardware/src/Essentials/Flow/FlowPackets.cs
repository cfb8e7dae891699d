using System;

namespace Ralvidor.Essentials.Flow
{
	/// <summary>
	/// Packet type, the byte at offset 14 of the header. The periodic stream is the stream
	/// packet.
	/// </summary>
	public enum PacketType : byte
	{
		Control = 0x01,
		ACK = 0x02,
		Poll = 0x03,
		Stream = 0x04,
		PACK_ASYNC_PERIODIC = Stream,
	}

	/// <summary>
	/// Address of a node on the link.
	/// </summary>
	public enum NodeID : byte
	{
		PRIMARY = 0x01,
		BROADCAST = 0xFF,
	}

	/// <summary>
	/// Command of a control packet.
	/// </summary>
	public enum CmdID : byte
	{
		BLTCON_SW_DETECT = 0x01,
		BLTCON_IDENT_HARDWARE,
		BLTCON_SW_START,
		BLTCON_SW_STOP,
		BLTCON_SW_STIMULATE,
		BLTCON_SW_SETPARAM_LEDSTATE,
		BLTCON_REG_EXT_WRITE,
		BLTCON_REG_EXT_READ,
	}

	/// <summary>
	/// Result byte of an acknowledgement; anything else refuses the command.
	/// </summary>
	public enum AckResult : byte
	{
		ACK = 0,
	}

	/// <summary>
	/// Header common to every packet: marker (0x80000000), total packet size, CRC-32 of the bytes
	/// from offset 10 on, receiving and sending node, packet type at offset 14. All little-endian.
	/// </summary>
	public class FlowPacketHeader
	{
		public const int Size = 16;

		public uint Marker;
		public ushort PacketSize;
		public uint Crc32;
		public NodeID ReceiveNodeID;
		public NodeID SentNodeID;
		public PacketType PackType;

		internal void Read(byte[] b)
		{
			Marker = (uint)ByteProcess.GetInt(b, 0);
			PacketSize = ByteProcess.GetUshort(b, 4);
			Crc32 = (uint)ByteProcess.GetInt(b, 6);
			ReceiveNodeID = (NodeID)b[10];
			SentNodeID = (NodeID)b[11];
			PackType = (PacketType)b[14];
		}

		internal void Write(byte[] b)
		{
			ByteProcess.PutInt(b, 0, unchecked((int)Marker));
			b[4] = (byte)PacketSize;
			b[5] = (byte)(PacketSize >> 8);
			ByteProcess.PutInt(b, 6, unchecked((int)Crc32));
			b[10] = (byte)ReceiveNodeID;
			b[11] = (byte)SentNodeID;
			b[14] = (byte)PackType;
		}
	}

	/// <summary>
	/// The fixed part of a packet: the header and, per type, the fields after it.
	/// </summary>
	public class FlowPacketData
	{
		public FlowPacketHeader header = new FlowPacketHeader();
	}

	/// <summary>
	/// Control packet fields: command counter at 16 and command at 17.
	/// </summary>
	public class ControlPacketData : FlowPacketData
	{
		public byte CmdCtr;
		public byte CmdID;
	}

	/// <summary>
	/// Acknowledgement fields: counter of the acknowledged command at 16, the command at 17 and
	/// the result at 18.
	/// </summary>
	public class AckPacketData : FlowPacketData
	{
		public byte CmdCtr;
		public byte CmdID;
		public AckResult Result;
	}

	/// <summary>
	/// Stream fields: channel stream ID at 16 and the sample counter at 18.
	/// </summary>
	public class StreamPacketData : FlowPacketData
	{
		public byte ChnlID;
		public uint SampleCtr;
	}

	/// <summary>
	/// The variable part of a packet after its fixed fields, as bytes and as little-endian 32-bit
	/// words.
	/// </summary>
	public class FlowPayload
	{
		public byte[] Bytes = new byte[0];

		public int[] Ints = new int[0];

		public void SetSize(int Count)
		{
			Bytes = new byte[Math.Max(0, Count)];
			Ints = new int[Bytes.Length / 4];
		}

		internal void Read(byte[] b, int Offset, int Count)
		{
			SetSize(Math.Max(0, Math.Min(Count, b.Length - Offset)));
			Array.Copy(b, Offset, Bytes, 0, Bytes.Length);
			for (int i = 0; i < Ints.Length; i++)
			{
				Ints[i] = ByteProcess.GetInt(Bytes, i * 4);
			}
		}
	}

	/// <summary>
	/// A packet of the flow link.
	/// </summary>
	public class PacketBase
	{
		public const uint Marker = 0x80000000;
		public const int MaxPacketSize = 4096;

		protected readonly FlowPacketData data;

		/// <summary>
		/// The bytes given to SetBytes.
		/// </summary>
		protected byte[] raw = new byte[0];

		/// <summary>
		/// CRC the core computed over the received bytes, to compare with the header's.
		/// </summary>
		public uint PrecalculatedCRC;

		public FlowPayload Data = new FlowPayload();

		protected PacketBase(FlowPacketData data)
		{
			this.data = data;
		}

		public FlowPacketData packetdata { get { return data; } }

		public static bool IsMarker(uint Value)
		{
			return Value == Marker;
		}

		public static bool PacketSizeValid(int Size)
		{
			return Size >= FlowPacketHeader.Size && Size <= MaxPacketSize;
		}

		public static bool PacketTypeValid(byte Type)
		{
			return Enum.IsDefined(typeof(PacketType), Type);
		}

		/// <summary>
		/// Size of the header and the fixed fields, where the payload starts.
		/// </summary>
		public virtual int GetStructureSize()
		{
			return FlowPacketHeader.Size;
		}

		public void SetBytes(byte[] Bytes)
		{
			raw = Bytes ?? new byte[0];
		}

		/// <summary>
		/// Parses the header, the fixed fields and the payload out of the bytes given to SetBytes.
		/// </summary>
		public void UpdateHeaderData()
		{
			if (raw.Length < GetStructureSize())
			{
				return;
			}
			data.header.Read(raw);
			ReadFields(raw);
			Data.Read(raw, GetStructureSize(), raw.Length - GetStructureSize());
		}

		protected virtual void ReadFields(byte[] b)
		{
		}

		protected virtual void WriteFields(byte[] b)
		{
		}

		/// <summary>
		/// The packet as sent: header, fixed fields and payload bytes.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] b = new byte[GetStructureSize() + Data.Bytes.Length];
			data.header.Write(b);
			WriteFields(b);
			Array.Copy(Data.Bytes, 0, b, GetStructureSize(), Data.Bytes.Length);
			return b;
		}
	}

	public class PacketControl : PacketBase
	{
		public PacketControl()
			: base(new ControlPacketData())
		{
		}

		public new ControlPacketData packetdata { get { return (ControlPacketData)data; } }

		public override int GetStructureSize()
		{
			return FlowPacketHeader.Size + 2;
		}

		protected override void ReadFields(byte[] b)
		{
			packetdata.CmdCtr = b[16];
			packetdata.CmdID = b[17];
		}

		protected override void WriteFields(byte[] b)
		{
			b[16] = packetdata.CmdCtr;
			b[17] = packetdata.CmdID;
		}
	}

	public class PacketAck : PacketBase
	{
		public PacketAck()
			: base(new AckPacketData())
		{
		}

		public new AckPacketData packetdata { get { return (AckPacketData)data; } }

		public AckResult Result { get { return packetdata.Result; } }

		public override int GetStructureSize()
		{
			return FlowPacketHeader.Size + 3;
		}

		protected override void ReadFields(byte[] b)
		{
			packetdata.CmdCtr = b[16];
			packetdata.CmdID = b[17];
			packetdata.Result = (AckResult)b[18];
		}

		protected override void WriteFields(byte[] b)
		{
			b[16] = packetdata.CmdCtr;
			b[17] = packetdata.CmdID;
			b[18] = (byte)packetdata.Result;
		}
	}

	/// <summary>
	/// One tick of a channel stream: the service words, then the channel samples, as 32-bit words
	/// of the payload.
	/// </summary>
	public class PacketStream : PacketBase
	{
		public PacketStream()
			: base(new StreamPacketData())
		{
		}

		public new StreamPacketData packetdata { get { return (StreamPacketData)data; } }

		public ChannelStreamID StreamID { get { return (ChannelStreamID)packetdata.ChnlID; } }

		public override int GetStructureSize()
		{
			return FlowPacketHeader.Size + 6;
		}

		protected override void ReadFields(byte[] b)
		{
			packetdata.ChnlID = b[16];
			packetdata.SampleCtr = (uint)ByteProcess.GetInt(b, 18);
		}

		protected override void WriteFields(byte[] b)
		{
			b[16] = packetdata.ChnlID;
			ByteProcess.PutInt(b, 18, unchecked((int)packetdata.SampleCtr));
		}
	}

	/// <summary>
	/// Keep-alive packet: the header alone.
	/// </summary>
	public class PacketPoll : PacketBase
	{
		public PacketPoll()
			: base(new FlowPacketData())
		{
		}
	}
}
