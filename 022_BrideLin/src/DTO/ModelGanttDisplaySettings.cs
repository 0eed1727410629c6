/*
 * Groups display options separately for the entity gantt and the resource gantt.
 */
namespace BrideLin.DTO
{
    public class ModelGanttDisplaySettings
    {
        public GanttTypeDisplaySettings EntityGanttDisplaySettings { get; set; }
        public GanttTypeDisplaySettings ResourceGanttDisplaySettings { get; set; }
    }
}
