/*
 * Pairs an IBreakpointable target with the Breakpoint bound to it. Both are set once by the
 * constructor through private setters and afterwards are only read through GetDefinition and
 * GetProvider.
 */
using ValueProviders;

namespace AgentStatistics {
    internal class BindingPair {
        private IBreakpointable breakpointable;
        private Breakpoint breakpoint;

        public BindingPair(IBreakpointable target, Breakpoint provider) {
            SetDefinition(target);
            SetProvider(provider);
        }

        public IBreakpointable GetDefinition() {
            return breakpointable;
        }

        private void SetDefinition(IBreakpointable target) {
            breakpointable = target;
        }

        public Breakpoint GetProvider() {
            return breakpoint;
        }

        private void SetProvider(Breakpoint provider) {
            breakpoint = provider;
        }
    }
}
