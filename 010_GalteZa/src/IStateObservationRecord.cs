/*
 * Log record of a state observed over a time span, named by object, data source, category and
 * item, with a numeric value, rate, acceleration and string value.
 */
using System;
namespace GalteZa
{
	public interface IStateObservationRecord : IRuntimeLogRecord
	{
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ObjectType { get; }
		String ObjectName { get; }
		String DataSource { get; }
		String Category { get; }
		String DataItem { get; }
		String DisplayCategory { get; }
		double Value { get; }
		double Rate { get; }
		double Acceleration { get; }
		string StringValue { get; }
	}
}
