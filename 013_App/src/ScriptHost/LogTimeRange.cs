/*
 * Holds a start and end time together with an annotation result.
 */
using System;
using System.Web;

namespace ScriptHost;


internal class LogTimeRange
{
	public DateTime Start { get; set; }

	public DateTime End { get; set; }

	public NativeResult Annotation { get; set; }
}
