using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for Users in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUsers : IQuery<UserDTO>
    {
        /// <summary>
        /// (Optional) Filter the Users down to the users authorized with this role.
        /// </summary>
        /// <remarks>
        /// Note: Passing an empty string "" will return users that are not in any role.
        /// If not specified all users regardless of role are returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string RoleFilter { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUsers; // This user can view users
    }
}
