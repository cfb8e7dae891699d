/*
 * Holds one trend slot's display layout. Its persisted choices (channel mode, user UIDs, matrix
 * and bands file names, value mode, width, scale group) are XML attributes. Runtime links such as
 * KindPars, ActiveBands, AvMatrix and the adjust objects are XmlIgnore and are supplied by the
 * caller. Units, bands mode and scale-group IDs are derived from KindPars, the base-class Kind and
 * ValueMode. Value-scale editing goes through Adj_ValueScale, where index 0 is the high limit and
 * index 1 the low one; ValidateValueScaleAdjust must run after KindPars is assigned to pick that
 * adjust, Clone deep-copies only the info sections, and ClearClonedLinks drops the shared runtime
 * links.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
    public class TrendSlotLayout:TrendBaseParameters,ICloneable
    {
        [XmlIgnore]
        public int InstanceID = 0;

        [XmlIgnore]
        public TrendErrorState _ErrorState;
        [XmlIgnore]
        public TrendErrorState ErrorState
        {
            get { return _ErrorState; }
            // Assigning OK also clears ErrorMessage; any other state leaves the current message in
            // place. Valid reads this property.
            set
            {
                _ErrorState = value;
                if (_ErrorState == TrendErrorState.OK)
                {
                    ErrorMessage = null;
                }
            }
        }


        [XmlIgnore]
        public string ErrorMessage = null;

        [XmlIgnore]
        public bool RequiresRecalculation = false;
        [XmlIgnore]
        public bool PrimaryRecalculation = false; // recalculation affects X grids ?

        [XmlIgnore]
        public string Title = null;


        [XmlIgnore]
        public string SubTitle = null; // info string, derived from Title

        
        [XmlAttribute(AttributeName = "ChannelsMode")]
        public TrendChannelConfigurationMode ChannelConfigMode;

        [XmlIgnore]
        public AverageMatrix AvMatrix = null;
        
        [XmlIgnore]
        public bool StatusBarEnabled = true;
        [XmlIgnore]
        public LeadJointType ChannelJointType = LeadJointType.Unknown;



        /// <summary>
        /// The active channel pair is set by SetChannels and read through ActivePrimaryUID and
        /// ActiveSecondaryUID; it is kept apart from the persisted user choice below.
        /// </summary>
        [XmlIgnore]
        private UID _PrimaryUID = UID.T990SlotID;
        [XmlIgnore]
        private UID _SecondaryUID = UID.T990SlotID;
        
        /// <summary>
        /// The user's persisted choice; Validate overwrites it for pulse, saturation and
        /// biofeedback kinds.
        /// </summary>
        [XmlAttribute(AttributeName = "UID")]
        public UID UserPrimaryUID = UID.T990SlotID;
        [XmlAttribute(AttributeName = "RUID")]
        public UID UserSecondaryUID = UID.T990SlotID;

        [XmlAttribute(AttributeName = "ChannelMatrix")]
        public string MatrixCompactFileName = null;

        [XmlIgnore]
        public bool InfoSectionsVisible = true;

        [XmlIgnore]
        public bool PresentInMontage = false;

        [XmlIgnore]
        public DataValueMode ValueMode;

        [XmlAttribute(AttributeName = "BandsName")]
        public string BandsCompactFileName = null;

        [XmlIgnore]
        public GradientScaleAdjust Adj_GradientScale = null;

        [XmlIgnore]
        public int Adjust_PersonalValueScale_GroupID =0x0; // irrelevant for clone, they are refreshed on every recalculation, P | DERIVED
        [XmlIgnore]
        public ValueScaleAdjust Adj_ValueScale = null;// irrelevant for clone, they are refreshed on every recalculation, P | DERIVED

        
        
        [XmlAttribute(AttributeName = "Wideness")]
        public int Wideness = 0;
        [XmlIgnore]
        public int PositionIndex_ = 0;

        // information samples (before Comment sample) placed above the Value sample in band
        [XmlIgnore]
        public List<TrendInfoSectionBase> InfoSectionList = null;
        public TrendSlotLayout(TrendKind Kind):base(Kind)
        {

        }
        /// <summary>
        /// Only the description's Kind reaches the base class; nothing else of Desc is kept.
        /// </summary>
        public TrendSlotLayout(TrendDescription Desc)
            : base(Desc.Kind)
        {

        }
        /// <summary>
        /// A parameterless constructor is required for XmlSerializer to create instances.
        /// </summary>
        public TrendSlotLayout() {}
        public bool Valid
        {
            get { return (ErrorState == TrendErrorState.OK); }
        }
        
        /// <summary>
        /// Without FullString every '|' is removed, e.g. "Alpha|Rel" becomes "AlphaRel". With
        /// FullString, or when Title is null, Title is returned as it is.
        /// </summary>
        public string GetSlotTitle(bool FullString = false)
        {
            if (!FullString)
            {
                if (Title != null)
                {
                    return Title.Replace("|", "");
                }
            }
            return Title;
            
        }


        
        /// <summary>
        /// Falls back to the name of KindPars.Kind when Title is null, so KindPars must be set in
        /// that case. SubTitle follows with a space in ChannelMatrix mode and in parentheses
        /// otherwise: Title "Alpha|Rel" with SubTitle "C3" gives "AlphaRel (C3)".
        /// </summary>
        public string GetContextMenuTitle()
        {
            string sOut = GetSlotTitle(false);
            StringBuilder sb = new StringBuilder();
            if (Title != null)
            {
                sb.Append(sOut);
            }
            else
            {
                sb.Append(KindPars.Kind.ToString());
            }

            if (!string.IsNullOrEmpty(SubTitle))
            {
                if (ChannelConfigMode == TrendChannelConfigurationMode.ChannelMatrix)
                {
                    sb.AppendFormat(" {0}", this.SubTitle);
                }
                else
                {
                    sb.AppendFormat(" ({0})", this.SubTitle);
                }
            }
            return sb.ToString();

        }


        public UID ActivePrimaryUID
        {
            get { return _PrimaryUID; }
        }
        /// <summary>
        /// True only when the user primary UID is T991SlotID; the secondary choice plays no part.
        /// </summary>
        public bool AutoUIDSelection
        {
            get { return (UserPrimaryUID == UID.T991SlotID); }
        }
        public UID ActiveSecondaryUID
        {
            get { return _SecondaryUID; }
        }


        public void SetChannels(UID _PrimaryUID,UID _SecondaryUID)
        {
            this._PrimaryUID = _PrimaryUID;
            this._SecondaryUID = _SecondaryUID;
        }

        /// <summary>
        /// Persisted as the enum's integer text. Text that does not parse as an int falls back to
        /// Base, and any parsed int is cast to DataValueMode as it stands.
        /// </summary>
        [XmlAttribute(AttributeName = "ValueMode")]
        public string __ValueMode
        {
            get { return ((int)ValueMode).ToString(); }
            set
            {
                int v = 0;
                if (int.TryParse(value, out v))
                {
                    ValueMode = (DataValueMode)v;
                }
                else
                {
                    ValueMode = DataValueMode.Base;
                }
            }
        }
        /// <summary>
        /// ValueMode only matters when the kind's value units are Watts, SqrtWatts or VoltASquared:
        /// Power, Amp and SqrtAmp then map to Watts, VoltASquared and SqrtWatts, e.g. Watts with
        /// Amp yields VoltASquared. An expression trend whose ActiveBands are not all in base units
        /// reports MixedUnits. Other modes and units return KindPars.Value_Units unchanged, and a
        /// null KindPars gives Unspecified.
        /// </summary>
        public MeasureUnits GetValueUnits()
        {
            if (KindPars == null)
            {
                return MeasureUnits.Unspecified;
            }
            if (KindPars.Value_Units == MeasureUnits.Watts || KindPars.Value_Units ==MeasureUnits.SqrtWatts  ||KindPars.Value_Units == MeasureUnits.VoltASquared)
            {
                bool Allow = true;
                if (KindPars.Kind.BaseType == TrendBaseDataType.Expressions && ActiveBands != null)
                {
                    Allow = ActiveBands.AllBaseUnits;
                }
                if(Allow)
                {
                    switch (ValueMode)
                    {
                        case DataValueMode.Power:
                            return MeasureUnits.Watts;
                        case DataValueMode.Amp:
                            return MeasureUnits.VoltASquared;
                        case DataValueMode.SqrtAmp:
                            return MeasureUnits.SqrtWatts;
                    }
                }
                else
                {
                    return MeasureUnits.MixedUnits;
                }
            }
            return KindPars.Value_Units;
        }

        /// <summary>
        /// Same rules as GetValueUnits, applied to KindPars.VerticalScale_Units.
        /// </summary>
        public MeasureUnits GetScaleUnits()
        {
            if (KindPars == null)
            {
                return MeasureUnits.Unspecified;
            }
            if (KindPars.VerticalScale_Units == MeasureUnits.Watts|| KindPars.VerticalScale_Units == MeasureUnits.SqrtWatts|| KindPars.VerticalScale_Units == MeasureUnits.VoltASquared)
            {
                bool Allow = true;
                if (KindPars.Kind.BaseType == TrendBaseDataType.Expressions && ActiveBands != null)
                {
                    Allow = ActiveBands.AllBaseUnits;
                }
                if (Allow)
                {
                    switch (ValueMode)
                    {
                        case DataValueMode.Power:
                            return MeasureUnits.Watts;
                        case DataValueMode.Amp:
                            return MeasureUnits.VoltASquared;
                        case DataValueMode.SqrtAmp:
                            return MeasureUnits.SqrtWatts;

                    }
                }
                else
                {
                    return MeasureUnits.MixedUnits;
                }
            }
            return KindPars.VerticalScale_Units;
        }
        


        
        [XmlIgnore]
        public BandSet ActiveBands { get; set; }
        /// <summary>
        /// Reads the base-class Kind, not KindPars. An expression trend needs an expression unless
        /// ActiveBands is known and holds none, in which case a band set is enough; a null
        /// ActiveBands keeps ExpressionForBank, and every other base type needs a band set.
        /// </summary>
        public RequiredBandsMode GetBandsMode()
        {


            if (Kind.BaseType == TrendBaseDataType.Expressions) // EXPRESSION MODE
            {
                if (ActiveBands != null)
                {
                    if (!ActiveBands.ContainsExpression)
                    {
                        return RequiredBandsMode.BandSetForBank;
                    }
                }
                return RequiredBandsMode.ExpressionForBank;
            }
            else // basic bands or SMOOTHED bands
            {
                return RequiredBandsMode.BandSetForBank;
            }
        }
        /// <summary>
        /// FFTEx and FFTCore get 2, raised to 3 only in ChannelMatrix mode with a TrendAverage
        /// matrix that has negative values; every other type gets 0. KindPars must be set.
        /// </summary>
        public int GetGradientScaleAdjustID()
        {
            int GrID = 0;
            TrendBaseDataType bType = KindPars.Kind.BaseType;
            switch (bType)
            {
                case TrendBaseDataType.FFTEx:
                case TrendBaseDataType.FFTCore:
                    GrID = 2;
                    if (ChannelConfigMode == TrendChannelConfigurationMode.ChannelMatrix)
                    {
                        if (AvMatrix != null)
                        {
                            if (AvMatrix.Mode == AverageMatrixMode.TrendAverage)
                            {
                                if (AvMatrix.NegativePresent)
                                {
                                    GrID = 3; // some Average matrices do not require normalization
                                }
                            }
                        }
                    }
                    break;
                default:
                    GrID = 0;
                    break;
            }
            return GrID;
        }

        // adjustment
        public bool ChangeNormalization(int Dir)
        {
            // Without a gradient adjust nothing changes and false is returned; otherwise the
            // adjust's own result is passed through.
            if (Adj_GradientScale == null) return false;
            return Adj_GradientScale.ChangeNormalization(Dir);
        }

        /// <summary>
        /// Normalization is offered only when a gradient adjust with an active scale exists and
        /// that scale's ServiceID is not "empty".
        /// </summary>
        public bool NormalizationAvailable()
        {
            if (Adj_GradientScale == null) return false;
            if (Adj_GradientScale.ActiveScale == null) return false;
            if (Adj_GradientScale.ActiveScale.Parameters.ServiceID == "empty") return false;
            return true;
        }

        /// <summary>
        /// Persisted as ScaleGroupID. Group 0 is written as null, so the attribute is omitted. On
        /// read, text that does not parse yields 0, and a missing attribute leaves the field as it
        /// was.
        /// </summary>
        [XmlAttribute(AttributeName = "ScaleGroupID")]
        public string __Adjust_PersonalValueScale_GroupID
        {
            get { return (Adjust_PersonalValueScale_GroupID == 0) ? (null) : (Adjust_PersonalValueScale_GroupID.ToString()); }
            set
            {
                if (value != null)
                {
                    Adjust_PersonalValueScale_GroupID = 0;
                    int EID = -1;
                    if (int.TryParse(value, out EID))
                    {
                        Adjust_PersonalValueScale_GroupID = EID;
                    }
                }
            }
        }

        /// <summary>
        /// Derives the value-scale group for the base type, stores it in
        /// Adjust_PersonalValueScale_GroupID and returns it. The fixed IDs are Impedance 1, DC 5,
        /// FFTEx 4/2/1 for SqrtAmp/Amp/other modes, and 0 for unlisted types. KindPars must be set.
        /// </summary>
        public int UpdateValueScaleAdjustID()
        {
            int GrID = 0;
            TrendBaseDataType bType = KindPars.Kind.BaseType;
            switch (bType)
            {
                case TrendBaseDataType.Impedance: // share amount of fixed adjusts
                    GrID = 1;
                    Adjust_PersonalValueScale_GroupID = GrID;
                    break;
                case TrendBaseDataType.DC: // share amount of fixed adjusts
                    GrID = 5;
                    Adjust_PersonalValueScale_GroupID = GrID;
                    break;
                case TrendBaseDataType.Expressions: // share amount of fixed adjusts
                    {
                        if (!string.IsNullOrEmpty(BandsCompactFileName))
                        {
                            int d1 = 0;
                            // Hash of the bands file name: each character's low byte times its
                            // 1-based position, XORed together. For "AB": 65*1=65, 66*2=132, and
                            // 65^132=197.
                            for (int iChar = 0, sLen = BandsCompactFileName.Length; iChar < sLen; iChar++)
                            {
                                byte c1 = (byte)BandsCompactFileName[iChar];
                                d1 ^= (((int)c1) * (iChar + 1));
                            }
                            // Shifted left by 8, so 197 becomes 0xC500; a hash of 0 leaves the
                            // trend without a group, the same as an empty name.
                            Adjust_PersonalValueScale_GroupID = (d1 << 8);
                        }
                        else
                        {
                            Adjust_PersonalValueScale_GroupID = 0x0;
                        }
                        if (Adjust_PersonalValueScale_GroupID != 0)
                        {

                            // The mask keeps bits 4 to 27 and clears the low mode bits. Power then
                            // sets bit 0 and SqrtAmp sets bit 1, so 0xC500 in Power mode becomes
                            // 0xC501; other modes add no flag.
                            int NewGroupID = Adjust_PersonalValueScale_GroupID & 0x0FFFFFF0;
                            if (ValueMode == DataValueMode.Power)
                            {
                                NewGroupID |= 0x1;
                            }
                            else if (ValueMode == DataValueMode.SqrtAmp)
                            {
                                NewGroupID |= 0x02;
                            }
                            bool Added = false;
                            ValueScaleAdjust vsa = KindPars.GetValueScaleAdjust(NewGroupID, ref Added);
                            if (vsa != null)
                            {
                                GrID = NewGroupID;
                            }
                            Adjust_PersonalValueScale_GroupID = NewGroupID;

                        }
                        GrID = Adjust_PersonalValueScale_GroupID;
                        break;
                    }
                case TrendBaseDataType.Bands:
                    // Band trends combine flags: one mode bit (SqrtAmp 0x04, Amp 0x02, otherwise
                    // 0x01) plus 0x10 for a ChannelMatrix TrendAverage matrix with negatives, so
                    // Amp with such a matrix gives 0x12.
                    switch (ValueMode)
                    {
                        case DataValueMode.SqrtAmp: // share amount of fixed adjusts
                            GrID |= 0x04;
                            break;
                        case DataValueMode.Amp: // share amount of fixed adjusts
                            GrID |= 0x02;
                            break;
                        default:
                            GrID |= 0x01;
                            break;

                    }
                    if (ChannelConfigMode == TrendChannelConfigurationMode.ChannelMatrix)
                    {
                        if (AvMatrix != null)
                        {
                            if (AvMatrix.Mode == AverageMatrixMode.TrendAverage)
                            {
                                if (AvMatrix.NegativePresent)
                                {
                                    GrID |= 0x10; // some Average matrices do not require normalization
                                }
                            }
                        }
                    }
                    Adjust_PersonalValueScale_GroupID = GrID;
                    break;
                case TrendBaseDataType.FFTEx:
                    switch (ValueMode)
                    {
                        case DataValueMode.SqrtAmp: // share amount of fixed adjusts
                            GrID = 4;
                            break;
                        case DataValueMode.Amp: // share amount of fixed adjusts
                            GrID = 2;
                            break;
                        default:
                            GrID = 1;
                            break;
                    }
                    Adjust_PersonalValueScale_GroupID = GrID;
                    break;

                default:
                    GrID = 0;
                    Adjust_PersonalValueScale_GroupID = GrID;
                    break;
            }


           
            return GrID;
        }




        /// <summary>
        /// Writes the high value at index 0 and validates it. The result compares the old value
        /// with the validated one, so a change is reported only if the value left after validation
        /// differs. Without an adjust nothing happens.
        /// </summary>
        public bool SetSingleScale(double ScaleValue)
        {
            if (Adj_ValueScale == null) return false;
            double PrevValue = Adj_ValueScale[0].Value;
            Adj_ValueScale[0].Value = ScaleValue;
            Adj_ValueScale[0].Validate();
            return (PrevValue != Adj_ValueScale[0].Value);
        }

        public double GetSingleScale()
        {
            if (Adj_ValueScale == null) return 0.0;
            return Adj_ValueScale[0].Value;
        }

        /// <summary>
        /// A two-dimension adjust takes high at index 0 and low at index 1. High is validated
        /// against the new low first, then low against the validated high, so this order decides
        /// which limit yields. A one-dimension adjust takes only the high value; any other
        /// dimension count changes nothing and returns false.
        /// </summary>
        public bool SetDoubleScales(double ScaleLowValue, double ScaleHighValue)
        {
            if (Adj_ValueScale == null) return false;
            if (Adj_ValueScale.Dimensions == 2)
            {
                double PrevValue = Adj_ValueScale[0].Value;
                double PrevLowValue = Adj_ValueScale[1].Value;
                Adj_ValueScale[0].Value = ScaleHighValue;
                Adj_ValueScale[1].Value = ScaleLowValue;
                Adj_ValueScale.ValidateAsHigh(Adj_ValueScale[0], Adj_ValueScale[1]);
                Adj_ValueScale.ValidateAsLow(Adj_ValueScale[1], Adj_ValueScale[0]);
                return ((PrevValue != Adj_ValueScale[0].Value) || (PrevLowValue != Adj_ValueScale[1].Value));
            }
            else if (Adj_ValueScale.Dimensions == 1)
            {
                double PrevValue = Adj_ValueScale[0].Value;
                Adj_ValueScale[0].Value = ScaleHighValue;
                Adj_ValueScale[0].Validate();
                return (PrevValue != Adj_ValueScale[0].Value);
            }
            return false;
        }

        public void GetDoubleScales(ref double ScaleLowValue, ref double ScaleHighValue)
        {
            // Both outputs are zeroed first, so a missing adjust reads as 0..0 and a one-dimension
            // adjust reports a low of 0.
            ScaleLowValue = 0.0;
            ScaleHighValue = 0.0;
            if (Adj_ValueScale == null) return;
            if (Adj_ValueScale.Dimensions == 2)
            {
                ScaleHighValue = Adj_ValueScale[0].Value;
                ScaleLowValue = Adj_ValueScale[1].Value;
                return;
            }
            else if (Adj_ValueScale.Dimensions == 1)
            {
                ScaleHighValue = Adj_ValueScale[0].Value;
            }
        }

        public double GetValueFactor(double Height)
        {
            double s = 0;
            return GetValueFactor(Height,ref s);
        }
		
        /// <summary>
        /// Returns Height / (high - low), e.g. high 100, low -50 and Height 300 give 2. A NaN or
        /// infinite high, or a range of zero or less (including the 0..0 of a missing adjust),
        /// returns -1.
        /// </summary>
        public double GetValueFactor(double Height,ref double low)
        {
            double scale = 0.0;
            low = 0.0;
            GetDoubleScales(ref low, ref scale);
            if (double.IsNaN(scale)) return -1.0;
            if (double.IsInfinity(scale)) return -1.0;
            double total = scale - low;
            if (total <= 0.0) return -1.0;
            return Height/total;           
        }
        /// <summary>
        /// Steps one limit by Dir through the entry's Change method, then revalidates the pair.
        /// Index 0 is checked as high against index 1, or against null when there is one dimension;
        /// index 1 is checked as low against index 0. An index outside 0..Dimensions-1, or a
        /// missing or zero-dimension adjust, returns false with no change.
        /// </summary>
        public bool ChangeScaleCore(int ScaleIndex, int Dir)
        {
            if (Adj_ValueScale == null) return false;
            int nDim = Adj_ValueScale.Dimensions;
            if (nDim == 0) return false;
            if (ScaleIndex < 0) return false;
            if (ScaleIndex >= nDim) return false;
            double PrevValue = Adj_ValueScale[ScaleIndex].Value;
            // special scale validation rules
            if ((Dir == 0) && (Kind.BaseType == TrendBaseDataType.AEEG))
            {
                switch (Kind.Modification)
                {
                    // in case symmetric scale with step of 15uV is required, need to adjust manual by step of 7.5 (15/2), but current logic works
                    // with integer steps (-1,+1) only.Symmetric Scale adjust event (replace eeg button) is NOT at this point, and modus operandi is not simple.
                    // So, to avoid changes i core base steps - code checks at this point of calc whether this is a symmetric mode by modifaction. this solution is stub
                    // and quick. If changes in AEEG valuescale adjust will be required the better approach is to be managed - may have net good impact.
                    case 8: // AEEG8
                    case 9: // AEEG7,AEEG6,AEEG5
                        // DefaultValue becomes 30 on every dimension, not only the one being
                        // changed, before Change(Dir) runs.
                        for (int nidx = 0; nidx < Adj_ValueScale.Dimensions; nidx++)
                        {
                            Adj_ValueScale[nidx].DefaultValue = 30;
                        }
                        break;
                }                
            }
            Adj_ValueScale[ScaleIndex].Change(Dir);
            if (ScaleIndex == 0) //////HIGH
            {
                if (nDim == 2)
                {
                    Adj_ValueScale.ValidateAsHigh(Adj_ValueScale[0], Adj_ValueScale[1]);
                }
                else
                {
                    Adj_ValueScale.ValidateAsHigh(Adj_ValueScale[0], null);
                }
            }
            else if (ScaleIndex == 1) //////LOW
            {
                if (nDim == 2)
                {
                    Adj_ValueScale.ValidateAsLow(Adj_ValueScale[1], Adj_ValueScale[0]);
                }
            }
            return (PrevValue != Adj_ValueScale[ScaleIndex].Value);
        }


        /// <summary>
        /// Picks the value-scale adjust for the current group, reusing Adj_ValueScale when its ID
        /// already matches and otherwise asking KindPars for one. A newly created adjust, or one
        /// whose dimension count had to change, is initialised from DefAdj when DefAdj has the same
        /// dimension count, and from the KindPars defaults otherwise. Mandatory settings and range
        /// validation then run whenever an adjust is kept; kinds that need no value scale end with
        /// Adj_ValueScale null.
        /// </summary>
        public void ValidateValueScaleAdjust(ValueScaleAdjust DefAdj = null)
        {

            if (!KindPars.RequiresValueScaleAdjust)
            {
                Adj_ValueScale = null;
                return;
            }
            // This call also rewrites Adjust_PersonalValueScale_GroupID, so the stored group
            // reflects the current ValueMode and bands file name.
            int GroupID = UpdateValueScaleAdjustID();
            bool AdjRenew = true;

            if (Adj_ValueScale != null)
            {
                if(Adj_ValueScale.ID == GroupID)
                {
                    AdjRenew = false;
                }
            }
            bool Fresh = false;
            if(AdjRenew)
            {
                bool fr = false;
                Adj_ValueScale = KindPars.GetValueScaleAdjust(GroupID,ref fr);
                Fresh = fr; 
            }
            if (Adj_ValueScale == null) return;
            
            // The dimension count comes from KindPars on each call; a mismatch resizes the adjust
            // and forces re-initialisation below, even for a reused adjust.
            int Dim = KindPars.GetValueScaleAdjustDimensions();
            if (Adj_ValueScale.Dimensions != Dim)
            {
                Adj_ValueScale.Dimensions = Dim;
                Fresh = true;
            }

            if (Fresh)
            {
                bool DefUsed = true;
                if (DefAdj != null)
                {
                    if (DefAdj.Dimensions == Adj_ValueScale.Dimensions)
                    {
                        for (int nd = 0; nd < DefAdj.Dimensions; nd++)
                        {
                            Adj_ValueScale[nd].Value = DefAdj[nd].Value;
                        }
                        DefUsed = false;
                    }
                }
                if (DefUsed)
                {
                    KindPars.SetDefaultValueScaleAdjust(Adj_ValueScale);
                }
            }
            KindPars.SetMandatoryValueScaleAdjust(Adj_ValueScale);
            Adj_ValueScale.Validate();// just to check the value is in range
        }
        public void Validate()
        {
            // Forces fixed user UID pairs for pulse, saturation and the two biofeedback kinds;
            // every other kind keeps the user's choice.
            switch (Kind.BaseType)
            {
                case TrendBaseDataType.Pulse:
                    UserPrimaryUID = UID.T640SlotID;
                    UserSecondaryUID = UID.T991SlotID;
                    break;
                case TrendBaseDataType.Saturation:
                    UserPrimaryUID = UID.T641SlotID;
                    UserSecondaryUID = UID.T991SlotID;
                    break;
                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    UserPrimaryUID = UID.T991SlotID;
                    UserSecondaryUID = UID.T991SlotID;
                    break;
                default: break;
            }
        }

        public void ClearDependencies()
        {
            // Marks the layout with InstanceID -1, resets the scale group to 0 so it is derived
            // again, and points each info section's TrendLayout back at this object.
            InstanceID = -1;
            Adjust_PersonalValueScale_GroupID = 0;
            if (InfoSectionList != null)
            {
                foreach (TrendInfoSectionBase infoSection in InfoSectionList)
                {
                    infoSection.TrendLayout = this;
                }
            }
        }
        [XmlIgnore]
        public TrendKindParameters KindPars { get; set; }
        public void Assign(TrendKindParameters KindPars)
        {
            // Attaches the kind parameters that units, group IDs and value-scale validation read.
            this.KindPars = KindPars;
        }

        public void SetRecentParameters()
        {
            // Takes KindPars.RecentValueMode only when the kind's CommandAvail includes
            // AllowValueMode; otherwise ValueMode is left alone.
            if (KindPars == null) return;
            if ((KindPars.CommandAvail & (TrendCommandsAvailability.AllowValueMode)) > 0)
            {
                ValueMode = KindPars.RecentValueMode;
           }
        }
        public override string ToString()
        {
            return "SLOTLAYOUT " + Kind.ToString() + " ChCMode= " + ChannelConfigMode.ToString() + " Mat= " + ((MatrixCompactFileName != null) ? MatrixCompactFileName : "NULl") + " REQUIRES RECACL: " + RequiresRecalculation.ToString() + " HASH: " + GetHashCode().ToString();
        }
        public void ClearClonedLinks()
        {
            // Drops the runtime links a MemberwiseClone shares with its source and sets ErrorState
            // to Unknown; since that is not OK, ErrorMessage is kept.
            this.AvMatrix = null;
            this.ActiveBands = null;
            this.Adj_ValueScale = null;
            this.Adj_GradientScale = null;
            this.KindPars = null;
            this.InfoSectionList = null;
            this.ErrorState = TrendErrorState.Unknown;
        }
        public override object Clone()
        {
            // Shallow copy except InfoSectionList, which gets a new list of cloned sections;
            // AvMatrix, ActiveBands, KindPars and both adjusts stay shared until ClearClonedLinks
            // is called.
            TrendSlotLayout clone = MemberwiseClone() as TrendSlotLayout;

            if (this.InfoSectionList != null)
            {
                clone.InfoSectionList = new List<TrendInfoSectionBase>();
                foreach (TrendInfoSectionBase source in this.InfoSectionList)
                {
                    TrendInfoSectionBase tgt = source.Clone() as TrendInfoSectionBase;
                    clone.InfoSectionList.Add(tgt);
                }
            }
            else
            {
                clone.InfoSectionList = null;
            }
            return clone;
        }
    }
}
