/*
 * Query for one experiment run scenario's data binding input file selection, optionally narrowed
 * to one input.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetDataBindingInputFileSelectionForExperimentRunScenario : IQuery<DataBindingInputFileSelectionDTO>
	{
		public int ExperimentRunId { get; set; }
		public string ScenarioName { get; set; }
		public int? InputID { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.ManageInputForDataBindingExperimentRun;
	}
}
