/*
 * Asks to delete the model with the given int Id under the DeleteModel permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteModel : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted model";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteModel;
            }
        }
    }
}
