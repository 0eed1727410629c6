/*
 * Holds a from and to time pair along with its bounds setting.
 */
using System;

namespace App.Reports
{

	internal class TimeRange
	{
		public DateTime From { get; set; }

		public DateTime To { get; set; }

		public TimeRangeBounds Bounds { get; set; }

		public TimeRange()
		{
		}
	}
}
