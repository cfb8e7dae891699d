// Stand-in for Intel IPP (namespace ipp): the status codes, option enums and data structures used by the called members.
using System.Runtime.InteropServices;

namespace ipp
{
    /// <summary>
    /// Result of every ipp call; ippStsNoErr is success, the other values name the fault.
    /// </summary>
    public enum IppStatus
    {
        ippStsNoErr = 0,
        /// <summary>An argument is out of its range (a cut-off frequency, a flag).</summary>
        ippStsBadArgErr = -1,
        /// <summary>A length, order or matrix size is zero, negative or does not match.</summary>
        ippStsSizeErr = -2,
        /// <summary>A pointer argument is null.</summary>
        ippStsNullPtrErr = -3,
        /// <summary>The matrix is singular (or numerically singular) and cannot be inverted.</summary>
        ippStsSingularErr = -4,
        /// <summary>The eigen-decomposition did not converge.</summary>
        ippStsConvergeErr = -5,
    }

    /// <summary>
    /// Window applied to the ideal impulse response by the FIR design functions.
    /// </summary>
    public enum IppWinType
    {
        ippWinBartlett,
        ippWinBlackman,
        ippWinHamming,
        ippWinHann,
        ippWinRect,
    }

    /// <summary>
    /// Speed/accuracy hint of the FFT set-up; this replacement has one algorithm, so it is ignored.
    /// </summary>
    public enum IppHintAlgorithm
    {
        ippAlgHintNone,
    }

    public enum IppBool
    {
        ippFalse = 0,
        ippTrue = 1,
    }

    /// <summary>
    /// Double-precision complex number laid out as (re, im), as in a CCS spectrum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Ipp64fc
    {
        public double re;
        public double im;
    }

    /// <summary>
    /// Set-up of a real FFT of length 2^order; allocated by ippsFFTInitAlloc_R_64f, released by
    /// ippsFFTFree_R_64f.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IppsFFTSpec_R_64f
    {
        internal int order;
        internal int flag;
    }

    /// <summary>
    /// Single-rate FIR filter state: a copy of the taps and a circular delay line of the last
    /// tapsLen inputs; allocated by ippsFIRInitAlloc_32f, released by ippsFIRFree_32f.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IppsFIRState_32f
    {
        internal int tapsLen;
        internal int pos;
        internal float* taps;
        internal float* dlyLine;
    }
}
