using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;
using Ralvidor.Hardware.Common;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Ресурс многоканального устройства ввода: каналы (эмиттеры), буфер данных и частоты
    /// дискретизации. The channel set of a version comes from the VersionResource tables its
    /// Version_Parameters_MultiChannel row points at: the ordering row gives the emitter order, the
    /// support row (impedance support row in impedance mode) says which of them the device has,
    /// and the interface row the sample format.
    /// </summary>
    [Serializable]
    public class Resource_MultiChannel : Resource_Base
    {
        private DataBufferParameters dataBuffer = new DataBufferParameters();
        private EmitterDescriptionFactory emitterFactory = new EmitterDescriptionFactory();
        private InputDataType populatedDataType = InputDataType.EEG;

        public Resource_MultiChannel() : base() { }

        public Resource_MultiChannel(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        { }

        #region данные
        [XmlIgnore]
        public DataBufferParameters DataBuffer
        {
            get { return dataBuffer; }
        }

        /// <summary>
        /// Эмиттеры устройства
        /// </summary>
        [XmlIgnore]
        public EmitterDescriptionFactory EmitterFactory
        {
            get { return emitterFactory; }
        }

        /// <summary>
        /// Список эмиттеров для приложения; the same emitter objects as EmitterFactory, filled from
        /// the version tables on first use
        /// </summary>
        [XmlIgnore]
        public EmitterDescriptionList EmitterList
        {
            get
            {
                if (emitterFactory.EmitterCount == 0)
                    PopulateEmitterFactory(false, DataType);
                return emitterFactory;
            }
        }

        [XmlIgnore]
        public int DeviceIndex
        {
            get { return emitterFactory.DeviceIndex; }
        }

        /// <summary>
        /// Каналов в кадре устройства
        /// </summary>
        [XmlIgnore]
        public int InputHardwareChannelCountInternal
        {
            get { return InputHardwareChannelCountExternal; }
        }

        /// <summary>
        /// Каналов в строке DataOut: one past the highest emitter hardware index
        /// </summary>
        [XmlIgnore]
        public int InputHardwareChannelCountExternal
        {
            get
            {
                int n = 0;
                foreach (EmitterDescription ed in emitterFactory)
                    n = Math.Max(n, ed.HardwareIndex + 1);
                return n;
            }
        }
        #endregion

        #region частоты
        /// <summary>
        /// Несущая частота дискретизации, Гц
        /// </summary>
        [XmlIgnore]
        public int CarrierSamplingFrequency
        {
            get { return emitterFactory.CarrierSamplingFrequency; }
            set { emitterFactory.CarrierSamplingFrequency = value; }
        }

        /// <summary>
        /// Результирующая частота дискретизации, Гц
        /// </summary>
        [XmlIgnore]
        public int PracticalSamplingFrequency
        {
            get { return (int)emitterFactory.SamplingFrequency; }
            set { emitterFactory.SamplingFrequency = value; }
        }

        /// <summary>
        /// Номинальная частота версии: the first entry of its sampling-frequency row
        /// </summary>
        public int GetNominalFrequency()
        {
            var v = VersionParameters as Version_Parameters_MultiChannel;
            int[] row = v == null ? null : VersionResource.GetRow(VersionResource.SamplingFrequency_Table, v.SamplingFrequency_TableIndex);
            return (row == null || row.Length == 0) ? 0 : row[0];
        }

        public virtual List<double> GetSamplingFrequencyList(ProtocolClassID ProtocolClass, bool Sorted, bool TestModeEnabled)
        {
            var list = new List<double>();
            var v = VersionParameters as Version_Parameters_MultiChannel;
            int[] row = v == null ? null : VersionResource.GetRow(VersionResource.SamplingFrequency_Table, v.SamplingFrequency_TableIndex);
            if (row != null)
                foreach (int f in row)
                    list.Add(f);
            if (Sorted)
                list.Sort();
            return list;
        }

        /// <summary>
        /// A new version starts at its nominal frequency.
        /// </summary>
        protected override void OnVersionChanged()
        {
            CarrierSamplingFrequency = GetNominalFrequency();
            PracticalSamplingFrequency = CarrierSamplingFrequency;
        }
        #endregion

        #region эмиттеры
        /// <summary>
        /// UID в позиции Index строки упорядочения версии
        /// </summary>
        protected UID? GetOrdered_UID(int Index, InputDataType DataType)
        {
            var v = VersionParameters as Version_Parameters_MultiChannel;
            if (v == null)
                return null;
            UID?[] row = VersionResource.GetRow(VersionResource.Order_Table, v.Order_TableIndex);
            return (row != null && Index >= 0 && Index < row.Length) ? row[Index] : null;
        }

        /// <summary>
        /// Канал есть в строке поддержки версии (impedance support row for impedance data)
        /// </summary>
        protected bool IsUIDSupported(UID? uid, InputDataType DataType)
        {
            return uid.HasValue && GetSupportIndex(uid.Value, DataType) >= 0;
        }

        private int GetSupportIndex(UID uid, InputDataType DataType)
        {
            var v = VersionParameters as Version_Parameters_MultiChannel;
            if (v == null)
                return -1;
            UID?[] row = DataType == InputDataType.Impedance ?
                VersionResource.GetRow(VersionResource.UIDIT_Table, v.SupportIT_TableIndex) :
                VersionResource.GetRow(VersionResource.UID_Table, v.Support_TableIndex);
            return row == null ? -1 : Array.IndexOf(row, (UID?)uid);
        }

        /// <summary>
        /// Заполнить эмиттеры по таблицам версии; the list is rebuilt when empty, when forced or
        /// when the data type changed since it was built
        /// </summary>
        public virtual bool PopulateEmitterFactory(bool ForceClear, InputDataType DataType)
        {
            EmitterDescriptionFactory factory = EmitterFactory;
            if (factory.EmitterCount == 0 || ForceClear || DataType != populatedDataType)
            {
                factory.ClearEmitters();
                for (int i = 0; i < VersionResource.TABLE_ENTRIES_MAX; i++)
                {
                    UID? uid = GetOrdered_UID(i, DataType);
                    if (uid.HasValue && IsUIDSupported(uid, DataType))
                        factory.Add(new EmitterDescription(uid.Value));
                }
            }
            SetEmitterFactoryDefaults(DataType);
            return factory.EmitterCount > 0;
        }

        /// <summary>
        /// Параметры эмиттеров по умолчанию: hardware index in list order, sample format and
        /// hardware band of the interface, sampling frequency and alignment
        /// </summary>
        protected void SetEmitterFactoryDefaults(InputDataType DataType)
        {
            populatedDataType = DataType;
            int index = 0;
            foreach (EmitterDescription ed in EmitterFactory)
            {
                ed.HardwareIndex = index++;
                ed.DeviceIndex = DeviceIndex;
                ed.SamplingFrequency = PracticalSamplingFrequency;
                ed.Align = GetGenericAlign(ed.UID);
                ed.RefMode = EmitterFactory.RefMode;
                int i = GetInterfaceIndex(ed.UID);
                if (i < 0)
                    continue;
                var d = InterfaceResource.InterfaceDesc[i];
                ed.BytesPerSample = d.BytesPerSample;
                ed.BitsPerSample = d.BitsPerSample;
                ed.UnitsPerSample = d.UnitsPerSample;
                var bands = InterfaceResource.BandPass_Table[d.BandPassIndex];
                foreach (var band in bands)
                    if (band.HasValue && band.Value.SamplingFrequency <= CarrierSamplingFrequency)
                    {
                        ed.HardLowPass = band.Value.LowPass;
                        ed.HardHighPass = band.Value.HighPass;
                        ed.FilterSetIndex = band.Value.FilterSetIndex;
                    }
            }
        }

        /// <summary>
        /// Согласовать эмиттеры с описанием устройства: referent mode and hardware indices
        /// </summary>
        public void Reconcile(DeviceDescription Description)
        {
            if (Description != null)
                EmitterFactory.RefMode = Description.RefMode;
            SetEmitterFactoryDefaults(DataType);
        }

        /// <summary>
        /// Согласовать эмиттеры с описанием устройства данного типа
        /// </summary>
        public void Reconcile(DeviceDescription Description, UTID DeviceType)
        {
            Reconcile(Description);
        }

        /// <summary>
        /// Выравнивание тестового сигнала канала: 0 - нет, 1 - слева, 2 - справа
        /// </summary>
        public virtual int GetGenericAlign(UID? uid)
        {
            return 0;
        }

        /// <summary>
        /// Режимы опорности ресурса, or null when the resource names none
        /// </summary>
        public virtual List<ReferentOperationMode> GetSupportedReferentOperationModeListEx(bool FreeReferentsEnabled, ref bool FreeReferentsSupported)
        {
            return null;
        }

        protected virtual ReferentOperationMode GetDefaultReferentOperationMode()
        {
            return EmitterFactory.RefMode;
        }

        public virtual bool IsAutomaticReferentSupported()
        {
            return false;
        }

        public virtual CommutationElectrodeSystem ValidateElectrodeSystem(CommutationElectrodeSystem System)
        {
            return System;
        }

        /// <summary>
        /// Аппаратный код канала: its position in the version's support row, or -1
        /// </summary>
        public int GetUIDHardwareCode(UID? uid, InputDataType DataType)
        {
            return uid.HasValue ? GetSupportIndex(uid.Value, DataType) : -1;
        }

        public int GetUIDHardwareCode(UID? uid, InputMode Mode)
        {
            return GetUIDHardwareCode(uid, Mode == InputMode.Impedance ? InputDataType.Impedance : InputDataType.EEG);
        }
        #endregion

        #region интерфейс
        private int GetInterfaceIndex(UID uid)
        {
            var v = VersionParameters as Version_Parameters_MultiChannel;
            if (v == null || v.Interface_TableIndex < 0 || v.Interface_TableIndex >= VersionResource.Interface_Table.Length)
                return -1;
            return InterfaceResource.GetIterfaceDescriptionIndex(VersionResource.Interface_Table[v.Interface_TableIndex]);
        }

        /// <summary>
        /// Байт на отсчёт канала (2 when the version has no interface)
        /// </summary>
        public int Interface_GetBytesPerSample(UID uid)
        {
            int i = GetInterfaceIndex(uid);
            return i < 0 ? 2 : InterfaceResource.InterfaceDesc[i].BytesPerSample;
        }

        public double Interface_GetDegradeLowHardwareFilter(UID uid)
        {
            int i = GetInterfaceIndex(uid);
            return i < 0 ? 0 : InterfaceResource.InterfaceDesc[i].DegradeLow;
        }

        public double Interface_GetDegradeHighHardwareFilter(UID uid)
        {
            int i = GetInterfaceIndex(uid);
            return i < 0 ? 0 : InterfaceResource.InterfaceDesc[i].DegradeHigh;
        }
        #endregion

        #region ПЗУ и импеданс
        /// <summary>
        /// Устройство хранит калибровку в ПЗУ
        /// </summary>
        public bool IsROMSupported()
        {
            var v = VersionParameters as Version_Parameters_EEG;
            return v != null && v.ROM_TableIndex >= 0;
        }

        /// <summary>
        /// UID записи Index таблицы ПЗУ, when the device has that channel in the given mode
        /// </summary>
        public UID? GetROMUID(int Index, InputMode Mode)
        {
            var v = VersionParameters as Version_Parameters_EEG;
            if (v == null)
                return null;
            UID?[] row = VersionResource.GetRow(VersionResource.ROM_Table, v.ROM_TableIndex);
            if (row == null || Index < 0 || Index >= row.Length || !row[Index].HasValue)
                return null;
            var type = Mode == InputMode.Impedance ? InputDataType.Impedance : InputDataType.EEG;
            return IsUIDSupported(row[Index], type) ? row[Index] : null;
        }

        /// <summary>
        /// Полный серийный номер калибровки: an empty one stands for this device
        /// </summary>
        public string ValidateFullSerialNumber(string SerialNumber)
        {
            return string.IsNullOrEmpty(SerialNumber) ? this.SerialNumber : SerialNumber;
        }

        /// <summary>
        /// Модель расчёта импеданса версии. The code's top two bits pick the model (0 canonical
        /// three-point, 1 and 2 parametric, 3 the high-density solver), bits 16-29 are the model
        /// index and the low 16 bits the method (formula row); code 0 is the two-point default.
        /// </summary>
        public ImpedanceModelBase GetImpedanceCalculationModel()
        {
            var v = VersionParameters as Version_Parameters_EEG;
            uint code = v == null ? 0 : v.ImpedanceCalculationModelCode;
            int model = (int)((code >> 16) & 0x3FFF);
            int method = (int)(code & 0xFFFF);
            if (code == 0)
                return new ImpedanceModelTwoPoint(0, 0);
            switch (code >> 30)
            {
                case 0:
                    return new ImpedanceModelThreePoint(model, method);
                case 3:
                    return new ImpedanceModelHD(model, method);
                default:
                    return new ImpedanceModelPrecious(model, method);
            }
        }

        /// <summary>
        /// Режим питания версии из таблицы
        /// </summary>
        public byte GetPowerSupplyMode()
        {
            var v = VersionParameters;
            return v == null ? (byte)0 : v.PowerSupplyMode;
        }
        #endregion

        #region параметры реальных устройств
        /// <summary>
        /// Размещение калибровки в ПЗУ
        /// </summary>
        public struct ROMParameters
        {
            public int BufferLength;
        }

        /// <summary>
        /// Образ калибровки в ПЗУ: 33 gains, offsets, impedance gains and offsets with the header
        /// and checksum that CalibrationFile.Read parses
        /// </summary>
        public ROMParameters GetROMParameters()
        {
            return new ROMParameters { BufferLength = 512 };
        }

        [XmlIgnore]
        public ImpedanceElementArray ImpedanceArray { get; set; }
        [XmlIgnore]
        public DCElementArray DCArray { get; set; }
        [XmlIgnore]
        public InfoBatteryElement BatteryElement { get; private set; }
        [XmlIgnore]
        public DeviceKeyboard Keyboard { get; set; }
        [XmlIgnore]
        public int Chip_ChannelCount { get; set; }
        /// <summary>
        /// Порог индикации импеданса, кОм (0 - не задан)
        /// </summary>
        [XmlIgnore]
        public int FrontLedThesholdValue { get; set; }
        [XmlIgnore]
        public bool FrontLedEnabled { get; set; }
        [XmlIgnore]
        public byte EdgeLedState { get; set; }
        /// <summary>
        /// Время перехода в ожидание, минуты (отрицательное - не задаётся)
        /// </summary>
        [XmlIgnore]
        public int StandByTimeOutMinutes { get; set; } = -1;
        [XmlIgnore]
        public bool ImpedanceEnabled { get; set; }
        [XmlIgnore]
        public bool ImpedancesActive { get; set; }
        /// <summary>
        /// Действующие ограничения измерения импеданса
        /// </summary>
        [XmlIgnore]
        public ImpedanceRestrictionCode ImpedanceRestrictions { get; private set; } = ImpedanceRestrictionCode.Clear;

        public void SetImpedanceOnlineRestriction(ImpedanceRestrictionCode Code, bool State, bool forced)
        {
            if (State)
                ImpedanceRestrictions |= Code;
            else
                ImpedanceRestrictions &= ~Code;
        }

        /// <summary>
        /// Элементы импеданса эмиттеров, in the slots the arrangement gives their UIDs (the others
        /// after them), starting at BaseSet
        /// </summary>
        public void PrepareImpedanceArray(UIDArrange[] Arrange, ref int BaseSet)
        {
            int slots = 0;
            int index = 0;
            foreach (EmitterDescription ed in EmitterFactory)
            {
                var el = new ImpedanceElement(ed.UID, index++, -1, ed.HardwareIndex);
                if (Arrange != null)
                    foreach (UIDArrange a in Arrange)
                        if (a.uid == ed.UID)
                            el.ArrangeIndex = BaseSet + a.Index;
                ImpedanceArray.Add(el);
            }
            ImpedanceArray.PrepareIndices();
            foreach (ImpedanceElement el in ImpedanceArray)
                slots = Math.Max(slots, el.ArrangeIndex + 1);
            BaseSet = Math.Max(BaseSet, slots);
        }

        public void PrepareDCArray(ref int BaseSet)
        {
        }

        public void PrepareBatteryInfoElement(ref int BaseSet)
        {
            BatteryElement = new InfoBatteryElement { ArrangeIndex = BaseSet++ };
        }

        /// <summary>
        /// Коды поддержки вспомогательной аппаратуры версии
        /// </summary>
        public uint GetAuxiliarySupportHardwareCodes()
        {
            var v = VersionParameters;
            return v == null ? 0 : v.AuxiliarySupportCode;
        }

        /// <summary>
        /// Канал для измерения импеданса; channels are measured under their own UID
        /// </summary>
        public UID GetRemappedUID(UID uid)
        {
            return uid;
        }

        public bool IsPolyToEEGSupported()
        {
            return EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.POLYToEEG);
        }

        [XmlIgnore]
        public bool IsDataCompressionSupported { get { return false; } }
        [XmlIgnore]
        public bool IsGainsSupported { get { return true; } }
        [XmlIgnore]
        public bool IsShortingSupported { get { return false; } }
        [XmlIgnore]
        public bool IsImpedanceAlternateProbingSupported { get { return false; } }
        #endregion
    }
}
