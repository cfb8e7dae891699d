/*
 * Keeps a sorted set of merged ranges that are hidden in an expanded offset space, and maps
 * offsets between that space and the collapsed one with those ranges removed. Compact builds the
 * merged list and gives each range a ComplexLength equal to the summed Length of the ranges before
 * it; FullCollapsedLength returns the total. Two step-halving searches locate a range by Start for
 * expanded offsets or by CollapsedStart for collapsed ones, and the offset conversions add or
 * subtract these lengths. The conversions read the ComplexLength that Compact stores, so Compact
 * must run before them.
 */
namespace Ralvidor.CommonData
{
    using Ralvidor.CommonData.Audio;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class RangeList : IEnumerable
    {
        /// <summary>
        /// Sum of Length over all compacted ranges, recomputed on each Compact.
        /// </summary>
        private long fullComplexLength;
        private List<Range> compactranges = new List<Range>();

        /// <summary>
        /// Works on clones of the current ranges so that Range objects already handed out by
        /// enumeration or GetExact are not altered by the merge; NewRange itself is not cloned and
        /// may be changed.
        /// </summary>
        public void AddCompacted(Range NewRange)
        {
            List<Range> ranges = new List<Range>();
            foreach (Range range in this.compactranges)
            {
                ranges.Add((Range)range.Clone());
            }
            ranges.Add(NewRange);
            this.Compact(ranges);
        }

        /// <summary>
        /// Example: merged ranges with Length 10 and 5 get ComplexLength 0 and 10, and
        /// FullCollapsedLength becomes 15.
        /// </summary>
        public void Compact(List<Range> ranges)
        {
            Compact(ranges, ref this.compactranges, 0);
            this.fullComplexLength = 0L;
            foreach (Range range in this.compactranges)
            {
                range.ComplexLength = this.fullComplexLength;
                this.fullComplexLength += range.Length;
            }
        }

        /// <summary>
        /// Clamps negative starts to 0 and swaps reversed ranges, sorts the ranges, then merges those
        /// that overlap or touch within Threshold, changing the input Range objects in place.
        /// Ranges whose Stop is 0 or less after that are dropped. On a merge, the kept range takes
        /// the larger Attributes value.
        /// </summary>
        public static void Compact(List<Range> ranges, ref List<Range> resultranges, int Threshold = 0)
        {
            long num;
            bool flag;
            int num2;
            Range range;
            if (resultranges == null)
            {
                resultranges = new List<Range>();
            }
            else
            {
                resultranges.Clear();
            }
            foreach (Range range2 in ranges)
            {
                if (range2.Start < 0L)
                {
                    range2.Start = 0L;
                }
                if (range2.Start > range2.Stop)
                {
                    num = range2.Start;
                    range2.Start = range2.Stop;
                    range2.Stop = num;
                }
            }
            ranges.Sort();
            // num4 is where the scan of kept ranges begins; it moves past kept ranges that end
            // before the current Start, so later inputs skip them.
            int num4 = 0;
            foreach (Range range2 in ranges)
            {
                if (range2.Stop > 0L)
                {
                    flag = false;
                    for (num2 = num4; num2 < resultranges.Count; num2++)
                    {
                        range = resultranges[num2];
                        if (range2.Start > range.Stop)
                        {
                            num4 = num2;
                        }
                        // The first kept range that overlaps the current one, or lies within
                        // Threshold of it, absorbs it; the current Range object is then not added.
                        if (range2.IsOverlappedOrConnected(range, Threshold))
                        {
                            if (range2.Start < range.Start)
                            {
                                range.Start = range2.Start;
                            }
                            if (range2.Stop > range.Stop)
                            {
                                range.Stop = range2.Stop;
                            }
                            if (range.Attributes < range2.Attributes)
                            {
                                range.Attributes = range2.Attributes;
                            }
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        // The input object itself goes into resultranges, so later merges widen it
                        // in place.
                        resultranges.Add(range2);
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the middle with a step of Count / 2 that halves toward 1, and walks to the
        /// last range whose CollapsedStart is at or below CollapsedOffset, expecting the ranges to
        /// be ordered by CollapsedStart. Returns -1 when the list is empty or the offset lies
        /// before the first range.
        /// </summary>
        private int GetCollapsedRangeIndex(long CollapsedOffset)
        {
            if (this.compactranges.Count == 0)
            {
                return -1;
            }
            int num = this.compactranges.Count / 2;
            if (num == 0)
            {
                num = 1;
            }
            int num2 = this.compactranges.Count / 2;
            while (true)
            {
                if (CollapsedOffset < this.compactranges[num2].CollapsedStart)
                {
                    if (num > 1)
                    {
                        num = num / 2;
                    }
                    num2 -= num;
                    if (num2 == -1)
                    {
                        break;
                    }
                }
                else
                {
                    int index = num2 + 1;
                    if ((index == this.compactranges.Count) || (CollapsedOffset < this.compactranges[index].CollapsedStart))
                    {
                        break;
                    }
                    if (num > 1)
                    {
                        num = num / 2;
                    }
                    num2 += num;
                }
            }
            return num2;
        }

        /// <summary>
        /// Returns the stored Range object itself: the last range starting at or before the offset,
        /// which may not contain it. Returns null when the offset lies before every range.
        /// </summary>
        public Range GetExact(long ExpandedOffset)
        {
            Range range = this.GetExpandedRange(ExpandedOffset, true);
            return range;
        }

        /// <summary>
        /// With LeftInclusive, the offset lands at the start of the hidden range that begins there.
        /// Otherwise it lands after that range. Example: one range [10,20) with CollapsedStart 10
        /// maps collapsed offset 10 to 10, or to 20 when LeftInclusive is false, and 15 to 25.
        /// </summary>
        public long GetExpandedOffset(long CollapsedOffset, bool LeftInclusive)
        {
            long num = CollapsedOffset;
            int collapsedRangeIndex = this.GetCollapsedRangeIndex(CollapsedOffset);
            if (collapsedRangeIndex != -1)
            {
                // Adds the hidden length of every range before the one found.
                num += this.compactranges[collapsedRangeIndex].ComplexLength;
                if (!LeftInclusive || CollapsedOffset > this.compactranges[collapsedRangeIndex].CollapsedStart)
                {
                    num += this.compactranges[collapsedRangeIndex].Length;
                }
            }
            return num;
        }

        private Range GetExpandedRange(long ExpandedOffset, bool StartMatchEnabled)
        {
            int expandedRangeIndex = this.GetExpandedRangeIndex(ExpandedOffset, StartMatchEnabled);
            if (expandedRangeIndex != -1)
            {
                return this.compactranges[expandedRangeIndex];
            }
            return null;
        }

        /// <summary>
        /// Same search as GetCollapsedRangeIndex but on Start: finds the last range whose Start is
        /// at or below ExpandedOffset, whether or not the offset lies inside it. With
        /// StartMatchEnabled false, an offset equal to that range's Start resolves to the range
        /// before it, or to -1.
        /// </summary>
        private int GetExpandedRangeIndex(long ExpandedOffset, bool StartMatchEnabled)
        {
            if (this.compactranges.Count == 0)
            {
                return -1;
            }
            int num = this.compactranges.Count / 2;
            if (num == 0)
            {
                num = 1;
            }
            int num2 = this.compactranges.Count / 2;
            while (true)
            {
                if (ExpandedOffset < this.compactranges[num2].Start)
                {
                    if (num > 1)
                    {
                        num = num / 2;
                    }
                    num2 -= num;
                    if (num2 == -1)
                    {
                        break;
                    }
                }
                else
                {
                    int index = num2 + 1;
                    if ((index == this.compactranges.Count) || (ExpandedOffset < this.compactranges[index].Start))
                    {
                        break;
                    }
                    if (num > 1)
                    {
                        num = num / 2;
                    }
                    num2 += num;
                }
            }
            if (num2 == -1)
            {
                return -1;
            }
            if (!StartMatchEnabled && (this.compactranges[num2].Start == ExpandedOffset))
            {
                int num4 = num2 - 1;
                if (num4 >= 0)
                {
                    return num4;
                }
                return -1;
            }
            return num2;
        }

        /// <summary>
        /// Example with ranges [10,20) and [30,40): offset 15 gives 15, 25 gives 30, 5 gives 10,
        /// and 45 gives -1 because no hidden range starts later.
        /// </summary>
        public long GetFirstHidden(long ExpandedOffset)
        {
            int expandedRangeIndex = this.GetExpandedRangeIndex(ExpandedOffset, true);
            if (expandedRangeIndex != -1)
            {
                Range range = this.compactranges[expandedRangeIndex];
                if ((range.Start <= ExpandedOffset) && (ExpandedOffset < range.Stop))
                {
                    return ExpandedOffset;
                }
            }
            int index = expandedRangeIndex + 1;
            if (index < this.compactranges.Count)
            {
                return this.compactranges[index].Start;
            }
            return -1L;
        }

        /// <summary>
        /// Skips past a hidden range: with the same ranges, 15 gives 20, while 25 and 45 come back
        /// unchanged.
        /// </summary>
        public long GetFirstOpen(long ExpandedOffset)
        {
            int expandedRangeIndex = this.GetExpandedRangeIndex(ExpandedOffset, true);
            if (expandedRangeIndex != -1)
            {
                Range range = this.compactranges[expandedRangeIndex];
                if ((range.Start <= ExpandedOffset) && (ExpandedOffset < range.Stop))
                {
                    return range.Stop;
                }
            }
            return ExpandedOffset;
        }

        public IEnumerator GetEnumerator()
        {
            return this.compactranges.GetEnumerator();
        }

        /// <summary>
        /// Uses the left-edge rule, so an offset on a range's Start counts as swallowed.
        /// </summary>
        public long GetCollapsedOffset(long ExpandedOffset)
        {
            bool swallowed = false;
            return this.GetCollapsedOffset(ExpandedOffset, ref swallowed, false);
        }

        /// <summary>
        /// Example with [10,20) as the first range, Length 10: offset 25 maps to 15, and any offset
        /// from 10 to 19 maps to 10 with Swallowed set. PreventSelfSwallow only stops an offset
        /// exactly at Start from counting as swallowed; the returned value is the same.
        /// </summary>
        public long GetCollapsedOffset(long ExpandedOffset, ref bool Swallowed, bool PreventSelfSwallow = false)
        {
            Swallowed = false;
            long num = ExpandedOffset;
            Range expandedRange = this.GetExpandedRange(ExpandedOffset, true);
            if (expandedRange != null)
            {
                num -= expandedRange.ComplexLength;
                if (ExpandedOffset < expandedRange.Stop)
                {
                    if (PreventSelfSwallow)
                    {
                        if (ExpandedOffset > expandedRange.Start)
                        {
                            Swallowed = true;
                            num -= ExpandedOffset - expandedRange.Start;
                        }
                    }
                    else if (ExpandedOffset >= expandedRange.Start)
                    {
                        Swallowed = true;
                        num -= ExpandedOffset - expandedRange.Start;
                    }
                }
                else
                {
                    num -= expandedRange.Length;
                }
            }
            return num;
        }

        public long GetLeftEdgeCollapsedOffset(long ExpandedOffset, ref bool Swallowed)
        {
            return this.GetCollapsedOffset(ExpandedOffset, ref Swallowed, false);
        }

        /// <summary>
        /// Looks up the range with StartMatchEnabled false, so an offset on a range's Start is
        /// treated as lying before that range. With [10,20) first, 10 maps to 10 and is not
        /// swallowed, while 20, its Stop, maps to 10 with Swallowed set; GetCollapsedOffset returns
        /// 10 for 20 but does not set Swallowed.
        /// </summary>
        public long GetRightEdgeCollapsedOffset(long ExpandedOffset, ref bool Swallowed)
        {
            long num;
            Swallowed = false;
            long num2 = ExpandedOffset;
            Range expandedRange = this.GetExpandedRange(ExpandedOffset, false);
            if (expandedRange == null)
            {
                num = ExpandedOffset;
            }
            else
            {
                num2 -= expandedRange.ComplexLength;
                if (ExpandedOffset > expandedRange.Stop)
                {
                    num2 -= expandedRange.Length;
                }
                else if (ExpandedOffset > expandedRange.Start)
                {
                    Swallowed = true;
                    num2 -= ExpandedOffset - expandedRange.Start;
                }
                num = num2;
            }
            return num;
        }

        public override string ToString()
        {
            string str = "";
            foreach (Range range in this.compactranges)
            {
                str = str + range.ToString() + "\n";
            }
            return str;
        }

        /// <summary>
        /// Returns the total Length of the compacted ranges, which is the amount removed when
        /// collapsing.
        /// </summary>
        public long FullCollapsedLength
        {
            get
            {
                return this.fullComplexLength;
            }
        }
    }
}
