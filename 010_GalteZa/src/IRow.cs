/*
 * A row's properties plus the start and end times of its time-indexed interval.
 */
using System;

namespace GalteZa
{
	public interface IRow
	{
		IProperties Properties { get; }
		DateTime TimeIndexedStartTime { get; }
		DateTime TimeIndexedEndTime { get; }
	}
}
