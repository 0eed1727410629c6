namespace BrideLin.DTO
{
    /// <summary>
    /// Validity check for the timeframe requested. By default, all requests are
    /// checked for validity against the stored time intervals of the experiment
    /// run.  In some cases, the user may want to allow invalid request timeframes
    /// (such as start time after the end time) to proceed. This enum value is used
    /// to indicate those cases.
    /// </summary>
    public enum TimeOptionsValidityCheck
    {
        /// <summary>
        /// All is zero and therefore the default, matching the default checking described above.
        /// </summary>
        All,
        /// <summary>
        /// Lets a start time after the end time pass the check.
        /// </summary>
        AllowStartAfterEnd
    }
}
