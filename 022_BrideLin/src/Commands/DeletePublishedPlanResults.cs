/*
 * Asks to delete published plan results, keyed by a string Id rather than an int.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeletePublishedPlanResults : ICommand
    {
        public string Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted published plan results";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeletePublishedPlanResults;
            }
        }
    }
}
