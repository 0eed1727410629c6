/*
 * Lists users by string id to remove from the group given by GroupId.
 */
namespace BrideLin.Commands
{
    public class RemoveUsersFromGroup : ICommand
    {
        public int GroupId { get; set; }
        public string[] UserIds { get; set; }

        public string CommandDescription => "Removed user from group";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveUsersFromGroup;
    }
}
