using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters required to filter for the user persisted Bigboard Gantt Filter and Settings for any specified Published Plan
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 4/3/2025
    /// </remarks>
    public class GetUserBigboardGanttSettings : IQuery<BigboardFilterAndSettings>
    {
        /// <summary>
        /// (Optional) The specific UserID to get user filters and a valid roleID. If not specified, the current user's id will be used.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 4/3/2025
        /// </remarks>
        public string UserId { get; set; }

        /// <summary>
        /// (Required) Filter the table filters down to the published plan with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 4/3/2025
        /// </remarks>
        public string PublishedPlanId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable; // This user can view their Bigboard Gantt settings
    }
}
