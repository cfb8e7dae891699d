/*
 * Info-value settings for impedance trends, with persisted spread and ignore intervals and a 1000
 * ms retention default. Validate clamps Sensitivity into a fixed range.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;    

    [XmlType("TrendCalcImpedance")]
    public class TrendImpedanceCalculationParameters : TrendInfoValueCalculationParameters
    {
        /// <summary>
        /// Range used by Validate; it is not persisted.
        /// </summary>
        [XmlIgnore]
        public int SensitivityMin = 0;

        [XmlIgnore]
        public int SensitivityMax = 20;

        [XmlAttribute(AttributeName = "SpreadMS")]
        public int SpreadMS = 100;

        [XmlAttribute(AttributeName = "IgnoreMS")]
        public int IgnoreCriticalMS = 2000;

        public TrendImpedanceCalculationParameters()
        {
        }

        public TrendImpedanceCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            RetentionMilliseconds = 1000;
            SpreadMS = 100;
            IgnoreCriticalMS = 2000;
        }

        public override void Validate()
        {
            base.Validate();

            // Clamps after base validation, so 25 becomes 20 and -1 becomes 0.
            if(this.Sensitivity < this.SensitivityMin)
                this.Sensitivity = this.SensitivityMin;

            if(this.Sensitivity > this.SensitivityMax)
                this.Sensitivity = this.SensitivityMax;
        }
    }
}
