namespace AddInRegistry;

/// <summary>
/// The report settings a simulation model keeps for its runs; a run with a profile report passes
/// them to its PerformanceMonitor.
/// </summary>
internal class ReportSettingsCollection
{
}
