using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Ресурс пульсоксиметра: частота пульса и сатурация
    /// </summary>
    [Serializable]
    public class Resource_Pulse : Resource_MultiChannel
    {
        /// <summary>
        /// The version table is static, so every instance shares it.
        /// </summary>
        [XmlIgnore]
        private static List<Version_Parameters_Base> _versionlistpulse;

        /// <summary>
        /// This returns null until Reset has run at least once.
        /// </summary>
        public override List<Version_Parameters_Base> GetVersionList()
        {
            return _versionlistpulse;
        }

        protected override void Reset()
        {
            base.Reset();
            // The table is built on the first Reset only, and later resets reuse it. The entries
            // differ only in vendor, version number and name strings.
            if (_versionlistpulse == null)
                _versionlistpulse = new List<Version_Parameters_Base>
                {
                    new Version_Parameters_Pulse(0, VendorID.Reserved, 0, 0, "", "", "Icon_InputDevice_Unknown", 2, 18, 43, -1, 0, 0, 24, 0, 0, 0, 0, 0),
                    new Version_Parameters_Pulse(1, VendorID.Ralvidor, 2, 0, "%RALVIDOR", " %PULSE", "Icon_InputDevice_Unknown", 2, 18, 43, -1, 0, 0, 24, 0, 1, 0, 0, 0),
                    new Version_Parameters_Pulse(1, VendorID.Ralvidor, 99, 0, "%RALVIDOR", " %PULSE BT", "Icon_InputDevice_Unknown", 2, 18, 43, -1, 0, 0, 24, 0, 1, 0, 0, 0),
                    new Version_Parameters_Pulse(1, VendorID.Neromag, 3150, 0, "Neromag", " Pulse", "Icon_InputDevice_Unknown", 2, 18, 43, -1, 0, 0, 24, 0, 1, 0, 0, 0),
                };
        }

        public Resource_Pulse() : base() { }

        public Resource_Pulse(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        { }
    }
}
