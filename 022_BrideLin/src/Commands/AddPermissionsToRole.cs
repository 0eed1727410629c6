using System.Text.Json.Serialization;
using BrideLin.DTO;


namespace BrideLin.Commands
{
    /// <summary>
    /// Grants permissions, given by string id, to one role.
    /// </summary>
    public class AddPermissionsToRole : ICommand
    {
        public int RoleId { get; set; }
        public string[] PermissionIds { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddPermissionsToRole;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Permissions added to Role.";
    }
}
