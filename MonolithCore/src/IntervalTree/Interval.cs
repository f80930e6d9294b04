/*
 * A generic interval whose start must come strictly before its end. Overlap uses strict
 * comparisons.
 */
using System;

namespace IntervalTree
{
    public struct Interval<T> where T : IComparable<T>
    {
        public T Start;
        public T End;

        public Interval(T start, T end)
        {
            this = new Interval<T>();
            // Equal start and end values also throw, so a zero-length interval cannot be built.
            if (start.CompareTo(end) >= 0)
            {
                throw new ArgumentException("the start value of the interval must be smaller than the end value. null interval are not allowed");
            }
            this.Start = start;
            this.End = end;
        }

        public bool OverlapsWith(Interval<T> other)
        {
            // Intervals that only touch do not overlap. For [1,3] and [3,5] the result is false,
            // because 3 < 3 fails.
            return this.Start.CompareTo(other.End) < 0 && this.End.CompareTo(other.Start) > 0;
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", Start.ToString(), End.ToString());
        }
    }
}
