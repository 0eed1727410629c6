/*
 * Pairs a Guid id with a file path for staging uploaded experiment results, under AlwaysAvailable.
 */
using System;

namespace BrideLin.Commands
{
    public class StageUploadedExperimentResults : ICommand
    {
        public Guid Id { get; set; } 
        public string FilePath { get; set; }

        public string CommandDescription => "Staged uploaded experiment results";
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
    }
}
