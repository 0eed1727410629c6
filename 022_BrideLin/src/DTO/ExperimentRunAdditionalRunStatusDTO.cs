using System;
using GalteZa;

namespace BrideLin.DTO
{
    /// <summary>
    /// Part of the public API and one entry of ExperimentRunDTO.AdditionalRunsStatus.
    /// </summary>
    [PublicAPI]
    public class ExperimentRunAdditionalRunStatusDTO
    {
        /// <summary>
        /// The unique [Id] value of the [ExperimentRun]
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The names of the scenarios owned by the [ExperimentRun]
        /// </summary>
        public string[] ScenarioNames { get; set; }
        /// <summary>
        /// An [ExperimentRunStatus] value identifying the status of the referenced [ExperimentRun]
        /// </summary>
        public ExperimentRunStatus Status { get; set; }
        /// <summary>
        /// The current status message
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// The Warning message
        /// </summary>
        public string Warnings { get; set; }
        /// <summary>
        /// A list of error objects detailing any design errors found.  This property is only valid when [Status] is [ExperimentRunStatus.Completed] and this object
        /// reports [Status == ExperimentRunStatus.Completed] and [DesignErrors.Length != 0] for a [RueRun] execution that failed validation.  The client application should
        /// interpret this scenario as a design error encountered during a validation run.
        /// </summary>
        public ExperimentRunDesignErrorDTO[] DesignErrors { get; set; }
        /// <summary>
        /// TRUE if this ExperimentRun is a plan run; else FALSE
        /// </summary>
        public bool PlanRun { get; set; }
        /// <summary>
        /// TRUE if this ExperimentRun is a replication run; else FALSE.
        /// </summary>
        public bool ReplicationRun { get; set; }
        /// <summary>
        /// TRUE if we've applied results from a completed run to this experiment run already.
        /// </summary>
        public bool ResultsOutOfDate { get; set; }

        /// <summary>
        /// The time this [ExperimentRun] was started (eizther a replcation run or a plan run)
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }

        /// <summary>
        /// The time when the plan run ended.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? PlanRunEndTime { get; set; }
        /// <summary>
        /// The last used time options.
        /// </summary>
        public TimeOptionsDTO SubmittedTimeOptions { get; set; }

        /// <summary>
        /// Confidence level of this particular additional run.
        /// </summary>
        public ExperimentConfidenceLevelType RiskAnalysisConfidenceLevel { get; set; }

        /// <summary>
        /// Null when the total of required replications is not known.
        /// </summary>
        public int? TotalReplicationsRequired { get; set; }
    }
}
