/*
 * Carries node list requirements for one scenario of a run, gated by the shared
 * SetExperimentRunScenarioSpecifications permission.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioNodeListRequirements : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public NodeListRequirementDTO[] NodeListRequirements { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioSpecifications;
        public string CommandDescription => "Set Experiment Run Scenario Node List Requirements";
    }
}
