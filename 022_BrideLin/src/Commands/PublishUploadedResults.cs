/*
 * Refers to staged results by a Guid and carries a PublishPlanResultsOptions for the name,
 * description and model to publish.
 */
using System;

namespace BrideLin.Commands
{
    [PublicAPI]
    public class PublishUploadedResults : ICommand
    {
        public Guid StagedId { get; set; }
        public PublishPlanResultsOptions PublishPlanOptions { get; set; }

        public string CommandDescription => "Published Uploaded results";
        public PermissionEnum RequiredPermission => PermissionEnum.PublishUploadedResults;
    }
}
