/*
 * Enumerates the breakpoint kinds; Normal is 0, so a default BreakpointKind is Normal.
 */
namespace AgentStatistics
{
	enum BreakpointKind
	{
		Normal = 0,
		Conditional = 1,
		Temporary = 2,
		WhenRateZero = 3,
		Always = 4,
	}
}
