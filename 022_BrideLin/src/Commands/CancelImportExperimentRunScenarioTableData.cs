/*
 * Carries the int id of a scenario table-data import that is to be cancelled.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CancelImportExperimentRunScenarioTableData : ICommand
    {
        public int ImportId { get; set; }
        /// <summary>
        /// Reuses the ImportExperimentRunScenarioTableData permission rather than a separate cancel
        /// permission.
        /// </summary>
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.ImportExperimentRunScenarioTableData;
            }
        }

        public string CommandDescription
        {
            get
            {
                return "Cancel import table data";
            }
        }
    }
}
