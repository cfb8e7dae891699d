/*
 * Library entry describing one feedback presenter: its type, assembly, source configuration, an
 * optional thumbnail and its settings object. ValidateParameters creates a settings object
 * matching PType when none was loaded, validates it, applies defaults only to a newly created one,
 * and marks the library item Modified when anything changed. UpdateThumbnail and
 * UpdateDependentFiles both build the thumbnail path from GetFullPath plus Parameters.Thumbnail.
 * GetResourceFile looks for an XML file in a subfolder beside the source configuration, and Clone
 * deep-copies the settings through their own Clone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>library description of a feedback presenter</summary>
    [Serializable]
    public class PresenterDescription : LibraryItem
    {
        /// <summary>
        /// Selects which settings class ValidateParameters creates.
        /// </summary>
        [XmlAttribute(AttributeName = "PType")]
        public BioFeedbackPresenterType PType;

        [XmlElement(ElementName = "AssemblyFile")]
        public string AssemblyFile;

        [XmlAttribute(AttributeName = "ItemName")]
        public string ItemName;

        [XmlElement(ElementName = "SourceCfg")]
        public string SourceConfigurationFileName;

        /// <summary>thumbnail loaded from the library folder</summary>
        [XmlIgnore]
        public Image ExternalThumbnail;

        /// <summary>
        /// Serialized as an element. The XmlInclude list on PresenterParametersBase lets any of the
        /// derived settings types be stored here.
        /// </summary>
        public PresenterParametersBase PresenterParameters;

        /// <summary>active and allowed</summary>
        [XmlIgnore]
        public bool Available
        {
            get
            {
                // Combines the serialized Active flag with Allowed, which is not serialized and is
                // true by default.
                return Active && Allowed;
            }
        }

        /// <summary>load the thumbnail file and scale it to 32x32</summary>
        public void UpdateThumbnail()
        {
            // Cleared first, so a missing name, a missing file or a load error all leave no
            // thumbnail.
            ExternalThumbnail = null;

            if (string.IsNullOrEmpty(Parameters.Thumbnail))
            {
                return;
            }

            // The parts are joined by plain concatenation, not Path.Combine, so the path is only
            // correct when GetFullPath's result ends with a separator.
            string thumbnailPath = GetFullPath() + Parameters.Thumbnail;

            if (File.Exists(thumbnailPath))
            {
                try
                {
                    Image sourceImage = Image.FromFile(thumbnailPath);
                    if (sourceImage != null)
                    {
                        // An image of any other size, such as 64x48, is redrawn into a new 32x32
                        // bitmap without keeping its aspect ratio. An image that is already 32x32
                        // is cloned.
                        if (sourceImage.Width != 32 || sourceImage.Height != 32)
                        {
                            ExternalThumbnail = new Bitmap(32, 32);
                            using (Graphics graphics = Graphics.FromImage(ExternalThumbnail))
                            {
                                graphics.DrawImage(sourceImage, 0, 0, 32, 32);
                            }
                        }
                        else
                        {
                            // A clone is kept because sourceImage is disposed next. An image from
                            // Image.FromFile keeps its file locked until it is disposed.
                            ExternalThumbnail = sourceImage.Clone() as Image;
                        }

                        sourceImage.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Unreadable or unsupported image files are treated as having no thumbnail.
                    ExternalThumbnail = null;
                }
            }
        }

        /// <summary>add the thumbnail file to the dependent file list</summary>
        /// <param name="FileList"></param>
        public override void UpdateDependentFiles(List<string> FileList)
        {
            if (FileList == null)
            {
                return;
            }

            // A null list is ignored, and a thumbnail name without an extension is not added as a
            // dependent file.
            if (!string.IsNullOrEmpty(Parameters.Thumbnail) && !string.IsNullOrEmpty(Path.GetExtension(Parameters.Thumbnail)))
            {
                string thumbnailPath = GetFullPath() + Parameters.Thumbnail;
                FileList.Add(thumbnailPath);
            }
        }

        [XmlAttribute(AttributeName = "Active")]
        public bool Active = true;

        [XmlIgnore]
        public bool Allowed = true;

        [XmlElement(ElementName = "SourceCfgVersion")]
        public int SourceConfigurationVersion = -1;

        public PresenterDescription()
        {
        }

        /// <summary>create and validate presenter parameters</summary>
        public override void ValidateParameters()
        {
            base.ValidateParameters();

            // Tracked separately: modified sets the item status, while created decides whether
            // defaults are applied.
            bool modified = false;
            bool created = false;

            if (PresenterParameters == null)
            {
                // Game and ZukorGame share PresenterParametersGame, and Rest uses
                // PresenterParametersCommon. A type not listed leaves the settings null, yet the
                // item is still marked Modified.
                switch (PType)
                {
                    case BioFeedbackPresenterType.Bar:
                        PresenterParameters = new PresenterParametersBar();
                        break;
                    case BioFeedbackPresenterType.Audio:
                        PresenterParameters = new PresenterParametersAudio();
                        break;
                    case BioFeedbackPresenterType.AudioWithBar:
                        PresenterParameters = new PresenterParametersAudioWithBar();
                        break;
                    case BioFeedbackPresenterType.SlideShow:
                        PresenterParameters = new PresenterParametersSlideShow();
                        break;
                    case BioFeedbackPresenterType.ScreenFader:
                        PresenterParameters = new PresenterParametersScreenFader();
                        break;
                    case BioFeedbackPresenterType.Game:
                        PresenterParameters = new PresenterParametersGame();
                        break;
                    case BioFeedbackPresenterType.VideoPlayer:
                        PresenterParameters = new PresenterParametersVideoPlayer();
                        break;
                    case BioFeedbackPresenterType.ZukorGame:
                        PresenterParameters = new PresenterParametersGame();
                        break;
                    case BioFeedbackPresenterType.Rest:
                        PresenterParameters = new PresenterParametersCommon();
                        break;
                }

                modified = true;
                created = true;
            }

            // Validation runs before SetDefaults, so on creation the mandatory flags and the
            // playlist objects built during validation already exist when the defaults adjust
            // them.
            if (PresenterParameters != null && PresenterParameters.Validate(PType))
            {
                modified = true;
            }

            if (created && PresenterParameters != null)
            {
                PresenterParameters.SetDefaults(PType);
            }

            if (modified)
            {
                Parameters.Status = LibraryItemStatus.Modified;
            }
        }

        /// <summary>deep copy</summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The settings object is replaced below by its own clone, so the copy and the original
            // do not share it.
            PresenterDescription description = (PresenterDescription)base.Clone();

            if (PresenterParameters != null)
            {
                description.PresenterParameters = PresenterParameters.Clone() as PresenterParametersBase;
            }
            else
            {
                description.PresenterParameters = null;
            }

            return description;
        }

        /// <summary>resource file beside the source configuration, or null</summary>
        /// <returns></returns>
        public string GetResourceFile()
        {
            if (string.IsNullOrEmpty(SourceConfigurationFileName))
            {
                return null;
            }

            // Example: for a source configuration named Game.cfg with a CompactFileName of
            // Games\Game.cfg, the file sought is Game.xml in the Games subfolder of the
            // configuration's folder. Without a backslash in CompactFileName,
            // LanguageData.LibraryExtraFolderName is used as the subfolder.
            string folder = CommonProc.ExtractPath(SourceConfigurationFileName, true);
            string fileName = Path.ChangeExtension(Path.GetFileName(SourceConfigurationFileName), ".xml");
            string subFolder = LanguageData.LibraryExtraFolderName;
            string resourceFile;

            if (!string.IsNullOrEmpty(Parameters.CompactFileName))
            {
                string[] parts = Parameters.CompactFileName.Split(new char[] { '\\' });
                if (parts.Length > 1)
                {
                    subFolder = parts[0];
                }
            }

            resourceFile = Path.Combine(folder, CommonProc.IncludeSeparator(subFolder), fileName);

            // A path whose file does not exist is reported as null, so callers get either an
            // existing file or null.
            if (!string.IsNullOrEmpty(resourceFile) && !File.Exists(resourceFile))
            {
                resourceFile = null;
            }

            return resourceFile;
        }

        /// <summary>debug helper</summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Name " + Parameters.Name);
            builder.AppendLine("ISLoc " + Parameters.IsLocalized.ToString());
            return builder.ToString();
        }
    }
}
