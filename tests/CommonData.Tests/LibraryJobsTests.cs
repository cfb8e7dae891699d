using System;
using System.Drawing;
using System.IO;
using Ralvidor.CommonData;
using Ralvidor.CommonData.Filtering;
using Ralvidor.CommonData.XmlSerialization;
using Xunit;

namespace CommonData.Tests
{
	public class LibraryJobsTests
	{
		// Amplitude of the component at Freq in x[from..], by projection on sine and cosine.
		static double Amplitude(float[] x, int from, double Freq, double Fs)
		{
			double s = 0, c = 0;
			for (int i = from; i < x.Length; i++)
			{
				s += x[i] * Math.Sin(2 * Math.PI * Freq * i / Fs);
				c += x[i] * Math.Cos(2 * Math.PI * Freq * i / Fs);
			}
			int n = x.Length - from;
			return 2 * Math.Sqrt(s * s + c * c) / n;
		}

		[Fact]
		public void FilterManager_LowCutAndCertifiedNotch_RemoveOffsetAndMains()
		{
			const int Fs = 500, N = 3000;
			var data = new float[N];
			for (int i = 0; i < N; i++)
				data[i] = (float)(100 + Math.Sin(2 * Math.PI * 5 * i / Fs) + Math.Sin(2 * Math.PI * 50 * i / Fs));

			var fm = new FilterManager(1, N);
			fm.AllocateFilterGroups(1);
			fm.filterGroup[0].HighFilter = FilterManager.ComputeHigh(Fs, 0.5);
			fm.filterGroup[0].NotchFilter[0] = FilterManager.ComputeNotch(Fs, FilterManager.GetCertifiedNotch(1));
			fm.ProcessDataChannel(data, 0, 0, 0, N, false, true, true);

			int settled = N - 2 * Fs;
			double mean = 0;
			for (int i = settled; i < N; i++)
				mean += data[i] / (N - settled);
			Assert.InRange(mean, -0.1, 0.1);
			Assert.InRange(Amplitude(data, settled, 5, Fs), 0.9, 1.05);
			Assert.InRange(Amplitude(data, settled, 50, Fs), 0, 0.05);
		}

		[Fact]
		public void BFBFilter_EnvelopeOfSineIsItsAmplitude()
		{
			const int Fs = 250;
			var filter = new BFBFilter(2.0, Fs);
			double y = 0;
			for (int i = 0; i < 10 * Fs; i++)
				y = filter.Apply(2.0 * Math.Sin(2 * Math.PI * 10 * i / Fs));
			Assert.InRange(y, 1.9, 2.1);
		}

		[Fact]
		public void BandSet_XmlRoundTripAndLibraryPaths()
		{
			var set = new BandSet();
			set.Parameters.Name = "alpha set";
			set.SetType = BandSetType.BothExpressionAndRanges;
			set.Entries.Add(new Band(8, 12.5, "X01", Color.FromArgb(255, 10, 20, 30), ColumnEnabledState.TrendEnabled) { Name = "alpha" });
			set.Entries.Add(BandSet.CreateDefaultExpressionBand());

			string xml = set.SerializeObject();
			Assert.Contains("TypeCode=\"x3\"", xml);
			Assert.True(XmlSerializerService.TryDeserialize(xml, out BandSet back));

			Assert.Equal(BandSetType.BothExpressionAndRanges, back.SetType);
			Assert.Equal("alpha set", back.Parameters.Name);
			Band alpha = back.GetBand("X01");
			Assert.Equal(8, alpha.From);
			Assert.Equal(12.5, alpha.To);
			Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), alpha.Color.ToColor().ToArgb());
			Assert.Equal(ColumnEnabledState.TrendEnabled, alpha.EnabledState);
			Assert.False(alpha.ExpressionAssigned);
			Assert.True(back.GetBand("R000").ExpressionAssigned);

			char sep = Path.DirectorySeparatorChar;
			string root = Path.Combine(Path.GetTempPath(), "lib");
			back.BaseLibraryPath = root;
			back.Parameters.CompactFileName = "bands" + sep + "alpha";
			Assert.Equal(Path.Combine(root, "bands", "alpha.xml"), back.GetFullFileName(".xml"));
			Assert.Equal(Path.Combine(root, "bands") + sep, back.GetFullPath());
			back.Parameters.CompactFileName = "alpha";
			Assert.Equal(root, back.GetFullPath());
		}
	}
}
