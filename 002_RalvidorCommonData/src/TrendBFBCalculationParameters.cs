/*
 * Chaser-based settings for biofeedback trends. They add a persisted averaging count and a list of
 * BFBTrackingParam items that is not saved with these settings. Clone copies the list item by
 * item, so the copy's tracking parameters can be changed and initialised independently.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;    

    [XmlType("TrendCalcBFB")]
    public class TrendBFBCalculationParameters : TrendChaserCalculationParameters
    {
        [XmlAttribute(AttributeName = "Average1")]
        public Int32 AverageCount;

        // Параметры слежения за расчетом отображения
        [XmlIgnore]
        public List<BFBTrackingParam> TrackingParamList_;

        public TrendBFBCalculationParameters()
        {
        }

        public TrendBFBCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            // Runs after the base defaults, so Sensitivity 0.1 replaces the kind-based value and
            // retention becomes 200 ms.
            base.SetDefaults();
            this.RetentionMilliseconds = 200;
            this.Sensitivity = 0.1;
            this.AverageCount = 0;
        }

        public override void Validate()
        {
            base.Validate();

            // Zero or negative sensitivity, such as a stored "0", falls back to
            // DefaultSensitivity.
            if(this.Sensitivity <= 0)
            {
                this.Sensitivity = TrendChaserCalculationParameters.DefaultSensitivity;
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            TrendBFBCalculationParameters NewItem = base.Clone() as TrendBFBCalculationParameters;

            if(this.TrackingParamList_ != null)
            {
                NewItem.TrackingParamList_ = new List<BFBTrackingParam>();

                foreach(BFBTrackingParam p in this.TrackingParamList_)
                {
                    NewItem.TrackingParamList_.Add(p.Clone() as BFBTrackingParam);
                }
            }
            else
            {
                NewItem.TrackingParamList_ = null;
            }

            return NewItem;
        }

        #endregion ICloneable Members
    }
}
