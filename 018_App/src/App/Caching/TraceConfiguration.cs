namespace App.Caching
{
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Sends the trace written by a replication runner node to its console, once.
    /// </summary>
    internal static class TraceConfiguration
    {
        public static void Register()
        {
            if (!Trace.Listeners.OfType<ConsoleTraceListener>().Any())
            {
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
        }
    }
}
