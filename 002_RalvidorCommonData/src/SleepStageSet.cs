/*
 * Library item grouping sleep stage entries for an age range. Ages are serialized in years, with
 * AgeFrom inclusive and AgeTo exclusive, and are also exposed as day counts. GetSleepStageEntry
 * returns the first entry whose command ID matches. Clone gives the copy its own parameters object
 * and a new list of cloned entries.
 */
using Ralvidor.Essentials.Audio;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// sleep stage set of program entries
    /// </summary>
    [Serializable]
    public class SleepStageSet : LibraryItem
    {
        /// <summary>
        /// Public, but excluded from XML; the value is serialized only through the AgeFrom
        /// attribute.
        /// </summary>
        [XmlIgnore]
        public double _agefrom;

        /// <summary>
        /// Description - Age From/inclusive/
        /// </summary>
        [XmlAttribute(AttributeName = "AgeFrom")]
        public double AgeFrom
        {
            get
            {
                return _agefrom;
            }
            set
            {
                _agefrom = value;
            }
        }

        /// <summary>AgeFrom recalculated as days</summary>
        [XmlIgnore]
        public int DaysFrom
        {
            get
            {
                // Example: AgeFrom 0.5 gives 182.5, which CommonProc.FloorDown turns into an
                // integer day count.
                return CommonProc.FloorDown(AgeFrom * 365);
            }
        }
        [XmlIgnore]
        public double _ageto;

        /// <summary>
        /// Description - Age To/exclusive/
        /// </summary>
        [XmlAttribute(AttributeName = "AgeTo")]
        public double AgeTo
        {
            get
            {
                return _ageto;
            }
            set
            {
                _ageto = value;
            }
        }

        /// <summary>AgeTo recalculated as days</summary>
        [XmlIgnore]
        public int DaysTo
        {
            get
            {
                // Uses the same conversion as DaysFrom. For example, AgeTo 2 gives 730.
                return CommonProc.FloorDown(AgeTo * 365);
            }
        }

        /// <summary>sleep programming entries</summary>
        public List<SleepStageEntry> Entries = new List<SleepStageEntry>();

        /// <summary> 
        /// get entry corresponding to nominal        
        /// </summary>
        /// <param name="CommandID">
        /// nominal
        /// </param>
        /// <returns>entry found or null</returns>
        public SleepStageEntry GetSleepStageEntry(LibraryCommandID CommandID)
        {
            // Null Entries yields null. With duplicate command IDs, the first one in the list
            // wins.
            if (Entries != null)
            {
                foreach (SleepStageEntry Entry in Entries)
                {
                    if (Entry.CommandID == CommandID)
                    {
                        return Entry;
                    }
                }
            }

            return null;
        }

        public SleepStageSet()
        {
        }

        /// <summary>check parameters</summary>
        /// <returns></returns>
        public override bool CheckBeforeSerialization()
        {
            // Adds no checks of its own beyond the base class.
            return base.CheckBeforeSerialization();
        }

        public override object Clone()
        {
            // MemberwiseClone would share Parameters and the Entries list with the original, so
            // both are replaced below.
            SleepStageSet clonedSet = (this.MemberwiseClone()) as SleepStageSet;
            clonedSet.Parameters = (LibraryItemParameters)this.Parameters.Clone();

            //clone source list
            clonedSet.Entries = new List<SleepStageEntry>();
            foreach(SleepStageEntry ent in Entries)
            {
                clonedSet.Entries.Add(ent.Clone() as SleepStageEntry);
            }

            return clonedSet;
        }

        public override string ToString()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            // Prints the ages in years, not days, followed by the base description.
            b.AppendFormat("Age From {0} To {1}", AgeFrom, AgeTo);
            b.Append(base.ToString());
            return b.ToString();
        }
    }
}
