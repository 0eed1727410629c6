using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details of a Role
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetRoleDetails : IQuery<RoleDetailsDTO>
    {
        /// <summary>
        /// (Required) Filter the Roles Details down to the role with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int RoleId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryRoles; // This user can view roles
    }
}
