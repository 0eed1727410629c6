/*
 * Stores a named Bigboard Gantt filter and settings string for one published plan.
 */
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class UserBigboardGanttSettings
    {
        public string Name { get; set; }
        public string PublishedPlanId { get; set; }
        public string BigboardGanttFiltersAndSettings { get; set; }
    }
}
