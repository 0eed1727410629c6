using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Identifies a run selected by age, together with its owners and alert subscriptions.
    /// </summary>
    public class ExperimentRunsOlderThanDTO
    {
        /// <summary>
        /// The Id of the ExperimentRun.
        /// </summary>
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// The Id of the experiment owning this Experiment Run.
        /// </summary>
        public int ExperimentId { get; set; }

        /// <summary>
        /// The Id of the model owning this Experiment Run.
        /// </summary>
        public int ModelId { get; set; }

        /// <summary>
        /// The name of the model owning this Experiment Run.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The name of the project owning this Experiment Run.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The Name (not the user readable description) of the experiment run.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The time this experiment was created.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// TRUE if this was a plan run, else FALSE
        /// </summary>
        public bool PlanRun { get; set; }
        /// <summary>
        /// TRUE if this was a replication run, else FALSE.
        /// </summary>
        public bool ReplicationRun { get;set;}

        /// <summary>
        /// A list of the types of alert this experiment run is subscribed to.
        /// </summary>
        public string[] PurgeFailureAlertSubscriptions { get; set; }
    }
}
