/*
 * Asks to delete a scenario plan within an experiment run result, checked against the
 * DeleteExperimentPlanRun permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteExpreimentRunResultScenarioPlan : ICommand
    {
        public int ExperimentRunResultId { get; set; }
        /// <summary>
        /// Both the scenario name and its int id travel with the request.
        /// </summary>
        public string ScenarioName { get; set; }
        public int ScenarioID { get; set; }
        public string CommandDescription
        {
            get
            {
                return "Deleted Experiment run Scenario plan";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteExperimentPlanRun;
            }
        }
    }
}
