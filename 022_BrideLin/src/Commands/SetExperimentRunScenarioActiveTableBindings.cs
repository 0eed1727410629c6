/*
 * Sets the active table bindings for one scenario, picked by ScenarioName, of one run; it reuses
 * the ExperimentRunActiveTableBindingDTO type from the run-level export bindings command.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioActiveTableBindings : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public ExperimentRunActiveTableBindingDTO[] ScenarioActiveBindings { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioActiveTableBindings;
        public string CommandDescription => "Set experiment run scenario active table bindings";
    }
}
