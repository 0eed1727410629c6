/*
 * Log record for one resource over a time span, giving its scheduled, allocated and utilized
 * capacity.
 */
using System;

namespace GalteZa
{
	public interface IResourceCapacityRecord : IRuntimeLogRecord
	{
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ResourceId { get; }
		String ResourceName { get; }
		double CapacityScheduled { get; }
		double CapacityAllocated { get; }
		double CapacityUtilized { get; }
	}
}
