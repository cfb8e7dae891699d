/*
 * Designs a windowed FIR lowpass or bandpass filter with IPP and checks it against its own
 * frequency response. CalculateFilterParamIpp stores the sampling frequency, maps the window type,
 * generates the taps into a native buffer and copies them to m_FilterCoef. It then calls
 * CalculateMagnitudeResponse, which takes a 2^13-point real FFT of the zero-padded taps into
 * m_MagnitudeResponse and, when asked, runs VerifyFIR on the gain at the cutoff bins. The getters
 * hand out copies of these arrays. lastIppError is static, so it holds the status of the last IPP
 * call made by any instance.
 */
using System;
using System.Linq;
using ipp;


namespace Ralvidor.CommonData.Filtering
{
    public class FirFilterCalculator
    {
        /// <summary>
        /// FFT order that VerifyFIR uses to turn a frequency into a bin index; it matches the
        /// default Exp of 13 in RecalculatFIRMagnitudeResponse, and changing one without the other
        /// puts the checked bins at the wrong frequencies.
        /// </summary>
        public static int magnitudeCalcFFTPower = 13;
        private const int FIR_MAX_LENGTH = 8192;
        private const double KAISER_BETA = 5.658;

        public static IppStatus lastIppError = IppStatus.ippStsNoErr;

        double[] m_FilterCoef;
        double[] m_MagnitudeResponse;
        /// <summary>
        /// Used by VerifyFIR for bin mapping; stays 250 until CalculateFilterParamIpp sets it.
        /// </summary>
        double m_SamplingFrequency = 250;

        public FirFilterCalculator()
        {
            m_FilterCoef = null;
            m_MagnitudeResponse = null;
        }



        unsafe public bool CalculateFilterParamIpp(FirSpecification Spec, double SamplingFrequency)
        {
            if (SamplingFrequency <= 0)
                return false;
            m_SamplingFrequency = SamplingFrequency;
            try
            {
                IppWinType winType = IppWinType.ippWinHamming;
                // Kaiser and any value not listed keep the Hamming window set above.
                switch (Spec.WindowType)
                {
                    case FFTWindowType.None:
                    case FFTWindowType.Square:
                        winType = IppWinType.ippWinRect;
                        break;
                    case FFTWindowType.Triangle:
                        winType = IppWinType.ippWinBartlett;
                        break;
                    case FFTWindowType.Blackman:
                        winType = IppWinType.ippWinBlackman;
                        break;
                    case FFTWindowType.Hamming:
                        winType = IppWinType.ippWinHamming;
                        break;
                    case FFTWindowType.Hann:
                        winType = IppWinType.ippWinHann;
                        break;
                    case FFTWindowType.Kaiser:
                        break;
                }
                // Cutoffs as a fraction of the sampling rate, e.g. 0.5 Hz at 250 Hz gives 0.002.
                double LowPassNormalized = Spec.LowPass / m_SamplingFrequency;
                double HighPassNormalized = Spec.HighPass / m_SamplingFrequency;

                double* taps = null;
                try
                {
                    taps = ipp.sp.ippsMalloc_64f(Spec.Order * sizeof(double));
                    // A LowPass of zero means no lower edge, so a lowpass is built with HighPass
                    // as its cutoff.
                    if (Spec.LowPass == 0)
                    {
                        lastIppError = ipp.sp.ippsFIRGenLowpass_64f(
                            HighPassNormalized,  //lowFreq,
                            taps,
                            Spec.Order,
                            winType,
                            Spec.NormalizeAmplitude ? IppBool.ippTrue : IppBool.ippFalse
                        );
                    }
                    else
                    {
                        lastIppError = ipp.sp.ippsFIRGenBandpass_64f(
                            LowPassNormalized,  //lowFreq,
                            HighPassNormalized,  //highFreq,
                            taps,
                            Spec.Order,
                            winType,
                             Spec.NormalizeAmplitude ? IppBool.ippTrue : IppBool.ippFalse
                        );
                    }

                    // On a failing status the method falls through to false and m_FilterCoef keeps
                    // its earlier contents.
                    if (lastIppError == IppStatus.ippStsNoErr)
                    {
                        m_FilterCoef = new double[Spec.Order];
                        for (int n = 0; n < Spec.Order; n++)
                        {
                            m_FilterCoef[n] = taps[n];
                        }
                        return CalculateMagnitudeResponse(Spec, m_FilterCoef,true);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The native buffer is freed on every exit from the inner try, including the
                    // return above.
                    if (taps!=null  )
                        ipp.sp.ippsFree(taps);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool CalculateMagnitudeResponse(FirSpecification Spec,double[] coeffs, bool VerifyEnabled)
        {
            bool VerifyOk = RecalculatFIRMagnitudeResponse(Spec.Order, coeffs, out m_MagnitudeResponse);
            if (VerifyOk)
            {
                if (VerifyEnabled)
                {
                    VerifyOk = VerifyFIR(Spec);
                }
            }
            return VerifyOk;
        }

        /// <summary>
        /// Copies up to 2^Exp taps into a zero-padded real buffer (8192 samples for Exp 13), runs a
        /// forward real FFT in CCS form and takes the complex magnitudes into magnitudeResponse,
        /// whose bin k lies at k times the sampling rate over 2^Exp. Any failing IPP step returns
        /// false with its status in lastIppError.
        /// </summary>
        private unsafe bool RecalculatFIRMagnitudeResponse(int filterOrder, double[] impulseResponse, out double[] magnitudeResponse, int Exp = 13)
        {
            double[] responseComplex = new double[(1 << (Exp+1))+2];
            double[] response = new double[1 << Exp];
            magnitudeResponse = new double[(1 << Exp) + 1];

            // The output arrays exist before this check, so a rejected order still leaves a
            // zero-filled m_MagnitudeResponse.
            if (filterOrder > Math.Pow(2, Exp))
                return false;

            int k;
            for (k = 0; k < response.Length; k++)
            {
                if (k >= impulseResponse.Length) break;
                response[k] = impulseResponse[k];
            }

            IppsFFTSpec_R_64f* spec;
            if ((lastIppError = ipp.sp.ippsFFTInitAlloc_R_64f(&spec, Exp, 2, IppHintAlgorithm.ippAlgHintNone)) != IppStatus.ippStsNoErr)
                return false;

            fixed (double* xPtr = &response[0], yPtr = &responseComplex[0], mPtr = &magnitudeResponse[0])
            {
                if ((lastIppError = ipp.sp.ippsFFTFwd_RToCCS_64f(xPtr, yPtr, spec, null)) != IppStatus.ippStsNoErr)
                    return false;

                if ((lastIppError = ipp.sp.ippsMagnitude_64fc((Ipp64fc*)yPtr, mPtr, magnitudeResponse.Length)) != IppStatus.ippStsNoErr)
                    return false;
            }
            if ((lastIppError = ipp.sp.ippsFFTFree_R_64f(spec)) != IppStatus.ippStsNoErr)
                    return false;

            return true;
        }

        /// <summary>
        /// Passes when the magnitude at each cutoff bin lies between 0.4 and 0.6. Example: HighPass
        /// 30 Hz at 250 Hz gives bin 30 × 8192 / 250 = 983.04, truncated to 983. A lowPassIndex of
        /// zero, as for a lowpass design, skips the lower check.
        /// </summary>
        private bool VerifyFIR(FirSpecification Spec)
        {
            double ReferenceValue = 0.5;
            double ReferenceErrorLevel = 0.2 * ReferenceValue;
            bool ValidFilter = true;

            int lowPassIndex = (int)((Spec.LowPass * (1 << magnitudeCalcFFTPower)) / m_SamplingFrequency);
            int highPassIndex = (int)((Spec.HighPass * (1 << magnitudeCalcFFTPower)) / m_SamplingFrequency);
            if (lowPassIndex != 0 && ((m_MagnitudeResponse[lowPassIndex] > ReferenceValue + ReferenceErrorLevel) ||
                 (m_MagnitudeResponse[lowPassIndex] < ReferenceValue - ReferenceErrorLevel)))
            {
                ValidFilter = false;
            }
            if ((m_MagnitudeResponse[highPassIndex] > ReferenceValue + ReferenceErrorLevel) ||
                 (m_MagnitudeResponse[highPassIndex] < ReferenceValue - ReferenceErrorLevel))
            {
                ValidFilter = false;
            }
            return ValidFilter;
        }

        /// <summary>
        /// Copies the response into a new array and returns its length; with no response yet it
        /// returns 0 and leaves the argument unchanged.
        /// </summary>
        public int GetMagnitudeResponse(ref double[] magnitudeResponse)
        {
            if (m_MagnitudeResponse != null)
            {
                magnitudeResponse = new double[m_MagnitudeResponse.Length];
                Array.Copy(m_MagnitudeResponse, magnitudeResponse, m_MagnitudeResponse.Length);
                return m_MagnitudeResponse.Length;
            }
            return 0;
        }

        public double[] GetFilterCoeff()
        {
            if (m_FilterCoef == null)
            {
                return null;
            }
            return m_FilterCoef.Clone() as double[];
        }

        /// <summary>
        /// Returns null both when no coefficients exist and when the array is empty.
        /// </summary>
        public float[] GetFilterCoeffFloat()
        {
            if (m_FilterCoef != null)
            {
                int Len = m_FilterCoef.Length;
                if (Len > 0)
                {
                    float[] LocalCoeff = new float[Len];
                    for (int i = 0; i < Len; i++)
                        LocalCoeff[i] = (float)m_FilterCoef[i];
                    return LocalCoeff;
                }
            }
            return null;
        }

    }

}
