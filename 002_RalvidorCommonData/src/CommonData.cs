/*
 * Declares shared enumerations and event delegate types. Many enums carry explicit values, several
 * of them bit flags whose members combine or alias one another, so a member's number matters more
 * than where it is declared.
 */
namespace Ralvidor.CommonData
{
    public enum DerivationPanelInfoType
    {
        Common = 0,
        Pulse = 0x0001,
    }

    public delegate void DateTimeChangedEventHandler(object sender, DateTimeChangedEventArgs e);

    /// <summary>
    /// Explicit numbers jump from 2 to 16, and each member keeps its value whatever order it is
    /// declared in.
    /// </summary>
    public enum AppearanceParameter : uint
    {
        GainWheel = 1,
        GainKeyboard = 2,
        HozScale = 16,
        Zoom = 32,
        GradientScale = 33,
        Normalization = 34,
        PlotInterpolation = 35,
        PlotFillMode = 36,
        PlotContour = 37,
        PlotAllVerticalScale = 38,
        MapHead = 39,
        MapShowElectrodes = 40,
        MapShowScale = 41,
        TableShowMinMax = 42,
        TableShowAverage = 43
    }

    public enum AudioControlMode
    {
        None = 0,
        Trigger = 1,
        VolumeFade = 2,
        Effect = 3
    }

    /// <summary>
    /// Bands and Expressions alias Standard and TrendExpression, and BothExpressionAndRanges is
    /// their union, 3. DoesNotMatter is 0xff, so it also contains both of those bits.
    /// </summary>
    public enum BandSetType : byte
    {
        DoesNotMatter = 0xff,
        Standard = 1,
        TrendExpression = 2,
        BothExpressionAndRanges = Standard | TrendExpression,
        Bands = Standard,
        Expressions = TrendExpression
    }

    public enum ColumnEnabledState : uint
    {
        Nowhere = 0,
        FreqsEnabled = 0x00000001,
        BandsEnabled = 0x00000002,
        MapsEnabled = 0x00000004,
        TablesEnabled = 0x00000008,
        LigatureEnabled = 0x00000010,
        TrendEnabled = 0x00000020,
        /// <summary>
        /// Anywhere, 0xff, also includes the Main and Additional bits declared after it.
        /// </summary>
        Anywhere = 0x000000ff,
        Main = 0x00000040,
        Additional = 0x00000080
    }

    public enum DataValueProcessingMode : uint
    {
        Default = 0,
        PrimaryFractionData = 1,
        SecondaryFractionData = 2,
        DefaultFractionData = 8,
        /// <summary>
        /// Binary literals continue the flags at 16, 32, 64 and 128; the value 4 is not assigned.
        /// </summary>
        Sqrt = 0b_1_0000,
        Coherence = 0b_10_0000,
        Correlation = 0b_100_0000,
        SqrtSqrt = 0b_1000_0000
    }

    public enum BFBTrackingParamFlags : uint
    {
        None = 0,
        ViewScope = 1<<2,
        InputScope = 1<<3,
        TestModeOnly = 1<<5,
        TotalModeScope = 1<<6,
        DoubleWidth = 1<<12,
        Displayed = 1<<28,
        /// <summary>
        /// Bit 31 needs the unsigned literal: 1&lt;&lt;31 is a negative int constant that cannot
        /// convert to uint. TestModeScope is an alias of TestModeOnly.
        /// </summary>
        Main = 1u << 31,
        TestModeScope = TestModeOnly
    }

    public enum BackupProcessResult
    {
        Unknown,
        NotSupportedInThisMode,
        PrecheckGlobalPathInvalid,
        CheckOriginalInOtherModule,
        CheckOriginalSharingViolation,
        CheckOriginalInaccessible,
        CheckOriginalSuccess,
        CheckInvalidNoBinaries,
        CheckSkippedOpened,
        CheckSkippedClosed,
        CheckSkippedClosedInaccessible,
        CheckNothing,
        EnumerateException,
        EnumerateEmpty,
        EnumerateOK,
        RestoringCreateFail,
        RestoringSuccess,
        RestoringCancelled,
        RemoveSuccess,
        UserChoiceRemove,
        UserChoicePostpone
    }

    public delegate void BroadcastEventHandler(object sender, BroadcastEventArgsEx e);

    public enum CompareListDimentionsResult
    {
        OK = 0,
        OneNull = 1,
        BothNull = 2,
        CountMismatch = 3
    }

    public enum DSAEdgeMode
    {
        None = 0,
        /// <summary>
        /// Each value equals the number in its name.
        /// </summary>
        P10 = 10,
        P25 = 25,
        P50 = 50,
        P75 = 75,
        P90 = 90,
        P95 = 95,
        P99 = 99,
        P100 = 100
    }

    public enum DashboardFillerRebuildMode
    {
        None,
        Detect,
        Occurrence,
        Data,
        DataPortion
    }

    public enum DashboardUpdateMode : uint
    {
        None = 0,
        RedrawSlider = 0x00000001,
        RedrawButtons = 0x00000002,
        /// <summary>
        /// RedrawAll and RedrawEntire are one 16-bit mask that includes the Externals byte.
        /// RebuildAllFillers equals RebuildFillersMask, with RebuildOccurrenceFillers one bit
        /// inside it, and Internals joins the low redraw byte with the filler byte.
        /// </summary>
        RedrawAll = 0x0000ffff,
        RedrawEntire = 0x0000ffff,
        RebuildAllFillers = 0x00ff0000,
        RebuildOccurrenceFillers = 0x00010000,
        RebuildFillersMask = 0x00ff0000,
        Internals = 0x00ff00ff,
        Externals = 0x0000ff00,
        Rearrange = 0x80000000,
        Partial = 0x10000000
    }

    public enum DataFlowControlMode
    {
        None,
        Basic,
        Average,
        Filter
    }

    public enum DataValueMode
    {
        Base,
        Power,
        Amp,
        SqrtAmp
    }

    public enum AverageMatrixMode : byte
    {
        Unknown = 0,
        MontageAverage = 1,
        MontageWeightedAverage = 2,
        TrendAverage = 4
    }

    public enum BFBTrackingType
    {
        Unknown = 0,
        RAW = 1,
        Processed = 2,
        Filter = 3,
        TendencyFilter = 4,
        Average = 5,
        Edge = 6,
        CalibrationTop = 7,
        CalibrationBottom = 8
    }

    public enum BioFeedbackPresenterType
    {
        None = 0,
        Bar = 1,
        Audio = 2,
        /// <summary>
        /// AudioWithBar is Bar | Audio, 3. The later values are plain numbers; 5 and 6 overlap the
        /// Bar and Audio bits.
        /// </summary>
        AudioWithBar = Bar | Audio,
        SlideShow = 4,
        ScreenFader = 5,
        VideoPlayer = 6,
        Game = 10,
        ZukorGame = 100,
        Custom = 900,
        Rest = 999
    }

    public enum BioTrackingMode
    {
        AboveEdgeSuccess = 0,
        BelowEdgeSuccess = 1
    }

    public enum BroadcastMode
    {
        None = 0,
        Detect = 1,
        Exact = 2,
        Offset = 3
    }

    public enum ChannelAppointmentMode : byte
    {
        /// <summary>
        /// Implicit values 0 to 4 in declaration order, stored as a byte, so reordering the members
        /// changes their numbers.
        /// </summary>
        BFB,
        FullEEG,
        Unknown,
        Any,
        Single
    }

    public delegate void ChannelOperationEventHandler(object sender, ChannelOperationEventArgs e);

    public delegate void ComplexUpdateEventHandler(object sender, ComplexUpdateEventArgs e);
    
    public enum ConclusionTemplateType : uint
    {
        Unknown = 0, Composition = 0x01, Simple = 0x02
    }
}
