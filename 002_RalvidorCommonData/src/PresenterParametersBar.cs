/*
 * Settings for a bar presenter: a bar color plus fixed flags that enable the bar and trigger-mode
 * audio, with both audio playlists disabled when defaults are applied.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;
   
    
    [XmlType("ParamsBar")]
    public class PresenterParametersBar : PresenterParametersMediaSwitcher
    {
        public const uint BarColorDefault = 0xFF1ACB28;

        public ColorStorage BarColor = new ColorStorage(BarColorDefault);
        
        public PresenterParametersBar() : base()
        {

        }

        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            Flags = PresenterSettingsFlags.BarEnabled
                | PresenterSettingsFlags.Added;
            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
            AudioMode = AudioControlMode.Trigger;
            AudioEffectID = 1;
            PictureEffectID = 0;
        }

        /// <summary>
        /// Runs the base defaults first, so these assignments win over anything the base set; the
        /// mode and effect IDs match those SetMandatory sets.
        /// </summary>
        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            if (AudioPlayList != null)
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            if (SecondaryAudioPlayList != null)
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            AudioMode = AudioControlMode.Trigger;
            AudioEffectID = 1;
            PictureEffectID = 0;
        }
    }
}
