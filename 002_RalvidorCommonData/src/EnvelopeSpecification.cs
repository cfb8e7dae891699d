/*
 * Describes an envelope setting: mode, order, base and cut frequencies, gain and a squared flag,
 * stored as XML attributes. Frequencies and gain are kept as integer thousandths. The mode decides
 * which frequency labels apply, what SetDefaults fills in and which format ToString uses. Validate
 * clamps both frequencies to 1..10000.
 */
namespace Ralvidor.CommonData
{
    using System.Text;
    using System.Xml.Serialization;

    public class EnvelopeSpecification
    {
        /// <summary>
        /// Raw serialized mode. The Mode property reads it through a byte cast, so only its low 8
        /// bits matter; for instance, 257 reads back as the mode with value 1.
        /// </summary>
        [XmlAttribute(AttributeName = "Mode")]
        public int Mode_;

        [XmlAttribute(AttributeName = "Order")]
        public int Order;

        [XmlAttribute(AttributeName = "FreqBase")]
        public int FreqBase;

        [XmlAttribute(AttributeName = "FreqCut")]
        public int FreqCut;

        [XmlAttribute(AttributeName = "Gain")]
        public int Gain;

        [XmlAttribute(AttributeName = "Squared")]
        public bool Square;

        [XmlIgnore]
        public EnvelopeMode Mode
        {
            get
            {
                return (EnvelopeMode)(byte)this.Mode_;
            }

            set
            {
                this.Mode_ = (byte)value;
            }
        }

        public EnvelopeSpecification(EnvelopeMode Mode)
        {
            this.Mode = Mode;
        }

        public EnvelopeSpecification()
        {
        }

        /// <summary>
        /// Frequencies are stored in thousandths: FreqBase 850 returns 0.85, and the Validate range
        /// 1..10000 becomes 0.001..10.0. GetFreqCut below converts the same way.
        /// </summary>
        public double GetFreqBase()
        {
            return this.FreqBase / 1000.0;
        }

        public double GetFreqCut()
        {
            return this.FreqCut / 1000.0;
        }

        /// <summary>
        /// Returns the label for the base-frequency field, or null when the mode has no such field.
        /// </summary>
        public string GetFBaseName()
        {
            switch (this.Mode)
            {
                case EnvelopeMode.None:
                    return null;
                case EnvelopeMode.Average:
                    return null;
                case EnvelopeMode.Arbitary:
                    return "Freq";
                case EnvelopeMode.FIR:
                    return "Freq Base";
                case EnvelopeMode.BW5:
                    return "Freq Base";
                case EnvelopeMode.IPP_IRR:
                    return "Freq";
                case EnvelopeMode.Peaks:
                    return null;
                case EnvelopeMode.FIREx:
                    return "Freq";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only FIR and BW5 return a label here. Null means the mode has no cut frequency, and
        /// ToString then prints a single frequency instead of a range.
        /// </summary>
        public string GetFCutName()
        {
            switch (this.Mode)
            {
                case EnvelopeMode.None:
                    return null;
                case EnvelopeMode.Average:
                    return null;
                case EnvelopeMode.Arbitary:
                    return null;
                case EnvelopeMode.FIR:
                    return "Freq Cut";
                case EnvelopeMode.BW5:
                    return "Freq Cut";
                case EnvelopeMode.IPP_IRR:
                    return null;
                case EnvelopeMode.Peaks:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills mode-specific defaults. BW5, IPP_IRR, Peaks, FIREx and any other mode leave the
        /// current values untouched. None and Average set both frequencies to 0, which Validate
        /// raises to 1.
        /// </summary>
        public void SetDefaults()
        {
            switch (this.Mode)
            {
                case EnvelopeMode.None:
                    this.Order = 1;
                    this.FreqBase = 0;
                    this.FreqCut = 0;
                    this.Square = true;
                    this.Gain = 2000;
                    break;
                case EnvelopeMode.Average:
                    this.Order = 180;
                    this.FreqBase = 0;
                    this.FreqCut = 0;
                    this.Square = true;
                    this.Gain = 2000;
                    break;
                case EnvelopeMode.Arbitary:
                    this.Order = 2;
                    this.FreqBase = 850;
                    this.FreqCut = 850;
                    this.Square = false;
                    this.Gain = 4000;
                    break;
                case EnvelopeMode.FIR:
                    this.Order = 180;
                    this.FreqBase = 100;
                    this.FreqCut = 200;
                    this.Square = true;
                    this.Gain = 2000;
                    break;
                case EnvelopeMode.IPP_IRR:
                    break;
                case EnvelopeMode.Peaks:
                    break;
            }
        }

        /// <summary>
        /// Clamps FreqBase and FreqCut independently to 1..10000; it does not relate one to the
        /// other.
        /// </summary>
        public void Validate()
        {
            if (this.FreqBase <= 1)
            {
                this.FreqBase = 1;
            }

            if (this.FreqBase > 10000)
            {
                this.FreqBase = 10000;
            }

            if (this.FreqCut <= 1)
            {
                this.FreqCut = 1;
            }

            if (this.FreqCut > 10000)
            {
                this.FreqCut = 10000;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Gain is in thousandths too, so 4000 prints as 4.00. Example with FIR defaults: " ENV
            // Mode: n, Order: 180, Freq: 0.100-0.200, Gain 2.00", where n is the numeric Mode_.
            double g = this.Gain / 1000.0;
            if (this.GetFCutName() == null)
            {
                sb.AppendFormat(" ENV Mode: {0}, Order: {1}, Freq: {2:F3}, Gain {3:F2}", Mode_, Order, GetFreqBase(), g);
            }
            else
            {
                sb.AppendFormat(" ENV Mode: {0}, Order: {1}, Freq: {2:F3}-{3:F3}, Gain {4:F2}", Mode_, Order, GetFreqBase(), GetFreqCut(), g);
            }

            return sb.ToString();
        }
    }
}
