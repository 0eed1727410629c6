/*
 * Holds one column's display and data settings as plain settable properties with no logic of its
 * own: position, width, precision, visibility, freezing, colors, caption, a time span, and
 * references to several related records.
 */
using System;
using System.Web;

namespace ScriptHost;


internal class LogColumn
{
	public int Index { get; set; }

	public int Width { get; set; }

	public int Precision { get; set; }

	public bool IsVisible { get; set; }

	public bool IsFrozen { get; set; }

	public DateTime StartTime { get; set; }

	public DateTime EndTime { get; set; }

	public System.Drawing.Color BackColor { get; set; }

	public System.Drawing.Color ForeColor { get; set; }

	public string Caption { get; set; }

	/// <summary>
	/// The array properties stay null until a caller assigns them.
	/// </summary>
	public LogTimeRange[] Ranges { get; set; }

	public LogLabel[] Labels { get; set; }

	public LogPeriod Period { get; set; }

	public LogRange Range { get; set; }

	public ResourceUnitRange Summary { get; set; }

	public ColumnBinding Statistics { get; set; }

	public TitledCounter[] Markers { get; set; }

	public DateRangeRecord Format { get; set; }

	public ScheduleRecord Style { get; set; }

	public ItemGroup Alignment { get; set; }
}
