/*
 * Represents a named, numbered entry that owns its groups, its child entries and a map of items
 * keyed by index.
 */
using System.Collections.Generic;
using System.Web;
using App.Interop;
using GalteZa;

namespace ScriptHost;


internal class LogEntry
{
	public readonly List<LogGroup> Groups = new List<LogGroup>();
	public readonly List<LogEntry> Children = new List<LogEntry>();
	public readonly Dictionary<int, ShadedItem> ValuesByIndex = new Dictionary<int, ShadedItem>();
	private readonly TimelineRow row;

	public LogEntry( string name, int id, bool standalone, object element )
	{
		this.Name = name;
		this.Id = id;
		this.IsActive = true;
		this.IsLocked = standalone;
		// The as cast leaves row null for any element that is not a TimelineRow, so LowerLimit and
		// UpperLimit then return null.
		this.row = element as TimelineRow;
		this.IsDerived = element is DerivedDataSource;
	}


	public string Name { get; set; }

	public int Id { get; }

	public bool IsActive { get; set; }

	public bool IsLocked { get; set; }

	public bool IsDerived { get; set; }


	public double? LowerLimit => this.row?.GetMinValue();

	public double? UpperLimit => this.row?.GetMaxValue();
}
