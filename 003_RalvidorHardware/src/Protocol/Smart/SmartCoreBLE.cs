/*
 * Streams data from BLE devices whose names start with "MBFB". Enumerate lists matching devices,
 * and Connect opens one by numeric address, resets the receive ring and subscribes to
 * notifications. OnCharacteristicsChanged reads a 16-bit device pointer from each notification's
 * trailing bytes and drops repeats. It flags packets that land whole payloads past the awaited
 * pointer, then BgmReadResult copies the data into a 16 KB ring and advances the write pointer.
 * CheckAvailableData and Read drain the ring byte by byte into receivebuffer and the FIFO.
 * _ptrWrite, _ptrRead and _bytesBalance2 are shared between the notification path and the reading
 * path.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using BTHLEFW;
using Ralvidor.Hardware.Protocol.Smart.Core;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Ralvidor.Hardware.Protocol.Smart
{
	internal class SmartCoreBLE : SmartCoreBase
	{
		#region BFB
		private const string RalvidorBFBDeviceBaseID = "MBFB";
		#endregion

		private BLEDevice bleDevice;
		const int ConnectTimeOut = 4000;


		/// <summary>
		/// Current ptrWrite position in a local buffer
		/// </summary>
		private volatile uint _ptrWrite = 0;
		/// <summary>
		/// Read index into _bufRaw, wrapped with c_lenRawBufMask like _ptrWrite.
		/// </summary>
		private volatile uint _ptrRead = 0;
		private byte[] _bufRaw = null;
		private byte[] _header = null;
		/// <summary>
		/// Wraps device-side pointers to 13 bits, range 0..8191.
		/// </summary>
		internal const ushort PTR_MASK = 0x1FFF; //8191
		/// <summary>
		/// Marks that no device pointer has been seen or awaited yet.
		/// </summary>
		private const ushort NO_AWAIT_PTR = 0xFFFF;    // 65535
		public const int PACKET_HEADER_LEN = 5;
		internal const uint PAYLOAD_SIZE = 241;         // 241
		private const uint c_lenRawBuf = 16 * 1024;
		/// <summary>
		/// Works as a mask because 16384 is a power of two, e.g. (16380 + 10) &amp; 16383 = 6.
		/// </summary>
		private const uint c_lenRawBufMask = c_lenRawBuf - 1;

		private object objLock = new object();

		private class CorrectionPtr
		{
			internal uint ptrWrite;
			internal ushort ptrCorrection;
			internal CorrectionPtr(uint ptrWrite, ushort ptrCorrection)
			{
				this.ptrWrite = ptrWrite;
				this.ptrCorrection = ptrCorrection;
			}
		}

		private Queue<CorrectionPtr> _CorrectionPtrs = new Queue<CorrectionPtr>(10);

		private ushort _ptrReadPrev = NO_AWAIT_PTR;

		private ushort _ptrReadAwaited = NO_AWAIT_PTR;

		/// <summary>
		/// Bytes written into the ring but not yet read. It separates empty from full when both
		/// pointers are equal, and it is the count GetAvailableForRead reports.
		/// </summary>
		private int _bytesBalance2 = 0;

		private static Guid _guidRalvidorService = new Guid("{65f14471-94a7-4781-9716-9320514f660d}");
		private static Guid _guidBfbTxData = new Guid("962318e4-da93-4ca1-a98a-d6215fba0480");
		private static Guid _guidBfbRxData = new Guid("0ad43157-9ac2-4890-8923-971ef3dbe97d");
		private static Guid _guidBfbConfirm = new Guid("5c64670e-7f6f-4581-b9b0-2202565fa13b");
		private static Guid _guidBfbCorrectionData = new Guid("4b9bba6f-1bf3-4a94-b068-cfebd6966c35");

		private bool _bParseEna = true;

		public SmartCoreBLE()
			: base()
		{
		}

		/// <summary>
		/// Enumerates cores available by this driver
		/// </summary>
		internal override List<DeviceDescription> Enumerate()
		{
			#region ENUMERATE BFB

			#region BLT
			List<DeviceDescription> DDs = new List<DeviceDescription>();
			List<BLEDeviceDescription> BLEDDs = new List<BLEDeviceDescription>();
			BLEEnumerateResult Result = BLECommon.Enumerate(BLEDDs);
			if (Result == BLEEnumerateResult.OK)
			{
				bool RalvidorDeviceFound = false;
				foreach (BLEDeviceDescription BDD in BLEDDs)
				{
					// The ToUpper call makes the prefix match case-insensitive. The rest of the
					// name becomes the serial, e.g. "MBFB0123" gives "0123", and a bare "MBFB"
					// gives "-".
					if (BDD.Name.ToUpper().StartsWith(RalvidorBFBDeviceBaseID))
					{
						DeviceDescription DD = new DeviceDescription(HardwareClassID.BLUEDUINO, ProtocolClassID.BFB, ProtocolMode.DEFAULT);
						if (DD.Resource != null)
						{
							DD.Resource.Vendor = VendorID.GENERAL;
						}
						string SerNo = "-";
						if (BDD.Name.Length > RalvidorBFBDeviceBaseID.Length)
						{
							SerNo = BDD.Name.Substring(RalvidorBFBDeviceBaseID.Length, BDD.Name.Length - RalvidorBFBDeviceBaseID.Length);
						}
						DD.DriverName = RalvidorBFBDeviceBaseID;
						DD.DriverSerialNumber = SerNo;
						DD.SignalStrength = BDD.SignalStrength.ToString();
						DD.Address = BDD.Address.ToString();

						DDs.Add(DD);
						RalvidorDeviceFound = true;
					}
				}
				// A successful scan with no matching names is reported as EnumerateNoDevices.
				if (!RalvidorDeviceFound) Result = BLEEnumerateResult.EnumerateNoDevices;
			}
			#endregion

			switch (Result)
			{
				case BLEEnumerateResult.OK: errorCode = CoreErrorCode.OK; break;
				case BLEEnumerateResult.EnumerateNoDevices: errorCode = CoreErrorCode.EnumerateNoDevices; break;
				case BLEEnumerateResult.AdapterFail: errorCode = CoreErrorCode.AdapterFail; break;
				case BLEEnumerateResult.Unknown:
				default: errorCode = CoreErrorCode.EnumerateFail; break;
			}

			// The list is returned even on failure, empty in that case, and errorCode carries the
			// reason.
			return DDs;
			#endregion ENUMERATE BFB
		}

		public override bool Connect()
		{
			ulong BTAddress;
			// The address must parse as a decimal UInt64, which is the form Enumerate stores from
			// BDD.Address.ToString().
			if (!UInt64.TryParse(Description.Address, out BTAddress))
			{
				ErrorCode = CoreErrorCode.OpenTargetParseFail;
				return false;
			}
			BLEDeviceDescription DD = new BLEDeviceDescription(BTAddress, "", 0);
			bleDevice = new BLEDevice(DD);
			bool bCurGATT = false;
			bool bResult = bleDevice.Connect(OnCharacteristicsChanged, SmartCoreBLE.ConnectTimeOut, bCurGATT);

			if (bResult &&
				BLECommon.WaitForConnection(bleDevice) == BLECommon.WaitForConnectionResult.TimeOut)
			{
				errorCode = CoreErrorCode.TimeOut;
				return false;
			}
			if (bResult)
			{
				// The ring is reset before subscribing, so notifications land in freshly allocated
				// buffers with zeroed pointers and balance.
				ResetBGMQueue();
				bleDevice.Subscribe(_guidBfbTxData, PACKET_HEADER_LEN, OperationFlags.KEEP_RESULT_FORMAT | OperationFlags.RESULT_AS_BYTE);
				Thread.Sleep(50);
			}
			if (!bResult)
			{
				// Error state 512 maps to AdapterFail. Other connection errors map to
				// OpenByAddressFail, and anything else shows a message box and sets UnknownError.
				switch (bleDevice.ErrorState)
				{
					case 512:
						errorCode = CoreErrorCode.AdapterFail; break;
					default:
						if (BLECommon.IsConnectionError(bleDevice.ErrorState))
						{
							errorCode = CoreErrorCode.OpenByAddressFail;
						}
						else
						{
							MessageBox.Show("Open unknown ERROR " + bleDevice.ErrorState.ToString());
							errorCode = CoreErrorCode.UnknownError;
						}
						break;
				}
			}

			return bResult;
		}

    public override bool Disconnect()
    {
			// Always returns true; a failed disconnect is recorded only in errorCode.
			if (bleDevice != null)
			{
				bleDevice.Disconnect(true, OperationFlags.None);
			}

			if (bleDevice != null && bleDevice.ErrorState != 0)
			{
				if (BLECommon.IsConnectionError(bleDevice.ErrorState))
				{
					errorCode = CoreErrorCode.CloseDisconnectFail;
				}
				else
				{
					MessageBox.Show("unknown ERROR " + bleDevice.ErrorState.ToString());
					errorCode = CoreErrorCode.CloseDisconnectFail;
				}
			}

			return true;
		}

		/// <summary>
		/// Replaces both buffers and zeroes the pointers and balance. Until this runs _bufRaw is
		/// null, and BgmReadResult discards incoming data.
		/// </summary>
		public void ResetBGMQueue()
		{
			Console.WriteLine("SmartCoreBLE. INIT BGM");

			_ptrRead = 0;
			_ptrWrite = 0;
			_bytesBalance2 = 0;
			_bufRaw = new byte[c_lenRawBuf];
			_header = new byte[PACKET_HEADER_LEN];
		}

		private void IncrementWritePtr( uint n)
		{
			lock (objLock)
			{
				// The write index wraps at 16384 while the balance grows, both under objLock.
				_ptrWrite = (_ptrWrite + n) & c_lenRawBufMask;
				_bytesBalance2 += (int)n;
			}
		}

		//return true if there are other data
		private bool IncrementReadPtr(int n)
		{
			// Refuses to move when the ring is empty. Otherwise it advances and reports whether
			// bytes remain, e.g. read 5, write 6, balance 1 becomes read 6, balance 0, returning
			// false.
			lock (objLock)
			{
				if (_ptrRead == _ptrWrite && _bytesBalance2 <= 0) return false;
				_ptrRead = (uint)(_ptrRead + n) & c_lenRawBufMask;
				_bytesBalance2 -= n;
				return !(_ptrRead == _ptrWrite);
			}
		}

		public void OnCharacteristicsChanged(object sender, CharacteristicValueChangedEventArgs Args)
		{
			byte[] buf = Args.Data; //received bytes
			if (buf == null || buf.Length < 3)
			{
				return;
			}

			// The low byte is the last byte, the high byte is third from last, and the middle byte
			// is lenRequest. For example, trailing bytes 0x01, 0x10, 0x20 give pointer 0x0120
			// (288) and lenRequest 16.
			ushort ptrRead = buf[buf.Length - 1];
			ptrRead &= 0xFF;
			ptrRead |= (ushort)((buf[buf.Length - 3] & 0xFF) << 8);
			// A notification carrying the same pointer as the previous one is treated as a repeat
			// and dropped.
			if (ptrRead == _ptrReadPrev)
			{
				return;
			}
			_ptrReadPrev = ptrRead;

			ptrRead |= (ushort)((buf[buf.Length - 3] & 0xFF) << 8);
			byte lenRequest = buf[buf.Length - 2];
			BGMDataPacket packRaw = new BGMDataPacket(buf);

			if (_ptrReadAwaited != NO_AWAIT_PTR)
			{
				// A pointer ahead of the awaited one by a whole number of payloads, up to four, is
				// flagged as a correction. For example, awaited 100 and received 582 gives delta
				// 482 = 2 × 241, and the packet is tagged with delta 482 and correction 100.
				ushort delta = (ushort)(ptrRead - _ptrReadAwaited);
				delta &= PTR_MASK;
				uint rem = delta % PAYLOAD_SIZE;
				if (_ptrReadAwaited != ptrRead && (rem == 0) && delta <= 4 * PAYLOAD_SIZE)
				{
					packRaw.delta = delta;
					packRaw.ptrCorrection = _ptrReadAwaited;
				}
			}

			// The next expected pointer is this pointer plus the requested length, masked to 13
			// bits, e.g. 288 + 16 = 304.
			_ptrReadAwaited = ptrRead;
			_ptrReadAwaited += lenRequest;
			_ptrReadAwaited &= PTR_MASK;

			BgmReadResult(packRaw.data, packRaw.delta, packRaw.ptrCorrection);
		}

		private void BgmReadResult(byte[] data, uint delta, ushort ptrCorrection)
		{
			lock (this)
			{
				if (data == null || data.Length < 2)
				{
					return;
				}
				uint ptrWrite = _ptrWrite;
				// The byte count comes from the second-to-last data byte, and a count larger than
				// the array is rejected.
				uint len = (uint)(data[data.Length - 2]);
				if (len > (uint)data.Length)
				{
					return;
				}
				uint avail = c_lenRawBuf - ptrWrite;
				uint len1 = avail < len ? avail : len;

				if (_bufRaw != null)
				{
					Array.Copy(data, 0L, _bufRaw, (long)ptrWrite, (long)len1);
					// When the copy crosses the end of the ring it is split, e.g. write pointer
					// 16380 and 10 bytes gives 4 bytes at the end and 6 at the start.
					if (len > avail) Array.Copy(data, (long)len1, _bufRaw, 0L, (long)(len - len1));
				}
				else
				{
					return;
				}

				IncrementWritePtr(len);
			}
		}



		public override bool Purge(bool ClearFIFO, bool ClearInBuffer, bool ClearOutBuffer)
		{
			// Nothing is cleared; Purge always reports false.
			return false;
		}


		protected override int Read(uint TargetByteCount, bool TransferToFIFO)
		{
			if (receivebuffer == null) return 0;
			int result = 0;

			int i = 0;
			// Copies one byte per step until the ring empties or TargetByteCount is reached.
			// CheckAvailableData calls this only when the balance is positive.
			do
			{
				receivebuffer[i++] = _bufRaw[_ptrRead];
				result++;
			} while (IncrementReadPtr(1) && i < TargetByteCount);

			if (TransferToFIFO && result > 0)
			{
				// The copied bytes go to the FIFO, and a rejected write sets VirtualFIFOCollapse.
				if (!fifo.Write(receivebuffer, (int)result)) ErrorCode = CoreErrorCode.VirtualFIFOCollapse;
			}

			return result;
		}   

		public override bool Write(byte[] buffer, int Count)
		{
			OperationFlags CurOperFlgs = OperationFlags.None;
			CurOperFlgs |= OperationFlags.View;
			// Sends to the receive-data characteristic with the View flag, then pauses 10 ms
			// before returning the result.
			bool bRes = bleDevice.Write(_guidBfbRxData, buffer, CurOperFlgs);
			Thread.Sleep(10);
			return bRes;
		}

		protected override int GetAvailableForRead()
		{
			uint ptrWrite = _ptrWrite;
			uint ptrRead = _ptrRead;
			// A zero balance adds a 20 ms sleep to slow the polling loop, and a negative balance
			// is reported as 0.
			int available = _bytesBalance2;
			if (available >= 0)
			{
				if (available == 0)
				{
					Thread.Sleep(20); //Not to burn CPU!
				}
				return available;
			}
			else return 0; //= err

		}

		//Check available data and present it as virtual FIFO AND/OR buffer
		protected override GetAvailableStatus CheckAvailableData()
		{
			int Available = GetAvailableForRead();

			if (ErrorCode != CoreErrorCode.OK)
			{
				return GetAvailableStatus.Error;
			}

			// An empty ring returns EnoughData. When bytes are present, a read up to the
			// receivebuffer length follows, and its result maps to FTD2XX_Error on an error code,
			// Error if negative, or NoData if zero.
			GetAvailableStatus CheckResult = GetAvailableStatus.OK;
			if (Available > 0)
			{
				//split reading
				int ReadResult = -2;

				uint regBufLen = (uint)receivebuffer.Length;
				uint Target = (uint)Available;
				Target = (uint)receivebuffer.Length;
				if (Target > regBufLen) Target = regBufLen;

				ReadResult = Read(Target, true);

				if (ErrorCode != CoreErrorCode.OK)
				{
					return GetAvailableStatus.FTD2XX_Error;
				}
				if (ReadResult < 0)
				{
					CheckResult = GetAvailableStatus.Error;
				}
				else if (ReadResult == 0)
				{
					CheckResult = GetAvailableStatus.NoData;
				}
			}
			else
			{
				CheckResult = GetAvailableStatus.EnoughData;
			}

			return CheckResult;
		}


		public override bool Ping()
		{
			bool bPrevDebugMode = DebugMode;

			// The validator accepts a confirm packet or a module-info reply. Ping returns true
			// only when the reply is a PacketInfoEx whose DeviceID equals Resource.Version.
			IsPacketValid IsPacketValid = new IsPacketValid
			(
				p_ => PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.MODULE_INFO)
			);
			//on stage of detection SmartCore have to return info
			var PacketIn = ExecuteCommand_(SmartConst.DeviceCommand.RequestInfo, null, IsPacketValid, true, true,3000,3);
			if (PacketIn is PacketInfoEx ExtendedInfo)
			{
				if (ExtendedInfo.DeviceID == Description.Resource.Version)
				{
					return true;
				}
				else
				{
					if (PacketIn is PacketConfirm pConfirm)
					{
						if (pConfirm.Status == SmartConst.ConfirmStatus.UNKNOWN_COMMAND)
						{
							return false;
						}
					}

				}
			}
			return false;
		}
  }
}
