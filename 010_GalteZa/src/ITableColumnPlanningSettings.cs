/*
 * Per-column planning display options: visibility, editability and category in tables and in Gantt
 * views, plus visibility in target views.
 */
namespace GalteZa
{
  public interface ITableColumnPlanningSettings
	{
		bool VisibleInTables { get; set; }
		bool EditableInTables { get; set; }
		string CategoryNameInTables { get; set; }
		bool VisibleInGanttViews { get; set; }
		bool EditableInGanttViews { get; set; }
		string CategoryNameInGanttViews { get; set; }
		bool VisibleInTargetViews { get; set; }
	}
}
