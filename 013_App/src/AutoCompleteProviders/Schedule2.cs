using App.Experimentation;

namespace AutoCompleteProviders
{
	/// <summary>
	/// The run-time form of a work schedule that expressions pass around. Two values name the
	/// same schedule when their Target is the same work schedule.
	/// </summary>
	internal class Schedule2
	{
		private readonly WorkSchedule target;

		public Schedule2(WorkSchedule target)
		{
			this.target = target;
		}

		public WorkSchedule Target() => target;

		public string Name() => target?.Name;
	}
}
