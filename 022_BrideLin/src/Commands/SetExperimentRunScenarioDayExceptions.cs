/*
 * Carries the full array of day exceptions for one scenario of a run, as DayExceptionDTO entries.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioDayExceptions : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public DayExceptionDTO[] DayExceptions { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioDayExceptions;
        public string CommandDescription => "Set Experiment Run Scenario Day Exceptions";
    }
}
