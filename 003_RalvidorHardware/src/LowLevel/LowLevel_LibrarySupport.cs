/*
 * Exposes the native low-level library to the rest of the hardware layer. It offers a probe that
 * reports whether the library can be called, a version string, and a mapping from protocol classes
 * to library device modes. GetErrorCode relies on GetDeviceMode to pick the mode, then asks the
 * wrapper for the last error of that connection. Classes with no mode yield UNKNOWN.
 */
using Ralvidor.Essentials;
using Ralvidor.Hardware.LowLevel;
using System;

namespace Ralvidor.Hardware.LowLevel
{
    public class LowLevel_LibrarySupport
    {
        /// <summary>
        /// Probes by making one native call. A missing or unloadable library throws (for example
        /// DllNotFoundException), and the catch turns any exception into false, so callers can test
        /// this before touching other members.
        /// </summary>
        public static bool SmartLowLevelLibraryAvailable
        {
            get
            {
                try
                {
                    AccessObject();
                    return true;
                }
                catch (Exception)
                {

                }
                return false;
            }
        }

        public static string GetVersion()
        {
            int MajorI = LowLevel_LibraryWrapper.GetLibraryMajorVersion();
            int MinorI = LowLevel_LibraryWrapper.GetLibraryMinorVersion();
            // Joins the two native numbers with a dot, so major 2 and minor 5 give "2.5".
            return string.Format("{0}.{1}", MajorI, MinorI);
        }

        static void AccessObject()
        {
            LowLevel_LibraryWrapper.GetErrorCode(0, 0);
        }
        public static int SmartAIRMbitMode { get; set; }
        public static bool CounterDebugMode { get; set; }

        public static LowLevelDeviceMode GetDeviceMode(ProtocolClassID protocolClass)
        {
            switch (protocolClass)
            {
                case ProtocolClassID.BGX1:
                    {
                        return LowLevelDeviceMode.SMARTBLUETOOTHGX;
                    }

                case ProtocolClassID.BXS1A:
                    {
                        return LowLevelDeviceMode.SMARTBLUETOOTHSX;
                    }

                case ProtocolClassID.VCOMAIRM:
                    {
                        return LowLevelDeviceMode.VIRTUALCOMPORT;
                    }
                case ProtocolClassID.IOJ:
                    {
                        return LowLevelDeviceMode.SMARTBLUETOOTHIO;
                    }
                case ProtocolClassID.IOK:
                    {
                        return LowLevelDeviceMode.SMARTBLUETOOTHIOK;
                    }
                default:
                    // Zero is the "no mode" value; GetErrorCode checks for it before calling the
                    // library.
                    return 0;
            }
        }
        public static LowLevelErrorCode GetErrorCode(ProtocolClassID protocolClass, int ID)
        {
            switch (protocolClass)
            {
                case ProtocolClassID.BGX1:
                case ProtocolClassID.BXS1A:
                case ProtocolClassID.VCOMAIRM:
                case ProtocolClassID.IOJ:
                case ProtocolClassID.IOK:
                    {
                        LowLevelDeviceMode Mode = GetDeviceMode(protocolClass);
                        if (Mode != 0)
                        {
                            // The native int is cast through uint before becoming the enum, which
                            // in the default unchecked context keeps the bit pattern of negative
                            // codes.
                            return (LowLevelErrorCode)(uint)LowLevel_LibraryWrapper.GetErrorCode((int)Mode, ID);
                        }

                        break;
                    }
            }

            return LowLevelErrorCode.UNKNOWN;
        }
    }
}
