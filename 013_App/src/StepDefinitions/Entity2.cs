using System;
using System.Collections.Generic;

namespace StepDefinitions
{
    /// <summary>
    /// One task of a task sequence execution. A task waits (NotReady) until every immediate
    /// predecessor has finished or been cancelled, then its branch type decides whether it runs or
    /// is cancelled. Running, it executes its process with a token that carries the task as its
    /// entity, and finishes when that token completes. Every start gives the task a new execution
    /// id, so tokens and seizures of an earlier run no longer see it.
    /// </summary>
    internal class Entity2
    {
        private readonly TaskSequenceExecution owner;

        private readonly List<Entity2> predecessors = new List<Entity2>();

        private readonly List<Entity2> successors = new List<Entity2>();

        private readonly Resources.ReadOnlyList<Entity2> predecessorsView;

        private readonly Resources.ReadOnlyList<Entity2> successorsView;

        private readonly EventHandler<TaskStateChangedEventArgs> predecessorStateChangedHandler;

        private readonly EventHandler<AddInLoader.ElementEventArgs> tokenCompletedHandler;

        private EventHandler<TaskStateChangedEventArgs> stateChanged;

        private int idNumber = -1;

        private SequenceNumber sequenceNumber = SequenceNumber.Unset();

        private string name;

        private Dorvetec.DorvetecEnums.TaskBranchType branchType;

        private App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> conditionOrProbability;

        private App.Facility.ProcessFlow process;

        private int[] predecessorIds;

        private int[] successorIds;

        private Dorvetec.DorvetecEnums.TaskAutoCancelTrigger autoCancelTrigger;

        private int ordinal = -1;

        private Dorvetec.Engine.TaskSequences.TaskState state = Dorvetec.Engine.TaskSequences.TaskState.Inactive;

        private int executionId;

        private int constraintCount;

        private double timeStarted = double.NaN;

        private App.Tokens.TokenRunSpace primaryToken;

        private AddInLoader.RouteSelector routeSelector;

        public Entity2(TaskSequenceExecution execution)
        {
            owner = execution;
            predecessorsView = Resources.ItemSetFactory.A(predecessors);
            successorsView = Resources.ItemSetFactory.A(successors);
            predecessorStateChangedHandler = OnPredecessorStateChanged;
            tokenCompletedHandler = OnTokenCompleted;
        }

        /// <summary>
        /// Reads the task's row of the task table. The condition or probability is kept as a
        /// binding and evaluated each time the task is about to run.
        /// </summary>
        internal void Initialize(App.Bindings.ResolvedSlot<App.Properties.NumericProperty> taskIDNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Tables.SequenceNumberProperty> taskSequenceNumberPropertyInstance, App.Bindings.ResolvedSlot<App.Model.PropertyInstance> taskNamePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskBranchTypePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> taskConditionOrProbabilityPropertyInstance, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> taskProcessNamePropertyInstance, App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskImmediatePredecessorsPropertyInstance, App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> taskImmediateSuccessorsPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> taskAutoCancelTriggerPropertyInstance, int row)
        {
            using App.Tables.ElementRunSpaceProxy runSpace = OwnerRunSpace();
            // The numeric property evaluates to a double and the cast truncates it, as the
            // loopback IDs do.
            idNumber = taskIDNumberPropertyInstance.HasValue() ? (int)(double)taskIDNumberPropertyInstance.Evaluate(runSpace, runSpace.ParentRunSpace, row) : -1;
            sequenceNumber = taskSequenceNumberPropertyInstance.HasValue() ? taskSequenceNumberPropertyInstance.EvaluateOptional(runSpace, runSpace.ParentRunSpace, row) ?? SequenceNumber.Unset() : SequenceNumber.Unset();
            name = taskNamePropertyInstance.HasValue() ? taskNamePropertyInstance.Evaluate(runSpace, runSpace.ParentRunSpace, row).ToString() : null;
            branchType = (Dorvetec.DorvetecEnums.TaskBranchType)taskBranchTypePropertyInstance.EvaluateEnum(runSpace, runSpace.ParentRunSpace, row);
            conditionOrProbability = taskConditionOrProbabilityPropertyInstance;
            process = taskProcessNamePropertyInstance.HasValue() ? taskProcessNamePropertyInstance.ResolveElement(runSpace, runSpace.ParentRunSpace, row) as App.Facility.ProcessFlow : null;
            predecessorIds = EvaluateNumberList(taskImmediatePredecessorsPropertyInstance, runSpace, row);
            successorIds = EvaluateNumberList(taskImmediateSuccessorsPropertyInstance, runSpace, row);
            autoCancelTrigger = (Dorvetec.DorvetecEnums.TaskAutoCancelTrigger)taskAutoCancelTriggerPropertyInstance.EvaluateEnum(runSpace, runSpace.ParentRunSpace, row);
            ordinal = row;
            state = Dorvetec.Engine.TaskSequences.TaskState.NotReady;
        }

        /// <summary>
        /// A list of task numbers, written with commas, semicolons or spaces between them; null
        /// when the column is not given.
        /// </summary>
        private static int[] EvaluateNumberList(App.Bindings.ResolvedSlot<App.Experimentation.NumberListProperty> slot, App.Tables.ElementRunSpaceProxy runSpace, int row)
        {
            if (!slot.HasValue())
            {
                return null;
            }
            string text = slot.Evaluate(runSpace, runSpace.ParentRunSpace, row).ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return Array.Empty<int>();
            }
            List<int> numbers = new List<int>();
            foreach (string part in text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (double.TryParse(part, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                {
                    numbers.Add((int)number);
                }
            }
            return numbers.ToArray();
        }

        private App.Tables.ElementRunSpaceProxy OwnerRunSpace()
        {
            return owner.GetTaskSequence().GetRunSpaceContext().GetRunSpacePool().A(owner.GetOwnerObject(), (App.Elements.ElementRunSpace)null, owner.GetTaskSequence().ParentObjectRunSpace2, (App.Definitions.RefSetCache)null);
        }

        /// <summary>
        /// Detaches every handler and link; the task slot is then ready for the next execution.
        /// </summary>
        internal void Reset()
        {
            primaryToken?.RemoveCompletedHandler(tokenCompletedHandler);
            primaryToken = null;
            stateChanged = null;
            predecessors.Clear();
            successors.Clear();
            idNumber = -1;
            sequenceNumber = SequenceNumber.Unset();
            name = null;
            conditionOrProbability = App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
            process = null;
            predecessorIds = null;
            successorIds = null;
            ordinal = -1;
            state = Dorvetec.Engine.TaskSequences.TaskState.Inactive;
            timeStarted = double.NaN;
            constraintCount = 0;
            routeSelector = null;
            // The execution id is not reset: a stale token or seizure must never match a later
            // use of this slot.
            executionId++;
        }

        #region Identity

        /// <summary>
        /// The task sequence execution this task belongs to.
        /// </summary>
        public TaskSequenceExecution A() => owner;

        /// <summary>The task's execution, as the TaskInfo.AssociatedObject function reads it (then its associated object).</summary>
        public TaskSequenceExecution GetTaskSequenceExecution() => A();

        public int B() => idNumber;

        public int GetIdNumber() => idNumber;

        public SequenceNumber b() => sequenceNumber;

        public SequenceNumber GetSequenceNumber() => sequenceNumber;

        public string c() => name;

        public string GetName() => name;

        /// <summary>
        /// The id of the task's current run; it changes on every start.
        /// </summary>
        public int C() => executionId;

        public int GetVersion() => executionId;

        public int GetAnimationId() => executionId;

        public int GetVisitLevel() => executionId;

        public int GetStatisticsIndex() => executionId;

        public Dorvetec.DorvetecEnums.TaskBranchType GetBranchType() => branchType;

        public int[] GetPredecessorIds() => predecessorIds;

        public int[] GetSuccessorIds() => successorIds;

        public override string ToString() => name ?? idNumber.ToString();

        public static IComparer<Entity2> SequenceNumberComparer() => Comparer<Entity2>.Create((x, y) => x.GetSequenceNumber().CompareTo(y.GetSequenceNumber()));

        public static IComparer<Entity2> IdNumberComparer() => Comparer<Entity2>.Create((x, y) => x.GetIdNumber().CompareTo(y.GetIdNumber()));

        #endregion

        #region Run state

        public Dorvetec.Engine.TaskSequences.TaskState a() => state;

        public Dorvetec.Engine.TaskSequences.TaskState GetState() => state;

        /// <summary>
        /// The time the current run started, NaN before the first start.
        /// </summary>
        public double J() => timeStarted;

        public double GetTimeStarted() => timeStarted;

        /// <summary>
        /// The token running the task's process, null when none runs.
        /// </summary>
        public App.Tokens.TokenRunSpace GetPrimaryToken() => primaryToken;

        /// <summary>
        /// The resources the owner object holds for this run of the task.
        /// </summary>
        public List<Containers.ResourceSeizure> N()
        {
            List<Containers.ResourceSeizure> seizures = new List<Containers.ResourceSeizure>();
            App.Facility.ObjectRunSpace ownerObject = owner.GetOwnerObject();
            if (ownerObject?.SeizeRecordsView == null)
            {
                return seizures;
            }
            foreach (Containers.ResourceSeizure seizure in ownerObject.SeizeRecordsView)
            {
                if (ReferenceEquals(seizure.ValidEntity(), this))
                {
                    seizures.Add(seizure);
                }
            }
            return seizures;
        }

        public List<Containers.ResourceSeizure> GetSeizedResources() => N();

        public void A(EventHandler<TaskStateChangedEventArgs> handler)
        {
            stateChanged += handler;
        }

        public void AddStateChangedHandler(EventHandler<TaskStateChangedEventArgs> handler) => A(handler);

        public void RemoveStateChangedHandler(EventHandler<TaskStateChangedEventArgs> handler)
        {
            stateChanged -= handler;
        }

        private void SetState(Dorvetec.Engine.TaskSequences.TaskState value)
        {
            if (state == value)
            {
                return;
            }
            Dorvetec.Engine.TaskSequences.TaskState fromState = state;
            state = value;
            stateChanged?.Invoke(this, new TaskStateChangedEventArgs(fromState, value));
        }

        #endregion

        #region Links

        public Resources.ReadOnlyList<Entity2> GetPredecessors() => predecessorsView;

        /// <summary>
        /// The tasks whose completion releases this one; routes with the same sources share one
        /// draw.
        /// </summary>
        public Resources.ReadOnlyList<Entity2> g() => predecessorsView;

        public Resources.ReadOnlyList<Entity2> GetSuccessors() => successorsView;

        /// <summary>
        /// Links predecessor before this task, and records the reverse link on it.
        /// </summary>
        public void AddPredecessor(Entity2 predecessor)
        {
            predecessors.Add(predecessor);
            predecessor.successors.Add(this);
            predecessor.A(predecessorStateChangedHandler);
        }

        /// <summary>
        /// Links successor after this task, and records the reverse link on it.
        /// </summary>
        public void AddSuccessor(Entity2 successor)
        {
            successor.AddPredecessor(this);
        }

        /// <summary>
        /// Finished and Cancelled may release this task. NotReady clears the cached route choice so
        /// that the next pass draws again.
        /// </summary>
        private void OnPredecessorStateChanged(object sender, TaskStateChangedEventArgs e)
        {
            switch (e.GetToState())
            {
                case Dorvetec.Engine.TaskSequences.TaskState.Finished:
                case Dorvetec.Engine.TaskSequences.TaskState.Cancelled:
                    CheckPredecessors();
                    break;
                case Dorvetec.Engine.TaskSequences.TaskState.NotReady:
                    routeSelector?.ClearSelection();
                    break;
            }
        }

        /// <summary>
        /// Once every predecessor is finished or cancelled, the task is cancelled when all of them
        /// were cancelled and its trigger says so; otherwise it starts.
        /// </summary>
        private void CheckPredecessors()
        {
            if (state != Dorvetec.Engine.TaskSequences.TaskState.NotReady || predecessors.Count == 0)
            {
                return;
            }
            bool allCancelled = true;
            foreach (Entity2 predecessor in predecessors)
            {
                if (predecessor.state != Dorvetec.Engine.TaskSequences.TaskState.Finished && predecessor.state != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
                {
                    return;
                }
                if (predecessor.state != Dorvetec.Engine.TaskSequences.TaskState.Cancelled)
                {
                    allCancelled = false;
                }
            }
            if (allCancelled && autoCancelTrigger == Dorvetec.DorvetecEnums.TaskAutoCancelTrigger.AllImmediatePredecessorsCancelled)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Cancelled);
                return;
            }
            Start();
        }

        #endregion

        #region Execution

        /// <summary>
        /// Runs the task when its branch lets it, else cancels it. A task that runs gets a new
        /// execution id and starts its process; without a process it finishes at once.
        /// </summary>
        public void Start()
        {
            if (state == Dorvetec.Engine.TaskSequences.TaskState.Executing || state == Dorvetec.Engine.TaskSequences.TaskState.Suspended)
            {
                return;
            }
            if (!ShouldRun())
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Cancelled);
                return;
            }
            executionId++;
            timeStarted = owner.GetTaskSequence().GetTimeSource().d();
            SetState(Dorvetec.Engine.TaskSequences.TaskState.Executing);
            App.Tokens.TokenRunSpace token = process?.CreateToken(owner.GetToken(), process.PrimaryExitStep, owner.GetOwnerObject(), owner.GetOwnerObject(), this);
            if (token == null)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Finished);
                return;
            }
            primaryToken = token;
            token.AddCompletedHandler(tokenCompletedHandler);
            process.ExecuteToken(token);
        }

        /// <summary>
        /// Restarts a finished or cancelled task, as a loopback does: the task waits again, and
        /// runs at once when start is set.
        /// </summary>
        public void Restart(bool start)
        {
            executionId++;
            SetState(Dorvetec.Engine.TaskSequences.TaskState.NotReady);
            if (start)
            {
                Start();
            }
        }

        private void OnTokenCompleted(object sender, AddInLoader.ElementEventArgs e)
        {
            if (!ReferenceEquals(e.Token, primaryToken))
            {
                return;
            }
            primaryToken.RemoveCompletedHandler(tokenCompletedHandler);
            primaryToken = null;
            SetState(Dorvetec.Engine.TaskSequences.TaskState.Finished);
        }

        public void Suspend()
        {
            if (state == Dorvetec.Engine.TaskSequences.TaskState.Executing)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Suspended);
            }
        }

        public void Resume()
        {
            if (state == Dorvetec.Engine.TaskSequences.TaskState.Suspended)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Executing);
            }
        }

        /// <summary>
        /// The token running the task starts to wait on a constraint (an availability, a visit, a
        /// link): an executing task becomes Constrained until every such wait has ended.
        /// </summary>
        public void BeginConstraintWait()
        {
            constraintCount++;
            if (state == Dorvetec.Engine.TaskSequences.TaskState.Executing)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Constrained);
            }
        }

        /// <summary>
        /// One wait begun by BeginConstraintWait() has ended; after the last one a Constrained task executes again.
        /// </summary>
        public void EndConstraintWait()
        {
            if (constraintCount > 0)
            {
                constraintCount--;
            }
            if (constraintCount == 0 && state == Dorvetec.Engine.TaskSequences.TaskState.Constrained)
            {
                SetState(Dorvetec.Engine.TaskSequences.TaskState.Executing);
            }
        }

        public void Attach() => BeginConstraintWait();

        public void Detach() => EndConstraintWait();

        public void BeginVisit() => BeginConstraintWait();

        public void EndVisit() => EndConstraintWait();

        public void DefineDimensions() => BeginConstraintWait();

        public void LeaveBalk() => EndConstraintWait();

        /// <summary>
        /// Always runs; Conditional runs when the condition is strictly positive; Probabilistic
        /// runs when its route wins the draw shared with the tasks of the same sources;
        /// IndependentProbabilistic runs on its own draw against its probability.
        /// </summary>
        private bool ShouldRun()
        {
            switch (branchType)
            {
                case Dorvetec.DorvetecEnums.TaskBranchType.Conditional:
                {
                    using App.Tables.ElementRunSpaceProxy runSpace = OwnerRunSpace();
                    return (double)conditionOrProbability.Evaluate(runSpace, owner.GetTaskSequence().ParentObjectRunSpace2, ordinal) > 0.0;
                }
                case Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic:
                {
                    if (routeSelector == null)
                    {
                        routeSelector = owner.FindTaskLink(this);
                    }
                    return routeSelector == null || routeSelector.SelectRoute().WrapsTask(this);
                }
                case Dorvetec.DorvetecEnums.TaskBranchType.IndependentProbabilistic:
                {
                    double probability = GetProbability();
                    AddInRegistry.SimulationRun run = owner.GetTaskSequence().GetRunSpaceContext();
                    double draw = run.GetRandomStreams().A(owner.GetLastIndex()).A(0.0, 1.0, run.GetRandomnessDisabled());
                    return draw <= probability;
                }
                default:
                    return true;
            }
        }

        /// <summary>
        /// The task's probability, for the weighted draw; NaN when the branch type is not
        /// probabilistic.
        /// </summary>
        public double GetProbability()
        {
            if (branchType != Dorvetec.DorvetecEnums.TaskBranchType.Probabilistic && branchType != Dorvetec.DorvetecEnums.TaskBranchType.IndependentProbabilistic)
            {
                return double.NaN;
            }
            using App.Tables.ElementRunSpaceProxy runSpace = OwnerRunSpace();
            return (double)conditionOrProbability.Evaluate(runSpace, owner.GetTaskSequence().ParentObjectRunSpace2, ordinal);
        }

        #endregion
    }
    /// <summary>
    /// Thrown when a task is met in a state its sequence does not allow at that point (a loopback
    /// restarts only tasks that have finished or been cancelled); it carries the task.
    /// </summary>
    internal class TaskOrderException : Exception
    {
        private readonly Entity2 task;

        public TaskOrderException(Entity2 task)
        {
            this.task = task;
        }

        /// <summary>The task out of order.</summary>
        public Entity2 GetTask() => task;
    }
}
