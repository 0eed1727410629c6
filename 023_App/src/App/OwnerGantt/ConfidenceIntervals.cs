/*
 * Computes confidence statistics for samples and proportions. ComputeSampleStatistics turns a sum
 * of squared deviations into variance, standard deviation and a t-based half-width of the mean.
 * PercentileInterval, built through ComputePercentileInterval, reuses those statistics, reads
 * three quantiles by position and brackets each tail quantile with an interval scaled by the same
 * t critical value. ComputeWilsonInterval uses the z critical value instead. TCriticalValue reads
 * small sample counts from four tables filled once by the static constructor and returns step
 * constants above that. TQuantile computes t quantiles directly and calls NormalQuantile in its
 * general branch.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace App.OwnerGantt
{

	/// <summary>
	/// Helpers for generating statistics.
	/// </summary>
	internal class ConfidenceIntervals
	{
		#region Public Constants
		public const int SampleSizeCutoffHigh = 75;
		public const int SampleSizeCutoffLow = 25;
		#endregion

		#region Structs
		/// <summary>
		/// A structure that contains the standard deviation, confidence half-width, sum of squared deviations and variance of a sample.
		/// </summary>
		public struct SampleStatistics
		{
			#region Public Fields
			public readonly double StdDev;

			/// <summary>
			/// Equals the t critical value for the count times StdDev / sqrt(count), so the mean's
			/// interval is the average plus or minus this value.
			/// </summary>
			public readonly double HalfWidth;

			public readonly double SumOfSquares;

			/// <summary>
			/// SumOfSquares divided by count - 1, not by count.
			/// </summary>
			public readonly double Variance;
			#endregion Public Fields

			#region Public Static Fields
			/// <summary>
			/// All four values are NaN; PercentileInterval keeps this when it gets five or fewer
			/// items.
			/// </summary>
			public static readonly SampleStatistics Invalid = new SampleStatistics(double.NaN, double.NaN, double.NaN, double.NaN);
			#endregion

			#region Constructors
			public SampleStatistics(double stdDev, double halfWidth, double squaredSum, double variance)
			{
				StdDev = stdDev;
				HalfWidth = halfWidth;
				SumOfSquares = squaredSum;
				Variance = variance;
			}
			#endregion
		}

		/// <summary>
		/// Result of ComputeWilsonInterval; Center and Margin are on the same scale, so the
		/// interval runs from Center - Margin to Center + Margin.
		/// </summary>
		public struct ProportionStatistics
        {
			#region Public Fields
			public readonly double Center;

			public readonly double Margin;
			#endregion Public Fields

			public ProportionStatistics(double proportion, double halfWidth)
            {
				Center = proportion;
				Margin = halfWidth;
            }
        }
		#endregion

		#region InstanceClasses
		/// <summary>
		/// Compute quantile statistics and the associated confidence interval halfwidth.
		/// </summary>
		public class PercentileInterval
		{
			#region Public Fields
			/// <summary>
			/// Each field starts as NaN. The constructor sets the quantiles only when count exceeds
			/// five, and sets a tail interval only when its bracket fits inside the data.
			/// </summary>
			public readonly SampleStatistics SampleStats = SampleStatistics.Invalid;

			public readonly double UpperPercentile = double.NaN;

			public readonly double Median = double.NaN;

			public readonly double LowerPercentile = double.NaN;

			public readonly double UpperIntervalMin = double.NaN;

			public readonly double UpperIntervalMax = double.NaN;

			public readonly double LowerIntervalMin = double.NaN;

			public readonly double LowerIntervalMax = double.NaN;
			#endregion Public Fields

			#region Constructors
			internal PercentileInterval(IEnumerable<double> items, int count, double sampleAverage, StatisticConfidenceIntervalType confidenceType, double upperTail, double lowerTail)
			{
				// With five or fewer items, every field keeps its NaN default.
				if (count > 5)
				{
					SampleStats = ComputeSampleStatistics(items, count, sampleAverage, confidenceType);

					// Compute the quantiles also

					double prob = upperTail;
					double prob2 = lowerTail;
					double p = count;
					// items is enumerated twice, by ComputeSampleStatistics and here, so it must
					// yield the same values both times. Quantiles are read by position in the
					// order given, and nothing here sorts them, so the caller supplies ascending
					// values. count must not exceed the number of items, or the indexing below
					// runs past the array.
					double[] orderedResponses = System.Linq.Enumerable.ToArray(items);       

					// Point estimate
					UpperPercentile = orderedResponses[(int) (prob * p)];

					// The index is truncated: with count 11, (int)(0.5 * 11) = 5, which is the
					// sixth element.
					Median = orderedResponses[(int) (0.50 * p)];   // median

					LowerPercentile = orderedResponses[(int) (prob2 * p)];

					var t = TCriticalValue(p, confidenceType);
		        
                    // Compute the half-width
					UpperIntervalMin = double.NaN;
					UpperIntervalMax = double.NaN;
					// Example: count 100, upperTail 0.95, Point95 gives t = 2.01. d = 2.01 *
					// sqrt(0.95 * 0.05 / 99) ≈ 0.0440. i = (int)(90.60) = 90 and j = (int)(99.40)
					// = 99, and 99 < 100, so the bounds are elements 90 and 99.
					var d = t * Math.Sqrt(prob * (1 - prob) / (p - 1));
					if (!double.IsNaN(d) && !double.IsInfinity(d))
					{
						// see if the extents fall within the data set 
						var i = (int) ((prob - d) * p);
						var j = (int) ((prob + d) * p);
						if (i >= 0 && j < count)
						{
							UpperIntervalMin = orderedResponses[i];
							UpperIntervalMax = orderedResponses[j];
						}
					}

					LowerIntervalMin      = double.NaN;
					LowerIntervalMax      = double.NaN;

					// Compute the half-width
					d = t * Math.Sqrt(prob2 * (1 - prob2) / (p - 1));
					if(!double.IsNaN(d) && !double.IsInfinity(d))
					{
						// see if the extents fall within the data set 
						var i = (int) ((prob2 - d) * p);
						var j = (int) ((prob2 + d) * p);
						if (i >= 0 && j < count)
						{
							LowerIntervalMin = orderedResponses[i];
							LowerIntervalMax = orderedResponses[j];
						}
					}
				}
			}
			#endregion
		}
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Generate a confidence interval based on a proportion.
		/// </summary>
		public static ProportionStatistics ComputeWilsonInterval(double proportion, int sampleCount, StatisticConfidenceIntervalType confidenceIntervalType)
        {
			// An unmapped type gives NaN here, which turns both returned values into NaN.
			Double z = ZCriticalValue(confidenceIntervalType);

			Double z2 = z * z;
			Double plus4 = 1 + (1.0 / sampleCount) * z2;
			// Example: proportion 0.5, n 100, z 1.96. z² = 3.8416 and plus4 = 1.038416, so the
			// centre is 0.519208 / 1.038416 = 0.5. The half-width is 1.96 * sqrt(0.0025 +
			// 0.000096) / 1.038416 ≈ 0.0962.
			Double average = (proportion + (1.0 / (2 * sampleCount)) * z2) / plus4;

			// This is the Wilson half-width divided by plus4, so it is scaled like the
			// centre.
			Double halfWidth = z * Math.Sqrt(((proportion * (1 - proportion)) / sampleCount) + (z2 / (4.0 * sampleCount * sampleCount))) / plus4;
			return new ProportionStatistics(average, halfWidth);

		}

		/// <summary>
		/// Compute the sample variance, standard deviation and the confidence interval half-width of the mean.
		/// </summary>
		public static SampleStatistics ComputeSampleStatistics(IEnumerable<double> items, int count, double sampleAverage, StatisticConfidenceIntervalType confidenceType)
		{
			Double differenceSquaredSum = 0;
			// NaN values are left out of the sum. count is still used unchanged as the divisor and
			// for the t lookup, so it is the caller's count, not the number of non-NaN values.
			foreach (Double d in items)
			{
				if (double.IsNaN(d))
					continue;

				var dd = d - sampleAverage;
				differenceSquaredSum += dd * dd;
			}

			// A count of 1 gives a zero sum over zero, which is NaN.
			var f = (differenceSquaredSum) / (count - 1);
			var s = Math.Sqrt(f);

			// Example: items {2, 4, 6}, average 4, count 3, Point95. The sum is 8, f = 4, s = 2
			// and t = 4.303, so h = 4.303 * 2 / sqrt(3) ≈ 4.969.
			var h = TCriticalValue(count, confidenceType) * (s / Math.Sqrt(count));
			return new SampleStatistics(s, h, differenceSquaredSum, f);
		}

		/// <summary>
		/// Generate a set of quantile statistics.
		/// </summary>
		public static PercentileInterval ComputePercentileInterval(IEnumerable<double> items, int sampleCount, double sampleAverage, StatisticConfidenceIntervalType confidenceCenterType, double upperTail, double lowerTail)
		{            
			return new PercentileInterval(items, sampleCount, sampleAverage, confidenceCenterType, upperTail, lowerTail);
		}

		/// <summary>
		/// Returns the quantile of the Student t-distribution for the given probability and degrees of freedom.
		/// </summary>
		public static double TQuantile(double probability, double degreesOfFreedom)
		{
			// Degrees of freedom must be at least 1 and probability strictly between 0 and 1;
			// otherwise a SystemException is thrown.
			if (degreesOfFreedom < 1.0 || probability >= 1.0 || probability <= 0.0)
			{
				throw new SystemException("Illegal parameters");
			}

			double result;
			bool negate;
			double twoTailed;
			// The value is computed from the two-tailed mass of the upper tail and the sign is
			// applied at the end, so p and 1 - p give results of equal size and opposite sign.
			if (probability > 0.5)
			{
				negate = false;
				twoTailed = 2.0 * (1.0 - probability);
			}
			else
			{
				negate = true;
				twoTailed = 2.0 * probability;
			}

			// Degrees of freedom within 1e-8 of 1 use a closed form: the cotangent of pi/2 times
			// twoTailed.
			if (degreesOfFreedom - 1.0 < 1e-8)
			{
				double angle = Math.PI / 2.0 * twoTailed;
				result = Math.Cos(angle) / Math.Sin(angle);
			}
			else if (degreesOfFreedom - 2.0 < 1e-8)
			{
				// Any df below 2 + 1e-8 lands here, including non-integer values between 1 and 2.
				// Example: probability 0.975, df 2 gives twoTailed 0.05, and sqrt(2 / (0.05 *
				// 1.95) - 2) = sqrt(18.513) ≈ 4.303.
				result = Math.Sqrt(2.0 / (twoTailed * (2.0 - twoTailed)) - 2.0);
			}
			else
			{
				// For larger df, a series in 1 / (df - 0.5) produces y, from which the result is
				// taken as sqrt(df * y).
				double inverseDf = 1.0 / (degreesOfFreedom - 0.5);
				double scale = 48.0 / (inverseDf * inverseDf);
				double correction = ((20700.0 * inverseDf / scale - 98.0) * inverseDf - 16.0) * inverseDf + 96.36;
				double coefficient = ((94.5 / (scale + correction) - 3.0) / scale + 1.0) * Math.Sqrt(inverseDf * Math.PI / 2.0) * degreesOfFreedom;
				double x = twoTailed * coefficient;
				double y = Math.Pow(x, 2.0 / degreesOfFreedom);
				// When the first estimate y passes this threshold, it is rebuilt from the normal
				// quantile of the one-tailed mass, with an extra correction below 5 degrees of
				// freedom. Otherwise the direct expression in the else branch is used.
				if (y > 0.05 + inverseDf)
				{
					x = NormalQuantile(twoTailed * 0.5);
					y = x * x;
					if (degreesOfFreedom < 5.0)
						correction += 0.3 * (degreesOfFreedom - 4.5) * (x + 0.6);
					correction += (((0.05 * coefficient * x - 5.0) * x - 7.0) * x - 2.0) * x + scale;
					y = (((((0.4 * y + 6.3) * y + 36.0) * y + 94.5) / correction - y - 3.0) / scale + 1.0) * x;
					y = inverseDf * y * y;
					if (y > 0.002)
						y = Math.Exp(y) - 1.0;
					else
						y += 0.5 * y * y;
				}
				else
				{
					y = ((1.0 / (((degreesOfFreedom + 6.0) / (degreesOfFreedom * y) - 0.089 * coefficient - 0.822) * (degreesOfFreedom + 2.0) * 3.0) + 0.5 / (degreesOfFreedom + 4.0)) * y - 1.0) * (degreesOfFreedom + 1.0) / (degreesOfFreedom + 2.0) + 1.0 / y;
				}
				result = Math.Sqrt(degreesOfFreedom * y);
			}

			if (negate)
				result = -result;

			return result;
		}

		/// <summary>
		/// Generate the tscore for the #of trials specified; defaults based on the confidence type.
		/// </summary>
		/// <param name="val"># of samples</param>
		/// <param name="confidenceIntervalType"></param>
		/// <returns></returns>
		public static double TCriticalValue(double val, StatisticConfidenceIntervalType confidenceIntervalType)
		{
			// val is treated as a sample count. Unknown confidence types return NaN, and that NaN
			// carries into every half-width computed from it.
			switch (confidenceIntervalType)
			{
				case StatisticConfidenceIntervalType.Point90:
					{
						// Counts 1 to 30 read table entry val - 1, and a fractional val is
						// truncated; for example, val 3 with Point95 gives tValues95[2] = 4.303.
						// val must be at least 1, because a smaller value gives a negative index.
						if (val < 31.0)
							return tValues90[(int)val - 1];
						// Above 30 the value steps down by ranges, and from 500 on it equals the
						// ZCriticalValue constant for the same type.
						if (val < 41.0)
							return 1.7;
						if (val < 51.0)
							return 1.68;
						if (val < 101.0)
							return 1.68;
						if (val < 201.0)
							return 1.66;
						if (val < 500.0)
							return 1.65;
						return 1.645;
					}
				case StatisticConfidenceIntervalType.Point95:
					{
						if (val < 31.0)
							return tValues95[(int)val - 1];
						if (val < 41.0)
							return 2.04;
						if (val < 51.0)
							return 2.02;
						if (val < 101.0)
							return 2.01;
						if (val < 201.0)
							return 1.98;
						if (val < 500.0)
							return 1.97;
						return 1.96;
					}
				case StatisticConfidenceIntervalType.Point98:
					{
						if (val < 31.0)
							return tValues99[(int)val - 1];
						if (val < 41.0)
							return 2.46;
						if (val < 51.0)
							return 2.42;
						if (val < 101.0)
							return 2.4;
						if (val < 201.0)
							return 2.37;
						if (val < 500.0)
							return 2.35;
						return 2.33;
					}
				case StatisticConfidenceIntervalType.Point99:
					{
						if (val < 31.0)
							return tValues999[(int)val - 1];
						if (val < 41.0)
							return 2.75;
						if (val < 51.0)
							return 2.7;
						if (val < 101.0)
							return 2.68;
						if (val < 201.0)
							return 2.63;
						if (val < 500.0)
							return 2.6;
						return 2.58;
					}
				default: return double.NaN;
			}
		}

		/// <summary>
		/// Generate the z-score using only the confidence type
		/// </summary>
		public static double ZCriticalValue(StatisticConfidenceIntervalType confidenceIntervalType)
		{
			// These are fixed large-sample constants with no dependence on sample size.
			switch (confidenceIntervalType)
			{
				case StatisticConfidenceIntervalType.Point90:
					return 1.645;
				case StatisticConfidenceIntervalType.Point95:
					return 1.96;
				case StatisticConfidenceIntervalType.Point98:
					return 2.33;
				case StatisticConfidenceIntervalType.Point99:
					return 2.58;
				default:
					return double.NaN;
			}
		}

		/// <summary>
		/// A null input gives null; any level not listed maps to Default rather than None.
		/// </summary>
		public static StatisticConfidenceIntervalType? ToStatisticConfidenceInterval(ExperimentConfidenceLevelType? confidenceLevel)
        {
			if(!confidenceLevel.HasValue)
				return null;

			switch (confidenceLevel)
			{
				case ExperimentConfidenceLevelType.None: return StatisticConfidenceIntervalType.None;
				case ExperimentConfidenceLevelType.Point90: return StatisticConfidenceIntervalType.Point90;
				case ExperimentConfidenceLevelType.Point95: return StatisticConfidenceIntervalType.Point95;
				case ExperimentConfidenceLevelType.Point98: return StatisticConfidenceIntervalType.Point98;
				case ExperimentConfidenceLevelType.Point99: return StatisticConfidenceIntervalType.Point99;
			}

			return StatisticConfidenceIntervalType.Default;
        }

		/// <summary>
		/// Non-percentile types, including Default, collapse to None, so this does not
		/// round-trip with the method above.
		/// </summary>
		public static ExperimentConfidenceLevelType ToExperimentConfidenceLevel(StatisticConfidenceIntervalType confidenceCenterType)
		{
			switch (confidenceCenterType)
			{
				case StatisticConfidenceIntervalType.Point90: return ExperimentConfidenceLevelType.Point90;
				case StatisticConfidenceIntervalType.Point95: return ExperimentConfidenceLevelType.Point95;
				case StatisticConfidenceIntervalType.Point98: return ExperimentConfidenceLevelType.Point98;
				case StatisticConfidenceIntervalType.Point99: return ExperimentConfidenceLevelType.Point99;
			}

			return ExperimentConfidenceLevelType.None;
		}
        #endregion Public Static Methods

        #region Private Static Fields
		/// <summary>
		/// Each table holds 30 entries. Entry n - 1 serves a count of n, and the tables are read
		/// only by TCriticalValue.
		/// </summary>
		private static readonly double[] tValues90;

		private static readonly double[] tValues95;

		private static readonly double[] tValues99;

		private static readonly double[] tValues999;
		#endregion

		#region Constructors
		/// <summary>
		/// The static constructor runs before any static member is used, so TCriticalValue never
		/// sees an unfilled table.
		/// </summary>
		static ConfidenceIntervals()
		{
			tValues90 = new double[]
			{
				9999.9,
				6.314,
				2.92,
				2.353,
				2.132,
				2.015,
				1.943,
				1.895,
				1.86,
				1.833,
				1.812,
				1.796,
				1.782,
				1.771,
				1.761,
				1.753,
				1.746,
				1.74,
				1.734,
				1.729,
				1.725,
				1.721,
				1.717,
				1.714,
				1.711,
				1.708,
				1.706,
				1.703,
				1.701,
				1.699
			};
			tValues95 = new double[]
			{
				9999.9,
				12.706,
				4.303,
				3.182,
				2.776,
				2.571,
				2.447,
				2.365,
				2.306,
				2.262,
				2.228,
				2.201,
				2.179,
				2.16,
				2.145,
				2.131,
				2.12,
				2.11,
				2.101,
				2.093,
				2.086,
				2.08,
				2.074,
				2.069,
				2.064,
				2.06,
				2.056,
				2.052,
				2.048,
				2.045
			};
			tValues99 = new double[]
			{
				9999.9,
				31.821,
				6.965,
				4.541,
				3.747,
				3.365,
				3.143,
				2.998,
				2.896,
				2.821,
				2.764,
				2.718,
				2.681,
				2.65,
				2.624,
				2.602,
				2.583,
				2.576,
				2.552,
				2.539,
				2.528,
				2.518,
				2.508,
				2.5,
				2.492,
				2.485,
				2.479,
				2.473,
				2.467,
				2.462
			};
			tValues999 = new double[]
			{
				9999.9,
				63.657,
				9.925,
				5.841,
				4.604,
				4.032,
				3.707,
				3.499,
				3.355,
				3.25,
				3.169,
				3.106,
				3.055,
				3.012,
				2.977,
				2.947,
				2.921,
				2.898,
				2.878,
				2.861,
				2.845,
				2.831,
				2.819,
				2.807,
				2.797,
				2.787,
				2.779,
				2.771,
				2.763,
				2.756
			};
		}
		#endregion

		#region Private Static Methods
		/// <summary>
		/// Returns the quantile of the standard normal distribution for the given probability.
		/// </summary>
		private static double NormalQuantile(double prob)
		{
			const double asymComp0 = 3.3871328727963665;
			const double asymComp1 = 133.14166789178438;
			const double asymComp2 = 1971.5909503065513;
			const double asymComp3 = 13731.69376550946;
			const double asymComp4 = 45921.95393154987;
			const double asymComp5 = 67265.7709270087;
			const double asymComp6 = 33430.57558358813;
			const double asymComp7 = 2509.0809287301227;
			const double asymComp8 = 42.31333070160091;
			const double asymComp9 = 687.1870074920579;
			const double asymComp10 = 5394.196021424751;
			const double asymComp11 = 21213.794301586597;
			const double asymComp12 = 39307.89580009271;
			const double asymComp13 = 28729.085735721943;
			const double asymComp14 = 5226.495278852854;
			const double asymComp15 = 1.4234371107496835;
			const double asymComp16 = 4.630337846156546;
			const double asymComp17 = 5.769497221460691;
			const double asymComp18 = 3.6478483247632045;
			const double asymComp19 = 1.2704582524523684;
			const double asymComp20 = 0.2417807251774506;
			const double asymComp21 = 0.022723844989269184;
			const double asymComp22 = 0.0007745450142783414;
			const double asymComp23 = 2.053191626637759;
			const double asymComp24 = 1.6763848301838038;
			const double asymComp25 = 0.6897673349851;
			const double asymComp26 = 0.14810397642748008;
			const double asymComp27 = 0.015198666563616457;
			const double asymComp28 = 0.0005475938084995345;
			const double asymComp29 = 1.0507500716444169e-9;
			const double asymComp30 = 6.657904643501103;
			const double asymComp31 = 5.463784911164114;
			const double asymComp32 = 1.7848265399172913;
			const double asymComp33 = 0.29656057182850487;
			const double asymComp34 = 0.026532189526576124;
			const double asymComp35 = 0.0012426609473880784;
			const double asymComp36 = 2.7115555687434876e-5;
			const double asymComp37 = 2.0103343992922881e-7;
			const double asymComp38 = 0.599832206555888;
			const double asymComp39 = 0.1369298809227358;
			const double asymComp40 = 0.014875361290850615;
			const double asymComp41 = 0.0007868691311456133;
			const double asymComp42 = 1.8463183175100548e-5;
			const double asymComp43 = 1.421511758316446e-7;
			const double asymComp44 = 2.0442631033899397e-15;
			const double tLimit0 = 0.425;
			const double tLimit1 = 5.0;
			const double tLimit2 = 0.180625;
			const double tLimit3 = 1.6;
			// tQ measures the distance from 0.5. Near the centre, where |tQ| < 0.425, a single
			// rational polynomial in tR gives the quantile directly, with its sign carried by tQ.
			double tQ = prob - 0.5;
			double tR;
			double z;
			if (Math.Abs(tQ) < tLimit0)
			{
				tR = tLimit2 - tQ * tQ;
				z = tQ * (((((((asymComp7 * tR + asymComp6) * tR + asymComp5) * tR + asymComp4) * tR + asymComp3) * tR + asymComp2) * tR + asymComp1) * tR + asymComp0);
				z /= (((((((asymComp14 * tR + asymComp13) * tR + asymComp12) * tR + asymComp11) * tR + asymComp10) * tR + asymComp9) * tR + asymComp8) * tR + 1.0);
				return z;
			}
			// In the tails, z becomes the smaller of prob and 1 - prob.
			if (tQ < 0.0)
				z = prob;
			else
				z = 1.0 - prob;

			// A prob at or beyond 0 or 1 returns 0.0 here, not an infinite quantile.
			if (z <= 0.0)
			{
				return 0.0;
			}

			// The tails work in sqrt(-ln p). Values up to 5 use one rational fit and larger values
			// use another, and both give a positive magnitude.
			z = Math.Sqrt(-Math.Log(z));
			if (z <= tLimit1)
			{
				z -= tLimit3;
				z = (((((((asymComp22 * z + asymComp21) * z + asymComp20) * z + asymComp19) * z + asymComp18) * z + asymComp17) * z + asymComp16) * z + asymComp15) / (((((((asymComp29 * z + asymComp28) * z + asymComp27) * z + asymComp26) * z + asymComp25) * z + asymComp24) * z + asymComp23) * z + 1.0);
			}
			else
			{
				z -= tLimit1;
				z = (((((((asymComp37 * z + asymComp36) * z + asymComp35) * z + asymComp34) * z + asymComp33) * z + asymComp32) * z + asymComp31) * z + asymComp30) / (((((((asymComp44 * z + asymComp43) * z + asymComp42) * z + asymComp41) * z + asymComp40) * z + asymComp39) * z + asymComp38) * z + 1.0);
			}

			// A lower-tail prob gets a negative quantile.
			if (tQ < 0.0)
				z = -z;

			return z;
		}
		#endregion Private Static Methods
	}
}
