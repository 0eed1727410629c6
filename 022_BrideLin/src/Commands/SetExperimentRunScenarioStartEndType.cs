/*
 * Sets the start and end time options for one scenario of a run through a TimeOptionsDTO, the same
 * type SchedulePlanRunBase uses.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{

    public class SetExperimentRunScenarioStartEndType : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public TimeOptionsDTO TimeOptions { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioStartEndType;
        public string CommandDescription => "Set experiment run scenario start and end time";
    }
}
