/*
 * Lists users by string id and groups by int id to remove as viewers of the published results
 * named by PublishId.
 */
namespace BrideLin.Commands
{
    public class RemoveViewersForPublishedResults : ICommand
    {
        public string PublishId { get; set; }
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription => "Removed viewers for published results";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveViewersForPublishedResults;
    }
}
