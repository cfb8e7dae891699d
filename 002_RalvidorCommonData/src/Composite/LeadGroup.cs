/*
 * Describes one lead group: its ID, gain, three software filters, inversion and sensitivity lock,
 * serialised as XML attributes and elements. LeadGroupManager derives groups from one another with
 * Assign and finds shared settings with IsEqual. Reset sets the defaults, and Assign falls back to
 * it on null. RefCount is kept only in memory and counts the leads that use the group.
 */
using System;
using System.Linq;
using System.Text;
using Ralvidor.Essentials;

using Ralvidor.CommonData;

namespace Ralvidor.CommonData.Composite
{
    [Serializable]
    public class LeadGroup: ICloneable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public int ID;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Gain")]
        public GainCode Gain;

        [System.Xml.Serialization.XmlElement(ElementName = "LowCut")]
        public SoftFilter LowCut;

        [System.Xml.Serialization.XmlElement(ElementName = "HighCut")]
        public SoftFilter HighCut;

        [System.Xml.Serialization.XmlElement(ElementName = "Notch")]
        public SoftFilter Notch;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Inverted")]
        public bool Inverted;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "SensLock")]
        public bool SensitivityLocked;

        [System.Xml.Serialization.XmlIgnore]
        public int RefCount;//количество отведений, которые используют данную группу

        /// <summary>
        /// Gain500 and zeroed filters are the defaults; the parameterless constructor and a null
        /// Assign both end up here.
        /// </summary>
        public void Reset()
        {
            this.Gain = GainCode.Gain500;
            LowCut.SetValues(0.0d, 0.0d, 0);
            HighCut.SetValues(0.0d, 0.0d, 0);
            Notch.SetValues(0.0d, 0.0d, 0);
            Inverted = false;
            SensitivityLocked = false;
            this.ID = 0;
        }

        public LeadGroup()
        {
            this.Reset();
        }

        /// <summary>
        /// ID and RefCount are not copied, so a group keeps its own identity while taking another
        /// group's settings. A null argument instead resets everything, ID included, to defaults.
        /// </summary>
        public void Assign(LeadGroup group)
        {
            if (group != null)
            {
                this.Gain = group.Gain;
                this.LowCut = group.LowCut;
                this.HighCut = group.HighCut;
                this.Notch = group.Notch;
                this.Inverted = group.Inverted;
                this.SensitivityLocked = group.SensitivityLocked;
            }
            else
            {
                this.Reset();
            }
        }

        /// <summary>
        /// Filters and Inverted are always compared. The flags decide whether ID, and gain with the
        /// sensitivity lock, take part, and RefCount never does. A null group gives false.
        /// </summary>
        public bool IsEqual(LeadGroup group, bool CompareGroupIDEnabled, bool CompareSensitivityEnabled)
        {
            if (group != null)
            {
                if (CompareGroupIDEnabled && this.ID != group.ID) return false;

                if (this.LowCut == group.LowCut &&
                    this.HighCut == group.HighCut &&
                    this.Notch == group.Notch &&
                    this.Inverted == group.Inverted)
                {
                    if (CompareSensitivityEnabled)
                    {
                        if (this.Gain == group.Gain &&
                            this.SensitivityLocked == group.SensitivityLocked)
                            return true;
                    }
                    else return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the settings but not the ID, which stays 0 unless the caller sets it.
        /// </summary>
        public LeadGroup(LeadGroup group)
        {
            this.Assign(group);
        }

        public object Clone()
        {
            // MemberwiseClone copies every field, RefCount included.
            object obj = this.MemberwiseClone();
            return obj;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append(ID);
            str.Append(" g: ");
            str.Append(Gain.ToString());
            str.Append(" ");
            str.Append(LowCut.Freq.ToString());
            str.Append(" ");
            str.Append(HighCut.Freq.ToString());
            str.Append(" ");
            str.Append(Notch.Freq.ToString());
            str.Append(" ");
            str.Append("Invert: ");
            str.Append(Inverted);
            str.Append(" ");
            str.Append("CustomEnabled: ");
            str.Append(Inverted);
            str.Append(" ");
            str.Append("Sens Lock: ");
            str.Append(SensitivityLocked);
            str.Append(" ");
            str.AppendFormat(" Hash = {0}", GetHashCode());

            return str.ToString();
        }
    }
}
