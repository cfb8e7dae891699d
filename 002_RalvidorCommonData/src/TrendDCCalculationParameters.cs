/*
 * Info-value settings for DC trends; the class adds nothing and inherits all defaults and
 * validation.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;

    [XmlType("TrendCalcDC")]
    public class TrendDCCalculationParameters : TrendInfoValueCalculationParameters
    {
        public TrendDCCalculationParameters()
        {
        }

        public TrendDCCalculationParameters(TrendKind Kind) : base(Kind)
        {
        }
    }
}
