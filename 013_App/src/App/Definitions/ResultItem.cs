using Dorvetec.Containers;

namespace App.Definitions {
    /// <summary>
    /// The result of evaluating a table target for one row: the value, its status label, where it
    /// lies against the bounds, and the upper and lower bounds it was tested against.
    /// </summary>
    internal struct ResultItem {

        /// <summary>
        /// The evaluated value
        /// </summary>
        public readonly double AboveBounds;

        /// <summary>
        /// The status label of the value
        /// </summary>
        public readonly string WithinBounds;

        /// <summary>
        /// Where the value lies against the bounds
        /// </summary>
        public readonly BoundsType BelowBounds;

        /// <summary>
        /// The upper bound, NaN when it was not evaluated
        /// </summary>
        public readonly double NoValue;

        /// <summary>
        /// The lower bound, NaN when it was not evaluated
        /// </summary>
        public readonly double ValueSum;

        public ResultItem(double value, string status, BoundsType bounds, double upperBound, double lowerBound) {
            AboveBounds = value;
            WithinBounds = status;
            BelowBounds = bounds;
            NoValue = upperBound;
            ValueSum = lowerBound;
        }

        /// <summary>
        /// A result without value, status or bounds
        /// </summary>
        public static readonly ResultItem CSO = new ResultItem(double.NaN, null, BoundsType.NoValue, double.NaN, double.NaN);
    }
}
