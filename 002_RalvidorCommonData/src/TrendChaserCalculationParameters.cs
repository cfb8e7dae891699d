/*
 * Base settings for trends that follow a value. The sensitivity is persisted as an integer number
 * of thousandths; the zero-value mode and the zero-interval lengths are not persisted. SetDefaults
 * picks the sensitivity by Kind.BaseType, SetMandatory sets the zero-value handling and intervals
 * per base type, and GetChaseBreakerTicks_ turns the chosen interval into a sample count.
 * Subclasses override SetDefaults after calling it, so their values replace these.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;    

    [XmlType("TrendCalcChaser")]
    public class TrendChaserCalculationParameters : TrendCalculationParameters
    {
        // Значение чувствительности по умолчанию для всех слежений
        public const Double DefaultSensitivity = 0.0001;

        // коэффициент масштабирования чувствительности
        [XmlIgnore]
        private const double StoreFactor = 1000;

        /// <summary>
        /// Stored as Sensitivity times 1000, rounded through CommonProc.FloorDown: 0.5 saves as
        /// "500" and loads back as 0.5. Digits below a thousandth do not survive a round trip. Null
        /// or unparsable text loads DefaultSensitivity.
        /// </summary>
        [XmlAttribute(AttributeName = "Sensitivity")]
        public string _Sensitivity
        {
            get
            {
                int v = CommonProc.FloorDown(this.Sensitivity * StoreFactor);
                return v.ToString();
            }

            set
            {
                int v;

                if(int.TryParse(value, out v))
                {
                    double f = v;

                    this.Sensitivity = f / StoreFactor;
                }
                else
                {
                    this.Sensitivity = DefaultSensitivity;
                }
            }
        }

        // Интервал нахождения значения в нуле в отсчетах для заданной частоты дискретизации
        public int GetChaseBreakerTicks_(int SamplingFrequency, bool InputMode)
        {
            // Takes the input or view interval in milliseconds and divides by StoreFactor as
            // milliseconds per second, so 1000 ms at 250 Hz gives 250 ticks. SetMandatory sets the
            // view interval to 0 for every base type, so view mode then gives 0 ticks.
            long ms = InputMode ? this.ChaseBreakerInputMS : this.ChaseBreakerViewMS;
            return CommonProc.FloorDown((double)ms * (double)SamplingFrequency / StoreFactor);
        }

        /// <summary>
        /// Set by SetMandatory rather than loaded, because it is not serialized.
        /// </summary>
        [XmlIgnore]
        public ZeroValueMode ZeroValueMode = ZeroValueMode.Ignore;

        // Чувствительность графика
        [XmlIgnore]
        public Double Sensitivity = TrendChaserCalculationParameters.DefaultSensitivity;

        // Интервал нахождения значения в нуле, течение которого позиционирование не выполняется
        [XmlIgnore]
        public long ChaseBreakerViewMS;

        // Интервал нахождения значения в нуле дл яввода, течение которого позиционирование не выполняется
        [XmlIgnore]
        public long ChaseBreakerInputMS;

        public TrendChaserCalculationParameters()
        {
        }

        public TrendChaserCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            // Most listed base types get 1.0 and Chaser gets 10.0. Anything else, including
            // BioFeedBack, gets DefaultSensitivity.
            switch(this.Kind.BaseType)
            {
                case TrendBaseDataType.DataEvents:
                case TrendBaseDataType.BodyPos:
                    this.Sensitivity = 1.0;
                    break;

                case TrendBaseDataType.Saturation:
                    this.Sensitivity = 1.0;
                    break;

                case TrendBaseDataType.Pulse:
                    this.Sensitivity = 1.0;
                    break;

                case TrendBaseDataType.Chaser:
                    this.Sensitivity = 10.0;
                    break;

                case TrendBaseDataType.Impedance:
                    this.Sensitivity = 1.0;
                    break;

                case TrendBaseDataType.DC:
                    this.Sensitivity = 1.0;
                    break;

                case TrendBaseDataType.Battery:
                    this.Sensitivity = 1.0;
                    break;

                default:
                    this.Sensitivity = DefaultSensitivity;
                    break;
            }
        }

        // Стирание неиспользуемых данных не должно пересоздавать набор настроек
        public override void SetMandatory()
        {
            // The view interval is 0 in every branch. The input interval is 1000 ms for most
            // types, 10000 ms for Battery, and 0 for Chaser and unlisted types. Saturation and
            // Pulse treat zero as Invalid; BodyPos, DataEvents and unlisted types ignore it; the
            // rest treat it as Valid.
            switch(this.Kind.BaseType)
            {
                case TrendBaseDataType.Saturation:
                case TrendBaseDataType.Pulse:
                    this.ZeroValueMode = ZeroValueMode.Invalid;
                    this.ChaseBreakerViewMS = 0;          // В режиме просмотра значения ВСЕГДА следят за протоколом в RAW режиме
                    this.ChaseBreakerInputMS = 1000;      // В режиме ввода значением в нуле выполняется фильтрация интервала в течении 1 с
                    break;

                case TrendBaseDataType.Impedance:
                    this.ZeroValueMode = ZeroValueMode.Valid;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 1000;
                    break;

                case TrendBaseDataType.BodyPos:
                case TrendBaseDataType.DataEvents:
                    this.ZeroValueMode = ZeroValueMode.Ignore;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 1000;
                    break;

                case TrendBaseDataType.Chaser:
                    this.ZeroValueMode = ZeroValueMode.Valid;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 0;
                    break;

                case TrendBaseDataType.BioFeedBack:
                case TrendBaseDataType.BioFeedBackTotal:
                    this.ZeroValueMode = ZeroValueMode.Valid;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 1000;
                    break;

                case TrendBaseDataType.DC:
                    this.ZeroValueMode = ZeroValueMode.Valid;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 1000;
                    break;

                case TrendBaseDataType.Battery:
                    this.ZeroValueMode = ZeroValueMode.Valid;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 10000;
                    break;

                default:
                    this.ZeroValueMode = ZeroValueMode.Ignore;
                    this.ChaseBreakerViewMS = 0;
                    this.ChaseBreakerInputMS = 0;
                    break;
            }
        }

        public override void Validate()
        {
            base.Validate();

            // Negative intervals are clamped to 0, which yields zero ticks.
            if(this.ChaseBreakerViewMS < 0)
                this.ChaseBreakerViewMS = 0;

            if(this.ChaseBreakerInputMS < 0)
                this.ChaseBreakerInputMS = 0;
        }
    }
}
