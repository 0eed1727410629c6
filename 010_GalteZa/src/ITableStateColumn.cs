/*
 * A table state column can be marked as a key, and its planning settings control whether and under
 * which category it shows in tables.
 */
namespace GalteZa
{
   public interface ITableStateColumn : IStateDefinition
    {
      bool IsKey { get; set; }
      ITableStateColumnPlanningSettings PlanningSettings { get; }
    }

  public interface ITableStateColumnPlanningSettings
  {
    bool VisibleInTables { get; set; }
    string CategoryNameInTables { get; set; }
  }
}
