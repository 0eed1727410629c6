/*
 * Narrows viewer removal to one table report within published results: PublishId selects the
 * results, TableReportId the report, and the arrays list the users and groups.
 */
namespace BrideLin.Commands
{
    public class RemoveViewersForPublishedResultsTableReportData : ICommand
    {
        public string PublishId { get; set; }
        public int TableReportId { get; set; }
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription => "Removed viewers for published results table report";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveViewersForPublishedResultsTableReportData;
    }
}
