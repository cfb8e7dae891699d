/*
 * Says which device and which pair of channel UIDs a channel uses in a given appointment mode,
 * with an optional name. SetDefaults picks the device and UIDs from Mode, so Mode must be set
 * first, as both mode constructors do. The parameterless constructor, used when reading, leaves
 * Mode Unknown and every UID at INFO_PROPERTY_DEVICE_INDEX. Compare and ToString cover all five
 * values.
 */
namespace Ralvidor.CommonData
{
    using System;
    using Ralvidor.Essentials;
    using System.Xml.Serialization;

    public class ChannelAppointment : ICloneable
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name;

        /// <summary>
        /// Only the low byte is kept: Mode passes through a byte cast both ways, so a stored 257
        /// reads back as mode 1.
        /// </summary>
        [XmlAttribute(AttributeName = "Mode")]
        public int __Mode
        {
            get { return (byte)Mode; }
            set { Mode = (ChannelAppointmentMode)(byte)value; }
        }

        [XmlIgnore]
        public ChannelAppointmentMode Mode = ChannelAppointmentMode.Unknown;

        [XmlAttribute(AttributeName = "DeviceUID")]
        public UID DeviceUID = UID.INFO_PROPERTY_DEVICE_INDEX;

        [XmlAttribute(AttributeName = "FirstUID")]
        public UID FirstUID = UID.INFO_PROPERTY_DEVICE_INDEX;

        [XmlAttribute(AttributeName = "SecondUID")]
        public UID SecondUID = UID.INFO_PROPERTY_DEVICE_INDEX;

        public ChannelAppointment() { }

        public ChannelAppointment(ChannelAppointmentMode Mode)
        {
            this.Mode = Mode;
            SetDefaults();
        }

        /// <summary>
        /// Takes the mode's default device but the other appointment's two channel UIDs; the name
        /// is cleared whether or not otherchap is given.
        /// </summary>
        public ChannelAppointment(ChannelAppointmentMode Mode, ChannelAppointment otherchap)
        {
            this.Mode = Mode;
            SetDefaults();
            if (otherchap != null)
            {
                FirstUID = otherchap.FirstUID;
                SecondUID = otherchap.SecondUID;
                Name = null;
            }
        }

        public void SetDefaults()
        {
            // Every branch clears Name. Modes other than BFB and FullEEG fall back to
            // INFO_PROPERTY_DEVICE_INDEX for all three UIDs.
            switch (Mode)
            {
                case ChannelAppointmentMode.BFB:
                    DeviceUID = UID.INFO_PROPERTY_BFB_DEVICE_INDEX;
                    FirstUID = UID.INFO_PROPERTY_CHANNEL_COMMON_MASTOIDS;
                    SecondUID = UID.INFO_PROPERTY_CHANNEL_COMMON_REFERENCE_POSITION;
                    Name = null;
                    break;
                case ChannelAppointmentMode.FullEEG:
                    DeviceUID = UID.INFO_PROPERTY_DEVICE_INDEX;
                    FirstUID = UID.INFO_PROPERTY_CHANNEL_COMMON_GROUND;
                    SecondUID = UID.INFO_PROPERTY_CHANNEL_COMMON_MASTOIDS;
                    Name = null;
                    break;
                default:
                    DeviceUID = UID.INFO_PROPERTY_DEVICE_INDEX;
                    FirstUID = UID.INFO_PROPERTY_DEVICE_INDEX;
                    SecondUID = UID.INFO_PROPERTY_DEVICE_INDEX;
                    Name = null;
                    break;
            }
        }

        /// <summary>
        /// cha must not be null and rules is not used. Name is compared ordinally, and null equals
        /// only null, not an empty string.
        /// </summary>
        public bool Compare(ChannelAppointment cha, ItemCompareRules rules)
        {
            if (Mode != cha.Mode)
                return false;

            if (DeviceUID != cha.DeviceUID)
                return false;

            if (FirstUID != cha.FirstUID)
                return false;

            if (SecondUID != cha.SecondUID)
                return false;

            if (Name != cha.Name)
                return false;

            return true;
        }

        #region ICloneable Members
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        public override string ToString()
        {
            return Mode.ToString() + " " + DeviceUID.ToString() + ": " + FirstUID.ToString() + "-" + SecondUID.ToString() + " " + Name;
        }
    }
}
