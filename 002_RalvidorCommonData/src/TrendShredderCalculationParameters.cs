/*
 * Settings for trends computed over fixed-length portions, storing the portion length in
 * milliseconds.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    [XmlType("TrendCalcShredder")]
    public class TrendShredderCalculationParameters : TrendCalculationParameters
    {
        // Длина интервала, на котором выполняется расчет огибающей (например min-max)
        [XmlAttribute(AttributeName = "Milliseconds")]
        public Int32 ShredderPortionMilliseconds = 100;

        public TrendShredderCalculationParameters()
        {
        }

        public TrendShredderCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            this.RetentionMilliseconds = 200;
            this.ShredderPortionMilliseconds = 100;

            // Kind modification 9 uses a 10 ms portion instead of 100 ms.
            if(this.Kind.Modification == 9)
            {
                this.ShredderPortionMilliseconds = 10;
            }
        }

        public override void Validate()
        {
            base.Validate();

            // A zero or negative portion resets to 100 ms.
            if(this.ShredderPortionMilliseconds <= 0)
                this.ShredderPortionMilliseconds = 100;
        }
    }
}
