/*
 * Keeps released TaskSequenceExecution objects in a singly linked free list threaded through each
 * object's nextInPool link: Rent reuses the most recently returned one or builds a new one and
 * always calls Initialize, and Return resets an object before pushing it.
 */
namespace StepDefinitions
{
	internal class TaskSequenceExecutionPool
	{
		private TaskSequenceExecution firstFree;


		public TaskSequenceExecutionPool()
		{
		}


		public TaskSequenceExecution Rent(App.Tokens.TokenRunSpace token, App.Storage.TaskSequenceRunSpace taskSequence, App.Facility.ObjectRunSpace ownerObject, int lastIndex)
		{
			TaskSequenceExecution execution;
			if (this.firstFree == null)
			{
				execution = new TaskSequenceExecution();
			}
			else
			{
				execution = this.firstFree;
				this.firstFree = execution.GetNextInPool();
				execution.SetNextInPool(null);
			}
			execution.Initialize(token, taskSequence, ownerObject, lastIndex);
			return execution;
		}


		/// <summary>
		/// Another name for Rent.
		/// </summary>
		public TaskSequenceExecution GetInfo(App.Tokens.TokenRunSpace token, App.Storage.TaskSequenceRunSpace taskSequence, App.Facility.ObjectRunSpace ownerObject, int lastIndex) => Rent(token, taskSequence, ownerObject, lastIndex);


		public void Return(TaskSequenceExecution execution)
		{
			execution.Reset();
			execution.SetNextInPool(this.firstFree);
			this.firstFree = execution;
		}
	}
}
