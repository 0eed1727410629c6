using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    /// <summary>
    /// Status of one asynchronous table export for a scenario of an experiment run.
    /// </summary>
    public class ExperimentRunScenarioTableExportDTO
    {
        public Int32 Id { get; set; }
        public Int32 ExperimentRunId { get; set; }
        public String ScenarioName { get; set; }

        /// <summary>
        /// Several tables can share one export request; PerTableStatus reports each separately.
        /// </summary>
        public String[] TableNames { get; set; }
        public String MatchActiveBindingName { get; set; }
        public String CorrelationId { get; set; }

        // Time that the table export was requested by a user (queued for processing)
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }

        // Time that the table export completed (null if not complete)
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? CompletionTime { get; set; }

        /// <summary>
        /// Overall state; CompletionTime stays null until it is no longer Pending or Running.
        /// </summary>
        public Enum.TableImportExportStatus Status { get; set; }
        public String StatusMessage { get; set; }

        public ExperimentRunScenarioTableExportPerTableStatusDTO[] PerTableStatus { get; set; }
    }

    /// <summary>
    /// Export state of one table within the request.
    /// </summary>
    public class ExperimentRunScenarioTableExportPerTableStatusDTO
    {
        public String TableName { get; set; }
        // Time that the last export completed for the table
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastExportTime { get; set; }
        public Enum.TableImportExportStatus Status { get; set; }
    }
}
