/*
 * Carries one scenario's plan results for an experiment run as a single command. The run is
 * identified by ExperimentRunId and UniqueRunId and the scenario by name, and each kind of result
 * record arrives in its own stream. Executing it needs the StartExperimentRun permission, the same
 * permission as the replication-results and extra-file commands.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;
using System.IO;

namespace BrideLin.Commands
{
    public class AddExperimentRunScenarioPlanResults : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string UniqueRunId { get; set; }
        public string ScenarioName { get; set; }
        public ExperimentPlanRunScenarioControlValueDTO[] ControlValues { get; set; }
        /// <summary>
        /// Start and end times are marked with the Unspecified kind, so they are expected to carry
        /// no UTC or local zone marker.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Kept as a string, so this class neither parses nor checks the format of the last import
        /// time.
        /// </summary>
        public string AutoImportTableInfoLastImportTime { get; set; }
        /// <summary>
        /// Each result stream is only referenced here; reading and disposing it are left to the
        /// code that handles the command.
        /// </summary>
        public Stream StatisticPlanValuesStream { get; set; }
        public Stream ResourceUsageRecordsStream { get; set; }
        public Stream ResourceStateRecordsStream { get; set; }
        public Stream ResourceCapacityRecordsStream { get; set; }
        public Stream TransporterUsageRecordsStream { get; set; }
        public Stream ConstraintRecordsStream { get; set; }
        public Stream StateObservationRecordsStream { get; set; }
        public Stream TallyObservationRecordsStream { get; set; }
        public Stream MaterialUsageRecordsStream { get; set; }
        public Stream InventoryReviewRecordsStream { get; set; }
        public Stream TaskRecordsStream { get; set; }
        public Stream TaskStateRecordsStream { get; set; }
        public Stream ResourceInfoRecordsStream { get; set; }
        public Stream PeriodicOutputStatisticRecordsStream { get; set; }
        public Stream PeriodicStateStatisticRecordsStream { get; set; }
        public Stream PeriodicTallyStatisticRecordsStream { get; set; }
        public Stream TableStatePlanValuesStream { get; set; }

        public Stream TableTargetPlanValuesStream { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Add scenario plan results for a particular experiment run";
    }
}
