/*
 * A time window with start and end times, and a method that returns an A for the start and end
 * times given.
 */
using System;

namespace Logs
{
	interface ITimeWindow<A>
	{
		DateTime StartTime { get; }
		DateTime EndTime { get; }

		A WithStartEndTime(DateTime startTime, DateTime endTime);
	}
}
