/*
 * Carries resource allocation dependencies for one scenario of a run, gated by the shared
 * SetExperimentRunScenarioSpecifications permission.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioResourceAllocationDependencies : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public ResourceAllocationDependencyDTO[] ResourceAllocationDependencies { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioSpecifications;
        public string CommandDescription => "Set Experiment Run Scenario Resource Allocation Dependencies";
    }
}
