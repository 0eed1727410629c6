using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details of User Groups in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserGroupSummaries : IQuery<UserGroupSummaryDTO>
    {
        /// <summary>
        /// (Optional) Filter the User Group summaries down to the groups with the specified IDs. Leave null to return all.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int[] GroupIds { get; set; }

        /// <summary>
        /// (Optional) Filter the User Group summaries down to the groups with the specified role names. Leave null to return all.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string[] RoleNames { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUserGroups; // This user can view user groups
    }
}
