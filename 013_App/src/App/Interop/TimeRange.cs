/*
 * Immutable start and end pair used to merge time spans. Union and Extend return new ranges
 * widened to cover another range or a single time, and IsValid is true only when the start is
 * strictly before the end.
 */
namespace App.Interop
{
    using global::System;

    internal struct TimeRange
    {
        private readonly DateTime start;
        private readonly DateTime end;
        public TimeRange(DateTime startTime, DateTime endTime)
        {
            this.start = startTime;
            this.end = endTime;
        }

        public readonly DateTime GetStart() => start;
        public readonly DateTime GetEnd() => end;
        public TimeRange Union(TimeRange other)
        {
            return new TimeRange(
                other.GetStart() < this.GetStart() ? other.GetStart() : this.GetStart(),
                other.GetEnd() > this.GetEnd() ? other.GetEnd() : this.GetEnd());
        }
        public TimeRange Extend(DateTime time)
        {
            return new TimeRange(
                time < this.GetStart() ? time : this.GetStart(),
                time > this.GetEnd() ? time : this.GetEnd());
        }
        public bool IsValid() => this.GetStart() < this.GetEnd();

        /// <summary>
        /// Empty runs from MaxValue back to MinValue, so the first Extend or Union yields the other
        /// operand's bounds. For example, Empty.Extend(10:00) gives 10:00–10:00, which stays
        /// invalid until a later time extends the end, and a Union with Empty leaves the other
        /// range unchanged.
        /// </summary>
        public static readonly TimeRange Empty = new TimeRange(DateTime.MaxValue, DateTime.MinValue);
    }
}
