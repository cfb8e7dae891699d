/*
 * Checks that a band set keeps its type, name and per-band fields through an XML round trip, and
 * that its library folder comes from the base path plus the folder part of its compact file name.
 */
using System;
using System.Drawing;
using System.IO;
using Ralvidor.CommonData;
using Ralvidor.CommonData.XmlSerialization;
using Xunit;

namespace CommonData.Tests
{
	public class BandSetTests
	{
		[Fact]
		public void BandSet_XmlRoundTripAndLibraryPaths()
		{
			var set = new BandSet();
			set.Parameters.Name = "alpha set";
			set.SetType = BandSetType.BothExpressionAndRanges;
			set.Entries.Add(new Band(8, 12.5, "X01", Color.FromArgb(255, 10, 20, 30), ColumnEnabledState.TrendEnabled) { Name = "alpha" });
			set.Entries.Add(BandSet.CreateDefaultExpressionBand());

			string xml = set.SerializeObject();
			// Pins the literal type code attribute written for this set type, so a change to the
			// XML form shows up here.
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
			// R000 is the variable ID of the band made by CreateDefaultExpressionBand, the only
			// band here with an expression.
			Assert.True(back.GetBand("R000").ExpressionAssigned);

			char sep = Path.DirectorySeparatorChar;
			string root = Path.Combine(Path.GetTempPath(), "lib");
			back.BaseLibraryPath = root;
			back.Parameters.CompactFileName = "bands" + sep + "alpha";
			// With a folder in the compact name, the full path is the root plus that folder with a
			// trailing separator; with a bare name, the next case expects the root alone, with no
			// separator.
			Assert.Equal(Path.Combine(root, "bands") + sep, back.GetFullPath());
			back.Parameters.CompactFileName = "alpha";
			Assert.Equal(root, back.GetFullPath());
		}
	}
}
