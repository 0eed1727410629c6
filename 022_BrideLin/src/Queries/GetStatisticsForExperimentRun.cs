using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filter for the Statistic Scenario Value on a particular Experiment Run
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetStatisticsForExperimentRun : IQuery<StatisticScenarioValueDTO>
    {
        /// <summary>
        /// (Optional) Filter the Statistic Scenario Value down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ExperimentRunId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunStatistics;
    }
}
