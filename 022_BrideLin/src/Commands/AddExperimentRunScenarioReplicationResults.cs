/*
 * Carries replication results for one scenario of an experiment run: identifiers, control values,
 * replication progress, an active flag and three result streams, with StartExperimentRun as the
 * required permission.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;
using System.IO;

namespace BrideLin.Commands
{
    public class AddExperimentRunScenarioReplicationResults : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string UniqueRunId { get; set; }
        public string ScenarioName { get; set; }
        public ExperimentRunScenarioControlValueDTO[] ControlValues { get; set; }
        /// <summary>
        /// Both counts are plain integers, and this class does not keep CompletedReplications at or
        /// below RequiredReplications; for example, 12 of 10 would be accepted here.
        /// </summary>
        public int RequiredReplications { get; set; }
        public int CompletedReplications { get; set; }
        public bool IsActive { get; set; }
        public Stream StatisticValuesStream { get; set; }
        public Stream ResponseValuesStream { get; set; }
        public System.IO.Stream RiskAnalysisTableTargetResultsStream { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Add scenario replication results for a particular experiment run";
    }
}
