/*
 * Adds a second picture playlist and a second audio playlist to the file-list presenter
 * parameters, each ruled by SecondaryFlags. SetDefaults turns both secondary playlists inactive,
 * Validate checks them against SecondaryFlags after the base checks, and Clone deep-copies them.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsFileList2")]
    public class PresenterParametersFileList2 : PresenterParametersFileList1, IFilePlayListSupported2
    {
        /// <summary>
        /// Not serialized. It is set to None here, and derived classes set it in their
        /// SetMandatory.
        /// </summary>
        [XmlIgnore]
        public PresenterSettingsFlags SecondaryFlags { get; protected set; }

        /// <summary>
        /// Kept as fields behind the properties because Validate passes them by ref, which
        /// properties cannot be.
        /// </summary>
        private FilePlayListParameters _PicturePlayList2;
        private FilePlayListParameters _AudioPlayList2;

        public PresenterParametersFileList2() : base()
        {
            SecondaryFlags = PresenterSettingsFlags.None;
        }

        public FilePlayListParameters SecondaryPicturePlayList
        {
            get { return _PicturePlayList2; }
            set { _PicturePlayList2 = value; }
        }

        public FilePlayListParameters SecondaryAudioPlayList
        {
            get { return _AudioPlayList2; }
            set { _AudioPlayList2 = value; }
        }

        public override void SetDefaults(BioFeedbackPresenterType PType)
        {
            base.SetDefaults(PType);
            if (SecondaryPicturePlayList != null)
                SecondaryPicturePlayList.Active = false;
            if (SecondaryAudioPlayList != null)
                SecondaryAudioPlayList.Active = false;
        }

        public override bool Validate(BioFeedbackPresenterType PType)
        {
            // All three checks run before their results are combined, so no playlist skips
            // validation when an earlier check already returned true; the method returns true if
            // any check did.
            bool x = base.Validate(PType);
            bool pic2 = ValidatePictureFilePlayList(PType
                , ref _PicturePlayList2, SecondaryFlags.PictureEnabled(), false);
            bool aud2 = ValidateAudioFilePlayList(PType
                , ref _AudioPlayList2, SecondaryFlags.AudioEnabled(), false);

            if (x || aud2 || pic2)
                return true;
            return false;
        }

        #region ICloneable Members
        public override object Clone()
        {
            // Each secondary playlist is cloned rather than shared, so edits to the copy's
            // playlists stay local; a null one stays null.
            PresenterParametersFileList2 obj = base.Clone() as PresenterParametersFileList2;
            if (_PicturePlayList2 != null)
                obj._PicturePlayList2 = _PicturePlayList2.Clone() as FilePlayListParameters;
            else
                obj._PicturePlayList2 = null;

            if (_AudioPlayList2 != null)
                obj._AudioPlayList2 = _AudioPlayList2.Clone() as FilePlayListParameters;
            else
                obj._AudioPlayList2 = null;
            return obj;
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            return sb.ToString();
        }
    }
}
