/*
 * Tests the generic matrix type over double and float, and the spatial filter built on float
 * matrices. The filter takes an unmixing matrix and its inverse, is validated against a channel
 * count, and is then asked for the combined matrix of each mode. The matrix checks cover products,
 * inverse, transpose, eigen decomposition, powers, raw file I/O and column normalization.
 */
using System;
using System.IO;
using Ralvidor.CommonData;
using Xunit;
using MD = Ralvidor.CommonData.MatrixRack<double, Ralvidor.CommonData.GenericOperations_Double>;
using MF = Ralvidor.CommonData.MatrixRack<float, Ralvidor.CommonData.GenericOperations_Float>;

namespace CommonData.Tests
{
	public class MatrixTests
	{
		/// <summary>
		/// Compares element by element to six decimal places, after checking the lengths.
		/// </summary>
		static void Near(double[] expected, double[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
			for (int i = 0; i < expected.Length; i++)
				Assert.Equal(expected[i], actual[i], 6);
		}

		static void Near(double[] expected, float[] actual)
		{
			Near(expected, Array.ConvertAll(actual, v => (double)v));
		}

		[Fact]
		public void SpacialFilter_SortsComponentsByEnergy_AndBuildsExtractionAndExclusionMatrices()
		{
			// W = [[2,1],[1,1]] unmixes, A = W^-1 = [[1,-1],[-1,2]] mixes; A's columns have norms √2
			// and √5, so Validate swaps the components, W's rows together with A's columns.
			float[] w = { 2, 1, 1, 1 };
			float[] a = new MF(2, 2, (float[])w.Clone()).Invert().data;
			var sf = new SpacialFilter(new[] { 0, -1, 1 }, w, a, true, false);
			Assert.True(sf.Enabled);
			Assert.False(sf.Validate(2));
			Assert.True(sf.Validate(3));
			Assert.Equal(2, sf.ValidComponentCount);
			// After sorting, component 0 carries the larger column norm √5 and component 1 carries
			// √2.
			Assert.Equal(Math.Sqrt(5), sf.GetEnergy(0), 5);
			Assert.Equal(Math.Sqrt(2), sf.GetEnergy(1), 5);

			// None yields no matrix; every other mode returns a flat row-major array.
			Assert.Null(sf.GetOriginalMatrix(SpacialFilterMode.None));
			Near(new double[] { 1, 0, 0, 1 }, sf.GetOriginalMatrix(SpacialFilterMode.ExcludeTaggedComponents));
			Near(new double[] { 1, 1, 2, 1 }, sf.GetOriginalMatrix(SpacialFilterMode.ExcludeUntaggedComponents));
			double e0 = Math.Sqrt(5) / 2, e1 = Math.Sqrt(2) / 2;
			Near(new[] { e0, e0, 2 * e1, e1 }, sf.GetOriginalMatrix(SpacialFilterMode.Components));
			// A disabled component keeps an identity column in place of its A column.
			sf.SetComponentState(1, 0);
			Near(new double[] { -1, -1, 4, 3 }, sf.GetOriginalMatrix(SpacialFilterMode.ExcludeTaggedComponents));

			SpacialFilter test = SpacialFilter.GenerateTestSpacialFilter(4);
			Assert.True(test.Validate(4));
			// The generated test filter for four channels validates and yields a 4x4 matrix.
			Assert.Equal(16, test.GetOriginalMatrix(SpacialFilterMode.Components).Length);
		}

		[Fact]
		public void MatrixRack_MultipliesInvertsTransposesAndDecomposesSymmetricMatrices()
		{
			var a = new MD(2, 3, new double[] { 1, 2, 3, 4, 5, 6 });
			MD at = a.Transpose();
			Assert.Equal(new double[] { 1, 4, 2, 5, 3, 6 }, at.data);
			MD p = a * at;
			// [[1,2,3],[4,5,6]] times its transpose is [[14,32],[32,77]], whose determinant is
			// 14*77 - 32*32 = 54.
			Assert.Equal(new double[] { 14, 32, 32, 77 }, p.data);
			Near(new double[] { 1, 0, 0, 1 }, (p * p.Invert()).data);

			double[] d = null;
			MD v = p.EigenValueDecomposition(ref d);
			// V·diag(d)·Vᵀ must rebuild p, and p to the power -0.5 on both sides whitens p to the
			// identity.
			Near(p.data, (v * MD.Diagonalize(d) * v.Transpose()).data);
			MD white = p.Power(-0.5);
			Near(new double[] { 1, 0, 0, 1 }, (white * p * white).data);

			var ops = new GenericOperations_Double();
			Assert.Equal(54, ops.Determinant(p), 6);
			// By default TransMultiply(x, y) is xᵀ·y, so at with at gives a·aᵀ; with false the
			// second operand is transposed instead, giving the same p from a and a.
			Near(p.data, ops.TransMultiply(at, at).data);
			Near(p.data, ops.TransMultiply(a, a, false).data);
			// A singular matrix inverts to zeros rather than throwing.
			Assert.Equal(new double[4], new MD(2, 2, new double[] { 1, 2, 2, 4 }).Invert().data);
		}

		[Fact]
		public void FloatMatrix_WritesAndReadsRawSamples()
		{
			var m = new MF(2, 2, new float[] { 1.5f, -2, 3, 4 });
			string file = Path.GetTempFileName();
			m.Write(file);
			// Write produces a 400000-byte file even for a 2x2 matrix, and Read restores the four
			// values from it.
			Assert.Equal(400000, new FileInfo(file).Length);
			var back = new MF(2, 2);
			back.Read(file);
			File.Delete(file);
			Assert.Equal(m.data, back.data);
		}

		[Fact]
		public void Normalize_ScalesEachColumnOfANonSquareMatrix()
		{
			// Columns (3,4), (0,0) and (1,0): the zero column stays zero.
			Near(new double[] { 0.6, 0, 1, 0.8, 0, 0 }, new MD(2, 3, new double[] { 3, 0, 1, 4, 0, 0 }).Normalize().data);
			// The float version gives the same result.
			Near(new double[] { 0.6, 0, 1, 0.8, 0, 0 }, new MF(2, 3, new float[] { 3, 0, 1, 4, 0, 0 }).Normalize().data);
		}
	}
}
