/*
 * Binds the C entry points of the native low-level library and wraps the common ones with managed
 * helpers for enumeration, connecting and disconnecting by address, error translation and adapter
 * queries. Every native call takes a device mode and, once connected, the connection ID that
 * OpenDeviceConnectionForAddress wrote back. Error codes are pulled afterwards with GetErrorCode
 * and folded into CoreErrorCode categories. An optional debug callback, registered through
 * SetDebugMode, appends packet text to LLPacketLog, which Shutdown writes to LLPacketLogFileName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Ralvidor.Essentials;

namespace Ralvidor.Hardware.LowLevel
{
    /// <summary>
    /// Static, so the type initializer runs once, before the first use of any member, native ones
    /// included.
    /// </summary>
    internal static class LowLevel_LibraryWrapper
    {
        public const string libFileName = "SmartLowLevel2.dll";
        /// <summary>
        /// Signature the native side calls for debug events: a pointer to the content, its size,
        /// and a kind selector; LowLevelEvent only handles kind 0.
        /// </summary>
        unsafe delegate int delegateLowLevelEvent(void* content, int szContent, int param);
        static volatile bool LowLevelEventsEnabled = false;
        static volatile bool LowLevelDebugMessagesEnabled = false;
        static volatile bool Activated = false;
        /// <summary>
        /// Keeps the callback delegate reachable. The native library holds only a function pointer,
        /// and if the delegate were collected the next callback would jump into freed memory.
        /// </summary>
        private static LowLevel_LibraryWrapper.delegateLowLevelEvent _instanceEvent;
        //===============================================================
        public static List<string> LLPacketLog = null;
        public static string LLPacketLogFileName = null;
        static int DEVMODE = 4;
        //===============================================================
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLibraryMajorVersion();

        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLibraryMinorVersion();

        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetErrorCode(int DeviceMode, int ID);
        //===============================================================

        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int EnumerateDevices(int DeviceMode, void* pDevicesNames, int length);

        /// <summary>
        /// Longest serial the adapter buffer is sized for, in chars; GetAdapterParameters adds one
        /// slot for the terminator.
        /// </summary>
        const int AdapterSerialNumberLengthMax = 64;

        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int OpenDeviceConnectionForAddress(int DeviceMode, void* pAddress, int Port, uint Flags, void* ID);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int CloseDeviceConnectionByID(int DeviceMode, int ID);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int ReadFromDevice(int DeviceMode, int ID, void* pBuffer, int nBytesToRead, int TimeOut);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int PollDevice(int DeviceMode, int ID, int TimeOut);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int SendToDevice(int DeviceMode, int ID, void* pBuffer, int nBytesToWrite, int TimeOut);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PurgeDevice(int DeviceMode, int ID, int TXClear, int RXClear);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetDebugMode(int DeviceMode, int DebugMode, delegateLowLevelEvent handle);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        static unsafe extern int GetAdapterSerial(int DeviceMode, int ID, void* pBuffer);

        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDataRate(int DeviceMode, int DataRate);
        [DllImport(libFileName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDataRate(int DeviceMode, int ID);
        //===============================================================
        static LowLevel_LibraryWrapper()
        {
            // Runs once per process; Activated marks that initialization happened so Shutdown has
            // something to undo.
            if (LowLevelEventsEnabled)
            {
                LinkLowLevelEvents();
            }

            Activated = true;
            CreatePacketLog();
        }
        /// <summary>
        /// Removes the debug callback when events were enabled, then flushes the packet log.
        /// </summary>
        public static void Shutdown()
        {
            if (!Activated)
            {
                return;
            }

            if (LowLevelEventsEnabled)
            {
                UnlinkLowLevelEvents();
            }

            DestroyPacketLog();
        }
        unsafe static void CreateLowLevelEvent()
        {
            // Binds the managed handler and stores it in _instanceEvent so the same delegate stays
            // alive for as long as native code may call it.
            _instanceEvent = new delegateLowLevelEvent(LowLevelEvent);
        }
        static void CreatePacketLog()
        {
        }
        /// <summary>
        /// Writes the collected lines only when there are any, then replaces the list with an empty
        /// one so logging can continue and a later flush overwrites the file with new entries only.
        /// </summary>
        static void DestroyPacketLog()
        {
            if (LLPacketLog != null)
            {
                if (LLPacketLog.Count > 0)
                {
                    System.IO.File.WriteAllLines(LLPacketLogFileName, LLPacketLog);
                }

                LLPacketLog = new List<string>();
            }
        }
        /// <summary>
        /// Called from native code. For kind 0 the content is read as UTF-16 up to the first zero
        /// char and appended to the log if one is assigned. It always returns 0 to the library.
        /// </summary>
        unsafe static int LowLevelEvent(void* content, int szContent, int param)
        {
            string s = null;
            if (param == 0)
            {
                s = new string((char*)content);
                DateTime now = DateTime.Now;
                if(LLPacketLog != null)
                {
                    LLPacketLog.Add(s);
                }
            }
            return 0;
        }
        public static void LinkLowLevelEvents()
        {
            int DebugMode = Int32.MaxValue;
            DebugMode &= ~(int)Ctl_Mode.Ctl_Read;
            DebugMode &= ~(int)Ctl_Mode.Ctl_Write;
            DebugMode &= ~(int)Ctl_Mode.Ctl_In;
            DebugMode &= ~(int)Ctl_Mode.Ctl_PktRead;
            DebugMode &= ~(int)Ctl_Mode.Ctl_PktWrite;
            DebugMode &= ~(int)Ctl_Mode.Ctl_Common;
            // This assignment replaces the masked value, so the mode passed on is just Ctl_PktIn.
            DebugMode = (int)Ctl_Mode.Ctl_PktIn;
            CreateLowLevelEvent();
            // Registers for the device mode stored in DEVMODE rather than per connection. The
            // handler must exist first, which is why CreateLowLevelEvent runs just before.
            SetDebugMode(DEVMODE, DebugMode, _instanceEvent);
        }
        public static void UnlinkLowLevelEvents()
        {
            // Mode 0 with a null handler detaches the callback; _instanceEvent is kept, so the
            // delegate is not released while a late callback could still arrive.
            SetDebugMode(DEVMODE, 0, null);
        }

        /// <summary>
        /// Asks the library to fill a char buffer with device names and returns how that went. The
        /// ref list is replaced with a new empty list up front, so the caller sees an empty list on
        /// every failure.
        /// </summary>
        public unsafe static LowLevelLibraryEnumerateResult CommonEnumerate(int DeviceMode, ref List<string> SmartDeviceList)
        {
            LowLevelLibraryEnumerateResult enumResult = LowLevelLibraryEnumerateResult.UNKNOWN;
            SmartDeviceList = new List<string>();

            try
            {
                // The same number sizes the char array and is passed as the length, so the array
                // holds 16384 chars (32768 bytes).
                int length = 16384;
                char[] DeviceBuffer = new char[length];
                int SmartDevices = 0;

                // Pins the array so the garbage collector cannot move it while the library writes
                // into it.
                fixed (void* p = &DeviceBuffer[0])
                {
                    int result = EnumerateDevices(DeviceMode, p, length);

                    // A non-negative result is the number of names written; any negative value is
                    // a failure.
                    if (result >= 0)
                    {
                        SmartDevices = (int)result;

                        if (SmartDevices == 0)
                        {
                            enumResult = LowLevelLibraryEnumerateResult.OK_NODEVICES;
                        }
                        else
                        {
                            char* ptr = (char*)p;

                            for (int device = 0; device < SmartDevices; device++)
                            {
                                string s = new string(ptr);

                                SmartDeviceList.Add(s);

                                // Names are packed end to end, each followed by one zero char.
                                // With the chars A, zero, B, C, zero and a count of 2, the list
                                // gets "A" then "BC", with the pointer moving 2 chars and then 3.
                                ptr += s.Length + 1;
                            }

                            enumResult = LowLevelLibraryEnumerateResult.OK;
                        }
                    }
                    else
                    {
                        enumResult = LowLevelLibraryEnumerateResult.FAIL;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a library that cannot be loaded, becomes FAIL_EXCEPTION
                // instead of propagating.
                enumResult = LowLevelLibraryEnumerateResult.FAIL_EXCEPTION;
            }

            return enumResult;
        }

        /// <summary>
        /// FAIL_EXCEPTION and any other unlisted value fall through to the default and, like
        /// UNKNOWN and FAIL, become EnumerateFail.
        /// </summary>
        public static CoreErrorCode EnumerateResultToCoreErrorCode(LowLevelLibraryEnumerateResult enumResult)
        {
            switch (enumResult)
            {
                case LowLevelLibraryEnumerateResult.OK: return CoreErrorCode.OK;
                case LowLevelLibraryEnumerateResult.OK_NODEVICES: return CoreErrorCode.EnumerateNoDevices;
                case LowLevelLibraryEnumerateResult.UNKNOWN:
                case LowLevelLibraryEnumerateResult.FAIL: return CoreErrorCode.EnumerateFail;
                case LowLevelLibraryEnumerateResult.FAIL_SERVICE_FAIL:
                case LowLevelLibraryEnumerateResult.FAIL_SERVICE_NO_INITIALIZED: return CoreErrorCode.EnumerateFailServiceFail;
                default:
                    return CoreErrorCode.EnumerateFail;
            }
        }

        /// <summary>
        /// Convenience overload that connects on port 0.
        /// </summary>
        public static bool CommonAddressConnect(int DeviceMode, string Address, ref int ID)
        {
            return CommonAddressConnect(DeviceMode, Address, 0, ref ID);
        }

        /// <summary>
        /// Encodes the address as UTF-16 and lets the library open the connection and write its ID.
        /// Success is reported only when the native call returns 0, and ID is written even when the
        /// connection fails.
        /// </summary>
        public unsafe static bool CommonAddressConnect(int DeviceMode, string Address, int Port, ref int ID)
        {
            // A null address fails at once and leaves ID untouched.
            if (Address == null)
            {
                return false;
            }

            uint Flags = 0;

            //================================================================

            byte[] buffer = new byte[1024];
            // UnicodeEncoding with the default constructor is little-endian UTF-16, and GetBytes
            // adds no byte-order mark, so the buffer starts directly with the first char.
            UnicodeEncoding encoding = new UnicodeEncoding();
            string sname = Address;
            // The 1024-byte buffer starts zeroed, so an address of up to 511 chars is followed by
            // at least one zero char that ends the string. Text too long to fit makes GetBytes
            // throw ArgumentException.
            encoding.GetBytes(sname, 0, sname.Length, buffer, 0);
            fixed (void* pAdress = &buffer[0])
            {
                // Sentinel that ID receives if the library never writes the out value.
                int cid = -999;
                int* pcid = &cid;
                int error = OpenDeviceConnectionForAddress(DeviceMode, pAdress, Port, Flags, pcid);

                ID = cid;

                int code = GetErrorCode(DeviceMode, ID);

                if (error == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the library reports 0 for the close; an ID of -1 is refused
        /// without calling the library.
        /// </summary>
        public static bool CommonDisconnect(int DeviceMode, int ID)
        {
            if (ID == -1)
            {
                return false;
            }

            int error = CloseDeviceConnectionByID(DeviceMode, ID);

            int code = GetErrorCode(DeviceMode, ID);

            if (error == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Folds library codes from the socket (WSA_), adapter (BGX_) and virtual port (VCOM_)
        /// families into core categories by the phase that failed: enumerate, adapter, open, read,
        /// write, close, purge or availability. Codes not listed give UnknownError.
        /// </summary>
        public static CoreErrorCode LowLevelErrorCodeToCoreErrorCode(LowLevelErrorCode llcode)
        {
            switch (llcode)
            {
                case LowLevelErrorCode.WSA_ERROR_SERVICE_NOT_FOUND:
                case LowLevelErrorCode.WSA_ERROR_SERVICE_NOT_INITIALIZED:
                case LowLevelErrorCode.WSA_ERROR_LOOKUP_BEGIN_FAIL:
                case LowLevelErrorCode.WSA_ERROR_LOOKUP_END_FAIL:
                case LowLevelErrorCode.WSA_ERROR_LOOKUP_EXCEPTION:
                case LowLevelErrorCode.BGX_ERROR_NO_VACANT:
                case LowLevelErrorCode.BGX_ERROR_NO_CONNECTION:
                case LowLevelErrorCode.BGX_ERROR_ADAPTER_SCAN_FAIL:
                    {
                        return CoreErrorCode.EnumerateFail;
                    }
                // The only code mapped to EnumerateFailServiceFail here.
                case LowLevelErrorCode.WSA_ERROR_SERVICE_ENET_DOWN:
                    {
                        return CoreErrorCode.EnumerateFailServiceFail;
                    }
                case LowLevelErrorCode.BGX_ERROR_ADAPTER_OPEN_FAIL:
                case LowLevelErrorCode.BGX_ERROR_ADAPTER_CLOSE_FAIL:
                case LowLevelErrorCode.BGX_ERROR_ADAPTER_SETUP_FAIL:
                    {
                        return CoreErrorCode.AdapterFail;
                    }
                case LowLevelErrorCode.WSA_ERROR_SOCKET_ADDESS_IN_USE:
                case LowLevelErrorCode.WSA_ERROR_CONNECT_TIMEOUT:
                case LowLevelErrorCode.WSA_ERROR_CONNECT_INVALID_ARGUMENT:
                case LowLevelErrorCode.WSA_ERROR_CONNECTION_OCCUPIED:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_CREATE_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_CONNECT_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_CONNECT_EXCEPTION:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_IOCTL_FAIL:
                case LowLevelErrorCode.BGX_ERROR_NOFTDI:
                case LowLevelErrorCode.BGX_ERROR_FOUNDATION_FAIL:
                case LowLevelErrorCode.BGX_ERROR_CONNECT_TIMEOUT:
                case LowLevelErrorCode.BGX_ERROR_CONNECT_FAIL:
                case LowLevelErrorCode.BGX_ERROR_BITMODE_FAIL:
                case LowLevelErrorCode.BGX_ERROR_GETDEVINFO_FAIL:
                case LowLevelErrorCode.BGX_ERROR_GETCHARS_FAIL:
                case LowLevelErrorCode.BGX_ERROR_FLOWCONTROL_FAIL:
                case LowLevelErrorCode.BGX_ERROR_TIMEOUTS_FAIL:
                case LowLevelErrorCode.BGX_ERROR_BAUDRATE_FAIL:
                case LowLevelErrorCode.BGX_ERROR_COMMAND_FAIL:
                case LowLevelErrorCode.BGX_ERROR_ANSWER_FAIL:
                case LowLevelErrorCode.BGX_ERROR_ANSWER_TIMEOUT:
                case LowLevelErrorCode.BGX_ERROR_RESET_ANSWER_FAIL:
                case LowLevelErrorCode.BGX_ERROR_PARSE_BUFFERNULL:
                case LowLevelErrorCode.BGX_ERROR_PARSE_UNFAMILIAR:
                case LowLevelErrorCode.BGX_ERROR_RESET_COMMAND_FAIL:
                case LowLevelErrorCode.BGX_ERROR_PARSED_TIMEOUT:
                case LowLevelErrorCode.BGX_ERROR_PARSED_FAILED:
                case LowLevelErrorCode.VCOM_ERROR_CREATE_FILE_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_SETCOMMMASK_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_CREATE_EVENT_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_SETTIMEOUTS_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_SETCOMMSTATE_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_ESCAPEFUNC_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_CREATE_FILE_PATH_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_CREATE_SEMAPHOR_FAIL:
                    {
                        return CoreErrorCode.OpenConnectFail;
                    }
                case LowLevelErrorCode.WSA_ERROR_SOCKET_READ_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_READ_EXCEPTION:
                case LowLevelErrorCode.BGX_ERROR_READ_FAIL:
                case LowLevelErrorCode.BGX_ERROR_READ_MICOUNT:
                case LowLevelErrorCode.VCOM_ERROR_FIFOREAD_INVALID_FILE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_FIFOREAD_INVALID_SEMAPHORE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_FINDFIRSTFILE_INVALID_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_FINDNEXTFILE_INVALID_HANDLE:
                    {
                        return CoreErrorCode.ReadFail;
                    }
                case LowLevelErrorCode.WSA_ERROR_SOCKET_WRITE_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_WRITE_EXCEPTION:
                case LowLevelErrorCode.BGX_ERROR_WRITE_FAIL:
                case LowLevelErrorCode.BGX_ERROR_WRITE_MISCOUNT:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_OVERLAPPED_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_OVERLAPPED_TIMEOUT:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_OVERLAPPED_UNKNOWN:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_INVALID_FILE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_INVALID_SEMAPHORE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_BAD_COMMAND:
                case LowLevelErrorCode.VCOM_ERROR_WRITE_UNKNOWN:
                    {
                        return CoreErrorCode.WriteFail;
                    }
                case LowLevelErrorCode.WSA_ERROR_SOCKET_SHUTDOWN_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_WAITEVENTTIMEOUT:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_CLOSE_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_CLOSE_EXCEPTION:
                    {
                        return CoreErrorCode.CloseDisconnectFail;
                    }
                case LowLevelErrorCode.BGX_ERROR_PURGE_FAIL:
                    {
                        return CoreErrorCode.PugreFail;
                    }
                case LowLevelErrorCode.WSA_ERROR_SOCKET_INVALID:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_SELECT_FAIL:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_SELECT_EXCEPTION:
                case LowLevelErrorCode.WSA_ERROR_SOCKET_POLL_FAIL:
                case LowLevelErrorCode.BGX_ERROR_INVALID_HANDLE:
                case LowLevelErrorCode.BGX_ERROR_NOTOPENED:
                case LowLevelErrorCode.BGX_ERROR_POLL_BITMODE_FAIL:
                case LowLevelErrorCode.BGX_ERROR_POLL_BYPASS_FAIL:
                case LowLevelErrorCode.VCOM_ERROR_POLL_INVALID_FILE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_POLL_INVALID_SEMAPHORE_HANDLE:
                case LowLevelErrorCode.VCOM_ERROR_POLL_NOT_RUNNING:
                    {
                        return CoreErrorCode.AvailableFail;
                    }
            }
            return CoreErrorCode.UnknownError;
        }

        /// <summary>
        /// Fetches the last native code for a mode and connection and translates it; the uint cast
        /// keeps the bit pattern of negative codes in the default unchecked context.
        /// </summary>
        public static CoreErrorCode GetCoreErrorCode(LowLevelDeviceMode Mode, int ID)
        {
            return LowLevelErrorCodeToCoreErrorCode((LowLevelErrorCode)(
                                        (uint)GetErrorCode((int)Mode, ID)));
        }

        /// <summary>
        /// Reads the serial number and data rate of the adapter that carries a connection.
        /// Returns 0 on success, otherwise the failing native result, leaving both values as they
        /// were.
        /// </summary>
        public unsafe static int GetAdapterParameters(int DeviceMode, int ID, ref string AdapterSerialNumber, ref int DataRate)
        {
            // A new char array is zero-filled, so whatever the library writes short of the full
            // length is followed by a terminator.
            char[] buffer = new char[AdapterSerialNumberLengthMax + 1];
            int result;
            fixed (void* p = &buffer[0])
            {
                result = GetAdapterSerial(DeviceMode, ID, p);
            }
            // The serial is fetched before the rate; a failing serial call skips GetDataRate
            // entirely.
            if (result != 0)
            {
                return result;
            }

            int rate = GetDataRate(DeviceMode, ID);
            if (rate < 0)
            {
                return rate;
            }

            // Finds the first zero char to cut the string; if none is found, the first 64 chars
            // are kept. For example, A, B, 1, 2, zero gives length 4 and the serial "AB12".
            int length = Array.IndexOf(buffer, '\0');
            AdapterSerialNumber = new string(buffer, 0, length < 0 ? AdapterSerialNumberLengthMax : length);
            DataRate = rate;
            return 0;
        }
    }
}
