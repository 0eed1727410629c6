/*
 * Log record for a state statistic over one period: the same identifying fields as the output
 * record, plus start and end values and the average, minimum and maximum.
 */
using System;

namespace GalteZa
{
	public interface IPeriodicStateStatisticRecord : IRuntimeLogRecord
	{
		String TimePeriod { get; }
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ObjectType { get; }
		String ObjectName { get; }
		String DataSource { get; }
		String Category { get; }
		String DataItem { get; } 
		double StartValue { get; }
		double EndValue { get; }
		double Average { get; }
		double Minimum { get; }
		double Maximum { get; }
	}
}
