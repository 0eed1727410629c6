/*
 * Carries a list of resource usage expressions, along with the owner Gantt grouping expression and
 * owner row that are currently selected.
 */
namespace BrideLin.DTO
{
    public class ResourceUsageExpressionList
    {
        public string[] ResourceUsageExpression { get; set; }

        public string SelectedOwnerGanttGroupingExpressionName { get; set; }
        public string SelectedOwnerGanttOwnerRowName { get; set; }
    }
}
