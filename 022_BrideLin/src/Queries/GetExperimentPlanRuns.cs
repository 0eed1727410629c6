/*
 * Query for experiment run summaries, optionally limited to one experiment by its ID.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetExperimentPlanRuns : IQuery<ExperimentPlanRunSummaryDTO>
	{
		public int? ExperimentId { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
	}
}
