/*
 * Settings for a common presenter that has two pairs of picture and audio playlists, flags for
 * integrated rest and inherited calibration settings, and a stage banner. SetMandatory clears both
 * flags and allows picture and audio selection for both pairs. SetDefaults puts both picture
 * playlists in custom-color mode and disables both audio playlists. InheritSecondaryPlayLists lets
 * another presenter's secondary playlists be reused here.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
   
    
    [XmlType("ParamsCommon")]
    public class PresenterParametersCommon : PresenterParametersFileList2
    {
        [XmlAttribute(AttributeName = "RestSettingsIntergated")]
        public bool RestSettingsIntergated;

        /// <summary>
        /// Stored under the attribute name CalibrationInherited, not the field name.
        /// </summary>
        [XmlAttribute(AttributeName = "CalibrationInherited")]
        public bool ClibrationSettingsInhertedFromRest;

        [XmlAttribute(AttributeName = "Banner")]
        public bool ShowStageBanner = true;

        public PresenterParametersCommon() : base()
        {

        }

        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            RestSettingsIntergated = false;
            ClibrationSettingsInhertedFromRest = false;
            Flags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
        }

        /// <summary>
        /// Calls the base first, so the modes set here override any the base chose; null playlists
        /// stay null.
        /// </summary>
        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            if (PicturePlayList != null)
                PicturePlayList.Mode = PresenterPlayListCustomizationMode.CustomColor;
            if (AudioPlayList != null)
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            if (SecondaryPicturePlayList != null)
                SecondaryPicturePlayList.Mode = PresenterPlayListCustomizationMode.CustomColor;
            if (SecondaryAudioPlayList != null)
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            ShowStageBanner = true;
        }

        /// <summary>
        /// The playlist objects are shared rather than cloned, so later edits show up in both;
        /// SecondaryFlags takes the source's secondary flags.
        /// </summary>
        public void InheritSecondaryPlayLists(PresenterParametersFileList2 Pars)
        {
            SecondaryAudioPlayList = Pars.SecondaryAudioPlayList;
            SecondaryPicturePlayList = Pars.SecondaryPicturePlayList;
            SecondaryFlags = Pars.SecondaryFlags;
        }
    }
}
