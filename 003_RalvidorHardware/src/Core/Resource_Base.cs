using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Ресурс устройства: производитель, версия, серийный номер и параметры версии из таблицы
    /// наследника. The version parameters are looked up by vendor and version; before Identify
    /// the version reserved at enumeration is used, and a pair missing from the table falls back
    /// to the table's first (unknown) row.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Resource_EEG)), XmlInclude(typeof(Resource_Poly)), XmlInclude(typeof(Resource_Pulse))]
    [XmlInclude(typeof(Resource_Audio)), XmlInclude(typeof(Resource_Flash)), XmlInclude(typeof(Resource_Sensor))]
    public abstract class Resource_Base : ICloneable
    {
        #region идентификация
        private VendorID vendor = VendorID.Undefined;
        private int version = 0;
        private int reservedVersion = 0;

        /// <summary>
        /// Серийный номер демонстрационного устройства
        /// </summary>
        public static string DummySerialNumber = "0000000";

        public VendorID Vendor
        {
            get { return vendor; }
            set { vendor = value; UpdateVersionResourceIndex(); }
        }

        /// <summary>
        /// Версия, распознанная при идентификации; 0 - не распознана
        /// </summary>
        public int Version
        {
            get { return version; }
            set { version = value; UpdateVersionResourceIndex(); }
        }

        /// <summary>
        /// Версия, известная до идентификации (из перечисления)
        /// </summary>
        public int ReservedVersion
        {
            get { return reservedVersion; }
            set { reservedVersion = value; UpdateVersionResourceIndex(); }
        }

        public string SerialNumber { get; set; } = "";

        public int FirmwareVersionMajor { get; set; }
        public int FirmwareVersionMinor { get; set; }
        public int FirmwareVersionMajorBase { get; set; }
        public int FirmwareVersionMinorBase { get; set; }

        public void SetSerialNumber(string SerialNumber)
        {
            this.SerialNumber = SerialNumber;
        }

        protected void SetIdentification(VendorID Vendor, int Version, string SerialNumber)
        {
            vendor = Vendor;
            version = Version;
            this.SerialNumber = SerialNumber ?? "";
            UpdateVersionResourceIndex();
        }
        #endregion

        #region состояние
        [XmlIgnore]
        public bool TestSignal { get; set; }
        [XmlIgnore]
        public PowerSupplyMode PowerMode { get; set; }
        [XmlIgnore]
        public bool ExternalPowerProvided { get; set; }
        /// <summary>
        /// Режим ввода
        /// </summary>
        [XmlIgnore]
        public InputMode Mode { get; set; }
        /// <summary>
        /// Тип вводимых данных по режиму ввода
        /// </summary>
        [XmlIgnore]
        public virtual InputDataType DataType
        {
            get { return Mode == InputMode.Impedance ? InputDataType.Impedance : InputDataType.EEG; }
        }

        /// <summary>
        /// Интервал таймера включения, мс (0 - нет)
        /// </summary>
        [XmlIgnore]
        public int PowerUpInterval { get; set; }
        /// <summary>
        /// Интервал таймера простоя, мс (0 - нет)
        /// </summary>
        [XmlIgnore]
        public int IdleInterval { get; set; }
        /// <summary>
        /// Число периодов простоя до ошибки (0 - без контроля)
        /// </summary>
        [XmlIgnore]
        public int IdlePeriods { get; set; }
        [XmlIgnore]
        public int IdleLevel { get; set; }

        [XmlIgnore]
        public DateTime deviceCurrentTime { get; set; }
        [XmlIgnore]
        public DateTime deviceStartTime { get; set; }
        #endregion

        #region конструкторы
        protected Resource_Base()
        {
            Reset();
        }

        protected Resource_Base(VendorID Vendor, int Version, string SerialNumber = "")
        {
            Reset();
            SetIdentification(Vendor, Version, SerialNumber);
        }

        /// <summary>
        /// Сброс состояния; overrides build their static version table here
        /// </summary>
        protected virtual void Reset()
        {
            TestSignal = false;
            Mode = default(InputMode);
            IdleLevel = 0;
            SetDefaultPowerSupplyMode();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region таблица версий
        public virtual List<Version_Parameters_Base> GetVersionList()
        {
            return null;
        }

        protected List<Version_Parameters_Base> versionlist
        {
            get { return GetVersionList(); }
        }

        public int VersionCount
        {
            get { return versionlist == null ? 0 : versionlist.Count; }
        }

        [XmlIgnore]
        public int VersionResourceIndex { get; private set; } = -1;

        /// <summary>
        /// Параметры версии или null
        /// </summary>
        internal Version_Parameters_Base VersionParameters
        {
            get { return (VersionResourceIndex >= 0 && VersionResourceIndex < VersionCount) ? versionlist[VersionResourceIndex] : null; }
        }

        private void UpdateVersionResourceIndex()
        {
            var list = versionlist;
            int old = VersionResourceIndex;
            VersionResourceIndex = -1;
            if (list == null || list.Count == 0)
                return;
            int v = version != 0 ? version : reservedVersion;
            VersionResourceIndex = list.FindIndex(p => p.DeviceVendor == vendor && p.DeviceVersion == v);
            if (VersionResourceIndex < 0)
                VersionResourceIndex = 0;
            if (VersionResourceIndex != old)
                OnVersionChanged();
        }

        /// <summary>
        /// Вызывается, когда ресурс переходит к другой строке таблицы версий
        /// </summary>
        protected virtual void OnVersionChanged()
        {
        }

        /// <summary>
        /// Версия есть в таблице и разрешена
        /// </summary>
        [XmlIgnore]
        public virtual bool IsVersionReal
        {
            get { return VersionParameters != null && VersionParameters.Enabled != 0; }
        }

        /// <summary>
        /// Имя устройства из таблицы версий, with the name markers (%) dropped
        /// </summary>
        public string GetDeviceName()
        {
            string name = VersionParameters == null ? "" : VersionParameters.Name.Replace("%", "").Trim();
            return name.Length > 0 ? name : "Unknown device";
        }
        #endregion

        #region питание
        protected virtual void SetDefaultPowerSupplyMode()
        {
            SetPowerSupplyMode(PowerSupplyMode.Unknown, true);
        }

        protected void SetPowerSupplyMode(PowerSupplyMode Mode, bool Forced)
        {
            PowerMode = Mode;
        }

        internal void ResetPowerSupplyMode()
        {
            SetDefaultPowerSupplyMode();
        }
        #endregion

        /// <summary>
        /// Режимы встроенного стимулятора
        /// </summary>
        public StimulatorSupportModes GetStimulationSupportModes()
        {
            return StimulatorSupportModes.None;
        }

        #region серийные номера
        /// <summary>
        /// Дескриптор (first three characters) of a full seven-character serial number
        /// </summary>
        public static string ExtractDescriptor(string SerialNumber)
        {
            if (string.IsNullOrEmpty(SerialNumber) || SerialNumber.Length < 3)
                return "";
            return SerialNumber.Substring(0, 3);
        }

        /// <summary>
        /// Полный серийный номер из дескриптора и номера: "405" and "12" give "4050012"; an empty
        /// string when the parts are not digits or do not fit.
        /// </summary>
        public static string ValidateSerialNumberFull(VendorID Vendor, string Descriptor, string Number)
        {
            uint d, n;
            if (Descriptor == null || Number == null || Descriptor.Length != 3 || Number.Length > 4 ||
                !uint.TryParse(Descriptor, out d) || !uint.TryParse(Number, out n))
                return "";
            return Descriptor + n.ToString("D4");
        }
        #endregion
    }
}
