/*
 * Exercises the filtering classes on synthetic signals at 500 Hz: each test builds a FilterManager
 * (usually one channel with one filter group), sets filters on `filterGroup[0]` and runs a
 * `ProcessDataChannel` overload in place on the array. Results are judged by measuring the
 * amplitude of each test frequency after the filter has settled. Other tests check FIR tap design
 * and loading from a file, filter state carried across a ring wrap, the certified substitution
 * tables and the BFB envelope.
 */
using System;
using System.IO;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.CommonData.Filtering;
using Xunit;

namespace CommonData.Tests
{
	internal static class Signal
	{
		/// <summary>
		/// Each sample is the plain sum of unit-amplitude sines, so two frequencies can peak near
		/// 2.
		/// </summary>
		public static float[] Sines(int n, double fs, params double[] freqs)
		{
			var x = new float[n];
			for (int i = 0; i < n; i++)
				x[i] = (float)freqs.Sum(f => Math.Sin(2 * Math.PI * f * i / fs));
			return x;
		}

		// Amplitude of the component at freq in x[from..to), by projection on sine and cosine.
		public static double Amplitude(float[] x, int from, int to, double freq, double fs)
		{
			double s = 0, c = 0;
			for (int i = from; i < to; i++)
			{
				s += x[i] * Math.Sin(2 * Math.PI * freq * i / fs);
				c += x[i] * Math.Cos(2 * Math.PI * freq * i / fs);
			}
			// Over whole periods, each projection sums to about A·len/2, so 2·sqrt(s²+c²)/len
			// gives back A. Example: a unit 5 Hz sine over 1000 samples at 500 Hz spans 10
			// periods, s ≈ 500 and the result is 2·500/1000 = 1.
			return 2 * Math.Sqrt(s * s + c * c) / (to - from);
		}
	}

	public class FilteringTests
	{
		/// <summary>
		/// N is 6 s of signal at Fs.
		/// </summary>
		const int Fs = 500, N = 3000;

		/// <summary>
		/// The tests set their filters only on group 0 of this manager.
		/// </summary>
		static FilterManager OneChannel(long cols)
		{
			var fm = new FilterManager(1, cols);
			fm.AllocateFilterGroups(1);
			return fm;
		}

		[Fact]
		public void FilterManager_LowCutAndCertifiedNotch_RemoveOffsetAndMains()
		{
			// 100 is a DC offset the low-cut must remove, and 50 Hz is the mains component for the
			// notch.
			var data = Signal.Sines(N, Fs, 5, 50).Select(v => v + 100).ToArray();
			var fm = OneChannel(N);
			fm.filterGroup[0].HighFilter = FilterManager.ComputeHigh(Fs, 0.5);
			fm.filterGroup[0].NotchFilter[0] = FilterManager.ComputeNotch(Fs, FilterManager.GetCertifiedNotch(1));
			// A first call with no samples leaves the low-cut to start on the next one.
			fm.ProcessDataChannel(data, 0, 0, 0, 0, false, true, true);
			fm.ProcessDataChannel(data, 0, 0, 0, N, false, true, true);

			// 3000 − 1000 = 2000, so only the last 2 s are measured, after the low-cut has
			// settled.
			int settled = N - 2 * Fs;
			Assert.InRange(data.Skip(settled).Average(), -0.1, 0.1);
			Assert.InRange(Signal.Amplitude(data, settled, N, 5, Fs), 0.9, 1.05);
			Assert.InRange(Signal.Amplitude(data, settled, N, 50, Fs), 0, 0.05);
		}

		[Fact]
		public void FirSpecification_DesignsBandPass_AndFilterManagerConvolvesOneChannelOfTheRing()
		{
			var spec = new FirSpecification(8, 12, 640);
			Assert.True(spec.RecalculateCoefficients(Fs));
			// The third constructor argument matches the tap count asserted here.
			Assert.Equal(640, spec.Coef.Length);

			float[] input = Signal.Sines(N, Fs, 10, 30);
			// Two interleaved channels: even slots carry the test signal and odd slots a constant
			// 7, which must come out untouched.
			var ring = new float[2 * N];
			for (int i = 0; i < N; i++)
			{
				ring[2 * i] = input[i];
				ring[2 * i + 1] = 7;
			}
			var fm = new FilterManager(2, N) { FirSpec = spec };
			fm.ProcessDataChannelFIR(ring, 0, 0, 0, N);
			float[] ch = Enumerable.Range(0, N).Select(i => ring[2 * i]).ToArray();

			// The window 1000–2000 starts well past the 640-tap start-up.
			Assert.InRange(Signal.Amplitude(ch, 1000, 2000, 10, Fs), 0.95, 1.05);
			Assert.InRange(Signal.Amplitude(ch, 1000, 2000, 30, Fs), 0, 0.01);
			Assert.All(Enumerable.Range(0, N), i => Assert.Equal(7f, ring[2 * i + 1]));

			var straight = new float[N];
			// 320 is half the 640 taps; the straight convolution must match the ring result at
			// sample 1500 to 4 decimals.
			FilterManager.ProcessDataChannelFIR_Straight(spec, 320, input, straight);
			Assert.Equal(ch[1500], straight[1500], 4);
		}

		[Fact]
		public void FirSpecification_RefusesBandAboveNyquist_AndTakesCoefficientsFromItsFile()
		{
			// 300 Hz is above the 250 Hz Nyquist limit, so the design fails and Coef stays all
			// zeros.
			var bad = new FirSpecification(8, 300, 128);
			Assert.False(bad.RecalculateCoefficients(Fs));
			Assert.Equal(new float[128], bad.Coef);

			string dir = Path.Combine(Path.GetTempPath(), "fir" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			// Values are separated by ';', spaces and a newline, and a trailing word follows them;
			// only the four numbers are expected as taps.
			File.WriteAllText(dir + "coef.txt", "0.25; 0 0.5\n-0.125 end");
			var loaded = new FirSpecification { BaseLibraryPath = dir, CoeffFilename = "coef.txt" };
			loaded.ValidateParameters();
			Assert.Equal(4, loaded.Order);
			Assert.True(loaded.RecalculateCoefficients(Fs));
			Assert.Equal(new[] { 0.25f, 0f, 0.5f, -0.125f }, loaded.Coef);
			// A clone's taps are its own.
			var copy = (FirSpecification)loaded.Clone();
			copy.Coef[0] = 1;
			copy.preloadedCoef[0] = 1;
			Assert.Equal(new[] { 0.25, 0.25 }, new[] { loaded.Coef[0], loaded.preloadedCoef[0] });

			// An empty name or NONE means no file: the taps are computed.
			foreach (string none in new[] { "", "NONE" })
			{
				var computed = new FirSpecification(8, 12, 640) { BaseLibraryPath = dir, CoeffFilename = none };
				computed.ValidateParameters();
				Assert.True(computed.RecalculateCoefficients(Fs));
			}

			// A named file that does not exist leaves Order at 0 and makes the recalculation fail.
			var missing = new FirSpecification { BaseLibraryPath = dir, CoeffFilename = "none.txt" };
			missing.ValidateParameters();
			Assert.Equal(0, missing.Order);
			Assert.False(missing.RecalculateCoefficients(Fs));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void HighCut_SecondOrderIsSteeper_AndCutOffsAboveNyquistGiveNoFilter()
		{
			// Applies only a 30 Hz high-cut of the given order and measures the gain after sample
			// 1000.
			double Gain(int order, double freq)
			{
				var fm = OneChannel(N);
				fm.filterGroup[0].LowFilter = FilterManager.ComputeLow(Fs, 30, order);
				float[] d = Signal.Sines(N, Fs, freq);
				fm.ProcessDataChannel(d, 0, 0, 0, N, true, false, false);
				return Signal.Amplitude(d, 1000, N, freq, Fs);
			}
			Assert.InRange(Gain(1, 5), 0.97, 1.01);
			Assert.InRange(Gain(2, 5), 0.97, 1.01);
			// At 100 Hz, above the cut-off, the first order leaves about a quarter and the second
			// order about a tenth.
			Assert.InRange(Gain(1, 100), 0.23, 0.28);
			Assert.InRange(Gain(2, 100), 0.08, 0.13);

			// A 300 Hz cut-off is above Nyquist and a 0 Hz low-cut is no filter, so both give
			// null.
			Assert.Null(FilterManager.ComputeLow(Fs, 300, 1));
			Assert.Null(FilterManager.ComputeHigh(Fs, 0));
			Assert.Null(FilterManager.ComputeNotch(Fs, new SoftFilter(300, 5, FilterFlags.Order_4)));
			// Only notches flagged Double get a second level, at twice the frequency.
			Assert.Null(FilterManager.ComputeNotch(Fs, FilterManager.GetCertifiedNotch(1), 2));
			Assert.NotNull(FilterManager.ComputeNotch(Fs, FilterManager.GetCertifiedNotch(7), 2));
		}

		[Fact]
		public void RingProcessing_CarriesFilterStateAcrossTheBufferEnd()
		{
			void Configure(FilterManager fm)
			{
				fm.filterGroup[0].LowFilter = FilterManager.ComputeLow(Fs, 30, 2);
				fm.filterGroup[0].HighFilter = FilterManager.ComputeHigh(Fs, 1);
				fm.filterGroup[0].NotchFilter[0] = FilterManager.ComputeNotch(Fs, FilterManager.GetCertifiedNotch(3));
			}
			float[] linear = Signal.Sines(800, Fs, 5, 50, 70).Select(v => v + 3).ToArray();
			var ring = new float[1000];
			// Samples t = 600..1399 go to ring slots 600..999 and then wrap to 0..399.
			for (int t = 600; t < 1400; t++)
				ring[t % 1000] = linear[t - 600];

			var one = OneChannel(800);
			Configure(one);
			one.ProcessDataChannel(linear, 0, 0, 0, 800, true, true, true);
			var two = OneChannel(1000);
			Configure(two);
			// The second call covers the wrapped part, 1000–1400. Its output matches the single
			// linear pass only if filter state carries over the buffer end.
			two.ProcessDataChannel(ring, 0, 0, 600, 1000, true, true, true);
			two.ProcessDataChannel(ring, 0, 0, 1000, 1400, true, true, true);

			for (int t = 600; t < 1400; t++)
				Assert.Equal(linear[t - 600], ring[t % 1000], 4);
		}

		[Fact]
		public void IntegerPath_RemovesOffsetAndKeepsTheBand()
		{
			float[] wave = Signal.Sines(N, Fs, 5, 120);
			// Integer counts around 1000 with an amplitude of 100, so the asserts below use count
			// units.
			int[] counts = wave.Select(v => (int)(1000 + 100 * v)).ToArray();
			var fm = OneChannel(N);
			fm.filterGroup[0].HighFilter = FilterManager.ComputeHigh(Fs, 0.5);
			fm.filterGroup[0].LowFilter = FilterManager.ComputeLow(Fs, 30, 1);
			fm.ProcessDataChannel(counts, 0, 0, 0, N);

			float[] y = counts.Select(v => (float)v).ToArray();
			Assert.InRange(y.Skip(1000).Average(), -2, 2);
			Assert.InRange(Signal.Amplitude(y, 1000, N, 5, Fs), 95, 101);
			// 120 Hz passes the first-order 30 Hz high-cut at about a fifth of its amplitude.
			Assert.InRange(Signal.Amplitude(y, 1000, N, 120, Fs), 15, 25);
		}

		[Fact]
		public void NotchOnlyPath_RemovesMainsAtTheNotchFrequency()
		{
			double Remaining(int certified, double freq)
			{
				var fm = OneChannel(N);
				SoftFilter notch = FilterManager.GetCertifiedNotch(certified);
				fm.filterGroup[0].NotchFilter[0] = FilterManager.ComputeNotch(Fs, notch);
				fm.filterGroup[0].NotchFilter[1] = FilterManager.ComputeNotch(Fs, notch, 2);
				float[] d = Signal.Sines(N, Fs, freq);
				// This overload runs the notch filters only.
				fm.ProcessDataChannel(d, 0, 0, N);
				return Signal.Amplitude(d, 1000, N, freq, Fs);
			}
			Assert.InRange(Remaining(3, 50), 0, 0.01);
			Assert.InRange(Remaining(6, 60), 0, 0.01);
			Assert.InRange(Remaining(3, 5), 0.9, 1.0);
			// Certified notch 7 is flagged Double, so its second level at 100 Hz removes that
			// component, while 75 Hz passes.
			Assert.InRange(Remaining(7, 100), 0, 0.01);
			Assert.InRange(Remaining(7, 75), 0.9, 1.05);
		}

		[Fact]
		public void CertifiedTables_SubstituteSupportedValuesAndConvertTimeConstants()
		{
			Assert.Equal(15.7, FilterManager.SubstituteLowPass(15, 3));
			Assert.Equal(0, FilterManager.SubstituteLowPass(70, 1));
			Assert.Equal(0, FilterManager.SubstituteLowPass(150, 0));
			Assert.Equal(45, FilterManager.SubstituteLowPass(45, 1));
			// 0.53 Hz is the 0.3 s time constant, which row 7 certifies as 0.32 s.
			Assert.Equal(0.497, FilterManager.SubstituteHighPass(0.53, 7));
			Assert.Equal(0, FilterManager.SubstituteHighPass(0.32, 1));
			Assert.Equal(1.6, FilterManager.SecToHz(0.1));
			Assert.Equal(0.1, FilterManager.HzToSec(1.6));
			Assert.Equal(0.795, FilterManager.SecToHz(0.2));
			Assert.Equal(0.795, FilterManager.HzToSec(0.2));
		}

		[Fact]
		public void BFBFilter_EnvelopeOfSineIsItsAmplitude()
		{
			const int BfbFs = 250;
			var filter = new BFBFilter(2.0, BfbFs);
			double y = 0;
			// 10 s of a 10 Hz sine with amplitude 2; only the last output is kept.
			for (int i = 0; i < 10 * BfbFs; i++)
				y = filter.Apply(2.0 * Math.Sin(2 * Math.PI * 10 * i / BfbFs));
			Assert.InRange(y, 1.9, 2.1);
		}
	}
}
