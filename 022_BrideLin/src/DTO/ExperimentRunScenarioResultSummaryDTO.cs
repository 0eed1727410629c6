/*
 * Bundles the model's and the experiment's plan result dashboards under one id.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunScenarioResultSummaryDTO
    {
        public int Id { get; set; }
        public ScenarioPlanResultsDashboardDTO[] ModelDashboards { get; set; }
        public ScenarioPlanResultsDashboardDTO[] ExperimentDashboards { get; set; }
    }
}
