/*
 * Turns a cutoff frequency into second-order IIR coefficients and passes them to SetCoefficients.
 * A pair of constants (a, b) is chosen by CoefMode and combined with the cotangent of the
 * prewarped frequency. CoefMode is private and set only at its initializer, so the Bessel pair is
 * used. Mode is 2 after a valid cutoff; otherwise it is 0 and all five coefficients are zero.
 */
using System;

namespace Ralvidor.CommonData.Filtering
{
    public class HighCutSecondOrderFilter : SecondOrderFilter
    {
        private enum CoefficientMode 
        { 
            BESSEL, 
            TCHEBYSHEV0_5, 
            TCHEBYSHEV1, 
            TCHEBYSHEV2, 
            TCHEBYSHEV3, 
            BATTERWORD 
        };
        private CoefficientMode CoefMode = CoefficientMode.BESSEL;
        /// <param name="SamplingFrequency">Samples per second</param>
        public HighCutSecondOrderFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
            Order = 2;
            Mode = 0;
            Reset();
        }

        public override void Compute(double Freq)
        {
            Mode = 0;
            float A11, A12, A13, A14, A15;
            if ((Freq > 0) && (Freq < (SamplingFrequency / 2)))
            {
                // c is the reciprocal of the tangent used by the first-order filter, so it rises
                // as Freq falls toward 0.
                double c = 1 / Math.Tan(Math.PI * Freq / SamplingFrequency);
                float a, b;
                switch (CoefMode)
                {
                    case CoefficientMode.BESSEL:
                        a = 1.3617f; b = 0.618f;
                        break;
                    case CoefficientMode.TCHEBYSHEV0_5:
                        a = 1.3614f; b = 1.3827f;
                        break;
                    case CoefficientMode.TCHEBYSHEV1:
                        a = 1.3022f; b = 1.5515f;
                        break;
                    case CoefficientMode.TCHEBYSHEV2:
                        a = 1.1813f; b = 1.7775f;
                        break;
                    case CoefficientMode.TCHEBYSHEV3:
                        a = 1.065f; b = 1.9305f;
                        break;
                    case CoefficientMode.BATTERWORD:
                    // Any unlisted mode falls through to the same pair as BATTERWORD.
                    default:
                        a = 1.4142f; b = 1;
                        break;
                }
                double ccc = c * c;
                // IIR Parameters					
                A11 = (float)(1 / (1 + (a * c) + (b * ccc)));
                A12 = 2 * A11;
                A13 = A11;
                // Worked example with the BATTERWORD pair at Freq = SamplingFrequency/4: c = 1 and
                // the denominator is 3.4142, so A11 ≈ 0.2929, A12 ≈ 0.5858, A14 = 0 and A15 ≈
                // -0.1716.
                A14 = (float)(- 2 * ((1 - b * ccc) / (1 + (a * c) + (b * ccc))));
                A15 = -(float)(((1 - (a * c) + (b * ccc))) / (1 + (a * c) + (b * ccc)));
                Mode = 2;
            }
            else
            {
                // Out-of-range cutoffs zero every coefficient, and Mode stays 0.
                A11 = 0; A12 = 0; A13 = 0; A14 = 0; A15 = 0;
            }
            SetCoefficients(A11, A12, A13, A14, A15);
        } // compute

    } // HighCutSecondOrderFilter
} // namespace Ralvidor.CommonData.Filtering
