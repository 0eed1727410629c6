using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Adds user and group owners to published results in one command.
    /// </summary>
    public class AddOwnersForPublishedResults : ICommand
    {
        public string PublishId { get; set; }

        /// <summary>
        /// User ids are strings while group ids are integers.
        /// </summary>
        public string[] UserIds { get; set; }

        public int[] GroupIds { get; set; }

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Added owners to published results.";

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddOwnersForPublishedResults;
    }
}
