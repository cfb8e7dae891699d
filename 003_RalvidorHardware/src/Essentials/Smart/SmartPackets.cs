using System;

namespace Ralvidor.Essentials.Smart
{
	/// <summary>
	/// A received Smart frame: 0xA5, type, address, data count, checksum, the data bytes, 0x5A.
	/// The core has checked the delimiters and the checksum before it builds the packet.
	/// </summary>
	public class PacketBase : IThreadablePacket
	{
		/// <summary>
		/// Bytes in front of the data: start byte, type, address, count and checksum.
		/// </summary>
		public const int HeaderSize = 5;

		public SmartConst.PacketType packetType;

		/// <summary>
		/// The whole frame as received.
		/// </summary>
		protected byte[] frame;

		public PacketBase(byte[] buffer)
		{
			frame = buffer ?? new byte[0];
			packetType = frame.Length > 1 ? (SmartConst.PacketType)frame[1] : SmartConst.PacketType.Undefined;
		}

		/// <summary>
		/// Number of data bytes between the header and the trailing 0x5A.
		/// </summary>
		public int GetDataLength()
		{
			return Math.Max(0, frame.Length - HeaderSize - 1);
		}

		/// <summary>
		/// Data byte at Index, or 0 past the end of the data.
		/// </summary>
		protected byte GetData(int Index)
		{
			return Index < GetDataLength() ? frame[HeaderSize + Index] : (byte)0;
		}

		/// <summary>
		/// Little-endian 32-bit data word at Index, or 0 where the data ends before it.
		/// </summary>
		protected int GetDataInt(int Index)
		{
			return Index + 4 <= GetDataLength() ? ByteProcess.GetInt(frame, HeaderSize + Index) : 0;
		}

		/// <summary>
		/// Count data bytes from Index, or null where the data ends before them.
		/// </summary>
		protected byte[] GetDataBytes(int Index, int Count)
		{
			if (Count <= 0 || Index + Count > GetDataLength())
			{
				return null;
			}
			byte[] result = new byte[Count];
			Array.Copy(frame, HeaderSize + Index, result, 0, Count);
			return result;
		}

		public int GetPacketTypeCode()
		{
			return (int)packetType;
		}

		public virtual int GetPacketSubTypeCode()
		{
			return 0;
		}
	}

	/// <summary>
	/// Signal frame: four little-endian 32-bit service words (five in SIGNAL_D2X2 frames, the
	/// fifth being the packet counter of 64-channel devices), then the samples as 24-bit
	/// big-endian values, tick by tick and channel by channel.
	/// </summary>
	public class PacketSignals : PacketBase
	{
		public PacketSignals(byte[] buffer)
			: base(buffer)
		{
		}

		public int ServiceWordCount
		{
			get { return packetType == SmartConst.PacketType.SIGNAL_D2X2 ? 5 : 4; }
		}

		/// <summary>
		/// Service word Index, or 0 beyond the service words.
		/// </summary>
		public int GetServiceData(int Index)
		{
			if (Index < 0 || Index >= ServiceWordCount)
			{
				return 0;
			}
			return GetDataInt(Index * 4);
		}

		/// <summary>
		/// Sample Index in the top three bytes of the result, so that an arithmetic shift right by
		/// 8 gives the signed 24-bit value. 0 past the last sample.
		/// </summary>
		public int GetSignalData(int Index)
		{
			int offset = ServiceWordCount * 4 + Index * 3;
			if (Index < 0 || offset + 3 > GetDataLength())
			{
				return 0;
			}
			return (GetData(offset) << 24) | (GetData(offset + 1) << 16) | (GetData(offset + 2) << 8);
		}
	}

	/// <summary>
	/// Confirmation frame: the command byte it answers, then its status byte.
	/// </summary>
	public class PacketConfirm : PacketBase
	{
		public PacketConfirm(byte[] buffer)
			: base(buffer)
		{
		}

		public SmartConst.DeviceCommand Command
		{
			get { return (SmartConst.DeviceCommand)GetData(0); }
		}

		public SmartConst.ConfirmStatus Status
		{
			get { return (SmartConst.ConfirmStatus)GetData(1); }
		}
	}

	/// <summary>
	/// Info frame. The first data byte is the info type. An access-point info carries the stored
	/// access-point record after it; every other info carries the status block below, and a
	/// shorter frame leaves the missing fields at 0 (arrays at null).
	/// </summary>
	/// <remarks>
	/// Status block offsets in the data: 1 device ID (16 bit); 3-6 program version, subversion,
	/// base version, base subversion; 7 serial number (32 bit); 11 chip channel count; 12 battery
	/// percent; 13 SD card state; 14 electrode flags; 15 standby timeout in minutes; 16 total
	/// clusters; 20 free clusters (signed); 24 bytes per cluster; 28 record length and 32 its
	/// limit in seconds (signed); 36-38 bytes per sample at 250, 500 and 2000 Hz; 39 referent bytes
	/// and 47 shorted electrode bytes (8 each); 55 on the ADS gain codes. Multi-byte fields are
	/// little-endian.
	/// </remarks>
	public class PacketInfoEx : PacketBase
	{
		public const int RefBytesOffset = 39;
		public const int ShortsBytesOffset = 47;
		public const int ElectrodeBytesCount = 8;
		public const int ADSGainsOffset = 55;

		public PacketInfoEx(byte[] buffer)
			: base(buffer)
		{
		}

		public SmartConst.InfoType InfoType
		{
			get { return (SmartConst.InfoType)GetData(0); }
		}

		public override int GetPacketSubTypeCode()
		{
			return (int)InfoType;
		}

		public int DeviceID { get { return GetData(1) | (GetData(2) << 8); } }

		public byte ProgramVersion { get { return GetData(3); } }

		public byte ProgramSubVersion { get { return GetData(4); } }

		public byte ProgramBaseVersion { get { return GetData(5); } }

		public byte ProgramBaseSubVersion { get { return GetData(6); } }

		public uint DeviceSerialNumber { get { return (uint)GetDataInt(7); } }

		public int ChannelCount { get { return GetData(11); } }

		public int BatteryPercents { get { return GetData(12); } }

		public SDCardState SDState { get { return (SDCardState)GetData(13); } }

		public ElectrodeHardwareFlags ElectrodeFlags { get { return (ElectrodeHardwareFlags)GetData(14); } }

		public int StandByTimeOutMinutes { get { return GetData(15); } }

		public long TotalClusters { get { return (uint)GetDataInt(16); } }

		public long FreeClusters { get { return GetDataInt(20); } }

		public long BytesPerCluster { get { return (uint)GetDataInt(24); } }

		public int RecordLengthSeconds { get { return GetDataInt(28); } }

		public int RecordLengthLimitSeconds { get { return GetDataInt(32); } }

		/// <summary>
		/// Bytes one sample takes on the card at 250, 500 or 2000 Hz; 0 for other rates.
		/// </summary>
		public int GetBytesPerSample(int SamplingFrequency)
		{
			switch (SamplingFrequency)
			{
				case 250:
					return GetData(36);
				case 500:
					return GetData(37);
				case 2000:
					return GetData(38);
				default:
					return 0;
			}
		}

		public byte[] RefBytes { get { return GetDataBytes(RefBytesOffset, ElectrodeBytesCount); } }

		public byte[] ShortsBytes { get { return GetDataBytes(ShortsBytesOffset, ElectrodeBytesCount); } }

		public byte[] ADSGains { get { return GetDataBytes(ADSGainsOffset, GetDataLength() - ADSGainsOffset); } }

		/// <summary>
		/// The access-point record of a READ_ACCESS_POINT info.
		/// </summary>
		public WifiSettings Settings
		{
			get { return new WifiSettings(GetDataBytes(1, GetDataLength() - 1)); }
		}
	}

	/// <summary>
	/// Event frame. The first data byte is the event type, followed by one layout for every
	/// event: 1 SD card state, 2 battery percent, 3 stimulator battery percent, 4 stimulator
	/// state, 5 electrode flags, 6 battery flags, 7 update mode flag, 8 record length and 12 its
	/// limit in seconds (signed little-endian 32 bit).
	/// </summary>
	public class PacketEvent : PacketBase
	{
		public PacketEvent(byte[] buffer)
			: base(buffer)
		{
		}

		public SmartConst.EventType EventType { get { return (SmartConst.EventType)GetData(0); } }

		public override int GetPacketSubTypeCode()
		{
			return (int)EventType;
		}

		public SDCardState SDState { get { return (SDCardState)GetData(1); } }

		public int BatteryPercents { get { return GetData(2); } }

		public int StimBatteryPercents { get { return GetData(3); } }

		public StimulatorState StimState { get { return (StimulatorState)GetData(4); } }

		public ElectrodeHardwareFlags ElectodeFlags { get { return (ElectrodeHardwareFlags)GetData(5); } }

		/// <summary>
		/// Bit 0 set means external power.
		/// </summary>
		public int BatteryFlags { get { return GetData(6); } }

		public bool UdpateMode { get { return GetData(7) != 0; } }

		public int RecordLengthSeconds { get { return GetDataInt(8); } }

		public int RecordLengthLimitSeconds { get { return GetDataInt(12); } }
	}

	/// <summary>
	/// Command frame to the device. It is framed like a received one, with the command byte in
	/// the type position and address 0.
	/// </summary>
	public class PacketCommand
	{
		public PacketCommand(SmartConst.DeviceCommand Command, byte[] Data)
		{
			int count = Data == null ? 0 : Data.Length;
			Contents = new byte[PacketBase.HeaderSize + count + 1];
			Contents[0] = 0xA5;
			Contents[1] = (byte)Command;
			Contents[2] = 0;
			Contents[3] = (byte)count;
			Contents[4] = (byte)((Contents[1] + Contents[2] + Contents[3]) & 0xFF);
			if (count > 0)
			{
				Array.Copy(Data, 0, Contents, PacketBase.HeaderSize, count);
			}
			Contents[Contents.Length - 1] = 0x5A;
		}

		public byte[] Contents { get; private set; }

		public int ContentsLength { get { return Contents.Length; } }
	}
}
