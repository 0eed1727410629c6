/*
 * Addresses one control by run id, scenario name and control name, and carries its new value as a
 * string whatever the control's type.
 */
namespace BrideLin.Commands
{

    public class SetExperimentRunScenarioControlValue : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string ControlName { get; set; }
        public string Value { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioControlValue;
        public string CommandDescription => "Set experiment run scenario control value";
    }
}
