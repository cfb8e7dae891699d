/*
 * Describes media devices and playback position for XML settings. MediaPlaybackStatus holds source
 * and target offset pairs, set together by SetParameters, and maps an expanded offset to a
 * collapsed one relative to the source pair. MediaDeviceParametersBase carries device type, name,
 * location and Uri. MediaDeviceDescription adds role, track, delay and credentials; login and
 * password reach XML only in a hex-encoded form through proxy attribute properties.
 * MediaDeviceParameters copies the identifying fields out of a description and adds a device ID,
 * and every Clone here is a MemberwiseClone, so reference members are shared between copies.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using Ralvidor.Essentials;



namespace Ralvidor.CommonData
{
    /// <summary>
    /// Source and target offsets have private setters, so they change only through SetParameters;
    /// the current offsets and stopwatch ticks have their own Set methods.
    /// </summary>
    public class MediaPlaybackStatus
    {
		public bool Valid = true;
        public long SourceExpandedOffset { get; private set; } 
        public long SourceCollapsedOffset { get; private set; }
        public long TargetExpandedOffset { get; private set; } 
        public long TargetCollapsedOffset { get; private set; }
        public long TargetMilliseconds { get; private set; }

        private long _currentMediaCollapsedOffset = 0L;
        public long CurrentMediaCollapsedOffset { get{ return _currentMediaCollapsedOffset; } }

        private long _currentMediaExpandedOffset = 0L;
        public long CurrentMediaExpandedOffset { get { return _currentMediaExpandedOffset; } }

        private DateTime _StartDateTime = DateTime.MinValue;
        private long _mediaSyncStopWatchTicks = 0L;
        public long MediaSyncStopWatchTicks { get { return _mediaSyncStopWatchTicks; } }

        /// <summary>
        /// Both current offsets are replaced together whenever either one differs from the stored
        /// pair.
        /// </summary>
        public void SetCurrentMediaOffsets(long ExpandedOffset, long CollapsedOffset)
        {
            if ((this._currentMediaExpandedOffset != ExpandedOffset) || (this._currentMediaCollapsedOffset != CollapsedOffset))
            {
                this._currentMediaExpandedOffset = ExpandedOffset;
                this._currentMediaCollapsedOffset = CollapsedOffset;
            }
        }
        /// <summary>
        /// Stores the tick count that MediaSyncStopWatchTicks reads back.
        /// </summary>
        public void SetMediaStopWatchTicks(long timems, long StopWatchTicks)
        {
            this._mediaSyncStopWatchTicks = StopWatchTicks;
        }
        public void SetStartTime(DateTime StartDateTime)
        {
            this._StartDateTime = StartDateTime;
        }

        public DateTime StartDateTime { get { return _StartDateTime; } }
	
        public void SetParameters(long SourceExpandedOffset, long SourceCollapsedOffset,long TargetExpandedOffset, long TargetCollapsedOffset, long TargetMilliseconds)
        {
            this.SourceExpandedOffset = SourceExpandedOffset;
            this.SourceCollapsedOffset = SourceCollapsedOffset;
            this.TargetExpandedOffset = TargetExpandedOffset;
            this.TargetCollapsedOffset = TargetCollapsedOffset;
            this.TargetMilliseconds = TargetMilliseconds;

        }

        /// <summary>
        /// Maps forward from the source pair with a floor at the source: with source expanded 1000
        /// and collapsed 400, expanded 1250 gives 650, while expanded 900 is before the source and
        /// gives 400.
        /// </summary>
        public long GetRelativeCollapsedOffset(long ExpandedOffset)
        {
            long ExpDiff = ExpandedOffset - SourceExpandedOffset;
            if (ExpDiff < 0) 
            {
                return SourceCollapsedOffset;
            }
            return SourceCollapsedOffset + ExpDiff;
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("  |SRC. C: " + SourceCollapsedOffset.ToString());
            sb.Append(" E: " + SourceExpandedOffset.ToString());
            sb.Append("  |TGT. C: " + TargetCollapsedOffset.ToString());
            sb.Append(" E: " + TargetExpandedOffset.ToString());
            // The last field shows TargetMilliseconds followed by its integer half, e.g. 1001 is
            // written as "1001[500".
            sb.Append("  |T StraightMS: " + TargetMilliseconds.ToString()+"["+(TargetMilliseconds/2).ToString());

            return sb.ToString();
        }
    }

    /// <summary>
    /// Device entry as kept in settings; members marked XmlIgnore (instance ID, validity, default
    /// track, plain-text credentials, Internals) exist only at runtime.
    /// </summary>
    public class MediaDeviceDescription : MediaDeviceParametersBase, ICloneable
    {
        [XmlIgnore]
        public int InstanceID = 0;

        [XmlAttribute(AttributeName = "Title")]
        public string Title { get; set; }
        [XmlAttribute(AttributeName = "Role")]
        public MediaDeviceRole Role;
        [XmlAttribute(AttributeName = "Manual")]
        public bool Manual = false;
        [XmlAttribute(AttributeName = "Available")]
        public bool Available = false;

        [XmlIgnore]
        public bool IsValid = true;

        [XmlIgnore]
        public int DefaultTrackID = 0;
        public const int PrimaryTrackID = 0x1; // primary stream is right, also left channel is primary
        public const int SecondaryTrackID = 0x2; // right channel is primary
        private const int DefaultUnknownTrackID = 0x63; // 99, legacy value

        /// <summary>
        /// Written as the Delay attribute; a description that is not read from XML keeps -100.
        /// </summary>
        [XmlAttribute(AttributeName = "Delay")]
        public int DelayMilliseconds = -100;


        [XmlIgnore]
        public string LoginStr = "";

        [XmlIgnore]
        public string PasswordStr = "";

        
        [XmlElement(ElementName = "MediaProfile")]
        public MediaProfileDescription MediaProfile = null;


        [XmlIgnore]
        public object Internals = null;


        /// <summary>
        /// Every constructor draws a new random InstanceID, so two descriptions of the same device
        /// differ in it; XML reading goes through the parameterless one, which draws one as well,
        /// since the field itself is XmlIgnore.
        /// </summary>
        public MediaDeviceDescription(MediaDeviceDescriptionType DeviceType, Uri DeviceUri, string Name = "")
        {
            this.DeviceType = DeviceType;
            this.DeviceUri = DeviceUri;
            this.Name = Name;
            GenerateInstanceID();
        }
        /// <summary>
        /// Without a Uri argument the device gets the same fixed default Uri that
        /// MediaDeviceParametersBase initialises.
        /// </summary>
        public MediaDeviceDescription(MediaDeviceDescriptionType DeviceType, string Name = "")
        {
            this.DeviceType = DeviceType;
            this.DeviceUri = new Uri("http://127.0.0.0");
            this.Name = Name;
            GenerateInstanceID();
        }
        public MediaDeviceDescription() 
        {
            GenerateInstanceID();
        }
        /// <summary>
        /// Takes a value from CommonProc.GetRandom with int.MaxValue as its argument; calling it
        /// again replaces the ID.
        /// </summary>
        public void GenerateInstanceID()
        {
            this.InstanceID = CommonProc.GetRandom(int.MaxValue);
        }

        /// <summary>
        /// A DefaultTrackID of 0 means none was set, so the role decides: Primary gives 1,
        /// Secondary gives 2 and any other role gives 99. A non-zero DefaultTrackID wins regardless
        /// of role.
        /// </summary>
        public int GetDefaultTrackID()
        {
            if (DefaultTrackID == 0)
            {
                switch (Role)
                {
                    case MediaDeviceRole.Primary: 
                        return PrimaryTrackID;
                    case MediaDeviceRole.Secondary:
                        return SecondaryTrackID;
                    default: 
                        return DefaultUnknownTrackID;
                }
            }
            else
            {
                return DefaultTrackID;
            }
        }

        /// <summary>
        /// Each character is XORed with 170, cast to a byte and written as two uppercase hex
        /// digits, so a 3-character string becomes 6 hex characters; any exception yields an empty
        /// string.
        /// </summary>
        private string Encrypt(string s)
        {
            
            try
            {
                StringBuilder sb = new StringBuilder();
                string str = s;
                for (int i = 0; i < str.Length; i++)
                {
                    char ch = str[i];
                    sb.Append(((byte)(ch ^ 170)).ToString("X2"));
                }
                str = sb.ToString();
                return str;
            }
            catch
            {
            }
            return "";

        }
        /// <summary>
        /// Reverses Encrypt by reading two hex characters at a time through CommonProc.StrToDWORD
        /// and XORing each value with 170. An odd-length input runs past its end on the last pair,
        /// and the caught exception makes the whole result an empty string.
        /// </summary>
        private string Decrypt(string s)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < s.Length; i += 2)
                {
                    int d1 = (int)CommonProc.StrToDWORD("x" + s[i].ToString() + s[i + 1].ToString(), 16);
                    sb.Append((char)(d1 ^ 170));
                }
                return sb.ToString();
            }
            catch
            {
            }
            return "";
        }
        
        /// <summary>
        /// XML proxy. Serialization writes the encoded form of LoginStr, and deserialization
        /// decodes the attribute back into LoginStr; a null value leaves LoginStr unchanged.
        /// _PasswordStr below does the same for PasswordStr.
        /// </summary>
        [XmlAttribute(AttributeName = "Login")]
        public string _LoginStr
        {
            get { return (LoginStr == null)?(null):(Encrypt(LoginStr)); }
            set { if (value != null) { LoginStr = Decrypt(value); } }
        }
        [XmlAttribute(AttributeName = "Password")]
        public string _PasswordStr
        {
            get { return (PasswordStr == null) ? (null) : (Encrypt(PasswordStr)); }
            set { if (value != null) { PasswordStr = Decrypt(value); } }
        }
     
        public void Validate()
        {

        }
        /// <summary>
        /// Shallow copy: DeviceUri, MediaProfile and Internals are shared with the source, and
        /// InstanceID is copied, not regenerated.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        public override string ToString()
        {
            return "MediaDevice " + DeviceType.ToString() + " " + Name + " Uri: " + DeviceUri.ToString()+" IID: "+InstanceID.ToString()+" H: "+GetHashCode().ToString();
        }
    }

    /// <summary>
    /// DeviceUri itself is XmlIgnore and travels through the _deviceUri proxy as the Uri attribute;
    /// DeviceUri_ is a separate string written as Uri_.
    /// </summary>
    public class MediaDeviceParametersBase : ICloneable
    {
        [XmlAttribute(AttributeName = "Type")]
        public MediaDeviceDescriptionType DeviceType;


        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Location")]
        public string Location { get; set; }

        [XmlAttribute(AttributeName = "Uri_")]
        public string DeviceUri_ = null;

        [XmlIgnore]
        public Uri DeviceUri = new Uri("http://127.0.0.0");

        public MediaDeviceParametersBase() { }

        /// <summary>
        /// build a short string consisting of the location if it is valid and name
        /// </summary>
        public string GetDescription()
        {
            // Location "Ward 2" with Name "Cam" gives "Ward 2 (Cam)"; a null, empty or whitespace
            // Location gives just the name.
            StringBuilder dsb = new StringBuilder();
            // spaces allowed in names and locations please! :))
            if (!string.IsNullOrWhiteSpace(Location))
            {
                dsb.AppendFormat("{0} ({1})", this.Location, this.Name);
            }
            else
            {
                dsb.Append(this.Name);
            }
            return dsb.ToString();
        }
        /// <summary>
        /// The getter returns DeviceUri's string form. The setter parses the attribute into a Uri,
        /// and if construction throws on null or malformed text, the previous DeviceUri is kept.
        /// </summary>
        [XmlAttribute(AttributeName = "Uri")]
        public string _deviceUri
        {
            get { return DeviceUri.ToString(); }
            set
            {
                try
                {
                    DeviceUri = new Uri(value);
                }
                catch (Exception) { }
            }

        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class MediaDeviceParameters : MediaDeviceParametersBase
    {
        public MediaDeviceParameters() { }
        /// <summary>
        /// Copies type, name, location and both Uri members from the description; the Uri instance
        /// is shared, not copied.
        /// </summary>
        public MediaDeviceParameters(MediaDeviceDescription Desc)
        {
            DeviceType = Desc.DeviceType;
            Name = Desc.Name;
            Location = Desc.Location;
            this.DeviceUri = Desc.DeviceUri;
            this.DeviceUri_ = Desc.DeviceUri_;
        }

        [XmlIgnore]
        private string _DeviceID = null;
        [XmlAttribute(AttributeName = "DevID")]
        public string DeviceID
        {
            // An unset ID reads as null, so XmlSerializer omits the DevID attribute; the setter
            // ignores null, so the ID can be replaced through this property but not cleared.
            get { return (_DeviceID == null) ? (null) : (_DeviceID); }
            set { if (value != null) { _DeviceID = value; } }
        }


        /// <summary>
        /// Camera and Video share "C", Mic is "M", and File as well as every other type falls back
        /// to "D".
        /// </summary>
        public static string GetDeviceTypePrefix(MediaDeviceDescriptionType type)
        {
            switch (type)
            {
                case MediaDeviceDescriptionType.File:
                    {
                        return "D";
                    }
                case MediaDeviceDescriptionType.Camera:
                case MediaDeviceDescriptionType.Video:
                    {
                        return "C";
                    }
                case MediaDeviceDescriptionType.Mic:
                    {
                        return "M";
                    }
                default:
                    {
                        return "D";
                    }
            }
        }
    }
}
