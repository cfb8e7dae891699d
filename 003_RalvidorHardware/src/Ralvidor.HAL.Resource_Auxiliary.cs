/*
 * Defines the auxiliary resource base and a family of per-version parameter records that describe
 * device models. Resource_Auxiliary forwards construction and Reset to Resource_Base and makes
 * external power its default supply mode. Version_Parameters_Base stores the fields shared by
 * every version entry. Auxiliary, Audio and Flash build on it directly, while EEG and Pulse go
 * through Version_Parameters_MultiChannel; each constructor passes the shared arguments up and
 * keeps only its own extras. All of them take their arguments by position in one fixed order, so
 * table entries that build these records must follow that order.
 */
using System;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Резурс типа Auxiliary
    /// </summary>
    public abstract class Resource_Auxiliary : Resource_Base
    {
        /// <summary>
        /// Adds nothing to the base reset; it stays the override point that Resource_Sensor extends
        /// after calling base.Reset.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
        }

        public Resource_Auxiliary(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        { }

        public Resource_Auxiliary()
            : base()
        { }

        /// <summary>
        /// Replaces the base default so that auxiliary resources start on external power.
        /// </summary>
        protected override void SetDefaultPowerSupplyMode()
        {
            SetPowerSupplyMode(PowerSupplyMode.ExternalPower, true);
        }
    }

    /// <summary>
    /// Auxiliary version record that adds a single audio field.
    /// </summary>
    public class Version_Parameters_Audio : Version_Parameters_Auxiliary
    {
        /// <summary>
        /// Audio capability code, stored as given without checks.
        /// </summary>
        public ushort AudioCapabilities;
        public Version_Parameters_Audio(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            uint AuxiliarySupportCode, ushort AudioCapabilities,
            byte PowerSupplyMode_, byte TestSignalMode
            ) : base(
                Enabled, DeviceVendor, 
                DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, 
                AuxiliarySupportCode, 
                PowerSupplyMode_, TestSignalMode)
        {
            this.AudioCapabilities = AudioCapabilities;
        }
    }

    public class Version_Parameters_Base
    {
        /// <summary>
        /// Enabled, PowerSupplyMode and TestSignalMode stay writable after construction, unlike the
        /// readonly identity fields.
        /// </summary>
        public int Enabled;
        public readonly VendorID DeviceVendor;
        public readonly int DeviceVersion;
        public readonly int DefaultDescriptor;
        public readonly string VendorNamePart;
        public readonly string DeviceNamePart;
        public readonly string Thumbnail;

        /// <summary>
        /// Internal and writable. It is set in this constructor and assigned the same value again
        /// by the Auxiliary and EEG constructors.
        /// </summary>
        internal uint AuxiliarySupportCode;
        public byte PowerSupplyMode;
        public byte TestSignalMode;

        /// <summary>
        /// Plain concatenation with no separator, so any spacing must be inside the parts
        /// themselves, as in "%MKS" + " %SENSOR".
        /// </summary>
        public string Name { get { return VendorNamePart + DeviceNamePart; } }
        /// <summary>
        /// Uses the device's own version first; when that is 0, a positive ReservedVersion is used
        /// instead, and otherwise the result is null. For example, DeviceVersion 0 with
        /// ReservedVersion 3 gives "3", both 0 gives null, and DeviceVersion 2 gives "2" whatever
        /// ReservedVersion is.
        /// </summary>
        public string GetVersionDescription(int ReservedVersion = 0)
        {
            if (DeviceVersion != 0)
                return DeviceVersion.ToString();
            else
                if (DeviceVersion == 0 && ReservedVersion > 0)
                    return ReservedVersion.ToString();
                else
                    return null;
        }

        public Version_Parameters_Base(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            uint AuxiliarySupportCode, byte PowerSupplyMode, byte TestSignalMode) 
        {
            this.Enabled = Enabled;
            this.DeviceVendor = DeviceVendor;
            this.DeviceVersion = DeviceVersion;
            this.DefaultDescriptor = DefaultDescriptor;
            this.VendorNamePart = VendorNamePart;
            this.DeviceNamePart = DeviceNamePart;
            this.Thumbnail = Thumbnail;
            
            this.AuxiliarySupportCode = AuxiliarySupportCode;
            this.PowerSupplyMode = PowerSupplyMode;
            this.TestSignalMode = TestSignalMode;
        }
    }

    public class Version_Parameters_EEG : Version_Parameters_MultiChannel
    {
        /// <summary>
        /// The EEG record keeps these four table indices and the two codes below itself and does
        /// not pass them to the multichannel base.
        /// </summary>
        internal int GenericAlign_TableIndex;
        internal int HardwareCode_TableIndex;
        internal int ROM_TableIndex;
        internal int CalFile_TableIndex;

        /// <summary>
        /// The mask and the model code are stored as given; nothing here decodes them.
        /// </summary>
        internal uint ReferentOperationSupportMask;
        internal uint ImpedanceCalculationModelCode;

        /// <summary>
        /// GenericAlign_TableIndex sits between SamplingFrequency_TableIndex and Support_TableIndex
        /// in this signature but is not passed on. The base receives the remaining arguments in its
        /// own order.
        /// </summary>
        public Version_Parameters_EEG(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            int NominalChannelCount,
            int SamplingFrequency_TableIndex, int GenericAlign_TableIndex,
            int Support_TableIndex, int SupportIT_TableIndex, int Appearance_TableIndex,
            int Order_TableIndex, int Interface_TableIndex,
            int HardwareCode_TableIndex, int ROM_TableIndex, int CalFile_TableIndex,
            uint AuxiliarySupportCode,
            uint ReferentOperationSupportMask, uint ImpedanceCalculationModelCode,
            byte PowerSupplyMode_, long ElectrodeConfiguration, ushort CommutationProfileCode, byte TestSignalMode) : 
                base(
                    Enabled, DeviceVendor, 
                    DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, 
                    NominalChannelCount, 
                    SamplingFrequency_TableIndex, 
                    Support_TableIndex, SupportIT_TableIndex, Appearance_TableIndex, 
                    Order_TableIndex, Interface_TableIndex, 
                    AuxiliarySupportCode, 
                    PowerSupplyMode_, ElectrodeConfiguration, CommutationProfileCode, TestSignalMode)
        {
            this.GenericAlign_TableIndex = GenericAlign_TableIndex;
            this.HardwareCode_TableIndex = HardwareCode_TableIndex;
            this.ROM_TableIndex = ROM_TableIndex;
            this.CalFile_TableIndex = CalFile_TableIndex;
            this.AuxiliarySupportCode = AuxiliarySupportCode;
            this.ReferentOperationSupportMask = ReferentOperationSupportMask;
            this.ImpedanceCalculationModelCode = ImpedanceCalculationModelCode;
        }
    }

    public class Version_Parameters_Flash : Version_Parameters_Auxiliary
    {
        /// <summary>
        /// Set once at construction; it is the only field the flash record adds.
        /// </summary>
        public readonly uint FlashPatternFlags;

        public Version_Parameters_Flash(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            uint FlashPatternFlags,
            uint AuxiliarySupportCode, byte PowerSupplyMode_, byte TestSignalMode) : 
                base(
                    Enabled, DeviceVendor, 
                    DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, 
                    AuxiliarySupportCode, PowerSupplyMode_, TestSignalMode)
        {
            this.FlashPatternFlags = FlashPatternFlags;
        }
    }

    public class Version_Parameters_Pulse : Version_Parameters_MultiChannel
    {
        /// <summary>
        /// Adds no fields; every argument goes straight to the multichannel base.
        /// </summary>
        public Version_Parameters_Pulse(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            int NominalChannelCount,
            int SamplingFrequency_TableIndex,
            int Support_TableIndex, int SupportIT_TableIndex, int Appearance_TableIndex,
            int Order_TableIndex, int Interface_TableIndex,
            uint AuxiliarySupportCode,
            byte PowerSupplyMode_, long ElectrodeConfiguration, ushort CommutationProfileCode, byte TestSignalMode) : 
                base(
                Enabled, DeviceVendor, 
                    DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, 
                NominalChannelCount, 
                    SamplingFrequency_TableIndex, 
                Support_TableIndex, SupportIT_TableIndex, Appearance_TableIndex, 
                    Order_TableIndex, Interface_TableIndex, 
                AuxiliarySupportCode, 
                    PowerSupplyMode_, ElectrodeConfiguration, CommutationProfileCode, TestSignalMode)
        { }

    }

    /// <summary>
    /// Adds no fields of its own and is the direct parent of the Audio and Flash records.
    /// </summary>
    public class Version_Parameters_Auxiliary : Version_Parameters_Base
    {
        public Version_Parameters_Auxiliary(
            int Enabled, VendorID DeviceVendor,
            int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail,
            uint AuxiliarySupportCode,
            byte PowerSupplyMode_, byte TestSignalMode) : 
                base(
                Enabled, DeviceVendor, 
                DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, 
                AuxiliarySupportCode, 
                PowerSupplyMode_, TestSignalMode) 
        {
            this.AuxiliarySupportCode = AuxiliarySupportCode;
        }
    }
}
