/*
 * Settings for a video-player presenter with mandatory audio and picture, reset enabled and
 * difficulty off, plus fade and volume bounds that GetFactorBoundsCode packs into one integer.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;
    
   
    [XmlType("ParamsVideoPlayer")]
    public class PresenterParametersVideoPlayer : PresenterParametersGame
    {
        public PresenterParametersVideoPlayer() : base()
        {

        }

        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            Flags = PresenterSettingsFlags.AudioAndPictureMandatory
                | PresenterSettingsFlags.AudioEnabled
                | PresenterSettingsFlags.BarEnabled
                | PresenterSettingsFlags.PictureEnabled
                | PresenterSettingsFlags.Added;
            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
            DifficultySupported = false;
            AudioSFXVolumeSupported = true;
            ResetEnabled = true;
            FadeTo = 100;
        }

        /// <summary>
        /// Runs after the base defaults, so the secondary picture playlist ends up active even
        /// though the file-list base deactivates it.
        /// </summary>
        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            FadeFrom = 60;
            FadeTo = 100;
            VolumeFrom_fixed = 0;
            VolumeTo = 20;
            AudioMode = AudioControlMode.None;
            AudioEffectID = 0;
            PictureEffectID = 4;

            if (AudioPlayList != null)
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            if (SecondaryPicturePlayList != null)
            {
                SecondaryPicturePlayList.Mode = PresenterPlayListCustomizationMode.CustomColor;
                SecondaryPicturePlayList.Active = true;
            }
            if (SecondaryAudioPlayList != null)
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
        }

        public override bool Validate(BioFeedbackPresenterType PType)
        {
            return base.Validate(PType);
        }

        /// <summary>
        /// Packs one byte per bound, with FadeTo highest down to VolumeFrom_fixed lowest. Each
        /// value is masked to 8 bits, so values above 255 lose their high bits. With the defaults
        /// 100, 60, 20 and 0 the code is 0x643C1400.
        /// </summary>
        public uint GetFactorBoundsCode()
        {
            return (uint)(((FadeTo & 0xff) << 24)
                | ((FadeFrom & 0xff) << 16)
                | ((VolumeTo & 0xff) << 8)
                | (VolumeFrom_fixed & 0xff));
        }
    }
}
