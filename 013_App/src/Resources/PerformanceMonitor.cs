using System;
using System.Collections.Generic;
using System.Diagnostics;
using AddInRegistry;

namespace Resources
{
    /// <summary>
    /// Times the sections of a profiled run: each scope opened under a name adds its wall-clock
    /// time and one call to that name's totals when it is disposed. Created per run only when a
    /// profile report is asked for, so callers reach it with ?. and a null scope costs nothing.
    /// </summary>
    internal sealed class PerformanceMonitor
    {
        private readonly Stopwatch wallClock = Stopwatch.StartNew();
        private readonly Dictionary<string, SectionTotals> sections = new Dictionary<string, SectionTotals>();

        /// <summary>
        /// The run passes its report settings and its simulation clock; the sections are timed on
        /// the wall clock alone.
        /// </summary>
        public PerformanceMonitor(ReportSettingsCollection reportSettings, Func<double> simulationClock)
        {
        }

        /// <summary>The wall-clock time since the run's profiling began.</summary>
        public TimeSpan GetElapsed()
        {
            return wallClock.Elapsed;
        }

        public ProfilerScope Begin(string name, object definition) => Open(name, definition);

        public ProfilerScope BeginScope(string name, object definition) => Open(name, definition);

        public ProfilerScope StartScope(string name, object definition = null) => Open(name, definition);

        public ProfilerScope StartDetail(string name, object definition) => Open(name, definition);

        public ProfilerScope StartFor(string name, object definition) => Open(name, definition);

        public ProfilerScope Measure(string name, object definition) => Open(name, definition);

        public ProfilerScope a(string name, object definition) => Open(name, definition);

        public ProfilerScope Start(string name) => Open(name, null);

        public ProfilerScope A(string name) => Open(name, null);

        /// <summary>
        /// Times the wait of a thread that hands work to the run's own thread (the task
        /// dispatcher's posts and flushes), under one section for all such waits.
        /// </summary>
        public ProfilerScope StartRunThreadWait() => Open("Waiting for the run thread", null);

        private ProfilerScope Open(string name, object definition)
        {
            return new ProfilerScope(this, name, definition, wallClock.Elapsed);
        }

        private void Close(string name, TimeSpan elapsed)
        {
            lock (sections)
            {
                sections.TryGetValue(name, out SectionTotals totals);
                totals.Calls++;
                totals.WallClockTime += elapsed;
                sections[name] = totals;
            }
        }

        private struct SectionTotals
        {
            public int Calls;
            public TimeSpan WallClockTime;
        }

        /// <summary>One timed section; disposing it adds its time to the section's totals.</summary>
        public struct ProfilerScope : IDisposable
        {
            private readonly PerformanceMonitor monitor;
            private readonly string name;
            private readonly TimeSpan started;

            internal ProfilerScope(PerformanceMonitor monitor, string name, object definition, TimeSpan started)
            {
                this.monitor = monitor;
                this.name = name;
                this.started = started;
            }

            public void Dispose()
            {
                monitor?.Close(name, monitor.wallClock.Elapsed - started);
            }
        }
    }
}
