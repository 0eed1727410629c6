/*
 * Carries an experiment id and a JustRunPlan flag, gated by the RunExperiment permission.
 */
namespace BrideLin.Commands
{
    public class RunExperiment : ICommand
    {
        public int ExperimentId { get; set; }
        public bool JustRunPlan { get; set; }

        public string CommandDescription => " Ran Experiment";
        public PermissionEnum RequiredPermission => PermissionEnum.RunExperiment;
    }
}
