/*
 * Represents a span of long positions from Start to Stop, with integer Attributes and a
 * ComplexLength offset. Length is Stop - Start. CollapsedStart shifts Start back by ComplexLength.
 * Sorting through IComparable looks only at Start.
 */
using System;

namespace Ralvidor.CommonData
{
    public class Range : IComparable, ICloneable
    {
        public long Start;
        public long Stop;
        public int Attributes = 0;
        public long ComplexLength = 0;

        /// <summary>
        /// ComplexLength keeps its initializer value of 0 in both constructors.
        /// </summary>
        public Range(long Start, long Stop)
        {
            this.Start = Start;
            this.Stop = Stop;
            Attributes = 0;
        }

        public Range(long Start, long Stop, int Attributes)
        {
            this.Start = Start;
            this.Stop = Stop;
            this.Attributes = Attributes;
        }

        public long Length { get => (Stop - Start); }
        public long CollapsedStart { get => (Start - ComplexLength); }

        /// <summary>
        /// Returns true when this range lies wholly inside the argument, bounds inclusive: [5-8] is
        /// inside [0-10], and [0-10] is inside itself.
        /// </summary>
        public bool IsConcluded(Range range)
        {
            if (Start >= range.Start && Stop <= range.Stop)
                return true;
            return false;
        }

        /// <summary>
        /// Gaps up to Threshold still count as connected. For [0-10] against [13-20], Threshold 3
        /// gives true because 13 is not above 10+3, while Threshold 2 gives false.
        /// </summary>
        public bool IsOverlappedOrConnected(Range range, int Threshold)
        {
            if (Stop + Threshold < range.Start)
                return false;
            if (Start - Threshold > range.Stop)
                return false;
            return true;
        }
        public override String ToString()
        {
            return "[" + Start.ToString() + "-" + Stop.ToString() + "] cpx "+ComplexLength.ToString();
        }

        #region IComparable interface methods and ICloneable
        /// <summary>
        /// The argument is cast to Range without a check. Ranges with equal Start compare as 0
        /// whatever their Stop.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            if (Start < ((Range)obj).Start)
                return -1;
            else if (Start > ((Range)obj).Start)
                return 1;
            return 0;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
