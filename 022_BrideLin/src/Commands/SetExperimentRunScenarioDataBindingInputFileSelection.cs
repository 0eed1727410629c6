/*
 * Picks, for one scenario of a run, which file an input uses: InputID names the input and
 * SelectedFileID the file; gated by ManageInputForDataBindingExperimentRun.
 */
namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioDataBindingInputFileSelection : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public int InputID { get; set; }
        public int SelectedFileID { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.ManageInputForDataBindingExperimentRun;
        public string CommandDescription => "Set data binding file for a specific file input for an experiment run scenario";
    }
}
