/*
 * Intermediate chaser settings with no additions; the Battery, DC and Impedance settings derive
 * from it.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;
    
    [XmlType("TrendCalcInfoValue")]
    public class TrendInfoValueCalculationParameters : TrendChaserCalculationParameters
    {
        public TrendInfoValueCalculationParameters()
        {
        }

        public TrendInfoValueCalculationParameters(TrendKind Kind) : base(Kind)
        {
        }
    }
}
