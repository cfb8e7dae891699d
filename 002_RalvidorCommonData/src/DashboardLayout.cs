/*
 * Holds a dashboard's display settings and its ordered list of trend slot layouts. These are
 * serialized to XML as attributes plus repeated Slot elements. Slots are found by instance ID, by
 * kind or by matching another slot's kind; they are added with a freshly generated unique ID,
 * swapped by index or removed. Validate validates every slot, creates missing time-line and
 * vertical-line parameters and sets the height bounds that ValidateHeight uses. Implant copies
 * another layout's settings into this one with cloned slots, while Clone returns an independent
 * deep copy.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Layout of trend slots.
    /// </summary>
    [Serializable]
    public class DashboardLayout
    {
        [XmlAttribute(AttributeName = "Enabled")]
        public bool AdvancedModeEnabled;

        /// <summary>
        /// Dashboard user height.
        /// </summary>
        [XmlAttribute(AttributeName = "FullHeight")]
        public int UserAdvancedModeWideness = 200;

        /// <summary>
        /// Not serialized. GetCurrentAdvancedModeWideness prefers it over the user value only when
        /// it is positive and smaller, so a value at or above the user value has no effect.
        /// </summary>
        [XmlIgnore]
        public int CorrectedAdvancedModeWideness = 200;

        /// <summary>
        /// Lower bound for ValidateHeight. It starts at 36, and Validate raises it to 88 (16 + 36 +
        /// 36).
        /// </summary>
        [XmlIgnore]
        private int AdvancedModeWidenessMin = 36;

        /// <summary>
        /// Upper bound for ValidateHeight; Validate resets it to 2000.
        /// </summary>
        [XmlIgnore]
        private int AdvancedModeWidenessMax = 2000;

        [XmlAttribute(AttributeName = "TimeMarks")]
        public bool TimeMarksEnabled;

        [XmlAttribute(AttributeName = "Info")]
        public bool InfoAreaEnabled = true;

        [XmlAttribute(AttributeName = "TimeLine")]
        public bool TimeLineEnabled;

        /// <summary>
        /// May be null. The lookup and removal methods below treat null as an empty list.
        /// </summary>
        [XmlElement(ElementName = "Slot")]
        public List<TrendSlotLayout> TrendSlotList;

        public TimeLineLayoutParameters TimeLinePar;

        public VerticalLineLayoutParameters VertLinePar;

        public DashboardLayout()
        {
        }

        /// <summary>
        /// Example: user 200 with corrected 150 gives 150; corrected 0 or 250 gives 200.
        /// </summary>
        public int GetCurrentAdvancedModeWideness()
        {
            if (this.CorrectedAdvancedModeWideness > 0 && this.CorrectedAdvancedModeWideness < this.UserAdvancedModeWideness)
            {
                return this.CorrectedAdvancedModeWideness;
            }

            return this.UserAdvancedModeWideness;
        }
        
        /// <summary>
        /// Clamps h first to Limit, then raises it to the minimum and caps it at the maximum.
        /// Because the minimum is applied after Limit, Limit 20 with the minimum at 36 gives 36,
        /// not 20. Example with bounds 36..2000: h 500 and Limit 300 give 300.
        /// </summary>
        public int ValidateHeight(int h, int Limit)
        {
            if (h > Limit)
            {
                h = Limit;
            }

            if (h < this.AdvancedModeWidenessMin)
            {
                h = this.AdvancedModeWidenessMin;
            }

            if (h > this.AdvancedModeWidenessMax)
            {
                h = this.AdvancedModeWidenessMax;
            }

            return h;
        }

        /// <summary>
        /// Returns layout for instance ID.
        /// </summary>
        public TrendSlotLayout GetTrendSlotLayout(int InstanceID)
        {
            // Linear scan that returns the first slot whose InstanceID matches, or null when none
            // does or the list is null. GenerateNewInstanceID relies on this to test whether an ID
            // is taken.
            if (this.TrendSlotList != null)
            {
                foreach (TrendSlotLayout tsl in this.TrendSlotList)
                {
                    if (tsl.InstanceID == InstanceID)
                    {
                        return tsl;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns layout for the "same" trend slot.
        /// </summary>
        public TrendSlotLayout GetTrendSlotLayout(TrendSlotLayout SampleSlotPayoutPars)
        {
            // Matches on Kind only, using TheSameAs, and returns the first match; the sample's own
            // InstanceID plays no part.
            if (this.TrendSlotList != null)
            {
                foreach (TrendSlotLayout suspectLayout in this.TrendSlotList)
                {
                    if (suspectLayout.Kind.TheSameAs(SampleSlotPayoutPars.Kind))
                    {
                        return suspectLayout;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns layout for trend kind.
        /// </summary>
        public TrendSlotLayout GetTrendSlotLayout(TrendKind Kind)
        {
            // Same first-match search by kind as the overload above, taking the kind directly.
            if (this.TrendSlotList != null)
            {
                foreach (TrendSlotLayout tsl in this.TrendSlotList)
                {
                    if (tsl.Kind.TheSameAs(Kind))
                    {
                        return tsl;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the list position of the slot with this InstanceID, or -1 when it is absent or
        /// the list is null.
        /// </summary>
        public int GetTrendSlotLayoutIndex(int InstanceID)
        {
            if (this.TrendSlotList != null)
            {
                for (int i = 0; i < this.TrendSlotList.Count; i++)
                {
                    if (this.TrendSlotList[i].InstanceID == InstanceID)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Draws IDs from CommonProc.GetRandom until one is not used by any slot in the list. The
        /// loop has no attempt limit.
        /// </summary>
        public int GenerateNewInstanceID()
        {
            int InstanceID = 0;
            do
            {
                InstanceID = CommonProc.GetRandom(9999999);
            }
            while (this.GetTrendSlotLayout(InstanceID) != null);

            return InstanceID;
        }

        /// <summary>
        /// Add view instance.
        /// </summary>
        public bool AddTrendSlotLayout(TrendSlotLayout slot, int PositionIndex)
        {
            // Any InstanceID the slot already carries is overwritten with a new one, so a slot
            // added here never shares an ID with a slot already in the list.
            if (slot != null)
            {
                slot.InstanceID = this.GenerateNewInstanceID();
            }

            if (this.TrendSlotList == null)
            {
                this.TrendSlotList = new List<TrendSlotLayout>();
            }

            // An index inside 0..Count-1 inserts before that position; a negative index or one at
            // or past Count appends. Example with 3 slots: index 1 puts the new slot second, while
            // index 3 or -1 puts it last. The method returns true in every case.
            if (PositionIndex >= 0 && PositionIndex < this.TrendSlotList.Count)
            {
                this.TrendSlotList.Insert(PositionIndex, slot);
            }
            else
            {
                this.TrendSlotList.Add(slot);
            }
            
            return true;
        }

        public bool SwapTrendSlotLayout(int Index1, int Index2)
        {
            // -1 is mapped to Count, which the range check below rejects, so a -1 argument makes
            // the call return false without changing the list.
            if (Index1 == -1)
            {
                Index1 = this.TrendSlotList.Count;
            }

            if (Index2 == -1)
            {
                Index2 = this.TrendSlotList.Count;
            }

            // Both indices must be distinct and inside the list, and TrendSlotList must not be
            // null when this is called.
            if (Index1 >= 0 && Index2 >= 0 && Index1 < this.TrendSlotList.Count && Index2 < this.TrendSlotList.Count && Index1 != Index2)
            {
                TrendSlotLayout Temp = this.TrendSlotList[Index1];
                this.TrendSlotList[Index1] = this.TrendSlotList[Index2];
                this.TrendSlotList[Index2] = Temp;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Remove view instance.
        /// </summary>
        public void RemoveTrendSlotLayout(int InstanceID)
        {
            // Removes every slot with this InstanceID; nothing changes when none matches.
            if (this.TrendSlotList == null)
            {
                return;
            }

            this.TrendSlotList.RemoveAll(x => x.InstanceID == InstanceID);
        }

        /// <summary>
        /// Remove all view instances except the given one.
        /// </summary>
        public void RemoveAllTrendSlotLayouts(int InstanceID)
        {
            if (this.TrendSlotList == null)
            {
                return;
            }

            // -1 clears the whole list. Any other ID keeps only slots with that ID, which leaves
            // the list empty if none has it.
            if (InstanceID != -1)
            {
                this.TrendSlotList.RemoveAll(x => x.InstanceID != InstanceID);
            }
            else
            {
                this.TrendSlotList.Clear();
            }
        }

        public void Validate()
        {
            // Validates each slot, creates TimeLinePar and VertLinePar when they are null, and
            // then validates both, so later code can use them without null checks.
            if (this.TrendSlotList != null)
            {
                foreach (TrendSlotLayout tsl in this.TrendSlotList)
                {
                    tsl.Validate();
                }
            }

            if (this.TimeLinePar == null)
            {
                this.TimeLinePar = new TimeLineLayoutParameters();
            }

            this.TimeLinePar.Validate();
            if (this.VertLinePar == null)
            {
                this.VertLinePar = new VerticalLineLayoutParameters();
            }

            this.VertLinePar.Validate();
            // Resets the ValidateHeight bounds to 88..2000, so heights clamp against a minimum of
            // 36 before the first Validate call and 88 after it.
            this.AdvancedModeWidenessMax = 2000;
            this.AdvancedModeWidenessMin = 16 + 36 + 36;
        }

        /// <summary>
        /// Copies settings from OtherLayout in place. Slots are cloned one by one, and
        /// ClearClonedLinks runs on each clone before it is added; a null source list makes this
        /// list null. TimeLinePar is created if needed and filled through its own Implant, or set
        /// to null. VertLinePar and CorrectedAdvancedModeWideness are left unchanged.
        /// </summary>
        public void Implant(DashboardLayout OtherLayout)
        {
            this.AdvancedModeEnabled = OtherLayout.AdvancedModeEnabled;
            this.InfoAreaEnabled = OtherLayout.InfoAreaEnabled;
            this.TimeMarksEnabled = OtherLayout.TimeMarksEnabled;
            this.UserAdvancedModeWideness = OtherLayout.UserAdvancedModeWideness;
            if (OtherLayout.TrendSlotList != null)
            {
                this.TrendSlotList = new List<TrendSlotLayout>();
                foreach (TrendSlotLayout tsl in OtherLayout.TrendSlotList)
                {
                    TrendSlotLayout ntsl = tsl.Clone() as TrendSlotLayout;
                    ntsl.ClearClonedLinks();
                    this.TrendSlotList.Add(ntsl);
                }
            }
            else
            {
                this.TrendSlotList = null;
            }

            this.TimeLineEnabled = OtherLayout.TimeLineEnabled;
            if (OtherLayout.TimeLinePar != null)
            {
                if (this.TimeLinePar == null)
                {
                    this.TimeLinePar = new TimeLineLayoutParameters();
                }

                this.TimeLinePar.Implant(OtherLayout.TimeLinePar);
            }
            else
            {
                this.TimeLinePar = null;
            }
        }

        /// <summary>
        /// Deep-clone.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies the flags, wideness values and bounds. The list and parameter
            // objects are then replaced with clones so changes to the copy don't reach the
            // original. Unlike Implant, this does not call ClearClonedLinks on the cloned slots.
            DashboardLayout dl = this.MemberwiseClone() as DashboardLayout;
            if (this.TrendSlotList != null)
            {
                dl.TrendSlotList = new List<TrendSlotLayout>();
                foreach (TrendSlotLayout t in this.TrendSlotList)
                {
                    dl.TrendSlotList.Add(t.Clone() as TrendSlotLayout);
                }
            }
            else
            {
                dl.TrendSlotList = null;
            }

            if (this.TimeLinePar != null)
            {
                dl.TimeLinePar = this.TimeLinePar.Clone() as TimeLineLayoutParameters;
            }
            else
            {
                dl.TimeLinePar = null;
            }

            if (this.VertLinePar != null)
            {
                dl.VertLinePar = this.VertLinePar.Clone() as VerticalLineLayoutParameters;
            }
            else
            {
                dl.VertLinePar = null;
            }

            return dl;
        }

        /// <summary>
        /// Builds a text fingerprint rather than a number. It writes a header and then one line per
        /// slot with its GetHashCode and ToString, followed by the hash codes of the time-line and
        /// vertical-line parameters; sections for null members are omitted. Comparing two results
        /// detects a change only as far as those GetHashCode and ToString implementations reflect
        /// it.
        /// </summary>
        public string GetContentsHash()
        {
            StringBuilder sb = new StringBuilder();
            if (this.TrendSlotList != null)
            {
                sb.AppendLine("----- SLOTS");
                foreach (TrendSlotLayout tsl in this.TrendSlotList)
                {
                    sb.AppendLine(tsl.GetHashCode().ToString() + " " + tsl.ToString());
                }
            }

            if (this.TimeLinePar != null)
            {
                sb.AppendLine("----- TIME");
                sb.AppendLine(this.TimeLinePar.GetHashCode().ToString());
            }

            if (this.VertLinePar != null)
            {
                sb.AppendLine("----- VERT");
                sb.AppendLine(this.VertLinePar.GetHashCode().ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends only UserAdvancedModeWideness to the type name, e.g.
        /// "Ralvidor.CommonData.DashboardLayout UserWideness 200".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.AppendFormat(" UserWideness {0}", this.UserAdvancedModeWideness);

            return sb.ToString();
        }
    }
}
