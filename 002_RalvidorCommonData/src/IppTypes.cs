/*
 * Supplies element-wise and linear-algebra operations on `DataMatrix` values, in double precision
 * and in single precision, through two structs with matching logic. Element-wise methods loop over
 * the flat `data` array and always return a new matrix shaped like the first operand. The matrix
 * product, transpose, inverse, symmetric eigen decomposition and determinant pin the arrays and
 * hand them to IPP matrix routines, passing each operand's strides and sizes. Indexing such as `i
 * * Cols + k` treats `data` as row-major with `Cols` as the row length. `Power` chains
 * `EigenValueDecomposition`, `Diagonalize`, `Multiply` and `Transpose`. The float struct also
 * writes and reads `data` as raw bytes in a file.
 */
using System;
using System.Linq;
using Ralvidor.Essentials;
using ipp;
using System.Windows.Forms;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Double-precision implementation; the struct declares no fields, so a default instance is
    /// fully usable and calls share no state.
    /// </summary>
    public struct GenericOperations_Double
        : IGenericOperations<double>
    {
        /// <summary>
        /// Scratch length for the IPP inverse: one full matrix plus one extra row's worth, so a 3 x
        /// 3 matrix gives 3 * 3 + 3 = 12 elements; `Cols` is a long, so the product is computed in
        /// long arithmetic.
        /// </summary>
        private long GetBufferSize(int Rows, long Cols)
        {
            return (Rows * Cols) + Rows;
        }
        private double[] AllocateBuffer(int Rows, long Cols)
        {
            return new double[GetBufferSize(Rows, Cols)];
        }
        /// <summary>
        /// Shape comes from `s1` and the loop runs over the result's length, so `s2` needs at least
        /// as many elements or indexing throws; both inputs stay unchanged.
        /// </summary>
        public DataMatrix<double> Add(DataMatrix<double> s1, DataMatrix<double> s2)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] + s2.data[i]; 
            }
            return ret;
        }
        /// <summary>
        /// Adds `c` to every element of a new matrix shaped like `s1`.
        /// </summary>
        public DataMatrix<double> Add(DataMatrix<double> s1, double c)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] + c;
            }
            return ret;
        }
        /// <summary>
        /// Forwards to the matrix-first overload, since scalar addition gives the same result in
        /// either order.
        /// </summary>
        public DataMatrix<double> Add(double c, DataMatrix<double> s1)
        {
            return Add(s1, c);
        }
        /// <summary>
        /// Element-wise `s1 - s2` with the shape of `s1`; the same length rule as `Add` applies.
        /// </summary>
        public DataMatrix<double> Substruct(DataMatrix<double> s1, DataMatrix<double> s2)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] - s2.data[i];
            }
            return ret;
        }
        /// <summary>
        /// Operand order matters here: each result element is `c` minus the matrix element, so with
        /// c = 10 and an element of 3 the result is 7.
        /// </summary>
        public DataMatrix<double> Substruct(double c, DataMatrix<double> s2)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s2.Rows, s2.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = c - s2.data[i];
            }
            return ret;
        }
        /// <summary>
        /// Each result element is the matrix element minus `c`, the reverse of the overload above.
        /// </summary>
        public DataMatrix<double> Substruct(DataMatrix<double> s1, double c)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] - c;
            }
            return ret;
        }
        /// <summary>
        /// Product of `s1` (Rows x Cols) and `s2`, giving `s1.Rows` x `s2.Cols`. Each operand goes
        /// to IPP as pointer, long stride, short stride, width (`Cols`) and height (`Rows`); the
        /// strides are first checked against the element size in bytes.
        /// </summary>
        public DataMatrix<double> Multiply(DataMatrix<double> s1, DataMatrix<double> s2)
        {
            s1.CheckStrides(sizeof(double));
            s2.CheckStrides(sizeof(double));
            long cols = s2.Cols;
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, cols);
            ret.CheckStrides(sizeof(double));
            unsafe
            {
                // `fixed` pins all three arrays so the runtime cannot move them during the native
                // call; taking `&data[0]` on an empty array throws, so zero-element matrices
                // cannot get through.
                fixed (double* s1r = &s1.data[0])
                fixed (double* s2r = &s2.data[0])
                fixed (double* sr = &ret.data[0])
                {
                    IppStatus res = mp.ippmMul_mm_64f(
                        s1r, s1.LongStride, s1.ShortStride, (int)s1.Cols, s1.Rows,
                        s2r, s2.LongStride, s2.ShortStride, (int)s2.Cols, s2.Rows,
                        sr, ret.LongStride, ret.ShortStride);

                    // Any status other than success opens a modal message box and then throws a
                    // plain `Exception`, so the caller never receives a partial product.
                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix multiply error " + res.ToString());
                        throw new Exception("Matrix multiplication error");
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Element-by-element (Hadamard) product, shaped like `s1`.
        /// </summary>
        public DataMatrix<double> MultiplyElements(DataMatrix<double> s1, DataMatrix<double> s2)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] * s2.data[i];
            }
            return ret;
        }
        /// <summary>
        /// Scales every element by `c` into a new matrix.
        /// </summary>
        public DataMatrix<double> MultiplyElements(DataMatrix<double> s1, double c)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] * c;
            }
            return ret;
        }
        public DataMatrix<double> DivideElements(DataMatrix<double> s1, double c)
        {
           DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
           // With a zero divisor the freshly allocated result is returned without filling it, so
           // no division by zero takes place.
           if (c == 0) { return ret; }
           for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] / c;
            }
            return ret;
        }
        /// <summary>
        /// Raises a symmetric matrix to a real power by writing m = V D Vᵀ and building V D^c Vᵀ,
        /// with eigenvectors from `EigenValueDecomposition` and the powered eigenvalues placed on a
        /// diagonal.
        /// </summary>
        public DataMatrix<double> Power(DataMatrix<double> m, double c)
        {
            m.CheckStrides(sizeof(double));
            DataMatrix<double> ev = new DataMatrix<double>(m.Rows, m.Cols);
            DataMatrix<double> diag = new DataMatrix<double>(m.Rows, m.Cols);
            double[] eigvals = new double[m.Rows];
            // The `ev` and `diag` matrices allocated above are replaced by the returned values;
            // `eigvals` is reallocated inside the call through `ref`.
            ev = EigenValueDecomposition(m, ref eigvals);
            for (int i = 0; i < eigvals.Length; i++)
            {
                eigvals[i] = Math.Pow(eigvals[i], c);
                // Results that are not finite are forced to zero: eigenvalue -4 with c = 0.5 gives
                // NaN and becomes 0, and eigenvalue 0 with c = -1 gives +∞ and becomes 0. Negative
                // infinity is not tested and passes through.
                if (double.IsNaN(eigvals[i]) || (eigvals[i] == double.PositiveInfinity)) { eigvals[i] = 0; }
            }
            diag = Diagonalize(eigvals);
            // Rebuilds the matrix as ev · diag · evᵀ with two IPP products and one IPP transpose.
            return Multiply(Multiply(ev, diag), Transpose(ev));
        }
        public DataMatrix<double> PowerElements(DataMatrix<double> s1, double c)
        {
            DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s1.Cols);
            // When `c` is zero, the loop is skipped and the freshly allocated result is returned
            // unfilled.
            if (c == 0) { return ret; }
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = Math.Pow(s1.data[i], c);
            }
            return ret;
        }
        /// <summary>
        /// Inverts a square matrix of order `(int)m.Cols`, using `tmp` from `AllocateBuffer` as IPP
        /// working memory.
        /// </summary>
        public DataMatrix<double> Invert(DataMatrix<double> m)
        {
            DataMatrix<double> ret = new DataMatrix<double>(m.Rows, m.Cols);
            m.CheckStrides(sizeof(double));
            ret.CheckStrides(sizeof(double));
            double[] tmp = AllocateBuffer(m.Rows, m.Cols);
            unsafe
            {
                fixed (double* s1r = &m.data[0])
                fixed (double* sr = &ret.data[0])
                fixed (double* t = &tmp[0])
                {
                    IppStatus res = mp.ippmInvert_m_64f(s1r, m.LongStride, m.ShortStride, t, sr, ret.LongStride, ret.ShortStride, (int)m.Cols);
                    // A singular input does not throw: the result is swapped for a fresh matrix of
                    // the same shape, so callers can tell this case only from its contents.
                    if (res == IppStatus.ippStsSingularErr) { ret = new DataMatrix<double>(m.Rows, m.Cols); }
                    else if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix invert error " + res.ToString());
                        throw new Exception("Matrix invert error");
                    }
                   
                }
            }
            return ret;
        }
        /// <summary>
        /// The result has the dimensions swapped, so a 2 x 3 input yields a 3 x 2 matrix whose own
        /// strides are checked before IPP writes into it.
        /// </summary>
        public DataMatrix<double> Transpose(DataMatrix<double> m)
        {
            m.CheckStrides(sizeof(double));
            DataMatrix<double> ret = new DataMatrix<double>((int)m.Cols, m.Rows);
            ret.CheckStrides(sizeof(double));
            unsafe
            {
                fixed (double* s1r = &m.data[0])
                fixed (double* sr = &ret.data[0])
                {
                    IppStatus res = mp.ippmTranspose_m_64f(s1r, m.LongStride, m.ShortStride, (int)m.Cols, m.Rows, sr, ret.LongStride, ret.ShortStride);                    
                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix transpose error " + res.ToString());
                        throw new Exception("Matrix transpose error");
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Runs IPP's symmetric eigen routine. Eigenvectors go into the returned matrix, and
        /// eigenvalues go into `d`, which is reallocated to length `m.Cols` whatever array the
        /// caller passed.
        /// </summary>
        public DataMatrix<double> EigenValueDecomposition(DataMatrix<double> m, ref double[] d)
        {
            DataMatrix<double> ret = new DataMatrix<double>(m.Rows, m.Cols);
            m.CheckStrides(sizeof(double));
            ret.CheckStrides(sizeof(double));
            int[] sizeData = new int[2];
            unsafe
            {
                // The first call only asks IPP for the working-buffer length, which is read from
                // `sizeData[0]` and used to size `buf`.
                fixed (int* sizePtr = &sizeData[0]) { mp.ippmEigenValuesVectorsGetBufSize_32f(m.Rows, sizePtr); }
            }
            int size = sizeData[0];
            d = new double[m.Cols];
            double[] buf = new double[size];
            bool iterDefault = false;
            unsafe
            {
                fixed (double* s1r = &m.data[0])
                fixed (double* sr = &ret.data[0])
                fixed (double* eigen = &d[0])
                fixed (double* buff = &buf[0])
                {
                    IppStatus res = mp.ippmEigenValuesVectorsSym_m_64f(s1r, m.LongStride, m.ShortStride, buff, sr, ret.LongStride, ret.ShortStride, eigen, m.Rows);
                    // A convergence or singularity status is logged to the console and switches to
                    // the fallback below instead of throwing; any other failure status still shows
                    // a message box and throws.
                    if (res == IppStatus.ippStsConvergeErr) 
                    {
                        iterDefault = true;
                        Console.WriteLine("IppStatus.ippStsConvergeErr");
                    }
                    else if (res == IppStatus.ippStsSingularErr)
                    {
                        iterDefault = true;
                        Console.WriteLine("IppStatus.ippStsSingularErr");
                    }
                    else if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix eigen value decomposition error " + res.ToString());
                        throw new Exception("Matrix eigen value decomposition error");
                    }
                }
            }
            // Fallback: the "eigenvectors" become a copy of `m` and the eigenvalues become its
            // diagonal, so m = [[2,1],[1,3]] gives d = [2,3] and returns `m` unchanged.
            if (iterDefault)
            {
                for (int i = 0; i < ret.data.Length; i++)
                {
                    ret.data[i] = m.data[i];
                }
                for (int i = 0; i < m.Cols; i++)
                {
                    d[i] = ret.data[i * m.Cols + i];
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds a Rows x Rows matrix in which entry (i, j) is the sum, over all columns, of row i
        /// times row j, divided by `Cols - 1`. Rows act as variables and columns as samples, and
        /// this method subtracts no mean.
        /// </summary>
        public DataMatrix<double> Covariance(DataMatrix<double> m)
        {           
            DataMatrix<double> ret = new DataMatrix<double>(m.Rows, m.Rows);
            double den = m.Cols - 1;
            for (int i = 0; i < m.Rows; i++)
            {
                // Starting `j` at `i` computes each pair once and writes it to both mirrored
                // positions. For example, rows [1,2,3] and [2,0,1] with Cols = 3 give (2 + 0 + 3)
                // / 2 = 2.5.
                for (int j = i; j < m.Rows; j++)
                {
                    double cov = 0;
                    for (int k = 0; k < m.Cols; k++)
                    {
                        cov += m.data[i * m.Cols + k] * m.data[j * m.Cols + k];
                    }
                        // With a single column the divisor is zero and the raw sum of products is
                        // stored. The result is square, so `ret.Rows` serves as its row length.
                        if (den != 0) { cov /= den; }
                        ret.data[j * ret.Rows + i] = cov;
                        ret.data[i * ret.Rows + j] = cov;                    
                }
            }
            return ret;
        }
        /// <summary>
        /// Multiplies with one operand read as transposed, without building the transpose. The
        /// default gives s1ᵀ · s2 and `false` gives s1 · s2ᵀ.
        /// </summary>
        public DataMatrix<double> TransMultiply(DataMatrix<double> s1, DataMatrix<double> s2, bool FirstTransposed=true)
        {
            s1.CheckStrides(sizeof(double));
            s2.CheckStrides(sizeof(double));
            if (FirstTransposed)
            {
                DataMatrix<double> ret = new DataMatrix<double>((int)s1.Cols, (int)s2.Cols);
                ret.CheckStrides(sizeof(double));
                unsafe
                {
                    fixed (double* s1r = &s1.data[0])
                    fixed (double* s2r = &s2.data[0])
                    fixed (double* sr = &ret.data[0])
                    {
                        // Passing `s1`'s short and long strides swapped, and its width and height
                        // swapped, makes IPP read it as transposed. So `s1` 4 x 2 and `s2` 4 x 3
                        // give a 2 x 3 result, and both need the same row count.
                        IppStatus res = mp.ippmMul_mm_64f(
                            s1r, s1.ShortStride, s1.LongStride, s1.Rows, (int)s1.Cols,
                            s2r, s2.LongStride, s2.ShortStride, (int)s2.Cols, s2.Rows,
                            sr, ret.LongStride, ret.ShortStride);

                        if (res != IppStatus.ippStsNoErr)
                        {
                            MessageBox.Show("IPP: Matrix transmultiply error " + res.ToString());
                            throw new Exception("Matrix transmultiplication error");
                        }
                    }
               }
                return ret;
            }
            else
            {
                DataMatrix<double> ret = new DataMatrix<double>(s1.Rows, s2.Rows);
                ret.CheckStrides(sizeof(double));
                unsafe
                {
                    fixed (double* s1r = &s1.data[0])
                    fixed (double* s2r = &s2.data[0])
                    fixed (double* sr = &ret.data[0])
                    {
                        // Here `s2` is the one read with swapped strides and sizes. So `s1` 2 x 4
                        // and `s2` 3 x 4 give a 2 x 3 result, and both need the same column count.
                        IppStatus res = mp.ippmMul_mm_64f(
                            s1r, s1.LongStride, s1.ShortStride, (int)s1.Cols, s1.Rows,
                            s2r, s2.ShortStride, s2.LongStride, s2.Rows, (int)s2.Cols,
                            sr, ret.LongStride, ret.ShortStride);

                        if (res != IppStatus.ippStsNoErr)
                        {
                            MessageBox.Show("IPP: Matrix transmultiply error " + res.ToString());
                            throw new Exception("Matrix transmultiplication error");
                        }
                    }
               }
                return ret;

            }
        }
        /// <summary>
        /// Copies the main diagonal into an array of length `Rows`, stepping by `Cols + 1` through
        /// `data`; the loop bound is `Cols`, so it suits square input.
        /// </summary>
        public double[] Diagonalize(DataMatrix<double> m)
        {
            double[] ret = new double[m.Rows];
            for (int i = 0; i < m.Cols; i++)
            {
                ret[i] = m.data[i * m.Cols + i];
            }
            return ret;
        }
        /// <summary>
        /// Builds a square matrix of order `d.Length` with `d` on the main diagonal; other entries
        /// are left as allocated. `Power` uses this form.
        /// </summary>
        public DataMatrix<double> Diagonalize(double[] d)
        {
            DataMatrix<double> ret = new DataMatrix<double>(d.Length, d.Length);
            for (int i = 0; i < ret.Cols; i++)
            {
                ret.data[i * ret.Cols + i] = d[i];
            }
            return ret;
        }
        /// <summary>
        /// IPP writes the determinant through a pointer, so a one-element array receives it;
        /// `buffer` of `m.Size` elements is scratch space for the routine.
        /// </summary>
        public double Determinant(DataMatrix<double> m)
        { 
            m.CheckStrides(sizeof(double));
            double[] buffSize32f = new double[1];
            double[] buffer = new double[m.Size];
            unsafe
            {
                fixed (double* s1r = &m.data[0])
                fixed (double* buff = &buffer[0])
                fixed (double* det = &buffSize32f[0])
                {
                    IppStatus res = mp.ippmDet_m_64f(s1r, m.LongStride, m.ShortStride, m.Rows, buff, det);
                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix determinant error " + res.ToString());
                        throw new Exception("Matrix determinant error");
                    }
                }
            }
            return buffSize32f[0];
        }
        /// <summary>
        /// The result is allocated as Rows x Cols, and the indexing below uses m.Cols as the row
        /// length. A column with zero norm stays all zero.
        /// </summary>
        public DataMatrix<double> Normalize(DataMatrix<double> m)
        {
            DataMatrix<double> ret = new DataMatrix<double>(m.Rows, m.Cols);
            // Each column's norm is summed down the rows at a stride of `Cols`; column [3,4] has
            // norm 5 and becomes [0.6, 0.8].
            for (int i = 0; i < m.Cols; i++)
            {
                double norm = 0;
                for (int j = 0; j < m.Rows; j++)
                {
                    norm += m.data[j * m.Cols + i] * m.data[j * m.Cols + i];
                }
                double div = Math.Sqrt(norm);
                if (div != 0)
                {
                    for (int j = 0; j < m.Rows; j++)
                    {
                        ret.data[j * m.Cols + i] = m.data[j * m.Cols + i] / div;
                    }                    
                }
            } 
            return ret;
        }
        /// <summary>
        /// Classical Gram–Schmidt over columns: for column i, the projection onto each earlier
        /// column j, with k = ⟨j,i⟩ / ⟨j,j⟩, is gathered in `buf` and then subtracted. Columns are
        /// addressed as `s * m.Rows + col`.
        /// </summary>
        public DataMatrix<double> Orthogonalize(DataMatrix<double> m)
        {
            DataMatrix<double> ret = new DataMatrix<double>(m.Rows, m.Cols);
            for (int i = 0; i < m.Cols; i++)
            {
                double[] buf = new double[m.Rows];
                for (int j = i - 1; j >= 0; j--)
                {
                    double k1 = 0;
                    double k2 = 0;
                    for (int s = 0; s < m.Rows; s++)
                    {
                        int in1 = s * m.Rows + j;
                        int in2 = s * m.Rows + i;
                        k1 += m.data[in1] * m.data[in1];
                        k2 += m.data[in1] * m.data[in2];
                    }
                    double k = 0;
                    // An earlier column of all zeros gives k1 = 0, so k stays 0 and that column
                    // contributes no projection.
                    if (k1 != 0)
                    {
                        k = k2 / k1;
                    }
                    for (int s = 0; s < m.Rows; s++)
                    {
                        buf[s] += m.data[s * m.Rows + j] * k;
                    }
                }
                for (int s = 0; s < m.Rows; s++)
                {
                    // Writes the new column into both `ret` and `m`, so the caller's matrix
                    // changes. Later columns are then projected onto already orthogonalized ones;
                    // columns [1,0] and [1,1] give k = 1 and a second column of [0,1].
                    ret.data[s * m.Rows + i] = m.data[s * m.Rows + i] -= buf[s];
                }
               
            }
            return ret;
        }
        /// <summary>
        /// Plain running total; an empty array yields 0.
        /// </summary>
        public double Sum(double[] a)
        {
            double ret = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ret += a[i];
            }
            return ret;
        }
        /// <summary>
        /// Euclidean length: [3,4] gives sqrt(9 + 16) = 5, and an empty array gives 0.
        /// </summary>
        public double Norm(double[] v)
        {
            double ret = 0;
            for (int i = 0; i < v.Length; i++)
            {
                ret += v[i] * v[i];
            }
            ret = Math.Sqrt(ret);
            return ret;
        }
        /// <summary>
        /// Returns one Euclidean norm per column, computed with the same column walk as `Normalize`
        /// but without dividing.
        /// </summary>
        public double[] Norms(DataMatrix<double> m)
        {
            double[] ret = new double[m.Cols];
            for (int i = 0; i < m.Cols; i++)
            {
                double norm = 0;
                for (int j = 0; j < m.Rows; j++)
                {
                    norm += m.data[j * m.Cols + i] * m.data[j * m.Cols + i];
                }
                ret[i] = Math.Sqrt(norm);
            }
            return ret;
        }
        #region Files
        public void Write(string FileName, DataMatrix<double> m)
        {
        }
        public void Read(string FileName, DataMatrix<double> m)
        {
        }
        #endregion
        
    }
    /// <summary>
    /// Single-precision counterpart of the double struct with the same algorithms; `Math` calls run
    /// in double and are cast back to float.
    /// </summary>
    public struct GenericOperations_Float
        : IGenericOperations<float>
    {
        /// <summary>
        /// Same scratch length as the double version: Rows * Cols + Rows elements, computed in
        /// long.
        /// </summary>
        private long GetBufferSize(int Rows, long Cols)
        {
            return (Rows * Cols) + Rows;
        }
        private float[] AllocateBuffer(int Rows, long Cols)
        {
            return new float[GetBufferSize(Rows, Cols)];
        }
        /// <summary>
        /// Element-wise sum, shaped like `s1`; `s2` must be at least as long.
        /// </summary>
        public DataMatrix<float> Add(DataMatrix<float> s1, DataMatrix<float> s2)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] + s2.data[i]; 
            }
            return ret;
        }
        public DataMatrix<float> Add(DataMatrix<float> s1, float c)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] + c;
            }
            return ret;
        }
        public DataMatrix<float> Add(float c, DataMatrix<float> s1)
        {
            return Add(s1, c);
        }
        public DataMatrix<float> Substruct(DataMatrix<float> s1, DataMatrix<float> s2)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] - s2.data[i];
            }
            return ret;
        }
        /// <summary>
        /// Result is `c` minus each element, so the operand order matters.
        /// </summary>
        public DataMatrix<float> Substruct(float c, DataMatrix<float> s2)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s2.Rows, s2.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = c - s2.data[i];
            }
            return ret;
        }
        public DataMatrix<float> Substruct(DataMatrix<float> s1, float c)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] - c;
            }
            return ret;
        }
        /// <summary>
        /// Same product as the double version through `ippmMul_mm_32f`, giving `s1.Rows` x
        /// `s2.Cols`; any failure status shows a message box and throws.
        /// </summary>
        public DataMatrix<float> Multiply(DataMatrix<float> s1, DataMatrix<float> s2)
        {
            s1.CheckStrides(sizeof(float));
            s2.CheckStrides(sizeof(float));
            long cols = s2.Cols;
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, cols);
            ret.CheckStrides(sizeof(float));
            unsafe
            {
                fixed (float* s1r = &s1.data[0])
                fixed (float* s2r = &s2.data[0])
                fixed (float* sr = &ret.data[0])
                {
                    IppStatus res = mp.ippmMul_mm_32f(
                        s1r, s1.LongStride, s1.ShortStride, (int)s1.Cols, s1.Rows,
                        s2r, s2.LongStride, s2.ShortStride, (int)s2.Cols, s2.Rows,
                        sr, ret.LongStride, ret.ShortStride);

                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix multiply error " + res.ToString());
                        throw new Exception("Matrix multiplication error");
                    }
                }
            }
            return ret;
        }
        public DataMatrix<float> MultiplyElements(DataMatrix<float> s1, DataMatrix<float> s2)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] * s2.data[i];
            }
            return ret;
        }
        public DataMatrix<float> MultiplyElements(DataMatrix<float> s1, float c)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] * c;
            }
            return ret;
        }
        /// <summary>
        /// A zero divisor returns the unfilled result without dividing.
        /// </summary>
        public DataMatrix<float> DivideElements(DataMatrix<float> s1, float c)
        {
           DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
           if (c == 0f) { return ret; }
           for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = s1.data[i] / c;
            }
            return ret;
        }
        /// <summary>
        /// V D^c Vᵀ as in the double version, built from the float eigen decomposition.
        /// </summary>
        public DataMatrix<float> Power(DataMatrix<float> m, float c)
        {
            m.CheckStrides(sizeof(float));
            DataMatrix<float> ev = new DataMatrix<float>(m.Rows, m.Cols);
            DataMatrix<float> diag = new DataMatrix<float>(m.Rows, m.Cols);
            float[] eigvals = new float[m.Rows];
            ev = EigenValueDecomposition(m, ref eigvals);
            for (int i = 0; i < eigvals.Length; i++)
            {
                // The power is computed in double and narrowed to float, so an overflow after the
                // cast becomes +∞ and is reset to zero below, like NaN.
                eigvals[i] = (float)Math.Pow((double)eigvals[i], (double)c);
                if (float.IsNaN(eigvals[i]) || (eigvals[i] == float.PositiveInfinity)) { eigvals[i] = 0; }
            }
            diag = Diagonalize(eigvals);
            return Multiply(Multiply(ev, diag), Transpose(ev));
        }
        public DataMatrix<float> PowerElements(DataMatrix<float> s1, float c)
        {
            DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s1.Cols);
            // When `c` is zero, the loop is skipped and the unfilled result is returned.
            if (c == 0f) { return ret; }
            for (int i = 0; i < ret.data.Length; i++)
            {
                ret.data[i] = (float)Math.Pow((double)s1.data[i], (double)c);
            }
            return ret;
        }
        /// <summary>
        /// A singular status yields a fresh matrix of the same shape instead of an exception.
        /// </summary>
        public DataMatrix<float> Invert(DataMatrix<float> m)
        {
            DataMatrix<float> ret = new DataMatrix<float>(m.Rows, m.Cols);
            m.CheckStrides(sizeof(float));
            ret.CheckStrides(sizeof(float));
            float[] tmp = AllocateBuffer(m.Rows, m.Cols);
            unsafe
            {
                fixed (float* s1r = &m.data[0])
                fixed (float* sr = &ret.data[0])
                fixed (float* t = &tmp[0])
                {
                    IppStatus res = mp.ippmInvert_m_32f(s1r, m.LongStride, m.ShortStride, t, sr, ret.LongStride, ret.ShortStride, (int)m.Cols);
                    if (res == IppStatus.ippStsSingularErr) { ret = new DataMatrix<float>(m.Rows, m.Cols); }
                    else if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix invert error " + res.ToString());
                        throw new Exception("Matrix invert error");
                    }
                   
                }
            }
            return ret;
        }
        public DataMatrix<float> Transpose(DataMatrix<float> m)
        {
            m.CheckStrides(sizeof(float));
            DataMatrix<float> ret = new DataMatrix<float>((int)m.Cols, m.Rows);
            ret.CheckStrides(sizeof(float));
            unsafe
            {
                fixed (float* s1r = &m.data[0])
                fixed (float* sr = &ret.data[0])
                {
                    IppStatus res = mp.ippmTranspose_m_32f(s1r, m.LongStride, m.ShortStride, (int)m.Cols, m.Rows, sr, ret.LongStride, ret.ShortStride);                    
                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix transpose error " + res.ToString());
                        throw new Exception("Matrix transpose error");
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Same symmetric eigen decomposition as the double version; `d` is reallocated to `m.Cols`
        /// floats, and the same fallback applies on a convergence or singularity status.
        /// </summary>
        public DataMatrix<float> EigenValueDecomposition(DataMatrix<float> m, ref float[] d)
        {
            DataMatrix<float> ret = new DataMatrix<float>(m.Rows, m.Cols);
            m.CheckStrides(sizeof(float));
            ret.CheckStrides(sizeof(float));
            int[] sizeData = new int[2];
            unsafe
            {
                fixed (int* sizePtr = &sizeData[0]) { mp.ippmEigenValuesVectorsGetBufSize_32f(m.Rows, sizePtr); }
            }
            int size = sizeData[0];
            d = new float[m.Cols];
            float[] buf = new float[size];
            bool iterDefault = false;
            unsafe
            {
                fixed (float* s1r = &m.data[0])
                fixed (float* sr = &ret.data[0])
                fixed (float* eigen = &d[0])
                fixed (float* buff = &buf[0])
                {
                    IppStatus res = mp.ippmEigenValuesVectorsSym_m_32f(s1r, m.LongStride, m.ShortStride, buff, sr, ret.LongStride, ret.ShortStride, eigen, m.Rows);
                    if (res == IppStatus.ippStsConvergeErr) 
                    {
                        iterDefault = true;
                        Console.WriteLine("IppStatus.ippStsConvergeErr");
                    }
                    else if (res == IppStatus.ippStsSingularErr)
                    {
                        iterDefault = true;
                        Console.WriteLine("IppStatus.ippStsSingularErr");
                    }
                    else if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix eigen value decomposition error " + res.ToString());
                        throw new Exception("Matrix eigen value decomposition error");
                    }
                }
            }
            // Fallback copies `m` as the eigenvector matrix and takes its diagonal as the
            // eigenvalues.
            if (iterDefault)
            {
                for (int i = 0; i < ret.data.Length; i++)
                {
                    ret.data[i] = m.data[i];
                }
                for (int i = 0; i < m.Cols; i++)
                {
                    d[i] = ret.data[i * m.Cols + i];
                }
            }
            return ret;
        }
        public DataMatrix<float> Covariance(DataMatrix<float> m)
        {           
            DataMatrix<float> ret = new DataMatrix<float>(m.Rows, m.Rows);
            // The divisor is `Cols - 1` in float, so a single-column input leaves the sums
            // undivided.
            float den = (float)m.Cols - 1f;
            for (int i = 0; i < m.Rows; i++)
            {
                for (int j = i; j < m.Rows; j++)
                {
                    float cov = 0;
                    for (int k = 0; k < m.Cols; k++)
                    {
                        cov += m.data[i * m.Cols + k] * m.data[j * m.Cols + k];
                    }
                        if (den != 0) { cov /= den; }
                        ret.data[j * ret.Rows + i] = cov;
                        ret.data[i * ret.Rows + j] = cov;                    
                }
            }
            return ret;
        }
        /// <summary>
        /// The default gives s1ᵀ · s2 (result `s1.Cols` x `s2.Cols`) and `false` gives s1 · s2ᵀ
        /// (result `s1.Rows` x `s2.Rows`), both through stride swapping.
        /// </summary>
        public DataMatrix<float> TransMultiply(DataMatrix<float> s1, DataMatrix<float> s2, bool FirstTransposed=true)
        {
            s1.CheckStrides(sizeof(float));
            s2.CheckStrides(sizeof(float));
            if (FirstTransposed)
            {
                DataMatrix<float> ret = new DataMatrix<float>((int)s1.Cols, (int)s2.Cols);
                ret.CheckStrides(sizeof(float));
                unsafe
                {
                    fixed (float* s1r = &s1.data[0])
                    fixed (float* s2r = &s2.data[0])
                    fixed (float* sr = &ret.data[0])
                    {
                        IppStatus res = mp.ippmMul_mm_32f(
                            s1r, s1.ShortStride, s1.LongStride, s1.Rows, (int)s1.Cols,
                            s2r, s2.LongStride, s2.ShortStride, (int)s2.Cols, s2.Rows,
                            sr, ret.LongStride, ret.ShortStride);

                        if (res != IppStatus.ippStsNoErr)
                        {
                            MessageBox.Show("IPP: Matrix transmultiply error " + res.ToString());
                            throw new Exception("Matrix transmultiplication error");
                        }
                    }
               }
                return ret;
            }
            else
            {
                DataMatrix<float> ret = new DataMatrix<float>(s1.Rows, s2.Rows);
                ret.CheckStrides(sizeof(float));
                unsafe
                {
                    fixed (float* s1r = &s1.data[0])
                    fixed (float* s2r = &s2.data[0])
                    fixed (float* sr = &ret.data[0])
                    {
                        IppStatus res = mp.ippmMul_mm_32f(
                            s1r, s1.LongStride, s1.ShortStride, (int)s1.Cols, s1.Rows,
                            s2r, s2.ShortStride, s2.LongStride, s2.Rows, (int)s2.Cols,
                            sr, ret.LongStride, ret.ShortStride);

                        if (res != IppStatus.ippStsNoErr)
                        {
                            MessageBox.Show("IPP: Matrix transmultiply error " + res.ToString());
                            throw new Exception("Matrix transmultiplication error");
                        }
                    }
               }
                return ret;

            }
        }
        public float[] Diagonalize(DataMatrix<float> m)
        {
            float[] ret = new float[m.Rows];
            for (int i = 0; i < m.Cols; i++)
            {
                ret[i] = m.data[i * m.Cols + i];
            }
            return ret;
        }
        public DataMatrix<float> Diagonalize(float[] d)
        {
            DataMatrix<float> ret = new DataMatrix<float>(d.Length, d.Length);
            for (int i = 0; i < ret.Cols; i++)
            {
                ret.data[i * ret.Cols + i] = d[i];
            }
            return ret;
        }
        /// <summary>
        /// The literal 4 given to `CheckStrides` equals `sizeof(float)`; the determinant comes back
        /// through a one-element array.
        /// </summary>
        public float Determinant(DataMatrix<float> m)
        { 
            m.CheckStrides(4);
            float[] buffSize32f = new float[1];
            float[] buffer = new float[m.Size];
            unsafe
            {
                fixed (float* s1r = &m.data[0])
                fixed (float* buff = &buffer[0])
                fixed (float* det = &buffSize32f[0])
                {
                    IppStatus res = mp.ippmDet_m_32f(s1r, m.LongStride, m.ShortStride, m.Rows, buff, det);
                    if (res != IppStatus.ippStsNoErr)
                    {
                        MessageBox.Show("IPP: Matrix determinant error " + res.ToString());
                        throw new Exception("Matrix determinant error");
                    }
                }
            }
            return buffSize32f[0];
        }
        /// <summary>
        /// Column-wise scaling to unit length, as in the double version; columns with zero norm are
        /// left as allocated.
        /// </summary>
        public DataMatrix<float> Normalize(DataMatrix<float> m)
        {
            DataMatrix<float> ret = new DataMatrix<float>(m.Rows, m.Cols);
            for (int i = 0; i < m.Cols; i++)
            {
                float norm = 0;
                for (int j = 0; j < m.Rows; j++)
                {
                    norm += m.data[j * m.Cols + i] * m.data[j * m.Cols + i];
                }
                float div = (float)Math.Sqrt((double)norm);
                if (div != 0)
                {
                    for (int j = 0; j < m.Rows; j++)
                    {
                        ret.data[j * m.Cols + i] = m.data[j * m.Cols + i] / div;
                    }                    
                }
            } 
            return ret;
        }
        /// <summary>
        /// Same classical Gram–Schmidt as the double version, in float.
        /// </summary>
        public DataMatrix<float> Orthogonalize(DataMatrix<float> m)
        {
            DataMatrix<float> ret = new DataMatrix<float>(m.Rows, m.Cols);
            for (int i = 0; i < m.Cols; i++)
            {
                float[] buf = new float[m.Rows];
                for (int j = i - 1; j >= 0; j--)
                {
                    float k1 = 0;
                    float k2 = 0;
                    for (int s = 0; s < m.Rows; s++)
                    {
                        int in1 = s * m.Rows + j;
                        int in2 = s * m.Rows + i;
                        k1 += m.data[in1] * m.data[in1];
                        k2 += m.data[in1] * m.data[in2];
                    }
                    float k = 0;
                    if (k1 != 0)
                    {
                        k = k2 / k1;
                    }
                    for (int s = 0; s < m.Rows; s++)
                    {
                        buf[s] += m.data[s * m.Rows + j] * k;
                    }
                }
                for (int s = 0; s < m.Rows; s++)
                {
                    // Updates `m` in place as well as `ret`, so the caller's matrix is modified.
                    ret.data[s * m.Rows + i] = m.data[s * m.Rows + i] -= buf[s];
                }
               
            }
            return ret;
        }
        public float Sum(float[] a)
        {
            float ret = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ret += a[i];
            }
            return ret;
        }
        /// <summary>
        /// The sum of squares is built in float before the square root, so large elements can
        /// overflow to +∞ sooner than in the double version.
        /// </summary>
        public float Norm(float[] v)
        {
            float ret = 0;
            for (int i = 0; i < v.Length; i++)
            {
                ret += v[i] * v[i];
            }
            ret = (float)Math.Sqrt((double)ret);
            return ret;
        }
        public float[] Norms(DataMatrix<float> m)
        {
            float[] ret = new float[m.Cols];
            for (int i = 0; i < m.Cols; i++)
            {
                float norm = 0;
                for (int j = 0; j < m.Rows; j++)
                {
                    norm += m.data[j * m.Cols + i] * m.data[j * m.Cols + i];
                }
                ret[i] = (float)Math.Sqrt((double)norm);
            }
            return ret;
        }
        #region Files
        /// <summary>
        /// Writes the matrix elements as raw bytes through `UnionArray`, which gives byte and float
        /// views of one buffer.
        /// </summary>
        public void Write(string FileName, DataMatrix<float> m)
        {
            UnionArray ua = new UnionArray();
            // The requested length is the larger of 400000 and the data size in bytes: 1000 floats
            // make 4000 bytes, so 400000 is requested. The whole byte view is written, including
            // any slack past the data.
            ua.SetLength(Math.Max(400000, m.data.Length * sizeof(float)));
            for (int k = 0; k < m.data.Length; k++)
            {
                ua.data_float[k] = m.data[k];
            }
            // `OpenOrCreate` does not truncate an existing file, so bytes past the written length
            // in an older, longer file remain.
            using (System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.OpenOrCreate))
            {
                fs.Write(ua.data_byte, 0, ua.data_byte.Length);
            }
        }
        /// <summary>
        /// Fills the existing `m.data` from the file, so `m` must already have the intended shape;
        /// `FileMode.Open` throws if the file does not exist.
        /// </summary>
        public void Read(string FileName, DataMatrix<float> m)
        {
            UnionArray ua = new UnionArray();
            ua.SetLength(Math.Max(400000, m.data.Length * sizeof(float)));
            using (System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Open))
            {
                // `Stream.Read` may return fewer bytes than requested and its count is not
                // checked, so a short file leaves the rest of the buffer as it was.
                fs.Read(ua.data_byte, 0, ua.data_byte.Length);
            }
            // Only `m.data.Length` floats are copied out of the buffer; any bytes beyond them are
            // ignored.
            for (int k = 0; k < m.data.Length; k++)
            {
                m.data[k] = ua.data_float[k];
            }
        }
        #endregion
        
    }
}
