/*
 * Computes coefficients for low-cut and notch filters from a cutoff or center frequency and the
 * sampling rate given at construction. Filter fixes the interface: Compute sets coefficients for a
 * frequency, Reset clears coefficients and history, and ResetHistory clears only the stored
 * previous values. Each overriding Compute first sets Mode to 0 and raises it only when the
 * frequency is usable; otherwise it writes zero coefficients. The high-order notch holds a cascade
 * of FourthOrderFilter sections and computes each section's coefficients in turn.
 */
using System;

namespace Ralvidor.CommonData.Filtering
{
    public abstract class Filter
    {
        /// <summary>
        /// Same unit as the Freq passed to Compute; half of it bounds the usable frequencies.
        /// </summary>
        protected double SamplingFrequency;
        public FilterState State = FilterState.Flustrated;
        public int Order = 0;
        public int Mode = 0;

        public Filter(double SamplingFrequency)
        {
            this.SamplingFrequency = SamplingFrequency;
        }

        public virtual void Compute(double Freq)
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void ResetHistory()
        {
        }
    }

    public class FirstOrderFilter : Filter
    {
        public FirstOrderFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
        }

        /// <summary>
        /// Coefficients, followed by the previous input and output values that ResetHistory clears.
        /// </summary>
        public float m_C0;
        public float m_D1;
        public float m_PrevX1;
        public float m_PrevY1;

        /// <summary>
        /// Zeroing the coefficients also clears the history through ResetHistory.
        /// </summary>
        public override void Reset()
        {
            m_C0 = 0;
            m_D1 = 0;
            ResetHistory();
        }

        public override void ResetHistory()
        {
            m_PrevX1 = 0;
            m_PrevY1 = 0;
        }

        protected void SetCoefficients(float fC0, float fC1, float fD1)
        {
            m_C0 = fC0;
            m_D1 = fD1;
        }
    }

    /// <summary>
    /// Common base of the notch (band-stop) filters, so that one reference holds either the
    /// first-order or the cascaded high-order kind; Mode tells them apart (1, or Order * 2).
    /// </summary>
    public class NotchFilter : FirstOrderFilter
    {
        public NotchFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
        }
    }

    class NotchFirstOrderFilter : NotchFilter
    {
        public double Delta = 0;
        public const double FixedDelta = 20.0;

        public NotchFirstOrderFilter(double SamplingFrequency, double Delta)
            : base(SamplingFrequency)
        {
            Order = 1;
            Mode = 0;
            this.Delta = FixedDelta;
            Reset();
        }

        /// <summary>
        /// Worked example at SamplingFrequency 48000 with Delta 20: tan(pi*20/48000) is about
        /// 0.001309, so num is about 0.99739, and Freq 12000 gives cos(pi/2) = 0 for num2.
        /// Frequencies at or below 0, or at or above half the sampling rate, leave both values at 0
        /// and Mode at 0.
        /// </summary>
        public override void Compute(double Freq)
        {
            Mode = 0;
            float num, num2;
            if ((Freq > 0.0) && (Freq < (SamplingFrequency / 2.0)))
            {
                double num3 = Math.Tan((3.1415926535897931 * Delta) / SamplingFrequency);
                num = (float)((1.0 - num3) / (1.0 + num3));
                // The factor 2 and the division by 2 cancel, leaving
                // cos(2*pi*Freq/SamplingFrequency).
                num2 = (float)((2.0 * Math.Cos((6.2831853071795862 * Freq) / SamplingFrequency)) / 2.0);
                Mode = 1;
            }
            else
            {
                num = 0f;
                num2 = 0f;
            }
            // Stores num as m_C0 and num2 as m_D1.
            SetCoefficients(num, -num, num2);
        }
    }

    class NotchHighOrderFilter : NotchFilter
    {
        public NotchHighOrderFilter(double SamplingFrequency, double Delta, int Order)
            : base(SamplingFrequency)
        {
            this.Order = Order;
            Mode = 0;
            this.Delta = Delta;
            FilterArray = new FourthOrderFilter[Order];
            for (int i = 0; i < Order; i++)
                FilterArray[i] = new FourthOrderFilter(SamplingFrequency);
            Reset();
        }

        public FourthOrderFilter[] FilterArray;
        public double Delta = 6.0;

        public override void Reset()
        {
            for (int i = 0; i < Order; i++)
                FilterArray[i].Reset();
        }

        public override void ResetHistory()
        {
            for (int i = 0; i < Order; i++)
                FilterArray[i].ResetHistory();
        }

        /// <summary>
        /// Needs the band Freq - Delta .. Freq + Delta to start above 0 and to end at or below half
        /// the sampling rate; otherwise every section gets zero coefficients and Mode stays 0.
        /// </summary>
        public override void Compute(double Freq)
        {
            Mode = 0;
            if ((Freq > 0.0) && (Delta > 0) && (Freq > Delta) && ((Freq + Delta) <= (SamplingFrequency / 2.0)))
            {
                // Tl and Th are the two band edges, each prewarped with
                // tan(pi*f/SamplingFrequency).
                double Tl = Math.Tan((3.1415926535897931 * (Freq - Delta)) / SamplingFrequency);
                double Th = Math.Tan((3.1415926535897931 * (Freq + Delta)) / SamplingFrequency);
                double a0 = 1.0;
                double a1 = (2 * Th) * Tl;
                double a2 = (Th * Th) * Tl * Tl;
                double b0 = 1.0;
                double b1 = ((Th - Tl) * (Th - Tl)) + (2 * Th * Tl);
                double b2 = (Th * Th) * Tl * Tl;
                double[] CosArray = new double[Order];
                for (int idx = 0; idx < Order; idx++)
                    CosArray[idx] = 0;
                // Entry idx is -2*cos((2*(Order-idx)-1)*pi/(4*Order)); for Order 2 that is
                // -2cos(3pi/8) and then -2cos(pi/8). Orders other than 1 to 4 keep all entries at
                // 0.
                switch (Order)
                {
                    case 1:
                        CosArray[0] = -2.0 * Math.Cos(Math.PI / 4.0);
                        break;
                    case 2:
                        CosArray[0] = -2.0 * Math.Cos((3.0 * Math.PI) / 8.0);
                        CosArray[1] = -2.0 * Math.Cos(Math.PI / 8.0);
                        break;
                    case 3:
                        CosArray[0] = -2.0 * Math.Cos((5.0 * Math.PI) / 12.0);
                        CosArray[1] = -2.0 * Math.Cos(Math.PI / 4.0);
                        CosArray[2] = -2.0 * Math.Cos(Math.PI / 12.0);
                        break;
                    case 4:
                        CosArray[0] = -2.0 * Math.Cos((7.0 * Math.PI) / 16.0);
                        CosArray[1] = -2.0 * Math.Cos((5.0 * Math.PI) / 16.0);
                        CosArray[2] = -2.0 * Math.Cos((3.0 * Math.PI) / 16.0);
                        CosArray[3] = -2.0 * Math.Cos(Math.PI / 16.0);
                        break;
                }
                for (int idx = 0; idx < Order; idx++)
                {
                    double AbTemp = -CosArray[idx] * (Th - Tl);
                    double abTemp = -CosArray[idx] * (Th - Tl) * Th * Tl;
                    double xTemp = b0 + AbTemp + b1 + abTemp + b2;
                    // xTemp normalizes every coefficient; when it is 0, that section keeps its
                    // previous coefficients, yet Mode is still set to Order * 2.
                    if (xTemp != 0)
                    {
                        // c4 equals c0 and c3 equals c1, so each section's numerator is symmetric.
                        float c0 = (float)((a0 + a1 + a2) / xTemp);
                        float c1 = (float)((4 * (a2 - a0)) / xTemp);
                        float c2 = (float)((6 * a0 - 2 * a1 + 6 * a2) / xTemp);
                        float c3 = (float)((4 * (a2 - a0)) / xTemp);
                        float c4 = (float)((a0 + a1 + a2) / xTemp);
                        float d1 = (float)(-(-4 * b0 - 2 * AbTemp + 2 * abTemp + 4 * b2) / xTemp);
                        float d2 = (float)(-(6 * b0 - 2 * b1 + 6 * b2) / xTemp);
                        float d3 = (float)(-(-4 * b0 + 2 * AbTemp - 2 * abTemp + 4 * b2) / xTemp);
                        float d4 = (float)(-(b0 - AbTemp + b1 - abTemp + b2) / xTemp);
                        FilterArray[idx].SetCoefficients(c0, c1, c2, c3, c4, d1, d2, d3, d4);
                    }
                }
                Mode = Order * 2;
            }
            else
            {
                for (int idx = 0; idx < Order; idx++)
                    FilterArray[idx].SetCoefficients(0, 0, 0, 0, 0, 0, 0, 0, 0);
            }
        }
    };

    /// <summary>
    /// Example: SamplingFrequency 48000 and Freq 12000 give A0 = tan(pi/4) = 1, so c0 = 0.5 and c1
    /// = 0; these are stored as m_C0 and m_D1.
    /// </summary>
    class LowCutFilter : FirstOrderFilter
    {
        public LowCutFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
            Order = 1;
            Mode = 0;
            Reset();
        }
        public override void Compute(double Freq)
        {
            Mode = 0;
            float c0, c1;
            if ((Freq > 0) && (Freq < (SamplingFrequency / 2)))
            {
                double A0 = Math.Tan((Math.PI * Freq) / SamplingFrequency);
                c0 = (float)(1 / (1 + A0));
                c1 = (float)((1 - A0) / (1 + A0));
                Mode = 1;
            }
            else
            {
                c0 = 0;
                c1 = 0;
            }
            SetCoefficients(c0, -c0, c1);
        }
    }
}
