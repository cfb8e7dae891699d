// Stand-in for Intel IPP (namespace ipp): a small managed replacement of the called signal-processing (ipps) members, on MathNet.Numerics.
using System;
using System.Runtime.InteropServices;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace ipp
{
    /// <summary>
    /// Signal processing: unmanaged buffers, window-method FIR design, real FFT in CCS format,
    /// complex magnitude and single-sample FIR filtering.
    /// </summary>
    public static unsafe class sp
    {
        /// <summary>
        /// Allocates len doubles of unmanaged memory; null when len is not positive. Release with
        /// ippsFree.
        /// </summary>
        public static double* ippsMalloc_64f(int len)
        {
            if (len <= 0)
                return null;
            return (double*)Marshal.AllocHGlobal(new IntPtr((long)len * sizeof(double)));
        }

        /// <summary>
        /// Releases memory from an ippsMalloc_* call; null is ignored.
        /// </summary>
        public static void ippsFree(void* ptr)
        {
            if (ptr != null)
                Marshal.FreeHGlobal((IntPtr)ptr);
        }

        #region FIR design

        /// <summary>
        /// Low-pass FIR taps by the window method. rfreq is the cut-off normalised to the sampling
        /// rate (0 &lt; rfreq &lt; 0.5). With doNormal the taps are scaled to unit gain at 0 Hz.
        /// </summary>
        public static IppStatus ippsFIRGenLowpass_64f(double rfreq, double* taps, int tapsLen, IppWinType winType, IppBool doNormal)
        {
            IppStatus st = CheckDesign(taps, tapsLen, rfreq, rfreq);
            if (st != IppStatus.ippStsNoErr)
                return st;
            double[] h = IdealLowpass(rfreq, tapsLen);
            ApplyWindow(h, winType);
            if (doNormal == IppBool.ippTrue)
                Normalize(h, 0.0);
            Marshal.Copy(h, 0, (IntPtr)taps, tapsLen);
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Band-pass FIR taps by the window method, passing rLowFreq to rHighFreq (both normalised
        /// to the sampling rate, 0 &lt; rLowFreq &lt; rHighFreq &lt; 0.5). With doNormal the taps
        /// are scaled to unit gain at the centre of the band.
        /// </summary>
        public static IppStatus ippsFIRGenBandpass_64f(double rLowFreq, double rHighFreq, double* taps, int tapsLen, IppWinType winType, IppBool doNormal)
        {
            IppStatus st = CheckDesign(taps, tapsLen, rLowFreq, rHighFreq);
            if (st != IppStatus.ippStsNoErr)
                return st;
            if (rLowFreq >= rHighFreq)
                return IppStatus.ippStsBadArgErr;
            // A band-pass is the difference of two low-passes with the same centre.
            double[] h = IdealLowpass(rHighFreq, tapsLen);
            double[] l = IdealLowpass(rLowFreq, tapsLen);
            for (int n = 0; n < tapsLen; n++)
                h[n] -= l[n];
            ApplyWindow(h, winType);
            if (doNormal == IppBool.ippTrue)
                Normalize(h, (rLowFreq + rHighFreq) / 2);
            Marshal.Copy(h, 0, (IntPtr)taps, tapsLen);
            return IppStatus.ippStsNoErr;
        }

        private static IppStatus CheckDesign(double* taps, int tapsLen, double rLow, double rHigh)
        {
            if (taps == null)
                return IppStatus.ippStsNullPtrErr;
            if (tapsLen < 2)
                return IppStatus.ippStsSizeErr;
            if (!(rLow > 0 && rLow < 0.5) || !(rHigh > 0 && rHigh < 0.5))
                return IppStatus.ippStsBadArgErr;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Ideal low-pass impulse response 2f·sinc(2f(n - M)) centred at M = (len-1)/2.
        /// </summary>
        private static double[] IdealLowpass(double rfreq, int len)
        {
            double[] h = new double[len];
            double center = (len - 1) / 2.0;
            for (int n = 0; n < len; n++)
                h[n] = 2 * rfreq * Trig.Sinc(2 * rfreq * (n - center));
            return h;
        }

        private static void ApplyWindow(double[] h, IppWinType winType)
        {
            double[] w;
            switch (winType)
            {
                case IppWinType.ippWinRect:
                    return;
                case IppWinType.ippWinBartlett:
                    w = Window.Bartlett(h.Length);
                    break;
                case IppWinType.ippWinBlackman:
                    w = Window.Blackman(h.Length);
                    break;
                case IppWinType.ippWinHann:
                    w = Window.Hann(h.Length);
                    break;
                case IppWinType.ippWinHamming:
                    // The classic 0.54/0.46 Hamming window (MathNet's Window.Hamming uses the
                    // 0.53836 variant).
                    w = new double[h.Length];
                    for (int n = 0; n < w.Length; n++)
                        w[n] = 0.54 - 0.46 * Math.Cos(2 * Math.PI * n / (w.Length - 1));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("winType");
            }
            for (int n = 0; n < h.Length; n++)
                h[n] *= w[n];
        }

        /// <summary>
        /// Scales the taps so that the magnitude of their response at rfreq is 1.
        /// </summary>
        private static void Normalize(double[] h, double rfreq)
        {
            double re = 0, im = 0;
            for (int n = 0; n < h.Length; n++)
            {
                double phi = 2 * Math.PI * rfreq * n;
                re += h[n] * Math.Cos(phi);
                im -= h[n] * Math.Sin(phi);
            }
            double gain = Math.Sqrt(re * re + im * im);
            if (gain == 0)
                return;
            for (int n = 0; n < h.Length; n++)
                h[n] /= gain;
        }

        #endregion

        #region FFT

        /// <summary>
        /// Sets up a real FFT of length 2^order. flag chooses the scaling: 1 divides the forward
        /// transform by N, 4 divides it by sqrt(N), 2 and 8 leave it unscaled.
        /// </summary>
        public static IppStatus ippsFFTInitAlloc_R_64f(IppsFFTSpec_R_64f** pFFTSpec, int order, int flag, IppHintAlgorithm hint)
        {
            if (pFFTSpec == null)
                return IppStatus.ippStsNullPtrErr;
            if (order < 0 || order > 27)
                return IppStatus.ippStsSizeErr;
            if (flag != 1 && flag != 2 && flag != 4 && flag != 8)
                return IppStatus.ippStsBadArgErr;
            IppsFFTSpec_R_64f* spec = (IppsFFTSpec_R_64f*)Marshal.AllocHGlobal(sizeof(IppsFFTSpec_R_64f));
            spec->order = order;
            spec->flag = flag;
            *pFFTSpec = spec;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Forward real FFT of the 2^order values at pSrc. pDst receives N/2+1 complex bins in CCS
        /// order (re0, im0, re1, im1, ..., re(N/2), im(N/2)), i.e. N+2 doubles. pBuffer may be null.
        /// </summary>
        public static IppStatus ippsFFTFwd_RToCCS_64f(double* pSrc, double* pDst, IppsFFTSpec_R_64f* pFFTSpec, byte* pBuffer)
        {
            if (pSrc == null || pDst == null || pFFTSpec == null)
                return IppStatus.ippStsNullPtrErr;
            int n = 1 << pFFTSpec->order;
            // MathNet's packed real transform wants n+2 slots (n+1 for odd n); its output is the CCS layout.
            double[] work = new double[n + 2];
            Marshal.Copy((IntPtr)pSrc, work, 0, n);
            if (n == 1)
            {
                work[1] = 0;
            }
            else
            {
                Fourier.ForwardReal(work, n, FourierOptions.NoScaling);
            }
            double scale = 1;
            if (pFFTSpec->flag == 1)
                scale = 1.0 / n;
            else if (pFFTSpec->flag == 4)
                scale = 1.0 / Math.Sqrt(n);
            for (int k = 0; k < n + 2; k++)
                pDst[k] = work[k] * scale;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Releases a set-up from ippsFFTInitAlloc_R_64f.
        /// </summary>
        public static IppStatus ippsFFTFree_R_64f(IppsFFTSpec_R_64f* pFFTSpec)
        {
            if (pFFTSpec == null)
                return IppStatus.ippStsNullPtrErr;
            Marshal.FreeHGlobal((IntPtr)pFFTSpec);
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// pDst[k] = |pSrc[k]| for len complex values.
        /// </summary>
        public static IppStatus ippsMagnitude_64fc(Ipp64fc* pSrc, double* pDst, int len)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (len <= 0)
                return IppStatus.ippStsSizeErr;
            for (int k = 0; k < len; k++)
                pDst[k] = new System.Numerics.Complex(pSrc[k].re, pSrc[k].im).Magnitude;
            return IppStatus.ippStsNoErr;
        }

        #endregion

        #region FIR filtering

        /// <summary>
        /// Creates a FIR filter state with a copy of tapsLen taps. pDlyLine, when not null, gives
        /// the tapsLen previous inputs in time order (the last element is the most recent input);
        /// null starts from zeros.
        /// </summary>
        public static IppStatus ippsFIRInitAlloc_32f(IppsFIRState_32f** pState, float* pTaps, int tapsLen, float* pDlyLine)
        {
            if (pState == null || pTaps == null)
                return IppStatus.ippStsNullPtrErr;
            if (tapsLen <= 0)
                return IppStatus.ippStsSizeErr;
            IppsFIRState_32f* st = (IppsFIRState_32f*)Marshal.AllocHGlobal(sizeof(IppsFIRState_32f));
            st->tapsLen = tapsLen;
            st->pos = 0;
            st->taps = (float*)Marshal.AllocHGlobal(tapsLen * sizeof(float));
            st->dlyLine = (float*)Marshal.AllocHGlobal(tapsLen * sizeof(float));
            for (int k = 0; k < tapsLen; k++)
            {
                st->taps[k] = pTaps[k];
                st->dlyLine[k] = pDlyLine == null ? 0f : pDlyLine[k];
            }
            *pState = st;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Filters one sample: y[n] = sum over k of taps[k]·x[n-k], then keeps x[n] in the delay line.
        /// </summary>
        public static IppStatus ippsFIROne_32f(float src, float* pDstVal, IppsFIRState_32f* pState)
        {
            if (pDstVal == null || pState == null)
                return IppStatus.ippStsNullPtrErr;
            int len = pState->tapsLen;
            float* dly = pState->dlyLine;
            float* taps = pState->taps;
            // pos is the slot of the oldest input; it is overwritten by the newest one.
            int pos = pState->pos;
            dly[pos] = src;
            double acc = 0;
            int idx = pos;
            for (int k = 0; k < len; k++)
            {
                acc += taps[k] * dly[idx];
                if (--idx < 0)
                    idx = len - 1;
            }
            pState->pos = pos + 1 == len ? 0 : pos + 1;
            *pDstVal = (float)acc;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Releases a state from ippsFIRInitAlloc_32f.
        /// </summary>
        public static IppStatus ippsFIRFree_32f(IppsFIRState_32f* pState)
        {
            if (pState == null)
                return IppStatus.ippStsNullPtrErr;
            Marshal.FreeHGlobal((IntPtr)pState->taps);
            Marshal.FreeHGlobal((IntPtr)pState->dlyLine);
            Marshal.FreeHGlobal((IntPtr)pState);
            return IppStatus.ippStsNoErr;
        }

        #endregion
    }
}
