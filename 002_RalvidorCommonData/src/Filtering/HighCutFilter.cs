/*
 * Turns a cutoff frequency into first-order IIR coefficients and hands them to the base class
 * through SetCoefficients. Mode is 1 only when the cutoff was usable; otherwise it is 0 and all
 * coefficients are zero.
 */
using System;

namespace Ralvidor.CommonData.Filtering
{
    public class HighCutFilter : FirstOrderFilter
    {
        /// <param name="SamplingFrequency">Samples per second</param>
        public HighCutFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
            Order = 1;
            Mode = 0;
            Reset();
        } // HighCutFilter

        public override void Compute(double Freq)
        {
            Mode = 0;
            float A11, A12;
            // The cutoff must be strictly above 0 and below half the sampling rate. For Freq =
            // SamplingFrequency/4, f = tan(π/4) = 1, so A11 = 0.5 and A12 = 0.
            if ((Freq > 0) && (Freq < (SamplingFrequency / 2)))
            {
                // IIR Parameters					
                double f = Math.Tan(Math.PI * Freq / SamplingFrequency);
                A11 = (float)(f / (1 + f));
                A12 = (float)((1 - f) / (1 + f));
                Mode = 1;
            }
            else
            {
                A11 = 0; A12 = 0;
            }
            // A11 is passed for both of the first two arguments, so those two coefficients are
            // always equal.
            SetCoefficients(A11, A11, A12);
        } // Compute

    } // HighCutFilter

} // namespace Ralvidor.CommonData.Filtering
