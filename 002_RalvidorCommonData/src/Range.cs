/*
 * Describes an inclusive interval from Minimum to Maximum, compared through IComparable<T>; a
 * range is valid when Minimum does not exceed Maximum.
 */
using System;

namespace Ralvidor.CommonData
{
    public class Range<T> where T : IComparable<T>
    {
        public T Maximum { get; set; }

        public T Minimum { get; set; }

        /// <summary>
        /// True only when both ranges are valid and both ends of the argument lie inside this one:
        /// [1 - 5] contains [2 - 3] and [5 - 5] but not [4 - 6].
        /// </summary>
        public bool ContainsRange(Range<T> Range)
        {
            return IsValid() && Range.IsValid() && ContainsValue(Range.Minimum) && ContainsValue(Range.Maximum);
        }

        public bool ContainsValue(T value)
        {
            return (Minimum.CompareTo(value) <= 0) && (value.CompareTo(Maximum) <= 0);
        }

        public bool IsInsideRange(Range<T> Range)
        {
            return IsValid() && Range.IsValid() && Range.ContainsValue(Minimum) && Range.ContainsValue(Maximum);
        }

        public bool IsValid()
        {
            return (Minimum.CompareTo(Maximum) <= 0);
        }

        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Minimum, Maximum);
        }
    }
}
