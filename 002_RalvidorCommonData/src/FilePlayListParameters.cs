/*
 * Describes where a presenter takes its media from. A mode chooses between a custom playlist, a
 * single custom file or a default file, and GetFileNameList and GetPlayList turn the current mode
 * into file names or playlist elements. Default files come from DefaultFileName or, failing that,
 * from a resting or training file under the static DefaultFileNamePath, which all instances share.
 * Validate creates the custom playlist of a given type when it is missing, and Clone deep-copies
 * it. Static helpers pick a search pattern per list type and turn it into file dialog filter text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>playlist settings of a presenter</summary>
    public class FilePlayListParameters : ICloneable
    {
        /// <summary>
        /// XmlSerializer does not write the enum directly; it round-trips through the __Mode string
        /// property below.
        /// </summary>
        [XmlIgnore]
        public PresenterPlayListCustomizationMode Mode;

        [XmlAttribute(AttributeName = "CustomFileName")]
        public string CustomFileName;

        [XmlAttribute(AttributeName = "DefaultFileName")]
        public string DefaultFileName;

        [XmlAttribute(AttributeName = "LibraryFileName")]
        public string LibraryItemFileName;

        /// <summary>folder of the default audio files</summary>
        public static string DefaultFileNamePath;

        /// <summary>
        /// XmlSerializer does not write this field. Validate creates it when missing, and Clone
        /// gives each copy its own instance.
        /// </summary>
        [XmlIgnore]
        public Ralvidor.CommonData.PlayList.FilePlayList CustomPlayList_;

        /// <summary>
        /// The patterns are semicolon-separated lists, the form that GetFileFilter splits.
        /// </summary>
        public const string AudioFileSearchPatternDefault = "*.wav;*.aiff;*.mp3;*.aac;*.flac";

        public const string PictureFileSearchPatternDefault = "*.png;*.jpg;*.bmp";

        public const string VideoFileSearchPatternDefault = "*.avi;*.mkv;*.mp4;*.mpg;*.mpeg";

        [XmlAttribute(AttributeName = "Active")]
        public bool Active = true;

        public FilePlayListParameters()
        {
        }

        /// <summary>mode as hex string for serialization</summary>
        [XmlAttribute(AttributeName = "Mode")]
        public string __Mode
        {
            get
            {
                // Writes the enum's numeric value as text in base 16, using CommonProc.DWORDToStr.
                return CommonProc.DWORDToStr((uint)Mode, 16u);
            }
            set
            {
                // Parses the base-16 text back with CommonProc.StrToDWORD and casts the result to
                // the mode enum.
                Mode = (PresenterPlayListCustomizationMode)CommonProc.StrToDWORD(value, 16u);
            }
        }

        /// <summary>default file for training or resting</summary>
        /// <param name="RestingMode"></param>
        /// <returns></returns>
        public string GetDefaultFileName(bool RestingMode)
        {
            // An explicit DefaultFileName takes precedence over the shared folder.
            if (!string.IsNullOrEmpty(DefaultFileName))
            {
                return DefaultFileName;
            }

            // With neither value set, the method returns "". In DefaultFile mode that gives a
            // one-element list holding an empty name.
            if (!string.IsNullOrEmpty(DefaultFileNamePath))
            {
                // For example, with DefaultFileNamePath "Media" and RestingMode true, Path.Combine
                // yields Media\BFB_resting.mp3 on Windows.
                if (RestingMode)
                {
                    string restingFile = "BFB_resting.mp3";
                    return Path.Combine(DefaultFileNamePath, restingFile);
                }

                string trainingFile = "BFB_traning.mp3";
                return Path.Combine(DefaultFileNamePath, trainingFile);
            }

            return "";
        }

        /// <summary>type of the custom playlist</summary>
        public Ralvidor.CommonData.PlayList.PlayListType PlayListType
        {
            get
            {
                // Reports Unknown until Validate or an assignment supplies a custom playlist.
                if (CustomPlayList_ != null)
                {
                    return CustomPlayList_.ListType;
                }

                return Ralvidor.CommonData.PlayList.PlayListType.Unknown;
            }
        }

        /// <summary>file names according to the mode</summary>
        /// <param name="RestingMode"></param>
        /// <returns></returns>
        public List<string> GetFileNameList(bool RestingMode)
        {
            // CustomList without a playlist returns null. Modes not tested here, such as Disabled
            // or CustomColor, also fall through to null at the end.
            if (Mode == PresenterPlayListCustomizationMode.CustomList)
            {
                if (CustomPlayList_ != null)
                {
                    return CustomPlayList_.GetFileNameList();
                }

                return null;
            }

            if (Mode == PresenterPlayListCustomizationMode.CustomFile)
            {
                // Wraps CustomFileName as it is, without any check.
                return new List<string>() { CustomFileName };
            }

            if (Mode == PresenterPlayListCustomizationMode.DefaultFile)
            {
                return new List<string>() { GetDefaultFileName(RestingMode) };
            }

            return null;
        }

        /// <summary>playlist elements according to the mode</summary>
        /// <param name="RestingMode"></param>
        /// <returns></returns>
        public List<Ralvidor.CommonData.PlayList.FilePlayListElement> GetPlayList(bool RestingMode)
        {
            // Unlike GetFileNameList, CustomList mode here returns an empty list instead of null
            // when no playlist exists. The entries are filtered to checked ones that have a file
            // name, and the returned elements are the playlist's own objects, not copies.
            if (Mode == PresenterPlayListCustomizationMode.CustomList)
            {
                List<Ralvidor.CommonData.PlayList.FilePlayListElement> elements = new List<Ralvidor.CommonData.PlayList.FilePlayListElement>();

                if (CustomPlayList_ != null && CustomPlayList_.Entries != null)
                {
                    for (int i = 0; i < CustomPlayList_.Entries.Count; i++)
                    {
                        Ralvidor.CommonData.PlayList.FilePlayListElement element = CustomPlayList_.Entries[i];
                        if (element.Checked && !string.IsNullOrEmpty(element.FullFileName))
                        {
                            elements.Add(element);
                        }
                    }
                }

                return elements;
            }

            if (Mode == PresenterPlayListCustomizationMode.CustomFile)
            {
                // A new element is built on every call, so changes to it do not reach these
                // settings.
                return new List<Ralvidor.CommonData.PlayList.FilePlayListElement>() { new Ralvidor.CommonData.PlayList.FilePlayListElement(CustomFileName) };
            }

            if (Mode == PresenterPlayListCustomizationMode.DefaultFile)
            {
                return new List<Ralvidor.CommonData.PlayList.FilePlayListElement>() { new Ralvidor.CommonData.PlayList.FilePlayListElement(GetDefaultFileName(RestingMode)) };
            }

            // Any other mode yields null, so callers must handle a null result.
            return null;
        }

        /// <summary>create the custom playlist if missing</summary>
        /// <param name="ListType"></param>
        /// <returns>true if changed</returns>
        public bool Validate(Ralvidor.CommonData.PlayList.PlayListType ListType)
        {
            // Returns true only when it creates the playlist, which callers use to flag a change.
            // An existing playlist keeps its type even if ListType differs.
            if (CustomPlayList_ == null)
            {
                CustomPlayList_ = new Ralvidor.CommonData.PlayList.FilePlayList(ListType);
                return true;
            }

            return false;
        }

        /// <summary>deep copy</summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies Mode, the file name strings and Active. Only the playlist
            // object needs its own copy.
            FilePlayListParameters parameters = MemberwiseClone() as FilePlayListParameters;

            if (CustomPlayList_ != null)
            {
                parameters.CustomPlayList_ = CustomPlayList_.Clone() as Ralvidor.CommonData.PlayList.FilePlayList;
            }
            else
            {
                parameters.CustomPlayList_ = null;
            }

            return parameters;
        }

        /// <summary>debug helper</summary>
        /// <returns></returns>
        public override string ToString()
        {
            // DefaultFileName prints as NULL when unset, while a null CustomFileName simply prints
            // as nothing.
            return "FLPars.  Custom: " + CustomFileName + " Default: " + (DefaultFileName ?? "NULL");
        }

        /// <summary>search pattern for the list type</summary>
        /// <param name="ListType"></param>
        /// <returns></returns>
        public static string GetSearchPattern(Ralvidor.CommonData.PlayList.PlayListType ListType)
        {
            // Any other type, including Unknown, falls back to "*.*".
            switch (ListType)
            {
                case Ralvidor.CommonData.PlayList.PlayListType.Picture:
                    return PictureFileSearchPatternDefault;
                case Ralvidor.CommonData.PlayList.PlayListType.Audio:
                    return AudioFileSearchPatternDefault;
                case Ralvidor.CommonData.PlayList.PlayListType.Video:
                    return VideoFileSearchPatternDefault;
                default:
                    return "*.*";
            }
        }

        /// <summary>file dialog filter for the search pattern</summary>
        /// <param name="searchpattern"></param>
        /// <returns></returns>
        public static string GetFileFilter(string searchpattern)
        {
            // Example: "*.png;*.jpg" is split and joined again with ';', giving "
            // (*.png;*.jpg)|*.png;*.jpg". That is a label part in parentheses, then '|' and the
            // pattern part. Null or empty input yields "".
            if (!string.IsNullOrEmpty(searchpattern))
            {
                string[] patterns = searchpattern.Split(new char[] { ';' });
                StringBuilder builder = new StringBuilder();

                foreach (string pattern in patterns)
                {
                    if (builder.Length != 0)
                    {
                        builder.Append(";");
                    }

                    builder.Append(pattern);
                }

                return string.Format(" ({0})|{0}", builder.ToString());
            }

            return "";
        }
    }
}
