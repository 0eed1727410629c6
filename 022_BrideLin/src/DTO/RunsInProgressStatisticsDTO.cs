/*
 * Counts the plans and experiment runs that are pending or running.
 */
namespace BrideLin.DTO
{
    public class RunsInProgressStatisticsDTO
    {
        public int PlansPending { get; set; }

        public int PlansRunning { get; set; }

        public int ExperimentRunsPending { get; set; }

        public int ExperimentRunsRunning { get; set; }
    }
}
