using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters required to filter for Business Intelligence Reporting Table Filters for any specified Published Plan
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserTableFiltersForPublishedPlan : IQuery<UserTableFiltersForPublishedPlan>
    {
        /// <summary>
        /// (Required) Filter the table filters down to the published plan with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string PublishedPlanId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable; // This user can view their table filters
    }
}
