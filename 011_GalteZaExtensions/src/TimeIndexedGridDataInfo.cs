using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Says that imported records are rows of equal time intervals, from a starting time.
	/// </summary>
	public class TimeIndexedGridDataInfo
	{
		public TimeIndexedGridDataInfo(bool isTimeIndexed, DateTime startingTime, int intervalSize, TimeUnit intervalUnits)
		{
			IsTimeIndexed = isTimeIndexed;
			StartingTime = startingTime;
			IntervalSize = intervalSize;
			IntervalUnits = intervalUnits;
		}

		public bool IsTimeIndexed { get; }
		public DateTime StartingTime { get; }
		/// <summary>
		/// The length of one interval, in IntervalUnits.
		/// </summary>
		public int IntervalSize { get; }
		public TimeUnit IntervalUnits { get; }
	}
}
