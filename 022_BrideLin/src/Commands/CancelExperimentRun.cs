/*
 * Asks to cancel the experiment run with the given int id, under the CancelExperimentRun
 * permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CancelExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// Nullable, so a request may name only ExperimentRunId and leave this unset.
        /// </summary>
        public int? AdditionalRunId { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Cancelled Experiment run.";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CancelExperimentRun;
            }
        }

    }
}
