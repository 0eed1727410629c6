/*
 * Asks to delete the experiment with the given int Id under the DeleteExperiment permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteExperiment : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted experiment";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteExperiment;
            }
        }
    }
}
