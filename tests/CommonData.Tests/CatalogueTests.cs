/*
 * Exercises the electrode catalogue and the averaging matrix built on it. The catalogue checks pin
 * name lookup (case, spaces, aliases, unknown codes), lead joint classification, referent kinship,
 * type-filtered listing and the projection of electrode positions onto a plane. The matrix checks
 * build lines of weighted values, deploy them against an ordered list of present electrodes, and
 * read weights back by row and column index. They also cover a cloned matrix and an undeployed
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvidor.CommonData;
using Xunit;

namespace CommonData.Tests
{
	public class CatalogueTests
	{
		[Fact]
		public void Catalogue_NamesPlacesJoinsAndAveragesElectrodes()
		{
			// The second argument selects a naming variant: 1 gives T7 for T3, while 5 gives T3
			// back.
			Assert.Equal("T7", UIDDefaultsEx.GetName(UID.T3, 1));
			Assert.Equal(UID.CZ, UIDDefaultsEx.GetUIDByName(" cz "));
			Assert.Equal(LeadJointType.Monopolar, UIDDefaultsEx.GetJointType(UID.C3, UID.A1));
			Assert.True(UIDDefaultsEx.AreCognateReferents(UID.A2, UID.A1));
			int x = 0, y = 0;
			// With false as the last argument FP1 lands at (-30, -95), one unit off the (-31, -95)
			// that the default overload gives for the same electrode.
			UIDDefaultsEx.SphereToDecart(UIDDefaultsEx.GetPhi(UID.FP1), UIDDefaultsEx.GetTheta(UID.FP1), 100, ref x, ref y, false);
			Assert.Equal(new[] { -30, -95 }, new[] { x, y });

			var range = new WRangeValue(UID.FP1, UID.O2);
			// The range FP1 to O2 gets 19 weights, all 1, and OverallSize is expected to match
			// those 19 rather than the four deployed electrodes.
			range.Set(Enumerable.Repeat(1, 19).ToArray());
			var line = new AverageMatrixLine(UID.TO_ALL);
			line.Values.Add(range);
			line.Values.Add(new WSingleValue(UID.CZ));
			var m = new AverageMatrix();
			m.Lines.Add(line);
			m.DeployMatrixArray(new List<UID> { UID.FP1, UID.C3, UID.CZ, UID.O2 });
			Assert.True(m.Simple);
			Assert.Equal(19, m.OverallSize);
			// C3 and O2 fall inside the range and weigh 1; CZ, added as a single value with no
			// weight set, reads 0; F3 is not in the deploy list and reads 0.
			Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { UID.C3, UID.O2, UID.CZ, UID.F3 }.Select(u => m.GetWeight(0, m.GetIndex(u))).ToArray());
		}

		[Fact]
		public void UIDDefaults_LookupRulesAndProjection()
		{
			Assert.Equal("T3", UIDDefaultsEx.GetName(UID.T3, 5));
			// Without the flag, lookup ignores surrounding spaces and case; with true it is
			// case-sensitive, so lowercase cz gives INVALID.
			Assert.Equal(UID.CZ, UIDDefaultsEx.GetUIDByName("Cz", true));
			Assert.Equal(UID.INVALID, UIDDefaultsEx.GetUIDByName("cz", true));
			Assert.Equal(UID.N, UIDDefaultsEx.GetUIDByName("n"));
			Assert.Equal(UID.AARF, UIDDefaultsEx.GetUIDByName("aa"));
			// An undefined code gets the placeholder name ? and type NOP, while an offset from
			// COMPLEX1 still names as CPX.
			Assert.Equal("?", UIDDefaultsEx.GetName((UID)0x3A0));
			Assert.Equal(UTID.NOP, UIDDefaultsEx.GetType((UID)0x3A0));
			Assert.Equal("CPX", UIDDefaultsEx.GetName(UID.COMPLEX1 + 6));

			// C3 over CZ is bipolar and C3 over A1 is monopolar; an emitter over NOREF is
			// exclusive; an emitter over A1, a referent over C3, or C3 over EVENT gives Unknown.
			Assert.Equal(LeadJointType.Bipolar, UIDDefaultsEx.GetJointType(UID.C3, UID.CZ));
			Assert.Equal(LeadJointType.Unknown, UIDDefaultsEx.GetJointType(UID.C3, UID.EVENT));
			Assert.Equal(LeadJointType.Exclusive, UIDDefaultsEx.GetJointType(UID.BIO1, UID.NOREF));
			Assert.Equal(LeadJointType.Unknown, UIDDefaultsEx.GetJointType(UID.BIO1, UID.A1));
			Assert.Equal(LeadJointType.Unknown, UIDDefaultsEx.GetJointType(UID.A1, UID.C3));
			// AVR with AVL and A1 with A2 count as cognate, as does any code with itself; A1 and
			// AVL do not.
			Assert.True(UIDDefaultsEx.AreCognateReferents(UID.AVR, UID.AVL));
			Assert.True(UIDDefaultsEx.AreCognateReferents(UID.C3, UID.C3));
			Assert.False(UIDDefaultsEx.AreCognateReferents(UID.A1, UID.AVL));

			var list = new List<UIDDescriptionEx>();
			// The exact REF sequence below shows that each GetList call replaces the list's
			// earlier contents and lists referents in that order.
			UIDDefaultsEx.GetList(UTID.EMI, ref list);
			Assert.All(list, d => Assert.True(UIDDefaultsEx.IsEmitter(d.Type)));
			Assert.Contains(list, d => d.uid == UID.BIO1);
			Assert.Contains(list, d => d.uid == UID.CHR);
			UIDDefaultsEx.GetList(UTID.REF, ref list);
			Assert.Equal(new[] { UID.RF, UID.AV, UID.AVL, UID.AVR, UID.AVW, UID.N, UID.A1, UID.A2, UID.AARF }, list.Select(d => d.uid).ToArray());
			UIDDefaultsEx.GetList(UTID.ANY, ref list);
			// ANY lists every catalogue entry, so the count equals Count.
			Assert.Equal(UIDDefaultsEx.Count, list.Count);

			int x1 = 0, y1 = 0, x2 = 0, y2 = 0, z = 0;
			UIDDefaultsEx.SphereToDecart(UIDDefaultsEx.GetPhi(UID.FP1), UIDDefaultsEx.GetTheta(UID.FP1), 100, ref x1, ref y1);
			UIDDefaultsEx.SphereToDecart(UIDDefaultsEx.GetPhi(UID.FP2), UIDDefaultsEx.GetTheta(UID.FP2), 100, ref x2, ref y2);
			Assert.Equal(new[] { -31, -95 }, new[] { x1, y1 });
			Assert.Equal(new[] { 31, -95 }, new[] { x2, y2 });
			// Phi 90 and theta 90 map to the origin, and the three-coordinate overload puts that
			// point at height 115 for radius 100.
			UIDDefaultsEx.SphereToDecart(90, 90, 100, ref x1, ref y1);
			Assert.Equal(new[] { 0, 0 }, new[] { x1, y1 });
			UIDDefaultsEx.SphereToDecart(90, 90, 100, ref x1, ref y1, ref z);
			Assert.Equal(new[] { 0, 0, 115 }, new[] { x1, y1, z });
		}

		[Fact]
		public void AverageMatrix_RowsColumnsAndAbsentElectrodes()
		{
			var range = new WRangeValue(UID.C3, UID.C4);
			range.Set(new[] { 1, 2, 3 });
			var m = new AverageMatrix();
			m.Lines.Add(new AverageMatrixLine(UID.C3, range));
			var c4 = new AverageMatrixLine(UID.C4);
			c4.Values.Add(new WSingleValue(UID.C4) { wvalue = -7 });
			c4.Values.Add(new WSingleValue(UID.C3) { wvalue = 5 });
			m.Lines.Add(c4);
			var all = new AverageMatrixLine(UID.TO_ALL);
			all.Values.Add(new WSingleValue(UID.CZ) { wvalue = 9 });
			m.Lines.Add(all);

			// Reads the 3x3 grid row by row: index i is row i/3 and column i%3, so index 4 is row
			// 1, column 1.
			Func<int[]> weights = () => Enumerable.Range(0, 9).Select(i => m.GetWeight(i / 3, i % 3)).ToArray();
			m.DeployMatrixArray(new List<UID> { UID.C3, UID.CZ, UID.C4 });
			Assert.False(m.Simple);
			// Rows follow the deploy order C3, CZ, C4. Row C3 takes the range weights 1 and 3 at
			// C3 and C4. The TO_ALL line puts 9 at CZ in every row, and CZ, which has no line of
			// its own, holds only that 9. Row C4 takes 5 at C3 and -7 at itself, and the -7 sets
			// NegativePresent.
			Assert.Equal(new[] { 1, 9, 3, 0, 9, 0, 5, 9, -7 }, weights());
			Assert.True(m.NegativePresent);

			m.DeployMatrixArray(new List<UID> { UID.C3, UID.C4 });
			// With CZ left out, its row and column read 0 and the TO_ALL weight 9 disappears,
			// while C3 and C4 keep their weights at the same positions.
			Assert.Equal(new[] { 1, 0, 3, 0, 0, 0, 5, 0, -7 }, weights());

			// A clone comes back undeployed, and changing a weight in it leaves the original at 5,
			// so lines and values are not shared.
			var copy = (AverageMatrix)m.Clone();
			Assert.False(copy.IsDeployed);
			((WSingleValue)copy.Lines[1].Values[1]).wvalue = 1;
			Assert.Equal(5, ((WSingleValue)m.Lines[1].Values[1]).wvalue);
			// Deploying with null clears both the deployment and the negative flag.
			m.DeployMatrixArray(null);
			Assert.False(m.IsDeployed);
			Assert.False(m.NegativePresent);
		}
	}
}
