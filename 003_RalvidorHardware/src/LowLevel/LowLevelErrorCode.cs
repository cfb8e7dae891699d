/*
 * Defines the uint error codes that the hardware layers report, with the upper 16 bits naming the
 * source group: 0x0001 for WSA_, 0x0003 for BGX_, 0x0004 for VCOM_ and 0x0010 for COMMON_. Inside
 * a group the third byte marks the stage, for example 0x02 for connecting and 0x08 for reading,
 * writing and polling, and the low byte numbers the case. Zero is success, so a default or zeroed
 * value reads as OK.
 */
namespace Ralvidor.Hardware.LowLevel
{
    /// <summary>
    /// The base type is uint because FOUNDATION_NULL and UNKNOWN lie above the int range; with an
    /// int base those two members would not compile.
    /// </summary>
    public enum LowLevelErrorCode : uint
    {
        /// <summary>
        /// Нет ошибки
        /// </summary>
        OK = 0,

        WSA_ERROR_SOCKET_INVALID = 0x00010001,
        /// <summary>
        /// The 0x01xx codes cover finding the service and the begin, end and exception steps of a
        /// lookup.
        /// </summary>
        WSA_ERROR_SERVICE_NOT_FOUND = 0x00010101,
        WSA_ERROR_SERVICE_NOT_INITIALIZED = 0x00010102,
        WSA_ERROR_SERVICE_ENET_DOWN = 0x00010103,
        WSA_ERROR_LOOKUP_BEGIN_FAIL = 0x00010112,
        WSA_ERROR_LOOKUP_END_FAIL = 0x00010113,
        WSA_ERROR_LOOKUP_EXCEPTION = 0x00010114,

        /// <summary>
        /// Low halves match across groups: WSA_ERROR_CONNECT_TIMEOUT is 0x00010201 and
        /// BGX_ERROR_CONNECT_TIMEOUT is 0x00030201, so code &amp; 0xFFFF gives 0x0201 for both and
        /// code &gt;&gt; 16 gives the group, 1 or 3.
        /// </summary>
        WSA_ERROR_CONNECT_TIMEOUT = 0x00010201,
        WSA_ERROR_CONNECT_INVALID_ARGUMENT = 0x00010202,

        WSA_ERROR_CONNECTION_OCCUPIED = 0x00010301,
        WSA_ERROR_SOCKET_CREATE_FAIL = 0x00010302,
        WSA_ERROR_SOCKET_CONNECT_FAIL = 0x00010303,
        WSA_ERROR_SOCKET_CONNECT_EXCEPTION = 0x00010304,
        WSA_ERROR_SOCKET_SHUTDOWN_FAIL = 0x00010305,
        WSA_ERROR_SOCKET_WAITEVENTTIMEOUT = 0x00010306,
        WSA_ERROR_SOCKET_CLOSE_FAIL = 0x00010307,
        WSA_ERROR_SOCKET_CLOSE_EXCEPTION = 0x00010308,
        WSA_ERROR_SOCKET_SELECT_FAIL = 0x00010309,
        WSA_ERROR_SOCKET_SELECT_EXCEPTION = 0x0001030A,
        WSA_ERROR_SOCKET_IOCTL_FAIL = 0x0001030B,
        WSA_ERROR_SOCKET_ADDESS_IN_USE = 0x0000103C,

        /// <summary>
        /// A read failure has the low half 0x0801 here, in BGX_ERROR_READ_FAIL and in
        /// VCOM_ERROR_FIFOREAD_FAIL alike.
        /// </summary>
        WSA_ERROR_SOCKET_READ_FAIL = 0x00010801,
        WSA_ERROR_SOCKET_WRITE_FAIL = 0x00010802,
        WSA_ERROR_SOCKET_READ_EXCEPTION = 0x00010803,
        WSA_ERROR_SOCKET_WRITE_EXCEPTION = 0x00010804,
        WSA_ERROR_SOCKET_POLL_FAIL = 0x00010808,

        //*************************************  BGX ********************************
        BGX_ERROR_INVALID_HANDLE = 0x00030001,
        /// <summary>
        /// The BGX codes in 0x00xx report a state, such as a device that is not opened or has no
        /// connection, rather than a failed step.
        /// </summary>
        BGX_ERROR_NOFTDI = 0x00030002,
        BGX_ERROR_NOTOPENED = 0x00030003,
        BGX_ERROR_FOUNDATION_FAIL = 0x00030004,
        BGX_ERROR_NO_VACANT = 0x00030005,
        BGX_ERROR_NO_CONNECTION = 0x00030006,

        BGX_ERROR_ADAPTER_SCAN_FAIL = 0x00030101,
        BGX_ERROR_ADAPTER_OPEN_FAIL = 0x00030102,
        BGX_ERROR_ADAPTER_CLOSE_FAIL = 0x00030103,
        BGX_ERROR_ADAPTER_SETUP_FAIL = 0x00030104,

        BGX_ERROR_CONNECT_TIMEOUT = 0x00030201,
        BGX_ERROR_CONNECT_FAIL = 0x00030202,
        BGX_ERROR_CONNECT_ALREADY = 0x00030203,
        BGX_ERROR_DISCONNECT_ALREADY = 0x00030204,

        BGX_ERROR_BITMODE_FAIL = 0x00030301,
        BGX_ERROR_GETDEVINFO_FAIL = 0x00030302,
        BGX_ERROR_GETCHARS_FAIL = 0x00030303,
        BGX_ERROR_FLOWCONTROL_FAIL = 0x00030304,
        BGX_ERROR_TIMEOUTS_FAIL = 0x00030305,
        BGX_ERROR_BAUDRATE_FAIL = 0x00030306,
        /// <summary>
        /// The 0x04xx codes cover sending commands, waiting for answers, the reset command and
        /// parsing replies.
        /// </summary>
        BGX_ERROR_COMMAND_FAIL = 0x00030401,
        BGX_ERROR_ANSWER_FAIL = 0x00030402,
        BGX_ERROR_ANSWER_TIMEOUT = 0x00030403,
        BGX_ERROR_RESET_ANSWER_FAIL = 0x00030404,
        BGX_ERROR_PARSE_BUFFERNULL = 0x00030405,
        BGX_ERROR_PARSE_UNFAMILIAR = 0x00030406,
        BGX_ERROR_RESET_COMMAND_FAIL = 0x00030407,
        BGX_ERROR_PARSED_TIMEOUT = 0x00030408,
        BGX_ERROR_PARSED_FAILED = 0x00030409,

        BGX_ERROR_READ_FAIL = 0x00030801,
        BGX_ERROR_WRITE_FAIL = 0x00030802,
        BGX_ERROR_PURGE_FAIL = 0x00030803,
        BGX_ERROR_READ_MICOUNT = 0x00030804,
        BGX_ERROR_WRITE_MISCOUNT = 0x00030805,
        BGX_ERROR_POLL_BITMODE_FAIL = 0x00030806,
        BGX_ERROR_POLL_GETRX_FAIL = 0x00030807,
        BGX_ERROR_POLL_BYPASS_FAIL = 0x00030808,


        /// <summary>
        /// VCOM numbering has no 0x01xx or 0x02xx codes and starts with the 0x03xx setup steps.
        /// </summary>
        VCOM_ERROR_CREATE_FILE_FAIL = 0x00040301,
        VCOM_ERROR_SETCOMMMASK_FAIL = 0x00040302,
        VCOM_ERROR_CREATE_EVENT_FAIL = 0x00040303,
        VCOM_ERROR_SETTIMEOUTS_FAIL = 0x00040304,
        VCOM_ERROR_SETCOMMSTATE_FAIL = 0x00040305,
        VCOM_ERROR_ESCAPEFUNC_FAIL = 0x00040306,
        VCOM_ERROR_CREATE_FILE_PATH_FAIL = 0x00040310,
        VCOM_ERROR_CREATE_SEMAPHOR_FAIL = 0x00040311,

        /// <summary>
        /// In this group 0x04xx is for overlapped writes: failed, timed out, or ended with an
        /// unknown result.
        /// </summary>
        VCOM_ERROR_WRITE_OVERLAPPED_FAIL = 0x00040401,
        VCOM_ERROR_WRITE_OVERLAPPED_TIMEOUT = 0x00040402,
        VCOM_ERROR_WRITE_OVERLAPPED_UNKNOWN = 0x00040403,

        /// <summary>
        /// 0x07xx is for invalid handles: low digit 1 FIFO read, 2 poll, 3 write, 4 and 5 the
        /// first and next step of a file search; 0x071x is the same for semaphore handles.
        /// </summary>
        VCOM_ERROR_FIFOREAD_INVALID_FILE_HANDLE = 0x00040701,
        VCOM_ERROR_POLL_INVALID_FILE_HANDLE = 0x00040702,
        VCOM_ERROR_WRITE_INVALID_FILE_HANDLE = 0x00040703,
        VCOM_ERROR_FINDFIRSTFILE_INVALID_HANDLE = 0x00040704,
        VCOM_ERROR_FINDNEXTFILE_INVALID_HANDLE = 0x00040705,
        VCOM_ERROR_FIFOREAD_INVALID_SEMAPHORE_HANDLE = 0x00040711,
        VCOM_ERROR_POLL_INVALID_SEMAPHORE_HANDLE = 0x00040712,
        VCOM_ERROR_WRITE_INVALID_SEMAPHORE_HANDLE = 0x00040713,

        /// <summary>
        /// The low bytes jump (0x01, 0x02, 0x04, 0x0A, 0x0F), so these values are not a continuous
        /// range to iterate or index by.
        /// </summary>
        VCOM_ERROR_FIFOREAD_FAIL = 0x00040801,
        VCOM_ERROR_FIFOREAD_TIMEOUT = 0x00040802,
        VCOM_ERROR_POLL_NOT_RUNNING = 0x00040804,
        VCOM_ERROR_WRITE_BAD_COMMAND = 0x0004080A,
        VCOM_ERROR_WRITE_UNKNOWN = 0x0004080F,

        // ************ Общие ошибки ************
        COMMON_ERROR_NO_FOUNDATION = 0x00100001,
        /// <summary>
        /// COMMON_ codes, in group 0x0010, belong to no single transport.
        /// </summary>
        COMMON_ERROR_NO_CONNECTION = 0x00100002,

        //************** Значение 0xAAAAAAAA означает, что нет никакого объекта
        FOUNDATION_NULL = 0xAAAAAAAA,
        //************** Неизвестная ошибка
        UNKNOWN = 0xFFFFFFFF,
    }
}
