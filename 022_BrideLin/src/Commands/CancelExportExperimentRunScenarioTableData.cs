/*
 * Carries the int id of a scenario table-data export that is to be cancelled.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CancelExportExperimentRunScenarioTableData : ICommand
    {
        public int ExportId { get; set; }
        /// <summary>
        /// Reuses the ExportExperimentRunScenarioTableData permission rather than a separate cancel
        /// permission.
        /// </summary>
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.ExportExperimentRunScenarioTableData;
            }
        }

        public string CommandDescription
        {
            get
            {
                return "Cancel export table data";
            }
        }
    }
}
