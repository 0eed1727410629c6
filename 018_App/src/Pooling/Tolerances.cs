namespace Pooling
{
    /// <summary>
    /// With SmallTolerance at 1E-08 minutes, two times 0.5E-08 minutes apart count as equal, while
    /// times 2E-08 minutes apart do not.
    /// </summary>
    internal static class Tolerances
    {
        /// <summary>
        /// Very small time span, used to represent the fact that we can't tell the difference between two really nearby times
        /// </summary>
        public const double SmallTolerance = 1E-08;      //  Hundred-millionth of a minute(Dorvetec time units are minutes)
                                                         // Used as the threshold for equality comparison of two times
    }
}
