using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Описание устройства: класс аппаратуры и протокола, драйвер и ресурс устройства
    /// </summary>
    [Serializable]
    public class DeviceDescription : IDeviceDescriptionLink, ICloneable
    {
        #region поля
        public HardwareClassID HardwareClass { get; set; }
        public ProtocolClassID ProtocolClass { get; set; }
        public ProtocolMode ProtocolMode { get; set; }

        /// <summary>
        /// Имя устройства в драйвере
        /// </summary>
        public string DriverName { get; set; } = "";
        /// <summary>
        /// Серийный номер устройства в драйвере
        /// </summary>
        public string DriverSerialNumber { get; set; } = "";
        /// <summary>
        /// Адрес устройства (порт, MAC или IP), when the link needs one
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Ресурс устройства; its type follows the hardware class
        /// </summary>
        public Resource_Base Resource { get; set; }

        [XmlIgnore]
        public DeviceState State { get; set; } = DeviceState.Undefined;
        [XmlIgnore]
        public InternalParametersStatus ParamStatus { get; set; }
        [XmlIgnore]
        public string AdapterSerialNumber { get; set; }
        [XmlIgnore]
        public LowLevelConnectionDataRate DataRate { get; set; }
        [XmlIgnore]
        public int LL_ID { get; set; }
        [XmlIgnore]
        public string SignalStrength { get; set; }
        [XmlIgnore]
        public uint BaudRate { get; set; }
        [XmlIgnore]
        public int Tag { get; set; }
        [XmlIgnore]
        public DeviceDescriptionLinkFlags Flags { get; set; }
        [XmlIgnore]
        public ReferentOperationMode RefMode { get; set; }
        [XmlIgnore]
        public AAChannelsState AAState { get; set; }
        /// <summary>
        /// Подчинённые устройства (например, стимулятор усилителя)
        /// </summary>
        [XmlIgnore]
        public List<DeviceDescription> subdevices { get; set; }

        /// <summary>
        /// Калибровка устройства; a field, so that readers can replace it through ref
        /// </summary>
        [XmlIgnore]
        public CalibrationFile Calibration;
        #endregion

        #region конструкторы
        /// <summary>
        /// Требование сериализации
        /// </summary>
        public DeviceDescription()
        {
        }

        public DeviceDescription(HardwareClassID HardwareClass)
            : this(HardwareClass, ProtocolClassID.Unspecified, ProtocolMode.Unspecified)
        {
        }

        public DeviceDescription(HardwareClassID HardwareClass, ProtocolClassID ProtocolClass)
            : this(HardwareClass, ProtocolClass, ProtocolMode.Unspecified)
        {
        }

        public DeviceDescription(HardwareClassID HardwareClass, ProtocolClassID ProtocolClass, ProtocolMode ProtocolMode)
        {
            this.HardwareClass = HardwareClass;
            this.ProtocolClass = ProtocolClass;
            this.ProtocolMode = ProtocolMode;
            Resource = CreateResource(HardwareClass);
        }

        /// <summary>
        /// Создать ресурс, соответствующий классу аппаратуры
        /// </summary>
        public static Resource_Base CreateResource(HardwareClassID HardwareClass)
        {
            switch (HardwareClass)
            {
                case HardwareClassID.DEVICE_ANY_POLY:
                case HardwareClassID.EMG:
                case HardwareClassID.Signal_BLE:
                    return new Resource_Poly(VendorID.Undefined, 0);
                case HardwareClassID.DEVICE_PULSE:
                case HardwareClassID.DEVICE_NONIN_BLE:
                case HardwareClassID.Nonin:
                case HardwareClassID.NONINPULSE_GENERIC_BLE:
                case HardwareClassID.OXIMETER:
                    return new Resource_Pulse(VendorID.Undefined, 0);
                case HardwareClassID.DEVICE_RALVIDOR_AUDIO_FTDI:
                case HardwareClassID.DEVICE_PHONO:
                case HardwareClassID.MultiMedia:
                    return new Resource_Audio(VendorID.Undefined, 0);
                case HardwareClassID.DEVICE_RALVIDOR_SMART_AUX:
                    return new Resource_Sensor(VendorID.Undefined, 0);
                case HardwareClassID.SIMULATION:
                    return new Resource_Flash(VendorID.Undefined, 0);
            }
            return new Resource_EEG(VendorID.Undefined, 0);
        }
        #endregion

        #region калибровка
        /// <summary>
        /// Сброс калибровки, linked to the current resource
        /// </summary>
        public void InitializeCalibration()
        {
            if (Calibration == null)
                Calibration = new CalibrationProfile();
            Calibration.Clear();
            Calibration.Resource = Resource as Resource_MultiChannel;
        }
        #endregion

        #region питание
        /// <summary>
        /// Режим питания по умолчанию для ресурса
        /// </summary>
        public void SetPowerSupplyMode()
        {
            if (Resource != null)
                Resource.ResetPowerSupplyMode();
        }

        public void SetPowerSupplyMode(PowerSupplyMode Mode, bool Forced)
        {
            if (Resource != null)
                Resource.PowerMode = Mode;
        }

        /// <summary>
        /// Режим питания по заряду батареи (the battery band of the charge); no battery or charging
        /// means external power.
        /// </summary>
        public void SetPowerSupplyMode(int percent, bool present, bool charging)
        {
            SetPowerSupplyMode((!present || charging) ? PowerSupplyMode.ExternalPower :
                ExtendedPowerSupplyModeExtentions.BatteryPercentToPowerSupplyMode(percent), false);
        }

        /// <summary>
        /// Режим питания по заряду батареи, read back from the device
        /// </summary>
        public void SetPowerSupplyMode(long value, bool reset, bool playSound)
        {
            SetPowerSupplyMode((int)value, true, false);
        }
        #endregion

        #region сравнение и копирование
        /// <summary>
        /// Одно и то же устройство: the same classes, mode, address and driver serial number
        /// </summary>
        public bool IsEquivalent(DeviceDescription Other, bool CompareNames)
        {
            if (Other == null)
                return false;
            if (HardwareClass != Other.HardwareClass || ProtocolClass != Other.ProtocolClass || ProtocolMode != Other.ProtocolMode)
                return false;
            if ((Address ?? "") != (Other.Address ?? "") || DriverSerialNumber != Other.DriverSerialNumber)
                return false;
            return !CompareNames || DriverName == Other.DriverName;
        }

        public object Clone()
        {
            DeviceDescription res = MemberwiseClone() as DeviceDescription;
            if (Resource != null)
                res.Resource = Resource.Clone() as Resource_Base;
            return res;
        }
        #endregion

        #region серийные номера
        /// <summary>
        /// Серийный номер в конце имени драйвера, e.g. "SmartBCI 6920123" gives "6920123"
        /// </summary>
        public static string ExtractSerialNumber(string DriverName)
        {
            if (string.IsNullOrEmpty(DriverName))
                return "";
            int p = DriverName.LastIndexOfAny(new char[] { ' ', '-', '_' });
            return DriverName.Substring(p + 1);
        }

        /// <summary>
        /// Числовой дескриптор в начале серийного номера (405 in "4051234"), or 0
        /// </summary>
        public static int ExtractDescriptor(string SerialNumber)
        {
            int d;
            if (int.TryParse(Resource_Base.ExtractDescriptor(SerialNumber), out d))
                return d;
            return 0;
        }
        #endregion

        /// <summary>
        /// Имя драйвера, with the serial number when asked for
        /// </summary>
        public string GetDeviceDriverName(bool WithSerialNumber)
        {
            if (WithSerialNumber && !string.IsNullOrEmpty(DriverSerialNumber))
                return DriverName + " " + DriverSerialNumber;
            return DriverName;
        }

        /// <summary>
        /// Модель устройства: the name from the resource's version table and the version
        /// </summary>
        public override string ToString()
        {
            if (Resource == null)
                return HardwareClass.ToString();
            int Version = Resource.Version != 0 ? Resource.Version : Resource.ReservedVersion;
            return Resource.GetDeviceName() + " v" + Version;
        }
    }
}
