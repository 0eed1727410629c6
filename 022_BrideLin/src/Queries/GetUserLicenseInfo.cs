using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for Experimenter, Server, and Scheduler License for a user in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserLicenseInfo : IQuery<UserLicenseInfoDTO>
    {
        /// <summary>
        /// (Optional) The specific UserID to get user license information for. If not specified, the current user's ID will be used.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string UserId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUserHasExperimenterOrSchedulerLicense; // Allow user to view their user license info
    }
}
