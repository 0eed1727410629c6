/*
 * Requests a new owner for one project by id, and is gated by the ReassignProjectModels
 * permission.
 */
namespace BrideLin.Commands
{
    public class ReassignProjectOwnership : ICommand
    {
        public int ProjectId { get; set; }
        public string NewOwnerId { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.ReassignProjectModels;
        public string CommandDescription => "Reassign Project Ownership";
    }
}
