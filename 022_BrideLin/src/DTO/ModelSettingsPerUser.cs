/*
 * Groups one user's saved Gantt filters, table filters and Gantt display settings for a model.
 */
namespace BrideLin.DTO
{
    public class ModelSettingsPerUser
    {
        public BigBoardGanttFilter GanttFilters { get; set; }
        public TableFilters[] TableFiltersForUser { get; set; }
        public ModelGanttDisplaySettings GanttDisplaySettings { get; set; }
    }
}
