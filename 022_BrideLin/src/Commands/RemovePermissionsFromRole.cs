/*
 * Lists permission ids as strings to take off the role given by RoleId.
 */
namespace BrideLin.Commands
{
    public class RemovePermissionsFromRole : ICommand
    {
        public int RoleId { get; set; }
        public string[] PermissionIds { get; set; }

        public string CommandDescription => "Removed permission from role";
        public PermissionEnum RequiredPermission => PermissionEnum.RemovePermissionsFromRole;
    }
}
