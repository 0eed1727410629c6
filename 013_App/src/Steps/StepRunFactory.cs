/*
 * Pools PooledStepRun objects in a singly linked free list through nextPooled. Acquire pops one or
 * builds a new one and then initializes it; Release resets a run and pushes it back. Rent only
 * forwards to Acquire.
 */
namespace Steps;

internal class StepRunFactory
{
	private readonly AgentStatistics.CalendarCore calendar;

	private PooledStepRun pool;

	public StepRunFactory(AgentStatistics.CalendarCore calendar)
	{
		this.calendar = calendar;
	}

	public PooledStepRun Acquire(SetNodeInstance instance, App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity element, Constraints.ConstraintManager connector)
	{
		PooledStepRun run;
		if (pool == null)
		{
			run = new PooledStepRun(calendar);
		}
		else
		{
			run = pool;
			pool = run.NextPooled();
			// Unlinks the popped object so it holds no reference into the pool while in use.
			run.SetNextPooled(null);
		}
		run.Initialize(instance, token, element, connector);
		return run;
	}

	public PooledStepRun Rent(SetNodeInstance instance, App.Tokens.TokenRunSpace token, App.Containers.TravelingEntity element, Constraints.ConstraintManager connector) => Acquire(instance, token, element, connector);

	public void Release(PooledStepRun run)
	{
		run.Reset();
		run.SetNextPooled(pool);
		pool = run;
	}
}
