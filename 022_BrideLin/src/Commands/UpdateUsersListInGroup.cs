namespace BrideLin.Commands;

public class UpdateUsersListInGroup : ICommand
{
    public int GroupId { get; set; }
    /// <summary>
    /// Replaces the whole membership: the group ends up with exactly these users, and any previous
    /// member not listed is removed. An empty array therefore empties the group.
    /// </summary>
    public int[] UserIds { get; set; }//List of users that should be in the group.  Previous users that are not in list are removed.

    public PermissionEnum RequiredPermission => PermissionEnum.EditUserGroup;
    public string CommandDescription => "Saved users in group.";
}
