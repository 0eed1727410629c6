/*
 * Contract for objects that can hold a breakpoint: ClearBreakpoint returns a BindingPair that
 * RestoreBreakpoint takes back, so a cleared breakpoint can be put back later.
 */
using ValueProviders;
using AddInRegistry;

namespace AgentStatistics
{
	interface IBreakpointable
	{
		string GetBreakpointId();
		ExperimentRunner GetBreakpointState();

		Breakpoint Breakpoint { get; }

		void SetBreakpoint();
		BindingPair ClearBreakpoint();
		void RestoreBreakpoint(BindingPair previousBreakpoint);
		void OnBreakpointChanged();
	}
}
