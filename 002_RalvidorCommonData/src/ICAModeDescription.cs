/*
 * Describes an ICA mode with a window setting for XML storage, keeping Name out of the file, and
 * decodes a mode value into the spatial filter modes it packs.
 */
using System;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
    [Serializable]
    public class ICAModeDescription
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Mode")]
        public ICAMode Mode;

        [System.Xml.Serialization.XmlIgnore]
        public string Name;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Window")]
        public int WindowsMode;

        public ICAModeDescription(ICAMode Mode, int WindowsMode = 0)
        {
            this.Mode = Mode;
            this.WindowsMode = WindowsMode;
        }

        public ICAModeDescription()
        {
        }

        /// <summary>
        /// Reads the value as eight 4-bit fields from the lowest up and maps the values 1, 2, 4 and
        /// 8 to one mode each, skipping any other field value. So 0x21 yields None, then
        /// ExcludeTaggedComponents, and a zero or unmatched value yields just None. Duplicates are
        /// kept.
        /// </summary>
        static public List<SpacialFilterMode> GetSpacialModeList(ICAMode Mode)
        {
            List<SpacialFilterMode> Result = new List<SpacialFilterMode>();

            if ((uint)Mode != 0)
            {
                for (int i = 0; i < 8; i++)
                {
                    int si = 4 * i;
                    uint mask = 0xFu << si;
                    switch (((uint)Mode & mask) >> si)
                    {
                        case 1:
                            Result.Add(SpacialFilterMode.None);
                            break;
                        case 2:
                            Result.Add(SpacialFilterMode.ExcludeTaggedComponents);
                            break;
                        case 4:
                            Result.Add(SpacialFilterMode.ExcludeUntaggedComponents);
                            break;
                        case 8:
                            Result.Add(SpacialFilterMode.Components);
                            break;
                    }
                }
            }

            if (Result.Count == 0)
            {
                Result.Add(SpacialFilterMode.None);
            }

            return Result;
        }

        /// <summary>
        /// A null Name prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            return this.Name + " " + Mode.ToString() + "  " + this.WindowsMode.ToString();
        }
    }
}
