namespace BrideLin.DTO
{
    /// <summary>
    /// Run status for one user on one experiment run.
    /// </summary>
    public class UserExperimentRunStatusDTO
    {
        /// <summary> Foreign key to the ExperimentRun.</summary>
        public int ExperimentRunId { get; set; }

        /// <summary> Unique run id of the experiment run.</summary>
        public string UniqueId { get; set; }

        public UserExperimentRunStatus Status { get; set; }
    }
}
