/*
 * Immutable route choice for a RouteSelector, wrapping either one task or one loopback branch,
 * never both, together with the source tasks that lead into it. Its weight comes from the task's
 * probability or from the loopback's evaluated probability, and the identity checks compare
 * references.
 */
namespace AddInLoader;

internal readonly struct RouteEntry
{
    private readonly StepDefinitions.Entity2 task;

    /// <summary>
    /// Left at its default, so task and loopback are both null and IsEmpty is true.
    /// </summary>
    private static readonly RouteEntry empty;

    private readonly global::Resources.ReadOnlyList<StepDefinitions.Entity2> sourceTasks;

    private readonly LoopbackBranch loopback;

    public RouteEntry(StepDefinitions.Entity2 routeTask)
    {
        task = routeTask;
        loopback = null;
        // A null task leaves sourceTasks null as well.
        sourceTasks = routeTask?.g();
    }

    public RouteEntry(LoopbackBranch routeLoopback)
    {
        task = null;
        loopback = routeLoopback;
        sourceTasks = routeLoopback?.FromTasks();
    }

    public global::Resources.ReadOnlyList<StepDefinitions.Entity2> SourceTasks()
    {
        return sourceTasks;
    }

    public bool WrapsTask(StepDefinitions.Entity2 other)
    {
        return (object)task == (object)other;
    }

    public bool WrapsLoopback(LoopbackBranch other)
    {
        return (object)loopback == (object)other;
    }

    public bool IsEmpty()
    {
        if (task == null)
        {
            return loopback == null;
        }
        return false;
    }

    public double Weight()
    {
        if (task != null)
        {
            return task.GetProbability();
        }
        if (loopback != null)
        {
            return loopback.EvaluateProbability();
        }
        // An empty entry has no weight and yields NaN.
        return double.NaN;
    }

    public string Description()
    {
        if (task != null)
        {
            var taskExecution = task.A();
            return string.Format(AddInContexts.ResourceStrings.aVn(), task.c(), taskExecution.GetTaskSequence().HierarchicalName, taskExecution.GetLabel());
        }
        if (loopback != null)
        {
            var loopbackExecution = loopback.Owner();
            return string.Format(AddInContexts.ResourceStrings.aVO(), loopback.Name(), loopbackExecution.GetTaskSequence().HierarchicalName, loopbackExecution.GetLabel());
        }
        return null;
    }

    public static RouteEntry Empty()
    {
        return empty;
    }
}
