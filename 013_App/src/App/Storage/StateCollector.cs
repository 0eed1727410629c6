using System;
using System.Collections.Generic;
using App.ResourceLocations;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine.Statistics;
using App.Expressions3;

namespace App.Storage
{
	/// <summary>
	/// Collects the time-weighted statistics of a state statistic's state since the last restart:
	/// each snapshot closes the interval since the one before. A continuous state runs straight
	/// from its value after the last snapshot to its value just before this one; any other state
	/// holds its value until it changes.
	/// </summary>
	internal class StateCollector
	{
		private readonly StateStatisticRunSpace owner;

		private double startTime; // Start of the observation period
		private double startValue; // Value at the first snapshot of the period
		private double area; // Time-weighted sum of the value
		private double minimum; // Lowest value
		private double maximum; // Highest value
		private BoxSpec lastObservation = BoxSpec.Empty; // Time (Left) and value (Top) of the last snapshot
		private StatisticConfidenceIntervalType intervalType = StatisticConfidenceIntervalType.None;
		private readonly List<KeyValuePair<double, double>> areaPoints = new List<KeyValuePair<double, double>>(); // Time and time-weighted sum at each snapshot of the period, kept only for a half width

		private const int HalfWidthBatchCount = 20; // Equal-time batches whose averages give the half width

		public StateCollector(StateStatisticRunSpace owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Drops the collected figures and starts a new period at the current time.
		/// </summary>
		public void Reset()
		{
			this.area = 0.0;
			this.minimum = double.NaN;
			this.maximum = double.NaN;
			this.startValue = double.NaN;
			this.Restart();
		}

		/// <summary>
		/// As Reset(), with the interval type of the half width.
		/// </summary>
		public void Reset(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType)
		{
			this.intervalType = intervalType;
			this.Reset();
		}

		/// <summary>
		/// The interval type of the half width; None gives no half width.
		/// </summary>
		public void SetConfidenceLevel(StatisticConfidenceIntervalType intervalType)
		{
			this.intervalType = intervalType;
		}

		/// <summary>
		/// Starts the period at the current time; the next snapshot gives its first value.
		/// </summary>
		public void Restart()
		{
			this.startTime = this.owner.GetTimeSource().GetCurrentTime();
			this.lastObservation = BoxSpec.Empty;
			this.areaPoints.Clear();
		}

		/// <summary>
		/// Records the state's value now, adding the area of the interval since the last snapshot.
		/// </summary>
		public void RecordSnapshot(RecordStateSnapshotReason reason)
		{
			StateReference statistic = this.owner.GetStatistic();
			BoxSpec snapshot = statistic.TakeSnapshot();
			double now = this.owner.GetTimeSource().GetCurrentTime();
			double value = double.IsNaN(snapshot.Top) ? statistic.NumericValue : snapshot.Top;
			if (!double.IsNaN(this.lastObservation.Left))
			{
				double previous = this.lastObservation.Top;
				double before = statistic.IsContinuous2 && !double.IsNaN(snapshot.Right) ? snapshot.Right : previous;
				this.area += (previous + before) / 2.0 * (now - this.lastObservation.Left);
				this.Include(before);
			}
			else
			{
				this.startValue = value;
			}
			this.Include(value);
			this.lastObservation = new BoxSpec(now, value, value, snapshot.Bottom, snapshot.Depth, snapshot.IsValid);
			if (this.intervalType != StatisticConfidenceIntervalType.None)
				this.areaPoints.Add(new KeyValuePair<double, double>(now, this.area));
		}

		private void Include(double value)
		{
			if (double.IsNaN(this.minimum) || value < this.minimum)
				this.minimum = value;
			if (double.IsNaN(this.maximum) || value > this.maximum)
				this.maximum = value;
		}

		/// <summary>
		/// The time-weighted average up to the last snapshot; with no time elapsed, the last value.
		/// </summary>
		public double GetAverage()
		{
			double elapsed = this.lastObservation.Left - this.startTime;
			if (double.IsNaN(elapsed) || elapsed <= 0.0)
				return this.lastObservation.Top;
			return this.area / elapsed;
		}

		/// <summary>
		/// The half width of the time-weighted average by batch means: the period from the first
		/// to the last snapshot is cut into equal-time batches, and the Student t interval of
		/// their averages is taken. NaN when the interval type is None or no time has elapsed.
		/// </summary>
		public double GetHalfWidth()
		{
			if (this.intervalType == StatisticConfidenceIntervalType.None || this.areaPoints.Count < 2)
				return double.NaN;
			double first = this.areaPoints[0].Key;
			double width = (this.areaPoints[this.areaPoints.Count - 1].Key - first) / HalfWidthBatchCount;
			if (!(width > 0.0))
				return double.NaN;
			double[] batchAverages = new double[HalfWidthBatchCount];
			double sum = 0.0;
			double previousArea = this.AreaAt(first);
			for (int i = 0; i < HalfWidthBatchCount; i++)
			{
				double nextArea = this.AreaAt(first + (i + 1) * width);
				batchAverages[i] = (nextArea - previousArea) / width;
				sum += batchAverages[i];
				previousArea = nextArea;
			}
			return ConfidenceCalculator.GetMeanInterval(batchAverages, HalfWidthBatchCount, sum / HalfWidthBatchCount, this.intervalType).HalfWidth;
		}

		/// <summary>
		/// The time-weighted sum at a time of the period, taken straight between the snapshots on
		/// either side.
		/// </summary>
		private double AreaAt(double time)
		{
			int index = this.areaPoints.FindIndex(point => point.Key >= time);
			if (index < 0)
				return this.areaPoints[this.areaPoints.Count - 1].Value;
			if (index == 0 || this.areaPoints[index].Key == time)
				return this.areaPoints[index].Value;
			KeyValuePair<double, double> before = this.areaPoints[index - 1];
			KeyValuePair<double, double> after = this.areaPoints[index];
			return before.Value + (after.Value - before.Value) * (time - before.Key) / (after.Key - before.Key);
		}

		public double GetMinimum()
		{
			return this.minimum;
		}

		public double GetMaximum()
		{
			return this.maximum;
		}

		public BoxSpec GetLastObservation()
		{
			return this.lastObservation;
		}

		public double GetStartValue()
		{
			return this.startValue;
		}

		public double GetEndValue()
		{
			return this.lastObservation.Top;
		}

		/// <summary>
		/// The time the period started: the last restart.
		/// </summary>
		public double GetElapsedTime()
		{
			return this.startTime;
		}
	}
}
