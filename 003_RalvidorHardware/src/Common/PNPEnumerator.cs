/*
 * Lists serial ports from Windows Management Instrumentation and turns them into device
 * descriptions. GetPlugAndPlayPortList queries Win32_PnPEntity for one device setup class, keeps
 * entries whose DeviceID contains a known VID/PID, and records that VID/PID, the bus-reported
 * description and the COM name cut from the Name property. PortListToDevicedescriptionList then
 * maps each port's VID/PID to a vendor, protocol mode and hardware class, and drops ports it
 * cannot map. The Stopwatch only times the steps for the debug output.
 */
using System;
using System.Linq;
using System.Management;
using System.Collections.Generic;
using Ralvidor.Essentials;
using System.Diagnostics;

namespace Ralvidor.Hardware.Common
{
	public class PNPEnumerator
	{
		/// <summary>
		/// Each VID/PID string is matched as a substring of a DeviceID, so the
		/// "VID_xxxx&amp;PID_xxxx" fragment anywhere in the ID counts as a match.
		/// </summary>
		private const string VIDPID_FARMED = "VID_0483&PID_5740";
		private const string VIDPID_CDC = "VID_1FC9&PID_0094";
		private const string VIDPID_SHIMMER = "XXXXX?????VID_1FC9&PID_0094";

		/// <summary>
		/// When true, every step writes its elapsed milliseconds to the debug output.
		/// </summary>
		private static bool DebugMessages = false;

		public static List<PNPPort> GetPlugAndPlayPortList(bool VirtualOnlyEnabled)
		{
			Stopwatch mSW = new Stopwatch();
			mSW.Restart();

			// If this list were left empty, the filter below would let every port through with a
			// null VIDPID, and PortListToDevicedescriptionList would then drop all of them in its
			// default case.
			List<string> mFoundVIDPIDList = new List<string>();

			mFoundVIDPIDList.Add(VIDPID_FARMED);
			mFoundVIDPIDList.Add(VIDPID_CDC);

			List<PNPPort> mResult = new List<PNPPort>();

			// The port list comes from Windows Management Instrumentation; a host without it has
			// no Plug and Play ports to list.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return mResult;
			}

			// WQL query; InvokeMethod later calls GetDeviceProperties on the objects it returns.
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");

			foreach (ManagementObject mgmtObject in searcher.Get())
			{
				// Entries whose Caption is missing or not a string are skipped.
				if (mgmtObject["Caption"] is string)
				{
					if (DebugMessages)
						Debug.WriteLine("MgmtObj " + mSW.ElapsedMilliseconds.ToString());
					string mDevID = mgmtObject["DeviceID"] as string;
					if (DebugMessages)
						Debug.WriteLine("DevId " + mSW.ElapsedMilliseconds.ToString());
					// With VirtualOnlyEnabled false every entry passes; with it true only
					// DeviceIDs starting with "USB" do.
					if (!VirtualOnlyEnabled || mDevID.StartsWith("USB"))
					{
						string mFoundVIDPID = null;

						//Пропускаем все, что не подходит по VIDPID, если заполнен список известных VIDPID
						if ((mFoundVIDPIDList != null) && (mFoundVIDPIDList.Count > 0))
						{
							foreach (string mVIDPID in mFoundVIDPIDList)
							{
								// The first match in list order wins, so FARMED is tested before
								// CDC.
								if (mDevID.Contains(mVIDPID))
								{
									mFoundVIDPID = mVIDPID;
									break;
								}
							}

							if (mFoundVIDPID == null)
							{
								continue;
							}
						}

						// May be null; the port keeps the null and PortListToDevicedescriptionList
						// substitutes "USB serial".
						string mDevDescription = GetDeviceDescriptionByBus(mgmtObject);

						if (mDevDescription != null)
						{
							if (DebugMessages)
								Debug.WriteLine("BusDevDesc: " + mSW.ElapsedMilliseconds.ToString());
						}

						//---------- Port name ---------------
						string mCaption = mgmtObject["Name"] as string;
						if (DebugMessages)
							Debug.WriteLine("Caption: " + mSW.ElapsedMilliseconds.ToString());
						// For a Name such as "USB Serial Device (COM6)" this yields "COM6"; it is
						// null when there are no parentheses.
						string mPortName = ExtractCOMName(mCaption);
						if (DebugMessages)
							Debug.WriteLine("COM: " + mSW.ElapsedMilliseconds.ToString());

						PNPPort mPort = new PNPPort
						{
							VIDPID = mFoundVIDPID,
							BusDeviceDescription = mDevDescription,
							PortName = mPortName
						};
						mResult.Add(mPort);
					}
				}
			}
			return mResult;
		}

		/// <summary>
		/// The CDC case switches the mode to USB_SERIAL_NOWAIT for that port only; other ports
		/// use the given Mode.
		/// </summary>
		public static List<DeviceDescription> PortListToDevicedescriptionList(List<PNPPort> portList, ProtocolClassID protocolClass, ProtocolMode Mode)
		{
			List<DeviceDescription> mResultDevDescList = new List<DeviceDescription>();

			// A null list gives an empty result.
			if (portList != null)
			{
				foreach (PNPPort mPNPPort in portList)
				{
					VendorID mVendorID = VendorID.Unknown;
					ProtocolMode mMode = Mode;

					switch (mPNPPort.VIDPID)
					{
						case VIDPID_FARMED:
							{
								mVendorID = VendorID.Farmed;
							} break;
						case VIDPID_CDC:
							mVendorID = VendorID.Ralvidor;
							mMode = ProtocolMode.USB_SERIAL_NOWAIT;
							break;
						case VIDPID_SHIMMER:
							{
								mVendorID = VendorID.Shimmer;
							} break;
						// A null or unrecognised VIDPID reaches this branch, so that port adds no
						// description.
						default: continue;
					}


					if (mVendorID != VendorID.Unknown)
					{
						HardwareClassID mHardwareClass = HardwareClassID.DEVICE_EEG_ELECTRODE;
						// The class follows the final mode, so any port ends up as DEVICE_EEG_CAP
						// when the caller passes USB_SERIAL_NOWAIT, as well as every CDC port.
						if(mMode == ProtocolMode.USB_SERIAL_NOWAIT) mHardwareClass = HardwareClassID.DEVICE_EEG_CAP;

						DeviceDescription mResultDevDesc = new DeviceDescription(mHardwareClass, protocolClass, mMode);
						mResultDevDesc.Resource.Vendor = mVendorID;
						mResultDevDesc.DriverName = mPNPPort.BusDeviceDescription;
						if (string.IsNullOrEmpty(mResultDevDesc.DriverName))
						{
							mResultDevDesc.DriverName = "USB serial";
						}
						mResultDevDesc.DriverSerialNumber = "???";
						// Address is the extracted COM name and can be null.
						mResultDevDesc.Address = mPNPPort.PortName;
						mResultDevDescList.Add(mResultDevDesc);
					}
				}
			}
			return mResultDevDescList;
		}

		private static string GetDeviceDescriptionByBus(ManagementObject Obj)
		{
			try
			{
				object[] mArgs = new object[] { new string[] { "DEVPKEY_Device_BusReportedDeviceDesc" }, null };

				Obj.InvokeMethod("GetDeviceProperties", mArgs);
				ManagementBaseObject[] mDevProps = (ManagementBaseObject[])mArgs[1];

				if (mDevProps.Length > 0)
				{
					// The property's value sits in the entry named "Data" of the first returned
					// object.
					PropertyData mBusRepDevDescPropData = mDevProps[0].Properties.OfType<PropertyData>().FirstOrDefault(p => p.Name == "Data");
					if (mBusRepDevDescPropData != null)
					{
						return mBusRepDevDescPropData.Value as string;
					}
				}
			}
			catch (Exception)
			{
			}
			// Any exception from the call or the casts also ends here, so a port without this
			// property simply has no description.
			return null;
		}

		//"Стандартный последовательный порт USB (COM6)"
		private static string ExtractCOMName(string name)
		{
			// Takes the text between the last '(' and the last ')': for "Port (COM6)", mPos1 is 5
			// and mPos2 is 10, giving Substring(6, 4) = "COM6".
			if (!string.IsNullOrEmpty(name))
			{
				int mPos1 = name.LastIndexOf("(");
				int mPos2 = name.LastIndexOf(")");
				if ((mPos1 != -1) && (mPos2 != -1))
				{
					name = name.Substring(mPos1 + 1, mPos2 - mPos1 - 1);
					return name;
				}
			}
			return null;
		}

		/// <summary>
		/// Value type carrying one port's VID/PID, bus-reported description and COM name; ToString
		/// joins the description and port name with a space, and a null part is written as empty
		/// text.
		/// </summary>
		public struct PNPPort
		{
			public string VIDPID;
			public string BusDeviceDescription;
			public string PortName;

			public override string ToString()
			{
				return BusDeviceDescription + " " + PortName;
			}
		}
	}
}
