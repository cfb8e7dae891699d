/*
 * Converts a DeviceDescription to and from a single pipe-separated text line, and builds a folder
 * name from it. Pack writes the hardware class, a protocol token, driver name, driver serial,
 * vendor token, resource version and resource serial, plus an address field when one is set.
 * Unpack splits the same layout back into a new description that carries a Resource_EEG resource.
 * The private helpers translate protocol class, protocol mode and vendor to short tokens and back,
 * and some values do not survive a round trip.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Ralvidor.Essentials;
using Ralvidor.Hardware;

namespace Ralvidor.Hardware
{
	internal static class DeviceDescriptionPacker	// static
	{

		/// <summary>
		/// Builds the protocol field as a class token, optionally followed by an underscore and a
		/// one-character mode token. For example, FtdiBridge_ with ElectroPointMain_HighSpeed gives
		/// BTL_M, and the same class with Unspecified mode gives just BTL.
		/// </summary>
		private static string ProtocolToString(ProtocolClassID protocolClassID, ProtocolMode protocolMode)
		{
			StringBuilder result = new StringBuilder();
			
			switch(protocolClassID)
			{
				case ProtocolClassID.FtdiBridge_:
				{
					result.Append("BTL");
					break;
				}
				case ProtocolClassID.SiLabsBridge_:
				{
					result.Append("SIL");
					break;
				}
				case ProtocolClassID.Radio122Bridge_:
				{
					result.Append("122");
					break;
				}
				case ProtocolClassID.FtdiBluetooth_:
				{
					result.Append("BT");
					break;
				}
				case ProtocolClassID.NeuroProtocol_:
				{
					result.Append("IP");
					break;
				}
				case ProtocolClassID.IPLProtocol__:
				{
					result.Append("IPL");
					break;
				}
				case ProtocolClassID.FTDIUsb__:
				{
					result.Append("FTDI");
					break;
				}
				case ProtocolClassID.Simulator___:
				{
					result.Append("SIM");
					break;
				}
				// Unlisted classes write a dash, which StringToProtocol does not recognise.
				default:
				{
					result.Append("-");
					break;
				}
			}
			
			if (protocolMode != ProtocolMode.Unspecified)
			{
				result.Append("_");
				switch(protocolMode)
				{
					case ProtocolMode.ElectroPointMain_LowSpeed:
					{
						result.Append("E");
						break;
					}
					
					case ProtocolMode.ElectroPointHid_LowSpeed:
					{
						result.Append("F");
						break;
					}

					case ProtocolMode.ElectroPointMain_Wifi:
					{
						result.Append("W");
						break;
					}

					case ProtocolMode.ElectroPointMain_HighSpeed:
					{
						result.Append("M");
						break;
					}

					case ProtocolMode.IntelliPoint9_MIData:
					{
						result.Append("1");
						break;
					}
					
					case ProtocolMode.IntelliPoint9_BidirectionalFullDuplex:
					{
						result.Append("2");
						break;
					}

					case ProtocolMode.IntelliPoint9_DataOutput:
					{
						result.Append("3");
						break;
					}
					
					// Unlisted modes write S, which StringToProtocolMode reads back as
					// Unspecified.
					default:
					{
						result.Append("S");
						break;
					}

				}
			}
			
			return result.ToString();
		}

		/// <summary>
		/// Inverse of the class tokens; any unrecognised text returns the enum's zero value.
		/// </summary>
		private static ProtocolClassID StringToProtocol(string Value)
		{
			switch(Value)
			{
				case "BTL":
				{
					return ProtocolClassID.FtdiBridge_;
				}
				case "SIL":
				{
					return ProtocolClassID.SiLabsBridge_;
				}
				case "122":
				{
					return ProtocolClassID.Radio122Bridge_;
				}
				case "BT":
				{
					return ProtocolClassID.FtdiBluetooth_;
				}
				case "IP":
				{
					return ProtocolClassID.NeuroProtocol_;
				}
				case "IPL":
				{
					return ProtocolClassID.IPLProtocol__;
				}
				case "FTDI":
				{
					return ProtocolClassID.FTDIUsb__;
				}
				case "SIM":
				{
					return ProtocolClassID.Simulator___;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Empty or unrecognised text, including S, gives Unspecified.
		/// </summary>
		private static ProtocolMode StringToProtocolMode(string Value)
		{
			switch(Value)
			{
				case "E":
				{
					return ProtocolMode.ElectroPointMain_LowSpeed;
				}
				case "F":
				{
					return ProtocolMode.ElectroPointHid_LowSpeed;
				}
				case "W":
				{
					return ProtocolMode.ElectroPointMain_Wifi;
				}
				case "M":
				{
					return ProtocolMode.ElectroPointMain_HighSpeed;
				}
				case "1":
				{
					return ProtocolMode.IntelliPoint9_MIData;
				}
				case "2":
				{
					return ProtocolMode.IntelliPoint9_BidirectionalFullDuplex;
				}
				case "3":
				{
					return ProtocolMode.IntelliPoint9_DataOutput;
				}
			}
			return ProtocolMode.Unspecified;
		}
		
		private static string VendorToString(VendorID vendorID)
		{
			switch(vendorID)
			{
				// Both vendors write M, which reads back as RalvidorInc, so RalvidorLtd does not
				// survive a round trip.
				case VendorID.RalvidorInc:
				case VendorID.RalvidorLtd:
				{
					return "M";
				}
				
				case VendorID.RalvidorWifi:
				{
					return "MCS";
				}
				
				case VendorID.ElectropointGold:
				{
					return "G";
				}
				
				case VendorID.Unspecified:
				{
					return "-";
				}
			}
			return "-";
		}
		
		private static VendorID StringToVendor(string Value)
		{
			switch(Value)
			{
				case "M":
				{
					return VendorID.RalvidorInc;
				}
				
				case "MCS":
				{
					return VendorID.RalvidorWifi;
				}
				
				case "G":
				{
					return VendorID.ElectropointGold;
				}
				
				case "-":
				{
					return VendorID.Unspecified;
				}
			}
			// Unknown vendor tokens give the enum's zero value.
			return 0;
		}


		
		/// <summary>
		/// Returns an empty string for a null description or one without a resource. Field values
		/// must not contain a pipe, or Unpack will see the wrong segment count.
		/// </summary>
		public static string Pack(DeviceDescription devdesc)			// CPL
		{
			if (devdesc == null)
			{
				return "";
			}
			
			Resource_Base resource = devdesc.Resource;
			if (resource == null)
			{
				return "";
			}
				
			StringBuilder result = new StringBuilder();
			
			result.Append(devdesc.HardwareClass);
			result.Append("|");
			result.Append(ProtocolToString(devdesc.ProtocolClass, devdesc.ProtocolMode));
			result.Append("|");
			result.Append(devdesc.DriverName);
			result.Append("|");
			result.Append(devdesc.DriverSerialNumber);
			result.Append("|");
			result.Append(VendorToString(resource.Vendor));
			result.Append("|");
			result.Append(resource.Version);
			result.Append("|");
			result.Append(resource.SerialNumber);
			// The address is added as an eighth field only when it is non-empty, which is why
			// Unpack accepts both seven and eight segments.
			if (!string.IsNullOrEmpty(devdesc.Address)) 		// for IPL
			{
				result.Append("|");
				result.Append(devdesc.Address);
			}
			
			return result.ToString();
		}

		/// <summary>
		/// Joins driver name, resource serial and version with underscores, so drv, SN1 and 5 give
		/// drv_SN1_5. Returns an empty string when the description has no resource.
		/// </summary>
		public static string PackToFolder(DeviceDescription devdesc)
		{
			Resource_Base resource = devdesc.Resource;
			if (resource == null)
			{
				return "";
			}
				
			StringBuilder result = new StringBuilder();
			
			result.Append(devdesc.DriverName);
			result.Append("_");
			result.Append(resource.SerialNumber);
			result.Append("_");
			result.Append(resource.Version);
			
			return result.ToString();
		}

		/// <summary>
		/// Returns null for null or blank input. Returns a description with UnspecifiedHardware
		/// when the segment count, hardware class or protocol token is invalid. Example:
		/// ElectroPoint|BTL_M|drv|42|M|5|SN1 gives an ElectroPoint FtdiBridge_ description in
		/// ElectroPointMain_HighSpeed mode, with a RalvidorInc resource of version 5 and serial
		/// SN1.
		/// </summary>
		public static DeviceDescription Unpack(string Value)
		{
			if (string.IsNullOrWhiteSpace(Value))
			{
				return null;
			}
				
			string[] segments = Value.Split('|');
			
			if (segments.Length != 7 && segments.Length != 8)
			{
				return new DeviceDescription(HardwareClassID.UnspecifiedHardware);
			}
			
			HardwareClassID hardwareClassID;
			// Enum parsing accepts the name that Pack writes and also numeric text.
			if (!HardwareClassID.TryParse(segments[0], out hardwareClassID))
			{
				return new DeviceDescription(HardwareClassID.UnspecifiedHardware);
			}

			string protocolTokens = segments[1];
			// Only the first underscore separates class from mode. Without an underscore the whole
			// field is the class and the mode is empty.
			int underscoreIndex = protocolTokens.IndexOf('_');
			string protocol;
			string protocolMode;
			if (underscoreIndex >= 0 && underscoreIndex < protocolTokens.Length)
			{
				protocol = protocolTokens.Substring(0,underscoreIndex);
				protocolMode = protocolTokens.Substring(underscoreIndex + 1, protocolTokens.Length - underscoreIndex - 1);
			}
			else
			{
				protocol = protocolTokens;
				protocolMode = "";
			}

			ProtocolClassID protocolClassID = StringToProtocol(protocol);
			if (protocolClassID == ProtocolClassID.Unspecified)
			{
				return new DeviceDescription(HardwareClassID.UnspecifiedHardware);
			}

			ProtocolMode mode = StringToProtocolMode(protocolMode);
			
			if (protocolClassID == ProtocolClassID.IPLProtocol__ 
				|| protocolClassID == ProtocolClassID.SiLabsBridge_
				|| protocolClassID == ProtocolClassID.Radio122Bridge_
				|| protocolClassID == ProtocolClassID.FtdiBridge_)
			{
				// These four classes default to IntelliPoint9_MIData when the line has no mode, so
				// a description packed with Unspecified mode reads back as MIData.
				if (mode == ProtocolMode.Unspecified)
				{
					mode = ProtocolMode.IntelliPoint9_MIData;
				}
			}
			
			DeviceDescription devdesc = new DeviceDescription(hardwareClassID, protocolClassID, mode);

			devdesc.DriverName = segments[2];
			devdesc.DriverSerialNumber = segments[3];
			
			VendorID vendor = StringToVendor(segments[4]);
			int version;
			// A non-numeric version becomes 0 instead of failing the parse.
			if (!int.TryParse(segments[5], out version)) version = 0;
			string resourceSN = segments[6];
			
			// All branches build the same Resource_EEG from vendor, version and serial.
			switch(hardwareClassID)
			{
				case HardwareClassID.ElectroPoint:
				{
					devdesc.Resource = new Resource_EEG(vendor, version, resourceSN);
					break;
				}
				case HardwareClassID.IntelliPoint9:
				{
					devdesc.Resource = new Resource_EEG(vendor, version, resourceSN);
					break;
				}
				default:
				{
					devdesc.Resource = new Resource_EEG(vendor, version, resourceSN);
					break;
				}
			}
			
			if (segments.Length > 7)
			{
				devdesc.Address = segments[7];
			}
						
			return devdesc;
		}
	}
}
