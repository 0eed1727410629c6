/*
 * Log record for one time period of an output statistic, naming the object, data source, category
 * and data item, and giving start and end values.
 */
using System;

namespace GalteZa
{
	public interface IPeriodicOutputStatisticRecord : IRuntimeLogRecord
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
	}
}
