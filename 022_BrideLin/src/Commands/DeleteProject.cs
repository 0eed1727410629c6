/*
 * Asks to delete the project with the given int ProjectId under the DeleteProject permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteProject : ICommand
    {
        public int ProjectId { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted project";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteProject;
            }
        }
    }
}
