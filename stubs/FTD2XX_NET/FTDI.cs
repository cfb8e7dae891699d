// Stand-in for the FTD2XX_NET managed wrapper of the FTDI USB bridge driver: no bridge chip is
// attached on this machine, so the device count is 0, opening fails with FT_DEVICE_NOT_FOUND and
// every call on an unopened handle fails with FT_INVALID_HANDLE.
using System;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public enum FT_STATUS
		{
			FT_OK,
			FT_INVALID_HANDLE,
			FT_DEVICE_NOT_FOUND,
			FT_OTHER_ERROR,
		}

		public enum FT_DATA_BITS
		{
			FT_BITS_8,
		}

		public enum FT_STOP_BITS
		{
			FT_STOP_BITS_1,
			FT_STOP_BITS_2,
		}

		public enum FT_PARITY
		{
			FT_PARITY_NONE,
		}

		public enum FT_FLOW_CONTROL
		{
			FT_FLOW_NONE,
		}

		[Flags]
		public enum FT_PURGE
		{
			FT_PURGE_RX = 1,
			FT_PURGE_TX = 2,
		}

		/// <summary>
		/// One attached bridge as listed by GetDeviceList.
		/// </summary>
		public class FT_DEVICE_INFO_NODE
		{
			public uint ID;
			public string SerialNumber;
			public string Description;
		}

		/// <summary>
		/// True only after a successful open; no device can be opened here.
		/// </summary>
		bool isOpen;

		FT_STATUS Opened()
		{
			return isOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_INVALID_HANDLE;
		}

		public FT_STATUS GetNumberOfDevices(ref uint devcount)
		{
			devcount = 0;
			return FT_STATUS.FT_OK;
		}

		/// <summary>
		/// Fills the array with the attached devices; with none attached, a non-empty array is
		/// more than the driver has.
		/// </summary>
		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
		{
			if (devicelist == null)
				return FT_STATUS.FT_OTHER_ERROR;
			return devicelist.Length == 0 ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
		}

		public FT_STATUS OpenBySerialNumber(string serialnumber)
		{
			isOpen = false;
			return FT_STATUS.FT_DEVICE_NOT_FOUND;
		}

		public FT_STATUS OpenByDescription(string description)
		{
			isOpen = false;
			return FT_STATUS.FT_DEVICE_NOT_FOUND;
		}

		public FT_STATUS Close()
		{
			FT_STATUS status = Opened();
			isOpen = false;
			return status;
		}

		public FT_STATUS SetBaudRate(uint BaudRate) { return Opened(); }

		public FT_STATUS SetDataCharacteristics(FT_DATA_BITS DataBits, FT_STOP_BITS StopBits, FT_PARITY Parity) { return Opened(); }

		public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout) { return Opened(); }

		public FT_STATUS SetLatency(byte Latency) { return Opened(); }

		public FT_STATUS SetFlowControl(FT_FLOW_CONTROL FlowControl, byte Xon, byte Xoff) { return Opened(); }

		public FT_STATUS SetDTR(bool Enable) { return Opened(); }

		public FT_STATUS SetRTS(bool Enable) { return Opened(); }

		public FT_STATUS SetBitMode(byte Mask, byte BitMode) { return Opened(); }

		public FT_STATUS Purge(FT_PURGE PurgeMask) { return Opened(); }

		public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
		{
			RxQueue = 0;
			return Opened();
		}

		public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
		{
			numBytesRead = 0;
			return Opened();
		}

		public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
		{
			numBytesWritten = 0;
			return Opened();
		}

		public FT_STATUS GetSerialNumber(out string SerialNumber)
		{
			SerialNumber = string.Empty;
			return Opened();
		}

		public FT_STATUS ReadEEPROMLocation(uint Address, ref ushort EEValue)
		{
			EEValue = 0;
			return Opened();
		}
	}
}
