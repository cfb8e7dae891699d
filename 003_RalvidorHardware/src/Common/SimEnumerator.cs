/*
 * Builds device descriptions for simulated hardware instead of real ports. GetList fills the
 * shared SimDescList with the defaults on first use, keeps the entries whose hardware class bits
 * overlap the requested ones, chooses a protocol mode from vendor and version, and gives each
 * result a serial number in which every '?' of the pattern is replaced by a random letter. Because
 * the letters come from the shared Random at call time, each GetList call gives the same
 * simulators fresh serial numbers.
 */
using System;
using Ralvidor.Essentials;
using System.Collections.Generic;

namespace Ralvidor.Hardware.Common
{
	public static class SimEnumerator
	{
		/// <summary>
		/// Lists the default simulators until a caller assigns SimDescList; a simulator is included
		/// when any of its class bits overlaps hardwareClass.
		/// </summary>
		public static List<DeviceDescription> GetList(HardwareClassID hardwareClass)
		{
			List<DeviceDescription> list = new List<DeviceDescription>();
			if (SimDescList == null)
				SimDescList = CreateDefaultSimulators();
			if (SimDescList != null)
			{
				foreach (SimulatorDescription item in SimDescList)
				{
					// Bitwise overlap: an entry declared as DEVICE_MCS | DEVICE_MULTITOOL is
					// returned for a request of DEVICE_MULTITOOL alone, or of DEVICE_MCS alone.
					if ((item.HardwareClass & hardwareClass) > 0)
					{
						// Vendors other than Ralvidor, and Ralvidor versions not listed below, keep
						// USB_SERIAL_WAIT.
						ProtocolMode mode = ProtocolMode.USB_SERIAL_WAIT;
						if (item.Vendor.IsRalvidor())
						{
							// Version picks the mode, for example 98 gives USB_SERIAL_VIRTUALFIFO,
							// 122 gives USB_SERIAL_NOWAIT and 73 keeps USB_SERIAL_WAIT.
							switch (item.Version)
							{
								case 97:
								case 120:
								case 121:
								case 122:
									mode = ProtocolMode.USB_SERIAL_NOWAIT;
									break;
								case 92:
								case 96:
								case 98:
								case 100:
									mode = ProtocolMode.USB_SERIAL_VIRTUALFIFO;
									break;
								case 80:
								case 84:
								case 85:
								case 94:
								case 95:
								case 99:
									mode = ProtocolMode.USB_DIRECT_NOWAIT_FLOW_CONTROL;
									break;
							}
						}
						// Every simulator uses the VCP_MCS protocol class whatever its hardware
						// class.
						DeviceDescription item2 = new DeviceDescription(item.HardwareClass, ProtocolClassID.VCP_MCS, mode)
						{
							Resource = 
							{
								Vendor = item.Vendor,
								ReservedVersion = item.Version
							},
							DriverName = item.DisplayedName
						};
						// One generated serial is stored in both fields, so they always agree for
						// this description.
						item2.Resource.SerialNumber = (item2.DriverSerialNumber = PrepareSerialNumber(item.SerialNumber));
						list.Add(item2);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns a new list on each call; GetList only calls it while SimDescList is null.
		/// </summary>
		public static List<SimulatorDescription> CreateDefaultSimulators()
		{
			return new List<SimulatorDescription>
			{
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim093", 100, "AA???BB_1"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim096", 96, "AB???BB_1"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim098", 98, "AC???BB_1"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim098", 98, "AC???BB_2"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_CAP, "sim097", 97, "AD???BB_2"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_CAP, "sim122", 122, "BD???BB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim094", 94, "AA???BB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim040", 73, "FA???BB_2"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim040", 74, "FA???BB_2"),
				new SimulatorDescription(VendorID.CSA, HardwareClassID.DEVICE_EEG_ELECTRODE, "sim040", 4005, "FA???BB_2"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_MCS | HardwareClassID.DEVICE_MULTITOOL, "goggles", 1, "FG???BB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_MCS | HardwareClassID.DEVICE_MULTITOOL, "stat", 2, "FP???BB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_PHONO | HardwareClassID.DEVICE_MULTITOOL, "phono", 2, "AA???BB"),
				new SimulatorDescription(VendorID.CSA, HardwareClassID.DEVICE_MISCELLANEOUS | HardwareClassID.DEVICE_MULTITOOL, "sensor", 1, "SS???BB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_PULSE, "pulseA", 2, "PP???AB"),
				new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_PULSE, "pulseB", 99, "PP???BB"),
				new SimulatorDescription(VendorID.Neromag, HardwareClassID.DEVICE_PULSE, "pulseN", 3150, "PP???NB")
			};
		}

		/// <summary>
		/// A null or empty pattern is returned unchanged; otherwise, for example, "AA???BB_1"
		/// becomes something like "AAQXDBB_1".
		/// </summary>
		private static string PrepareSerialNumber(string sn)
		{
			byte b = 65;
			byte b2 = 90;
			if (!string.IsNullOrEmpty(sn))
			{
				char[] array = sn.ToCharArray();
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i] == '?')
					{
						// Next(25) returns 0 to 24, so added to 65 this yields the letters 'A'
						// through 'Y'.
						char c = (char)(rnd.Next(b2 - b) + b);
						array[i] = c;
					}
				}
				sn = new string(array);
			}
			return sn;
		}

		/// <summary>
		/// Null until a caller assigns it or GetList first fills it with the default simulators.
		/// </summary>
		public static List<SimulatorDescription> SimDescList = null;

		/// <summary>
		/// Shared by every PrepareSerialNumber call.
		/// </summary>
		private static Random rnd = new Random();
	}
}
