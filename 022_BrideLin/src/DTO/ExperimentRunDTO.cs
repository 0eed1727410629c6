using System;
using GalteZa;

namespace BrideLin.DTO
{
    /// <summary>
    /// Part of the public API, so renaming or removing members changes its contract.
    /// </summary>
    [PublicAPI]
    public class ExperimentRunDTO
    {
        /// <summary>
        /// The unique [Id] value of the [ExperimentRun]
        /// </summary>
        public int Id { get; set;  }
        /// <summary>
        /// The unique [Id] value of the [Experiment] owning this [ExperimentRun]
        /// </summary>
        public int ExperimentId { get; set; }
        /// <summary>
        /// The non-descriptive name of the referenced [ExperimentRun]
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The descriptive name of the referenced [ExperimentRun]
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// An [ExperimentRunStatus] value identifying the status of the referenced [ExperimentRun]
        /// </summary>
        public ExperimentRunStatus Status { get; set; }
        /// <summary>
        /// A list of error objects detailing any design errors found.  This property is only valid when [Status] is [ExperimentRunStatus.Completed] and this object
        /// reports [Status == ExperimentRunStatus.Completed] and [DesignErrors.Length != 0] for a [RueRun] execution that failed validation.  The client application should
        /// interpret this scenario as a design error encountered during a validation run.
        /// </summary>
        public ExperimentRunDesignErrorDTO[] DesignErrors { get; set; }
        /// <summary>
        /// The time this [ExperimentRun] was started (eizther a replcation run or a plan run)
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }
        /// <summary>
        /// The time this [ExperimentRun] was created
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// Was this ExperimentRun created to actully Run or was it just a design
        /// </summary>
        public bool Created { get; set; }
        /// <summary>
        /// The number of scenarios in this [ExperimentRun]
        /// </summary>
        public int ScenarioCount { get; set; }
        /// <summary>
        /// The names of the scenarios owned by the [ExperimentRun]
        /// </summary>
        public string[] ScenarioNames { get; set; }
        /// <summary>
        /// Total number of replications allocated to this [ExperimentRun]
        /// </summary>
        public int TotalReplications { get; set; }
        /// <summary>
        /// Total number of completed replications associated with this [ExperimentRun]
        /// </summary>
        public int CompletedReplications { get; set; }
        /// <summary>
        /// The current status message. This property is not valid in and does not reflect any detailed error information returned when the [Status] is [ExperimentRunStatus.Failed]
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// The warning message. This property is not valid in and does not reflect any detailed information returned when the [Status] is [ExperimentRunStatus.Failed]
        /// </summary>
        public string WarningMessage { get; set; }
        /// <summary>
        /// The unique ID of the parent model for this experiment run.
        /// </summary>
        public int ModelId { get; set; }
        /// <summary>
        /// Returns TRUE if any scenario in this experiment run has bound imports or exports in at least one scenario, else FALSE.
        /// </summary>
        public bool HasBoundTables { get; set; }

        /// <summary>
        /// The real name of the person who submitted this experiment run.
        /// </summary>
        public string CreatorName {get;set;}
        /// <summary>
        /// The unique ID of the project containing this experiment run.
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// The name of the project containing this experiment run.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The name of the model container this experiment run.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The model run risk analysis confidence level.
        /// </summary>
        public ExperimentConfidenceLevelType ModelRiskAnalysisConfidenceLevel { get; set; }

        /// <summary>
        /// The risk analysis confidence level used by this experiment run, if any.  Returns ExperimentConfidenceLevelType.None, if none asssigned.
        /// </summary>
        public ExperimentConfidenceLevelType RiskAnalysisConfidenceLevel { get; set; }

        /// <summary>
        /// The Warmup Period in hours used by this Experiment Run.
        /// </summary>
        public double WarmUpPeriodHours { get; set; }
        /// <summary>
        /// Percentiles are whole numbers here; the response statistics carry them as computed
        /// doubles.
        /// </summary>
        public int UpperPercentile { get; set; }
        public  int LowerPercentile { get; set; }
        public string PrimaryResponse { get; set; }
        public int DefaultReplicationsRequired { get; set; }
        /// <summary>
        /// Null when no concurrent replication limit is set.
        /// </summary>
        public int? ConcurrentReplicationLimit { get; set; }
        /// <summary>
        /// The model run time warm up time.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }
        /// <summary>
        /// The model run time end time warm up time.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// TRUE if this ExperimentRun is a plan run; else FALSE.
        /// </summary>
        public bool PlanRun { get; set; }

        /// <summary>
        /// TRUE if this ExperimentRun is a replication run; else FALSE.
        /// </summary>
        public bool ReplicationRun { get; set; }

        /// <summary>
        /// Additional run status information for each additional run submitted against this experiment run.
        /// </summary>
        public ExperimentRunAdditionalRunStatusDTO[] AdditionalRunsStatus { get; set; }

        /// <summary>
        /// The Last Requested Time Options in the system.
        /// </summary>
        public TimeOptionsDTO TimeOptions { get; set; }
        /// <summary>
        /// TRUE if the editing user owns this model. Else FALSE.
        /// </summary>
        public bool IsModelOwner { get; set; }
        /// <summary>
        /// TRUE if the editing user is the creator of this experiment run. Else FALSE.
        /// </summary>
        public bool IsModelUser { get; set; }

        /// <summary>
        /// Currently saved experiment add-in parameter values.
        /// </summary>
        public AddInParametersInfoDTO ExperimentAddInInformation { get; set; }
        /// <summary>
        /// Current saved experiment external inputs
        /// </summary>
        public ExperimentRunExternalInputInfoDTO[] ExperimentExternalInputs { get; set; }

        /// <summary>
        /// Names the time zone to use when the start is taken from the current time.
        /// </summary>
        public string StartUsingCurrentTimeZoneIdentifier { get; set; }
    }
}
