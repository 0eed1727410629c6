using App.Diagnostics;

namespace AddInRegistry;

/// <summary>
/// A message a replication's runner sends for the output window.
/// </summary>
internal class OutputWindowExportEvent : RunnerEvent
{
    private readonly string message;

    public OutputWindowExportEvent(string message)
    {
        this.message = message;
    }

    public string Message => message;
}
