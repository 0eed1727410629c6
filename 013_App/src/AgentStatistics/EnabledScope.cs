/*
 * Switches a Breakpoint off for the length of a using block; Dispose restores whatever Enabled
 * state it had before.
 */
using System;
using ValueProviders;

namespace AgentStatistics {
    internal sealed class EnabledScope : IDisposable {
        private Breakpoint breakpoint;

        public EnabledScope(Breakpoint target) {
            breakpoint = target;
            wasEnabled = breakpoint.Enabled;
            breakpoint.Enabled = false;
        }

        private bool wasEnabled;

        public void Dispose() {
            breakpoint.Enabled = wasEnabled;
        }
    }
}
