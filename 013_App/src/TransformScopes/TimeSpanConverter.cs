namespace TransformScopes
{
    using System;

    /// <summary>
    /// Turns a model time in hours into a TimeSpan (an offset from a run's start time).
    /// </summary>
    internal static class TimeSpanConverter
    {
        /// <summary>Hours as a TimeSpan; throws OverflowException when the hours are out of range.</summary>
        public static TimeSpan A(double hours) => TimeSpan.FromHours(hours);

        public static TimeSpan FromHours(double hours) => A(hours);
        public static TimeSpan ToTimeSpan(double hours) => A(hours);

        /// <summary>The reverse: a span from a run's start time as model time in hours (the date states store it so).</summary>
        public static double A(TimeSpan span) => span.TotalHours;
    }
}
