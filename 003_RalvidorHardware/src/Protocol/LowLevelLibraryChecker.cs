/*
 * Detects the low-level wrapper by calling it and catching any exception, and maps a protocol
 * class to the integer class ID used for its error-code lookup.
 */
using System;
namespace Ralvidor.Hardware.Protocol
{
	public class LowLevelLibraryChecker
	{
		public static bool SmartLowLevelLibraryAvailable
		{
			get
			{
				try
				{
					LowLevelLibraryWrapper.GetErrorCode(0);
					return true;
				}
				catch (Exception)
				{
				}
				return false;
			}
		}
		public static LowLevelErrorCode GetErrorCode(Ralvidor.Essentials.ProtocolClassID protocolClass)
		{
			int ClassID = 0;
			// SMART maps to 1, GMST to 2 and STRATUM to 3; any other class passes 0.
			switch (protocolClass)
			{
			case Ralvidor.Essentials.ProtocolClassID.SMART:
				ClassID = 1;
				break;
			case Ralvidor.Essentials.ProtocolClassID.GMST:
				ClassID = 2;
				break;
			default:
				if (protocolClass == Ralvidor.Essentials.ProtocolClassID.STRATUM)
				{
					ClassID = 3;
				}
				break;
			}
			return LowLevelLibraryWrapper.GetLowLevelErrorCode(ClassID);
		}
	}
}
