using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Grants experimenter access on a model to users and groups at once.
    /// </summary>
    public class AddExperimentersForModel : ICommand
    {
        public int ModelId { get; set; }

        /// <summary>
        /// User ids are strings while group ids are integers.
        /// </summary>
        public string[] UserIds { get; set; }

        public int[] GroupIds { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddExperimentersForModel;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Experimenters added for Model";
    }
}
