namespace App.ResourceLocations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dorvetec.DorvetecEnums;
    using MathNet.Numerics.Distributions;

    /// <summary>
    /// Confidence intervals of results: the half width of a mean over replications (Student t), the
    /// half width of a proportion (normal), percentiles of the observations and their
    /// distribution-free intervals. NaN observations are skipped; the caller passes the count of
    /// the valid ones.
    /// </summary>
    internal static class ConfidenceCalculator
    {
        /// <summary>
        /// The interval around a mean: half width, standard deviation and variance.
        /// </summary>
        internal class MeanIntervalResult
        {
            public double HalfWidth = double.NaN;
            public double StandardDeviation = double.NaN;
            public double Variance = double.NaN;

            public double eZx => HalfWidth;

            public double eZX => StandardDeviation;

            public double eZY => StandardDeviation;

            public double eZy => Variance;
        }

        /// <summary>
        /// The estimate with its interval, and the percentiles of the observations with their
        /// intervals.
        /// </summary>
        internal class ConfidenceResult
        {
            public double Estimate = double.NaN;
            public double HalfWidth = double.NaN;
            public double? StandardDeviation;
            public MeanIntervalResult MeanInterval = new MeanIntervalResult();
            public double LowerPercentile = double.NaN;
            public double UpperPercentile = double.NaN;
            public double Median = double.NaN;
            public double LowerPercentileIntervalStart = double.NaN;
            public double LowerPercentileIntervalEnd = double.NaN;
            public double UpperPercentileIntervalStart = double.NaN;
            public double UpperPercentileIntervalEnd = double.NaN;

            public double LowerQuartile => LowerPercentile;

            public double UpperQuartile => UpperPercentile;

            public MeanIntervalResult eza => MeanInterval;

            public double ezB => LowerPercentile;

            public double ezC => UpperPercentile;

            public double ezb => Median;

            public double ezc => LowerPercentileIntervalStart;

            public double ezD => LowerPercentileIntervalEnd;

            public double ezd => UpperPercentileIntervalStart;

            public double ezE => UpperPercentileIntervalEnd;
        }

        /// <summary>
        /// The confidence level of an interval type: 90, 98 or 99 percent, any other type 95
        /// percent, as the experiment's pairwise comparison reads it.
        /// </summary>
        internal static double Level(StatisticConfidenceIntervalType type)
        {
            switch (type)
            {
                case StatisticConfidenceIntervalType.Point90:
                    return 0.90;
                case StatisticConfidenceIntervalType.Point98:
                    return 0.98;
                case StatisticConfidenceIntervalType.Point99:
                    return 0.99;
                default:
                    return 0.95;
            }
        }

        /// <summary>
        /// The two-sided Student t critical value for the significance alpha with the given degrees
        /// of freedom; NaN with fewer than one degree of freedom.
        /// </summary>
        public static double GetStudentTCriticalValue(double alpha, int degreesOfFreedom)
        {
            if (degreesOfFreedom < 1)
                return double.NaN;
            return StudentT.InvCDF(0.0, 1.0, degreesOfFreedom, 1.0 - alpha / 2.0);
        }

        /// <summary>
        /// The interval around the mean of the valid (non-NaN) observations, count of them.
        /// </summary>
        public static MeanIntervalResult GetMeanInterval(IEnumerable<double> observations, int count, double mean, StatisticConfidenceIntervalType type)
        {
            MeanIntervalResult result = new MeanIntervalResult();
            if (observations == null || count < 2)
                return result;
            double sumOfSquares = 0.0;
            foreach (double value in observations)
            {
                if (!double.IsNaN(value))
                    sumOfSquares += (value - mean) * (value - mean);
            }
            result.Variance = sumOfSquares / (count - 1);
            result.StandardDeviation = Math.Sqrt(result.Variance);
            result.HalfWidth = GetStudentTCriticalValue(1.0 - Level(type), count - 1) * result.StandardDeviation / Math.Sqrt(count);
            return result;
        }

        /// <summary>
        /// The mean interval of the observations, and their lower and upper percentiles (fractions
        /// 0 to 1) and median with the distribution-free interval of each percentile.
        /// </summary>
        public static ConfidenceResult A(IEnumerable<double> observations, int count, double mean, StatisticConfidenceIntervalType type, double lowerFraction, double upperFraction)
        {
            ConfidenceResult result = Compute(observations, count, mean, type);
            if (observations == null)
                return result;
            double[] sorted = observations.Where(value => !double.IsNaN(value)).OrderBy(value => value).ToArray();
            if (sorted.Length == 0)
                return result;
            double level = Level(type);
            result.LowerPercentile = Percentile(sorted, lowerFraction);
            result.UpperPercentile = Percentile(sorted, upperFraction);
            result.Median = Percentile(sorted, 0.5);
            PercentileInterval(sorted, lowerFraction, level, out result.LowerPercentileIntervalStart, out result.LowerPercentileIntervalEnd);
            PercentileInterval(sorted, upperFraction, level, out result.UpperPercentileIntervalStart, out result.UpperPercentileIntervalEnd);
            return result;
        }

        public static ConfidenceResult Compute(IEnumerable<double> observations, int count, double mean, StatisticConfidenceIntervalType type, double lowerFraction, double upperFraction)
            => A(observations, count, mean, type, lowerFraction, upperFraction);

        public static ConfidenceResult Calculate(IEnumerable<double> observations, int count, double mean, StatisticConfidenceIntervalType type, double lowerFraction, double upperFraction)
            => A(observations, count, mean, type, lowerFraction, upperFraction);

        /// <summary>
        /// The mean with its interval.
        /// </summary>
        public static ConfidenceResult Compute(IEnumerable<double> observations, int count, double mean, StatisticConfidenceIntervalType type)
        {
            MeanIntervalResult interval = GetMeanInterval(observations, count, mean, type);
            return new ConfidenceResult
            {
                Estimate = mean,
                HalfWidth = interval.HalfWidth,
                StandardDeviation = interval.StandardDeviation,
                MeanInterval = interval
            };
        }

        /// <summary>
        /// A proportion of count observations with its normal-approximation interval.
        /// </summary>
        public static ConfidenceResult Compute(double proportion, int count, StatisticConfidenceIntervalType type)
        {
            ConfidenceResult result = new ConfidenceResult { Estimate = proportion };
            if (count > 0)
            {
                double z = Normal.InvCDF(0.0, 1.0, 1.0 - (1.0 - Level(type)) / 2.0);
                result.HalfWidth = z * Math.Sqrt(proportion * (1.0 - proportion) / count);
            }
            return result;
        }

        /// <summary>
        /// The fraction's percentile of the sorted values, interpolating between neighbours.
        /// </summary>
        private static double Percentile(double[] sorted, double fraction)
        {
            double position = (sorted.Length - 1) * Math.Min(1.0, Math.Max(0.0, fraction));
            int below = (int)Math.Floor(position);
            int above = Math.Min(below + 1, sorted.Length - 1);
            return sorted[below] + (position - below) * (sorted[above] - sorted[below]);
        }

        /// <summary>
        /// The distribution-free interval of the fraction's percentile: the order statistics whose
        /// ranks lie the normal critical value's binomial spread below and above n times the
        /// fraction.
        /// </summary>
        private static void PercentileInterval(double[] sorted, double fraction, double level, out double start, out double end)
        {
            int n = sorted.Length;
            double z = Normal.InvCDF(0.0, 1.0, 1.0 - (1.0 - level) / 2.0);
            double spread = z * Math.Sqrt(n * fraction * (1.0 - fraction));
            int lowRank = Math.Max(1, (int)Math.Floor(n * fraction - spread));
            int highRank = Math.Min(n, (int)Math.Ceiling(n * fraction + spread) + 1);
            start = sorted[Math.Min(lowRank, n) - 1];
            end = sorted[Math.Max(highRank, 1) - 1];
        }
    }
}
