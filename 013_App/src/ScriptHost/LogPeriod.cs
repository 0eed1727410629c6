/*
 * Holds a begin and finish time; their order is never checked.
 */
using System;
using System.Web;

namespace ScriptHost;


internal class LogPeriod
{
	public DateTime Begin { get; set; }

	public DateTime Finish { get; set; }
}
