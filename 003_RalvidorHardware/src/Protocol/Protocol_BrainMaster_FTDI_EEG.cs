/*
 * Adapts an EEG device reached through the native bmrcm.dll library to the hardware layer's
 * connect, power, identify and data-conveyor interfaces. The constructor tunes the description's
 * multichannel resource. Close turns the driver serial number into a port index for BmrClosePort,
 * and Scan reports whether the resource's data buffer holds ready ticks. Failures are signalled by
 * returning false after storing a core code in HALError. SkipTicks polls the native asynchronous
 * read until it yields data or about one second passes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// The interfaces are implemented explicitly, so their members are reachable only through an
	/// interface reference, not through the class type.
	/// </summary>
	internal class Protocol_BrainMaster_FTDI_EEG : Protocol_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
	{
		private const string APPLICATION_CODE_KEY = "YOUR-APPLICATION-CODE-KEY";

		/// <summary>
		/// Line speed in bits per second, the same unit as the BaudRate parameter of AtlOpenPort.
		/// </summary>
		private const int BaudRate = 460800;

		private byte RequiredTickIndicator;


		#region DLL imports

		/// <summary>
		/// Every import binds by explicit entry point name with the Cdecl convention, so the
		/// library must export exactly these names with caller-cleaned stacks.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrOpenPort")]
		public static extern bool BmrOpenPort (int PortIndex, IntPtr pHandle);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrClosePort")]
		public static extern bool BmrClosePort (int PortIndex);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrStartModule")]
		public static extern bool BmrStartModule ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrStopModule")]
		public static extern bool BmrStopModule ();

		/// <summary>
		/// CharSet.Ansi marshals the three strings as single-byte ANSI character pointers.
		/// </summary>
		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "BmrLoginDevice")]
		public static extern int BmrLoginDevice (string CodeKey, string SerialNumber, string PassKey);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrQueryFirmware")]
		public static extern int BmrQueryFirmware (int Authorization);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrSelectChannels")]
		public static extern bool BmrSelectChannels (uint ChannelFlags);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrGetBytesInQue")]
		public static extern uint BmrGetBytesInQue ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrFlush")]
		public static extern void BmrFlush ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrWriteDefaultSamplingRate")]
		public static extern bool BmrWriteDefaultSamplingRate();

		/// <summary>
		/// The byte array is marshalled as a pointer to its first element, while Count and
		/// SampleSize pass as plain ints.
		/// </summary>
		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrReadDataAsync")]
		public static extern int BmrReadDataAsync ([System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] Buffer, int Count, int SampleSize);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BmrReadData")]
		public static extern int BmrReadData ([System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] Buffer, int Count);



		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlOpenPort")]
		public static extern bool AtlOpenPort (int PortIndex, int BaudRate, IntPtr pHandle);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlClosePort")]
		public static extern bool AtlClosePort (int PortIndex);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlSetBaudRate")]
		public static extern bool AtlSetBaudRate (int BaudRateCode);

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlWriteDefaultSamplingRate")]
		public static extern bool AtlWriteDefaultSamplingRate ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlStartModule")]
		public static extern bool AtlStartModule ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlStopModule")]
		public static extern bool AtlStopModule ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "DiscStartModule")]
		public static extern bool DiscStartModule ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "DiscStopModule")]
		public static extern bool DiscStopModule ();

		[System.Runtime.InteropServices.DllImport ("bmrcm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AtlGetBytesInQue")]
		public static extern uint AtlGetBytesInQue ();

		#endregion

		/// <summary>
		/// Only a Resource_MultiChannel resource is adjusted: its vendor becomes COMBIUM, both
		/// intervals become 500, and its data buffer returns to its default length; any other
		/// resource passes through unchanged.
		/// </summary>
		public Protocol_BrainMaster_FTDI_EEG (DeviceDescription Description) : base (Description)
		{
			if (Description.Resource is Resource_MultiChannel)
			{
				Description.Resource.Vendor = VendorID.COMBIUM;

				(Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
				(Description.Resource as Resource_MultiChannel).IdleInterval = 500;

				(Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength ();
			}
		}


		/// <summary>
		/// Parses everything after the first three characters as the port index. For "COM12" the
		/// length is 5, so n is 2 and Substring(3, 2) gives "12", returning 12. Strings of four or
		/// fewer characters, or a non-numeric tail such as "COMx1", give 0, which Close treats as
		/// no port.
		/// </summary>
		private int ExtractComIndex (string SerialNumber)
		{
			int ComIndex = 0;
			if (SerialNumber != "" && SerialNumber.Length > 4)
			{
				int n = SerialNumber.Length - 3;
		
				// TryParse already sets ComIndex to 0 on failure, so the reset below restates that
				// result.
				if (int.TryParse (SerialNumber.Substring (3, n), out ComIndex) == false)
				{
					ComIndex = 0;
				}
			}
			
			return ComIndex;
		}
		
		
		
		#region IConnectable members

		/// <summary>
		/// Clears the caller's list and reports success, so enumeration through this protocol
		/// yields no devices.
		/// </summary>
		bool IConnectable.List (ref List<DeviceDescription> Descriptions)
		{
			Descriptions.Clear ();
			return true;
		}

		/// <summary>
		/// Open this instance.
		/// </summary>
		private bool Open ()
		{
			return true;
		}

		/// <summary>
		/// Open this instance.
		/// </summary>
		bool IConnectable.Open ()
		{
			// A false result from the private Open becomes the Open_DirectFail core code before
			// the failure reaches the caller.
			if (Open () == false)
			{
				HALError.AssignCoreCode (HALCoreErrorCode.Open_DirectFail);
				return false;
			}
			
			return true;
		}
		/// <summary>
		/// Closes the specified instance.
		/// </summary>
		bool IConnectable.Close (bool ShutDown)
		{
			// The port index comes from the driver serial number rather than a stored handle, so
			// Close depends on that number keeping its prefix-plus-digits form.
			int ComIndex = ExtractComIndex (Description.DriverSerialNumber);
			
			// Index 0 means the serial number could not be parsed, so no native call is made and
			// CloseFail is recorded.
			if (ComIndex == 0)
			{
				HALError.AssignCoreCode (HALCoreErrorCode.CloseFail);
				return false;
			}
			
			// The boolean from BmrClosePort is not checked; once a port index exists, Close
			// reports success.
			BmrClosePort (ComIndex);
			return true;
		}
		#endregion IConnectable members

		#region IPowerable members

		/// <summary>
		/// The power members perform no device action and report success, so callers' power
		/// sequences continue.
		/// </summary>
		bool IPowerable.PowerOn ()
		{
			return true;
		}

		bool IPowerable.PowerOff ()
		{
			return true;
		}

		bool IPowerable.PowerUp ()
		{
			return true;
		}
		#endregion IPowerable members

		#region IDiscriminable members

		/// <summary>
		/// Identifies details about the instance.
		/// </summary>
		bool IDiscriminable.Identify (DeviceDescription Description, bool Detailed)
		{
			// Identification always reports failure and leaves the passed description untouched.
			return false;
		}
		#endregion IDiscriminable members

		#region IConveyor members
		bool IConveyor.Setup ()
		{			
			// The as-cast yields null for a resource that is not multichannel; setup reports
			// success either way.
			Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
			
			return true;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		bool IConveyor.Start ()
		{
			// Start reports failure in every case, so a caller that checks its result does not go
			// on to acquisition.
			return false;
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		bool IConveyor.Stop ()
		{
			return true;
		}

		/// <summary>
		/// Scan this instance.
		/// </summary>
		bool IConveyor.Scan ()
		{
			Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
			// True once at least one tick waits in the buffer; an empty buffer gives false.
			return r.DataBuffer.TicksReady > 0;
		}

		/// <summary>
		/// Grab the specified data block.
		/// </summary>
		/// <param name="TicksToGrab">Ticks to grab.</param>
		bool IConveyor.Grab (int TicksToGrab)
		{           
			// TicksToGrab is not read and success is reported.
			return true;
		}


		bool IConveyor.UpdateServiceData ()
		{
			return true;
		}		

		private void SkipTicks ()
		{
			// Environment.TickCount counts milliseconds as an int; the subtraction below still
			// yields elapsed time across its wraparound because int arithmetic wraps.
			int zero_tick = Environment.TickCount;
			byte [] PortionBuffer = new byte [1000];
			int TicksToSkip = 1;
	

			// Each call asks for one tick with sample size 1 into a 1000-byte scratch buffer; the
			// loop retries with no pause while the result is zero or negative.
			while (BmrReadDataAsync (PortionBuffer, TicksToSkip, 1) <= 0)
			{
				// After more than 1000 ms without data, TimeOut is recorded and the method
				// returns; there is no return value, so callers must inspect HALError to notice
				// it.
				if ((Environment.TickCount - zero_tick) > 1000)
				{
					HALError.AssignCoreCode (HALCoreErrorCode.TimeOut);
					return;
				}
			}
		}

		/// <summary>
		/// Transform leaves buffered data unchanged and reports success.
		/// </summary>
		bool IConveyor.Transform ()
		{
			return true;
		}
		#endregion IConveyor members
	}

}//NameSpace
