/*
 * Lists users by string id and groups by int id to remove from one model's experimenters; the
 * class puts no constraint on either array.
 */
namespace BrideLin.Commands
{
    public class RemoveExperimentersForModel : ICommand
    {
        public int ModelId { get; set; }
        public string[] UserIds { get; set; }
        public int[] GroupIds { get; set; }

        public string CommandDescription => "Removed expeimenters for model";
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveExperimentersForModel;
    }
}
