/*
 * Holds the settings of one export format and is stored as XML under the type name ParamsBase,
 * with the listed subclasses included so that a stored list round-trips. The typed constructor
 * records format and extension, then seeds the user-choosable values for that format. Validate
 * re-derives the capability flags, the "Allowed" fields marked XmlIgnore, so a freshly
 * deserialized object has them only after Validate runs. GetTarget reads those flags, so it
 * depends on Validate having run first. Subclasses override GetSimpleExportMode, SetDefaults and
 * Validate, and call back into base.Validate.
 */
using System;
using System.Xml.Serialization;
using Ralvidor.Extensions;
using CommonTools;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsBase")]
    [XmlInclude(typeof(ExportTypeParametersBase))]
    [XmlInclude(typeof(ExportTypeParametersBaseEx))]
    [XmlInclude(typeof(ExportTypeParametersBinary))]
    [XmlInclude(typeof(ExportTypeParametersBrainLoc))]
    [XmlInclude(typeof(ExportTypeParametersEDF))]
    [XmlInclude(typeof(ExportTypeParametersLoreta))]
    [XmlInclude(typeof(ExportTypeParametersSLoreta))]
    [XmlInclude(typeof(ExportTypeParametersTest))]
    [XmlInclude(typeof(ExportTypeParametersText))]
    [XmlInclude(typeof(ExportTypeParametersCSV))]
    [XmlInclude(typeof(ExportTypeParametersMDFX))]
    [XmlInclude(typeof(ExportTypeParametersVideo))]
    [XmlInclude(typeof(ExportTypeParametersWinEEG))]
    [XmlInclude(typeof(ExportTypeParametersWinHRV))]
    [XmlInclude(typeof(ExportTypeParametersDICOM))]
    public class ExportTypeParametersBase
    {
        // === Properties & Fields ===

        [XmlAttribute(AttributeName = "Type")]
        public ForeignDataFileType DataType;

        [XmlIgnore]
        public bool EnableCreateOwnFileName;

        /// <summary>
        /// The XmlAttribute names differ from the field names, so renaming a field keeps stored
        /// files readable but changing an AttributeName does not.
        /// </summary>
        [XmlAttribute(AttributeName = "Enabled")]
        public bool Enabled = true;

        /// <summary>
        /// Это различные параметры отображения данного типа экспорта
        /// </summary>
        private SimpleExportMode _Mode = SimpleExportMode.Auto;

        /// <summary>
        /// Возвращает DisplayMode в том случае если он не равен Auto.
        /// Если он равен Auto, то тип параметра используется для определая DisplayMode 
        /// для данного параметра
        /// </summary>
        public virtual SimpleExportMode GetSimpleExportMode()
        {
            // The field is private, unserialized and never assigned here, so the base class always
            // reports Auto. The subclasses replace this with a fixed flag set plus Input or View,
            // chosen by RawDataModeEnabled.
            return _Mode;
        }

        /// <summary>
        /// This stays null unless the typed constructor supplied an extension or the XML carried
        /// the Ext attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "Ext")]
        public string DefaultExtention = null;

        /// <summary>
        /// This is a saved user choice. Its permitted counterpart is RawDataAllowed, which is
        /// derived on every Validate.
        /// </summary>
        [XmlAttribute(AttributeName = "RawMode")]
        public bool RawDataModeEnabled = false;

        [XmlIgnore]
        public bool EventsEnabled = true;

        [XmlIgnore]
        public bool ImpedancesEnabled = true;

        [XmlIgnore]
        public bool AccelerometerEnabled = true;

        [XmlIgnore]
        public bool OccurrencesEnabled = true;

        /// <summary>
        /// This is the saved choice paired with the unsaved ArtifactsExcludeAllowed. The Allowed
        /// flag says whether the option may be offered at all.
        /// </summary>
        [XmlAttribute(AttributeName = "Artifacts")]
        public bool ArtifactsExcludeEnabled = true;


        /// <summary>
        /// Enabled/Allowed pairs follow one rule: Enabled is the saved user choice, and Allowed is
        /// recomputed from DataType by SetMandatoryAttributes and never stored.
        /// </summary>
        [XmlIgnore]
        public bool HidePrivateDataAllowed = true;

        [XmlAttribute(AttributeName = "HidePrivate")]
        public bool HidePrivateDataEnabled = false;


        [XmlIgnore]
        public bool OpenOnCompletionAllowed = true;

        [XmlAttribute(AttributeName = "OpenOnComplete")]
        public bool OpenOnCompletionEnabled = false;

        /// <summary>
        /// There is one target per application mode. SetTarget writes the slot for the current mode
        /// and GetTarget reads it. ExportTarget is tested as a bit set, so a slot may hold more
        /// than one target.
        /// </summary>
        [XmlAttribute(AttributeName = "TargetStd")]
        public ExportTarget TargetStandard;

        [XmlAttribute(AttributeName = "TargetDS")]
        public ExportTarget TargetDataStudio;

        [XmlAttribute(AttributeName = "Path")]
        public string Path;

        /// <summary>
        /// The XmlIgnore fields from here on are runtime state. They are lost on serialization and
        /// start from their initializers on every load.
        /// </summary>
        [XmlIgnore]
        public string LastUserFileName;

        [XmlIgnore]
        public string LastSourceFileName;

        [XmlIgnore]
        public string FullFileName;

        [XmlIgnore]
        public UserInteractionRequest UserRequest;

        [XmlIgnore]
        public long FileCreate_FreeDiskSpace_Bytes = 0;

        /// <summary>
        /// This is derived by SetMandatoryAttributes, with Single as the baseline. Some formats
        /// raise it to Multiple, BitChangeable or MandatoryScreen.
        /// </summary>
        [XmlIgnore]
        public IntervalSelectionPossibilities IntervalPossibilities;

        [XmlIgnore]
        public bool RawDataAllowed;

        [XmlIgnore]
        public bool ArtifactsExcludeAllowed = false;

        [XmlIgnore]
        public bool ExportToFileAllowed;

        [XmlIgnore]
        public bool ExportToDataBaseAllowed;

        [XmlIgnore]
        public bool AdvancedAllowed = false;

        [XmlIgnore]
        public bool ChannelSelectionAllowed = false;

        [XmlIgnore]
        public bool SamplingFrequencySelectionAllowed = false;

        // === Methods ===

        public ExportTypeParametersBase()
        {
            // Used by XmlSerializer and by the subclass parameterless constructors. It does not
            // run SetDefaultAttributes, so DataType keeps its default enum value until a subclass
            // sets it.
            return;
        }

        public ExportTypeParametersBase(ForeignDataFileType DataType, string DefaultExtention)
        {
            this.DataType = DataType;
            this.DefaultExtention = DefaultExtention;
            // Runs after DataType is assigned, because every per-format choice inside switches on
            // it.
            SetDefaultAttributes();
        }

        /// <summary>
        /// Выдает цель экспорта. 
        /// В том случае если сейчас указанная цель недопустима, выдает приоритетные цели по-умолчанию.
        /// </summary>
        public ExportTarget GetTarget(ExternalApplicationMode ExtAppMode)
        {
            // Example: standard mode, TargetStandard is Nowhere, file export allowed, so Target
            // becomes FileOnDisk and the result is FileOnDisk.
            ExportTarget Target = TargetStandard;
            if (ExtAppMode == ExternalApplicationMode.DataStudio)
                Target = TargetDataStudio;
            // The database target is offered only in DataStudio mode. Otherwise the file target is
            // used when it is allowed. If neither applies, Target stays Nowhere.
            if (Target == ExportTarget.Nowhere)
            {
                if ((ExportToDataBaseAllowed) && (ExtAppMode == ExternalApplicationMode.DataStudio))
                    Target = ExportTarget.AttachInDataBase;
                else if (ExportToFileAllowed)
                    Target = ExportTarget.FileOnDisk;
            }

            // When the stored value has both bits set, the file wins. A database target outside
            // DataStudio mode, or one that is not allowed, falls through to Nowhere.
            if ((ExportToFileAllowed) && ((Target & ExportTarget.FileOnDisk) > 0))
                return ExportTarget.FileOnDisk;
            else if ((ExtAppMode == ExternalApplicationMode.DataStudio) && (ExportToDataBaseAllowed) && ((Target & ExportTarget.AttachInDataBase) > 0))
                return ExportTarget.AttachInDataBase;
            else
                return ExportTarget.Nowhere;
        }

        /// <summary>
        /// The value is stored as given, without checking the Allowed flags. GetTarget filters it
        /// when read.
        /// </summary>
        public void SetTarget(ExportTarget target, ExternalApplicationMode ExtAppMode)
        {
            if (ExtAppMode == ExternalApplicationMode.DataStudio)
                TargetDataStudio = target;
            else
                TargetStandard = target;
        }

        /// <summary>
        /// Задает начальные значения
        /// </summary>
        private void SetDefaultAttributes()
        {
            // The common values are reset first, so every format starts from file output in
            // standard mode and database attachment in DataStudio mode. The switch then overrides
            // per format. A DataType outside the switch keeps these base values and its field
            // initializers.
            OpenOnCompletionEnabled = false;
            HidePrivateDataEnabled = false;
            TargetStandard = ExportTarget.FileOnDisk;
            TargetDataStudio = ExportTarget.AttachInDataBase;

            switch (DataType)
            {
                case ForeignDataFileType.Text:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = true;
                    // Text, CSV, Bin, Test and MDFX change the DataStudio slot to file output
                    // instead of database attachment.
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = null;
                    break;
                case ForeignDataFileType.CSV:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = true;
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = null;
                    break;
                case ForeignDataFileType.Bin:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = true;
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = null;
                    break;
                case ForeignDataFileType.WinEEG:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = false;
                    Path = null;
                    break;
                case ForeignDataFileType.WinHRV:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = false;
                    Path = null;
                    break;
                case ForeignDataFileType.Loreta:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = true;
                    // Loreta, sLoreta, Test, MDFX and Video get a preset directory. The other
                    // listed formats clear Path to null.
                    Path = "D:\\Loreta";
                    break;
                case ForeignDataFileType.sLoreta:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = true;
                    Path = "D:\\Loreta";
                    break;
                case ForeignDataFileType.EDF:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = true;
                    Path = null;
                    break;
                case ForeignDataFileType.BrainLoc:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = true;
                    Path = null;
                    break;
                case ForeignDataFileType.Test:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = true;
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = "D:\\OWN";
                    break;
                case ForeignDataFileType.MDFX:
                    RawDataModeEnabled = true;
                    ArtifactsExcludeEnabled = false;
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = "D:\\OWN";
                    break;
                case ForeignDataFileType.Video:
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = false;
                    TargetStandard = ExportTarget.FileOnDisk;
                    TargetDataStudio = ExportTarget.FileOnDisk;
                    Path = "D:\\Video";
                    break;
                case ForeignDataFileType.Dicom:
                    // Dicom leaves Path as it was, unlike every other listed format.
                    RawDataModeEnabled = false;
                    ArtifactsExcludeEnabled = false;
                    break;
            }
            return;
        }

        private void SetMandatoryAttributes()
        {
            // These flags are reset on each call, so repeated Validate calls give the same result.
            // The file, database, raw and artifact flags are not reset here and are set only
            // inside the switch.
            AdvancedAllowed = false;
            HidePrivateDataAllowed = true;
            OpenOnCompletionAllowed = true;
            IntervalPossibilities = IntervalSelectionPossibilities.Single;

            ChannelSelectionAllowed = false;
            SamplingFrequencySelectionAllowed = false;

            switch (DataType)
            {
                case ForeignDataFileType.Text:
                    RawDataAllowed = true;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    HidePrivateDataAllowed = true;
                    break;
                case ForeignDataFileType.CSV:
                    RawDataAllowed = true;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    // CSV, Bin, Loreta and sLoreta turn off the private-data option that the
                    // baseline allows.
                    HidePrivateDataAllowed = false;
                    break;
                case ForeignDataFileType.Bin:
                    RawDataAllowed = true;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    HidePrivateDataAllowed = false;
                    break;
                case ForeignDataFileType.WinEEG:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    break;
                case ForeignDataFileType.WinHRV:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    ChannelSelectionAllowed = true;
                    break;
                case ForeignDataFileType.Loreta:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = false;
                    HidePrivateDataAllowed = false;
                    break;
                case ForeignDataFileType.sLoreta:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = false;
                    HidePrivateDataAllowed = false;
                    break;
                case ForeignDataFileType.EDF:
                    RawDataAllowed = true;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    break;
                case ForeignDataFileType.BrainLoc:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    break;
                case ForeignDataFileType.Test:
                    RawDataAllowed = true;
                    ArtifactsExcludeAllowed = true;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    AdvancedAllowed = true;
                    ChannelSelectionAllowed = true;
                    SamplingFrequencySelectionAllowed = true;
                    // Only Test and Video allow selecting several intervals. MDFX uses
                    // BitChangeable and Dicom forces MandatoryScreen.
                    IntervalPossibilities = IntervalSelectionPossibilities.Multiple;
                    break;
                case ForeignDataFileType.MDFX:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = false;
                    AdvancedAllowed = false;
                    SamplingFrequencySelectionAllowed = true;
                    IntervalPossibilities = IntervalSelectionPossibilities.BitChangeable;
                    break;
                case ForeignDataFileType.Video:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    AdvancedAllowed = true;
                    IntervalPossibilities = IntervalSelectionPossibilities.Multiple;
                    break;
                case ForeignDataFileType.Dicom:
                    RawDataAllowed = false;
                    ArtifactsExcludeAllowed = false;
                    ExportToFileAllowed = true;
                    ExportToDataBaseAllowed = true;
                    AdvancedAllowed = true;
                    IntervalPossibilities = IntervalSelectionPossibilities.MandatoryScreen;
                    break;
            }
            return;
        }



        /// <summary>
        /// Производит над всеми атрибутами проверки на соответствие всем возможным значениям
        /// </summary>
        public virtual void Validate()
        {
            // Calling this is what makes the Allowed flags and IntervalPossibilities match
            // DataType. Overrides do their own corrections first and call this last.
            SetMandatoryAttributes();
            return;
        }



        // Устанавливает параметры по умолчанию
        public virtual void SetDefaults()
        {
            // The base has nothing to reset. Subclasses reset only their own extra fields here,
            // and the constructors shown do not call it.
            return;
        }


        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. Reference-typed fields, such as a subclass's
            // profile list, end up shared between the copy and the original.
            return (this.MemberwiseClone());
        }



        public override string ToString()
        {
            // The result is the format name followed by the path, for example "EDF no path" when
            // Path is null.
            var ss = new System.Text.StringBuilder();

            ss.Append($"{DataType} ");

            if (Path == null)
                ss.Append("no path");
            else
                ss.Append(Path);

            return (ss.ToString());
        }
    }
}
