/*
 * Query for run status details; the run ID is nullable and may be omitted.
 */
using BrideLin.DTO;

namespace BrideLin.Queries
{
	public class GetExperimentPlanRunStatus : IQuery<ExperimentRunStatusDetails>
	{
		public int? ExperimentRunID { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
	}
}
