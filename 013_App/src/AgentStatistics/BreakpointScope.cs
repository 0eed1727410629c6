/*
 * Two breakpoint scopes; a default BreakpointScope value is Model.
 */
namespace AgentStatistics
{
	enum BreakpointScope
	{
		Model = 0,
		Element = 1
	}
}
