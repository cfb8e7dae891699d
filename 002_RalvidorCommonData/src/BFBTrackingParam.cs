/*
 * Describes one tracked value for an active biofeedback setting: its line colour, its display
 * flags and a processing mode that passes samples through raw, through a BFBFilter or through a
 * moving average. The settings are stored in XML, and MultiValue holds the mode's parameter as an
 * integer. Init must run after loading or cloning, because it builds the filter or the averaging
 * buffer from MultiValue and the sampling frequency. GetProcessedValue then transforms each
 * incoming sample. Available decides from the flags whether the parameter shows in input, view,
 * test and total modes.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Drawing;
    using System.Xml.Serialization;

    // Параметр отслеживания для активной настройки
    [XmlType("BFBTrackingParam")]
    public class BFBTrackingParam : ICloneable
    {
        public const int RawBFBValueInvalid = int.MaxValue;
        /// <summary>
        /// Upper clamp used by ConvertToBinary, which keeps every converted value below
        /// RawBFBValueInvalid (int.MaxValue).
        /// </summary>
        public const int RawBFBValueMax = 2000000000;

        [XmlAttribute(AttributeName = "Type")]
        public BFBTrackingType ParamType;

        [XmlElement]
        public ColorStorage LineColor = new ColorStorage();

        [XmlIgnore]
        public double LastValue;

        [XmlIgnore]
        public double Value;

        [XmlIgnore]
        public BFBFilter BFilter;

        [XmlIgnore]
        public int MultiValue;

        [XmlIgnore]
        public BFBTrackingParamFlags Flags;

        /// <summary>
        /// This public field has no attribute, so it is serialized as an element;
        /// SmoothFactorToBinaryFilterValue returns it for a smoothing factor near zero.
        /// </summary>
        public double FilterFactorMax = 30000;

        [XmlIgnore]
        private int AverageCount;

        [XmlIgnore]
        private double[] AverageLine;

        [XmlIgnore]
        private int AveragePointer;

        /// <summary>
        /// Fixed-point scale between float values and the integer MultiValue, keeping three decimal
        /// places.
        /// </summary>
        [XmlIgnore]
        private const float StorageFactor = 1000;

        public BFBTrackingParam()
        {
        }

        /// <summary>
        /// Sets LastValue and Value to -1 and drops any filter. Only the parameterised constructors
        /// call it, so an instance made by the deserializer starts with zeros instead.
        /// </summary>
        private void Reset()
        {
            LastValue = -1;
            Value = -1;
            BFilter = null;
        }

        public BFBTrackingParam(BFBTrackingType ParamType)
        {
            Reset();
            this.ParamType = ParamType;
            this.LineColor.Set(Color.Black);
        }

        public BFBTrackingParam(BFBTrackingType ParamType, BFBTrackingParamFlags Flags)
        {
            Reset();
            this.ParamType = ParamType;
            this.LineColor.Set(Color.Black);
            this.Flags = Flags;
        }

        public BFBTrackingParam(BFBTrackingType ParamType, uint col)
        {
            Reset();
            this.ParamType = ParamType;
            this.LineColor.Set(col);
            this.Flags = BFBTrackingParamFlags.Displayed;
        }

        public BFBTrackingParam(BFBTrackingType ParamType, uint col, BFBTrackingParamFlags Flags)
        {
            Reset();
            this.ParamType = ParamType;
            this.LineColor.Set(col);
            this.Flags = Flags;
        }

        public BFBTrackingParam(BFBTrackingType ParamType, float fValue, uint col, BFBTrackingParamFlags Flags)
        {
            Reset();
            this.ParamType = ParamType;
            // The float is stored as fixed point, so 0.5 becomes 500.
            this.MultiValue = ConvertToBinary(fValue);
            this.LineColor.Set(col);
            this.Flags = Flags;
        }

        public BFBTrackingParam(BFBTrackingType ParamType, int Value, uint col, BFBTrackingParamFlags Flags)
        {
            Reset();
            this.ParamType = ParamType;
            this.MultiValue = Value;
            this.LineColor.Set(col);
            this.Flags = Flags;
        }

        /// <summary>
        /// MultiValue is written only for Filter, TendencyFilter and Average. For other types the
        /// getter returns null, so XmlSerializer leaves the attribute out. On load, missing or
        /// unparsable text keeps the current MultiValue.
        /// </summary>
        [XmlAttribute(AttributeName = "_Value")]
        public string _MultiValue
        {
            get
            {
                if(
                    this.ParamType == BFBTrackingType.Filter || 
                    this.ParamType == BFBTrackingType.TendencyFilter || 
                    this.ParamType == BFBTrackingType.Average 
                )
                {
                    return this.MultiValue.ToString();
                }
                else
                {
                    return null;
                }
            }

            set
            {
                int v;
                if(value != null && int.TryParse(value, out v))
                {
                    this.MultiValue = v;
                }
            }
        }

        /// <summary>
        /// Maps a smoothing factor to a filter parameter that falls as the factor grows: c =
        /// factor*5/10000 and the result is FilterFactorMax*((10/(c+1)-1)/9). With the default
        /// maximum, factor 2000 gives c = 1 and 30000*4/9 ≈ 13333, and factor 18000 gives c = 9 and
        /// a result of 0. Larger factors give negative values, which Init then treats as no filter.
        /// Factors of zero or less return 0.
        /// </summary>
        private double SmoothFactorToBinaryFilterValue(double smoothFactor)
        {
            if(smoothFactor <= 0)
                return 0;
            else
            {
                double c = smoothFactor * 5 / 10000;

                return FilterFactorMax * ((10 / (c + 1) - 1) / 9);
            }
        }

        /// <summary>
        /// Average always gets a fixed 250 whatever the factor. Filter gets the mapped value
        /// rounded through CommonProc.FloorDown, and other types leave MultiValue unchanged.
        /// </summary>
        public void CalculateSmoothFactorValue(double smoothFactor)
        {
            if(this.ParamType == BFBTrackingType.Average)
            {
                this.MultiValue = 250;
            }
            else if(this.ParamType == BFBTrackingType.Filter)
            {
                this.MultiValue = CommonProc.FloorDown(this.SmoothFactorToBinaryFilterValue(smoothFactor));
            }
        }

        private float GetFilterValue()
        {
            return BFBTrackingParam.ConvertFromBinary(this.MultiValue);
        }

        private int GetAverageValue()
        {
            return this.MultiValue;
        }

        /// <summary>
        /// Flags persist as the TFlags text attribute, converted through CommonProc.DWORDToStr and
        /// StrToDWORD.
        /// </summary>
        [XmlAttribute(AttributeName = "TFlags")]
        public string ___Flags
        {
            get { return CommonProc.DWORDToStr((uint)Flags, 16); }
            set { this.Flags = (BFBTrackingParamFlags)CommonProc.StrToDWORD(value, 16); }
        }

        [XmlIgnore]
        public bool Main
        {
            get
            {
                return (this.Flags & BFBTrackingParamFlags.Main) != 0;
            }
        }

        //Проверка доступности параметра на экране ввода или просмотра
        public bool Available(bool InputMode, bool TestMode, bool TotalMode)
        {
            // The parameter must be Displayed and must carry the scope of the current screen:
            // InputScope when entering data, ViewScope otherwise. Parameters flagged TestModeScope
            // are hidden unless TestMode is set, and in TotalMode only those flagged
            // TotalModeScope remain.
            if((this.Flags & BFBTrackingParamFlags.Displayed) == 0)
                return false;

            if(InputMode)
            {
                if((this.Flags & BFBTrackingParamFlags.InputScope) == 0)
                    return false;
            }
            else
            {
                if((this.Flags & BFBTrackingParamFlags.ViewScope) == 0)
                    return false;
            }

            if(!TestMode && (((uint)this.Flags & (uint)BFBTrackingParamFlags.TestModeScope) > 0))
                return false;

            if(TotalMode && (this.Flags & BFBTrackingParamFlags.TotalModeScope) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Builds runtime state from MultiValue. Filter types read it back as fixed point (1500
        /// becomes 1.5) and create a BFBFilter only for a positive value; otherwise samples pass
        /// unfiltered. Average turns it into a buffer length of av*SamplingFrequency/1000, so 250
        /// at 500 Hz gives 125 slots. A length of zero or less leaves AverageLine as it was. RAW
        /// and other types build nothing.
        /// </summary>
        public void Init(bool MainParamInit, int SamplingFrequency)
        {
            BFBTrackingType pt = this.ParamType;

            switch(pt)
            {
                case BFBTrackingType.Filter:
                case BFBTrackingType.TendencyFilter:
                    {
                        float F = this.GetFilterValue();

                        if(F > 0)
                        {
                            this.BFilter = new BFBFilter(F, SamplingFrequency);
                        }
                        else
                        {
                            this.BFilter = null;
                        }
                    }
                    break;

                case BFBTrackingType.Average:
                    {
                        int av = this.GetAverageValue();
                        this.AverageCount = av * SamplingFrequency / 1000;

                        if(this.AverageCount > 0)
                        {
                            this.AverageLine = new double[this.AverageCount];
                            this.AveragePointer = 0;
                        }
                    }
                    break;
            }
        }

        // Обработка при разборке протокола
        public double GetProcessedValue(double v)
        {
            // Filter types without a filter return the sample unchanged, RAW passes it through,
            // and any type not listed here yields 0.
            switch(this.ParamType)
            {
                case BFBTrackingType.Filter:
                case BFBTrackingType.TendencyFilter:
                    if(this.BFilter != null)
                        return this.BFilter.Apply(v);
                    else
                        return v;

                case BFBTrackingType.Average:
                    return this.CalculateAverage(v);

                case BFBTrackingType.RAW:
                    return v;
            }

            return 0;
        }

        /// <summary>
        /// Writes the sample into a circular buffer at AveragePointer modulo its length, then
        /// returns the mean of all slots. The divisor is always the full length, so until the
        /// buffer fills, the unused slots count as zeros: with 4 slots and a first sample of 8, the
        /// result is 2. Returns 0 when Init has not created a buffer.
        /// </summary>
        private double CalculateAverage(double V)
        {
            if(this.AverageLine != null)
            {
                int index = this.AveragePointer % this.AverageLine.Length;
                this.AverageLine[index] = V;
                this.AveragePointer++;

                double Sum = 0;

                for(int i = 0; i < this.AverageLine.Length; i++)
                {
                    Sum += this.AverageLine[i];
                }

                return Sum / this.AverageLine.Length;
            }

            return 0;
        }

        /// <summary>
        /// Restores a missing colour to black. Returns false when no flag is set at all.
        /// </summary>
        public bool Validate()
        {
            if(this.LineColor == null)
                this.LineColor = new ColorStorage(Color.Black);

            if((uint)this.Flags == 0)
                return false;

            return true;
        }

        public static float ConvertFromBinary(int value)
        {
            return (float)value / StorageFactor;
        }

        /// <summary>
        /// Scales by 1000 and truncates, clamping to 0 below and to RawBFBValueMax above: 1.2345
        /// becomes 1234 and -3 becomes 0.
        /// </summary>
        public static int ConvertToBinary(float value)
        {
            double v = value * StorageFactor;

            if(v >= RawBFBValueMax)
            {
                return RawBFBValueMax;
            }
            else if(v < 0)
            {
                return 0;
            }
            else
                return (int)v;
        }

        public override string ToString()
        {
            return this.ParamType.ToString() + " MV= " + this.MultiValue.ToString() + " Flags= " + ((uint)this.Flags).ToString("X8");
        }

        #region ICloneable Members

        /// <summary>
        /// The colour is cloned separately so that edits do not reach the source. The filter is
        /// dropped, so the copy must run Init before it processes samples.
        /// </summary>
        public object Clone()
        {
            BFBTrackingParam NewItem = this.MemberwiseClone() as BFBTrackingParam;
            NewItem.LineColor = this.LineColor.Clone() as ColorStorage;
            NewItem.BFilter = null;
            return NewItem;
        }

        #endregion ICloneable Members
    }
}
