/*
 * Callback type: any void method that takes a single ScheduledItem fits it.
 */
namespace AgentStatistics
{
	delegate void BreakpointHandler(ScheduledItem p0);
}
