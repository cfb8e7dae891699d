/*
 * Describes a flash stimulator resource by an index into a static version table. The table is
 * built on the first Reset and then shared by every instance. VersionResourceIndex selects a
 * Version_Parameters_Flash entry. That entry's pattern flags drive GetFlashPatterns, the three
 * support properties and the pattern count, which checks the pairs in a fixed order.
 */
using Ralvidor.Essentials;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvidor.Hardware
{
    public class Resource_Flash : Resource_Auxiliary
    {
        #region Specific
        [XmlIgnore()]
        static private List<Version_Parameters_Base> _versionlistflash;
        /// <summary>
        /// Returns the shared static list, which stays null until Reset has run at least once on
        /// any instance.
        /// </summary>
        public override List<Version_Parameters_Base> GetVersionList()
        {
            return Resource_Flash._versionlistflash;
        }
        #endregion

        #region OVERRIDES
        protected override void Reset()
        {
            base.Reset();

            // Built only once; later Reset calls on any instance keep the existing list and
            // entries.
            if (_versionlistflash == null)
                _versionlistflash = new List<Version_Parameters_Base> {
             new Version_Parameters_Flash ( 0,  VendorID.VENDORID_UNICENTRE,        0, 0, "", "" /* IDS_RALVIDOR IDS_PHOTO */, "IconPhoticDefault", 0, 0, 0, 0),// Фото-стимулятор UNICENTRE
             new Version_Parameters_Flash ( 1,  VendorID.VENDORID_UNICENTRE,        1, 0, "%RALVIDOR", " %PHOTO %STAT", "IconPhotic_32" , 0x0000000C, 0x00020000, 0, 0),// Фото-стимулятор RALVIDOR
             new Version_Parameters_Flash ( 1,  VendorID.VENDORID_UNICENTRE,        2, 0, "%RALVIDOR", " %PHOTO %PORT", "IconGoggles_32" , 0x00000003, 0x00010000, 0, 0), //SGIGOGGLES
             new Version_Parameters_Flash ( 1,  VendorID.VENDORID_UNICENTRE,        3, 0, "" /* IDS_SMART */, " SmartSYNC %PHOTO", "IconSmartBCI_32" , 0x00000003, 0x00080000, 0, 0),//SMARTSYNCGOGGLES
             new Version_Parameters_Flash ( 1,  VendorID.VENDORID_MKS,              4, 0, "%MKS", " %PHOTO %FSS4", "IconPhotic_32", 0, 0x00040017, 0, 0),//MKSFLASH
             new Version_Parameters_Flash ( 1,  VendorID.VENDORID_MW,               4, 0, "", "Sauron's Eyes" , "", 0, 0, 0, 0)//STIMULATORPRX
            };
        }
        #endregion

        #region VERSIONS

        public Resource_Flash() { }

        public Resource_Flash(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        {
        }

        /// <summary>
        /// Indexes 1, 2 and 3 are reported as not real; every other index, including 0, counts as
        /// real.
        /// </summary>
        [XmlIgnore]
        public override bool IsVersionReal { get { return ((VersionResourceIndex != 1) && (VersionResourceIndex != 2) && (VersionResourceIndex != 3)); } }
        #endregion

        #region SPECIFIC
        public FlashPatternFlags GetFlashPatterns()
        {
            // Range-checked against VersionCount; an index outside it gives None instead of
            // throwing.
            if ((VersionResourceIndex >= 0) && (VersionResourceIndex < VersionCount))
            {
                Version_Parameters_Flash versionFlash = versionlist[VersionResourceIndex] as Version_Parameters_Flash;

                return (FlashPatternFlags)versionFlash.FlashPatternFlags;
            }
            return FlashPatternFlags.None;
        }

        public int GetFlashPatternCount()
        {
            // The first matching pair decides. Example: flags with Left and Right but not Red give
            // 2; Odd and Even alone give 3.
            if (RedWhiteSupported) return 2;
            else if (LeftRightSupported) return 2;
            else if (OddEvenSupported) return 3;
            return 0;
        }

        public bool RedWhiteSupported
        {
            get
            {
                // Both bits of the pair must be set. Unlike GetFlashPatterns, the index is not
                // range-checked here or in the two properties below, so an index outside the list
                // throws.
                FlashPatternFlags patternFlags = (FlashPatternFlags)(versionlist[VersionResourceIndex] as Version_Parameters_Flash).FlashPatternFlags;
                return (((uint)patternFlags & (uint)FlashPatternFlags.Red) > 0) && ((patternFlags & FlashPatternFlags.White) != 0);
            }
        }

        public bool LeftRightSupported
        {
            get
            {
                FlashPatternFlags patternFlags = (FlashPatternFlags)(versionlist[VersionResourceIndex] as Version_Parameters_Flash).FlashPatternFlags;
                return ((uint)patternFlags & (uint)FlashPatternFlags.Left) > 0 && ((patternFlags & FlashPatternFlags.Right) != 0);
            }
        }

        public bool OddEvenSupported
        {
            get
            {
                FlashPatternFlags patternFlags = (FlashPatternFlags)(versionlist[VersionResourceIndex] as Version_Parameters_Flash).FlashPatternFlags;
                return (((uint)patternFlags & (uint)FlashPatternFlags.Odd) > 0) && ((patternFlags & FlashPatternFlags.Even) != 0);
            }
        }
        #endregion
    }
}
