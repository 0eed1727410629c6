/*
 * Command to publish results from an uploaded model: StagedId picks the staged upload and the
 * nested options pick which experiments to publish and how.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrideLin.Commands
{
    public class PublishUploadedExperimentResults : ICommand
    {
        public string StagedId { get; set; }
        public PublishExperimentResultsOptions PublishExperimentOptions { get; set; }

        public string CommandDescription => "Published experiments results from uploaded model";

        public PermissionEnum RequiredPermission => PermissionEnum.PublishUploadedResults;
    }
}
