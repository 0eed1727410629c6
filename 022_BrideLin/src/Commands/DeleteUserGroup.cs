/*
 * Asks to delete the user group with the given int Id under the DeleteUserGroup permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteUserGroup : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted user group";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteUserGroup;
            }
        }
    }
}
