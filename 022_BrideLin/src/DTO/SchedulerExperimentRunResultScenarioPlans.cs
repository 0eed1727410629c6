using GalteZa;
using BrideLin.Enum;
using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Summary info for experiment explorer and logging display filtering
    /// </summary>
    public class SchedulerExperimentRunResultScenarioPlans
    {
        /// <summary>
        /// ModelID
        /// </summary>
        public int ModelID
        {
            get;
            set;
        }

        /// <summary>
        /// ProjectID
        /// </summary>
        public int ProjectID
        {
            get;
            set;
        }

        /// <summary>
        /// ModelName
        /// </summary>
        public string ModelName
        {
            get;
            set;
        }

        /// <summary>
        /// Experiment ID
        /// </summary>
        public int ExperimentID
        {
            get;
            set;
        }

        /// <summary>
        /// Experiment run ID
        /// </summary>
        public int ExperimentRunID
        {
            get;
            set;
        }

        /// <summary>
        /// Additional run id - 
        /// For the latest additional completed run id, 
        /// if the full experiment has not been run yet, ExperimentId would be the header Run ID
        /// else additional run id is populated with the latest completed additional run id
        /// </summary>
        public int? AdditionalRunID
        {
            // Null when no additional run has completed; readers then fall back to
            // ExperimentRunID.
            get;
            set;
        }

        /// <summary>
        /// Owner ID
        /// </summary>
        public string OwnerID
        {
            get;
            set;
        }

        /// <summary>
        /// Scenario name
        /// </summary>
        public string ScenarioName
        {
            get;
            set;
        }

        /// <summary>
        /// Ongoing status provides an overview of the last processed event for the current experiment.
        /// </summary>
        public ExperimentRunStatusDetails StatusDetails
        {
            get;
            set;
        }

        /// <summary>
        /// Result confidence level percent for the entire model. This may be overridden on a per plan basis
        /// </summary>
        public ExperimentConfidenceLevelType RiskAnalysisConfidenceLevel
        {
            // May override the model's ModelRiskAnalysisConfidenceLevel for this plan.
            get;
            set;
        }

        /// <summary>
        /// Number of runs to minimize the run half-width so it is at most RiskAnalysisConfidenceLevel times the maximum observed standard deviation for any statistic in UtilityFunction items  in the model tree
        /// </summary>
        public int TotalReplications
        {
            // Non-nullable here, while the model-level ModelReplicationRequired is nullable.
            get;
            set;
        }

        /// <summary>
        /// Additional run submission time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? AdditionalRunSubmissionTime
        {
            // Null when no additional run has been submitted.
            get;
            set;
        }

        /// <summary>
        /// Submission time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Plan run end time 
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? PlanRunEndTime
        {
            // Null while the plan run has not finished.
            get;
            set;
        }

        /// <summary>
        /// Status of the latest import
        /// </summary>
        public ImportExportStatus? ImportStatus
        {
            // Null when the plan has never been imported.
            get;
            set;
        }

        /// <summary>
        /// Latest status message
        /// </summary>
        public string ImportStatusMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Import status of tables for the latest import
        /// </summary>
        public ExperimentRunScenarioTableImportPerTableStatusDTO[] ImportStatusPerTableOfLastImport
        {
            // Table-level status, because an import brings in whole tables.
            get;
            set;
        }

        /// <summary>
        /// Import bindings
        /// </summary>
        public TableBindingSummaryInfoDTO[] ImportBindings
        {
            get;
            set;
        }

        /// <summary>
        /// Last import id
        /// </summary>
        public int? LastImportId
        {
            // Null when no import has happened; the per-table statuses refer to this import.
            get;
            set;
        }

        /// <summary>
        /// Latest export status
        /// </summary>
        public ImportExportStatus? ExportStatus
        {
            // Null when the plan has never been exported.
            get;
            set;
        }

        /// <summary>
        /// Latest export status message
        /// </summary>
        public string ExportStatusMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Items in the planresult are exported one at a time, logging any errors for each specific item.
        /// Errors are tracked at the level of table and state,
        /// whereas with imports, errors are tracked at the table level (since a whole table is imported).
        /// </summary>
        public ExperimentRunScenarioItemExportPerItemStatusDTO[] ExportStatusPerItemOfLastExport
        {
            get;
            set;
        }

        /// <summary>
        /// Export bindings
        /// </summary>
        public TableBindingSummaryInfoDTO[] ExportBindings
        {
            get;
            set;
        }

        /// <summary>
        /// Last export id
        /// </summary>
        public int? LastExportId
        {
            // Null when no export has happened.
            get;
            set;
        }

        /// <summary>
        /// Submitted table import bindings
        /// </summary>
        public NameValuePairDTO[] SubmittedTableImportBindings
        {
            // Name/value pairs of table and binding as submitted, which may differ from the
            // bindings that are active now.
            get;
            set;
        }

        /// <summary>
        /// Submitted table export bindings
        /// </summary>
        public NameValuePairDTO[] SubmittedTableExportBindings
        {
            get;
            set;
        }

        /// <summary>
        /// Last import submission time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastImportSubmissionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Last import update time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastImportUpdateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Last export submission time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastExportSubmissionTime
        {
            get;
            set;
        }

        /// <summary>
        /// Last export update time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastExportUpdateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Is dirty
        /// </summary>
        public bool IsDirty
        {
            // Set when the plan has changed since its last run or save; the meaning comes from
            // whoever sets it.
            get;
            set;
        }

        /// <summary>
        /// Start/end time
        /// </summary>
        public TimeOptionsDTO StartEndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Table import information
        /// </summary>
        public TableImportExportDetailDTO[] TableImports
        {
            get;
            set;
        }

        /// <summary>
        /// Table export information
        /// </summary>
        public TableImportExportDetailDTO[] TableExports
        {
            get;
            set;
        }

        /// <summary>
        /// Additional run status 
        /// </summary>
        public ExperimentRunAdditionalRunStatusDTO[] AdditionalRunStatuses
        {
            get;
            set;
        }

        /// <summary>
        /// Scheduled plan runs
        /// </summary>
        public ScheduledPlanRunDTO[] ScheduledPlanRuns
        {
            // Starts as an empty array, not null, so callers can enumerate it without a null
            // check.
            get;
            set;
        } = Array.Empty<ScheduledPlanRunDTO>();
    }
}
