/*
 * Gives the intervals of a rate table and keeps their count in step with a requested number. Each
 * interval knows its table and its zero-based index. From these it works out its start and end
 * times in the table's time unit and shows them as day and clock text. Changes to an interval's
 * rate raise PropertyChanged. Setting the table's NumberOfIntervals trims or appends intervals at
 * the end, and keeps the indices 0 to n-1.
 */
using System;
using System.ComponentModel;
using GalteZa;
using SW = global::AutoCompleteProviders;
using SU = global::TransformScopes;
using ST = global::Csv;
using Dorvetec.DorvetecEnums;

namespace Engine
{
	internal class RateInterval : IRateTableInterval, INotifyPropertyChanged
	{
		internal RateInterval(SW.RateTable field, int interval)
		{
			_tableField = field;
			_number = interval;
		}

		private RateInterval()
		{

		}

		[DisplayName("Starting Offset")]
		[Description("The starting time for the period.")]
		public string StartOffset
		{
			get { return FormatOffset(StartTime); }
		}

		[DisplayName("Ending Offset")]
		[Description("The ending time for the period.")]
		public string EndOffset
		{
			// Start plus one interval size; with one-hour intervals, index 2 ends at "Day 1,
			// 03:00:00".
			get { return FormatOffset(StartTime + global::TransformScopes.TimeSpanConverter.A(ST.UnitConverter.A(UnitType.Time, _tableField.HvV, null, _tableField.IntervalSize))); }
		}

		[DefaultValue(0.0d)]
		[DisplayName("Rate (events per hour)")]
		[Description("The rate for the specified time period.")]
		public double Rate
		{
			get { return _rate; }
			set { _rate = value; OnPropertyChanged("Rate"); }
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private TimeSpan StartTime
		{
			// Index times interval size, in the table's unit: with one-hour intervals, index 25
			// starts at 25 hours.
			get { return global::TransformScopes.TimeSpanConverter.A(ST.UnitConverter.A(UnitType.Time, _tableField.HvV, null, _tableField.IntervalSize * _number)); }
		}

		private string FormatOffset(TimeSpan value)
		{
			// Days are shown one-based, so 25 hours gives "Day 2, 01:00:00".
			return string.Format("Day {0}, {1:00}:{2:00}:{3:00}", value.Days + 1, value.Hours, value.Minutes, value.Seconds);
		}

		private SW.RateTable _tableField;
		private int _number;
		private double _rate;
	}
}

namespace AutoCompleteProviders
{
	internal partial class RateTable
	{
		/// <summary>
		/// The number of intervals the table covers; setting it adds rows with a rate of 0 at the end
		/// or removes rows from the end.
		/// </summary>
		public int NumberOfIntervals
		{
			get { return Intervals.Count; }
			set
			{
				// Math.Max makes a negative value remove every row; the add loop then does
				// nothing.
				while (Intervals.Count > Math.Max(value, 0))
					Intervals.RemoveAt(Intervals.Count - 1);
				// Each new interval takes the current count as its index, so going from 3 to 5
				// adds indices 3 and 4.
				while (Intervals.Count < value)
					Intervals.Add(new global::Engine.RateInterval(this, Intervals.Count));
			}
		}
	}
}
