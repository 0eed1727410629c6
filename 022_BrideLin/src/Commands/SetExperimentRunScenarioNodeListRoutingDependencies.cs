/*
 * Carries node list routing dependencies for one scenario of a run, gated by the same
 * SetExperimentRunScenarioSpecifications permission as the other specification commands.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioNodeListRoutingDependencies : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public NodeListRoutingDependencyDTO[] NodeListRoutingDependencies { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioSpecifications;
        public string CommandDescription => "Set Experiment Run Scenario Node List Routing Dependencies";
    }
}
