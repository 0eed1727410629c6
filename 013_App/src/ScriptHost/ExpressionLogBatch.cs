/*
 * Groups a list of log entries with tag names and a start and end time.
 */
using System;
using System.Collections.Generic;

namespace ScriptHost;


internal class ExpressionLogBatch
{
	public List<LogEntry> Records { get; set; }

	public List<TagName> Segments { get; set; }

	public DateTime StartTime { get; set; }

	public DateTime EndTime { get; set; }
}
