/*
 * Holds the per-trend-kind settings of a trend display: wideness, scale adjustment groups,
 * colours, edge value and a large set of kind-dependent flags. The fields are in two groups.
 * Persisted ones carry XmlAttribute or XmlElement, or are public fields with no attribute.
 * XmlIgnore fields are filled from Kind.BaseType by SetMandatoryParameters. SetDefaultParameters
 * and SetDefaultColors read CommandAvail, so they only create colours after the mandatory flags
 * are set. Validate clamps and repairs the loaded values, and Validate(DashboardLayout) also drops
 * value-scale groups no slot refers to. Clone copies the object and gives the copy its own scale
 * groups and colour storages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;

using Ralvidor.Essentials;
using Ralvidor.Essentials.NumberFormatting;
using Ralvidor.Essentials.Signals;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Extends TrendBaseParameters, which supplies Kind. Every kind-dependent switch in this class
    /// branches on Kind.BaseType, so the switch statements must agree on the enum values they list.
    /// </summary>
    public class TrendKindParameters: TrendBaseParameters, ICloneable
    {
        /// <summary>
        /// Persisted as the "Wideness" attribute. ChangeCommonWideness, SetCommonWidenesss and
        /// Validate pass it through ValidateCommonWideness. Assigning the field directly skips that
        /// clamping.
        /// </summary>
        [XmlAttribute(AttributeName = "Wideness")]
        public int CommonWideness;

        /// <summary>
        /// Upper end of the 0..1000 ratio scale used by GetWidenessForRatio and
        /// GetRatioForWideness. It is a double, so the divisions in those methods are done in
        /// floating point before CommonProc.FloorDown turns the result back into an int.
        /// </summary>
        private const double WidenessRatioMax = 1000;

        /// <summary>
        /// Not serialized. It is read only by SetMandatoryValueScaleAdjust for the FFT kinds, which
        /// need it to be a TrendSpectrumCalculationParameters. Clone gives the copy the same
        /// reference.
        /// </summary>
        [XmlIgnore]
        public TrendCalculationParameters CalcParams = null;

        #region Scales
        /// <summary>
        /// Created on first use by GetValueScaleAdjust. Validate(DashboardLayout) prunes groups
        /// that no layout slot references. Clone gives the copy its own cloned group.
        /// </summary>
        [XmlElement(ElementName = "ValueScales")]
        public TrendAdjustGroup<ValueScaleAdjust> valueScaleGroups;

        /// <summary>
        /// Created on first use by GetGradientScaleAdjust. Clone gives the copy its own cloned
        /// group, but Validate does not prune it.
        /// </summary>
        [XmlElement(ElementName = "GradientScales")]
        public TrendAdjustGroup<GradientScaleAdjust> gradientScaleGroups;

        #endregion

        #region Mandatory override parameters

        // аппараметры задаются жестко от конкретного тренда

        [XmlIgnore]
        public RequiredChannelMode ChannelMode = RequiredChannelMode.None;

        /// <summary>
        /// This and the following XmlIgnore fields in the region are never read from XML. After
        /// deserialization they hold their initializer values until SetMandatoryParameters assigns
        /// them from Kind.BaseType.
        /// </summary>
        [XmlIgnore]
        public bool ChannelMatrixSupported = false;
        [XmlIgnore]
        public bool MandatoryChannel = false;
        [XmlIgnore]
        public bool AutoChannelEnabled = false;

        /// <summary>
        /// Persisted as the "RecentBands" attribute. No code in this class reads or writes it.
        /// </summary>
        [XmlAttribute(AttributeName = "RecentBands")]
        public string RecentBandsCompactFileName;

        /// <summary>
        /// RequiresBands and Accepts decide whether and which band sets a kind takes by comparing
        /// against this value.
        /// </summary>
        [XmlIgnore]
        public RequiredBandsMode BandsMode = RequiredBandsMode.None;

        /// <summary>
        /// Not serialized directly; it is read and written through the "Edge" attribute property
        /// __EdgeValue. For Impedance, Validate accepts only 5, 10, 20 or 40 and replaces anything
        /// else with 20.
        /// </summary>
        [XmlIgnore]
        public int EdgeValue;

        /// <summary>
        /// These four public fields have no attribute, so XmlSerializer writes them as elements
        /// under their field names. A null storage means the colour was never created. The colour
        /// properties then return a fixed fallback, and their setters do nothing.
        /// </summary>
        public ColorStorage _DefaultBackColor;
        public ColorStorage _DefaultGridColor;
        public ColorStorage _DefaultForeColor;
        public ColorStorage _DefaultSecondaryColor;

        /// <summary>
        /// Persisted as an integer string through __ValueMode, which falls back to
        /// DataValueMode.Base when the text does not parse.
        /// </summary>
        [XmlIgnore]
        public DataValueMode RecentValueMode;

        /// <summary>
        /// Of all kinds, SetMandatoryParameters sets this to true only for Random.
        /// </summary>
        [XmlIgnore]
        public bool RequiresInstanceID = false;

        /// <summary>
        /// Set only for kinds that also get the matching MouseWheel_ChgScale command flags.
        /// </summary>
        [XmlIgnore]
        public TrendMouseWheelAction PrimaryWheelAction = TrendMouseWheelAction.None;
        [XmlIgnore]
        public TrendMouseWheelAction SecondaryWheelAction = TrendMouseWheelAction.None;

        /// <summary>
        /// Gates GetGradientScaleAdjust. While false, that method returns null and never creates
        /// gradientScaleGroups.
        /// </summary>
        [XmlIgnore]
        public bool RequiresGradientScaleAdjust = false;
        /// <summary>
        /// Of all kinds, SetMandatoryParameters sets this to true only for HR.
        /// </summary>
        [XmlIgnore]
        public bool AllowsEmptyGradientScale = false;

        /// <summary>
        /// Gates GetValueScaleAdjust in the same way: while false, no value-scale group is created
        /// or returned.
        /// </summary>
        [XmlIgnore]
        public bool RequiresValueScaleAdjust = false;
        /// <summary>
        /// Mapped to an UpdateStatsMode by the StatsMode property.
        /// </summary>
        [XmlIgnore]
        public TrendValueScaleAutoCorrectionMode ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

        /// <summary>
        /// Set to true for the kinds that show a single instance, for example BodyPos, Pulse and
        /// Battery.
        /// </summary>
        [XmlIgnore]
        public bool Singular = false;
        /// <summary>
        /// Set to true by SetMandatoryParameters only for AmpChase, BodyPos, DataEvents,
        /// SleepStages, HR and Spikes.
        /// </summary>
        [XmlIgnore]
        public bool OccurrenceBased = false;

        /// <summary>
        /// A flags value. RecalculateAvailable tests only its Global and Local bits.
        /// </summary>
        [XmlIgnore]
        public TrendRecalculateMode RecalcMode;

        /// <summary>
        /// Kinds not listed in SetMandatoryParameters, and kinds whose case never assigns it (for
        /// example Random and the FFT kinds), stay at the reset value 0.
        /// </summary>
        [XmlIgnore]
        public int InputElementWaitCount = 0;

        [XmlIgnore]
        public bool PartialRepeaterEnabled = false;

        /// <summary>
        /// A bit set of the commands the UI may offer. SetDefaultColor and ValidateColors test its
        /// colour bits to decide which colour storages must exist. AppearanceShowed tests
        /// GradientScaleSelect.
        /// </summary>
        [XmlIgnore]
        public TrendCommandsAvailability CommandAvail = 0;

        /// <summary>
        /// Used by ChannelTypeSupported through UIDDefaultsEx.BelongsUIDTypeSet. Zero is the reset
        /// value for kinds that set no mask.
        /// </summary>
        [XmlIgnore]
        public UTID ChannelTypeMask = 0;

        /// <summary>
        /// SetMandatoryParameters assigns these two fields only for some kinds and never resets
        /// them. A kind with no units assignment keeps whatever units the object already held.
        /// </summary>
        [XmlIgnore]
        public MeasureUnits Value_Units = MeasureUnits.None;
        [XmlIgnore]
        public MeasureUnits VerticalScale_Units = MeasureUnits.None;

        /// <summary>
        /// FFTCore and unlisted kinds keep None; every other kind listed in SetMandatoryParameters
        /// sets Value.
        /// </summary>
        [XmlIgnore]
        public TrendInfoAreaMode InfoAreaMode = TrendInfoAreaMode.None;

        #endregion

        /// <summary>
        /// Validate(DashboardLayout) sets this back to true, then sets it to false for FFTEx and
        /// BioFeedBackTotal. ToString includes it.
        /// </summary>
        [XmlIgnore]
        public bool AutoCorrectScaleAfterRecalc = true;
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances while loading.
        /// Neither constructor runs SetMandatoryParameters or SetDefaultParameters.
        /// </summary>
        public TrendKindParameters(): base() { }
        /// <summary>
        /// Passes the kind to the base class. The caller still has to set up the mandatory flags
        /// and defaults.
        /// </summary>
        public TrendKindParameters(TrendKind Kind)
            : base(Kind) { }



        /// <summary>
        /// A static lookup of the four TrendWidenessParams constructor arguments per base data
        /// type; several types share identical values. Any type not listed, including Unknown or
        /// newly added enum values, falls through to the value built at the end. Every wideness
        /// method in this class, and SetDefaultWideness, reads its limits from here. Changing a row
        /// here changes clamping, stepping and ratio mapping for that kind.
        /// </summary>
        public static TrendWidenessParams GetDefaultWidenessParams(TrendBaseDataType dataType)
        {
            switch (dataType)
            {
                case TrendBaseDataType.BodyPos:
                case TrendBaseDataType.AmpChase:
                    return new TrendWidenessParams(80, 0, 0, 0);

                case TrendBaseDataType.SleepStages:
                    return new TrendWidenessParams(100, 0, 0, 0);

                case TrendBaseDataType.HR:
                    return new TrendWidenessParams(80, 0, 0, 0);

                case TrendBaseDataType.Spikes:
                    return new TrendWidenessParams(25, 20, 100, 0);

                case TrendBaseDataType.DataEvents:
                    return new TrendWidenessParams(60, 0, 0, 0);

                case TrendBaseDataType.Saturation:
                    return new TrendWidenessParams(60, 0, 0, 0);

                case TrendBaseDataType.Pulse:
                    return new TrendWidenessParams(60, 0, 0, 0);

                case TrendBaseDataType.Chaser:
                    return new TrendWidenessParams(120, 0, 0, 0);

                case TrendBaseDataType.Battery:
                    return new TrendWidenessParams(60, 0, 0, 0);

                case TrendBaseDataType.BioFeedBack:
                    return new TrendWidenessParams(250, 0, 0, 0);

                case TrendBaseDataType.BioFeedBackTotal:
                    return new TrendWidenessParams(300, 0, 0, 0);

                case TrendBaseDataType.Impedance:
                    return new TrendWidenessParams(60, 32, 60, 25);

                case TrendBaseDataType.DC:
                    return new TrendWidenessParams(60, 32, 60, 25);

                case TrendBaseDataType.Random:
                    return new TrendWidenessParams(81, 0, 0, 0);

                case TrendBaseDataType.Shredder:
                    return new TrendWidenessParams(121, 0, 0, 0);

                case TrendBaseDataType.Slicer:
                    return new TrendWidenessParams(100, 0, 0, 0);

                case TrendBaseDataType.Envelope:
                    return new TrendWidenessParams(101, 0, 0, 0);

                case TrendBaseDataType.FFTEx:
                case TrendBaseDataType.FFTCore:
                    return new TrendWidenessParams(100, 0, 0, 0);
                    
                case TrendBaseDataType.Bands:
                    return new TrendWidenessParams(100, 0, 0, 0);

                case TrendBaseDataType.HystoBands:
                    return new TrendWidenessParams(120, 0, 0, 0);

                case TrendBaseDataType.Expressions:
                    return new TrendWidenessParams(100, 0, 0, 0);

                case TrendBaseDataType.AEEG:
                    return new TrendWidenessParams(100, 0, 0, 0);

            }
            // Fallback for every base data type without its own case.
            return new TrendWidenessParams(32, 0, 0, 0);
        }

        /// <summary>
        /// Uses the current Kind.BaseType, so it returns different limits if Kind is changed after
        /// construction.
        /// </summary>
        public TrendWidenessParams GetDefaultWidenessParams()
        {
            return GetDefaultWidenessParams(Kind.BaseType);
        }

        /// <summary>
        /// Handles the step commands. A dir of 0 resets to ValueDefault, 1 adds ValueInc and -1
        /// subtracts it. Any other dir leaves the value alone but still clamps it. The return value
        /// compares against the snapshot taken before the step, after clamping. If the wideness
        /// already sits at ValueMax, a +1 step is clamped back and the method returns false, so
        /// callers can skip a redraw.
        /// </summary>
        public bool ChangeCommonWideness(int dir)
        {
            // Snapshot taken before any change so the caller can learn whether the clamped result
            // differs.
            int _Was = this.CommonWideness;

            TrendWidenessParams wp = GetDefaultWidenessParams(Kind.BaseType);

            switch (dir)
            {
                case 0:
                    CommonWideness = wp.ValueDefault;
                    break;
                case 1:
                    CommonWideness += wp.ValueInc;
                    break;
                case -1:
                    CommonWideness -= wp.ValueInc;
                    break;
            }

            // Clamping happens after the step, so a step past either limit lands exactly on that
            // limit.
            ValidateCommonWideness();

            return (_Was != CommonWideness);
        }

        /// <summary>
        /// Sets an absolute wideness. It returns true only when the value left after clamping
        /// differs from the old one. Setting 500 when ValueMax is 100 and the old value was already
        /// 100 returns false.
        /// </summary>
        public bool SetCommonWidenesss(int _Wideness)
        {
            int _Was = CommonWideness;
            CommonWideness = _Wideness;
            ValidateCommonWideness();

            return (_Was != CommonWideness);
        }

        /// <summary>
        /// Clamps CommonWideness into [ValueMin, ValueMax] of the current kind. The maximum test
        /// runs second, so it has the final say.
        /// </summary>
        private void ValidateCommonWideness()
        {
            TrendWidenessParams wp = GetDefaultWidenessParams(Kind.BaseType);

            if (this.CommonWideness <= wp.ValueMin) CommonWideness = wp.ValueMin;
            if (CommonWideness > wp.ValueMax) CommonWideness = wp.ValueMax;
        }

        /// <summary>
        /// Maps a ratio on the 0..1000 scale linearly onto [ValueMin, ValueMax]. For example, with
        /// ValueMin 20 and ValueMax 100, a ratio of 500 gives 500*80/1000+20 = 60.
        /// </summary>
        public int GetWidenessForRatio(int Ratio)
        {
            // Ratios outside 0..1000 are pinned to the ends, so -5 maps to ValueMin and 5000 maps
            // to ValueMax.
            if (Ratio < 0) Ratio = 0;
            if (Ratio > WidenessRatioMax) Ratio = 1000;

            TrendWidenessParams wp = GetDefaultWidenessParams();

            // Ratio*(ValueMax-ValueMin) is an int product. Dividing it by the double constant
            // makes the rest floating point before CommonProc.FloorDown produces the int.
            return CommonProc.FloorDown(Ratio * (wp.ValueMax - wp.ValueMin) / WidenessRatioMax + wp.ValueMin);
        }

        /// <summary>
        /// The inverse of GetWidenessForRatio. The wideness is first clamped into [ValueMin,
        /// ValueMax], then mapped onto 0..1000. With ValueMin 20 and ValueMax 100, a wideness of 60
        /// gives 1000*40/80 = 500, which round-trips to 60.
        /// </summary>
        public int GetRatioForWideness(int _wideness)
        {
            TrendWidenessParams wp = GetDefaultWidenessParams();
            if (_wideness < wp.ValueMin) _wideness = wp.ValueMin;
            if (_wideness > wp.ValueMax) _wideness = wp.ValueMax;

            return CommonProc.FloorDown(WidenessRatioMax * (_wideness - wp.ValueMin) / (wp.ValueMax - wp.ValueMin));
        }

        /// <summary>
        /// The ratio for the current CommonWideness, with the same clamping as GetRatioForWideness.
        /// </summary>
        public int GetRatioForDefaultWideness()
        {
            return GetRatioForWideness(CommonWideness);
        }

        /// <summary>
        /// A convenience overload for callers that do not need to know whether the group entry was
        /// newly made; the Created flag is discarded.
        /// </summary>
        public ValueScaleAdjust GetValueScaleAdjust(int ID)
        {
            bool Created = false;
            return GetValueScaleAdjust(ID, ref Created);
        }

        /// <summary>
        /// Returns null when the kind does not require value-scale adjustment; no group is created
        /// in that case. Otherwise it creates the group on first use. It then asks the group for
        /// the parameter with this ID and passes Created through by reference.
        /// </summary>
        public ValueScaleAdjust GetValueScaleAdjust(int ID, ref bool Created)
        {
            if (!RequiresValueScaleAdjust) return null;

            if (valueScaleGroups == null) valueScaleGroups = new TrendAdjustGroup<ValueScaleAdjust>();

            return valueScaleGroups.GetGroupedParameter(ID, ref Created);
        }

        /// <summary>
        /// Mirrors GetValueScaleAdjust for gradient scales, gated by RequiresGradientScaleAdjust.
        /// It has no overload without the Created flag.
        /// </summary>
        public GradientScaleAdjust GetGradientScaleAdjust(int ID, ref bool Created)
        {
            if (!RequiresGradientScaleAdjust) return null;

            if (gradientScaleGroups == null) gradientScaleGroups = new TrendAdjustGroup<GradientScaleAdjust>();

            return gradientScaleGroups.GetGroupedParameter(ID, ref Created);
        }

        /// <summary>
        /// Derived only from ChannelMode. BodyPos sets MandatoryChannel but leaves ChannelMode at
        /// None, so this property is false for it.
        /// </summary>
        [XmlIgnore]
        public bool RequiresChannel 
        { 
            get 
            {
                return ChannelMode != RequiredChannelMode.None;
            }
        }

        /// <summary>
        /// True only for kinds whose case assigns a BandsMode other than None: FFTEx, Bands,
        /// HystoBands and Expressions.
        /// </summary>
        [XmlIgnore]
        public bool RequiresBands
        {
            get
            {
                return BandsMode != RequiredBandsMode.None;
            }
        }

        /// <summary>
        /// Decides whether a band set fits this kind. A null set is accepted exactly when AllowNull
        /// is true. A non-null set is rejected unless the kind requires bands. BandSetForBank and
        /// BandSetForFiller need the Bands bit in SetType. ExpressionForBank accepts either the
        /// Expressions bit or a set that ContainsExpression. Any other BandsMode value leaves the
        /// result false. For example, FFTEx (BandSetForBank) given a set flagged only as
        /// Expressions returns false.
        /// </summary>
        public bool Accepts(BandSet Bands, bool AllowNull)
        {
            bool Res = false;

            if (Bands != null)
            {
                if (RequiresBands)
                {
                    if (BandsMode == RequiredBandsMode.BandSetForBank || BandsMode == RequiredBandsMode.BandSetForFiller)
                    {
                        Res = (Bands.SetType & BandSetType.Bands) != 0;
                    }
                    else if (this.BandsMode == RequiredBandsMode.ExpressionForBank)
                    {
                        Res = (Bands.SetType & BandSetType.Expressions) != 0;

                        // Lets an expression band set be accepted when its type bits lack
                        // Expressions but it still holds an expression.
                        if ((Res == false) && Bands.ContainsExpression) Res = true;
                    }
                }
            }
            else
                Res = AllowNull;

            return Res;
        }

        /// <summary>
        /// Serialization shim for EdgeValue under the "Edge" attribute. The getter returns null for
        /// every kind except FFTEx and Impedance, and XmlSerializer writes no attribute for a null
        /// string. The setter ignores null and non-numeric text, so EdgeValue keeps its earlier
        /// value; Validate may still correct it for Impedance.
        /// </summary>
        [XmlAttribute(AttributeName = "Edge")]
        public string __EdgeValue
        {
            get
            {
                if (Kind.BaseType == TrendBaseDataType.FFTEx ||
                    Kind.BaseType == TrendBaseDataType.Impedance)
                    return EdgeValue.ToString();
                else return null;
            }
            set
            {
                if (value != null)
                {
                    int temp = 0;
                    if (int.TryParse(value, out temp))
                    {
                        EdgeValue = temp;
                    }
                }
            }
        }

        #region Pub Properties

        /// <summary>
        /// Reads fall back to White when no back colour storage exists. Writes then do nothing, so
        /// setting this on a kind without ColorBackSelect is silently dropped.
        /// </summary>
        [XmlIgnore]
        public Color BackColor
        {
            get
            {
                return _DefaultBackColor != null ? _DefaultBackColor.ToColor() : Color.White;
            }
            set
            {
                if (_DefaultBackColor != null)
                    _DefaultBackColor.Set(value);
            }
        }

        /// <summary>
        /// Falls back to Gray when no grid storage exists; writes are dropped in the same case.
        /// </summary>
        [XmlIgnore]
        public Color GridColor
        {
            get
            {
                return _DefaultGridColor != null ? _DefaultGridColor.ToColor() : Color.Gray;
            }
            set
            {
                if (_DefaultGridColor != null)
                    _DefaultGridColor.Set(value);
            }
        }

        /// <summary>
        /// A derived, read-only colour. It blends the grid colour with the background using
        /// GraphicUtility.GetDissolveColor and the arguments 25 and true. When no background
        /// storage exists it blends against uint.MaxValue, which is opaque white in ARGB. Without a
        /// grid storage it returns LightGray.
        /// </summary>
        [XmlIgnore]
        public Color LightGridColor
        {
            get
            {
                if (_DefaultGridColor != null)
                {
                    uint back = uint.MaxValue;

                    if (_DefaultBackColor != null)
                    {
                        back = _DefaultBackColor.ToUint();
                    }

                    // The uint result is cast to int because Color.FromArgb takes a signed ARGB
                    // value. The bit pattern is unchanged.
                    return Color.FromArgb((int)GraphicUtility.GetDissolveColor(_DefaultGridColor.ToUint(), back, 25, true));
                }
                return Color.LightGray;
            }
        }

        /// <summary>
        /// Falls back to Black when no fore colour storage exists. Only kinds with ColorForeSelect
        /// get one from SetDefaultColor.
        /// </summary>
        [XmlIgnore]
        public Color ForeColor
        {
            get
            {
                return _DefaultForeColor != null ? _DefaultForeColor.ToColor() : Color.Black;
            }
            set
            {
                if (_DefaultForeColor != null)
                    _DefaultForeColor.Set(value);
            }
        }

        /// <summary>
        /// Falls back to White. Only FFTEx has ColorSecondarySelect, so it is the only kind for
        /// which SetDefaultColors creates this storage.
        /// </summary>
        [XmlIgnore]
        public Color SecondaryColor
        {
            get
            {
                return _DefaultSecondaryColor != null ? _DefaultSecondaryColor.ToColor() : Color.White;
            }
            set
            {
                if (_DefaultSecondaryColor != null)
                    _DefaultSecondaryColor.Set(value);
            }
        }

        /// <summary>
        /// Stores the enum as its integer text, for example "2" rather than a member name. When the
        /// text does not parse, including when it is null, the mode becomes DataValueMode.Base. Any
        /// parsable integer is cast as is, even one outside the defined members.
        /// </summary>
        [XmlAttribute(AttributeName = "RecentValueMode")]
        public string __ValueMode
        {
            get
            {
                return ((int)RecentValueMode).ToString();
            }
            set
            {
                int temp = 0;
                if (int.TryParse(value, out temp))
                    RecentValueMode = (DataValueMode)temp;
                else RecentValueMode = DataValueMode.Base;
            }
        }

        #endregion

        #region Сalculation parameters handling

        /// <summary>
        /// Derives the statistics level from the auto-correction mode: MinMax gives Basic and
        /// Variation gives Extended. None, and any other value, gives UpdateStatsMode.None. For
        /// example, Pulse (MinMax) yields Basic and HR (Variation) yields Extended.
        /// </summary>
        public UpdateStatsMode StatsMode
        {
            get
            {
                switch (this.ScaleAutoCorrectionMode)
                {
                    case TrendValueScaleAutoCorrectionMode.MinMax:
                        return UpdateStatsMode.Basic;
                    case TrendValueScaleAutoCorrectionMode.Variation:
                        return UpdateStatsMode.Extended;
                }

                return UpdateStatsMode.None;
            }
        }

        #endregion

        #region Command Availability management

        #region Pub Properties

        /// <summary>
        /// True when RecalcMode has either the Global or the Local bit set, for example BodyPos
        /// with Global|Manual or Spikes with Local. Other bits do not count here.
        /// </summary>
        [XmlIgnore]
        public bool RecalculateAvailable
        {
            get
            {
                return ((this.RecalcMode & TrendRecalculateMode.Global) | (this.RecalcMode & TrendRecalculateMode.Local)) != 0;
            }
        }

        /// <summary>
        /// Depends only on the GradientScaleSelect command bit, not on any colour bit.
        /// </summary>
        [XmlIgnore]
        public bool AppearanceShowed
        {
            get
            {
                return ((CommandAvail & TrendCommandsAvailability.GradientScaleSelect) != 0);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// A UID is supported when its type belongs to ChannelTypeMask. HR additionally accepts any
        /// complex UID even when the mask rejects it.
        /// </summary>
        public bool ChannelTypeSupported(UID uid)
        {
            if (UIDDefaultsEx.BelongsUIDTypeSet(ChannelTypeMask, uid))
            {
                return true;
            }

            if (Kind.BaseType == TrendBaseDataType.HR && uid.IsComplex())
                return true;

            return false;
        }

        /// <summary>
        /// Valid only when the primary UID passes ChannelTypeSupported and the secondary UID is not
        /// an average referent. The secondary UID's own type is not checked against the mask.
        /// </summary>
        public bool UIDCombinationValid(UID PrimaryUID, UID SecondaryUID)
        {
            if (this.ChannelTypeSupported(PrimaryUID) &&
                !SecondaryUID.IsAverageReferent())
            {
                return true;
            }

            return false;
        }

        #region Setting trend mandatory parameters

        /// <summary>
        /// Rebuilds all kind-dependent flags. Each listed field is first reset so that no flag from
        /// a previous Kind survives, then the switch sets the flags for the current base type.
        /// Kinds not listed keep the reset values. Value_Units and VerticalScale_Units are not part
        /// of the reset. SetDefaultColors and ValidateColors read CommandAvail, so this must run
        /// before them to get any colours created.
        /// </summary>
        public void SetMandatoryParameters()
        {
            CommandAvail = TrendCommandsAvailability.None;
            RecalcMode = TrendRecalculateMode.None;
            ChannelTypeMask = 0;
            ChannelMode = RequiredChannelMode.None;
            BandsMode = RequiredBandsMode.None;

            Singular = false;
            PartialRepeaterEnabled = false;

            RequiresGradientScaleAdjust = false;
            AllowsEmptyGradientScale = false;
            RequiresValueScaleAdjust = false;
            RequiresInstanceID = false;

            OccurrenceBased = false;

            ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

            ChannelMatrixSupported = false;
            MandatoryChannel = false;
            AutoChannelEnabled = false;

            PrimaryWheelAction = TrendMouseWheelAction.None;
            SecondaryWheelAction = TrendMouseWheelAction.None;

            InputElementWaitCount = 0;

            InfoAreaMode = TrendInfoAreaMode.None;

            switch (Kind.BaseType)
            {
                // AmpChase shows EEG channels and can recalculate in shards. Although
                // RequiresValueScaleAdjust stays false here, SetMandatoryValueScaleAdjust still
                // has an AmpChase case.
                case TrendBaseDataType.AmpChase:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet;
                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.EEG;
                    Singular = false;
                    PartialRepeaterEnabled = true;
                    OccurrenceBased = true;
                    MandatoryChannel = false;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // BodyPos has MandatoryChannel true but no ChannelMode, so RequiresChannel reports
                // false. It is Singular, and it offers Global and Manual recalculation.
                case TrendBaseDataType.BodyPos:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect | TrendCommandsAvailability.GradientScaleSelect;
                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelTypeMask = 0;
                    Singular = true;
                    PartialRepeaterEnabled = true;
                    OccurrenceBased = true;
                    MandatoryChannel = true;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.DataEvents:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ColorGridSelect;
                    RecalcMode = TrendRecalculateMode.None | TrendRecalculateMode.Global;
                    ChannelTypeMask = 0;
                    Singular = true;
                    PartialRepeaterEnabled = true;
                    OccurrenceBased = true;
                    MandatoryChannel = true;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.SleepStages:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect | TrendCommandsAvailability.GradientScaleSelect;
                    RecalcMode = TrendRecalculateMode.Separated;
                    ChannelTypeMask = 0;
                    Singular = true;
                    PartialRepeaterEnabled = true;
                    OccurrenceBased = true;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // HR is the only kind with AllowsEmptyGradientScale, and ChannelTypeSupported also
                // accepts complex UIDs for it. It requires both value and gradient scale
                // adjustment, and its two wheel actions match the two value-scale dimensions.
                case TrendBaseDataType.HR:
                    Value_Units = MeasureUnits.Ticks1Mcs;
                    VerticalScale_Units = MeasureUnits.Ticks1Mcs;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet |
                        TrendCommandsAvailability.MouseWheel_ChgScale1 | TrendCommandsAvailability.MouseWheel_ChgScale2 |
                        TrendCommandsAvailability.ImpedanceEdgeSelect | TrendCommandsAvailability.Tokenizer;

                    RecalcMode = TrendRecalculateMode.None | TrendRecalculateMode.Global;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.RR;
                    Singular = false;

                    RequiresGradientScaleAdjust = true;
                    RequiresValueScaleAdjust = true;

                    AllowsEmptyGradientScale = true;

                    OccurrenceBased = true;

                    AutoChannelEnabled = false;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.Spikes:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ColorGridSelect;
                    RecalcMode = TrendRecalculateMode.None | TrendRecalculateMode.Local;
                    ChannelTypeMask = 0;
                    Singular = true;
                    OccurrenceBased = true;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Pulse takes a channel as input rather than a view. It waits for two input
                // elements, and its MinMax auto-correction gives StatsMode Basic.
                case TrendBaseDataType.Pulse:
                    Value_Units = MeasureUnits.Ticks1Mcs;
                    VerticalScale_Units = MeasureUnits.Ticks1Mcs;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.MouseWheel_ChgScale1 |
                        TrendCommandsAvailability.MouseWheel_ChgScale2;

                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.ChannelInput;
                    ChannelTypeMask = 0;
                    Singular = true;
                    PartialRepeaterEnabled = false;

                    RequiresValueScaleAdjust = true;
                    MandatoryChannel = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.MinMax;

                    InputElementWaitCount = 2;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.Saturation:
                    Value_Units = MeasureUnits.Percents;
                    VerticalScale_Units = MeasureUnits.Percents;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.MouseWheel_ChgScale1 |
                        TrendCommandsAvailability.MouseWheel_ChgScale2;

                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.ChannelInput;
                    ChannelTypeMask = 0;
                    Singular = true;
                    PartialRepeaterEnabled = true;

                    RequiresValueScaleAdjust = true;
                    MandatoryChannel = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;
                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.MinMax;
                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.Chaser:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect | 
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet |
                        TrendCommandsAvailability.MouseWheel_ChgScale1;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // The two biofeedback kinds share one setup and wait for five input elements.
                // GetValueScaleAdjustDimensions gives them two dimensions, matching the two Adj
                // entries set for them later.
                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    Value_Units = MeasureUnits.CoherentFactor;
                    VerticalScale_Units = MeasureUnits.CoherentFactor;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorGridSelect | 
                        TrendCommandsAvailability.GradientScaleSelect |
                        TrendCommandsAvailability.MouseWheel_ChgScale1 | TrendCommandsAvailability.ExtendedSet;

                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.R0;
                    Singular = true;
                    PartialRepeaterEnabled = false;
                    RequiresValueScaleAdjust = true;
                    AutoChannelEnabled = true;
                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.MinMax;

                    InputElementWaitCount = 5;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Impedance is one of the two kinds that serialize EdgeValue. Validate restricts
                // that edge to 5, 10, 20 or 40.
                case TrendBaseDataType.Impedance:
                    Value_Units = MeasureUnits.Kilohms;
                    VerticalScale_Units = MeasureUnits.Kilohms;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect | 
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ImpedanceEdgeSelect |
                        TrendCommandsAvailability.ExtendedSet;

                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.Impedance;

                    Singular = false;
                    PartialRepeaterEnabled = true;
                    RequiresGradientScaleAdjust = true;
                    AutoChannelEnabled = true;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.DC:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet;
                    
                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.FP;
                    Singular = false;
                    PartialRepeaterEnabled = true;
                    RequiresGradientScaleAdjust = false;
                    AutoChannelEnabled = true;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.Battery:
                    Value_Units = MeasureUnits.Volts;
                    VerticalScale_Units = MeasureUnits.Volts;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.MouseWheel_ChgScale1;

                    RecalcMode = TrendRecalculateMode.Global | TrendRecalculateMode.Manual;
                    ChannelMode = RequiredChannelMode.None;
                    Singular = true;
                    PartialRepeaterEnabled = true;
                    RequiresGradientScaleAdjust = false;
                    RequiresValueScaleAdjust = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.MinMax;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Random is the only kind requiring an instance ID. Its value and scale units
                // differ, and it leaves InputElementWaitCount at 0.
                case TrendBaseDataType.Random:
                    Value_Units = MeasureUnits.V100;
                    VerticalScale_Units = MeasureUnits.Percents;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.MouseWheel_ChgScale1 | TrendCommandsAvailability.GradientScaleSelect;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelTypeMask = 0;
                    Singular = false;
                    RequiresInstanceID = true;
                    RequiresValueScaleAdjust = true;
                    
                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Shredder and Envelope share this case. The check below gives only Shredder the
                // fore colour command. That in turn decides whether SetDefaultColors creates a
                // fore colour for it.
                case TrendBaseDataType.Shredder:
                case TrendBaseDataType.Envelope:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.GradientScaleSelect | 
                        TrendCommandsAvailability.ExtendedSet | TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.MouseWheel_ChgScale1;

                    if (Kind.BaseType == TrendBaseDataType.Shredder)
                        CommandAvail |= TrendCommandsAvailability.ColorForeSelect;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    // Shredder and Envelope wait for 100 input elements, the largest count set
                    // here.
                    InputElementWaitCount = 100;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Slicer has ColorBackSelect as its only colour command, so SetDefaultColors
                // creates only a background colour for it. ChannelTypeMask is UTID.All.
                case TrendBaseDataType.Slicer:
                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet |
                        TrendCommandsAvailability.ImpedanceEdgeSelect | TrendCommandsAvailability.Tokenizer;
                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    ChannelTypeMask = UTID.All;
                    Singular = false;

                    RequiresGradientScaleAdjust = true;
                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.None;

                    InputElementWaitCount = 1;

                    break;

                // FFTCore keeps BandsMode None, so Accepts rejects every non-null band set for it.
                // It also keeps InfoAreaMode None, unlike FFTEx.
                case TrendBaseDataType.FFTCore:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.DB;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet | 
                        TrendCommandsAvailability.MouseWheel_ChgScale1 | TrendCommandsAvailability.MouseWheel_ChgScale2 |
                        TrendCommandsAvailability.ImpedanceEdgeSelect | TrendCommandsAvailability.Expressions |
                        TrendCommandsAvailability.Tokenizer;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    BandsMode = RequiredBandsMode.None;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresGradientScaleAdjust = true;
                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InfoAreaMode = TrendInfoAreaMode.None;

                    break;

                // FFTEx is the only kind with ColorSecondarySelect and one of two kinds that
                // serialize EdgeValue. Its BandSetForBank mode makes Accepts require the Bands
                // bit.
                case TrendBaseDataType.FFTEx:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.DB;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorGridSelect | 
                        TrendCommandsAvailability.ColorSecondarySelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.Tokenizer | 
                        TrendCommandsAvailability.ExtendedSet | TrendCommandsAvailability.MouseWheel_ChgScale1 |
                        TrendCommandsAvailability.MouseWheel_ChgScale2 | TrendCommandsAvailability.ImpedanceEdgeSelect |
                        TrendCommandsAvailability.Bands | TrendCommandsAvailability.Expressions;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    BandsMode = RequiredBandsMode.BandSetForBank;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresGradientScaleAdjust = true;
                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.ChangeScale2;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                case TrendBaseDataType.Bands:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;


                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.Bands | TrendCommandsAvailability.Expressions | TrendCommandsAvailability.GradientScaleSelect |
                        TrendCommandsAvailability.ExtendedSet | TrendCommandsAvailability.MouseWheel_ChgScale1;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    BandsMode = RequiredBandsMode.BandSetForBank;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.None;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // HystoBands requires bands but neither scale adjustment. GetValueScaleAdjust
                // therefore returns null for it.
                case TrendBaseDataType.HystoBands:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.None;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.GradientScaleSelect |
                        TrendCommandsAvailability.Bands | TrendCommandsAvailability.Expressions | TrendCommandsAvailability.ColorGridSelect | 
                        TrendCommandsAvailability.ExtendedSet;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    BandsMode = RequiredBandsMode.BandSetForBank;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresGradientScaleAdjust = false;
                    RequiresValueScaleAdjust = false;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // Expressions uses ExpressionForBank, so Accepts takes expression sets instead of
                // plain band sets.
                case TrendBaseDataType.Expressions:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;


                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect | TrendCommandsAvailability.Bands |
                        TrendCommandsAvailability.Expressions | TrendCommandsAvailability.GradientScaleSelect |
                        TrendCommandsAvailability.ExtendedSet | TrendCommandsAvailability.MouseWheel_ChgScale1;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;
                    BandsMode = RequiredBandsMode.ExpressionForBank;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = true;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.None;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.Variation;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;

                // AEEG shows EEG channels but, unlike the other Sharded EEG kinds, does not
                // support a channel matrix.
                case TrendBaseDataType.AEEG:
                    Value_Units = MeasureUnits.V1;
                    VerticalScale_Units = MeasureUnits.V1;

                    CommandAvail = TrendCommandsAvailability.ColorBackSelect | TrendCommandsAvailability.ColorForeSelect |
                        TrendCommandsAvailability.ColorGridSelect |
                        TrendCommandsAvailability.GradientScaleSelect | TrendCommandsAvailability.ExtendedSet | 
                        TrendCommandsAvailability.MouseWheel_ChgScale1;

                    RecalcMode = TrendRecalculateMode.Sharded;
                    ChannelMode = RequiredChannelMode.ChannelView;

                    ChannelTypeMask = UTID.EEG;
                    Singular = false;

                    RequiresValueScaleAdjust = true;

                    ChannelMatrixSupported = false;
                    AutoChannelEnabled = true;

                    PrimaryWheelAction = TrendMouseWheelAction.ChangeScale1;
                    SecondaryWheelAction = TrendMouseWheelAction.None;

                    ScaleAutoCorrectionMode = TrendValueScaleAutoCorrectionMode.None;

                    InputElementWaitCount = 1;

                    InfoAreaMode = TrendInfoAreaMode.Value;

                    break;
            }
        }

        /// <summary>
        /// Writes fixed scale limits and modes into an already-allocated adjust object for the
        /// current kind. A null object or one with zero dimensions is ignored. Kinds that write
        /// Adj[1] expect at least two dimensions, which matches GetValueScaleAdjustDimensions for
        /// those kinds. Kinds not listed leave the object untouched.
        /// </summary>
        public void SetMandatoryValueScaleAdjust(ValueScaleAdjust Adj)
        {
            if (Adj == null || Adj.Dimensions == 0) return;

            switch (Kind.BaseType)
            {
                case TrendBaseDataType.AmpChase:
                    Adj[0].SetParameters(1, 1e6, 0, 1, ScaleAdjustMode.None, 0);
                    break;

                case TrendBaseDataType.HR:
                    Adj[0].SetParameters(0, 400, 200, 1, ScaleAdjustMode.Additive, 2);
                    Adj[1].SetParameters(1, 300, 50, 1, ScaleAdjustMode.Additive, 1);
                    break;

                case TrendBaseDataType.Saturation:
                    Adj[0].SetParameters(0, 200, 110, 1, ScaleAdjustMode.Additive, 1);
                    Adj[1].SetParameters(0, 200, 80, 1, ScaleAdjustMode.Additive, 1);
                    break;

                case TrendBaseDataType.Pulse:
                    Adj[0].SetParameters(0, 300, 120, 1, ScaleAdjustMode.Additive, 1);
                    Adj[1].SetParameters(0, 300, 60, 1, ScaleAdjustMode.Additive, 1);
                    break;

                case TrendBaseDataType.Chaser:
                    Adj[0].SetParameters(1e-5, 1e6, 100, 0.01, ScaleAdjustMode.Multiplicative, 1.1);
                    break;

                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    Adj[0].SetParameters(1e-5, 1e7, 100, 0.1, ScaleAdjustMode.Multiplicative, 1.2);
                    Adj[1].SetParameters(0, 1e5, 0, 0.1, ScaleAdjustMode.Multiplicative, 1.2);
                    Adj[1].MultiplicativeZeroEdge = 0.001;
                    break;

                case TrendBaseDataType.Battery:
                    Adj[0].SetParameters(10, 120, 110, 1, ScaleAdjustMode.Additive, 1);
                    Adj[1].SetParameters(0, 110, 20, 1, ScaleAdjustMode.Additive, 1);
                    break;

                case TrendBaseDataType.Random:
                    Adj[0].SetParameters(1e-5, 1e6, 100, 0.01, ScaleAdjustMode.Multiplicative, 1.1);
                    break;

                case TrendBaseDataType.Shredder:
                case TrendBaseDataType.Envelope:
                    Adj[0].SetParameters(1e-5, 1e6, 1000, 0.001, ScaleAdjustMode.Multiplicative, 1.1);
                    break;

                // The FFT kinds derive their upper limit from the calculation parameters instead
                // of a constant.
                case TrendBaseDataType.FFTEx:
                case TrendBaseDataType.FFTCore:
                    {
                        // Defaults to 0 when CalcParams is null or is not spectrum parameters, so
                        // the clamp below applies.
                        int SampleFrequency = 0;
                        TrendSpectrumCalculationParameters sp = CalcParams as TrendSpectrumCalculationParameters;
                        if (sp != null)
                        {
                            // Integer half of the sampling frequency. For example, 500 gives 250
                            // and 501 also gives 250.
                            SampleFrequency = sp.SamplingFrequency / 2;
                        }

                        // Any result of zero or less, or above 2000, becomes 250. For example, a
                        // sampling frequency of 5000 gives 2500, which is replaced by 250.
                        if (SampleFrequency <= 0 || SampleFrequency > 2000) SampleFrequency = 250;

                        Adj[0].SetParameters(0, SampleFrequency, 70, 1, ScaleAdjustMode.Multiplicative, 1.2);
                        Adj[1].SetParameters(0, SampleFrequency, 0, 1, ScaleAdjustMode.Multiplicative, 1.2);
                        Adj[1].MultiplicativeZeroEdge = 1;
                    }
                    break;


                case TrendBaseDataType.Bands:
                case TrendBaseDataType.Expressions:
                    Adj[0].SetParameters(0.0001, 10000000, 1000, 0.0001, ScaleAdjustMode.Multiplicative, 1.1);
                    break;

                case TrendBaseDataType.HystoBands:
                    Adj[0].SetParameters(1, 1000000, 0, 1, ScaleAdjustMode.None, 0);
                    break;

                // Modifications 8 and 9 get Multiplicative scaling with one set of limits. Every
                // other AEEG modification gets ReverseMultiplicative with another set.
                case TrendBaseDataType.AEEG:
                    if (Kind.Modification == 9 || Kind.Modification == 8)
                        Adj[0].SetParameters(0.0002, 1000.038, 0.01, 0.01, ScaleAdjustMode.Multiplicative, 1.2);
                    else
                        Adj[0].SetParameters(0.002, 100.038, 0.01, 0.01, ScaleAdjustMode.ReverseMultiplicative, 1.2);
                    break;
            }
        }


        #endregion

        #region Setting trend default parameters

        /// <summary>
        /// Colours are set before wideness. Both read the current Kind, and the colours also read
        /// CommandAvail, so SetMandatoryParameters must already have run or no colour storage is
        /// created.
        /// </summary>
        public void SetDefaultParameters()
        {
            SetDefaultColors();

            SetDefaultWideness();            
        }

        /// <summary>
        /// Unlike SetCommonWidenesss this does not clamp; Validate clamps afterwards through
        /// ValidateCommonWideness.
        /// </summary>
        private void SetDefaultWideness()
        {
            TrendWidenessParams wp = GetDefaultWidenessParams(Kind.BaseType);
            CommonWideness = wp.ValueDefault;
        }

        /// <summary>
        /// Creates a fresh ColorStorage only when CommandAvail has the matching select bit.
        /// Otherwise the field keeps its current value, possibly null. ORing with 0xFF000000 forces
        /// the alpha byte to 0xFF whatever alpha the passed value had. A new storage replaces any
        /// existing one, so earlier user colours are overwritten.
        /// </summary>
        private void SetDefaultColor(TrendColorType type, uint col)
        {
            switch (type)
            {
                case TrendColorType.Back:
                    if ((CommandAvail & TrendCommandsAvailability.ColorBackSelect) > 0)
                        _DefaultBackColor = new ColorStorage(col | 0xFF000000);
                    break;
                case TrendColorType.Grid:
                    if ((CommandAvail & TrendCommandsAvailability.ColorGridSelect) > 0)
                        _DefaultGridColor = new ColorStorage(col | 0xFF000000);
                    break;
                case TrendColorType.Fore:
                    if ((CommandAvail & TrendCommandsAvailability.ColorForeSelect) > 0)
                        _DefaultForeColor = new ColorStorage(col | 0xFF000000);
                    break;
                case TrendColorType.Secondary:
                    if ((CommandAvail & TrendCommandsAvailability.ColorSecondarySelect) > 0)
                        _DefaultSecondaryColor = new ColorStorage(col | 0xFF000000);
                    break;
            }
        }
        /// <summary>
        /// Passed as the grid default in SetDefaultColors. SetDefaultColor then forces its alpha
        /// byte, so the stored grid colour is opaque.
        /// </summary>
        public const uint StandardHardTickColor = 0x7FBFBFBF;
        public const uint StandardLightTickColor = 0x7FDFDFDF;
        /// <summary>
        /// The background is taken from SystemColors.Window at the moment of the call, so it
        /// follows the system theme at that time. The switch only chooses the fore colour, and for
        /// FFTEx a secondary colour. Every value goes through SetDefaultColor, so CommandAvail
        /// filters what is created. For example, Slicer has only ColorBackSelect among the colour
        /// bits, so only _DefaultBackColor is replaced.
        /// </summary>
        public void SetDefaultColors()
        {
            uint back = (uint)SystemColors.Window.ToArgb();
            uint grid = StandardHardTickColor;
            uint fore = 0xFF101010;
            switch (Kind.BaseType)
            {
                case TrendBaseDataType.BodyPos:
                case TrendBaseDataType.DataEvents:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, 0xFF909090);
                    break;
                case TrendBaseDataType.Impedance:
                case TrendBaseDataType.DC:
                case TrendBaseDataType.Battery:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, 0xFF0000FF);
                    break;
                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, 0xFFCCCCCC);
                    break;
                case TrendBaseDataType.AEEG:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, 0xFFFF3333);
                    break;
                case TrendBaseDataType.FFTEx:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, fore);
                    SetDefaultColor(TrendColorType.Secondary, 0xFFFFFFFF);
                    break;
                default:
                    SetDefaultColor(TrendColorType.Back, back);
                    SetDefaultColor(TrendColorType.Grid, grid);
                    SetDefaultColor(TrendColorType.Fore, fore);
                    break;
            }
        }

        /// <summary>
        /// Sets only the starting Value of each dimension and leaves the limits and modes set by
        /// SetMandatoryValueScaleAdjust. A null or zero-dimension object is ignored, and kinds not
        /// listed are left unchanged.
        /// </summary>
        public void SetDefaultValueScaleAdjust(ValueScaleAdjust Adj)
        {
            if (Adj == null || Adj.Dimensions == 0) return;

            switch (Kind.BaseType)
            {
                case TrendBaseDataType.HR:
                    Adj[0].Value = 130;
                    Adj[1].Value = 50;
                    break;
                case TrendBaseDataType.Shredder:
                case TrendBaseDataType.Envelope:
                    Adj[0].Value = 1000;
                    break;
                case TrendBaseDataType.Saturation:
                    Adj[0].Value = 110;
                    Adj[1].Value = 80;
                    break;
                case TrendBaseDataType.Pulse:
                    Adj[0].Value = 120;
                    Adj[1].Value = 50;
                    break;
                case TrendBaseDataType.Chaser:
                    Adj[0].Value = 100;
                    break;
                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    Adj[0].Value = 100;
                    Adj[1].Value = 0;
                    break;
                case TrendBaseDataType.Random:
                    Adj[0].Value = 0.001f;
                    break;
                case TrendBaseDataType.FFTEx:
                case TrendBaseDataType.FFTCore:
                    Adj[0].Value = 70;
                    Adj[1].Value = 0;
                    break;
                case TrendBaseDataType.Bands:
                case TrendBaseDataType.HystoBands:
                    Adj[0].Value = 10;
                    break;
                case TrendBaseDataType.Expressions:
                    Adj[0].Value = 100;
                    break;
                case TrendBaseDataType.AEEG:
                    Adj[0].Value = 0.01f;
                    break;
            }
        }

        /// <summary>
        /// The number of value-scale dimensions per kind: 1 for the single-scale kinds and 2 for
        /// the paired ones. Every other kind, for example Impedance, DC or BodyPos, gets 0. An
        /// adjust object sized from this with 0 dimensions makes both Set*ValueScaleAdjust methods
        /// return at once.
        /// </summary>
        public int GetValueScaleAdjustDimensions()
        {
            int Dims = 0;
            switch (Kind.BaseType)
            {
                case TrendBaseDataType.AmpChase:
                case TrendBaseDataType.Random:
                case TrendBaseDataType.Shredder:
                case TrendBaseDataType.Envelope:
                case TrendBaseDataType.Slicer:
                case TrendBaseDataType.Bands:
                case TrendBaseDataType.AEEG:
                case TrendBaseDataType.Expressions:
                case TrendBaseDataType.HystoBands:
                case TrendBaseDataType.Chaser:
                    Dims = 1;
                    break;
                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    Dims = 2;
                    break;
                case TrendBaseDataType.HR:
                case TrendBaseDataType.Saturation:
                case TrendBaseDataType.Pulse:
                case TrendBaseDataType.Battery:
                case TrendBaseDataType.FFTEx:
                case TrendBaseDataType.FFTCore:
                    Dims = 2;
                    break;
            }
            return Dims;
        }

        #endregion

        #region Validation
        /// <summary>
        /// If any colour enabled by CommandAvail has no storage, SetDefaultColors runs for the
        /// whole kind. That replaces every enabled colour, including ones already set, not just the
        /// missing one.
        /// </summary>
        public void ValidateColors()
        {
            bool NotAllSet = false;

            if ((CommandAvail & TrendCommandsAvailability.ColorForeSelect) > 0 && _DefaultForeColor == null) NotAllSet = true;
            if ((CommandAvail & TrendCommandsAvailability.ColorBackSelect) > 0 && _DefaultBackColor == null) NotAllSet = true;
            if ((CommandAvail & TrendCommandsAvailability.ColorGridSelect) > 0 && _DefaultGridColor == null) NotAllSet = true;
            if ((CommandAvail & TrendCommandsAvailability.ColorSecondarySelect) > 0 && _DefaultSecondaryColor == null) NotAllSet = true;

            if (NotAllSet) SetDefaultColors();
        }

        /// <summary>
        /// Repairs loaded values in a fixed order. A wideness of zero or less is first reset to the
        /// kind default. Impedance edges outside 5, 10, 20 and 40 become 20. Missing colours are
        /// filled. Finally the wideness is clamped into the kind's range.
        /// </summary>
        public void Validate()
        {
            if (CommonWideness <= 0)
            {
                SetDefaultWideness();
            }

            if (Kind.BaseType == TrendBaseDataType.Impedance)
            {
                if (EdgeValue != 5 && 
                    EdgeValue != 10 && 
                    EdgeValue != 20 && 
                    EdgeValue != 40)
                    EdgeValue = 20;
            }

            ValidateColors();
            ValidateCommonWideness();
        }

        /// <summary>
        /// Runs the plain Validate, then keeps only value-scale groups that some trend slot in the
        /// layout refers to. When Layout or its slot list is null, nothing can be found and every
        /// value-scale group is removed. Finally it recomputes AutoCorrectScaleAfterRecalc.
        /// </summary>
        public void Validate(DashboardLayout Layout)
        {
            Validate();

            if (valueScaleGroups != null)
            {
                // Matches are gathered first and removed afterwards, because removing from a
                // List<T> while a foreach enumerates it throws InvalidOperationException.
                List<ValueScaleAdjust> removelist = new List<ValueScaleAdjust>();

                foreach (ValueScaleAdjust g in valueScaleGroups.list)
                {
                    bool found = false;

                    if (Layout != null && Layout.TrendSlotList != null)
                    {
                        foreach (TrendSlotLayout g2 in Layout.TrendSlotList)
                        {
                            // For Expressions and Bands slots, IDs match on their masked bits
                            // only. When those differ the loop continues, so the exact comparison
                            // below is never tried for such a slot.
                            if (g2.Kind.BaseType == TrendBaseDataType.Expressions || g2.Kind.BaseType == TrendBaseDataType.Bands)
                            {
                                // The mask 0x0FFFFFF0 clears the top four and bottom four bits.
                                // For example, 0x12345678 becomes 0x02345670, so IDs differing
                                // only in those bits count as the same group.
                                int temp = g.ID & 0x0FFFFFF0;
                                if ((g2.Adjust_PersonalValueScale_GroupID & 0x0FFFFFF0) != temp) continue;

                                found = true;
                                break;
                            }

                            // Every other slot kind must reference the group ID exactly.
                            if (g2.Adjust_PersonalValueScale_GroupID == g.ID)
                            {
                                found = true;
                                break;
                            }

                        }
                    }
                        
                    if (!found)
                    {
                        removelist.Add(g);
                    }
                }

                // Removes every collected group from the live list. Groups are compared with
                // Contains, so the result depends on how ValueScaleAdjust defines equality.
                valueScaleGroups.list.RemoveAll(x => removelist.Contains(x));
            }

            // Reset to true on each call so a kind change is reflected. FFTEx and BioFeedBackTotal
            // then opt out of auto-correcting the scale after recalculation.
            AutoCorrectScaleAfterRecalc = true;
            if (Kind.BaseType == TrendBaseDataType.FFTEx || Kind.BaseType == TrendBaseDataType.BioFeedBackTotal)
                AutoCorrectScaleAfterRecalc = false;


        }

        #endregion

        /// <summary>
        /// A diagnostic string: the kind, the object hash as eight hex digits, and the
        /// auto-correction flag. The hash lets two instances of the same kind be told apart.
        /// </summary>
        public override string ToString()
        {
            return Kind.ToString() + "  HASH: " + GetHashCode().ToString("X8") + " AUTO: " + AutoCorrectScaleAfterRecalc.ToString();
        }

        /// <summary>
        /// The kind's own text alone, without the hash or flag that ToString adds.
        /// </summary>
        public string GetTitle()
        {
            return Kind.ToString();
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every field, so the copy starts by sharing all references. The
        /// scale groups and the four colour storages are then cloned so that editing the copy does
        /// not change the original. CalcParams stays shared. A null group or colour stays null in
        /// the copy.
        /// </summary>
        public override object Clone()
        {
            TrendKindParameters temp = MemberwiseClone() as TrendKindParameters;
            temp.CalcParams = CalcParams; // без клонинга

            if (valueScaleGroups != null)
                temp.valueScaleGroups = valueScaleGroups.Clone() as TrendAdjustGroup<ValueScaleAdjust>;
            else
                temp.valueScaleGroups = null;

            if (gradientScaleGroups != null)
                temp.gradientScaleGroups = gradientScaleGroups.Clone() as TrendAdjustGroup<GradientScaleAdjust>;
            else
                temp.gradientScaleGroups = null;

            if (_DefaultBackColor != null)
                temp._DefaultBackColor = _DefaultBackColor.Clone() as ColorStorage;
            else
                temp._DefaultBackColor = null;

            if (_DefaultForeColor != null)
                temp._DefaultForeColor = _DefaultForeColor.Clone() as ColorStorage;
            else
                temp._DefaultForeColor = null;

            if (_DefaultGridColor != null)
                temp._DefaultGridColor = _DefaultGridColor.Clone() as ColorStorage;
            else
                temp._DefaultGridColor = null;

            if (_DefaultSecondaryColor != null)
                temp._DefaultSecondaryColor = _DefaultSecondaryColor.Clone() as ColorStorage;
            else
                temp._DefaultSecondaryColor = null;

            return (object)temp;
        }

        #endregion
    }
}
