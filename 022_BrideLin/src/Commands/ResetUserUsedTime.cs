/*
 * Names, by UserName, the user whose used time is reset; gated by SetComputeTimeLimitForUser.
 */
namespace BrideLin.Commands
{
    public class ResetUserUsedTime : ICommand
    {
        public string UserName { get; set; }
        public string CommandDescription => " Reset user used time";
        public PermissionEnum RequiredPermission => PermissionEnum.SetComputeTimeLimitForUser;
    }
}
