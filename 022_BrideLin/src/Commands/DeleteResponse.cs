/*
 * Asks to delete the response with the given int Id under the DeleteResponse permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteResponse : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted response";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteResponse;
            }
        }
    }
}
