/*
 * Sets or clears the active flag of the user named by UserName, gated by EditUser.
 */
namespace BrideLin.Commands
{

    public class SetActiveFlag : ICommand
    {
        public string UserName { get; set; }
        public bool IsActive { get; set; }
        public string CommandDescription => "Set user active flag";
        public PermissionEnum RequiredPermission => PermissionEnum.EditUser;
    }
}
