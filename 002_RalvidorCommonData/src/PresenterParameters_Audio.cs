/*
 * Settings for audio presenters. PresenterParametersAudio makes audio mandatory and
 * trigger-controlled with the default audio file, and PresenterParametersAudioWithBar reuses those
 * defaults but switches to volume fading.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;
   
    [XmlType("ParamsAudioWithBar")]
    public class PresenterParametersAudioWithBar : PresenterParametersAudio
    {
        public PresenterParametersAudioWithBar() : base()
        {

        }
        
        /// <summary>
        /// Same flags as the audio presenter: audio, picture, bar and added, with audio made
        /// mandatory by the later OR.
        /// </summary>
        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            Flags = PresenterSettingsFlags.AudioEnabled
              | PresenterSettingsFlags.PictureEnabled
              | PresenterSettingsFlags.BarEnabled
              | PresenterSettingsFlags.Added;

            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
            Flags |= PresenterSettingsFlags.AudioMandatory;
            PictureEffectID = 0;
        }

        /// <summary>
        /// Runs the audio presenter's defaults first, trigger mode included, then replaces the mode
        /// and effect ID with volume fade and effect 2.
        /// </summary>
        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            AudioMode = AudioControlMode.VolumeFade;
            AudioEffectID = 2;
        }
    }

    /// <summary>
    /// Параметры аудиопрезентера.
    /// </summary>
    [XmlType("ParamsAudio")]
    public class PresenterParametersAudio : PresenterParametersMediaSwitcher
    {
        public PresenterParametersAudio() : base()
        {

        }

        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            Flags = PresenterSettingsFlags.AudioEnabled
               | PresenterSettingsFlags.PictureEnabled
               | PresenterSettingsFlags.BarEnabled
               | PresenterSettingsFlags.Added;

            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
            Flags |= PresenterSettingsFlags.AudioMandatory;
            PictureEffectID = 0;
        }

        /// <summary>
        /// The primary audio playlist plays its default file while the secondary one is disabled;
        /// null playlists are left null.
        /// </summary>
        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            VolumeTo = 20;
            if (AudioPlayList != null)
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.DefaultFile;
            if (SecondaryAudioPlayList != null)
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            AudioMode = AudioControlMode.Trigger;
            AudioEffectID = 1;
        }
    }
}
