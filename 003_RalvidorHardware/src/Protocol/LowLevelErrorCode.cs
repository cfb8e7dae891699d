/////////////////////////
//  LOW-LEVEL CODE
/////////////////////////
#pragma warning disable 1591
using Ralvidor.Essentials;
namespace Ralvidor.Hardware.Protocol
{
   /// <summary>
   /// The values are the raw integers the native library reports. GetLowLevelErrorCode casts its
   /// int result straight to this enum, and LowLevelErrorCodeToCoreErrorCode folds them into core
   /// codes. A number with no member here still casts without error and falls through to
   /// UnknownError.
   /// </summary>
   public enum LowLevelErrorCode
   {
      // General error codes
      sb_OK = 0,
      // LOOKUP codes
      sb_LOOKUPBEGINERROR = 0x01,
      sb_LOOKUPENDERROR = 0x02,
      sb_LOOKUPEXCEPTION = 0x03,
      sb_LOOKUPERROR = 0x04,
      /// <summary>
      /// sb_NOMORE sits apart from the lookup failures. The converter maps it to CoreErrorCode.OK,
      /// the same as sb_OK.
      /// </summary>
      sb_NOMORE = 0x10,

      // SOCKET codes
      sb_SOCKET_NOTFOUND = 0x21,
      /// <summary>
      /// sb_SOCKET_OPENED is not treated as success: the converter maps it to OpenConnectFail,
      /// alongside the create and connect failures.
      /// </summary>
      sb_SOCKET_OPENED = 0x22,
      sb_SOCKET_CLOSED = 0x23,
      sb_SOCKET_CREATEERROR = 0x24,
      sb_SOCKET_CONNECTERROR = 0x25,
      sb_SOCKET_CONNECTEXCEPTION = 0x26,
      sb_SOCKET_SHUTDOWNERROR = 0x27,
      sb_SOCKET_WAITTIMEOUT = 0x28,
      sb_SOCKET_CLOSEERROR = 0x29,
      sb_SOCKET_CLOSEEXCEPTION = 0x2A,
      sb_SOCKET_SELECTERROR = 0x2B,
      sb_SOCKET_SELECTEXCEPTION = 0x2C,
      sb_SOCKET_READERROR = 0x2D,
      sb_SOCKET_WRITEERROR = 0x2E,
      sb_SOCKET_READEXCEPTION = 0x2F,
      sb_SOCKET_WRITEEXCEPTION = 0x30,

      // BGX codes
      sb_BGX_NOT_INITIALISED = 0x1000,
      sb_BGX_GETBITMODE_FAIL = 0x1001,
      sb_BGX_OPEN_FAIL = 0x1002,
      sb_BGX_GETDEVINFO_FAIL = 0x1003,
      sb_BGX_GETCHARS_FAIL = 0x1004,
      sb_BGX_SETUP_FAIL = 0x1005,
      sb_BGX_PURGE_FAIL = 0x1006,
      sb_BGX_RESET_BT_FAIL = 0x1007,
      sb_BGX_CONNECT_FAIL = 0x1008,
      sb_BGX_DISCONNECT_FAIL = 0x1009,
      sb_BGX_SCAN_FAIL = 0x100A,
      sb_BGX_WRITE_FAIL = 0x100B,
      sb_BGX_READ_FAIL = 0x100C,
      sb_BGX_ANSWER_FAIL = 0x100D,
      sb_BGX_HANDLE_FAIL = 0x100E,

      // OTHER error codes
      sb_COMMON_DEVICENAMENOTFOUND = 0x8001,
      sb_COMMON_ADAPTER_NOT_INITIALIZED = 0x8002,

      // UNKNOWN error code
      sb_UNKNOWN_ERROR = 0xFFFF
   }
}
