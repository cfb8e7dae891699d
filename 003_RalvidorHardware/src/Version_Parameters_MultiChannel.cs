/*
 * Holds the parameters of one multichannel device variant. The constructor passes the shared
 * values to Version_Parameters_Base: enable flag, vendor, version, descriptor, name parts,
 * thumbnail, auxiliary support code, power-supply mode and test-signal mode. It keeps the channel
 * count, the table indices, the electrode configuration and the commutation profile code in
 * internal fields. Each value is stored as given, with no range or consistency checks.
 */
using System;
using Ralvidor.Essentials;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Ralvidor.Hardware
{
    public class Version_Parameters_MultiChannel : Version_Parameters_Base
    {
        /// <summary>
        /// These are internal, so only code in this assembly reads them. Each _TableIndex is stored
        /// unchecked and is only as valid as the table it is later used against.
        /// </summary>
        internal int NominalChannelCount, 
          SamplingFrequency_TableIndex, Support_TableIndex, SupportIT_TableIndex, Appearance_TableIndex, Order_TableIndex, Interface_TableIndex;
        /// <summary>
        /// A long, so it can hold up to 64 bits of configuration.
        /// </summary>
        internal long ElectrodeConfiguration;
        internal ushort CommutationProfileCode;

        /// <summary>
        /// Arguments are positional and several share a type, so swapping two int table indices
        /// still compiles but stores them in the wrong fields.
        /// </summary>
        public Version_Parameters_MultiChannel(
            int Enabled,
            VendorID DeviceVendor,
            int DeviceVersion,
            int DefaultDescriptor,
            string VendorNamePart,
            string DeviceNamePart,
            string Thumbnail,

            int NominalChannelCount,
            int SamplingFrequency_TableIndex, int Support_TableIndex, int SupportIT_TableIndex, int Appearance_TableIndex, int Order_TableIndex, int Interface_TableIndex,
            UInt32 AuxiliarySupportCode,
            byte PowerSupplyMode_,
            long ElectrodeConfiguration,
            ushort CommutationProfileCode,
            byte TestSignalMode
            )
            : base(Enabled, DeviceVendor, DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, AuxiliarySupportCode, PowerSupplyMode_, TestSignalMode)
        {
            this.NominalChannelCount = NominalChannelCount;
            this.SamplingFrequency_TableIndex = SamplingFrequency_TableIndex;
            this.Support_TableIndex = Support_TableIndex;
            this.SupportIT_TableIndex = SupportIT_TableIndex;
            this.Appearance_TableIndex = Appearance_TableIndex;
            this.Order_TableIndex = Order_TableIndex;
            this.Interface_TableIndex = Interface_TableIndex;
            this.ElectrodeConfiguration = ElectrodeConfiguration;
            this.CommutationProfileCode = CommutationProfileCode;
        }
    }
}
