/*
 * Asks to delete a published experiment run, keyed by a string Id rather than an int.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeletePublishedExperimentRun : ICommand
    {
        public string Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted published experiment run";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeletePublishedExperimentRun;
            }
        }
    }
}
