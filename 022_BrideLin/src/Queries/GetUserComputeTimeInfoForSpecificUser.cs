using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter to view a particular user in the system
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Revised: 1.31.2025
    /// </remarks>
    public class GetUserComputeTimeInfoForSpecificUser : IQuery<UserComputeTimeInfoDTO>
    {
        /// <summary>
        /// (Required) User to filter by
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string UserId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable; // always available
    }
}
