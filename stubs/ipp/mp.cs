// Stand-in for Intel IPP (namespace ipp): a small managed replacement of the called small-matrix (ippm) members, on MathNet.Numerics.
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace ipp
{
    /// <summary>
    /// Small-matrix algebra on strided buffers. A matrix of the given width (columns) and height
    /// (rows) has element (r, c) at byte offset r·stride1 + c·stride2 from its pointer, so swapping
    /// the two strides reads the matrix transposed. The 32f members compute in double precision.
    /// </summary>
    public static unsafe class mp
    {
        #region strided access

        private static Matrix<double> Load(double* p, int stride1, int stride2, int width, int height)
        {
            Matrix<double> m = Matrix<double>.Build.Dense(height, width);
            byte* b = (byte*)p;
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    m[r, c] = *(double*)(b + (long)r * stride1 + (long)c * stride2);
            return m;
        }

        private static Matrix<double> Load(float* p, int stride1, int stride2, int width, int height)
        {
            Matrix<double> m = Matrix<double>.Build.Dense(height, width);
            byte* b = (byte*)p;
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    m[r, c] = *(float*)(b + (long)r * stride1 + (long)c * stride2);
            return m;
        }

        private static void Store(Matrix<double> m, double* p, int stride1, int stride2)
        {
            byte* b = (byte*)p;
            for (int r = 0; r < m.RowCount; r++)
                for (int c = 0; c < m.ColumnCount; c++)
                    *(double*)(b + (long)r * stride1 + (long)c * stride2) = m[r, c];
        }

        private static void Store(Matrix<double> m, float* p, int stride1, int stride2)
        {
            byte* b = (byte*)p;
            for (int r = 0; r < m.RowCount; r++)
                for (int c = 0; c < m.ColumnCount; c++)
                    *(float*)(b + (long)r * stride1 + (long)c * stride2) = (float)m[r, c];
        }

        #endregion

        #region shared logic

        private static IppStatus Mul(Matrix<double> a, Matrix<double> b, out Matrix<double> result)
        {
            result = null;
            if (a.ColumnCount != b.RowCount)
                return IppStatus.ippStsSizeErr;
            result = a * b;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// LU with partial pivoting; a pivot no larger than n·eps·max|a| marks the matrix singular.
        /// </summary>
        private static IppStatus Invert(Matrix<double> a, double eps, out Matrix<double> result)
        {
            result = null;
            var lu = a.LU();
            double limit = a.RowCount * eps * a.Enumerate().Select(Math.Abs).Max();
            for (int i = 0; i < a.RowCount; i++)
            {
                double pivot = Math.Abs(lu.U[i, i]);
                if (pivot <= limit || double.IsNaN(pivot))
                    return IppStatus.ippStsSingularErr;
            }
            result = lu.Inverse();
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Eigenvalues of a symmetric matrix in descending order, each eigenvector (unit length) in
        /// the column with the same index as its eigenvalue.
        /// </summary>
        private static IppStatus EigenSym(Matrix<double> a, out Matrix<double> vectors, out double[] values)
        {
            vectors = null;
            values = null;
            if (a.Enumerate().Any(x => double.IsNaN(x) || double.IsInfinity(x)))
                return IppStatus.ippStsConvergeErr;
            var evd = a.Evd(Symmetricity.Symmetric);
            int n = a.RowCount;
            double[] ev = evd.EigenValues.Select(z => z.Real).ToArray();
            int[] order = Enumerable.Range(0, n).OrderByDescending(i => ev[i]).ToArray();
            vectors = Matrix<double>.Build.Dense(n, n);
            values = new double[n];
            for (int j = 0; j < n; j++)
            {
                values[j] = ev[order[j]];
                vectors.SetColumn(j, evd.EigenVectors.Column(order[j]));
            }
            if (values.Any(x => double.IsNaN(x)) || vectors.Enumerate().Any(x => double.IsNaN(x)))
                return IppStatus.ippStsConvergeErr;
            return IppStatus.ippStsNoErr;
        }

        #endregion

        #region multiply

        /// <summary>
        /// dst = src1 · src2, where src1 is src1Height x src1Width and src2 is src2Height x
        /// src2Width; src1Width must equal src2Height. dst is src1Height x src2Width.
        /// </summary>
        public static IppStatus ippmMul_mm_64f(
            double* pSrc1, int src1Stride1, int src1Stride2, int src1Width, int src1Height,
            double* pSrc2, int src2Stride1, int src2Stride2, int src2Width, int src2Height,
            double* pDst, int dstStride1, int dstStride2)
        {
            if (pSrc1 == null || pSrc2 == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (src1Width <= 0 || src1Height <= 0 || src2Width <= 0 || src2Height <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = Mul(Load(pSrc1, src1Stride1, src1Stride2, src1Width, src1Height),
                Load(pSrc2, src2Stride1, src2Stride2, src2Width, src2Height), out Matrix<double> r);
            if (st == IppStatus.ippStsNoErr)
                Store(r, pDst, dstStride1, dstStride2);
            return st;
        }

        /// <summary>
        /// Single-precision form of ippmMul_mm_64f.
        /// </summary>
        public static IppStatus ippmMul_mm_32f(
            float* pSrc1, int src1Stride1, int src1Stride2, int src1Width, int src1Height,
            float* pSrc2, int src2Stride1, int src2Stride2, int src2Width, int src2Height,
            float* pDst, int dstStride1, int dstStride2)
        {
            if (pSrc1 == null || pSrc2 == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (src1Width <= 0 || src1Height <= 0 || src2Width <= 0 || src2Height <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = Mul(Load(pSrc1, src1Stride1, src1Stride2, src1Width, src1Height),
                Load(pSrc2, src2Stride1, src2Stride2, src2Width, src2Height), out Matrix<double> r);
            if (st == IppStatus.ippStsNoErr)
                Store(r, pDst, dstStride1, dstStride2);
            return st;
        }

        #endregion

        #region invert

        /// <summary>
        /// dst = inverse of the widthHeight x widthHeight matrix src; ippStsSingularErr (dst left
        /// unchanged) when src is singular. pBuffer is not needed here and may be any buffer.
        /// </summary>
        public static IppStatus ippmInvert_m_64f(double* pSrc, int srcStride1, int srcStride2, double* pBuffer,
            double* pDst, int dstStride1, int dstStride2, int widthHeight)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = Invert(Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight), 2.220446049250313e-16, out Matrix<double> r);
            if (st == IppStatus.ippStsNoErr)
                Store(r, pDst, dstStride1, dstStride2);
            return st;
        }

        /// <summary>
        /// Single-precision form of ippmInvert_m_64f; singularity is judged at float precision.
        /// </summary>
        public static IppStatus ippmInvert_m_32f(float* pSrc, int srcStride1, int srcStride2, float* pBuffer,
            float* pDst, int dstStride1, int dstStride2, int widthHeight)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = Invert(Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight), 1.1920929e-7, out Matrix<double> r);
            if (st == IppStatus.ippStsNoErr)
                Store(r, pDst, dstStride1, dstStride2);
            return st;
        }

        #endregion

        #region transpose

        /// <summary>
        /// dst (width x height) = transpose of src (height x width).
        /// </summary>
        public static IppStatus ippmTranspose_m_64f(double* pSrc, int srcStride1, int srcStride2, int width, int height,
            double* pDst, int dstStride1, int dstStride2)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (width <= 0 || height <= 0)
                return IppStatus.ippStsSizeErr;
            Store(Load(pSrc, srcStride1, srcStride2, width, height).Transpose(), pDst, dstStride1, dstStride2);
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Single-precision form of ippmTranspose_m_64f.
        /// </summary>
        public static IppStatus ippmTranspose_m_32f(float* pSrc, int srcStride1, int srcStride2, int width, int height,
            float* pDst, int dstStride1, int dstStride2)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (width <= 0 || height <= 0)
                return IppStatus.ippStsSizeErr;
            Store(Load(pSrc, srcStride1, srcStride2, width, height).Transpose(), pDst, dstStride1, dstStride2);
            return IppStatus.ippStsNoErr;
        }

        #endregion

        #region eigen-decomposition

        /// <summary>
        /// Number of work-buffer elements the eigen functions accept for a widthHeight-square
        /// matrix (widthHeight², at least 1). The managed decomposition allocates its own work
        /// space, so the buffer is only required to exist.
        /// </summary>
        public static IppStatus ippmEigenValuesVectorsGetBufSize_32f(int widthHeight, int* pSize)
        {
            if (pSize == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            *pSize = widthHeight * widthHeight;
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Eigen-decomposition of the symmetric widthHeight-square matrix src: pDstValues gets the
        /// eigenvalues in descending order and column j of the destination matrix the unit
        /// eigenvector of value j, so that src = V·diag(values)·Vᵀ. ippStsConvergeErr when the
        /// input holds NaN or infinity or the iteration fails.
        /// </summary>
        public static IppStatus ippmEigenValuesVectorsSym_m_64f(double* pSrc, int srcStride1, int srcStride2, double* pBuffer,
            double* pDstVectors, int dstStride1, int dstStride2, double* pDstValues, int widthHeight)
        {
            if (pSrc == null || pDstVectors == null || pDstValues == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = EigenSym(Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight), out Matrix<double> v, out double[] d);
            if (st != IppStatus.ippStsNoErr)
                return st;
            Store(v, pDstVectors, dstStride1, dstStride2);
            for (int i = 0; i < widthHeight; i++)
                pDstValues[i] = d[i];
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Single-precision form of ippmEigenValuesVectorsSym_m_64f.
        /// </summary>
        public static IppStatus ippmEigenValuesVectorsSym_m_32f(float* pSrc, int srcStride1, int srcStride2, float* pBuffer,
            float* pDstVectors, int dstStride1, int dstStride2, float* pDstValues, int widthHeight)
        {
            if (pSrc == null || pDstVectors == null || pDstValues == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            IppStatus st = EigenSym(Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight), out Matrix<double> v, out double[] d);
            if (st != IppStatus.ippStsNoErr)
                return st;
            Store(v, pDstVectors, dstStride1, dstStride2);
            for (int i = 0; i < widthHeight; i++)
                pDstValues[i] = (float)d[i];
            return IppStatus.ippStsNoErr;
        }

        #endregion

        #region determinant

        /// <summary>
        /// *pDst = determinant of the widthHeight-square matrix src (0 for a singular one).
        /// pBuffer is not needed here.
        /// </summary>
        public static IppStatus ippmDet_m_64f(double* pSrc, int srcStride1, int srcStride2, int widthHeight, double* pBuffer, double* pDst)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            *pDst = Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight).Determinant();
            return IppStatus.ippStsNoErr;
        }

        /// <summary>
        /// Single-precision form of ippmDet_m_64f.
        /// </summary>
        public static IppStatus ippmDet_m_32f(float* pSrc, int srcStride1, int srcStride2, int widthHeight, float* pBuffer, float* pDst)
        {
            if (pSrc == null || pDst == null)
                return IppStatus.ippStsNullPtrErr;
            if (widthHeight <= 0)
                return IppStatus.ippStsSizeErr;
            *pDst = (float)Load(pSrc, srcStride1, srcStride2, widthHeight, widthHeight).Determinant();
            return IppStatus.ippStsNoErr;
        }

        #endregion
    }
}
