/*
 * Describes audio devices through a static list of Version_Parameters_Audio entries that all
 * instances share. Reset runs the base reset and then builds that list once, only while it is
 * still null. GetVersionList hands back the same list. GetAudioCapabilities reads the entry at
 * VersionResourceIndex from the base class's versionlist and turns its capability value into
 * AudioCapabilitiesFlags. IsVersionReal is true only for index 5.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    [Serializable]
    public class Resource_Audio : Resource_Auxiliary
    {
        /// <summary>
        /// Static, so every instance shares one list. It stays null until the first Reset, so
        /// GetVersionList returns null before then.
        /// </summary>
        [XmlIgnore]
        static private List<Version_Parameters_Base> _versionlistaudio = null;

        [XmlIgnore]
        public const int VolumeMin = 0;
        /// <summary>
        /// 0xFFFF is 65535, so volumes run from 0 to 65535.
        /// </summary>
        [XmlIgnore]
        public const int VolumeMax = 0xFFFF;
        [XmlIgnore]
        public bool PlaySync = false;

        public override List<Version_Parameters_Base> GetVersionList()
        {
            return _versionlistaudio;
        }

        protected override void Reset()
        {
            base.Reset();
            // The null check builds the list only once, and later Resets on any instance reuse it.
            // The order of entries fixes which index means which device: position 5 holds the
            // VendorID.Windows entry.
            if (_versionlistaudio == null)
                _versionlistaudio = new List<Version_Parameters_Base>()
                {
                    new Version_Parameters_Audio(1, VendorID.Essentials, (int)DeviceID_Essentials.Unit, 0, "", "", "IconAcousticDefault", 0, 0, 0,0), // empty sample

                    new Version_Parameters_Audio(1, VendorID.Ralvidor, (int)DeviceID_Ralvidor.Default, 0, "%RALVIDOR", " DUMMY AUDIO", 
                        "IconAcousticDefault",
                        1<<23, 
                        0,
                        0,
                        0),
                    new Version_Parameters_Audio(1, VendorID.Ralvidor, (int)DeviceID_Ralvidor.SatsumaMusic_BT, 0, "", " SmartSYNC %PHONO", 
                        "IconSmartBCI_32",
                        1<<23, 
                        2,
                        0,
                        0),
                    new Version_Parameters_Audio(1, VendorID.Ralvidor, (int)DeviceID_Ralvidor.PhonoIntHeadphonesWithSync, 0, "%RALVIDOR", "%PHONO %INTERNAL", 
                        "N201_PhonoInternal",
                        1<<21, 
                        2,
                        0,
                        0),
                    
                    new Version_Parameters_Audio(1, VendorID.Ralvidor, 200,
                        122, 
                        "%RALVIDOR", "-%PHONO", "IconPhono_32",
                        1<<20, 
                        4339,
                        0,
                        0),
                    
                    new Version_Parameters_Audio(1, VendorID.Windows, (int)DeviceID_Windows.Multimedia, 0, "Windows", " Multimedia System", 
                        "IconAcousticDefault",
                        1<<28, 
                        4339,
                        0,
                        0),
                };
        }

        public Resource_Audio()
        {
        }
        public Resource_Audio(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        {
        }

        public AudioCapabilitiesFlags GetAudioCapabilities()
        {
            // An unset or out-of-range index, such as -1 or VersionCount itself, gives None
            // instead of indexing past the list.
            if (VersionResourceIndex >= 0 && VersionResourceIndex < VersionCount)
            {
                var dp = this.versionlist[this.VersionResourceIndex] as Version_Parameters_Audio;
                return (AudioCapabilitiesFlags)(dp.AudioCapabilities);
            }
            return AudioCapabilitiesFlags.None;
        }

        [XmlIgnore]
        public override bool IsVersionReal
        {
            get
            {
                // A fixed index, so reordering or inserting entries in the Reset list changes
                // which device counts as real.
                return this.VersionResourceIndex == 5;
            }
        }
    }
}
