/*
 * Carries a request to add viewers to one dashboard of a published result set, naming it by the
 * string PublishId plus the int DashboardId, under its own dedicated permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class AddViewersForPublishedResultsDashboardData : ICommand
    {
        public string PublishId { get; set; }

        public int DashboardId { get; set; }

        /// <summary>
        /// Users go by string ids and groups by int ids.
        /// </summary>
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Added viewers for published results.";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AddViewersForPublishedResultsDashboardData;
            }
        }
    }
}
