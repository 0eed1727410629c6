using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the basic attributes for Roles in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetRolesBasicList : IQuery<RoleBasicDTO>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryRoles; // This user can view roles
    }
}
