/*
 * Queue state that reports an item's time waiting and its index in the queue.
 */
namespace GalteZa
{
	public interface IQueueState : IState
	{
		double TimeWaiting(IExecutionContext item);
		int IndexOf(IExecutionContext item);
	}
}
