namespace BrideLin.DTO
{
    /// <summary>
    /// Execute status of the run
    /// </summary>
    public enum ExperimentRunStatus
    {
        /// <summary>
        /// Explicit values fix each status number, so existing members must keep them.
        /// </summary>
        Pending = 0,
        Running = 1,
        Complete = 2,
        Cancelled = 3,
        Failed = 4,
        Faulted = 5,
        NotStarted = 6
    }
}
