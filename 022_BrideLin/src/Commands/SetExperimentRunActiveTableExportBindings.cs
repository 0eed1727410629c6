/*
 * Replaces the active table export bindings of a whole run; it carries no scenario name, unlike
 * SetExperimentRunScenarioActiveTableBindings.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    public class SetExperimentRunActiveTableExportBindings : ICommand
    {
        public int ExperimentRunId { get; set; }
        public ExperimentRunActiveTableBindingDTO[] ActiveTableBindings { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunActiveTableExportBindings;

        public string CommandDescription => "Set experiment active table export bindings";
    }
}
