namespace Containers
{
	/// <summary>
	/// When a waiting token moves on: at the first of its events (the default) or only once
	/// every event it waits for has occurred.
	/// </summary>
	enum WaitTokenWaitAction
	{
		AnyEventOccurs = 0,
		AllEventsOccur = 1
	}
}
