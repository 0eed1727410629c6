namespace AddInRegistry;

/// <summary>
/// The report settings a simulation model keeps for its runs; a run with a profile report passes
/// them to its PerformanceMonitor.
/// </summary>
internal class ReportSettingsCollection
{
    /// <summary>
    /// Starts the profile data afresh before a run builds its PerformanceMonitor on these
    /// settings. The settings hold no profile data of their own: each monitor keeps its section
    /// totals and starts empty, so there is nothing left from an earlier run to clear.
    /// </summary>
    public void ResetProfileData()
    {
    }
}
