using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Part of the public API, so renaming or removing members changes its contract.
    /// </summary>
    [PublicAPI]
    public class ExperimentRunStatusInfoDTO
    {
        /// <summary>
        /// The unique [Id] value of the [ExperimentRun] for which this object contains status information.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The unique [Id] value of the [Experiment] owning the referenced [ExperimentRun].
        /// </summary>
        public int ExperimentId { get; set; }
        /// <summary>
        /// Null when this run has no parent run.
        /// </summary>
        public int? ParentExperimentRunId { get; set; }
        /// <summary>
        /// The unique [Id] value of the [Model] owning the referenced [ExperimentRun].
        /// </summary>
        public int ModelId { get; set; }

        /// <summary>
        /// The unique [Id] value of the [Project] owning the referenced [ExperimentRun].
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// The non-descriptive name of the referenced [ExperimentRun].
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name of the [Project] owning the referenced [ExperimentRun].
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The name of the [Model] owning the referenced [ExperimentRun].
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The name of the [Experiment] owning the referenced [ExperimentRun].
        /// </summary>
        public string ExperimentName { get; set; }

        /// <summary>
        /// The descriptive name of the referenced [ExperimentRun].
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The Experiment Add-In name for this Experiment.
        /// </summary>
        public string AddInName { get; set; }

        /// <summary>
        /// The count of total replications requested for this ExperimentRun. This value includes any additional replications that may be accumulated
        /// in making this a "Replication Run."
        /// </summary>
        public int TotalReplications { get; set; }
        /// <summary>
        /// The total count of replications completed in the referenced [ExperimentRun].
        /// </summary>
        public int CompletedReplications { get; set; }

        /// <summary>
        /// The full user name of the person who created the referenced [ExperimentRun].
        /// </summary>
        public string CreatorName { get; set; }
        /// <summary>
        /// TRUE if the editing user owns this model. Else FALSE.
        /// </summary>
        public bool IsModelOwner { get; set; }
        /// <summary>
        /// TRUE if the editing user is the creator of this experiment run. Else FALSE.
        /// </summary>
        public bool IsModelUser { get; set; }

        /// <summary>
        /// A Boolean that identifies whether or not this [ExperimentRun] is a "plan" run or not.
        /// </summary>
        public bool IsRunPlan { get; set; }

        /// <summary>
        /// A Boolean that identifies whether or not this [ExperimentRun] is a "replication" run or not.
        /// </summary>
        public bool IsRunReplications { get; set; }

        /// <summary>
        /// The Id of the scheduled task that created this [ExperimentRun], if any.
        /// </summary>
        public int? CreatedByScheduledTaskId { get; set; }

        /// <summary>
        /// The time this [ExperimentRun] was created.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }
        /// <summary>
        /// An [ExperimentRunStatus] value identifying the status of the referenced [ExperimentRun].
        /// </summary>
        public ExperimentRunStatus Status { get; set; }

        /// <summary>
        /// Detailed information on the current stage of a run including the stage, progress, and progress text.
        /// </summary>
        public RunStageDetails RunStageDetails { get; set; }

        /// <summary>
        /// Resource usage information recorded by the Dorvetec Webserver (most importantly CPU and RAM usage).
        /// </summary>
        public ResourceUsageSnapshot UsageSnapshot { get; set; }
    }
}
