/*
 * Holds the access path to a plan's risk analysis table target results.
 */
namespace BrideLin.DTO
{
    public class GanttDataPlanRiskResultsDTO
    {
        public string RiskAnalysisTableTargetResultsAccessPath { get; set; }
    }
}
