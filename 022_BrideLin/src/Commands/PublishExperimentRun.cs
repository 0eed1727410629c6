/*
 * Command to publish one experiment run by its ID under a chosen name and description, exposing an
 * ID derived from that name plus a fixed description and required permission.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrideLin.Commands
{
    public class PublishExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }
        // Alphanumeric user-presentable part of the ID.
        public string PublishId => new string(PublishName.Where(c => char.IsLetterOrDigit(c)).ToArray());


        public string CommandDescription => "Published experiment run";

        public PermissionEnum RequiredPermission => PermissionEnum.PublishExperimentRun;


    }
}
