/*
 * Stores which interval groups are expanded and the preferred interval selection mode as XML
 * attributes. It also holds a runtime list of occurrence selections that is excluded from XML.
 * Clone gives the copy its own list, and ToString produces a multi-line dump.
 */
namespace Ralvidor.CommonData
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Predefined intervals selection policy.
    /// </summary>
    public class IntervalPreferences : System.ICloneable
    {
        /// <summary>
        /// Excluded from XML, so after deserialization it stays null as set by the constructor.
        /// </summary>
        [XmlIgnore]
        public List<OccurrenceSelection> OccSelectionList;

        [XmlAttribute(AttributeName = "Probes")]
        public bool ProbesExpanded;

        [XmlAttribute(AttributeName = "Epoches")]
        public bool EpochesExpanded;

        [XmlAttribute(AttributeName = "Others")]
        public bool OtherExpanded;

        [XmlAttribute(AttributeName = "PrefferedInterval")]
        public IntervalSelectionMode PrefferedIntervalSelection;

        public IntervalPreferences()
        {
            this.ProbesExpanded = false;
            this.EpochesExpanded = false;
            this.OtherExpanded = false;
            this.OccSelectionList = null;
            this.PrefferedIntervalSelection = IntervalSelectionMode.None;
        }

        public object Clone()
        {
            // The flags and mode are copied by MemberwiseClone. A new list is then built, so
            // adding or removing selections on the copy leaves the original list alone. Each entry
            // is added as it is, without calling Clone.
            IntervalPreferences ip = this.MemberwiseClone() as IntervalPreferences;
            if (this.OccSelectionList != null)
            {
                ip.OccSelectionList = new List<OccurrenceSelection>();
                foreach (OccurrenceSelection oc in this.OccSelectionList)
                {
                    ip.OccSelectionList.Add(oc);
                }
            }
            else
            {
                ip.OccSelectionList = null;
            }

            return ip;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Pref: ");
            sb.AppendLine(this.PrefferedIntervalSelection.ToString());
            sb.AppendFormat("Expanded P:{0} E:{1} O:{2}\n", this.ProbesExpanded, this.EpochesExpanded, this.OtherExpanded);
            // The occurrence section appears only when the list is non-null.
            if (this.OccSelectionList != null)
            {
                sb.AppendLine("--- occ sel list ---");
                foreach (OccurrenceSelection occ in this.OccSelectionList)
                {
                    sb.AppendLine(occ.ToString());
                }
            }

            return sb.ToString();
        }
    }
}
