/*
 * Holds filters chosen from a Gantt context menu. They filter by resource, owner, task sequence or
 * task name, and by an expression column given as an expression name and value.
 */
namespace BrideLin.DTO
{
    public class GanttContextMenuFiltersDTO
    {
        public string FilterToResourceName { get; set; }
        public string FilterToOwnerName { get; set; }
        public string FilterToTaskSequenceName { get; set; }
        public string FilterToTaskName { get; set; }
        public GanttContextMenuExpressionColumn FilterToExpressionColumn { get; set; }
    }

    public class GanttContextMenuExpressionColumn
    {
        public string ExpressionName { get; set; }
        public string ExpressionValue { get; set; }
    }
}
