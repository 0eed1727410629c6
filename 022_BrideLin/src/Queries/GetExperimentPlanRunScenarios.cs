/*
 * Query for the scenario results of an experiment run, selected by run ID and scenario name.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetExperimentPlanRunScenarios : IQuery<ExperimentPlanRunScenarioDTO>
	{
		public int ExperimentRunId { get; set; }
		public string ScenarioName { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunScenarioResult;
	}
}
