using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for User Groups in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserGroups : IQuery<UserGroupDTO>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUserGroups; // This user can view user groups
    }
}
