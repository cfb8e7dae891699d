/*
 * XML-serialisable amplitude-chase settings: each channel is keyed by a primary and a secondary
 * UID and holds a list of track parameter sets, and AmpChaseChannelList holds the channels.
 * Lookups match on primary UID and, unless UID_NONE is asked for, on secondary UID; the UID-based
 * track lookups create and add a defaulted channel when none matches, so reading the list can grow
 * it. Validate replaces null lists and validates each level, and Clone copies channels and tracks
 * rather than sharing them.
 */
using System;
using System.Collections.Generic;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.Trends
{
    public class AmpChaseChannelParameters : ICloneable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "UID")]
        public UID Primary_UID = UID.UID_NONE;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "RUID")]
        public UID Secondary_UID = UID.UID_NONE;
        public List<AmpChaseTrackParameters> TrackParList;

        public AmpChaseChannelParameters()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves TrackParList null; this one starts it empty.
        /// </summary>
        public AmpChaseChannelParameters(UID primaryUid, UID secondaryUID)
        {
            this.Primary_UID = primaryUid;
            this.Secondary_UID = secondaryUID;
            TrackParList = new List<AmpChaseTrackParameters>();
        }

        private AmpChaseTrackParameters AddNewAmpTracking()
        {
            AmpChaseTrackParameters New = new AmpChaseTrackParameters();
            TrackParList.Add(New);
            return New;
        }

        /// <summary>
        /// TOPO_FP1 and TOPO_FP2 get two tracks, other channels one; for other channels the track
        /// defaults are applied first and UpperMax and LowerMax are then set to 200.
        /// </summary>
        public void SetDefaults()
        {
                TrackParList = new List<AmpChaseTrackParameters>();
                switch (Primary_UID)
                {
                    case UID.TOPO_FP2:
                    case UID.TOPO_FP1:
                        AddNewAmpTracking();
                        AddNewAmpTracking();
                        break;
                    default:
                        {
                             var track = AddNewAmpTracking();
                             track.SetDefaults();
                             track.UpperMax = 200;
                             track.LowerMax = 200;
                        }
                        // Return rather than break: the loop below would call SetDefaults on this
                        // track again and put UpperMax and LowerMax back to 1000 and 100.
                        return;

                }
            foreach (AmpChaseTrackParameters track in TrackParList)
            {
                track.SetDefaults();
            }
        }

        public void Validate()
        {
            if (TrackParList == null)
            {
                TrackParList = new List<AmpChaseTrackParameters>();
                // SetDefaults replaces the list and fills it with the tracks for this channel's
                // UID.
                SetDefaults();
            }

            foreach (AmpChaseTrackParameters track in TrackParList)
            {
                track.Validate();
            }

        }

        public object Clone()
        {
            AmpChaseChannelParameters clone;
            // MemberwiseClone copies the UIDs; the track list is rebuilt from track clones so
            // edits to the clone do not reach this object's tracks.
            clone = this.MemberwiseClone() as AmpChaseChannelParameters;
            if (TrackParList != null)
            {
                clone.TrackParList = new List<AmpChaseTrackParameters>();
                foreach (AmpChaseTrackParameters track in TrackParList)
                {
                    clone.TrackParList.Add(track.Clone() as AmpChaseTrackParameters);
                }
            }
            else
            {
                clone.TrackParList = null;
            }
            return clone;
        }

        public override string ToString()
        {
            return Primary_UID.ToString() + " - " + Secondary_UID.ToString();
        }
    }

    public class AmpChaseChannelList : ICloneable
    {
        public List<AmpChaseChannelParameters> List;

        public AmpChaseChannelList()
        {
        }

        /// <summary>
        /// Returns the first channel with primary uid whose secondary equals ruid; ruid UID_NONE
        /// accepts any secondary. E.g. with channels (A,B) and (A,C), asking (A,C) returns the
        /// second, (A,UID_NONE) the first. When nothing matches and CreateIsAbsent is set, a
        /// defaulted (uid, ruid) channel is appended and returned.
        /// </summary>
        private AmpChaseChannelParameters GetAmpChaseChannel(UID uid, UID ruid, bool CreateIsAbsent)
        {
            if (List != null)
            {
                foreach (AmpChaseChannelParameters channel in List)
                {
                    if (channel.Primary_UID == uid)
                    {
                        if ((channel.Secondary_UID == ruid) || ruid == UID.UID_NONE)
                        {
                            return channel;
                        }
                    }
                }
            }
            if (CreateIsAbsent)
            {
                AmpChaseChannelParameters chp = new AmpChaseChannelParameters(uid, ruid);
                chp.SetDefaults();
                if (List == null)
                {
                    List = new List<AmpChaseChannelParameters>();
                }
                List.Add(chp);
                return chp;
            }
            return null;
        }

        public List<AmpChaseTrackParameters> GetAmpChaseTrackParametersList(UID uid, UID ruid)
        {
            List<AmpChaseTrackParameters> result = new List<AmpChaseTrackParameters>();
            AmpChaseChannelParameters chp = GetAmpChaseChannel(uid, ruid, true);
            if (chp != null)
            {
                // The result is a new list, but its track objects are the channel's own, so
                // changing a track changes the stored settings.
                result.AddRange(chp.TrackParList);
            }
            return result;
        }

        public List<AmpChaseTrackParameters> GetAmpChaseTrackParametersList(List<UID> uidlist)
        {

            // Null for no UIDs; one UID matches any secondary, and past two only the first two are
            // used.
            if (uidlist == null || uidlist.Count == 0)
            {
                return null;
            }
            if (uidlist.Count == 1)
            {
                return GetAmpChaseTrackParametersList(uidlist[0], UID.UID_NONE);
            }
            else
            {
                return GetAmpChaseTrackParametersList(uidlist[0], uidlist[1]);
            }
        }

        /// <summary>
        /// No duplicate check: a second Add with the same UIDs appends a channel that lookups never
        /// reach, as they return the first match.
        /// </summary>
        public void Add(UID uid, UID ruid)
        {
            AmpChaseChannelParameters chp = new AmpChaseChannelParameters(uid, ruid);
            chp.SetDefaults();
            if (List == null)
            {
                List = new List<AmpChaseChannelParameters>();
            }
            List.Add(chp);
        }

        public void SetDefaults()
        {
                // The list starts empty here; channels are added later by Add or by the creating
                // lookups.
                List = new List<AmpChaseChannelParameters>();
            foreach (AmpChaseChannelParameters chp in List)
            {
                chp.SetDefaults();
            }
        }

        public void Validate()
        {
            if (List == null)
            {
                List = new List<AmpChaseChannelParameters>();
            }
            foreach (AmpChaseChannelParameters chp in List)
            {
                chp.Validate();
            }
        }

        public object Clone()
        {
            AmpChaseChannelList clone;
            // Each channel is cloned, and each channel clones its tracks, so the copy shares no
            // lists or tracks with this list.
            clone = this.MemberwiseClone() as AmpChaseChannelList;
            if (List != null)
            {
                clone.List = new List<AmpChaseChannelParameters>();
                foreach (AmpChaseChannelParameters chp in List)
                {
                    clone.List.Add(chp.Clone() as AmpChaseChannelParameters);
                }
            }
            else
            {
                clone.List = null;
            }
            return clone;
        }
    }
}
