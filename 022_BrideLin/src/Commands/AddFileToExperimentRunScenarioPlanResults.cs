using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;
using System.IO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Adds one extra named file to a scenario's plan results.
    /// </summary>
    public class AddFileToExperimentRunScenarioPlanResults : ICommand
    {
        public int ExperimentRunId { get; set; }

        public string ScenarioName { get; set; }

        public string UniqueRunId { get; set; }

        public string FileName { get; set; }

        public Stream Stream { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Add an additional file to scenario plan results for a particular experiment run";
    }
}
