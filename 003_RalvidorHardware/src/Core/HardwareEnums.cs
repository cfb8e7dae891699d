using System;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Класс протокола связи с устройством.
    /// Several names stand for one protocol: the simulator answers to PROTOCOL_SIMULATOR, VCP_MCS
    /// (the class SimEnumerator lists), LPT and Simulator___ (packed as "SIM"); the smart protocols
    /// share their values with the low-level link classes that Protocol_Cored_Base builds cores for.
    /// </summary>
    public enum ProtocolClassID : int
    {
        Unspecified = 0,
        NULL = 1,
        NOTHING = 2,
        ANY = 3,

        PROTOCOL_VOID = 0x10,
        PROTOCOL_RALVIDOR_FTDI = 0x11,
        PROTOCOL_BRAINMASTER_FTDI = 0x12,
        PROTOCOL_MKS_EEG = 0x13,
        PROTOCOL_MKS_FLASH = 0x14,
        PROTOCOL_MKS_EMG_BLE = 0x15,
        PROTOCOL_SMART_USB = 0x16,
        PROTOCOL_SMART_WINUSB = 0x17,
        PROTOCOL_SMART_REMOTE = 0x18,
        PROTOCOL_SMART_REMOTE_USB = 0x19,
        PROTOCOL_SMART_REMOTE_BLE = 0x1A,
        PROTOCOL_SMART_BLE2 = 0x1B,
        PROTOCOL_SMART_BLE = 0x1C,
        PROTOCOL_FARMED_BLE = 0x1D,
        PROTOCOL_NONIN_BLE = 0x1E,
        PROTOCOL_CALLIBRI = 0x1F,
        PROTOCOL_RALVIDOR_USBN = 0x20,
        PROTOCOL_RALVIDOR_COM = 0x21,
        PROTOCOL_RALVIDOR_COM_BT = 0x22,
        PROTOCOL_NONIN_BLE2 = 0x23,
        PROTOCOL_ACOUSTIC = 0x24,
        PROTOCOL_SIMULATOR_ZERO = 0x25,
        PROTOCOL_MULTISTREAM = 0x26,
        PROTOCOL_RDP_PACKETS = 0x27,

        /// <summary>
        /// Встроенный симулятор устройств
        /// </summary>
        PROTOCOL_SIMULATOR = 0x00010000,
        VCP_MCS = PROTOCOL_SIMULATOR,
        LPT = PROTOCOL_SIMULATOR,
        Simulator___ = PROTOCOL_SIMULATOR,

        // low-level links of the smart cores
        SmartUsb = PROTOCOL_SMART_USB,
        LLVCP_Vcom = PROTOCOL_SMART_WINUSB,
        LLVCP_Bluetooth = PROTOCOL_SMART_REMOTE,
        LLSilabsUsb = PROTOCOL_SMART_REMOTE_USB,
        LLVCP_BluetoothL = PROTOCOL_SMART_REMOTE_BLE,
        SmartBluetoothL = PROTOCOL_SMART_BLE,
        NoninBtDongle = PROTOCOL_NONIN_BLE,
        LLVCP_BluetoothL_V2 = 0x00020001,
        LLBt122 = 0x00020002,
        LLTcpIP = 0x00020003,
        LLSerial = 0x00020004,

        // classes of enumerated and stored descriptions
        CL_SmartCL = 0x00030001,
        CL_Bt122 = 0x00030002,
        CL_BT122_2 = 0x00030003,
        FTDIUsb__ = 0x00030004,
        FtdiBridge_ = 0x00030005,
        SiLabsBridge_ = 0x00030006,
        Radio122Bridge_ = 0x00030007,
        FtdiBluetooth_ = 0x00030008,
        NeuroProtocol_ = 0x00030009,
        IPLProtocol__ = 0x0003000A,
        module_TCP = 0x0003000B,
        module_BT = 0x0003000C,
        Silabs_None = 0x0003000D,
        Silabs_Unknown = 0x0003000E,
        net_LAN = 0x0003000F,
        MCS_EMG = 0x00030010,
        MKS_EMG16 = 0x00030011,
        Nonin = 0x00030012,
        Nonin_Pulse_BLE_V1 = 0x00030013,
        SATPULSECHARGER = 0x00030014,
        BFB = 0x00030015,
        EEG = 0x00030016,
        COREDMODE = 0x00030017,
        SMART = 0x00030018,
        Smart = 0x00030019,
        GMST = 0x0003001A,
        STRATUM = 0x0003001B,
        BGX1 = 0x0003001C,
        BXS1A = 0x0003001D,
        VCOMAIRM = 0x0003001E,
        IOJ = 0x0003001F,
        IOK = 0x00030020,
    }

    /// <summary>
    /// Класс аппаратуры. A bit set: SimEnumerator lists a simulator whose bits overlap the class a
    /// protocol asks for, and BindProtocolCore picks the simulator by the exact value. EEG and
    /// PhysiologyVisualization are the electrode amplifier; the combined multitool values are the
    /// poly, audio and smart auxiliary classes of the simulated devices.
    /// </summary>
    public enum HardwareClassID : uint
    {
        UnspecifiedHardware = 0,
        Unknown = 0,
        UNKNOWN = 0,
        HARDWARECLASS_UNKNOWN = 0,

        DEVICE_EEG_ELECTRODE = 0x00000001,
        DEVICE_EEG_CAP = 0x00000002,
        DEVICE_MCS = 0x00000004,
        DEVICE_MULTITOOL = 0x00000008,
        DEVICE_PHONO = 0x00000010,
        DEVICE_MISCELLANEOUS = 0x00000020,
        DEVICE_PULSE = 0x00000040,
        DEVICE_NONIN_BLE = 0x00000080,

        EEG = DEVICE_EEG_ELECTRODE,
        PhysiologyVisualization = DEVICE_EEG_ELECTRODE,
        ENCEPHALOGRAPH = DEVICE_EEG_ELECTRODE,
        DEVICE_ANY_PULSE = DEVICE_PULSE,
        DEVICE_ANY_POLY = DEVICE_MCS | DEVICE_MULTITOOL,
        SIM_POLY = DEVICE_MCS,
        MCS = DEVICE_MCS,
        DEVICE_RALVIDOR_AUDIO_FTDI = DEVICE_PHONO | DEVICE_MULTITOOL,
        AUDIO = DEVICE_RALVIDOR_AUDIO_FTDI,
        HARDWARECLASS_AUDIO = DEVICE_RALVIDOR_AUDIO_FTDI,
        PHONO = DEVICE_PHONO,
        DEVICE_RALVIDOR_SMART_AUX = DEVICE_MISCELLANEOUS | DEVICE_MULTITOOL,
        AUX = DEVICE_PHONO | DEVICE_MISCELLANEOUS,

        SIMULATION = 0x00000100,
        HARDWARECLASS_EEG42_EMBEDDEDSTIM = 0x00000200,
        EMG = 0x00000400,
        FBC = 0x00000800,
        BIOFEEDBACK = 0x00001000,
        BLUEDUINO = 0x00002000,
        CL_BT = 0x00004000,
        CL_LOWLVL_USB = 0x00008000,
        Callibri = 0x00010000,
        ElectroPoint = 0x00020000,
        IntelliPoint9 = 0x00040000,
        MultiMedia = 0x00080000,
        NONINPULSE_GENERIC_BLE = 0x00100000,
        Nonin = 0x00200000,
        OXIMETER = 0x00400000,
        Polyamp = 0x00800000,
        PolyampDC = 0x01000000,
        RalvidorMF = 0x02000000,
        RoomIlluminatorControlOcular = 0x04000000,
        Signal_BLE = 0x08000000,
        TMSi = 0x10000000,
        TwoMirrors = 0x20000000,
        VIBROACOUSTIC = 0x40000000,
    }

    /// <summary>
    /// Классы аппаратуры общего назначения
    /// </summary>
    public static class HardwareClass
    {
        /// <summary>
        /// Усилитель звука с памятью
        /// </summary>
        public const HardwareClassID Amplifier = HardwareClassID.DEVICE_RALVIDOR_AUDIO_FTDI;
    }

    /// <summary>
    /// Коды ошибок HAL. ErrorNone is the same code as OK.
    /// </summary>
    public enum HALErrorCode
    {
        OK = 0,
        ErrorNone = OK,
        AdapterFail,
        AlreadyOpened,
        AlreadyPowered,
        CloseFail,
        DescriptionFail,
        DetectRestricted,
        EnumerateFail,
        EnumerateNoDevices,
        IdentifyFail,
        IdentifyRestricted,
        MemoryReadFail,
        MemoryWriteFail,
        NotOpened,
        NotPowered,
        OpenFail,
        PowerBatteryFail,
        PowerUSBFail,
        PowerWiredFail,
        ProtocolFail,
        ScanFail,
        SetupFail,
        StartFail,
        Unsupported,
        HAL_Library_BLEFail,
        HAL_Library_FTDIFail,
        HAL_Library_NVXFail,
        HAL_Library_SmartFail,
        FWUpdate_Exception,
        FWUpdate_FileAbsent,
        FWUpdate_FileError,
        FWUpdate_FileLimitsError,
        FWUpdate_FileReadError,
        FWUpdate_Init_IdentifyError,
        FWUpdate_Init_OpenError,
        FWUpdate_Init_ParamStatusError,
        FWUpdate_Init_PowerOnError,
        FWUpdate_MemoryWriteError,
        FWUpdate_MemoryWriteInitError,
        FWUpdate_UnknownError,
        FWUpdate_UpdateModeError,
    }

    /// <summary>
    /// Коды ошибок ядра HAL. NoError is the same code as OK.
    /// </summary>
    public enum HALCoreErrorCode
    {
        OK = 0,
        NoError = OK,
        AdapterFail,
        CloseFail,
        DataMismatch,
        ElectrodeTypeChanged,
        EnumerateFail,
        EnumerateNoDevices,
        FW_CommandFail,
        FW_FileLengthFail,
        FW_Ignored,
        FW_SignatureFail,
        FW_StatusFail,
        FW_TimeOutResult,
        FW_TimeOut_,
        FW_UpdateModeFail,
        FW_WriteFail,
        GetRxFail,
        Idle,
        NVXLibraryFail,
        OpenBySerialFail,
        Open_BySerialFail,
        Open_DirectFail,
        Open_ParseFail,
        Open_UnknownFail,
        Overflow,
        ParametersFail,
        PatientMissing,
        PowerLost,
        PurgeFail,
        ReadFail,
        ReadTimeOut,
        ReferentsFail,
        SDCardStateChanged,
        SamplingRateFail,
        ScanException,
        ScanRetryExceed,
        SensorError,
        SensorMissing,
        SensorOK,
        SlaveDeviceError,
        Terminated,
        TestSignalModeSwitchedInternally,
        TickComp,
        TickMiss,
        TickOverflowComp,
        TimeOut,
        WriteFail,
    }

    /// <summary>
    /// Режим ввода. Demand (0) delivers the signal samples tick by tick on request; Data and
    /// Impedance are the signal and impedance modes, also named Sample and Potency.
    /// </summary>
    public enum InputMode
    {
        Demand = 0,
        Data = 1,
        Impedance = 2,
        Sample = Data,
        Potency = Impedance,
    }

    /// <summary>
    /// Версии режимов работы
    /// </summary>
    public static class OperationModeVersion
    {
        /// <summary>
        /// Версия не распознана
        /// </summary>
        public const int Unknown = 0;
    }

    /// <summary>
    /// Library requirements and storage rules of the protocol classes.
    /// </summary>
    public static class ProtocolClassExtentions
    {
        public static bool RequiresFTDILibrary(this ProtocolClassID pc)
        {
            switch (pc)
            {
                case ProtocolClassID.PROTOCOL_RALVIDOR_FTDI:
                case ProtocolClassID.PROTOCOL_BRAINMASTER_FTDI:
                case ProtocolClassID.SmartUsb:
                case ProtocolClassID.LLSilabsUsb:
                case ProtocolClassID.LLBt122:
                case ProtocolClassID.FTDIUsb__:
                case ProtocolClassID.FtdiBridge_:
                case ProtocolClassID.FtdiBluetooth_:
                    return true;
            }
            return false;
        }

        public static bool RequiresSmartLowLevelLibrary(this ProtocolClassID pc)
        {
            switch (pc)
            {
                case ProtocolClassID.LLVCP_Bluetooth:
                case ProtocolClassID.LLSilabsUsb:
                case ProtocolClassID.LLBt122:
                case ProtocolClassID.LLTcpIP:
                case ProtocolClassID.LLVCP_Vcom:
                case ProtocolClassID.LLSerial:
                case ProtocolClassID.NoninBtDongle:
                    return true;
            }
            return false;
        }

        public static bool RequiresNVXLibrary(this ProtocolClassID pc)
        {
            return pc == ProtocolClassID.PROTOCOL_MKS_EEG;
        }

        public static bool RequiresBTHLELibrary(this ProtocolClassID pc)
        {
            switch (pc)
            {
                case ProtocolClassID.SmartBluetoothL:
                case ProtocolClassID.PROTOCOL_SMART_BLE2:
                case ProtocolClassID.PROTOCOL_FARMED_BLE:
                case ProtocolClassID.PROTOCOL_NONIN_BLE2:
                case ProtocolClassID.PROTOCOL_MKS_EMG_BLE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Classes of devices that cannot be enumerated and are kept in the device depository.
        /// </summary>
        public static bool StoredInDepository(this ProtocolClassID pc)
        {
            switch (pc)
            {
                case ProtocolClassID.module_TCP:
                case ProtocolClassID.module_BT:
                case ProtocolClassID.Silabs_None:
                case ProtocolClassID.Silabs_Unknown:
                case ProtocolClassID.net_LAN:
                case ProtocolClassID.MCS_EMG:
                case ProtocolClassID.Nonin:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Classes that reach the device through a USB radio dongle.
        /// </summary>
        public static bool IsDongle(this ProtocolClassID pc)
        {
            switch (pc)
            {
                case ProtocolClassID.LLSilabsUsb:
                case ProtocolClassID.LLBt122:
                case ProtocolClassID.NoninBtDongle:
                case ProtocolClassID.FtdiBridge_:
                case ProtocolClassID.SiLabsBridge_:
                case ProtocolClassID.Radio122Bridge_:
                    return true;
            }
            return false;
        }
    }

    public static class HardwareClassExtentions
    {
        /// <summary>
        /// The EEG amplifiers are the master devices, the ones that carry memory and calibration.
        /// </summary>
        public static bool IsMaster(this HardwareClassID hw)
        {
            return (hw & (HardwareClassID.DEVICE_EEG_ELECTRODE | HardwareClassID.DEVICE_EEG_CAP)) != 0;
        }

        public static bool IsStimulator(this HardwareClassID hw)
        {
            return (hw & (HardwareClassID.SIMULATION | HardwareClassID.HARDWARECLASS_EEG42_EMBEDDEDSTIM)) != 0;
        }
    }
}
