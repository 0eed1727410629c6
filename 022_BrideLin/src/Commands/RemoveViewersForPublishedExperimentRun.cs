/*
 * Lists users and groups to remove as viewers of one published experiment run, which is keyed by a
 * string id rather than an int.
 */
namespace BrideLin.Commands
{
    public class RemoveViewersForPublishedExperimentRun : ICommand
    {
        public string PublishedExperimentRunId { get; set; }
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription => "Removed viewers for published experiment run";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveViewersForPublishedExperimentRun;
    }
}
