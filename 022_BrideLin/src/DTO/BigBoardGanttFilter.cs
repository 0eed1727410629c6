/*
 * Bundles the entity gantt filter and the resource gantt filter together.
 */
namespace BrideLin.DTO
{
    public class BigBoardGanttFilter
    {
        public BigBoardEntityGanttFilter EntityFilter { get; set; }

        public BigboardResourceGanttFilter ResourceFilter { get; set; }
    }
}
