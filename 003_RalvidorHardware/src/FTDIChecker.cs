/*
 * Detects whether the FTDI D2XX native library can be loaded, lists bridge protocols from attached
 * FTDI devices, and wraps FTD2XX_NET calls used by the device cores. LibraryAvailable probes the
 * DLL once and caches the answer. GetBridgeProtocolList enumerates devices through
 * FTDICommon.GetDeviceInfoNodes_ and maps description prefixes to protocol classes. FTDICommon
 * configures an open device by hardware class and protocol mode. Its Read, Write, Purge and
 * GetAvailableForRead helpers turn FT_STATUS failures or exceptions into CoreErrorCode values
 * written through a ref argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using FTD2XX_NET;
using Ralvidor.Essentials;
using System.IO.Ports;
using System.Threading;

namespace Ralvidor.Hardware
{
	public class FTDIChecker
	{
		/// <summary>
		/// Null until the first LibraryAvailable read, then holds the probe result. It is assigned
		/// only there, so the answer stays fixed for the process.
		/// </summary>
		static bool? ftdi_detected;
		
		[DllImport("FTD2XX.dll")]
		static extern uint FT_GetQueueStatus(IntPtr ftHandle, ref uint lpdwAmountInRxQueue);
		
		public static bool LibraryAvailable
		{
			get 
			{
				if (ftdi_detected.HasValue == false)
				{
					ftdi_detected = Detect_FTDI();
				}
				return ftdi_detected.Value;
			}
		}
		
		static void AccessObject()
		{
			uint count = 0;
			// The handle is null and the return value is ignored. The call only forces the DLL to
			// load and bind this entry point, and that step throws if the library cannot be
			// loaded.
			FT_GetQueueStatus(IntPtr.Zero, ref count);
		}

		static bool Detect_FTDI(bool PrimaryLaunch = true)
		{
			bool result = false;

			// Any exception, such as DllNotFoundException or BadImageFormatException, leaves the
			// result false.
			try
			{
				AccessObject();
				result = true;
			}
			catch(Exception)
			{
				// not supported 
			}
			return result;
		}
		


		/// <summary>
		/// Returns each distinct bridge class found, in first-seen order. The list is empty when no
		/// device matches or when enumeration returns null.
		/// </summary>
		public static List<ProtocolClassID> GetBridgeProtocolList()
		{
			List<ProtocolClassID> list = new List<ProtocolClassID>();
			
			List<FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE> nodes = FTDICommon.GetDeviceInfoNodes_(null);
			
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					if (nodes[i].Description != null)
					{
						// Prefix match on the upper-cased description, so the letter case of the
						// device description does not matter.
						if (nodes[i].Description.ToUpper().StartsWith("SILABS_BRIDGE"))
						{
							// protocols We can create
							if (!list.Contains(ProtocolClassID.SiLabsBridge_))
							{
								list.Add(ProtocolClassID.SiLabsBridge_);
							}
						}
						else
						{
							if (nodes[i].Description.ToUpper().StartsWith("BT122_BRIDGE"))
							{
								// protocols We can create
								if (!list.Contains(ProtocolClassID.Radio122Bridge_))
								{
									list.Add(ProtocolClassID.Radio122Bridge_);
								}
							}
						}
					}
				}
			}
			return list;
		}
		
	}
	
	
	
	internal class FTDICommon
	{
									
		/// <summary>
		/// Applies serial settings in sequence and returns false at the first call that does not
		/// return FT_OK, so later settings are not applied. A null device also gives false. The
		/// hardware class picks the branch, and for ElectroPoint or any unlisted class the protocol
		/// mode picks the settings.
		/// </summary>
		public static bool SetFTDIParameters(FTD2XX_NET.FTDI ftdi, DeviceDescription Description)
		{
			if (ftdi == null)
			{
				return false;
			}

			switch(Description.HardwareClass)
			{
				case HardwareClassID.TwoMirrors:
				{
					// TwoMirrors gets 57600 baud, 8 data bits, 1 stop bit, no parity, one-second
					// read and write timeouts, 2 ms latency, no flow control, and DTR and RTS
					// raised.
					if( ftdi.SetBaudRate(57600) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetTimeouts(1000, 1000) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetFlowControl(FTD2XX_NET.FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0, 0) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetDTR(true) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					if( ftdi.SetRTS(true) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					break;
				}
				case HardwareClassID.ElectroPoint:
				// The default label shares this block, so any hardware class without its own case
				// is configured by protocol mode. Modes not listed here change nothing and still
				// return true.
				default:
				{
					switch(Description.ProtocolMode)
					{
						case ProtocolMode.ElectroPointMain_LowSpeed:
						{
							// Low-speed mode only sets the latency timer; baud rate and framing
							// are left as they are.
							if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							break;
						}	
						case ProtocolMode.ElectroPointMain_HighSpeed:
						{
							if (ftdi.SetBaudRate(460800)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetTimeouts(1000, 1000)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							break;
						}
						
						case ProtocolMode.ElectroPointMain_Wifi:
						{
							// The Wi-Fi rate defaults to 5,000,000 baud, and a nonzero
							// Description.BaudRate replaces it.
							UInt32 baudRate = 5000000;
							if (Description.BaudRate != 0)
							{
								baudRate = Description.BaudRate;	// for only temp purpose
							}
							
							if (ftdi.SetBaudRate(baudRate)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetTimeouts(1000, 1000)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							break;
						}
						
						case ProtocolMode.IntelliPoint9_BidirectionalFullDuplex:
						{
							UInt32 baudRate = 921600;
							if (ftdi.SetBaudRate(baudRate)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetTimeouts(1000, 1000)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if (ftdi.SetFlowControl(FTD2XX_NET.FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0, 0)  != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
							break;
						}
						case ProtocolMode.Unspecified:
						{
							break;
						}
					}
					break;
				}
				case HardwareClassID.IntelliPoint9:
				{
					// IntelliPoint9 is configured only in ElectroPointHid_LowSpeed mode, with two
					// stop bits. Other modes return true without setting anything.
					if (Description.ProtocolMode == ProtocolMode.ElectroPointHid_LowSpeed)
					{
						if( ftdi.SetBaudRate(3003429) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
						if( ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
						if( ftdi.SetTimeouts(1000, 1000) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
						if( ftdi.SetLatency (2) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
					}
					break;
				}
			}
			return true;
		}
		
		
		
		/// <summary>
		/// Creates an FTDI object when none is passed. Returns an empty list when no devices are
		/// attached and the full node list when both library calls succeed. Returns null when
		/// counting or listing fails, so callers must check for null.
		/// </summary>
		public static List<FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE> GetDeviceInfoNodes_(FTD2XX_NET.FTDI ftdi)
		{
			if (ftdi == null)
			{
				ftdi = new FTD2XX_NET.FTDI();
			}
		
			UInt32 devic_number = 0;
			FTD2XX_NET.FTDI.FT_STATUS status = ftdi.GetNumberOfDevices(ref devic_number);

			List<FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE> list = new List<FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE>();			
			if (status == FTD2XX_NET.FTDI.FT_STATUS.FT_OK) 
			{
				if (devic_number > 0)
				{
                	FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[] nodes = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[(int)devic_number];
					FTD2XX_NET.FTDI.FT_STATUS status1 = ftdi.GetDeviceList(nodes);
	                if (status1 == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
	                {
						for (int i = 0; i < nodes.Length; i++)
						{
							list.Add(nodes[i]);
						}
						return list;
	                }
				}
				else
				{
					return list;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the number of bytes actually read, which can be below TargetByteCount when the
		/// read times out. On failure or exception it returns 0 and sets ReadFail. errorCode is
		/// left unchanged on success, so callers must reset it themselves.
		/// </summary>
		public static int Read(FTD2XX_NET.FTDI ftdi, byte[] buffer, UInt32 TargetByteCount, ref CoreErrorCode errorCode)
		{
			int resultCount = 0;
			try
			{
				UInt32 numBytesRead = 0;
				FTD2XX_NET.FTDI.FT_STATUS status = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
				
				
				UInt32 numBytesToRead = (UInt32)TargetByteCount;
				if (ftdi != null)
				{
					status = ftdi.Read(buffer, numBytesToRead, ref numBytesRead );
				}
				else
				{
					status = FTD2XX_NET.FTDI.FT_STATUS.FT_OTHER_ERROR;
				}

				if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
				{
					errorCode = CoreErrorCode.ReadFail;
					return 0;
				}
					
				resultCount = (int)numBytesRead;
				
			}
			catch (Exception)
			{
				errorCode = CoreErrorCode.ReadFail;
			}
			return resultCount;
		}

		/// <summary>
		/// Returns true only when the write call reports FT_OK; the number of bytes written comes
		/// back from the library but is not compared with Count. A failure or exception sets
		/// WriteFail.
		/// </summary>
		public static bool Write(FTD2XX_NET.FTDI ftdi, byte[] buffer, int Count, ref CoreErrorCode errorCode)
		{
			bool res = true;
			try
			{

				FTD2XX_NET.FTDI.FT_STATUS status = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
				UInt32 numBytesToWrite = 0;
				
				int inCount = (int)Count;


				if (ftdi != null)
				{
					status = ftdi.Write(buffer, inCount, ref numBytesToWrite);
				}
				else
				{
					status = FTD2XX_NET.FTDI.FT_STATUS.FT_OTHER_ERROR;
				}
				if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
				{
					res = false;
					errorCode = CoreErrorCode.WriteFail;
				}
			}
			catch (Exception)
			{
				res = false;
				errorCode = CoreErrorCode.WriteFail;
			}
			return res;
		}

		public static bool Purge(FTD2XX_NET.FTDI ftdi, bool ClearInBuffer, bool ClearOutBuffer, ref CoreErrorCode errorCode)
		{
			bool res = false;
			
			FTD2XX_NET.FTDI.FT_STATUS status = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
			if (ftdi != null)
			{
				// Clears both the receive and transmit buffers in one call; a failed purge sets
				// PugreFail.
				status = ftdi.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX) ;
			}
			else
			{
				status = FTD2XX_NET.FTDI.FT_STATUS.FT_OTHER_ERROR;
			}
			if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
			{
				errorCode = CoreErrorCode.PugreFail;
				res = false;
			}
			return res;
		}
		
		/// <summary>
		/// Returns the receive-queue byte count, or 0 with AvailableFail when the query fails or no
		/// device is given.
		/// </summary>
		public static int GetAvailableForRead(FTD2XX_NET.FTDI ftdi, ref CoreErrorCode errorCode)
		{
			UInt32 numBytesAvailable = 0;
			FTD2XX_NET.FTDI.FT_STATUS status = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;

			if (ftdi != null)
			{
				status = ftdi.GetRxBytesAvailable(ref numBytesAvailable);
			}
			else
			{
				status = FTD2XX_NET.FTDI.FT_STATUS.FT_OTHER_ERROR;
			}
			if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
			{
				numBytesAvailable = 0;
				errorCode = CoreErrorCode.AvailableFail;
			}

			int res = (int)numBytesAvailable;
			
			if (res == 0)
			{
				// Yields the rest of the time slice when nothing is waiting, so a caller polling
				// this method in a loop lets other threads run.
				Thread.Sleep(0);
			}
			
			return res;
		}
	}
}
