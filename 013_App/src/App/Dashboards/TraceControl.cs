/*
 * Holds one process-wide flag, false until set, that the ribbon bindings check before writing
 * trace lines.
 */
namespace App.Dashboards
{
    internal static class TraceControl
    {
        private static bool _traceEnabled;

        public static bool GetTraceEnabled()
        {
            return _traceEnabled;
        }

        public static void SetTraceEnabled(bool value)
        {
            _traceEnabled = value;
        }
    }
}
