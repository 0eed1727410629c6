/*
 * Locates a scenario by its current name within one run and gives the replacement name, both as
 * plain strings.
 */
namespace BrideLin.Commands
{

    public class RenameExperimentRunScenario : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string OldScenarioName { get; set; }
        public string NewScenarioName { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.RenameExperimentRunScenario;
        public string CommandDescription => "Rename Experiment Run Scenario";
    }
}
