/*
 * Spectrum trend settings. The window type, the window width in milliseconds and an overlap factor
 * are persisted, while SamplingFrequency defaults to 500 and is not saved.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    [XmlType("TrendCalcSpectrum")]
    public class TrendSpectrumCalculationParameters : TrendCalculationParameters
    {
        [XmlAttribute(AttributeName = "WindowType")]
        public FFTWindowType WindowType = FFTWindowType.Hamming;

        [XmlAttribute(AttributeName = "WindowWidth")]
        public Int32 WindowWidth_MS = 1000;

        [XmlIgnore]
        public Int32 SamplingFrequency = 500;

        [XmlAttribute(AttributeName = "Overlap")]
        public int OverlapFactor;

        public TrendSpectrumCalculationParameters()
        {
        }

        public TrendSpectrumCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            this.RetentionMilliseconds = 1000;
            this.WindowType = FFTWindowType.Hamming;
            this.WindowWidth_MS = 1000;
            this.OverlapFactor = 0;
        }

        public override void Validate()
        {
            base.Validate();

            // Width is limited to 1 to 32000 ms, and non-positive values reset to 1000.
            if(this.WindowWidth_MS <= 0)
            {
                this.WindowWidth_MS = 1000;
            }

            if(this.WindowWidth_MS > 32000)
            {
                this.WindowWidth_MS = 32000;
            }

            // Overlap below 0 becomes 0, and overlap above 1000 also resets to 0 rather than to
            // 1000.
            if(this.OverlapFactor < 0)
            {
                this.OverlapFactor = 0;
            }

            if(this.OverlapFactor > 1000)
            {
                this.OverlapFactor = 0;
            }
        }

        // Возвращает ширину окна в точках (округленно к степени 2)
        public int GetWindowDepth(int WindowWidth, ref int DepthExp)
        {
            // Doubles from 2 upward until it reaches WindowWidth, returning that power of two and
            // putting its exponent in DepthExp. So 500 gives 512 and 9, 512 stays 512, and
            // anything up to 2 gives 2 and 1. It uses only its argument, not the instance fields.
            int Result = 0;
            DepthExp = 0;
            int n = 0;

            do
            {
                n++;
                Result = 1 << n;
            }
            while(Result < WindowWidth);

            DepthExp = n;

            return Result;
        }
    }
}
