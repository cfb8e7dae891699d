/*
 * Defines the root of the presenter settings hierarchy and the first file-list level. Validate is
 * the shared entry point: the base version calls SetMandatory, which subclasses override to set
 * fixed flags, and PresenterParametersFileList1 then uses those Flags to create or drop its
 * picture and audio playlist settings and reports whether anything changed. XmlInclude names the
 * derived settings types so XmlSerializer can handle them through a base reference. Clone starts
 * from MemberwiseClone, and PresenterParametersFileList1 replaces its playlist references with
 * deep copies.
 */
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>Base class for all presenter settings object </summary>
    [XmlType("PresenterParamsBase")]
    [XmlInclude(typeof(PresenterParametersBase))]
    [XmlInclude(typeof(PresenterParametersFileList1))]
    [XmlInclude(typeof(PresenterParametersFileList2))]
    [XmlInclude(typeof(PresenterParametersCommon))]
    [XmlInclude(typeof(PresenterParametersMediaSwitcher))]
    [XmlInclude(typeof(PresenterParametersSlideShow))]
    [XmlInclude(typeof(PresenterParametersAudio))]
    [XmlInclude(typeof(PresenterParametersAudioWithBar))]
    [XmlInclude(typeof(PresenterParametersBar))]
    [XmlInclude(typeof(PresenterParametersGame))]
    [XmlInclude(typeof(PresenterParametersVideoPlayer))]
    [XmlInclude(typeof(PresenterParametersScreenFader))]
    public class PresenterParametersBase : System.ICloneable
    {
        public PresenterParametersBase()
        {
        }

        /// <summary> mandatory parameters; not visible from the GUI </summary>
        /// <param name="PType"></param>
        protected virtual void SetMandatory(BioFeedbackPresenterType PType)
        {
        }

        /// <summary>Default parameters</summary>
        /// <param name="PType"></param>
        public virtual void SetDefaults(BioFeedbackPresenterType PType)
        {
        }

        /// <summary>
        /// Validation, not related to checkboxes
        /// No important defaults
        /// </summary>
        /// <param name="PType"></param>
        /// <returns></returns>
        public virtual bool Validate(BioFeedbackPresenterType PType)
        {
            // SetMandatory runs on every validation, so fixed values overwrite whatever was loaded
            // from XML. The base class has nothing to report, so it returns false.
            SetMandatory(PType);

            return false;
        }

        public virtual object Clone()
        {
            // A shallow copy; subclasses that hold reference-type settings replace those
            // references themselves.
            object presenterParameters = MemberwiseClone();
            return presenterParameters;
        }
    }

    /// <summary>
    /// presentation with file selector; picture and audio enabled
    /// </summary>
    [XmlType("ParamsFileList1")]
    public class PresenterParametersFileList1 : PresenterParametersBase, IFilePlayListSupported1
    {
        /// <summary>
        /// Backing fields are used so that Validate can pass them by ref and replace or clear them.
        /// </summary>
        private FilePlayListParameters _PicturePlayList;
        private FilePlayListParameters _AudioPlayList;

        /// <summary>settings flags</summary>
        [XmlIgnore]
        public PresenterSettingsFlags Flags
        {
            // Not loaded from XML. SetMandatory recomputes it during Validate, so it is only
            // meaningful after validation.
            get;
            protected set;
        }

        public FilePlayListParameters PicturePlayList
        {
            get
            {
                return _PicturePlayList;
            }
            set
            {
                _PicturePlayList = value;
            }
        }

        public FilePlayListParameters AudioPlayList
        {
            get
            {
                return _AudioPlayList;
            }
            set
            {
                _AudioPlayList = value;
            }
        }

        /// <summary>Validation</summary>
        /// <param name="PType"></param>
        /// <param name="audioPlayList"></param>
        /// <param name="enabled"></param>
        /// <param name="Primary"></param>
        /// <returns></returns>
        protected virtual bool ValidateAudioFilePlayList(BioFeedbackPresenterType PType, ref FilePlayListParameters audioPlayList, bool enabled, bool Primary)
        {
            bool res = false;
            // When enabled, the playlist settings are made to exist; when disabled, they are
            // removed. True is returned for a creation, for a custom playlist created by
            // FilePlayListParameters.Validate, or for a removal.
            if (enabled)
            {
                if (audioPlayList == null)
                {
                    audioPlayList = new FilePlayListParameters();
                    // New audio settings start in DefaultFile mode.
                    audioPlayList.Mode = PresenterPlayListCustomizationMode.DefaultFile;
                    audioPlayList.CustomFileName = null;
                    res = true;
                }

                Ralvidor.CommonData.PlayList.PlayListType type = Ralvidor.CommonData.PlayList.PlayListType.Audio;

                // Ensures a custom playlist of type Audio exists; an existing one keeps its type.
                if (audioPlayList.Validate(type))
                {
                    res = true;
                }
            }
            else
            {
                if (audioPlayList != null)
                {
                    // Disabling discards any existing settings, so re-enabling starts again from
                    // defaults.
                    audioPlayList = null;
                    res = true;
                }
            }

            return res;
        }

        /// <summary>Validation</summary>
        /// <param name="PType"></param>
        /// <param name="picturePlayList"></param>
        /// <param name="enabled"></param>
        /// <param name="Primary"></param>
        /// <returns></returns>
        protected virtual bool ValidatePictureFilePlayList(BioFeedbackPresenterType PType, ref FilePlayListParameters picturePlayList, bool enabled, bool Primary)
        {
            bool res = false;
            if (enabled)
            {
                if (picturePlayList == null)
                {
                    picturePlayList = new FilePlayListParameters();
                    // New picture settings start in CustomColor mode.
                    picturePlayList.Mode = PresenterPlayListCustomizationMode.CustomColor;
                    picturePlayList.CustomFileName = null;
                    res = true;
                }

                Ralvidor.CommonData.PlayList.PlayListType type = Ralvidor.CommonData.PlayList.PlayListType.Picture;

                // Only the primary list of a video player uses the Video type. For example,
                // VideoPlayer with Primary true gives Video, and with Primary false gives Picture.
                if (Primary && PType == BioFeedbackPresenterType.VideoPlayer)
                {
                    type = Ralvidor.CommonData.PlayList.PlayListType.Video;
                }

                if (picturePlayList.Validate(type))
                {
                    res = true;
                }
            }
            else
            {
                if (picturePlayList != null)
                {
                    picturePlayList = null;
                    res = true;
                }
            }

            return res;
        }

        protected override void SetMandatory(BioFeedbackPresenterType PType)
        {
            // With no flags, both playlists count as disabled, so Validate removes them unless a
            // subclass sets flags.
            Flags = PresenterSettingsFlags.None;
        }

        /// <summary>Validation, not related to checkboxes</summary>
        /// <param name="PType"></param>
        /// <returns></returns>
        public override bool Validate(BioFeedbackPresenterType PType)
        {
            // Runs SetMandatory first so that Flags is current before the playlists are checked.
            base.Validate(PType);

            // The picture result is stored first, so both validations always run; audio is called
            // first in the condition, so the || cannot skip it.
            bool backgroundChanged = ValidatePictureFilePlayList(PType, ref _PicturePlayList, Flags.PictureEnabled(), true);

            if (ValidateAudioFilePlayList(PType, ref _AudioPlayList, Flags.AudioEnabled(), true) || backgroundChanged)
            {
                return true;
            }

            return false;
        }

        /// <summary>clone</summary>
        /// <returns></returns>
        public override object Clone() //virtual
        {
            PresenterParametersFileList1 playerParameters = base.Clone() as PresenterParametersFileList1;


            //
            //Check for null
            //

            if (PicturePlayList != null)
            {
                playerParameters.PicturePlayList = PicturePlayList.Clone() as FilePlayListParameters;
            }
            else
            {
                playerParameters.PicturePlayList = null;
            }

            if (AudioPlayList != null)
            {
                playerParameters.AudioPlayList = AudioPlayList.Clone() as FilePlayListParameters;
            }
            else
            {
                playerParameters.AudioPlayList = null;
            }
            return playerParameters;
        }

        /// <summary>debug helper</summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns an empty string.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            return result.ToString();
        }
    }
}
