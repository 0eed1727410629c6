/*
 * Carries the full array of general exceptions for one scenario of a run, as GeneralExceptionDTO
 * entries.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioGeneralExceptions : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public GeneralExceptionDTO[] GeneralExceptions { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioGeneralExceptions;
        public string CommandDescription => "Set Experiment Run Scenario General Exception";
    }
}
