/*
 * Tests RangeList and TimeLineLayoutParameters. RangeList keeps sorted, merged hidden ranges and
 * maps offsets between the full ("expanded") axis and the axis with those ranges removed
 * ("collapsed"). TimeLineLayoutParameters converts time apertures in seconds to and from page
 * sizes in virtual scroll units. The scroll bounds object returned by GetVirtualBounds is edited
 * in place and then read back by RecalculateApertureSeconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvidor.CommonData;
using Xunit;

namespace CommonData.Tests
{
	public class LayoutTests
	{
		/// <summary>
		/// Edges come in begin/end pairs, so an odd count throws when edges[i + 1] runs past the
		/// end.
		/// </summary>
		static RangeList Hidden(params long[] edges)
		{
			var ranges = new List<Range>();
			for (int i = 0; i < edges.Length; i += 2)
				ranges.Add(new Range(edges[i], edges[i + 1]));
			var list = new RangeList();
			list.Compact(ranges);
			return list;
		}

		[Fact]
		public void RangeList_MapsOffsetsAroundHiddenRanges()
		{
			// The ranges 10-20 and 15-22 overlap and merge into 10-22. "cpx" is the hidden length
			// before a range: 0 for 10-22, and 12 for 30-35. The full hidden length is 12 + 5 =
			// 17.
			RangeList list = Hidden(30, 35, 10, 20, 15, 22);
			Assert.Equal(new[] { "[10-22] cpx 0", "[30-35] cpx 12" }, list.Cast<Range>().Select(r => r.ToString()).ToArray());
			Assert.Equal(17, list.FullCollapsedLength);

			bool swallowed = false;
			// Offset 15 lies inside 10-22, so it collapses to the range start 10 and is flagged as
			// swallowed. Offset 25 loses 12 and becomes 13. Offset 40 loses 17 and becomes 23.
			Assert.Equal(10, list.GetCollapsedOffset(15, ref swallowed));
			Assert.True(swallowed);
			Assert.Equal(13, list.GetCollapsedOffset(25, ref swallowed));
			Assert.False(swallowed);
			Assert.Equal(23, list.GetCollapsedOffset(40));

			// Expanding adds back the hidden length before the point: 13 + 12 = 25. At collapsed
			// 10, true picks the left side of the hidden range (10) and false the right side (22).
			// Likewise collapsed 18 with false lands after 30-35, at 35.
			Assert.Equal(25, list.GetExpandedOffset(13, true));
			Assert.Equal(10, list.GetExpandedOffset(10, true));
			Assert.Equal(22, list.GetExpandedOffset(10, false));
			Assert.Equal(35, list.GetExpandedOffset(18, false));
			Assert.Equal(5, list.GetExpandedOffset(5, true));
		}

		[Fact]
		public void RangeList_CompactNormalisesMergesAndSearchesManyRanges()
		{
			// The pair (8, 4) is reversed into 4-8. The pair (-5, 2) is clipped to 0-2. The pair
			// (-3, -1) lies wholly below zero and is dropped. The pair (50, 40) becomes 40-50 with
			// cpx 2 + 4 = 6.
			RangeList odd = Hidden(8, 4, -5, 2, -3, -1, 50, 40);
			Assert.Equal(new[] { "[0-2] cpx 0", "[4-8] cpx 2", "[40-50] cpx 6" }, odd.Cast<Range>().Select(r => r.ToString()).ToArray());
			// A reversed range that spans others merges with all of them.
			Assert.Equal(new[] { "[0-30] cpx 0" }, Hidden(0, 5, 10, 15, 20, 25, 30, 3).Cast<Range>().Select(r => r.ToString()).ToArray());

			var loose = new List<Range> { new Range(12, 20, 1), new Range(0, 10, 3), new Range(23, 30) };
			List<Range> merged = null;
			// With a gap allowance of 2, the ranges 0-10 and 12-20 merge because their gap is
			// exactly 2. The range 23-30 stays apart because its gap is 3. This static form leaves
			// cpx at 0, and the merged range keeps attribute value 3 from inputs 3 and 1.
			RangeList.Compact(loose, ref merged, 2);
			Assert.Equal(new[] { "[0-20] cpx 0", "[23-30] cpx 0" }, merged.Select(r => r.ToString()).ToArray());
			Assert.Equal(3, merged[0].Attributes);

			var edges = new List<long>();
			// This builds 13 hidden ranges, 5-10, 25-30 and so on up to 245-250. The scan runs on
			// to 280 to cover offsets past the last range.
			for (int k = 0; k < 13; k++) { edges.Add(20 * k + 5); edges.Add(20 * k + 10); }
			RangeList many = Hidden(edges.ToArray());
			for (long x = 0; x < 280; x++)
			{
				bool hidden = x % 20 >= 5 && x % 20 < 10 && x < 260;
				// Below 5 in a block of 20, the next hidden start is in the same block (+5);
				// otherwise it is in the next block (+25). Past 260 no start remains, so -1 is
				// expected.
				long next = x - x % 20 + (x % 20 < 5 ? 5 : 25);
				Assert.Equal(hidden ? x : next < 260 ? next : -1, many.GetFirstHidden(x));
				Assert.Equal(hidden, many.GetFirstOpen(x) != x);
				// A range end such as 10 is skipped because it collapses to 5, which expands back
				// to 5 when the left side is chosen.
				if (!hidden && x % 20 != 10)
					Assert.Equal(x, many.GetExpandedOffset(many.GetCollapsedOffset(x), true));
			}

			// Offset 30 is the start of the second range. On the collapsed axis it is 30 - 12 =
			// 18. The right-edge variant treats it as visible and the left-edge variant as
			// swallowed. GetCollapsedOffset with true behaves like the right edge. At the range
			// end, 35, the right-edge variant reports swallowed.
			RangeList two = Hidden(10, 22, 30, 35);
			bool swallowed = false;
			Assert.Equal(18, two.GetRightEdgeCollapsedOffset(30, ref swallowed));
			Assert.False(swallowed);
			Assert.Equal(18, two.GetLeftEdgeCollapsedOffset(30, ref swallowed));
			Assert.True(swallowed);
			Assert.Equal(18, two.GetCollapsedOffset(30, ref swallowed, true));
			Assert.False(swallowed);
			Assert.Equal(18, two.GetRightEdgeCollapsedOffset(35, ref swallowed));
			Assert.True(swallowed);
		}

		static TimeLineLayoutParameters FixedTimeLine(double totalSeconds)
		{
			var t = new TimeLineLayoutParameters { VariableTotalSamplesMode = false };
			// Validate runs before SetTotalSeconds, in the same order the other setups use.
			t.Validate();
			t.SetTotalSeconds(totalSeconds, false);
			return t;
		}

		[Fact]
		public void TimeLine_ApertureFollowsScrollBoundsAndLength()
		{
			TimeLineLayoutParameters t = FixedTimeLine(400);
			ScrollPositionBoundsDual b = t.GetVirtualBounds(false);
			// A 400 s total spans 10000 units, which is 25 units per second.
			Assert.Equal(new[] { 0.0, 10000 }, new[] { b.Begin, b.End });

			Assert.True(t.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 100), true));
			b = t.GetVirtualBounds(true);
			// A 100 s sweep becomes a 2500-unit page: 100 × 25.
			Assert.Equal(new[] { 0.0, 2500 }, new[] { b.Begin, b.End });

			b.Begin = 5000;
			b.End = 10000;
			// The test relies on b being the object t reads. A 5000-unit page at 25 units per
			// second is 200 s.
			Assert.True(t.RecalculateApertureSeconds(false, true, true));
			Assert.Equal(200, t.ActiveAperture.Seconds);

			// With 800 s over 10000 units the scale drops to 12.5 units per second. The 100 s
			// start maps to 1250, and the 200 s aperture adds 2500, ending at 3750.
			t.UpdateCollapsedTimeParameters(100, 800);
			b = t.GetVirtualBounds(false);
			Assert.Equal(800, t.TotalSeconds);
			Assert.Equal(new[] { 1250.0, 3750 }, new[] { b.Begin, b.End });
		}

		[Fact]
		public void TimeLine_ClampsAperturesAndKeepsThePageInside()
		{
			TimeLineLayoutParameters t = FixedTimeLine(400);
			ScrollPositionBoundsDual b = t.GetVirtualBounds(false);
			b.Begin = 9999;
			// A 1-unit page is 0.04 s, which is raised to 1 s, or 25 units. The page is then moved
			// back to 9975 so it ends at the bound.
			t.RecalculateApertureSeconds(false, true, false);
			Assert.Equal(1, t.ActiveAperture.Seconds);
			Assert.Equal(new[] { 9975.0, 10000 }, new[] { b.Begin, b.End });
			b.Begin = 0;
			b.End = 1;
			t.RecalculateApertureSeconds(true, false, false);
			Assert.Equal(new[] { 0.0, 25 }, new[] { b.Begin, b.End });

			TimeLineLayoutParameters f = FixedTimeLine(100000);
			Assert.True(f.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Factor, 60), false));
			Assert.False(f.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Factor, 0), false));
			f.RecalculateApertureSeconds(false, true, false);
			b = f.GetVirtualBounds(false);
			Assert.Equal(3600, f.ActiveAperture.Seconds);
			// The expected factor is the shown expression, about 10.499.
			Assert.Equal(100000 * 96 * 10 / (25.4 * 3600) / 100, f.VirtualFactor, 3);
			Assert.Equal(b.Overall, b.Page * f.VirtualFactor, 6);

			var v = new TimeLineLayoutParameters();
			v.Validate();
			v.SetTotalSeconds(60, false);
			// A 120 s sweep on a 60 s total grows the total to 120.
			v.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 120), false);
			Assert.Equal(120, v.TotalSeconds);
			v.PageInputSecondsLimit = 50;
			// Setting a smaller aperture afterwards leaves the total at 120 rather than shrinking
			// it.
			v.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 20), false);
			Assert.Equal(120, v.TotalSeconds);
			Assert.Equal(20, v.ActiveAperture.Seconds);

			TimeLineLayoutParameters u = FixedTimeLine(300);
			u.SetTimeApperture(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 45), true);
			var saved = new TimeLineLayoutParameters();
			saved.Validate();
			u.Implant(saved);
			u.UpdateCollapsedTimeParameters(0, 900);
			b = u.GetVirtualBounds(false);
			Assert.Equal(45, u.ActiveAperture.Seconds);
			// The 45 s aperture survives Implant and the new 900 s total: 45 × 10000 / 900 = 500
			// units.
			Assert.Equal(new[] { 0.0, 500 }, new[] { b.Begin, b.End });
		}
	}
}
