/*
 * Identifies a published plan result by its name string rather than a numeric id, and names the
 * new owner by id.
 */
namespace BrideLin.Commands
{
    public class ReassignPublishedPlanResultOwnership : ICommand
    {
        public string PublishedPlanResultName { get; set; }
        public string NewOwnerId { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.ReassignPublishedPlanResults;
        public string CommandDescription => "Reassign Published Plan Result Ownership";
    }
}
