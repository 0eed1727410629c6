/*
 * Models one loopback branch of a task sequence execution. Initialize finds the from-tasks and
 * to-tasks by sequence number or by task id, and subscribes to state changes of the from-tasks
 * only. When a from-task reaches Finished or Cancelled, ProcessBranch checks whether the whole
 * from group is done. It then either evaluates the stored condition or asks the owner's shared
 * RouteSelector which route won. If this branch wins, RestartToTasks restarts the to-tasks and
 * releases the owner's wait, and Reset returns the object to its constructed state so Initialize
 * can run again.
 */
using System;

namespace AddInLoader;

internal class LoopbackBranch
{
    /// <summary>
    /// The execution whose task view, messages and trace settings every member goes through; it is
    /// set once in the constructor.
    /// </summary>
    private readonly StepDefinitions.TaskSequenceExecution owner;

    /// <summary>
    /// Stays -1 until Initialize reads an id. Only the id path fills this and toTaskId; the
    /// sequence-number path fills the two SequenceNumber fields instead.
    /// </summary>
    private int fromTaskId = -1;

    private string name;

    private Dorvetec.DorvetecEnums.LoopbackBranchType branchType;

    private int toTaskId = -1;

    /// <summary>
    /// Cached by GetRouteSelector for probabilistic branches and dropped by Reset.
    /// </summary>
    private RouteSelector routeSelector;

    /// <summary>
    /// Kept unevaluated and evaluated afresh, with Ordinal as the index, each time the branch is
    /// processed or its probability is requested.
    /// </summary>
    private App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> conditionOrProbability;

    private StepDefinitions.SequenceNumber fromSequenceNumber = StepDefinitions.SequenceNumber.Unset();

    private StepDefinitions.SequenceNumber toSequenceNumber = StepDefinitions.SequenceNumber.Unset();

    /// <summary>
    /// The index Initialize was called with, reused later as the evaluation index for the condition
    /// or probability.
    /// </summary>
    private int ordinal = -1;

    private readonly System.Collections.Generic.List<StepDefinitions.Entity2> fromTasks = new System.Collections.Generic.List<StepDefinitions.Entity2>();

    private readonly System.Collections.Generic.List<StepDefinitions.Entity2> toTasks = new System.Collections.Generic.List<StepDefinitions.Entity2>();

    private readonly global::Resources.ReadOnlyList<StepDefinitions.Entity2> fromTasksView;

    private readonly global::Resources.ReadOnlyList<StepDefinitions.Entity2> toTasksView;

    private readonly EventHandler<StepDefinitions.TaskStateChangedEventArgs> taskStateChangedHandler;

    public LoopbackBranch(StepDefinitions.TaskSequenceExecution execution)
    {
        owner = execution;
        // The delegate is created once and kept, so the instance handed to each from-task in
        // Initialize is the same one Reset removes.
        taskStateChangedHandler = OnTaskStateChanged;
        // The views wrap the same list objects for the life of the branch, so FromTasks and
        // ToTasks reflect later additions and clears.
        fromTasksView = global::Resources.ItemSetFactory.A(fromTasks);
        toTasksView = global::Resources.ItemSetFactory.A(toTasks);
    }

    /// <summary>
    /// Needs the owner's task view to be filled, since it looks tasks up by key or number. It
    /// appends to the lists without clearing them, so Reset must come between two calls.
    /// </summary>
    internal void Initialize(global::App.Bindings.ResolvedSlot<App.Properties.NumericProperty> loopbackFromTaskIDNumberPropertyInstance, global::App.Bindings.ResolvedSlot<App.Properties.NumericProperty> loopbackToTaskIDNumberPropertyInstance, global::App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> loopbackFromTaskSequenceNumberPropertyInstance, global::App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> loopbackToTaskSequenceNumberPropertyInstance, global::App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> loopbackBranchTypePropertyInstance, global::App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> loopbackConditionOrProbabilityPropertyInstance, int index)
    {
        using App.Tables.ElementRunSpaceProxy runSpace = Owner().GetTaskSequence().GetRunSpaceContext().GetRunSpacePool().A(Owner().GetOwnerObject(), (App.Elements.ElementRunSpace)null, Owner().GetTaskSequence().ParentObjectRunSpace2, (App.Definitions.RefSetCache)null);
        // The run space proxy created above lives until the method returns; each property below is
        // evaluated in it for row index.
        Dorvetec.DorvetecEnums.TaskPrecedenceMethod precedenceMethod = Owner().GetPrecedenceMethod();
        if (precedenceMethod == Dorvetec.DorvetecEnums.TaskPrecedenceMethod.SequenceNumberMethod)
        {
            // Both numbers are optional. When either is missing, no tasks, numbers or name are set
            // on this path, but branch type, condition and ordinal still are.
            StepDefinitions.SequenceNumber? fromNumber = loopbackFromTaskSequenceNumberPropertyInstance.EvaluateOptional(runSpace, runSpace.ParentRunSpace, index);
            StepDefinitions.SequenceNumber? toNumber = loopbackToTaskSequenceNumberPropertyInstance.EvaluateOptional(runSpace, runSpace.ParentRunSpace, index);
            if (fromNumber.HasValue && toNumber.HasValue)
            {
                SetFromSequenceNumber(fromNumber.Value);
                SetToSequenceNumber(toNumber.Value);
                int fromIndex = Owner().FindTaskIndexByKey(FromSequenceNumber());
                if (fromIndex > -1)
                {
                    // Starting at the found index, the loop walks forward while the next task in
                    // the view has the same b() value, stopping at the last index below
                    // GetTaskCursor(). For example, if the lookup returns 3 and indexes 4 and 5
                    // share its b() value but 6 does not, tasks 3, 4 and 5 become from-tasks.
                    while (fromIndex > -1)
                    {
                        StepDefinitions.Entity2 task = Owner().GetTaskView()[fromIndex];
                        fromTasks.Add(task);
                        // Only from-tasks get the handler, so a state change on a to-task never
                        // triggers ProcessBranch.
                        task.A(taskStateChangedHandler);
                        fromIndex = (fromIndex < Owner().GetTaskCursor() - 1 && Owner().GetTaskView()[fromIndex + 1].b().Equals(task.b())) ? (fromIndex + 1) : (-1);
                    }
                }
                else
                {
                    // A missing from-task is reported and the method carries on, so the branch can
                    // end with an empty from list, which HasFromAndToTasks and
                    // AreFromTasksComplete treat as not ready.
                    Owner().ReportMessage(string.Format(AddInContexts.ResourceStrings.my(), FromSequenceNumber().ToString(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel()));
                }
                int toIndex = Owner().FindTaskIndexByKey(ToSequenceNumber());
                if (toIndex > -1)
                {
                    // Same forward walk as for the from-tasks, but no handler is attached.
                    while (toIndex > -1)
                    {
                        StepDefinitions.Entity2 task = Owner().GetTaskView()[toIndex];
                        toTasks.Add(task);
                        toIndex = (toIndex < Owner().GetTaskCursor() - 1 && Owner().GetTaskView()[toIndex + 1].b().Equals(task.b())) ? (toIndex + 1) : (-1);
                    }
                }
                else
                {
                    Owner().ReportMessage(string.Format(AddInContexts.ResourceStrings.mx(), ToSequenceNumber().ToString(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel()));
                }
                // The name is set only when both numbers exist and is formatted from their text
                // forms.
                SetName(string.Format(AddInContexts.ResourceStrings.aVm(), FromSequenceNumber().ToString(), ToSequenceNumber().ToString()));
            }
        }
        else if ((int)precedenceMethod == 1 || (int)precedenceMethod == 2)
        {
            // Reached for the two other precedence values, compared as 1 and 2. The evaluated
            // value is unboxed as a double and then truncated toward zero, so 4.7 becomes task id
            // 4; a boxed value of any other type makes the unbox throw.
            SetFromTaskId((int)(double)loopbackFromTaskIDNumberPropertyInstance.Evaluate(runSpace, runSpace.ParentRunSpace, index));
            SetToTaskId((int)(double)loopbackToTaskIDNumberPropertyInstance.Evaluate(runSpace, runSpace.ParentRunSpace, index));
            // Because && binds tighter than ||, the lookups run when both ids are positive, or
            // otherwise when B() of the first task in the view is 0. The first element is read
            // only in that second case, so the view must not be empty there.
            if (FromTaskId() > 0 && ToTaskId() > 0 || Owner().GetTaskView()[0].B() == 0)
            {
                int fromIndex = Owner().FindTaskIndexByNumber(FromTaskId());
                if (fromIndex > -1)
                {
                    while (fromIndex > -1)
                    {
                        StepDefinitions.Entity2 task = Owner().GetTaskView()[fromIndex];
                        fromTasks.Add(task);
                        task.A(taskStateChangedHandler);
                        // This path groups neighbouring tasks by B() rather than b().
                        fromIndex = (fromIndex < Owner().GetTaskCursor() - 1 && Owner().GetTaskView()[fromIndex + 1].B() == task.B()) ? (fromIndex + 1) : (-1);
                    }
                }
                else
                {
                    Owner().ReportMessage(string.Format(AddInContexts.ResourceStrings.mY(), FromTaskId().ToString(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel()));
                }
                int toIndex = Owner().FindTaskIndexByNumber(ToTaskId());
                if (toIndex > -1)
                {
                    while (toIndex > -1)
                    {
                        StepDefinitions.Entity2 task = Owner().GetTaskView()[toIndex];
                        toTasks.Add(task);
                        toIndex = (toIndex < Owner().GetTaskCursor() - 1 && Owner().GetTaskView()[toIndex + 1].B() == task.B()) ? (toIndex + 1) : (-1);
                    }
                }
                else
                {
                    Owner().ReportMessage(string.Format(AddInContexts.ResourceStrings.mX(), ToTaskId().ToString(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel()));
                }
                SetName(string.Format(AddInContexts.ResourceStrings.aVM(), FromTaskId().ToString(), ToTaskId().ToString()));
            }
        }
        // These last three steps run on every path, even when no tasks were found.
        SetBranchType((Dorvetec.DorvetecEnums.LoopbackBranchType)loopbackBranchTypePropertyInstance.EvaluateEnum(runSpace, runSpace.ParentRunSpace, index));
        conditionOrProbability = loopbackConditionOrProbabilityPropertyInstance;
        SetOrdinal(index);
    }

    public StepDefinitions.TaskSequenceExecution Owner()
    {
        return owner;
    }

    public int FromTaskId()
    {
        return fromTaskId;
    }

    private void SetFromTaskId(int value)
    {
        fromTaskId = value;
    }

    public int ToTaskId()
    {
        return toTaskId;
    }

    private void SetToTaskId(int value)
    {
        toTaskId = value;
    }

    public StepDefinitions.SequenceNumber FromSequenceNumber()
    {
        return fromSequenceNumber;
    }

    private void SetFromSequenceNumber(StepDefinitions.SequenceNumber value)
    {
        fromSequenceNumber = value;
    }

    public StepDefinitions.SequenceNumber ToSequenceNumber()
    {
        return toSequenceNumber;
    }

    private void SetToSequenceNumber(StepDefinitions.SequenceNumber value)
    {
        toSequenceNumber = value;
    }

    public string Name()
    {
        return name;
    }

    private void SetName(string value)
    {
        name = value;
    }

    public Dorvetec.DorvetecEnums.LoopbackBranchType BranchType()
    {
        return branchType;
    }

    private void SetBranchType(Dorvetec.DorvetecEnums.LoopbackBranchType value)
    {
        branchType = value;
    }

    /// <summary>
    /// True only when both lists hold at least one task.
    /// </summary>
    public bool HasFromAndToTasks()
    {
        if (fromTasks.Count > 0)
        {
            return toTasks.Count > 0;
        }
        return false;
    }

    /// <summary>
    /// Returns null for non-probabilistic branches. The owner's lookup is repeated on each call
    /// until it yields a selector, and after that the cached one is reused.
    /// </summary>
    private RouteSelector GetRouteSelector()
    {
        if (BranchType() != Dorvetec.DorvetecEnums.LoopbackBranchType.Probabilistic)
        {
            return null;
        }
        if (routeSelector == null)
        {
            routeSelector = Owner().FindLoopbackLink(this);
        }
        return routeSelector;
    }

    internal double EvaluateProbability()
    {
        // NaN signals that a non-probabilistic branch has no probability.
        if (BranchType() != Dorvetec.DorvetecEnums.LoopbackBranchType.Probabilistic)
        {
            return double.NaN;
        }
        using App.Tables.ElementRunSpaceProxy runSpace = Owner().GetTaskSequence().GetRunSpaceContext().GetRunSpacePool().A(Owner().GetOwnerObject(), (App.Elements.ElementRunSpace)null, Owner().GetTaskSequence().ParentObjectRunSpace2, (App.Definitions.RefSetCache)null);
        double num = (double)conditionOrProbability.Evaluate(runSpace, Owner().GetTaskSequence().ParentObjectRunSpace2, Ordinal());
        if (Owner().GetTaskSequence().TraceFlag)
        {
            string text = string.Format(AddInContexts.ResourceStrings.aVl(), num.ToString(), Name(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel());
            Owner().GetTaskSequence().traceMethod(Owner().GetToken(), App.Diagnostics.ExperimentPhase.Member0, text);
        }
        // Values outside 0 to 1 are reported but still returned, so 1.2 reaches the route selector
        // unchanged. The report goes to the token when one exists, otherwise to the task sequence.
        if (num < 0.0 || num > 1.0)
        {
            AutoCompleteProviders.IRunSpaceContext obj = Owner().GetToken();
            string text2 = string.Format(AddInContexts.ResourceStrings.mw(), num.ToString(), Name(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel());
            App.Bindings.ErrorReporter.Report(object.ReferenceEquals(obj, null) ? Owner().GetTaskSequence() : obj, text2);
        }
        return num;
    }

    public int Ordinal()
    {
        return ordinal;
    }

    private void SetOrdinal(int value)
    {
        ordinal = value;
    }

    public global::Resources.ReadOnlyList<StepDefinitions.Entity2> FromTasks()
    {
        return fromTasksView;
    }

    public global::Resources.ReadOnlyList<StepDefinitions.Entity2> ToTasks()
    {
        return toTasksView;
    }

    private void OnTaskStateChanged(object sender, StepDefinitions.TaskStateChangedEventArgs e)
    {
        // Finished and Cancelled fall through to ProcessBranch. NotReady only clears any cached
        // route choice, so the next SelectRoute draws again, and every other state is ignored.
        switch (e.GetToState())
        {
            case Dorvetec.Engine.TaskSequences.TaskState.Finished:
            case Dorvetec.Engine.TaskSequences.TaskState.Cancelled:
                break;
            case Dorvetec.Engine.TaskSequences.TaskState.NotReady:
                // Uses the field rather than GetRouteSelector, so nothing happens if no selector
                // has been looked up yet.
                routeSelector?.ClearSelection();
                return;
            default:
                return;
        }
        ProcessBranch();
    }

    private bool AreFromTasksComplete(out bool allCancelled)
    {
        // With no from-tasks the result is false and allCancelled stays false.
        allCancelled = false;
        if (fromTasks.Count == 0)
        {
            return false;
        }
        allCancelled = true;
        bool allComplete = true;
        foreach (StepDefinitions.Entity2 task in fromTasks)
        {
            // A task counts as complete when a() is Finished or Cancelled. For example, Finished
            // plus Cancelled gives true with allCancelled false, while two Cancelled tasks give
            // true with allCancelled true.
            if (task.a() != Dorvetec.Engine.TaskSequences.TaskState.Finished && task.a() != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
            {
                allComplete = false;
            }
            if (task.a() != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
            {
                allCancelled = false;
            }
        }
        return allComplete;
    }

    internal void ProcessBranch()
    {
        // The branch fires only once all from-tasks are done and at least one finished rather than
        // being cancelled, so an all-cancelled group never loops back.
        if (AreFromTasksComplete(out var allCancelled) && !allCancelled)
        {
            switch (BranchType())
            {
            case Dorvetec.DorvetecEnums.LoopbackBranchType.Conditional:
            {
                if (Owner().GetTaskSequence().TraceFlag)
                {
                    var text = string.Format(AddInContexts.ResourceStrings.aVi(), Name(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel());
                    Owner().GetTaskSequence().traceMethod(Owner().GetToken(), App.Diagnostics.ExperimentPhase.Member0, text);
                }
                using (App.Tables.ElementRunSpaceProxy runSpace = Owner().GetTaskSequence().GetRunSpaceContext().GetRunSpacePool().A(Owner().GetOwnerObject(), (App.Elements.ElementRunSpace)null, Owner().GetTaskSequence().ParentObjectRunSpace2, (App.Definitions.RefSetCache)null))
                {
                    // Any positive value counts as true: 0.5 restarts the to-tasks, while 0 or a
                    // negative value does not.
                    double num = (double)conditionOrProbability.Evaluate(runSpace, Owner().GetTaskSequence().ParentObjectRunSpace2, Ordinal());
                    if (Owner().GetTaskSequence().TraceFlag)
                    {
                        var text2 = string.Format(AddInContexts.ResourceStrings.aVL(), num > 0.0 ? "True" : "False", Name(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel());
                        Owner().GetTaskSequence().traceMethod(Owner().GetToken(), App.Diagnostics.ExperimentPhase.Member0, text2);
                    }
                    if (num > 0.0)
                    {
                        RestartToTasks();
                    }
                }
                break;
            }
            case Dorvetec.DorvetecEnums.LoopbackBranchType.Probabilistic:
                // The selector keeps its choice until it is cleared, so every loopback and task
                // sharing it sees the same draw. This branch restarts its to-tasks only if the
                // chosen route wraps this very object.
                if (GetRouteSelector().SelectRoute().WrapsLoopback(this))
                {
                    RestartToTasks();
                }
                break;
            }
        }
    }

    private void RestartToTasks()
    {
        // Every to-task must already be Finished or Cancelled. The first one that is not stops the
        // loop through the exception: earlier tasks in the list have already been restarted, later
        // ones are skipped, and the message names the offending task by its c() value.
        try
        {
            foreach (StepDefinitions.Entity2 task in toTasks)
            {
                if (task.a() != Dorvetec.Engine.TaskSequences.TaskState.Finished && task.a() != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
                {
                    throw new StepDefinitions.TaskOrderException(task);
                }
                task.Restart(true);
            }
        }
        catch (StepDefinitions.TaskOrderException ex)
        {
            Owner().ReportMessage(string.Format(AddInContexts.ResourceStrings.mZ(), ex.GetTask().c(), Name(), Owner().GetTaskSequence().HierarchicalName, Owner().GetLabel()));
        }
        // Runs whether or not a restart failed, so the owner's wait is released in both cases.
        Owner().ReleaseWait();
    }

    internal void Reset()
    {
        // Every field goes back to its constructor value, so the next Initialize starts from unset
        // ids, unset sequence numbers and empty lists.
        SetFromTaskId(-1);
        SetToTaskId(-1);
        SetFromSequenceNumber(StepDefinitions.SequenceNumber.Unset());
        SetToSequenceNumber(StepDefinitions.SequenceNumber.Unset());
        SetName(null);
        routeSelector = null;
        // The from-tasks are unsubscribed before they are removed from the lists. The lists are
        // cleared in place, so the read-only views stay valid.
        conditionOrProbability = global::App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
        SetOrdinal(-1);
        foreach (StepDefinitions.Entity2 task in fromTasks)
        {
            task.RemoveStateChangedHandler(taskStateChangedHandler);
        }
        fromTasks.Clear();
        toTasks.Clear();
    }
}
