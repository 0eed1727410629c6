/*
 * Carries an uploaded file as a Stream with its file name, a Guid id, and the publish name, model
 * and description to stage with it.
 */
using System;
using System.IO;

namespace BrideLin.Commands
{
    [PublicAPI]
    public class StageUploadedResults : ICommand
    {
        public Guid Id { get; set; } 
        public string PublishName { get; set; }
        public string ModelToPublish { get; set; }
        public string PublishDescription { get; set; }
        /// <summary>
        /// Holds only a reference to the Stream; the class neither opens nor disposes it.
        /// </summary>
        public Stream FileStream { get; set; }
        public string FileName { get; set; }

        public string CommandDescription => "Staged uploaded results";
        public PermissionEnum RequiredPermission => PermissionEnum.StageUploadedResults;
    }
}
