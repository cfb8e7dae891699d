/*
 * Chaser settings whose only change is a 500 ms retention default, applied after the base
 * defaults.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;

    [XmlType("TrendCalcBodyPos")]
    public class TrendBodyPosCalculationParameters : TrendChaserCalculationParameters
    {
        public TrendBodyPosCalculationParameters()
        {
        }

        public TrendBodyPosCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            this.RetentionMilliseconds = 500;
        }
    }
}
