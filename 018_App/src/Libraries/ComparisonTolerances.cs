using Dorvetec.Engine.Expressions.Instructions;

namespace Libraries
{
    /// <summary>
    /// Mode is Exact. The absolute tolerance of 1E-09 is the zero test for path time, and the
    /// relative tolerance of 1E-12 is the zero test for the fractional part. For example, a path
    /// time of 5E-10 minutes counts as zero.
    /// </summary>
    internal static class ComparisonTolerances
    {
        /// <summary>
        /// Specifies the comparison mode that should always be used for comparing doubles
        /// </summary>
        public const FloatingPointComparisonMode ComparisonMode = FloatingPointComparisonMode.Exact;
        /// <summary>
        /// This is one thousand times the relative tolerance below.
        /// </summary>
        public const double AbsoluteTolerance = 1E-09;      //  Billionth of a minute (.06 msec...Dorvetec time units are minutes)
                                                            // Used as the threshold for pathTime == 0 test

        public const double RelativeTolerance = 1E-12;      //  Trillionth of a minute (sub nanosecond)
                                                            // Used as the threshold for fractional part of double = 0 test
    }
}
