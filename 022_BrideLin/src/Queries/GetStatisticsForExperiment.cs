using System.ComponentModel.DataAnnotations;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Query for the statistics of every scenario in one experiment, as StatisticScenarioValueDTO
    /// values.
    /// </summary>
    public class GetStatisticsForExperiment : IQuery<StatisticScenarioValueDTO>
    {
        /// <summary>
        /// The experiment id to query the statistics for
        /// </summary>
        public int ExperimentId { get; set; }

        /// <summary>
        /// Fixed per query type; differs from the per-scenario query's permission.
        /// </summary>
        public PermissionEnum RequiredPermission { get { return PermissionEnum.QueryExperimentStatistics; } }
    }
}
