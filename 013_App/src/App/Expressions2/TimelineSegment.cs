using System;

namespace App.Expressions2
{
    /// <summary>
    /// A walk along a work schedule's timeline from a given time: each step gives the next period
    /// over which the schedule's value stays the same, and moves on to the end of that period.
    /// </summary>
    internal class TimelineSegment
    {
        private readonly Func<double, double> nextChange;
        private readonly Func<double, double> valueAt;
        private double time;

        /// <param name="time">The run time the walk starts from.</param>
        /// <param name="nextChange">The time of the schedule's next change of value after a time (infinity when none).</param>
        /// <param name="valueAt">The schedule's value at a time.</param>
        public TimelineSegment(double time, Func<double, double> nextChange, Func<double, double> valueAt)
        {
            this.time = time;
            this.nextChange = nextChange;
            this.valueAt = valueAt;
        }

        /// <summary>
        /// The period from the current time to the schedule's next change: its value and its length
        /// (infinite when the value never changes again). The walk then stands at its end.
        /// </summary>
        public TimelineEntry b()
        {
            double end = nextChange(time);
            TimelineEntry entry = new TimelineEntry(valueAt(time), end - time);
            time = end;
            return entry;
        }
    }
}
