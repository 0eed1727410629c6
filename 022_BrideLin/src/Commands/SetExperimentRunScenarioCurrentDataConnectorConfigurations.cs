/*
 * Replaces the current data connector configurations of one scenario in a run with the given array
 * of ExperimentRunScenarioCurrentDataConnectorConfigurationDTO entries.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioCurrentDataConnectorConfigurations : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] ScenarioCurrentDataConnectors { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioCurrentDataConnectorConfigurations;
        public string CommandDescription => "Set experiment run scenario current data connector configurations";
    }
}
