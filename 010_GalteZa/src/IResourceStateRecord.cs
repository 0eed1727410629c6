/*
 * Log record of a resource's named state over a time span, with the resource category and an
 * automatic state name.
 */
using System;

namespace GalteZa
{
	public interface IResourceStateRecord : IRuntimeLogRecord
	{
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ResourceId { get; }
		String ResourceName { get; }
		String ResourceCategory { get; }
		String StateName { get; }
		String AutoStateName { get; }
	}
}
