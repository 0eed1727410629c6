/*
 * Carries a run id and its new name; only Name is tagged DoesNotReferenceDomainObject.
 */
namespace BrideLin.Commands
{
    public class RenameExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }
        [DoesNotReferenceDomainObject]
        public string Name { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.RenameExperimentRun;
        public string CommandDescription => "Renamed Experiment Run";
    }
}
