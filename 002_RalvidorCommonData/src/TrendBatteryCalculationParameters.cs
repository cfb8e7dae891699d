/*
 * Info-value settings for battery trends; the defaults set Sensitivity to 0.5, replacing the
 * kind-based value from the base defaults.
 */
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("TrendCalcBattery")]
    public class TrendBatteryCalculationParameters : TrendInfoValueCalculationParameters
    {
        public TrendBatteryCalculationParameters()
        {
        }

        public TrendBatteryCalculationParameters(TrendKind Kind) : base(Kind)
        {

        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            Sensitivity = 0.5;
        }
    }
}
