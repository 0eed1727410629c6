/*
 * Holds a group's fixed identifying values and its column list, with a settable collapsed flag and
 * sort order.
 */
using System.Collections.Generic;
using System.Web;

namespace ScriptHost;


internal class LogGroup
{
	public readonly List<LogColumn> Columns = new List<LogColumn>();

	public LogGroup( int rep, int proc, string sig, string rmt, string tallyArch )
	{
		this.Id = rep;
		this.Depth = proc;
		this.Code = sig;
		this.Title = rmt;
		this.Description = tallyArch;
		// Every group starts collapsed until a caller clears the flag.
		this.IsCollapsed = true;
	}


	public int Id { get; }

	public int Depth { get; }

	public string Code { get; }

	public string Title { get; }

	public string Description { get; }

	public bool IsCollapsed { get; set; }

	internal int SortOrder { get; set; }
}
