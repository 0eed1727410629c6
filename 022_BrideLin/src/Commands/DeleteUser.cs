/*
 * Asks to delete a user, named by the string Name instead of a numeric id.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteUser : ICommand
    {
        public string Name { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted user";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteUser;
            }
        }
    }
}
