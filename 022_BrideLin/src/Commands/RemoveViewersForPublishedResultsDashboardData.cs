/*
 * Narrows viewer removal to one dashboard within published results: PublishId selects the results,
 * DashboardId the dashboard, and the arrays list the users and groups.
 */
namespace BrideLin.Commands
{
    public class RemoveViewersForPublishedResultsDashboardData : ICommand
    {
        public string PublishId { get; set; }
        public int DashboardId { get; set; }
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription => "Removed viewers for published dashboard data";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveViewersForPublishedResultsDashboardData;
    }
}
