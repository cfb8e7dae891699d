/*
 * Turns a raw byte stream from a device connection into typed packets, and sends control commands
 * that can wait for acknowledgements. ParseNextPacket pulls data into the shared fifo through
 * CheckAvailableData and scans it for a valid header. It hands each complete packet to
 * ExtractPacket, which builds the packet object and moves ScanStart past it. SendControlPacket_
 * builds a control packet, stamps it with a CRC, writes it, and can call WaitAckPacket, which
 * loops over ParseNextPacket until an ACK with the matching command counter arrives.
 * CommandCounter is shared by sending and waiting, so an ACK wait needs the counter value that was
 * used when its command was sent.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ralvidor.Essentials.Flow;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol.Flow
{
	internal class FlowCoreBase : CoreBase
	{
		const int AvailableLimitMin = 1024;
		const int AvailableLimitMax = 4096;
		const int ExtractNextPacketWaitTime = 100;
		/// <summary>
		/// Parsing pulls more data only when fewer than this many bytes are buffered, so a large
		/// backlog is scanned before the connection is read again.
		/// </summary>
		int AvailableLimit = AvailableLimitMin;

		public FlowCoreBase()
		{
			CreateReceiveBuffer();
		}

#region Packets parameters
		public bool StreamPacketsEnabled = true;
		public bool PollPacketsEnabled = true;
		public bool AckPacketsEnabled = true;
		public bool ControlPacketsEnabled = true;
		public bool CRCCheckEnabled = true;
		/// <summary>
		/// Offset passed to CalcCRC when checking received packets; SendControlPacket_ uses the
		/// same value, 10, for outgoing ones.
		/// </summary>
		protected int CRCStartIndex = 10;
#endregion

		/// <summary>
		/// Types other than the four listed count as disabled, so ParseNextPacket skips them whole.
		/// </summary>
		public bool PacketTypeEnabled(PacketType pType)
		{
			if (pType == PacketType.Stream) return StreamPacketsEnabled;
			if (pType == PacketType.Poll) return PollPacketsEnabled;
			if (pType == PacketType.ACK) return AckPacketsEnabled;
			if (pType == PacketType.Control) return ControlPacketsEnabled;
			return false;
		}

		/// <summary>
		/// Returns the next complete packet of an enabled type, or null when ErrorCode becomes set
		/// or no packet is found within about ExtractNextPacketWaitTime milliseconds. Each pass
		/// reads more data if needed and then scans byte by byte from ScanStart. ScanStart advances
		/// along with the scan, so discarded bytes are not scanned again.
		/// </summary>
		public PacketBase ParseNextPacket()
		{
			if (fifo == null) return null;
			Stopwatch chrono = new Stopwatch();
			chrono.Restart();
			do
			{
				long AvailableBytes = fifo.AvailableBytes;
				if (fifo.AvailableBytes < AvailableLimit)
				{
					var result = CheckAvailableData();
					AvailableBytes = fifo.AvailableBytes;
					if (result == GetAvailableStatus.GetAvailableFail)
					{
						// An error that is already recorded is kept, so only the first failure is
						// stored.
						if (ErrorCode == CoreErrorCode.None) ErrorCode = CoreErrorCode.AvailableFail;
					}
					else if (result == GetAvailableStatus.NoDataAvailable) Thread.Sleep(3);
					else if (result == GetAvailableStatus.ReadFail)
					{
						if (ErrorCode == CoreErrorCode.None) ErrorCode = CoreErrorCode.ConnectionTerminated;
					}
					if (ErrorCode != CoreErrorCode.None) return null;
				}
				if (AvailableBytes > 0)
				{
					long Index1 = fifo.ScanStart;
					// The scan stops 17 bytes short of ScanStop so the marker (offset 0), size
					// (offset 4) and type (offset 14) reads stay inside buffered data; e.g. with
					// ScanStart 0 and ScanStop 20, only indices 0, 1 and 2 are tried.
					while (Index1 < fifo.ScanStop - 17)
					{
						if (PacketBase.IsMarker(fifo.GetDWORD(Index1)))
						{
							int PacketSize = fifo.GetWORD(Index1 + sizeof(uint));
							if (PacketBase.PacketSizeValid(PacketSize))
							{
								byte PacketType = fifo.GetBYTE(Index1 + 14);
								if (PacketBase.PacketTypeValid(PacketType))
								{
									if (Index1 + PacketSize <= fifo.ScanStop)
									{
										PacketType pt = (PacketType)PacketType;
										if (PacketTypeEnabled(pt)) return ExtractPacket(pt, Index1, PacketSize);
										else
										{
											// A complete packet of a disabled type is skipped
											// whole rather than byte by byte.
											Index1 += PacketSize;
											fifo.ScanStart += PacketSize;
											continue;
										}
									}
									else
									{
										// The packet runs past ScanStop, so ScanStart is parked on
										// its marker and the scan breaks out; the outer loop then
										// reads more data and retries this header.
										fifo.ScanStart = Index1;
										break;
									}
								}
							}
						}
						Index1++;
						fifo.ScanStart++;
					}
				}
			} while (chrono.ElapsedMilliseconds <= ExtractNextPacketWaitTime);
			return null;
		}
		/// <summary>
		/// Builds the packet object for pType from Count bytes at Index and advances ScanStart past
		/// them. The CRC is computed over the raw bytes before SetBytes, and WaitAckPacket later
		/// compares it with the header's Crc32 field.
		/// </summary>
		internal PacketBase ExtractPacket(PacketType pType, long Index, int Count)
		{
			PacketBase p = null;
			switch (pType)
			{
				case PacketType.Poll: p = new PacketPoll(); break;
				case PacketType.ACK: p = new PacketAck(); break;
				case PacketType.Control: p = new PacketControl(); break;
				case PacketType.Stream: p = new PacketStream(); break;
				// Returns without moving ScanStart; ParseNextPacket passes only the four handled
				// types.
				default: return null;
			}
			if (p != null)
			{
				byte[] tmp = fifo.GetBYTES(Index, Count);
				p.PrecalculatedCRC = CalcCRC(tmp, CRCStartIndex);
				p.SetBytes(tmp);
				p.UpdateHeaderData();
			}
			fifo.ScanStart += Count;
			return p;
		}

		/// <summary>
		/// Gives true only for a Stream packet while StreamPacketsEnabled is set; any other type,
		/// and null, gives false.
		/// </summary>
		public virtual bool ProcessPacketDefault(PacketBase pct)
		{
			if (pct == null) return false;
			bool res = false;
			switch (pct.packetdata.header.PackType)
			{
				case PacketType.Stream:
					if (StreamPacketsEnabled)
					{
						res = true;
					}
					break;
			}
			return res;
		}

		/// <summary>
		/// Waits up to 500 ms for the ACK that carries the counter of the last sent command.
		/// </summary>
		public bool WaitAckPacket(CmdID CommandID, ref byte[] answer)
		{
			// SendControlPacket_ increments CommandCounter after sending, so the last sent counter
			// is one less, wrapped to 0–255: a counter of 0 gives 255, and a counter of 7 gives 6.
			return WaitAckPacket(CommandID, (CommandCounter + 255) % 256, 500, ref answer);
		}
		/// <summary>
		/// Drains packets until one arrives that is an ACK with result ACK, has a matching CRC (or
		/// CRC checking is off) and carries the required counter; other packets are consumed and
		/// dropped. The ACK payload is copied into answer, which stays null when the payload is
		/// empty. Returns false at once on a connection error, or sets ErrorCode to TimeOut after
		/// TimeOutInterval milliseconds.
		/// </summary>
		public bool WaitAckPacket(CmdID CommandID, int RequiredCommandCounter, int TimeOutInterval, ref byte[] answer)
		{
			answer = null;
			bool result = false;
			int T0 = Environment.TickCount;
			do
			{
				PacketBase p = ParseNextPacket();
				if (ErrorCode != CoreErrorCode.None) return result;
				PacketAck pa = p as PacketAck;
				if (pa != null && pa.Result == AckResult.ACK)
				{
					if (pa.PrecalculatedCRC == pa.packetdata.header.Crc32 || !CRCCheckEnabled)
					{
						if (pa.packetdata.CmdCtr == RequiredCommandCounter)
						{
							if (pa.Data.Bytes != null && pa.Data.Bytes.Length > 0)
							{
								answer = new byte[pa.Data.Bytes.Length];
								for (int j = 0; j < pa.Data.Bytes.Length; j++) answer[j] = pa.Data.Bytes[j];
							}
							result = true;
							return result;
						}
					}
				}
			} while (Environment.TickCount <= T0 + TimeOutInterval);
			ErrorCode = CoreErrorCode.TimeOut;
			return result;
		}

		/// <summary>
		/// True when SendControlPacket_ returns a counter, meaning the write succeeded and, if Wait
		/// is set, the ACK arrived.
		/// </summary>
		public bool SendControlPacket(NodeID ReceiveNodeID, NodeID SentNodeID, CmdID CommandID, bool Wait, params byte[] Params)
		{
			return SendControlPacket_(ReceiveNodeID, SentNodeID, CommandID, Wait, Params) != -1;
		}
		/// <summary>
		/// Returns the command counter used for this packet, or -1 when the write fails or the ACK
		/// does not arrive. The counter advances after every successful write, even if the ACK wait
		/// fails, and wraps from 255 to 0.
		/// </summary>
		public int SendControlPacket_(NodeID ReceiveNodeID, NodeID SentNodeID, CmdID CommandID, bool TestEnabled, params byte[] Params)
		{
			PacketControl pkt = new PacketControl();
			pkt.packetdata.header.Marker = 0x80000000;
			pkt.packetdata.header.SentNodeID = SentNodeID;
			pkt.packetdata.header.ReceiveNodeID = ReceiveNodeID;
			pkt.packetdata.header.PackType = PacketType.Control;
			// PacketSize covers the fixed structure plus the parameter bytes.
			pkt.packetdata.header.PacketSize = (ushort)(pkt.GetStructureSize() + Params.Length);
			pkt.packetdata.CmdCtr = (byte)CommandCounter;
			pkt.packetdata.CmdID = (byte)CommandID;
			pkt.Data.SetSize(Params.Length);
			for (int i = 0; i < Params.Length; i++) pkt.Data.Bytes[i] = Params[i];
			byte[] buffer = pkt.GetBytes();
			// The CRC is stored little-endian in bytes 6–9; e.g. 0x12345678 is stored as 0x78,
			// 0x56, 0x34, 0x12.
			uint CRC = CalcCRC(buffer, 10);
			buffer[6] = (byte)(CRC & 0xFF);
			buffer[7] = (byte)((CRC & 0xFF00) >> 8);
			buffer[8] = (byte)((CRC & 0xFF0000) >> 16);
			buffer[9] = (byte)((CRC & 0xFF000000) >> 24);
			bool result = Write(buffer, buffer.Length);
			int cmdCtr = -1;
			if (result)
			{
				byte[] answer = null;
				if (TestEnabled)
				{
					// The wait uses the current counter, before the increment below.
					if (result) result = WaitAckPacket(CommandID, CommandCounter, 500, ref answer);
				}
				if (result) cmdCtr = CommandCounter;
				CommandCounter++; if (CommandCounter == 256) CommandCounter = 0;
			}
			return cmdCtr;
		}

		/// <summary>
		/// Returns 0 unless a subclass overrides it; both received and sent CRCs come from here.
		/// </summary>
		protected virtual uint CalcCRC(byte[] buffer, int Offset)
		{
			return 0;
		}
		/// <summary>
		/// Reads at most one receive buffer's worth of pending bytes and maps the outcome to a
		/// status. Nothing pending gives NoDataAvailable, a negative read count gives
		/// GetAvailableFail, and zero gives ReadFail. An error set during the read gives Exception,
		/// and a positive count leaves Undefined, which ParseNextPacket does not treat as an error.
		/// </summary>
		protected override Ralvidor.Essentials.GetAvailableStatus CheckAvailableData()
		{
			int Available = GetAvailableForRead();
			var Result = GetAvailableStatus.Undefined;
			if (errorCode != CoreErrorCode.None) return GetAvailableStatus.GetAvailableFail;
			if (Available > 0)
			{
				int Readed = -2;
				uint ReceiveBufferSize = (uint)receivebuffer.Length;
				uint DataSize = (uint)Available;
				if (DataSize > ReceiveBufferSize) DataSize = ReceiveBufferSize;
				Readed = Read(DataSize, true);
				if (errorCode != CoreErrorCode.None) return GetAvailableStatus.Exception;
				if (Readed < 0) Result = GetAvailableStatus.GetAvailableFail;
				else
					if (Readed == 0) Result = GetAvailableStatus.ReadFail;
			}
			else Result = GetAvailableStatus.NoDataAvailable;
			return Result;
		}
	}
}
