/*
 * Stores a named table filter setting, kept as one string, for one published plan.
 */
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class UserTableFiltersForPublishedPlan
    {
        public string Name { get; set; }
        public string PublishedPlanId { get; set; }

        public string TableFiltersForPublishedPlan { get; set; }
    }
}
