namespace BrideLin.Enum
{
    /// <summary>
    /// Logs the status of individual scheduled tasks.
    /// </summary>
    public enum ScheduledTaskStatus
    {
        /// <summary>
        /// Unknown is zero and thus the default for an unset status.
        /// </summary>
        Unknown = 0,
        InProgress = 1,
        Succeeded = 2,
        Failed = 3,
        Faulted = 4
    }
}
