/*
 * Requests reassigning one model, by ModelId, to the user given in NewUserId.
 */
namespace BrideLin.Commands
{
    public class ReassignProjectModels : ICommand
    {

        public int ModelId { get; set; }
        public string NewUserId { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.ReassignProjectModels;
        public string CommandDescription => "Reassign Model";
    }
}
