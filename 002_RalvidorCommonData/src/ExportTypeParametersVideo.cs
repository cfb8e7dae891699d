/*
 * Describes video export: layout, overlay content and a list of muxing profiles, each naming a
 * container and its encoders. SetDefaults seeds the list with the two built-in profiles. Validate
 * guarantees they are present, picks the high profile when none is selected, clamps the overlay
 * scale and then re-derives the base capabilities. GetCurrentOrFirstProfile resolves the selected
 * profile at export time.
 */
using CodecInfoLib;
using CommonTools;
using Ralvidor.Extensions;
using Ralvidor.iMedia;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// A named container plus encoder list. Both built-in profiles use the matroska container with
    /// an H264 stream at 30 frames per second.
    /// </summary>
    public class MuxingProfile
    {
        public const string DefaultHighId = "default_high";
        public const string DefaultLowId = "default_low";

        [XmlAttribute(AttributeName = "Id")]
        public string Id = "";

        [XmlAttribute(AttributeName = "Name")]
        public string Name = "";

        [XmlAttribute(AttributeName = "Container")]
        public string Container = "";

        /// <summary>
        /// Each list item is written as an Encoder element, in list order.
        /// </summary>
        [XmlElement(ElementName = "Encoder")]
        public List<MediaEncoderDescription> EncoderList = new List<MediaEncoderDescription>();

        public MuxingProfile() {}

        public static MuxingProfile CreateDefaultHigh()
        {
            return CreateDefault(DefaultHighId);
        }

        public static MuxingProfile CreateDefaultLow()
        {
            return CreateDefault(DefaultLowId);
        }

        /// <summary>
        /// Only the two built-in ids are recognized. Any other id, including null, returns null.
        /// </summary>
        public static MuxingProfile CreateDefault(string profileId)
        {
            MuxingProfile profile = null;
            switch (profileId)
            {
                case DefaultHighId:
                    profile = new MuxingProfile { Id = DefaultHighId, Container = "matroska" };
                    profile.EncoderList.Add(new VideoEncoderDescription
                    {
                        CodecName = "H264",
                        ResolutionWidth = 1280,
                        ResolutionHeight = 720,
                        FrameRate = 30
                    });
                    break;
                case DefaultLowId:
                    profile = new MuxingProfile { Id = DefaultLowId, Container = "matroska" };
                    profile.EncoderList.Add(new VideoEncoderDescription
                    {
                        CodecName = "H264",
                        ResolutionWidth = 640,
                        ResolutionHeight = 480,
                        FrameRate = 30
                    });
                    break;
            }
            return profile;
        }
    }

    [XmlType("ParamsVideo")]
    public class ExportTypeParametersVideo : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        // Layout & content 

        [XmlAttribute(AttributeName = "Layout")]
        public VideoLayoutMode LayoutMode;

        [XmlAttribute(AttributeName = "ProfileId")]
        public string ProfileId = "";

        [XmlAttribute(AttributeName = "ShowVideo1")]
        public bool ShowVideo1 = true;

        [XmlAttribute(AttributeName = "ShowVideo2")]
        public bool ShowVideo2 = true;

        [XmlAttribute(AttributeName = "ShowLogo")]
        public bool ShowLogo = true;

        [XmlAttribute(AttributeName = "TimeInfo")]
        public bool DrawTimeInfo;

        [XmlIgnore]
        public string HeaderText = "";

        [XmlIgnore]
        public string FooterText = "";

        [XmlAttribute(AttributeName = "OverlayScaleCoef")]
        public float OverlayScaleCoef = 0.5f;

        /// <summary>
        /// Has no initializer, so it stays null until SetDefaults runs or XML supplies it. Validate
        /// and GetCurrentOrFirstProfile both need it to be non-null.
        /// </summary>
        public List<MuxingProfile> MuxingProfiles;


        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Output | SimpleExportMode.Hidden;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }

        public ExportTypeParametersVideo()
        {
            // Sets only DataType. MuxingProfiles stays null, so SetDefaults or deserialization
            // must follow before Validate.
            DataType = ForeignDataFileType.Video;
        }

        public MuxingProfile GetCurrentOrFirstProfile()
        {
            // Matching is by exact Id. If no profile matches, the first in the list is used, and
            // an empty list gives null.
            var currentProfile = MuxingProfiles.FirstOrDefault(p => p.Id == ProfileId);
            if (currentProfile == null)
                currentProfile = MuxingProfiles.FirstOrDefault();
            return currentProfile;
        }

        public override void SetDefaults()
        {
            // Replaces the whole list, so any user profiles are dropped.
            MuxingProfiles = new List<MuxingProfile>
            {
                MuxingProfile.CreateDefaultHigh(),
                MuxingProfile.CreateDefaultLow()
            };
        }

        public override void Validate()
        {
            // MuxingProfiles always contains "default_high" and "default_low" profiles.
            // They cannot be removed from list.
            if (MuxingProfiles.Any(profile => profile.Id == MuxingProfile.DefaultHighId) == false)
                MuxingProfiles.Add(MuxingProfile.CreateDefaultHigh());
            // Missing built-ins are appended at the end, so existing profiles keep their positions
            // and the first-profile fallback is unchanged.
            if (MuxingProfiles.Any(profile => profile.Id == MuxingProfile.DefaultLowId) == false)
                MuxingProfiles.Add(MuxingProfile.CreateDefaultLow());
            // Current profile should be not empty. By default use "default_high". 
            if (string.IsNullOrEmpty(ProfileId))
                ProfileId = MuxingProfile.DefaultHighId;

            // The range 0.1 to 0.9 is inclusive. For example, 0.05 or 1.2 becomes 0.5, while 0.9
            // is kept.
            if (OverlayScaleCoef < 0.1 || OverlayScaleCoef > 0.9)
                OverlayScaleCoef = 0.5f;

            // Runs last so that the base capability flags are derived after the video-specific
            // corrections.
            base.Validate();
        }

        public ExportTypeParametersVideo(string DefaultExtention)
            : base(ForeignDataFileType.Video, DefaultExtention)
        {
            return;
        }

    }
}
