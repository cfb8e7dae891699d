/*
 * Wraps the native SmartLowLevel.dll. It holds the platform invoke declarations, translates the
 * library's error codes into CoreErrorCode, and marshals device names and addresses across the
 * boundary. Every native call takes a DeviceMode integer; the code passes DeviceModes.CLIENT or
 * SENSOR. A handle from OpenDeviceConnectionForAddress is what CloseDeviceConnection and the I/O
 * imports take. Detailed error codes are fetched separately through GetErrorCode and
 * GetLastWSAError. The static constructor registers a native callback only when
 * LowLevelEventsEnabled is set, and Shutdown removes it under the same flag. WSAService starts or
 * stops the native service through SetServiceState.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Ralvidor.Essentials;
using Ralvidor.Hardware;


namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// WSA service status codes
    /// </summary>
    enum WSAErrorCode
    {
        /// <summary>
        /// GetLastWSAErrorCode casts the native int straight to this enum, so codes not listed here
        /// still come through as unnamed values.
        /// </summary>
        WSAServiceNotStarted = -1,
        WSAServiceAlreadyStartedCode = 10093, //  Pzr WSAStartd() failed - already started
        WSAServiceStartedSensor = 10094, // Pzr WSAStartd() - Enumeration in Cliend mode
    }

    /// <summary>
    /// Wrapper class for low-level dll
    /// </summary>
    internal static class LowLevelLibraryWrapper
    {
        /// <summary>
        /// Every import below names this file, so the library must be loadable under exactly this
        /// name when the first import is called.
        /// </summary>
        public const string libFileName = "SmartLowLevel.dll";
        //---------------------------------
        // WSA service state imports
        //---------------------------------
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetServiceState(int DeviceMode, int State);

        /// <summary>
        /// Fills the caller's buffer with device names and returns their count, or a negative value
        /// on failure, which is how CommonEnumerate reads it.
        /// </summary>
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern int EnumerateDevices(int DeviceMode, void* pDevicesNames, int length);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetParameters(int DeviceMode, bool FastCloseEnabled);

        //---------------------------------
        // Connection imports
        //---------------------------------
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern IntPtr OpenDeviceConnectionForAddress(int DeviceMode, void* pAddresss, int Param);
	    
        /// <summary>
        /// CommonDisconnect treats only a 0 return as a successful close.
        /// </summary>
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CloseDeviceConnection(int DeviceMode, IntPtr Handle);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteDevices();

        //---------------------------------
        // I/O 
        //---------------------------------
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static unsafe extern int ReadFromDevice(int DeviceMode, IntPtr Handle, void* pBuffer, int nBytesToRead, int Param = 0);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PollDevice(int DeviceMode, IntPtr Handle, int TimeOut);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PurgeDevice(int DeviceMode, int TXClear, int RXClear);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int SendToDevice(int DeviceMode, IntPtr Handle, void *pBuffer, int nBytesToWrite);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int GetDeviceList(int DeviceMode, void* pDevicesNames, int Mode);

        //---------------------
        // Low level events 
        //---------------------
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDebugMode(int DeviceMode, bool Mode);

        /// <summary>
        /// This is the only import declared with StdCall; all the others use Cdecl, and each must
        /// match how the native export is built. The delegate is marshalled as a function pointer
        /// that native code keeps after the call returns.
        /// </summary>
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern int SetLowLevelEvent(int DeviceMode, [MarshalAs(UnmanagedType.FunctionPtr)]delegateLowLevelEvent handle);

        /// <summary>
        /// Returns the last error code the library recorded for the given mode.
        /// GetLowLevelErrorCode wraps it as a LowLevelErrorCode.
        /// </summary>
        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetErrorCode(int DeviceMode);

        [DllImport(libFileName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastWSAError(int DeviceMode);


        //---------------------------------
        // Private members to support low-level events
        //---------------------------------
        private unsafe delegate int delegateLowLevelEvent(void *content, int szContent, int param);
        /// <summary>
        /// Read only by the static constructor and Shutdown. While it is false, no callback is
        /// registered and Shutdown does nothing.
        /// </summary>
        private static bool LowLevelEventsEnabled = false;   // Puts screen messages on error from low level
        /// <summary>
        /// This value is passed to SetDebugMode for both modes when events are linked.
        /// </summary>
        private static bool LowLevelDebugMessagesEnabled = false; // Сообщения о инициализации (НА ЭКРАНЕ) от low-level
        /// <summary>
        /// The delegate handed to native code is kept in a static field so the garbage collector
        /// does not reclaim it while the library may still call it. A delegate held only in a local
        /// could be collected.
        /// </summary>
        private static delegateLowLevelEvent _instance;


        // For static init
        static LowLevelLibraryWrapper()
        {
            // A static constructor runs once, before the class is first used, so linking happens
            // before any call made through this class.
            if (LowLevelEventsEnabled)
            {
                LinkLowLevelEvents();
            }
        }
        public static void Shutdown()
        {
            if (LowLevelEventsEnabled)
            {
                UnlinkLowLevelEvents();
            }
        }

        private static unsafe void CreateLowLevelEvent()
        {
            _instance = LowLevelEvent;
        }

        /// <summary>
        /// param 0 marks an error. content is then read as a zero-terminated UTF-16 string, and
        /// szContent is not used for the length.
        /// </summary>
        private static unsafe int LowLevelEvent(void* content, int szContent, int param)
        {
            if (param == 0) // ERROR
            {
                string msg = new string((char*)content);
            }
            return 0;
        }
        public static void LinkLowLevelEvents()
        {
            CreateLowLevelEvent();

            // The same delegate is registered for both modes. CreateLowLevelEvent must run first
            // so that _instance is not null.
            SetLowLevelEvent((int)DeviceModes.CLIENT, _instance);
            SetDebugMode((int)DeviceModes.CLIENT, LowLevelDebugMessagesEnabled);

            SetLowLevelEvent((int)DeviceModes.SENSOR, _instance);
            SetDebugMode((int)DeviceModes.SENSOR, LowLevelDebugMessagesEnabled);
        }
        public static void UnlinkLowLevelEvents()
        {
            // Turns debug output off, then clears the callback for each mode by passing null.
            SetDebugMode((int)DeviceModes.CLIENT, false);
            SetLowLevelEvent((int)DeviceModes.CLIENT, null);
            SetDebugMode((int)DeviceModes.SENSOR, false);
            SetLowLevelEvent((int)DeviceModes.SENSOR, null);
        }

        // Get last low-level error code from the dll
        public static LowLevelErrorCode GetLowLevelErrorCode(int DeviceMode)
        {
            // A plain cast with no range check: any integer the library returns becomes a
            // LowLevelErrorCode value.
            return (LowLevelErrorCode)GetErrorCode(DeviceMode);
        }

        // Convert low-level error code to the core error code
        public static CoreErrorCode LowLevelErrorCodeToCoreErrorCode(LowLevelErrorCode llcode)
        {
            // Conversion
            switch (llcode)
            {
                case LowLevelErrorCode.sb_OK:
                case LowLevelErrorCode.sb_NOMORE:
                    {
                        return CoreErrorCode.OK;
                    }

                //---------
                case LowLevelErrorCode.sb_LOOKUPBEGINERROR:
                case LowLevelErrorCode.sb_LOOKUPENDERROR:
                case LowLevelErrorCode.sb_LOOKUPEXCEPTION:
                case LowLevelErrorCode.sb_LOOKUPERROR:
                    {
                        return CoreErrorCode.EnumerateFail;
                    }

                //--------
                case LowLevelErrorCode.sb_SOCKET_OPENED:
                case LowLevelErrorCode.sb_SOCKET_CREATEERROR:
                case LowLevelErrorCode.sb_SOCKET_CONNECTERROR:
                case LowLevelErrorCode.sb_SOCKET_CONNECTEXCEPTION:
                    {
                        return CoreErrorCode.OpenConnectFail;
                    }

                //---------
                case LowLevelErrorCode.sb_SOCKET_READERROR:
                case LowLevelErrorCode.sb_SOCKET_READEXCEPTION:
                    {
                        return CoreErrorCode.ReadFail;
                    }

                //---------
                case LowLevelErrorCode.sb_SOCKET_WRITEERROR:
                case LowLevelErrorCode.sb_SOCKET_WRITEEXCEPTION:
                    {
                        return CoreErrorCode.WriteFail;
                    }

                //---------
                case LowLevelErrorCode.sb_SOCKET_NOTFOUND:
                // Not-found and wait-timeout are grouped with the close and shutdown errors under
                // CloseDisconnectFail.
                case LowLevelErrorCode.sb_SOCKET_CLOSED:
                case LowLevelErrorCode.sb_SOCKET_SHUTDOWNERROR:
                case LowLevelErrorCode.sb_SOCKET_WAITTIMEOUT:
                case LowLevelErrorCode.sb_SOCKET_CLOSEERROR:
                case LowLevelErrorCode.sb_SOCKET_CLOSEEXCEPTION:
                    {
                        return CoreErrorCode.CloseDisconnectFail;
                    }

                //--------
                case LowLevelErrorCode.sb_SOCKET_SELECTERROR:
                case LowLevelErrorCode.sb_SOCKET_SELECTEXCEPTION:
                    return CoreErrorCode.AvailableFail;
                case LowLevelErrorCode.sb_COMMON_DEVICENAMENOTFOUND:
                    return CoreErrorCode.OpenByDescFail;

                // The not-initialised codes from both the BGX and common groups map to
                // AdapterFail, while every other BGX failure becomes OpenConnectFail.
                case LowLevelErrorCode.sb_BGX_NOT_INITIALISED:
                case LowLevelErrorCode.sb_COMMON_ADAPTER_NOT_INITIALIZED:
                    return CoreErrorCode.AdapterFail;

                case LowLevelErrorCode.sb_BGX_GETBITMODE_FAIL:
                case LowLevelErrorCode.sb_BGX_OPEN_FAIL:
                case LowLevelErrorCode.sb_BGX_GETDEVINFO_FAIL:
                case LowLevelErrorCode.sb_BGX_GETCHARS_FAIL:
                case LowLevelErrorCode.sb_BGX_SETUP_FAIL:
                case LowLevelErrorCode.sb_BGX_PURGE_FAIL:
                case LowLevelErrorCode.sb_BGX_RESET_BT_FAIL:
                case LowLevelErrorCode.sb_BGX_CONNECT_FAIL:
                case LowLevelErrorCode.sb_BGX_DISCONNECT_FAIL:
                case LowLevelErrorCode.sb_BGX_SCAN_FAIL:
                case LowLevelErrorCode.sb_BGX_WRITE_FAIL:
                case LowLevelErrorCode.sb_BGX_READ_FAIL:
                case LowLevelErrorCode.sb_BGX_ANSWER_FAIL:
                case LowLevelErrorCode.sb_BGX_HANDLE_FAIL:
                    return CoreErrorCode.OpenConnectFail;
                // Any value without a case, including sb_UNKNOWN_ERROR and numbers that are not
                // enum members, becomes UnknownError.
                default:
                    return CoreErrorCode.UnknownError;
            }
        }

        // Get last low-level error code from the dll
        public static WSAErrorCode GetLastWSAErrorCode(int DeviceMode)
        {
            return (WSAErrorCode)GetLastWSAError(DeviceMode);
        }
        public static unsafe LowLevelLibraryEnumerateResult CommonEnumerate(int DeviceMode, ref List<string> SmartDeviceList)
        {
            // The result starts at the enum's default (zero) value. It is returned unchanged if
            // anything throws, because the catch swallows every exception.
            LowLevelLibraryEnumerateResult result = default(LowLevelLibraryEnumerateResult);
            // The list is replaced rather than cleared, so a list object the caller held before is
            // left untouched.
            SmartDeviceList = new List<string>();

            try
            {
                // The buffer holds 2048 chars, which is 4096 bytes, and that char count is what is
                // passed as the length.
                int bufferLength = 2048;
                char[] buffer = new char[bufferLength];
                int deviceCount = 0;

                // fixed pins the array so native code can write into it without the garbage
                // collector moving it.
                fixed (void* pInfo = buffer)
                {
                    int n = LowLevelLibraryWrapper.EnumerateDevices(DeviceMode, pInfo, bufferLength);
                    if (n >= 0)
                    {
                        deviceCount = n;

                        // A count of 0 gives WARNING with an empty list. A negative count gives
                        // ERROR.
                        if (deviceCount == 0)
                        {
                            result = LowLevelLibraryEnumerateResult.WARNING;
                        }
                        else
                        {
                            result = LowLevelLibraryEnumerateResult.OK;

                            // Names are packed back to back, each ending in a zero char. For
                            // example, "AB\0CDE\0" with count 2 yields "AB" and "CDE", advancing
                            // the pointer 3 chars and then 4.
                            char* ptr = (char*)pInfo;
                            for (int i = 0; i < deviceCount; i++)
                            {
                                string name = new string(ptr);
                                SmartDeviceList.Add(name);
                                ptr += (name.Length + 1);
                            }
                        }
                    }
                    else
                    {
                        result = LowLevelLibraryEnumerateResult.ERROR;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        // Client connection without specifying port does not include communications with sensors on the local device
        public static bool CommonAddressConnect(int DeviceMode, string Address, ref IntPtr SocketHandle)
        {
            // Port 0 is passed when no port is given.
            return CommonAddressConnect(DeviceMode, Address, 0, ref SocketHandle);
        }

        public static unsafe bool CommonAddressConnect(int DeviceMode, string Address, int Port, ref IntPtr SocketHandle)
        {
            // A null address fails without any native call being made.
            if (Address == null)
            {
                return false;
            }
            else
            {
                // The address is written as UTF-16 into a new zero-filled 1024-byte array, so the
                // bytes after it read as a zero terminator. An address longer than 512 chars does
                // not fit, and GetBytes throws.
                byte[] baData = new byte[1024];
                UnicodeEncoding encoding = new UnicodeEncoding();

                string sAddress = Address;
                encoding.GetBytes(sAddress, 0, sAddress.Length, baData, 0);
                fixed (void* pDevicesName = baData)
                {
                    IntPtr hLink = LowLevelLibraryWrapper.OpenDeviceConnectionForAddress(DeviceMode, pDevicesName, Port);
                    // A zero handle means failure, and in that case SocketHandle is left as it
                    // was.
                    if (hLink != IntPtr.Zero)
                    {
                        SocketHandle = hLink;  // Success!
                        return true;
                    }
                }

                return false;
            }
        }

        public static bool CommonDisconnect(int DeviceMode, IntPtr SocketHandle)
        {
            // A zero handle is rejected without calling the library.
            if (SocketHandle == IntPtr.Zero)
            {
                return false;
            }
            if (LowLevelLibraryWrapper.CloseDeviceConnection(DeviceMode, SocketHandle) == 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Ralvidor services Wrapper
    /// </summary>
    internal static class WSAService
    {
        /// <summary>
        /// When set, CheckState reads the last WSA error after a start and returns early if the
        /// start failed.
        /// </summary>
        private static bool DebugMode = false; // Debugging mode for WSA service FUNCTIONS

        // Uppon need service will be started by low-level library
        public static void CheckState(int DeviceMode, int State)
        {
            // State 1 starts the service. Any other value, not only 0, stops it.
            if (State == 1)
            {  // Launch service
                int result = LowLevelLibraryWrapper.SetServiceState(DeviceMode, 1);

                // With DebugMode false, the start result is never inspected.
                if (DebugMode)
                {
                    WSAErrorCode errorCode = LowLevelLibraryWrapper.GetLastWSAErrorCode(DeviceMode);
                }
                if (DebugMode && result != 0)
                { // Errror
                    return;  // Can't start WSA system 
                }
            }
            else
            {
                // Stop service
                int result = LowLevelLibraryWrapper.SetServiceState(DeviceMode, 0);
            }
        }
    }
}
