/*
 * Sets the number of replications required for one scenario of a run; ReplicationsRequired is a
 * plain int with no range constraint in this class.
 */
namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioReplicationsRequired : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public int ReplicationsRequired { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunReplicationsRequiredValue;
        public string CommandDescription => "Set experiment run scenario replications required";
    }
}
