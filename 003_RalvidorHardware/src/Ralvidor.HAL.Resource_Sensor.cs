using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Auxiliary resource whose version table is built lazily once and shared by all instances; its
    /// version is never treated as real.
    /// </summary>
    public class Resource_Sensor : Resource_Auxiliary
    {
        /// <summary>
        /// Static, so the list is shared across every instance of this type.
        /// </summary>
        [XmlIgnore]
        static List<Version_Parameters_Base> _versionlistsensor;

        public override List<Version_Parameters_Base> GetVersionList()
        {
            return _versionlistsensor;
        }

        protected override void Reset()
        {
            base.Reset();

            // The null check means only the first Reset builds the table; later calls reuse the
            // same list object.
            if (_versionlistsensor == null)
                _versionlistsensor = new List<Version_Parameters_Base>
                {
                    new Version_Parameters_Auxiliary(
                        0, VendorID.RALVIDOR,                               // int Enabled, VendorID DeviceVendor, 
                        0, 0, "", "", "", 0, 0, 0                          // int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail, uint AuxiliarySupportCode, byte PowerSupplyMode, byte TestSignalMode
                        ),
                    new Version_Parameters_Auxiliary(
                        1, VendorID.RENLELIA_L_STD,                          // int Enabled, VendorID DeviceVendor, 
                        1, 0, "%MKS", " %SENSOR", "Sensor_32", 12, 0, 0      // int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail, uint AuxiliarySupportCode, byte PowerSupplyMode, byte TestSignalMode
                        ),
                };
        }

        /// <summary>
        /// Used for deserialization only.
        /// </summary>
        public Resource_Sensor()
            : base()
        { }

        /// <summary>
        /// SerialNumber defaults to the empty string when omitted.
        /// </summary>
        public Resource_Sensor(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        { }

        /// <summary>
        /// Always false for this type, whatever Vendor and Version were passed.
        /// </summary>
        [XmlIgnore]
        public override bool IsVersionReal { get { return false; } }
    }
}
