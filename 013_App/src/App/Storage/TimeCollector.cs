using System;
using Dorvetec.DorvetecEnums;
using App.ResourceLocations;

namespace App.Storage
{
	/// <summary>
	/// Collects the observations recorded for a tally statistic since the last reset: their count,
	/// average, extremes, standard deviation and the half width of the average at the chosen
	/// confidence level.
	/// </summary>
	internal class TimeCollector
	{
		private readonly StatisticRunSpace owner;

		private StatisticConfidenceIntervalType intervalType;
		private double startTime; // Time of the last reset
		private int count; // Number of observations
		private double mean; // Running average of the observations
		private double squaredDeviations; // Running sum of squared deviations from the average
		private double minimum; // Lowest observation
		private double maximum; // Highest observation

		public TimeCollector(StatisticRunSpace owner)
		{
			this.owner = owner;
			this.Reset(StatisticConfidenceIntervalType.None);
		}

		/// <summary>
		/// Drops every observation and starts collecting at the current time with the given
		/// interval type.
		/// </summary>
		public void Reset(StatisticConfidenceIntervalType intervalType)
		{
			this.intervalType = intervalType;
			this.startTime = this.owner.GetTimeSource().GetCurrentTime();
			this.count = 0;
			this.mean = 0.0;
			this.squaredDeviations = 0.0;
			this.minimum = double.NaN;
			this.maximum = double.NaN;
		}

		/// <summary>
		/// Adds one observation; the average and spread are updated as it comes (Welford).
		/// </summary>
		public void Record(double value)
		{
			this.count++;
			double delta = value - this.mean;
			this.mean += delta / this.count;
			this.squaredDeviations += delta * (value - this.mean);
			if (this.count == 1 || value < this.minimum)
				this.minimum = value;
			if (this.count == 1 || value > this.maximum)
				this.maximum = value;
		}

		public int Count()
		{
			return this.count;
		}

		/// <summary>
		/// NaN until the first observation.
		/// </summary>
		public double Average()
		{
			return this.count > 0 ? this.mean : double.NaN;
		}

		public double Minimum()
		{
			return this.minimum;
		}

		public double Maximum()
		{
			return this.maximum;
		}

		/// <summary>
		/// The sample standard deviation; NaN with fewer than two observations.
		/// </summary>
		public double StandardDeviation()
		{
			return this.count > 1 ? Math.Sqrt(this.squaredDeviations / (this.count - 1)) : double.NaN;
		}

		/// <summary>
		/// The Student t half width of the average; NaN when the interval type is None or with
		/// fewer than two observations.
		/// </summary>
		public double HalfWidth()
		{
			if (this.intervalType == StatisticConfidenceIntervalType.None || this.count < 2)
				return double.NaN;
			double critical = ConfidenceCalculator.GetStudentTCriticalValue(1.0 - ConfidenceCalculator.Level(this.intervalType), this.count - 1);
			return critical * this.StandardDeviation() / Math.Sqrt(this.count);
		}

		public StatisticConfidenceIntervalType ConfidenceIntervalType()
		{
			return this.intervalType;
		}

		public void SetConfidenceIntervalType(StatisticConfidenceIntervalType intervalType)
		{
			this.intervalType = intervalType;
		}

		public int GetCount() => Count();

		public double GetAverage() => Average();

		public double GetMinimum() => Minimum();

		public double GetMaximum() => Maximum();

		/// <summary>
		/// The time collecting started: the last reset.
		/// </summary>
		public double GetElapsedTime()
		{
			return this.startTime;
		}
	}
}
