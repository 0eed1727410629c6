/*
 * Run time window: starting and ending time types with their times, plus a warmup period held as a
 * TimeSpan.
 */
using System;
namespace GalteZa
{
	public interface IRunSetup
	{
		RunStartingTimeType StartingTimeType { get; set; }
		DateTime StartingTime { get; set; }
		RunEndingTimeType EndingTimeType { get; set; }
		DateTime EndingTime { get; set; }
		TimeSpan WarmupPeriod { get; set; }
	}
}
