/*
 * Holds the serializable description of a trend's kind and calculation parameters, plus helpers
 * that classify request modes and error states. TrendKind pairs a base data type with a
 * modification number and writes them to XML as name, type-code and modification attributes. It
 * also groups related base types into families for compatibility checks. TrendBaseParameters
 * carries a TrendKind, and TrendCalculationParameters adds a retention time and a runtime-only
 * KindParameters reference, with virtual SetDefaults, SetMandatory and Validate hooks for derived
 * types. The XmlInclude list on TrendCalculationParameters lets XmlSerializer read and write those
 * derived types through the base type.
 */
using System;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{

    public abstract class TrendBaseParameters : ICloneable
    {
        /// <summary>
        /// Serialized as a TrendKind element; the default converts TrendBaseDataType.None through
        /// the implicit operator into kind None with modification 0.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "TrendKind")]
        public TrendKind Kind = TrendBaseDataType.None;

        public TrendBaseParameters()
        {

        }

        public TrendBaseParameters(TrendKind Kind)
        {
            this.Kind = Kind;
        }

        /// <summary>
        /// Wraps the data type with modification 0.
        /// </summary>
        public TrendBaseParameters(TrendBaseDataType DataType)
        {
            this.Kind = new TrendKind(DataType, 0);
        }

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return Kind.ToString();
        }
    }

    /// <summary>
    /// XmlType renames the serialized type to TrendCalc.
    /// </summary>
    [System.Xml.Serialization.XmlType("TrendCalc")]
    [System.Xml.Serialization.XmlInclude(typeof(TrendSpectrumCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendAEEGCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendShredderCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendHRExCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(Trends.TrendAmpChaserCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendBodyPosCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendChaserCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendBFBCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendImpedanceCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendDCCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendBatteryCalculationParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(TrendDataEventsCalculationParameters))]
    public class TrendCalculationParameters : TrendBaseParameters
    {
        /// <summary>
        /// Written as the Retention attribute; SetDefaults resets it to 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Retention")]
        public int RetentionMilliseconds = 0;

        public TrendCalculationParameters(TrendKind Kind) :
            base(Kind)
        {

        }

        public TrendCalculationParameters() :
            base()
        {

        }

        /// <summary>
        /// Converts a duration to a sample count; multiplying before the integer division keeps
        /// small results: 250 Hz and 10 ms give 2500 / 1000 = 2, where dividing first would give 0.
        /// Fractions are truncated, so 3 ms at 250 Hz gives 0.
        /// </summary>
        public int GetTicks(int LengthMilliseconds, int SamplingFrequency)
        {
            return (SamplingFrequency * LengthMilliseconds) / 1000;
        }

        /// <summary>
        /// Excluded from XML and settable only through SetKindParameters or the constructor taking
        /// it, so a deserialized instance has it null until it is set again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TrendKindParameters KindPars { get; private set; }

        public void SetKindParameters(TrendKindParameters KindPars)
        {
            this.KindPars = KindPars;
        }

        /// <summary>
        /// Kind is not taken from the given parameters; it keeps its default of None.
        /// </summary>
        public TrendCalculationParameters(TrendKindParameters KindPars)
        {
            SetKindParameters(KindPars);
        }

        /// <summary>
        /// The base versions of these three hooks only reset RetentionMilliseconds or do nothing;
        /// derived types can override them.
        /// </summary>
        public virtual void SetDefaults()
        {
            RetentionMilliseconds = 0;
        }

        public virtual void SetMandatory()
        {

        }

        public virtual void Validate()
        {

        }

    }


    public static class TrendRequestModeExtentions
    {
        /// <summary>
        /// True for five modes: ExceptSelected, ExceptPointed, Selected, Pointed and Exact; any
        /// other mode returns false.
        /// </summary>
        public static bool TrendLinkRequired(this TrendRequestMode mode)
        {
            return mode == TrendRequestMode.ExceptSelected ||
                mode == TrendRequestMode.ExceptPointed ||
                mode == TrendRequestMode.Selected ||
                mode == TrendRequestMode.Pointed ||
                mode == TrendRequestMode.Exact;
        }
    }

    /// <summary>
    /// Value type, so it is copied on assignment; it only stores the three values it is given.
    /// </summary>
    public struct MatrixUID
    {
        public UID uid;
        public float Weight;
        public GenericAlign Align;

        public MatrixUID(UID uid, float Weight, GenericAlign Align)
        {
            this.uid = uid;
            this.Weight = Weight;
            this.Align = Align;
        }
    }

    public static class TrendErrorStateExtentions
    {
        /// <summary>
        /// Returns true for the nine listed channel states; all other states, including the
        /// mandatory-channel and not-measured ones, return false.
        /// </summary>
        public static bool IsChannelRelatedError(this TrendErrorState state)
        {
            switch (state)
            {
                case TrendErrorState.ChannelPrimaryInvalid:
                case TrendErrorState.ChannelSecondaryInvalid:
                case TrendErrorState.ChannelReferentInvalid:
                case TrendErrorState.ChannelNotAssigned:
                case TrendErrorState.ChannelAutoNothingFound:
                case TrendErrorState.ChannelNotExists:
                case TrendErrorState.ChannelNotRegistered:
                case TrendErrorState.ChannelDeviceMismatch:
                case TrendErrorState.ChannelInvalid:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false for the 25 listed states, which include every state IsChannelRelatedError
        /// accepts, and true for all others. When InputMode is false, GlobalSessionNotSecured also
        /// gives false; with InputMode true it gives true.
        /// </summary>
        public static bool RecalculateReasonable(this TrendErrorState state, bool InputMode)
        {
            bool Result = false;
            switch (state)
            {
                case TrendErrorState.GlobalInputModeNotSupported:
                case TrendErrorState.ChannelMandatoryNotExists:
                case TrendErrorState.ChannelMandatoryNotRegistered:
                case TrendErrorState.ChannelNotMeasured_Impedance:
                case TrendErrorState.ChannelNotMeasured_DC:
                case TrendErrorState.ChannelNotAvailable_Impedance:
                case TrendErrorState.ChannelNotAvailable_DC:
                case TrendErrorState.ChannelNotAvailable_Battery:
                case TrendErrorState.ChannelNotRegistered:
                case TrendErrorState.ChannelPrimaryInvalid:
                case TrendErrorState.ChannelSecondaryInvalid:
                case TrendErrorState.ChannelReferentInvalid:
                case TrendErrorState.ChannelDeviceMismatch:
                case TrendErrorState.ChannelInvalid:
                case TrendErrorState.ChannelNotExists:
                case TrendErrorState.ChannelNotAssigned:
                case TrendErrorState.ChannelAutoNothingFound:
                case TrendErrorState.ChannelMatrixUnformed:
                case TrendErrorState.OccurrenceForMandatoryUID_NotCalculatable:
                case TrendErrorState.BandSetNotAssigned_:
                case TrendErrorState.BandSetNotAssignedExpression:
                case TrendErrorState.BandSetNotValid:
                case TrendErrorState.BandSetNotValidExpression:
                  case TrendErrorState.BandSetEmpty:
                    case TrendErrorState.KindRestricted:
                    break;
                default:
                    Result = true;
                    break;
            }
            if ((Result) && (!InputMode))
            {
                if (state == TrendErrorState.GlobalSessionNotSecured)
                {
                    Result = false;
                }
            }
            return Result;
        }
    }

    public struct TrendKind
    {
        /// <summary>
        /// Not serialized directly; the TypeCode attribute carries its numeric value instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TrendBaseDataType BaseType;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Mod")]
        public ushort Modification;

        /// <summary>
        /// The setter discards its input, so reading XML restores BaseType from TypeCode alone.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "TypeName")]
        public string __TypeName
        {
            get
            {
                return BaseType.ToString();
            }
            set
            {
                //do nothing
            }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "TypeCode")]
        public string __TypeCode
        {
            get
            {
                return CommonProc.DWORDToStr((uint)BaseType, headcode: 16);
            }
            // Parses the text with StrToDWORD and casts it to the enum in both branches, so an
            // undefined code is kept as its raw number rather than rejected.
            set
            {
                UInt32 V = CommonProc.StrToDWORD(value, headcode: 16);
                if (Enum.IsDefined(typeof(TrendBaseDataType), V))
                {
                    this.BaseType = (TrendBaseDataType)V;
                }
                else
                {
                    this.BaseType = (TrendBaseDataType)V;
                }
            }
        }

        /// <summary>
        /// Combines the base type and modification with a bitwise OR, so the modification's bits
        /// are merged into the base type's number.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public uint Value { get { return (uint)BaseType | Modification; } }

        /// <summary>
        /// Maps related base types onto one family. Pulse, Saturation and Chaser share Chaser, the
        /// two biofeedback types share BioFeedBack, and Shredder and Envelope share Shredder.
        /// FFTEx, Bands, Expressions, HystoBands and FFTCore share FFTCore. Spikes and SleepStages
        /// map to None, and any other type maps to itself.
        /// </summary>
        public TrendBaseDataType ShardBaseDataType
        {
            get
            {
                switch (BaseType)
                {
                    case TrendBaseDataType.Spikes:
                    case TrendBaseDataType.SleepStages:
                        return TrendBaseDataType.None;
                    case TrendBaseDataType.Pulse:
                    case TrendBaseDataType.Saturation:
                    case TrendBaseDataType.Chaser:
                        return TrendBaseDataType.Chaser;
                    case TrendBaseDataType.BioFeedBack:
                    case TrendBaseDataType.BioFeedBackTotal:
                        return TrendBaseDataType.BioFeedBack;
                    case TrendBaseDataType.Shredder:
                    case TrendBaseDataType.Envelope:
                        return TrendBaseDataType.Shredder;
                    case TrendBaseDataType.FFTEx:
                    case TrendBaseDataType.Bands:
                    case TrendBaseDataType.Expressions:
                    case TrendBaseDataType.HystoBands:
                    case TrendBaseDataType.FFTCore:
                        return TrendBaseDataType.FFTCore;
                    default:
                        return BaseType;
                }
            }
        }


        public TrendKind(TrendBaseDataType BaseType, ushort Modification)
        {
            this.BaseType = BaseType;
            this.Modification = Modification;
        }

        /// <summary>
        /// Only four occurrence types have a trend type; all others give None.
        /// </summary>
        public static TrendBaseDataType GlobalOccurrenceTypeToTrendType(GlobalOccurrenceType OccurrenceType)
        {
            switch (OccurrenceType)
            {
                case GlobalOccurrenceType.HRVPeaks:
                    return TrendBaseDataType.HR;
                case GlobalOccurrenceType.Spikes:
                    return TrendBaseDataType.Spikes;
                case GlobalOccurrenceType.BodyPos:
                    return TrendBaseDataType.BodyPos;
                case GlobalOccurrenceType.AmpTracking:
                    return TrendBaseDataType.AmpChase;
                default:
                    return TrendBaseDataType.None;
            }
        }

        public TrendKind(GlobalOccurrenceType OccurrenceType)
        {
            TrendBaseDataType BaseType = GlobalOccurrenceTypeToTrendType(OccurrenceType);
            this.BaseType = BaseType;
            this.Modification = 0;
        }

        /// <summary>
        /// Exact match on both base type and modification.
        /// </summary>
        public bool TheSameAs(TrendKind kind2)
        {
            return BaseType == kind2.BaseType && Modification == kind2.Modification;
        }

        /// <summary>
        /// Besides an exact match, two kinds are compatible only when their modifications are equal
        /// and both fall in the FFTCore family. Example: Bands and HystoBands with the same
        /// modification are compatible, but Pulse and Saturation are not, though both are in the
        /// Chaser family.
        /// </summary>
        public bool CompatibleWith(TrendKind OtherKind)
        {
            if (this.TheSameAs(OtherKind))
            {
                return true;
            }
            if (Modification == OtherKind.Modification)
            {
                TrendBaseDataType BaseType = ShardBaseDataType;
                if ((BaseType == TrendBaseDataType.FFTCore) && (BaseType == OtherKind.ShardBaseDataType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each of these static properties returns a new value with modification 0.
        /// </summary>
        static public TrendKind None
        {
            get
            {
                return new TrendKind(TrendBaseDataType.None, 0);
            }
        }

        static public TrendKind All
        {
            get
            {
                return new TrendKind(TrendBaseDataType.All, 0);
            }
        }

        static public TrendKind Biofeedback
        {
            get
            {
                return new TrendKind(TrendBaseDataType.BioFeedBack, 0);
            }
        }

        static public TrendKind BiofeedbackTotal
        {
            get
            {
                return new TrendKind(TrendBaseDataType.BioFeedBackTotal, 0);
            }
        }

        /// <summary>
        /// Lets a TrendBaseDataType be used wherever a TrendKind is expected, as in the initializer
        /// of TrendBaseParameters.Kind; the modification is always 0.
        /// </summary>
        public static implicit operator TrendKind(TrendBaseDataType BaseDataType)
        {
            return new TrendKind(BaseDataType, 0);
        }

        /// <summary>
        /// Produces the base type name, then the modification in brackets, then "=" and Value as
        /// eight uppercase hexadecimal digits.
        /// </summary>
        public override string ToString()
        {
            return BaseType.ToString() + "[" + Modification.ToString() + "]=" + Value.ToString("X8");
        }
    }
}
