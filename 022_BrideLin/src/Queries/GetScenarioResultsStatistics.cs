using System.ComponentModel.DataAnnotations;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Get results per Scenario
    /// </summary>
    public class GetScenarioResultsStatistics : IQuery<StatisticScenarioValueDTO>
    {
        /// <summary>
        /// Scenario Id
        /// </summary>
        public int ScenarioId { get; set; }

        /// <summary>
        /// Required Permission
        /// </summary>
        public PermissionEnum RequiredPermission { get { return PermissionEnum.QueryScenarioStatisticResults; } }
    }
}
