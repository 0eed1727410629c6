/*
 * Carries a request to add user and group viewers to a published result set, together with the
 * view options they are given, under the AddViewersForPublishedResults permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class AddViewersForPublishedResults : ICommand
    {
        public string PublishId { get; set; }

        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        /// <summary>
        /// Sent alongside the viewer ids; the dashboard and table-report variants carry no such
        /// view options.
        /// </summary>
        public DTO.PublishedPlanView[] AllowedViewOptions { get; set; }


        public string CommandDescription
        {
            get
            {
                return "Add viewers for published results";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AddViewersForPublishedResults;
            }
        }
    }
}
