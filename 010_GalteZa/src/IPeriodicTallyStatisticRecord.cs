/*
 * Log record for a tally statistic over one period: identifying fields plus an observation count
 * and the average, minimum and maximum, with no start or end value.
 */
using System;

namespace GalteZa
{
	public interface IPeriodicTallyStatisticRecord : IRuntimeLogRecord
	{
		String TimePeriod { get; }
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ObjectType { get; }
		String ObjectName { get; }
		String DataSource { get; }
		String Category { get; }
		String DataItem { get; } 
		int Observations { get; }
		double Average { get; }
		double Minimum { get; }
		double Maximum { get; }
	}
}
