/*
 * Carries a task's previous and new state, both fixed at construction, to state-change handlers;
 * TaskSequenceExecution reads the pair to adjust its counters and to open or close task log
 * records.
 */
namespace StepDefinitions
{
	internal class TaskStateChangedEventArgs : System.EventArgs
	{
		private readonly Dorvetec.Engine.TaskSequences.TaskState fromState;
		private readonly Dorvetec.Engine.TaskSequences.TaskState toState;


		public TaskStateChangedEventArgs(Dorvetec.Engine.TaskSequences.TaskState fromState, Dorvetec.Engine.TaskSequences.TaskState toState)
		{
			this.fromState = fromState;
			this.toState = toState;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.Engine.TaskSequences.TaskState GetFromState()
		{
			return this.fromState;
		}


		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.Engine.TaskSequences.TaskState GetToState()
		{
			return this.toState;
		}
	}
}
