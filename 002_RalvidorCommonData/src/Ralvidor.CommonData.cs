/*
 * Defines shared enumerations, event-handler delegate types and interfaces that other components
 * use to pass modes, states, error codes and identifiers to one another. Many enums pack several
 * fields into one integer. Single bits act as flags, named masks select groups of bits, and in
 * some bit ranges the value is a small number rather than a set of flags. Whether a member can be
 * tested with a bitwise AND therefore depends on the enum, and several members are aliases that
 * share another member's value. The interfaces declare contracts for matrix arithmetic over
 * DataMatrix<T>, publishing, UID access and play-list settings.
 */
using Ralvidor.CommonData.PresenterValueContainers;
using Ralvidor.Essentials;
using Ralvidor.Essentials.ConsoleAPI;
using System;
using System.ComponentModel;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Apart from None and the masks, each member is a single bit. FactorMask (0xF0) is
    /// DCFactor|AmplitudeFactor|Noise50_Factor|Noise60_Factor, and NoiseMask (0xCC) is
    /// Noise50_Amp|Noise60_Amp|Noise50_Factor|Noise60_Factor, so a noise factor bit matches both
    /// masks. CommonMask (0xFFF) spans DC through AmplitudeMax, and PulseMask (0xF000) holds
    /// PulseAuto. AmplitudeRawMax, Deviation, AvAmplitudeSqr, AvAmplitudeSin and ImpedanceDebug lie
    /// outside both.
    /// </summary>
    public enum DerivationPanelInfoValueMode : uint
    {
        None = 0u,
        DC = 1u,
        Impedance = 2u,
        Noise50_Amp = 4u,
        Noise60_Amp = 8u,
        DCFactor = 16u,
        AmplitudeFactor = 32u,
        Noise50_Factor = 64u,
        Noise60_Factor = 128u,
        FactorMask = 240u,
        NoiseMask = 204u,
        AmplitudeMax = 256u,
        AmplitudeRawMax = 262144u,
        Deviation = 2097152u,
        AvAmplitudeSqr = 16777216u,
        AvAmplitudeSin = 33554432u,
        ImpedanceDebug = 134217728u,
        PulseAuto = 4096u,
        CommonMask = 4095u,
        PulseMask = 61440u,
    }

    /// <summary>
    /// The low 16 bits (RedrawMask) request drawing and the high 16 bits (RestructureMask) request
    /// restructuring. Redraw (0x7FFF) sets every low bit except RecalculateInfoValues (0x8000),
    /// while RedrawEntire equals RedrawMask and includes that bit. For example, 0x10001 ANDed with
    /// RestructureMask gives Restructure, and ANDed with RedrawMask gives RedrawActiveZone.
    /// </summary>
    public enum DerivationsUpdateMode : uint
    {
        None = 0u,
        RedrawActiveZone = 1u,
        Redraw_InfoArea = 34u,
        RedrawRuler = 4u,
        RedrawCustomArea = 8u,
        RedrawSelectorsArea = 16u,
        RecalculateInfoValues = 32768u,
        RedrawInfoValuesOnly = 32800u,
        RedrawEntire = 65535u,
        Redraw = 32767u,
        Restructure = 65536u,
        RedrawMask = 65535u,
        RestructureMask = 4294901760u,
    }

    /// <summary>
    /// Quit through Cancelled take 0 to 5, Success is set to 8 and None follows as 9, so 6 and 7
    /// name no member and Enum.IsDefined is false for them.
    /// </summary>
    public enum DeviceInterchangeIOResult
    {
        Quit,
        Connect,
        OpenFile,
        Error,
        TryAgain,
        Cancelled,
        Success = 8,
        None
    }

    /// <summary>
    /// Every member except None and All is a single bit, and All (0xFFFF) contains each of them, so
    /// (All &amp; c) == c holds for every named category c.
    /// </summary>
    public enum DeviceSelectorCategories
    {
        None,
        EEG,
        BIOB,
        POLY = 4,
        Flash = 16,
        Audio = 32,
        Pulse = 64,
        Sensor = 128,
        All = 65535
    }

    public enum EDFFormatMode
    {
        Standard,
        Plus
    }

    public enum ElectrodeNameMode
    {
        None,
        Physical,
        PhysicalNumeric,
        Logical = 4
    }

    public enum EnvelopeMode : byte
    {
        None,
        Arbitary,
        IPP_IRR,
        Peaks,
        Average,
        FIR,
        FIREx,
        BW5,
        RMS,
        Min,
        Max
    }

    /// <summary>
    /// The high 16 bits group members and the low 16 bits distinguish them. EEG, AmbulatoryEEG,
    /// VideoEEG, ERP and CFM are 0x10001 to 0x10010, while PSG, REO and BFB are 0x20001, 0x30001
    /// and 0x40001. Universal (0x1FFFF) has high word 1 with every low bit set. Each member except
    /// None carries a two-letter Description code.
    /// </summary>
    public enum ExaminationMethodId : uint
    {
        [Description("")]
        None = 0u,
        [Description("es")]
        EEG = 65537u,
        [Description("ea")]
        AmbulatoryEEG = 65538u,
        [Description("ev")]
        VideoEEG = 65540u,
        [Description("ex")]
        ERP = 65544u,
        [Description("cm")]
        CFM = 65552u,
        [Description("ps")]
        PSG = 131073u,
        [Description("rs")]
        REO = 196609u,
        [Description("bs")]
        BFB = 262145u,
        [Description("un")]
        Universal = 131071u,
        [Description("uk")]
        Unknown = uint.MaxValue
    }

    public enum ExportTarget : byte
    {
        Nowhere,
        FileOnDisk,
        AttachInDataBase
    }

    /// <summary>
    /// FormulaOrBands (3) is Formula|Bands, and FormulaName (8) is a separate bit. Formulae, Names
    /// and PrefixTitle are the same constants as Formula, Bands and FormulaName, so one switch
    /// cannot have case labels for both names of a pair.
    /// </summary>
    public enum ExpressionArrayDescriptionMode : byte
    {
        None,
        Formula,
        Bands,
        FormulaOrBands,
        FormulaName = 8,
        /// <summary>
        /// Flag names used when building descriptions: formulae of expression bands, names of range
        /// bands, and the band set's name as a prefix.
        /// </summary>
        Formulae = Formula,
        Names = Bands,
        PrefixTitle = FormulaName
    }

    /// <summary>
    /// Every code has its low 16 bits clear. Bits 20 to 23 group the codes (1 brackets, 2 numbers,
    /// 5 identifiers, 6 variables, 0xE control, end and character codes), and bits 16 to 19 number
    /// them within the group, as in Nmb_TooBig = 0x260000. These are not flags: Br_NotOpened
    /// (0x110000) contains the bits of Br_NotClosed and NotLoaded, so compare codes for equality.
    /// </summary>
    public enum ExpressionCoreErrorCode : uint
    {
        OK = 0u,
        NotLoaded = 65536u,
        NotCompilled = 131072u,
        Empty = 262144u,
        Br_NotClosed = 1048576u,
        Br_NotOpened = 1114112u,
        Br_MisplacedClose = 1179648u,
        Br_MisplacedOpen = 1245184u,
        Nmb_Misplaced = 2162688u,
        Nmb_NoFirstOp = 2228224u,
        Nmb_Invalid = 2359296u,
        Nmb_MultipleDecimal = 2424832u,
        Nmb_TooBig = 2490368u,
        Nmb_DivNumberByZero = 2555904u,
        Nmb_DivZeroByZero = 2621440u,
        Ident_Misplaced = 5308416u,
        Ident_Invalid = 5505024u,
        Ident_NotFound = 5898240u,
        Var_WrongNaming = 6291456u,
        Var_Duplicate = 6356992u,
        Var_CrossRef = 6422528u,
        Var_SelfRef = 6488064u,
        Var_Ambiguity = 6553600u,
        Ctl_Misplaced_Equal = 14680064u,
        Ctl_Misplaced_Semi = 14745600u,
        Unexpected_End = 14811136u,
        Char_Invalid = 15663104u
    }

    /// <summary>
    /// Each member except Empty is a distinct bit, so a state can hold several at once. Because
    /// Empty is 0, it can only be detected by equality.
    /// </summary>
    public enum ExpressionState : uint
    {
        Empty = 0u,
        Loaded = 1u,
        Compiled = 2u,
        Solved = 4u,
        Fixed = 8u,
        Compiling = 0x1000u,
        Solving = 0x2000u,
        CrossReferenced = 0x10u,
        Restored = 0x20u,
        CheckingCrossReference = 0x4000u
    }

    /// <summary>
    /// Values 0 to 4 are plain numbers, not flags: NeoValenta (3) has the same bits as
    /// DataStudio|WebEEG, so modes cannot be combined with OR.
    /// </summary>
    public enum ExternalApplicationMode : uint
    {
        None = 0u,
        DataStudio = 1u,
        WebEEG = 2u,
        NeoValenta = 3u,
        EVoxSystem = 4u
    }

    public enum ExternalCoefficientsState
    {
        None,
        Unknown,
        OK,
        FileDoesNotExist,
        FileNoValues,
        FileNoValidValues,
        FileReadException
    }

    public delegate void ExternalContextEventHandler(object sender, ExternalContextEventArgs e);

    public enum ExternalContextMode
    {
        None,
        OccurrenceEdit,
        OccurrenceAssign,
        Range,
        ChannelParameters
    }

    public enum FFTWindowType
    {
        None,
        Square,
        Triangle,
        Hamming,
        Blackman,
        Hann,
        Kaiser
    }

    public enum ForeignDataFileType
    {
        Unknown,
        Empty,
        Text,
        CSV,
        Bin,
        WinEEG,
        WinHRV,
        SmartEEG,
        BrainLoc,
        Loreta,
        sLoreta,
        EDF,
        REC,
        MEF,
        MDFX,
        Test,
        Video,
        Dicom
    }

    public enum FormulaItemRole : byte
    {
        Undetermined,
        RangeTop,
        RangeBottom
    }

    /// <summary>
    /// Members take consecutive values from None (0) to ScenarioEntry (33) in declaration order, so
    /// inserting a member renumbers every later one.
    /// </summary>
    public enum GallerySelectorID
    {
        None,
        Sensitivity,
        LowPassFilter,
        HighPassFilter,
        NotchFilter,
        Speed,
        ElectrodeGroup,
        ProcBandSets,
        TrendBandSets,
        PairSets,
        Montage,
        ICAModes,
        GradientScale,
        PlotFillMode,
        Normalization,
        Chunks,
        SingleBand,
        SingleBandFrom,
        SingleBandTo,
        ProbeList,
        Probes,
        Labels,
        TrendTimeMode,
        TrendEdgeMode,
        DashboardLayouts,
        Firs,
        Plugins,
        FlashProgList,
        AudioProgList,
        ErpProgList,
        ScenarioList,
        FlashFreq,
        AudioPeriod,
        ScenarioEntry
    }

    public delegate object GetDynamicCurrentItem();

    public delegate string GetString(string ResourceID);

    /// <summary>
    /// ModeMask (0xFF) selects the mode bits. Page-availability bits sit at 0x100 to 0x800 and
    /// function-availability bits at 0x100000 to 0x800000. All sets every bit, so any capability
    /// test against All succeeds.
    /// </summary>
    public enum GlobalInterfaceCapabilities : uint
    {
        Nothing = 0u,
        BiofeedbackMode = 1u,
        ViewerMode = 4u,
        AmbulatoryMode = 8u,
        PSGMode = 16u,
        CFMMode = 32u,
        ModeMask = 0xFFu,
        ComponentsPageAvailable = 256u,
        TrendsPageAvailable = 512u,
        VideoPageAvailable = 1024u,
        AmbulatoryPageAvailable_ = 2048u,
        NavigationBarAvailable = 1048576u,
        TrendsFunctionAvailable = 2097152u,
        VideoFunctionAvailable = 4194304u,
        ConclusionFunctionAvailable = 8388608u,
        All = uint.MaxValue
    }

    public enum GlobalIntervalVisibilityState
    {
        Unchanged,
        ExpandAll,
        CollapseAll,
        TemporaryExpandAll,
        TemporaryCollapseAll,
        RestoreAll,
        ShowAll,
        HideAll
    }

    /// <summary>
    /// Below 0x10000 the members are single bits, but bits 20 to 23 hold a number: ImpedanceInfo
    /// through AmpTracking are 1 to 10 times 0x100000. MediaLayout (0x300000) therefore also tests
    /// true against ImpedanceInfo and SleepStages, and only (type &amp; 0xF00000) == MediaLayout
    /// identifies it. Label_ERP is ERP|Label, and Stim_ERP_Audial is ERP|0x30, which sets both
    /// Label and Stim.
    /// </summary>
    public enum GlobalOccurrenceType : uint
    {
        None = 0u,
        Info = 1u,
        DeviceInfo = 2u,
        Label = 16u,
        Stim = 32u,
        BioFeedBack = 64u,
        Error = 128u,
        Label_ERP = 0x10000010u,
        Stim_ERP_Visual = 0x10000020u,
        Stim_ERP_Audial = 0x10000030u,
        ERP = 0x10000000u,
        Probe = 256u,
        Epoch = 4096u,
        Artifact = 8192u,
        FilterZone = 16384u,
        Markers = 32768u,
        ImpedanceInfo = 1048576u,
        SleepStages = 2097152u,
        MediaLayout = 3145728u,
        VideoSync = 4194304u,
        HRVPeaks = 5242880u,
        ExternalEvents = 6291456u,
        BodyPos = 7340032u,
        Spikes = 8388608u,
        BFBEdge = 9437184u,
        AmpTracking = 10485760u,
        Screen = 536870912u
    }

    /// <summary>
    /// The masks split the value into fields. PlotsMask holds Charts and CombinedCharts, ToposMask
    /// holds Maps and LigaMaps, and TablesMask holds Tables. For example, Maps|Tables (0x1001000)
    /// gives Maps under ToposMask and 0 under PlotsMask.
    /// </summary>
    public enum GlobalProcessingViewMode : uint
    {
        Unknown = 0u,
        Charts = 1u,
        CombinedCharts = 2u,
        PlotsMask = 255u,
        Maps = 4096u,
        LigaMaps = 8192u,
        ToposMask = 0xFF000u,
        Tables = 0x1000000u,
        TablesMask = 0xF000000u
    }

    /// <summary>
    /// ChartsDistributedHistogramms (17) is ChartsDistributed|0x10, and DistributedMask equals
    /// ChartsDistributed, so a DistributedMask test matches both. MapsInterpolationMask (0x5000)
    /// excludes MapsLigature, while ToposMask (0xFF000) covers all three map modes. Tables
    /// (0x100000) lies above ToposMask.
    /// </summary>
    public enum GlobalSubViewMode
    {
        Unknown,
        ChartsDistributed = 1,
        ChartsHorizontal = 2,
        ChartsVertical = 4,
        ChartsUnified = 8,
        ChartsFill = 128,
        ChartsDistributedHistogramms = 17,
        DistributedMask = 1,
        ChartsMask = 255,
        MapsInterpolation = 4096,
        MapsLigature = 8192,
        MapsInterpolationFill = 16384,
        MapsInterpolationMask = 20480,
        ToposMask = 1044480,
        Tables = 1048576
    }

    /// <summary>
    /// PaletteUint, PaletteColor and PaletteImp are PaletteMask (0x10) plus 1, 2 or 4, so a
    /// PaletteMask test selects them and rejects Bitmap (8).
    /// </summary>
    public enum GradientDeployMode : byte
    {
        None,
        PaletteUint = 17,
        PaletteColor = 18,
        PaletteImp = 20,
        Bitmap = 8,
        PaletteMask = 16
    }

    public enum GradientScaleTypeFlag
    {
        None,
        Standard,
        Impedance
    }

    public delegate void HoverTimerEventHandler(object sender, HoverTimerEventArgs e);

    /// <summary>
    /// A paired member stores its first-named mode in the low nibble and its second in the next
    /// nibble. For example, FilteredAndExcluded is 0x42: 0x42 &amp; 0xF is Filtered (2), and (0x42
    /// &gt;&gt; 4) &amp; 0xF is Excluded (4). The order matters, as OriginalAndFiltered (0x21) and
    /// FilteredAndOriginal (0x12) show.
    /// </summary>
    public enum ICAMode : uint
    {
        None,
        Original = 1,
        Filtered = 2,
        Excluded = 4,
        Components = 8,
        OriginalAndFiltered = 0x21,
        OriginalAndExcluded = 0x41,
        FilteredAndOriginal = 0x12,
        FilteredAndExcluded = 0x42,
        ExcludedAndOriginal = 0x14,
        ExcludedAndFiltered = 0x24
    }

    public enum ICAOperation
    {
        ToggleSingle,
        ToggleAll,
        SwitchAllOn,
        SwitchAllOff
    }

    public delegate void ICAOperationEventHandler(object sender, ICAOperationEventArgs e);

    public interface IFilePlayListSupported1
    {
        FilePlayListParameters AudioPlayList { get; set; }

        FilePlayListParameters PicturePlayList { get; set; }

        PresenterSettingsFlags Flags { get; }
    }

    /// <summary>
    /// Extends the primary audio, picture and flags members with a secondary set of the same shape,
    /// so any implementer supplies both sets.
    /// </summary>
    public interface IFilePlayListSupported2 : IFilePlayListSupported1
    {
        FilePlayListParameters SecondaryAudioPlayList { get; set; }

        FilePlayListParameters SecondaryPicturePlayList { get; set; }

        PresenterSettingsFlags SecondaryFlags { get; }
    }

    public interface IGenericOperations<T>
    {
        DataMatrix<T> Add(DataMatrix<T> a, DataMatrix<T> b);

        DataMatrix<T> Add(DataMatrix<T> a, T c);

        DataMatrix<T> Add(T c, DataMatrix<T> b);

        /// <summary>
        /// The scalar overloads differ only in whether the scalar comes first or second, so
        /// argument order selects which method runs.
        /// </summary>
        DataMatrix<T> Substruct(DataMatrix<T> a, DataMatrix<T> b);

        DataMatrix<T> Substruct(T c, DataMatrix<T> a);

        DataMatrix<T> Substruct(DataMatrix<T> a, T c);

        DataMatrix<T> Multiply(DataMatrix<T> a, DataMatrix<T> b);

        DataMatrix<T> MultiplyElements(DataMatrix<T> a, DataMatrix<T> b);

        DataMatrix<T> MultiplyElements(DataMatrix<T> a, T c);

        DataMatrix<T> DivideElements(DataMatrix<T> a, T c);

        DataMatrix<T> Power(DataMatrix<T> m, T c);

        DataMatrix<T> PowerElements(DataMatrix<T> m, T c);

        DataMatrix<T> Invert(DataMatrix<T> m);

        DataMatrix<T> Transpose(DataMatrix<T> m);

        /// <summary>
        /// d is passed by ref, so an implementation may assign a new array to the caller's
        /// variable. Any other reference the caller keeps to the old array will not see that
        /// replacement.
        /// </summary>
        DataMatrix<T> EigenValueDecomposition(DataMatrix<T> m, ref T[] d);

        DataMatrix<T> Covariance(DataMatrix<T> m);

        /// <summary>
        /// The default of FirstTransposed is compiled into each call site, so changing it affects
        /// only callers that are rebuilt.
        /// </summary>
        DataMatrix<T> TransMultiply(DataMatrix<T> a, DataMatrix<T> b, bool FirstTransposed = true);

        T[] Diagonalize(DataMatrix<T> m);

        DataMatrix<T> Diagonalize(T[] d);

        T Determinant(DataMatrix<T> m);

        DataMatrix<T> Normalize(DataMatrix<T> m);

        DataMatrix<T> Orthogonalize(DataMatrix<T> m);

        T Sum(T[] a);

        T Norm(T[] m);

        T[] Norms(DataMatrix<T> m);

        void Write(string FileName, DataMatrix<T> m);

        /// <summary>
        /// m is not a ref parameter, so Read cannot make the caller's variable refer to a different
        /// matrix.
        /// </summary>
        void Read(string FileName, DataMatrix<T> m);
    };

    public interface IPublishable
    {
        RTFTitles GetRTFTitles();

        PublishDataFormat PublishTo(PublishDump Dump);

        PublishParametersType GetPublishParametersType();

        void PreProcess(PublishDump Dump);

        void PostProcess();
    }

    public interface IUIDProvider
    {
        UID GetUID();

        void SetUID(UID uid);
    }

    /// <summary>
    /// SomethingChangedMask (0xFF) covers the four change bits but not Terminate or Shutdown, so a
    /// command holding only Terminate gives 0 under it.
    /// </summary>
    public enum ImpedanceCommand : ushort
    {
        None = 0,
        ValuesChanged = 1,
        ThresholdChanged = 2,
        CriticalChanged = 4,
        RestrictionChanged = 8,
        SomethingChangedMask = 255,
        Terminate = 4096,
        Shutdown = 8192
    }

    /// <summary>
    /// RestrictionMask (0xFE) is every bit except CriticalOver, so it also matches Undetermined.
    /// For example, CriticalOver|Undetermined (0x11) gives 0x10 under the mask.
    /// </summary>
    public enum ImpedanceCriticalStates : byte
    {
        None = 0,
        CriticalOver = 1,
        SamplingFrequencyRestricted = 2,
        ElectrodeTypeRestricted = 4,
        RestrictionMask = 254,
        MasterRestricted = 8,
        Undetermined = 16
    }

    public delegate void ImpedanceEventHandler(object sender, ImpedanceEventArgs e);

    public enum ImpedanceOptionsChangeMode : byte
    {
        Nothing = 0,
        Scale = 1,
        Threshold = 2,
        NameMode = 0x40,
        All = byte.MaxValue
    }

    public delegate void ImpedanceOptionsChangedEventHandler(object sender, ImpedanceOptionsChangedEventArgs e);

    public enum ImpedanceStorageType
    {
        None,
        SingleOccurrence,
        MultipleOccurrences,
        Channel
    }

    /// <summary>
    /// All_Measures (0xF) contains Measures, Spectrum and Topo, and All_MeasuresAndBioFeedBack
    /// (0xFF) adds both BioFeedback bits. BosyPosition and the later panels start at 0x100 and
    /// belong to neither group.
    /// </summary>
    public enum InfoPanelType : uint
    {
        None = 0u,
        Measures = 2u,
        Spectrum = 4u,
        Topo = 8u,
        BioFeedbackControl = 16u,
        BioFeedbackView = 32u,
        All_Measures = 15u,
        All_MeasuresAndBioFeedBack = 255u,
        BosyPosition = 256u,
        PulseOxy = 512u,
        DashBoard = 1024u,
        EventList = 2048u
    }

    public delegate void InfoPanelUpdateEventHandler(object sender, InfoPanelUpdateEventArgs e);

    public delegate void InitInstanceEventHandler(object sender, InitInstanceEventArgs e);

    public enum IntervalEdge
    {
        Start,
        Stop
    }

    public enum IntervalMode
    {
        Active,
        FullCollapse,
        FullExpand
    }

    public enum IntervalSelectionMode
    {
        None,
        Screen,
        Markers,
        Entire
    }

    /// <summary>
    /// The Mandatory members are MandatoryMask (0x8000) plus 1, 2 or 3, so a MandatoryMask test
    /// tells whether the choice is mandatory. MandatoryEntire's low part, 3, also tests true for
    /// both Single and Multiple.
    /// </summary>
    public enum IntervalSelectionPossibilities : ushort
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        InTestOnly = 0x10,
        MandatoryInterval = 0x8001,
        MandatoryScreen = 0x8002,
        MandatoryEntire = 0x8003,
        MandatoryMask = 0x8000,
        BitChangeable = 0x20
    }

    /// <summary>
    /// BothVisible (3) is LeftVisible|RightVisible, and Expanded is the same value. Likewise,
    /// BothReservedExpanded (0x30000) is LeftReservedExpanded|RightReservedExpanded.
    /// </summary>
    public enum IntervalVisibilityState
    {
        Hidden,
        LeftVisible,
        RightVisible,
        BothVisible,
        Expanded = 3,
        Collapsed = 0x100,
        ForceExpanded = 0x200,
        ForceCollapsed = 0x400,
        LeftReservedExpanded = 0x10000,
        RightReservedExpanded = 0x20000,
        BothReservedExpanded = 0x30000
    }

    /// <summary>
    /// Parameters (0xFF) contains Name through ServiceID but not Contents (0x1000), so
    /// Parameters|Contents is needed to select both.
    /// </summary>
    public enum ItemCompareRules : short
    {
        Contents = 0x1000,
        Name = 1,
        FileName = 2,
        Thumbnail = 4,
        Flags = 8,
        ServiceID = 16,
        Parameters = 255
    }

    public enum KeyPermission
    {
        Export,
        Erp,
        MathLab,
        BrainMaster
    }

    public enum LabelInstallMode
    {
        ByTime,
        ByPlace,
        BySettings
    }

    /// <summary>
    /// Because None is -1, Free is 0, which is the default of an unassigned LabelLinkMode.
    /// </summary>
    public enum LabelLinkMode
    {
        None = -1,
        Free,
        Channel,
        Top,
        Bottom
    }

    public enum LanguageID
    {
        Unknown,
        [Description("Default")]
        Default,
        [Description("English")]
        English,
        [Description("Russian")]
        Russian,
        [Description("French")]
        French,
        [Description("German")]
        German,
        [Description("Spanish")]
        Spanish,
        [Description("Portuguese")]
        Portuguese,
        [Description("Polish")]
        Polish,
        [Description("Bulgarian")]
        Bulgarian,
        [Description("Ukrainian")]
        Ukrainian,
        [Description("Japaneese")]
        Japaneese,
        [Description("Chineese")]
        Chineese
    }

    /// <summary>
    /// The low byte (ValidMask) holds the joint kinds, and the higher bytes collect problem bits by
    /// group. Unknown and InvalidMask are both 0xFFFFFF00, which is every problem bit. For example,
    /// Bipolar|PrimaryNotRegistered (0x20002) gives 2 under ValidMask and 0x20000 under
    /// PrimaryProblemMask.
    /// </summary>
    public enum LeadJointType : uint
    {
        None = 0u,
        Monopolar = 1u,
        Bipolar = 2u,
        Multipolar = 4u,
        Exclusive = 8u,
        Service = 0x10u,
        ValidMask = 0xFFu,
        Unknown = 0xFFFFFF00u,
        CommonTypeCombinationInvalid = 0x100u,
        CommonDeviceMismatch = 0x200u,
        CommonCoincide = 0x400u,
        CommonNone = 0x800u,
        CommonReferentNotSelected = 0x1000u,
        CommonReferentNotSelected_1 = 0x2000u,
        CommonReferentNotSelected_2 = 0x4000u,
        CommonReferentNotSelectedMask = 0xF000u,
        CommonProblemMask = 0xFF00u,
        PrimaryAbsent = 0x10000u,
        PrimaryNotRegistered = 0x20000u,
        PrimaryInvalid = 0x40000u,
        PrimaryIsReferent = 0x80000u,
        PrimaryNotAssigned = 0x100000u,
        PrimaryProblemMask = 0xFF0000u,
        SecondaryAbsent = 0x1000000u,
        SecondaryNotRegistered = 0x2000000u,
        SecondaryInvalid = 0x4000000u,
        SecondaryNotAssigned = 0x8000000u,
        SecondaryProblemMask = 0xF000000u,
        ReferentChannelAbsent = 0x10000000u,
        ReferentChannelNotRegistered = 0x20000000u,
        ReferentInvalid = 0x40000000u,
        ReferentUnclassifiable = 0x80000000u,
        ReferentProblemMask = 0xF0000000u,
        InvalidMask = 0xFFFFFF00u
    }

    /// <summary>
    /// Every value is a multiple of 0x1000. SelectSleepStage1 to SelectSleepStage9 are 0x10000 plus
    /// the stage number times 0x1000 (stage 3 gives 0x13000), while SelectSleepStage0 takes the
    /// next step, 0x1A000, rather than 0x10000.
    /// </summary>
    public enum LibraryCommandID : uint
    {
        None = 0u,
        SelectMontage = 4096u,
        SelectOccurrence = 8192u,
        SelectFir = 12288u,
        SelectFlashProg = 16384u,
        SelectAudioProg = 20480u,
        SelectBand = 24576u,
        SelectGradient = 28672u,
        SelectConclusion = 32768u,
        SelectAverageMatrix = 36864u,
        SelectPlugIn = 40960u,
        SelectPairSet = 45056u,
        SelectScenario = 49152u,
        SelectPresenter = 53248u,
        SelectPlayList = 57344u,
        SelectSleepStage1 = 69632u,
        SelectSleepStage2 = 73728u,
        SelectSleepStage3 = 77824u,
        SelectSleepStage4 = 81920u,
        SelectSleepStage5 = 86016u,
        SelectSleepStage6 = 90112u,
        SelectSleepStage7 = 94208u,
        SelectSleepStage8 = 98304u,
        SelectSleepStage9 = 102400u,
        SelectSleepStage0 = 106496u
    }

    public enum LibraryItemStatus
    {
        Unchanged,
        DoesNotMatter = 1,
        Modified = 10
    }

    /// <summary>
    /// The sign carries the direction: negating (int)ForwardArrow gives BackwardArrow, and None
    /// stays 0 under negation.
    /// </summary>
    public enum LigatureDrawStyle
    {
        None,
        ForwardArrow = 1,
        BackwardArrow = -1
    }

    /// <summary>
    /// The high 16 bits group the measures. In group 5, each Value member is its matching Time
    /// member plus 0x10, as with NearestExtrValue (0x50013) and NearestExtrTime (0x50003).
    /// </summary>
    public enum MeasureID : uint
    {
        None = 0u,
        LeftValue = 1u,
        RightValue = 2u,
        DiffValue = 3u,
        SamplingFreq = 5u,
        Count = 65537u,
        Sum = 65538u,
        Min = 65539u,
        Max = 65540u,
        Zero = 65541u,
        Amp = 65542u,
        Mean = 65543u,
        AbsSum = 131074u,
        SqrSum = 131075u,
        StdDev = 131076u,
        ZeroCount = 262145u,
        FreqCount = 262146u,
        AverageFreq = 262147u,
        NearestForwardExtrTime = 327681u,
        NearestBackwardExtrTime = 327682u,
        NearestExtrTime = 327683u,
        ExtrTime = 327684u,
        NearestForwardExtrValue = 327697u,
        NearestBackwardExtrValue = 327698u,
        NearestExtrValue = 327699u,
        ExtrValue = 327700u,
        CrossBackwardTime = 393232u,
        CrossForwardTime = 393233u,
        CrossDiffTime = 393234u,
        DominationFreq = 393248u,
        MaxExtAmp = 458768u,
        AvgExtAmp = 458769u,
        Indx = 458770u,
        Coeff = 1048577u
    }

    /// <summary>
    /// The scopes nest. ChannelAffected (0x101) is GainAffected|RangeAffected, FiltersAffected
    /// (0x113) adds 0x12 to it, and StructureAffected (0x117) adds 4 more. For example,
    /// FiltersAffected &amp; DataAffectedMask is 3, while GainAffected &amp; DataAffectedMask is 0.
    /// </summary>
    public enum MeasureUpdateScope : uint
    {
        NothingAffected = 0u,
        StructureAffected = 279u,
        FiltersAffected = 275u,
        ChannelAffected = 257u,
        RangeAffected = 1u,
        GainAffected = 256u,
        DataAffectedMask = 15u,
        All = uint.MaxValue
    }

    public delegate void MediaBroadcastEventHandler(object sender, MediaBroadcastEventArgs e);

    public enum MediaBroadcastMode
    {
        None,
        Move,
        MarkerMove,
        Start,
        Stop
    }

    public enum MediaDeviceDescriptionType
    {
        Unknown,
        CameraOnvif,
        CameraUSB,
        CameraDummy,
        Mic,
        File,
        Camera,
        Video
    }

    public enum MediaDeviceRole
    {
        None,
        Primary,
        Secondary,
        Ambient,
        Disconnected
    }

    public enum MediaProcessOperation : byte
    {
        Markers = 1,
        Epochs = 2,
        TargetMask = 15,
        CutIn = 16,
        CutOut = 32,
        OperationMask = 15
    }

    /// <summary>
    /// AudioSterio (0x23) equals AudioMonoLeft|AudioMonoRight (0x21|0x22).
    /// </summary>
    public enum MediaSegmentType : ushort
    {
        Unknown = 0,
        Temporary = 1,
        VideoAVI = 20,
        VideoMKV = 21,
        VideoMOV = 22,
        VideoMP4 = 23,
        AudioMonoLeft = 33,
        AudioMonoRight = 34,
        AudioSterio = 35
    }

    public enum NavigationBarMode : ushort
    {
        Unknown = 0,
        Full = 0xFFFF,
        OccurrencesOnly = 48
    }

    public enum NotchModeInterfaceSelection
    {
        Undefined,
        _50Hz,
        _60Hz,
        Both
    }

    /// <summary>
    /// Horizontal is ForegroundMask|TextMask, Vertical adds VerticalMask, and Stripe is
    /// ForegroundMask|VerticalMask|StripeMask. UndergroundMask_Vertical (0x3110) is
    /// Vertical|UndergroundMask, so it still tests true against ForegroundMask.
    /// </summary>
    public enum OccurrenceDisplayStyle
    {
        Horizontal = 0x1010,
        Vertical = 0x1110,
        Stripe = 0x1120,
        TextMask = 0x10,
        StripeMask = 0x20,
        VerticalMask = 0x100,
        ForegroundMask = 0x1000,
        UndergroundMask = 0x2000,
        UndergroundMask_Vertical = 0x3110
    }

    public enum OccurrenceOperationCode
    {
        None,
        Remove,
        Edit
    }

    public delegate void OccurrenceOperationEventHandler(object sender, OccurrenceOperationEventArgs e);

    /// <summary>
    /// Because Deleted is 0, status &amp; Deleted is always 0, and Deleted can only be detected by
    /// equality.
    /// </summary>
    public enum OccurrenceStatus
    {
        Deleted = 0,
        Excluded = 0x10,
        Hidden = 0x20,
        Visible = 1
    }

    public enum OccurrenceTemplateSource
    {
        Unknown,
        MainMenu,
        NaviBar,
        ShortCut,
        BiofeedbackManager
    }

    /// <summary>
    /// The operator, bracket, comma, splitter and equal codes equal the character codes of their
    /// symbols, so (char)OP_ADD is '+' and (char)OP_SPLITTER is ';'.
    /// </summary>
    public enum OperationCode
    {
        IDENT = 128,
        VAR = 129,
        NOP = 0,
        CODE_NUMBER = 1,
        BR_OPEN = 40,
        BR_CLOSE = 41,
        OP_ADD = 43,
        OP_SUB = 45,
        OP_MUL = 42,
        OP_DIV = 47,
        OP_SPLITTER = 59,
        OP_EQUAL = 61,
        COMMA = 44,
        CODE_END = byte.MaxValue,
        CODE_NOP = NOP,
        /// <summary>
        /// Above 127 like IDENT and VAR.
        /// </summary>
        CODE_FUNCTION = 130
    }

    /// <summary>
    /// Members without an explicit value continue from the one before. NOP to SKIP take 0 to 6,
    /// GOSUB and RETURN follow GOTO as 22 and 23, and TEXT is given 7 explicitly.
    /// </summary>
    public enum OperatorCode
    {
        Invalid = -1,
        NOP,
        CAPTION,
        NOTICE,
        HEADER,
        FOOTER,
        OPTION,
        SKIP,
        GOTO = 21,
        GOSUB,
        RETURN,
        TEXT = 7
    }

    public delegate void ParametricEventHandler(object sender, ParametricEventArgs e);

    public enum PatInfoID : uint
    {
        Unknown = 0u,
        Name = 1u,
        DOB = 2u,
        Gender = 3u,
        Code = 4u,
        Address = 5u,
        Phone = 6u,
        Job = 7u,
        Passport = 8u,
        Direction = 9u,
        DeceaseHistory = 10u,
        Profession = 11u,
        Reserved = 12u,
        ExamName = 13u,
        ExamDate = 14u,
        ExamTime = 15u,
        Age = 16u,
        Diagnose = 17u,
        PrimDiagnose = 18u,
        Comment = 19u,
        Doctor = 20u,
        Height = 21u,
        Weight = 22u,
        Coeff = 23u,
        Edist = 24u,
        SPressure = 25u,
        DPressure = 26u,
        Blood = 27u,
        FileLocation = 4096u
    }

    /// <summary>
    /// No value here equals a PatInfoID value, so both kinds can share one uint key space.
    /// WebEEGCustomRangeStart and WebEEGCustomRangeStop bound the span 0x10000 to 0x1FFFF.
    /// </summary>
    public enum PatInfoIDEx : uint
    {
        PatientID = 257u,
        ExaminationID = 513u,
        ExaminationState = 514u,
        ExaminationDescription = 515u,
        DeviceID = 260u,
        DiseaseHistoryText = 258u,
        SamplingFrequency = 271u,
        PatientName_First = 769u,
        PatientName_Second = 770u,
        PatientName_Surname = 771u,
        ExaminationGUID = 3840u,
        StampPictureFileMame = 4097u,
        DoctorSignaturePictureFileName = 4098u,
        ExpertDoctorName = 4099u,
        OrganizationName = 4100u,
        ResultConclusionPDFFileName = 4112u,
        ResultConclusionDOCFileName = 4113u,
        AlternateMediaPath = 4128u,
        ProcessId = 4101u,
        WebEEGCustomRangeStart = 65536u,
        WebEEGCustomRangeStop = 131071u,
        AgeFormat = 4102u,
        AgeFormatEx = 4103u,
        DateFormat = 4104u
    }

    public enum PlacementMode
    {
        TOP_BOTTOM,
        LEFT_RIGHT
    }

    /// <summary>
    /// PlotRedrawEntire (0xFF) sets the whole low byte, and PlotStructureMask holds the three
    /// Recreate and Recalculate bits. SetPosition and UpdateTelescope are outside every mask.
    /// </summary>
    public enum PlotViewUpdateMode : uint
    {
        None = 0u,
        RedrawPlot = 1u,
        RedrawPlotStatic = 2u,
        RedrawPlotStaticClear = 4u,
        RedrawPlotMask = 0xFu,
        PlotRedrawEntire = 0xFFu,
        RecreateCompoundOverride = 0x10000u,
        RecreateRenderObjects = 0x20000u,
        RecalculateOffsets = 0x40000u,
        PlotStructureMask = 0xFF0000u,
        UpdateTelescope = 0x20000000u,
        SetPosition = 0x10000000u
    }

    /// <summary>
    /// MarkersOrEntire (0x110000) is Markers|Entire, so it tests true against either.
    /// </summary>
    public enum PlugInIntervalMode : uint
    {
        None = 0u,
        Markers = 65536u,
        Entire = 1048576u,
        AskUser = 268435456u,
        Epoches = 2097152u,
        MarkersOrEntire = 1114112u
    }

    /// <summary>
    /// FILE_MASK (0xFF0) holds a file-type number, not flags. EDF_FILE (0x30) shares bits with
    /// MDFX_FILE and WINEEG_FILE, so compare values for equality after masking. UKNOWN,
    /// APP_ROOT_PATH and APP_DATA_PATH each give 0 under FILE_MASK.
    /// </summary>
    public enum PlugInParameterType : uint
    {
        UKNOWN = 1u,
        MDFX_FILE = 16u,
        WINEEG_FILE = 32u,
        EDF_FILE = 48u,
        BRAINLOC_FILE = 64u,
        WINHRV_FILE = 80u,
        SLORETA_FILE = 96u,
        LORETA_FILE = 112u,
        TXT_FILE = 256u,
        BIN_FILE = 272u,
        CSV_FILE = 288u,
        FILE_MASK = 4080u,
        APP_ROOT_PATH = 8192u,
        APP_DATA_PATH = 12288u
    }

    public enum PlugInPermissions : uint
    {
        None = 0u,
        ActiveModifable = 1u,
        NameModifable = 2u,
        ExecutePathModifable = 4u,
        CommandLineModifable = 16u,
        IntervalModifable = 32u,
        ShortCutModifable = 64u,
        IconModifable = 128u,
        ArtifactInclusionModifable = 256u,
        DataTypeModifable = 512u,
        All = uint.MaxValue
    }

    /// <summary>
    /// ModuleMask (3) is InputModuleForbidden|ProcessModuleForbidden. Featured_Mask holds a number:
    /// BrainLocFeatured (0x30000) has the bits of both WinEEGFeatured and WinHRVFeatured.
    /// </summary>
    public enum PlugInRequirements : uint
    {
        None = 0u,
        InputModuleForbidden = 1u,
        ProcessModuleForbidden = 2u,
        ModuleMask = 3u,
        BrowseModeForbidden = 16u,
        InputModeForbidden = 32u,
        ReviewForbidden = 128u,
        Data = 256u,
        SelectedInterval = 512u,
        WinEEGFeatured = 65536u,
        WinHRVFeatured = 131072u,
        BrainLocFeatured = 196608u,
        LoretaFeatured = 262144u,
        Featured_Mask = 983040u
    }

    /// <summary>
    /// ModeMask takes the top byte. The low 24 bits carry a color, with red lowest, then green,
    /// then blue, as the Red, Green and Blue members show. For example, CustomColorYellow &amp;
    /// ModeMask is CustomColor and its low 24 bits are 0x00FFFF; CustomColorBlack equals
    /// CustomColor.
    /// </summary>
    public enum PresenterPlayListCustomizationMode : uint
    {
        Disabled = 0u,
        DefaultFile = 0x10000000u,
        CustomFile = 0x1000000u,
        CustomList = 0x2000000u,
        CustomColor = 0x8000000u,
        AddCustomList = 0x20000000u,
        CustomColorBlack = 0x8000000u,
        CustomColorWhite = 0x8FFFFFFu,
        CustomColorBlue = 0x8FF0000u,
        CustomColorGreen = 0x800FF00u,
        CustomColorRed = 0x80000FFu,
        CustomColorYellow = 0x800FFFFu,
        ModeMask = 0xFF000000u
    }
}
