/*
 * Shredder settings that add a precision index, an artifact edge value and a detection factor, all
 * persisted as attributes.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    [XmlType("TrendCalcHREx")]
    public class TrendHRExCalculationParameters : TrendShredderCalculationParameters
    {
        [XmlAttribute(AttributeName = "Precision")]
        public Int32 PrecisionIndex;

        public const float ArtifactEdgeValueDefault = 3000;
        public const float DetectFactorDefault = 2.0f;


        [XmlAttribute(AttributeName = "Artifact_Edge")]
        public float ArtifactEdgeValue = ArtifactEdgeValueDefault;

        [XmlAttribute(AttributeName = "SigmaFactor")]
        public float DetectFactor = DetectFactorDefault;

        public TrendHRExCalculationParameters()
        {
        }

        public TrendHRExCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            this.PrecisionIndex = 0;
            this.ArtifactEdgeValue = ArtifactEdgeValueDefault;
            this.DetectFactor = DetectFactorDefault;
        }

        public override void Validate()
        {
            base.Validate();

            // Values outside 10 to 1000000 reset to the 3000 default rather than being clamped to
            // the nearest limit.
            if(this.ArtifactEdgeValue < 10 || this.ArtifactEdgeValue > 1000000)
            {
                this.ArtifactEdgeValue = ArtifactEdgeValueDefault;
            }

            // The factor must lie strictly between 0 and 10; otherwise it resets to 2.0.
            if(this.DetectFactor <= 0 || this.DetectFactor >= 10)
            {
                this.DetectFactor = 2.0f;
            }
        }
    }
}
