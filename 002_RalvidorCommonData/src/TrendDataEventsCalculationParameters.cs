/*
 * Data-events calculation parameters that reuse the base chaser parameters and defaults,
 * overriding RetentionMilliseconds with 500.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;

    /// <summary>
    /// DataEvents calculation parameters.
    /// </summary>
    [XmlType("TrendCalcDataEvents")]
    public class TrendDataEventsCalculationParameters : TrendChaserCalculationParameters
    {
        public TrendDataEventsCalculationParameters() : base()
        {
        }

        public TrendDataEventsCalculationParameters(TrendKind Kind) : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            // Base defaults run first so that they do not overwrite the 500 set below.
            base.SetDefaults();
            this.RetentionMilliseconds = 500;
        }
    }
}
