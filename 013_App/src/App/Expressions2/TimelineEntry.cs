namespace App.Expressions2
{
    /// <summary>
    /// One period of a work schedule's timeline: the schedule's value over it (above 0 on shift,
    /// 0 off shift) and its length.
    /// </summary>
    internal readonly struct TimelineEntry
    {
        private readonly double value;
        private readonly double length;

        public TimelineEntry(double value, double length)
        {
            this.value = value;
            this.length = length;
        }

        /// <summary>The schedule's value over the period.</summary>
        public double A() => value;

        /// <summary>The length of the period.</summary>
        public double B() => length;
    }
}
