/*
 * Carries a request to add viewers to one table report of a published result set, naming it by the
 * string PublishId plus the int TableReportId, under its own dedicated permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class AddViewersForPublishedResultsTableReportData : ICommand
    {
        public string PublishId { get; set; }

        public int TableReportId { get; set; }

        /// <summary>
        /// Users go by string ids and groups by int ids.
        /// </summary>
        public string[] UserIds { get; set; }

        public int[] GroupIds { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Added viewers for published results table report.";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AddViewersForPublishedResultsTableReportData;
            }
        }
    }
}
