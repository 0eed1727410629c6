/*
 * Carries a request to let more users and groups view one published experiment run, and ties it to
 * the AddViewersForPublishedExperimentRun permission and a fixed audit-style description.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class AddViewersForPublishedExperimentRun : ICommand
    {
        public string PublishedExperimentRunId { get; set; }

        /// <summary>
        /// Users are keyed by string ids while groups are keyed by int ids.
        /// </summary>
        public string[] UserIds { get; set; }

        public int[] GroupIds { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AddViewersForPublishedExperimentRun;
            }
        }
        public string CommandDescription
        {
            get
            {
                return "Added viewers for published experiments run";
            }
        }
    }
}
