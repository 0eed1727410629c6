/*
 * Asks to delete the experiment run with the given int id under the DeleteExperimentRun
 * permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted experiment run";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteExperimentRun;
            }
        }
    }
}
