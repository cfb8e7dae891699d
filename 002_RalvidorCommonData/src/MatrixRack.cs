/*
 * Wraps a row-major DataMatrix<T>, where element (i, j) sits at data[i * Cols + j], and adds
 * operators and helpers. Arithmetic, inversion, decomposition, and file input and output are
 * passed to one static instance of C, and their results are returned as racks. The row, column and
 * diagonal helpers read and write the wrapped array directly, so changes are visible to anything
 * holding the same DataMatrix.
 */
using System;

namespace Ralvidor.CommonData
{
    public class MatrixRack<T, C> where T : struct where C : IGenericOperations<T>, new()
    {
        DataMatrix<T> m;
        /// <summary>
        /// This field is static in a generic class, so each closed MatrixRack&lt;T, C&gt; type
        /// creates one C through its parameterless constructor and uses it for every operator and
        /// method.
        /// </summary>
        static C operations = new C();
        public int Rows
        {
            get { return m.Rows; }
        }
        public long Cols
        {
            get { return m.Cols; }
        }

        public long Size
        {
            get { return m.Cols * m.Rows; }
        }

        public T[] data
        {
            get { return m.data; }
        }

        /// <summary>
        /// Leaves the matrix null. Copy assigns one without reading it first, while the other
        /// members need a matrix before use.
        /// </summary>
        public MatrixRack() { m = null; }
        
        public MatrixRack(DataMatrix<T> m)
        {
            this.m = m;
        }
        /// <summary>
        /// The array is stored by reference, not copied, and row-major indexing expects it to hold
        /// Rows * Cols elements.
        /// </summary>
        public MatrixRack(Int32 Rows, Int32 Cols, T[] m)
        {
            this.m = new DataMatrix<T>(Rows, Cols);
            this.m.data = m;
        }
        public MatrixRack(Int32 Rows, Int64 Cols)
        {
            m = new DataMatrix<T>(Rows, Cols);
        }

        /// <summary>
        /// The two conversions let DataMatrix&lt;T&gt; values and racks stand in for each other.
        /// Converting back hands out the wrapped matrix itself, not a copy.
        /// </summary>
        public static implicit operator MatrixRack<T, C>(DataMatrix<T> m) { return new MatrixRack<T, C>(m); }
        public static implicit operator DataMatrix<T>(MatrixRack<T, C> r) { return r.m; }

        public static MatrixRack<T, C> operator + (MatrixRack<T, C> a, MatrixRack<T, C> b)
        {
            return operations.Add(a.m, b.m);
        }
        public static MatrixRack<T, C> operator - (MatrixRack<T, C> a, MatrixRack<T, C> b)
        {
            return operations.Substruct(a.m, b.m);
        }
        public static MatrixRack<T, C> operator - (T c, MatrixRack<T, C> a)
        {
            return operations.Substruct(c, a.m);
        }
        public static MatrixRack<T, C> operator - (MatrixRack<T, C> a, T c)
        {
            return operations.Substruct(a.m, c);
        }
        public static MatrixRack<T, C> operator * (MatrixRack<T, C> a, MatrixRack<T, C> b)
        {
            return operations.Multiply(a.m, b.m);
        }
        public static MatrixRack<T, C> operator * (MatrixRack<T, C> a, T c)
        {
            return operations.MultiplyElements(a.m, c);
        }

        public static MatrixRack<T, C> operator * (T c, MatrixRack<T, C> a)
        {
            return operations.MultiplyElements(a.m, c);
        }

        public static MatrixRack<T, C> operator / (MatrixRack<T, C> a, T c)
        {
            return operations.DivideElements(a.m, c);
        }

        /// <summary>
        /// This is an elementwise power, not exclusive-or. C# gives ^ lower precedence than + and
        /// *, so a ^ 2 * b parses as a ^ (2 * b) and needs parentheses.
        /// </summary>
        public static MatrixRack<T, C> operator ^ (MatrixRack<T, C> a, T c)
        {
            return operations.PowerElements(a.m, c);
        }

        public MatrixRack<T, C> Invert()
        {
            return operations.Invert(m);
        }

        public MatrixRack<T, C> Transpose()
        {
            return operations.Transpose(m);
        }

        public MatrixRack<T, C> Covariance()
        {
            return operations.Covariance(m);
        }

        public T[] Norms()
        {
            return operations.Norms(m);
        }

        public MatrixRack<T, C> Normalize()
        {
            return operations.Normalize(m);
        }

        public MatrixRack<T, C> Ortogonalize()
        {
            return operations.Orthogonalize(m);
        }

        /// <summary>
        /// Builds a fresh matrix of the source's shape and copies each element, so afterwards this
        /// rack no longer shares storage with the source. It works on a rack made by the
        /// parameterless constructor.
        /// </summary>
        public void Copy(MatrixRack<T, C> msource)
        {
            m = new DataMatrix<T>(msource.m.Rows, (Int32)msource.m.Cols);
            for (int i = 0; i < msource.m.data.Length; i++)
            {
                m.data[i] = msource.m.data[i];
            }

        }

        public static MatrixRack<T, C> Diagonalize(T [] d)
        {
            return operations.Diagonalize(d);
        }

        public MatrixRack<T, C> Power(T c)
        {
            return operations.Power(m, c);
        }

        public MatrixRack<T, C> EigenValueDecomposition(ref T [] d)
        {
            return operations.EigenValueDecomposition(m, ref d);
        }

        public void Write(String FileName)
        {
            operations.Write(FileName, m);
        }

        public void Read(String FileName)
        {
            operations.Read(FileName, m);
        }

        /// <summary>
        /// Returns null for a non-square matrix. Otherwise it reads data[i * Cols + i], for example
        /// positions 0, 4 and 8 of a 3 by 3 matrix.
        /// </summary>
        public T[] GetDiagonal()
        {
            if (m.Cols != m.Rows)
                return null;
            T[] diag = new T[m.Cols];
            for (int i = 0; i < m.Cols; i++)
            {
                diag[i] = m.data[i * m.Cols + i];
            }
                return diag;
        }

        /// <summary>
        /// Does nothing on a non-square matrix; values needs at least Cols entries.
        /// </summary>
        public void SetDiagonal(T[] values)
        {
            if (m.Cols != m.Rows)
                return;
            for (int i = 0; i < m.Cols; i++)
            {
                m.data[i * m.Cols + i] = values[i];
            }
        }
        public T[] GetRow(int Index)
        {
            // An index at or past Rows gives a fresh array of Cols default values instead of
            // failing.
            if (Index >= m.Rows)
                return new T [m.Cols];
            T[] row = new T[m.Cols];
            for (int i = 0; i < m.Cols; i++)
            {
                row[i] = m.data[Index * m.Cols + i];
            }
            return row;
        }
        public void SetRow(int Index, T[] values)
        {
            for (int i = 0; i < m.Cols; i++)
            {
                m.data[Index * m.Cols + i] = values[i];
            }
        }

        public T[] GetCol(int Index)
        {
            T[] row = new T[m.Rows];
            for (int i = 0; i < m.Rows; i++)
            {
                row[i] = m.data[i * m.Cols + Index];
            }
            return row;
        }
        public void SetCol(int Index, T[] values)
        {
            for (int i = 0; i < m.Rows; i++)
            {
                m.data[i * m.Cols + Index] = values[i];
            }
        }

        public void FillRow(int Index, T value)
        {
            for (int i = 0; i < m.Cols; i++)
            {
                m.data[Index * m.Cols + i] = value;
            }
        }

        /// <summary>
        /// Row i of the result is source row ShuffleIndex[i], so [2, 0, 1] on three rows yields
        /// source rows 2, 0 and 1. Entries outside 0 to ShuffleIndex.Length - 1 are skipped,
        /// leaving that result row as newly allocated. ShuffleIndex needs at least Rows entries.
        /// </summary>
        public MatrixRack<T, C> ShuffleRows(int[] ShuffleIndex)
        {
            MatrixRack<T, C> c = new MatrixRack<T, C>(m.Rows, m.Cols);
            for(int i = 0; i < c.Rows; i++)
            {
                int k = ShuffleIndex[i];
                if (k < 0 || k >= ShuffleIndex.Length)
                    continue;
                for(int j = 0; j < c.Cols; j++)
                {
                    c.data[i * c.Cols + j] = m.data[k * c.Cols + j];
                }
            }
            return c;
        }

        /// <summary>
        /// Lists all elements in row-major order, each followed by ", ", including the last.
        /// </summary>
        public string ToLineString()
        {
            String res = "";
            for (int i = 0; i < m.data.Length; i++)
                res += m.data[i].ToString() + ", ";
            return res;
        }
        /// <summary>
        /// Writes one line per row, each ending in a newline, with ", " only between elements of
        /// the same row.
        /// </summary>
        public override string ToString()
        {
            String res = "";
            for (int i = 0; i < m.Rows; i++)
            {
                for (int j = 0; j < m.Cols; j++)
                    res += m.data[i * m.Cols + j].ToString() + (j < m.Cols - 1 ? ", " : "");
                res += "\n";
            }
            return res;
        }


        public string ToTabbedString()
        {
            String res = "";
            for (int i = 0; i < m.Rows; i++)
            {
                for (int j = 0; j < m.Cols; j++)
                    res += m.data[i * m.Cols + j].ToString() + (j < m.Cols - 1 ? "\t" : "");
                res += "\n";
            }
            return res;
        }

        public void ToFile()
        {
        }

        }
}
