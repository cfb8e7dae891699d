using Ralvidor.CommonData;

namespace Ralvidor.Essentials
{
    /// <summary>
    /// Режим работы протокола
    /// </summary>
    public enum ProtocolMode
    {
        Unspecified = 0,
        Unknown,
        NONE,
        NOTHING,
        DEFAULT,
        Standard,
        Extended,
        Modified,
        Hybrid,
        USB,
        EEG,
        TMSi,
        USB_SERIAL_WAIT,
        USB_SERIAL_NOWAIT,
        USB_SERIAL_VIRTUALFIFO,
        USB_DIRECT_NOWAIT_FLOW_CONTROL,
        OPERATE_FLOW_EEG,
        OPERATE_SMART,
        OPERATE_SMART_BCI,
        OPERATE_SMART_BFB,
        Smart24BitUSB,
        EEG_10_32_USB_USER_PROTOCOL,
        EEG_USB_CLASSIC,
        EEG_USB_NEW,
        ADAPTIVE_32,
        BIT_16,
        BIT_32,
        BIT_64,
        MONO_16,
        Protocol_2_16,
        BluetoothAndroid,
        ByteStreamBluetooth,
        ElectroPointHid_LowSpeed,
        ElectroPointMain_HighSpeed,
        ElectroPointMain_LowSpeed,
        ElectroPointMain_Wifi,
        IntelliPoint9_BidirectionalFullDuplex,
        IntelliPoint9_DataOutput,
        IntelliPoint9_MIData,
        NetworkV1,
        NetworkV2,
        NetworkV3,
        ProtocolMode_I,
        ProtocolMode_M,
        ProtocolMode_N,
        Protocol_Nonin_Pulse_BLE_v1,
    }

    public static class ProtocolModeExtentions
    {
        /// <summary>
        /// The modes served by the smart protocol family.
        /// </summary>
        public static bool IsSmart(this ProtocolMode Mode)
        {
            return Mode == ProtocolMode.OPERATE_SMART || Mode == ProtocolMode.OPERATE_SMART_BCI || Mode == ProtocolMode.OPERATE_SMART_BFB;
        }
    }

    public static class VendorIDExtentions
    {
        public static bool IsRalvidor(this VendorID Vendor)
        {
            return Vendor == VendorID.Ralvidor || Vendor == VendorID.RALVIDOR || Vendor == VendorID.RalvidorInc || Vendor == VendorID.RalvidorLtd;
        }
    }

    /// <summary>
    /// Состояние устройства
    /// </summary>
    public enum DeviceState
    {
        Undefined = 0,
        Detected,
        Attached,
        Ok,
        AccessFail,
        SubSystem,
        IdentifyFail,
        Unsupported,
        CoreFail,
        UnknownFail,
    }

    /// <summary>
    /// Скорость низкоуровневого соединения; any value from 0 to 254 may come from an adapter.
    /// </summary>
    public enum LowLevelConnectionDataRate
    {
        Unknown = 0,
        CdrDefault = 1,
        RLE1000_1_25M = 2,
        RLE2000_2M = 3,
        RLE4000_2M = 4,
    }

    /// <summary>
    /// Тип вводимых данных
    /// </summary>
    public enum InputDataType
    {
        EEG = 0,
        Impedance,
        Signal,
        Code,
        RAW,
        Internal,
        External,
        AP50,
        UInt16,
    }

    /// <summary>
    /// Тип канала, as UIDDefaultsEx.GetType reports it.
    /// </summary>
    public struct UIDType
    {
        public UTID Type;

        public static implicit operator UIDType(UTID Type)
        {
            return new UIDType { Type = Type };
        }
    }

    /// <summary>
    /// Момент времени, выдаваемый поставщиком времени
    /// </summary>
    public enum ProvidedTimeMode
    {
        CurrentPlayer,
        StartPlayer,
    }

    /// <summary>
    /// Форма генерируемого сигнала
    /// </summary>
    public enum SignalForm
    {
        /// <summary>
        /// Синусоида заданной амплитуды
        /// </summary>
        Ampsin,
    }
}
