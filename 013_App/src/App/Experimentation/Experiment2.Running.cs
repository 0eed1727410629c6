/*
 * Backs an experiment's scenario grid and runs its scenarios. Columns are counted in the same
 * fixed order everywhere: base descriptors, visible items of Bw(), tables, importers, responses,
 * then constraints, so constraint edits can be announced as column changes at the right index. A
 * run always starts with PrepareRun, which builds a dispatcher and an ExperimentRunContext and
 * subscribes either the full-run handlers or, when a scenario is given for input analysis, the
 * bootstrap handlers. It ends with FinishRun, which detaches the same set and clears the run
 * state. ExperimentRunContext sends replications to the dispatcher, queues their results in a
 * blocking collection for WaitForResults, and raises the events the experiment's handlers use to
 * update scenario status and progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using App.Facility;
using App.Properties;
using App.Model;
using App.Support2;
using App.Expressions3;
using App.Tables;
using App.Bindings;
using App.ResourceLocations;
using App.Diagnostics;
using App.Collections;
using ValueProviders;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using Engine;
using Containers;
using Resources;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Experimentation
{
    internal sealed partial class Experiment2 : PropertyGridContext, IBindingList, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IValueProvider2, IExperiment, IRunSetup, IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>, IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>, IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>, IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IUnitContext, IDisposable, ICollectionProvider, IEditableObject
    {
        /// <summary>
        /// Gives the column position of the first response column plus index, without the responses
        /// themselves. Example: 3 base descriptors, 2 visible items, 1 table and 0 importers with
        /// index 0 gives 6.
        /// </summary>
        private int CountEntries(int index)
        {
            index += baseDescriptors.Count;
            foreach (var control in Bw())
            {
                // Same visibility test GetItemProperties uses, so counted positions line up with
                // the columns it builds.
                if (IsVisibleControl(control))
                {
                    index++;
                }
            }

            index += EnumerateNodes().Count();
            index += EnumerateResponses().Count();
            return index;
        }
        /// <summary>
        /// Appends a constraint with the next free default name and announces its column. Example:
        /// with 2 constraints the new one sits at position 2, and GetDescriptorIndex(2) turns that
        /// into its column index.
        /// </summary>
        public ExperimentConstraint AddConstraint()
        {
            // Read before Add, since afterwards the count is one more than the new constraint's
            // position.
            var count = constraints.Count;
            var constraint = new ExperimentConstraint(NextConstraintName(), this);
            constraints.Add(constraint);
            // The descriptor-added notification carries the column index, not the position within
            // the constraints.
            this.A(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, GetDescriptorIndex(count), new ConstraintNameDescriptor(constraint)));
            return constraint;
        }
        /// <summary>
        /// index is a position within the constraints, not a column; the caller must give a
        /// position the constraints collection accepts for Insert.
        /// </summary>
        public void InsertConstraint(ExperimentConstraint constraint, int index)
        {
            constraints.Insert(index, constraint);
            this.A(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, GetDescriptorIndex(index), new ConstraintNameDescriptor(constraint)));
        }
        /// <summary>
        /// Starts at the current count plus one and steps up until the name is not taken. Example:
        /// with Constraint1 and Constraint3 present, count 2 makes Constraint3 first, which is
        /// taken, so Constraint4 is returned.
        /// </summary>
        private string NextConstraintName()
        {
            var count = constraints.Count;
            string constraintName;
            do
            {
                constraintName = string.Format("Constraint{0}", ++count);
            }
            while (((INamedDorvetecCollection<IExperimentConstraint>)((IExperiment)this).Constraints)[constraintName] != null);

            return constraintName;
        }
        /// <summary>
        /// Fills errMsg with the formatted resource message naming the clash; errMsg is left as it
        /// was when the name is free.
        /// </summary>
        internal bool IsConstraintNameFree(string name, ref string errMsg)
        {
            if (((INamedDorvetecCollection<IExperimentConstraint>)((IExperiment)this).Constraints)[name] != null)
            {
                errMsg = string.Format(ResourceStrings.nr(), name);
                return false;
            }

            return true;
        }
        /// <summary>
        /// The scenario columns, in the order the descriptor indexes above count them: the scenario's
        /// own, the visible controls, the tables, the importers, the responses and the constraints.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var descriptors = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in baseDescriptors)
            {
                descriptors.Add(descriptor);
            }
            foreach (var control in Bw())
            {
                if (IsVisibleControl(control))
                {
                    // Only items IsVisibleControl accepts become columns, matching the counts in
                    // GetDescriptorIndex and CountEntries.
                    descriptors.Add(global::App.Inventory.ExperimentControlDescriptor.CreateDescriptor(control));
                }
            }
            foreach (var table in EnumerateNodes())
            {
                descriptors.Add(new ExperimentTableBinding(table, null));
            }
            foreach (var importer in EnumerateResponses())
            {
                descriptors.Add(new ExperimentImporterBinding(importer, null));
            }
            foreach (var response in Responses())
            {
                descriptors.Add(new ResponseDescriptor(response));
            }
            // Constraints come last, which is why GetDescriptorIndex adds the response count
            // before a constraint's position.
            foreach (var constraint in constraints)
            {
                descriptors.Add(new ConstraintNameDescriptor(constraint));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// The list name is the experiment's Name; listAccessors is ignored.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors) => Name;

        /// <summary>
        /// Maps a position within the constraints to its column index by adding every column group
        /// that precedes constraints. Example: 3 base, 2 visible, 1 table, 1 importer, 4 responses
        /// and index 1 give 12. A new column group in GetItemProperties must be counted here too,
        /// or notifications point at the wrong column.
        /// </summary>
        private int GetDescriptorIndex(int index)
        {
            index += baseDescriptors.Count;
            foreach (var control in Bw())
            {
                if (IsVisibleControl(control))
                {
                    index++;
                }
            }

            index += EnumerateNodes().Count();
            index += EnumerateResponses().Count();
            // Unlike CountEntries, responses are counted too, since constraint columns follow
            // them.
            index += Responses().Count;
            return index;
        }
        /// <summary>
        /// Position of an item among the visible items of Bw(), or -1 when controlIndex is past the
        /// end or the item is not visible. ycl lets that one item count as visible for its own
        /// position, while earlier items still use the plain test. Example: visible, hidden,
        /// visible with controlIndex 2 gives 1.
        /// </summary>
        private int GetVisibleIndex(int controlIndex, PropertyDefinition ycl = null)
        {
            var visibleIndex = -1;
            if (controlIndex < Bw().Count)
            {
                var control = Bw()[controlIndex];
                if (IsVisibleControl(control) || object.ReferenceEquals(ycl, control))
                {
                    visibleIndex = 0;
                    for (var i = 0; i < controlIndex; i++)
                    {
                        control = Bw()[i];
                        if (IsVisibleControl(control))
                        {
                            visibleIndex++;
                        }
                    }
                }
            }

            return visibleIndex;
        }
        /// <summary>
        /// Turns a column property name back into an item. The name is cut at the last
        /// ControlSuffix, then at the last ExperimentImporterConfigurationKey. The cut name is
        /// looked up through Bw() and, when found, wrapped by WrapResponse; otherwise importers are
        /// matched by exact name and wrapped by WrapEntry. Null when nothing matches or the name is
        /// blank.
        /// </summary>
        public ExperimentControl FindControl(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return null;
            }

            var suffixIndex = propertyName.LastIndexOf(ControlSuffix);
            // Greater than zero, not zero or more: a name that starts with the suffix is left
            // whole, and Remove drops everything from the suffix onward.
            if (suffixIndex > 0)
            {
                propertyName = propertyName.Remove(suffixIndex);
            }

            suffixIndex = propertyName.LastIndexOf(ExperimentImporterConfigurationKey);
            if (suffixIndex > 0)
            {
                propertyName = propertyName.Remove(suffixIndex);
            }

            var control = Bw().A(propertyName, RuleOrigin.Cod);
            if (control != null)
            {
                return WrapResponse(control);
            }

            foreach (var importer in EnumerateResponses())
            {
                if (importer.Name == propertyName)
                {
                    return WrapEntry(importer);
                }
            }

            return null;
        }
        /// <summary>
        /// Same suffix stripping with ExperimentResponseKey, then the first response whose Name
        /// equals the rest exactly (ordinal, case-sensitive string equality).
        /// </summary>
        public ExperimentResponse FindResponse(string responseName)
        {
            if (string.IsNullOrWhiteSpace(responseName))
            {
                return null;
            }

            var suffixIndex = responseName.LastIndexOf(ExperimentResponseKey);
            if (suffixIndex > 0)
            {
                responseName = responseName.Remove(suffixIndex);
            }

            return responses.FirstOrDefault(response => response.Name == responseName);
        }
        /// <summary>
        /// Same pattern with ConstraintSuffix; a name beginning with the suffix is compared
        /// unchanged.
        /// </summary>
        public ExperimentConstraint FindConstraint(string constraintName)
        {
            if (string.IsNullOrWhiteSpace(constraintName))
            {
                return null;
            }

            var suffixIndex = constraintName.LastIndexOf(ConstraintSuffix);
            if (suffixIndex > 0)
            {
                constraintName = constraintName.Remove(suffixIndex);
            }

            return constraints.FirstOrDefault(constraint => constraint.Name == constraintName);
        }
        /// <summary>
        /// The single visibility test every column count and list in this class relies on; it is
        /// true exactly when o.c(Bw()) is.
        /// </summary>
        internal bool IsVisibleControl(PropertyDefinition o)
        {
            if (!o.c(Bw()))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the constraint's former position, or -1 when it is absent and nothing is raised.
        /// </summary>
        public int RemoveConstraint(ExperimentConstraint constraint)
        {
            var index = constraints.IndexOf(constraint);
            if (index >= 0)
            {
                // removedConstraint holds the constraint only while the deletion notification is
                // raised, and is null again afterwards.
                removedConstraint = constraint;
                constraints.RemoveAt(index);
                // GetDescriptorIndex does not read the constraints, so computing it after RemoveAt
                // still gives the column the constraint had.
                this.A(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, GetDescriptorIndex(index), new ConstraintNameDescriptor(constraint)));
                removedConstraint = null;
            }

            return index;
        }
        /// <summary>
        /// Hands out deferredRefresh, the same object QueueRefresh checks before queueing anything.
        /// </summary>
        public UpdateLock DisposeGuard() { return deferredRefresh; }
        /// <summary>
        /// Queues a scenario row for an ItemChanged refresh, possibly from another thread. Nothing
        /// is queued while deferredRefresh.A() or closeGuard.A() is true, or when the scenario is
        /// not in BX(). On the scenario's own synchronization context the refresh throttle is asked
        /// for a refresh. From elsewhere a post is made only by the call that found the queue
        /// empty. With no synchronization context the row just waits in the queue for the next
        /// FlushPending.
        /// </summary>
        internal void QueueRefresh(ExperimentScenario runner)
        {
            if (deferredRefresh.A())
            {
                return;
            }

            if (closeGuard.A())
            {
                return;
            }

            if (!BX().Contains(runner))
            {
                return;
            }

            var isFirst = false;
            // activeRows is shared with FlushPending, which may run on another thread, so both
            // touch it only under lockObject.
            lock (lockObject)
            {
                // Decided under the same lock as the Add, so exactly one caller sees the empty
                // queue and becomes the one that posts.
                isFirst = activeRows.Count == 0;
                activeRows.Add(runner);
            }

            if (object.ReferenceEquals(runner.GetSynchronizationContext(), SynchronizationContext.Current))
            {
                refreshThrottle.Request();
                return;
            }

            if (runner.GetSynchronizationContext() != null)
            {
                // Later callers from other contexts add rows without posting again until
                // FlushPending has emptied the queue.
                if (isFirst)
                {
                    runner.GetSynchronizationContext().Post(OnSourceChanged, null);
                }
            }
        }
        /// <summary>
        /// Raises a refresh for each queued row and then empties the queue, all under the lock, so
        /// QueueRefresh callers wait until the pass ends.
        /// </summary>
        private void FlushPending()
        {
            lock (lockObject)
            {
                foreach (var scenario in activeRows)
                {
                    RefreshRow(scenario);
                }

                activeRows.Clear();
            }
        }
        /// <summary>
        /// The row index is the scenario's position in BX(); a scenario no longer there (-1) raises
        /// nothing.
        /// </summary>
        private void RefreshRow(ExperimentScenario runner)
        {
            var index = BX().IndexOf(runner);
            if (index != -1)
            {
                this.A(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
                Model2.GetValidationErrors().A(runner, true, true);
            }
        }
        /// <summary>
        /// Blank names get the NT message; a taken name gets the nu message formatted with the
        /// existing scenario's Name. errMsg is set only on failure.
        /// </summary>
        internal bool IsScenarioNameFree(string newName, ref string errMsg)
        {
            if (string.IsNullOrWhiteSpace(newName))
            {
                errMsg = ResourceStrings.NT();
                return false;
            }

            var existing = ((INamedDorvetecCollection<IScenario>)((IExperiment)this).Scenarios)[newName];
            if (existing != null)
            {
                errMsg = string.Format(ResourceStrings.nu(), existing.Name);
                return false;
            }

            return true;
        }
        /// <summary>
        /// A missing Model2.Model does not block a run; only a present model whose Bt() is false
        /// does.
        /// </summary>
        public bool CanRun()
        {
            return Model2.IsEnabled() && Model2.GetValidationErrors().Count == 0 && (Model2.Model == null || Model2.Model.Bt());
        }
        /// <summary>
        /// Checks the same three conditions as CanRun in the same order and returns the first one's
        /// message, or null when CanRun would be true.
        /// </summary>
        private string RunBlockReason()
        {
            if (!Model2.IsEnabled())
            {
                return "Associated model not marked as Runnable.";
            }

            if (Model2.GetValidationErrors().Count != 0)
            {
                return "Associated model has one or more errors.";
            }

            if (Model2.Model != null && !Model2.Model.Bt())
            {
                return "Runtime limits exceeded on one more models in the experiment's parent project.";
            }

            return null;
        }
        /// <summary>
        /// activeRun is set by PrepareRun and cleared by FinishRun, so this covers both synchronous
        /// and async runs.
        /// </summary>
        public bool IsRunning() { return activeRun != null; }
        public ExperimentRunner ModelDocument() { return Model2; }
        public Guid Id() { return id; }
        internal void SetId(Guid toGuid) { id = toGuid; }
        public DateTime CreatedAt() { return createdAt; }
        internal void SetCreatedAt(DateTime timeNow) { createdAt = timeNow; }
        /// <summary>
        /// During an input-analysis run (rowHost set), required is replications per bootstrap times
        /// the number of entries and completed is the sum of the entry counts. Otherwise both are
        /// summed over active scenarios. Example: 10 per bootstrap with 5 entries and 20 done gives
        /// 0.4. There is no clamp, so completed above required yields more than 1.
        /// </summary>
        public float Progress()
        {
            var required = 0;
            var completed = 0;
            if (rowHost != null)
            {
                var analysis = GetOrAddExperimentInput(rowHost);
                if (analysis != null)
                {
                    required = analysis.GetReplicationsPerBootstrap() * analysis.GetEntries().Count;
                    completed = analysis.GetEntries().Sum(entry => entry.GetCount());
                }
            }
            else
            {
                foreach (ExperimentScenario scenario in BX())
                {
                    if (scenario.Active)
                    {
                        required += scenario.ReplicationsRequired;
                        completed += scenario.ReplicationsCompleted;
                    }
                }
            }

            // Guards the division: with nothing required the result is 0, not NaN.
            if (required == 0)
            {
                return 0.0f;
            }

            return (float)completed / (float)required;
        }
        /// <summary>
        /// True when any scenario is active, whatever its replication counts.
        /// </summary>
        public bool HasPendingRuns() { return BX().Any(instance => ((ExperimentScenario)instance).Active); }
        /// <summary>
        /// Created once and cached in runConfig. The runspace name uses the experiment's Name at
        /// that moment, and a later rename does not change it.
        /// </summary>
        internal SimulationRun ScratchRunspace()
        {
            if (runConfig == null)
            {
                var runspace = ModelDocument().GetFacilityModel().CreateInstance(Name + "_SCRATCH_RUNSPACE") as AttachedObjectType;
                runConfig = new SimulationRun(ModelDocument(), null, 1, runspace, null, 1, ExperimentRunner.RunMode.InteractiveMode, false, true);
            }

            return runConfig;
        }
        public NamedIdentifier AddInSource() { return addInReference; }
        public bool HasAddInSource() { return addInReference != null; }
        /// <summary>
        /// Terminates any loaded add-in and clears addInLoaded, so AddIn() looks up the new
        /// reference in the registry, then loads it at once. Returns the reference that was
        /// replaced.
        /// </summary>
        public NamedIdentifier SwapAddInSource(NamedIdentifier addInInfo)
        {
            var previous = addInReference;
            if (addIn != null)
            {
                addIn.Terminate();
            }

            addIn = null;
            addInReference = addInInfo;
            addInLoaded = false;
            AddIn();
            return previous;
        }
        /// <summary>
        /// Resolves the add-in lazily. The registry is searched at most once per reference, guarded
        /// by addInLoaded, so a failed lookup is not retried until SwapAddInSource resets the flag.
        /// An add-in already on the reference is reused, and ConfigureAddIn runs each time addIn
        /// goes from null to set.
        /// </summary>
        public IExperimentationAddIn AddIn()
        {
            if (addIn == null && addInReference != null)
            {
                if (addInReference.GetAddIn() == null && !addInLoaded)
                {
                    addInLoaded = true;
                    IExperimentationAddInDefinition definition = null;
                    // A null definitions result leaves definition null, and the reference keeps
                    // whatever add-in it already had.
                    var definitions = ExperimentationRegistry.A(HXo);
                    if (definitions != null)
                    {
                        definition = definitions[addInReference.a()];
                    }

                    if (definition != null)
                    {
                        addInReference.SetAddIn(definition.CreateExperimentationAddIn(this));
                        addInReference.SetName(definition.Name);
                    }
                }

                addIn = addInReference.GetAddIn();
                if (addIn != null)
                {
                    ConfigureAddIn();
                }
            }

            return addIn;
        }
        /// <summary>
        /// Reads the registry on every call, independent of addInLoaded, and gives an empty string
        /// when there is no reference or no matching definition.
        /// </summary>
        internal string AddInName()
        {
            if (addInReference != null)
            {
                var definition = ExperimentationRegistry.A(HXo)[addInReference.a()];
                if (definition != null)
                {
                    return definition.Name;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Uses the addIn field, so it must run after it is set. Parameter values are applied
        /// first, then control parameters are defined for each control, then response parameters
        /// for each response.
        /// </summary>
        public void ConfigureAddIn()
        {
            var initializationContext = new ExperimentInitializationContext(addIn, this);
            initializationContext.ApplyParameterValues();
            var controlContext = new ControlParametersDefinitionContext(addIn);
            foreach (var control in ((IExperiment)this).Controls)
            {
                controlContext.DefineControlParameters(control as ExperimentControl);
            }

            var responseContext = new ResponseParametersDefinitionContext(addIn);
            foreach (var response in Responses())
            {
                responseContext.DefineResponseParameters(response);
            }
        }
        /// <summary>
        /// Lock-free subscribe: combining makes a new delegate, and CompareExchange stores it only
        /// if runStatusHandler is unchanged since it was read; otherwise the loop retries with the
        /// newer value.
        /// </summary>
        public void AddStateHandler(EventHandler<ExperimentStateChangedEventArgs> handler)
        {
            EventHandler<ExperimentStateChangedEventArgs> expected;
            EventHandler<ExperimentStateChangedEventArgs> current = runStatusHandler;
            do
            {
                expected = current;
                EventHandler<ExperimentStateChangedEventArgs> combined = (EventHandler<ExperimentStateChangedEventArgs>)System.Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange(ref runStatusHandler, combined, expected);
            } while (current != expected);
        }
        /// <summary>
        /// Same compare-and-swap loop as AddStateHandler, removing instead of combining.
        /// </summary>
        public void RemoveStateHandler(EventHandler<ExperimentStateChangedEventArgs> handler)
        {
            EventHandler<ExperimentStateChangedEventArgs> expected;
            EventHandler<ExperimentStateChangedEventArgs> current = runStatusHandler;
            do
            {
                expected = current;
                EventHandler<ExperimentStateChangedEventArgs> remaining = (EventHandler<ExperimentStateChangedEventArgs>)System.Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange(ref runStatusHandler, remaining, expected);
            } while (current != expected);
        }
        /// <summary>
        /// Raises the state change to all handlers with a fresh args object and returns its bQq
        /// value as the handlers left it.
        /// </summary>
        internal bool NotifyStateChanged(ExperimentScenario runner)
        {
            var args = new ExperimentStateChangedEventArgs();
            runStatusHandler?.Invoke(this, args);
            return args.bQq;
        }
        public IModel Model { get { return Model2.GetFacilityModel(); } }
        /// <summary>
        /// Each view of the experiment is the experiment itself, which implements every collection
        /// interface.
        /// </summary>
        IRunSetup IExperiment.RunSetup { get { return this; } }
        IExperimentControls IExperiment.Controls { get { return this; } }
        IExperimentResponses IExperiment.Responses { get { return this; } }
        IExperimentConstraints IExperiment.Constraints { get { return this; } }
        IScenarios IExperiment.Scenarios { get { return this; } }
        IExperimentParameters IExperiment.Parameters { get { return this; } }
        // Runtime
        void IExperiment.Run()
        {
            if (!CanRun())
            {
                throw new InvalidOperationException(RunBlockReason() ?? "Can not run experiment");
            }

            Execute(null, true);
        }
        /// <summary>
        /// Runs all replications on the calling thread. isCancelRequested is true only while
        /// RunReplications runs, which keeps IsAsyncRunning false during a synchronous run.
        /// FinishRun runs before the statistics-wait failure is thrown, so the run state is cleared
        /// either way.
        /// </summary>
        public void Execute(Action<string> statsOutput = null, bool forceHighFidelityStats = false)
        {
            PrepareRun(null, statsOutput, forceHighFidelityStats);
            isCancelRequested = true;
            activeRun.RunReplications(CancellationToken.None, null, null, 0);
            isCancelRequested = false;
            var statisticsReturned = Statistics().A(10000);
            FinishRun();
            if (!statisticsReturned)
            {
                throw new InvalidOperationException("Time expired waiting for statistics to be returned from background thread.");
            }
        }
        /// <summary>
        /// Same checks as Run; the Task from ExecuteAsync is not returned to the caller.
        /// </summary>
        void IExperiment.RunAsync()
        {
            if (!CanRun())
            {
                throw new InvalidOperationException(RunBlockReason() ?? "Can not run experiment");
            }

            ExecuteAsync(null, true);
        }
        /// <summary>
        /// A set cancellation source means an async run is under way, and a second start is refused
        /// before any state is touched.
        /// </summary>
        public Task ExecuteAsync(Action<string> statsOutput = null, bool forceHighFidelityStats = false)
        {
            if (cancellation != null)
            {
                throw new InvalidOperationException("The experiment is already running");
            }

            PrepareRun(null, statsOutput, forceHighFidelityStats);
            return StartRunAsync();
        }
        /// <summary>
        /// Does nothing when no async run holds a cancellation source.
        /// </summary>
        public void RunAsyncCancel()
        {
            if (cancellation != null)
            {
                cancellation.Cancel();
            }
        }
        /// <summary>
        /// Member4 when there is no cancellation source, Member1 while there is one.
        /// </summary>
        public ReplicationState RunStatus()
        {
            if (cancellation == null)
            {
                return ReplicationState.Member4;
            }

            return ReplicationState.Member1;
        }
        internal bool IsAsyncRunning() { return cancellation != null && !isCancelRequested; }
        /// <summary>
        /// Lazily filtered, so each enumeration queries the model's input parameters again.
        /// </summary>
        private IEnumerable<InputParameter2> GetSamplesFor(ObjectInstance r)
        {
            return Model2.GetFacilityModel().GetInputParameters().Where(rp => rp.CanBootstrapFrom(r));
        }
        public int Replications() { return nextId; }
        public void SetReplications(int highFideltyMinimumReps)
        {
            // Clamps to at least 1: 0 or a negative value stores 1.
            nextId = Math.Max(1, highFideltyMinimumReps);
        }
        /// <summary>
        /// With p parameters and n = 2p + 2, the size is n + ceil(sqrt(n / 0.01)). Example: p = 3
        /// gives n = 8, sqrt(800) ≈ 28.3 rounds up to 29, so 37; p = 0 gives 2 + 15 = 17. The
        /// result always exceeds 2p + 3, so it passes the count check in ValidateSampleSize.
        /// </summary>
        public int ComputeBootstrapSize(ObjectInstance r)
        {
            var precision = 0.01;
            var parameterCount = this.GetSamplesFor(r).Count();
            return (int)(2.0 * parameterCount + 2.0 + Math.Ceiling(Math.Sqrt((2.0 * parameterCount + 2.0) / precision)));
        }
        /// <summary>
        /// Input-analysis run for one scenario. Earlier analyses for the scenario are dropped, a
        /// run is prepared with the scenario as rowHost, and bootstrap samples are built. Then
        /// Replications() replications are run for each bootstrap entry's collector.
        /// </summary>
        public Task RunResponseAsync(ExperimentScenario scenario)
        {
            ExperimentInputList.RemoveAll(analysis => analysis.Scenario == scenario);
            PrepareRun(scenario, null, false);
            var inputAnalysis = GetOrAddExperimentInput(scenario);
            try
            {
                GenerateBootstrapSamples(scenario, inputAnalysis, ComputeBootstrapSize(scenario));
            }
            catch
            {
                FinishRun();
                throw;
            }
            inputAnalysis.SetReplicationsPerBootstrap(Replications());
            // Stores, for each bootstrappable parameter, its name, sample count and moments for
            // this scenario.
            inputAnalysis.SetInputParameterInfos(this.GetSamplesFor(scenario).Select(parameter => new InputParameterInfo(parameter.Name, parameter.GetNumberOfDataSamplesForBootstrap(scenario), parameter.CalculateMoments(scenario))).ToArray());
            return RunReplicationsAsync(inputAnalysis.GetEntries().Select(entry => entry.GetCollector()).ToArray(), scenario, Replications());
        }
        /// <summary>
        /// Returns the first problem message, or null. Example: 3 parameters need at least 3 * 2 +
        /// 3 = 9 replications, so 8 fails with the Lf message.
        /// </summary>
        public string ValidateSampleSize(ObjectInstance runner, int replications)
        {
            var parameters = GetSamplesFor(runner);
            if (parameters.Count() == 0)
            {
                return ResourceStrings.Le();
            }

            var minimumReplications = parameters.Count() * 2 + 3;
            if (replications < minimumReplications)
            {
                return string.Format(ResourceStrings.Lf(), minimumReplications);
            }

            if (SelectedResponseName == null)
            {
                return ResourceStrings.Lg();
            }

            return null;
        }
        /// <summary>
        /// Builds one bootstrap entry per replication. For each parameter,
        /// GetNumberOfDataSamplesForBootstrap(r) samples are drawn and recorded with their sum and
        /// sum of squares. One random stream serves every draw in the call, so the samples depend
        /// on parameter order.
        /// </summary>
        private void GenerateBootstrapSamples(ObjectInstance r, InputUncertaintyAnalysis analysis, int replications)
        {
            var validationError = this.ValidateSampleSize(r, replications);
            if (validationError != null)
            {
                throw new InvalidOperationException(validationError);
            }

            var randomCache = new RandomStreamCache();
            var random = randomCache.A(MaxRunCount);
            for (var replication = 0; replication < replications; replication++)
            {
                var entry = new BootstrapEntry();
                // The entry is added to the analysis before it is filled.
                analysis.GetEntries().Add(entry);
                foreach (var parameter in GetSamplesFor(r))
                {
                    var sum = 0.0;
                    var sumOfSquares = 0.0;
                    var samples = new List<double>();
                    // The sample count is fetched again on each pass of the loop condition.
                    for (var sampleIndex = 0; sampleIndex < parameter.GetNumberOfDataSamplesForBootstrap(r); sampleIndex++)
                    {
                        var sample = parameter.GetBootstrapSample(r, random);
                        // The raw sample is kept in the list, but the sums are taken over the
                        // addend from GetSumOfSamplesAddend.
                        var addend = parameter.GetSumOfSamplesAddend((double)sample);
                        samples.Add((double)sample);
                        sum += addend;
                        sumOfSquares += addend * addend;
                    }

                    entry.GetCollector().A(parameter.Name, samples.ToArray(), sum, sumOfSquares);
                }
            }
        }
        private ExportSettings RunEnvironmentProvider() { return ExportSettings.A(HXo); }
        /// <summary>
        /// True only when the table's auto-import is active and its import type is UpdateAppend.
        /// </summary>
        private static bool IsUpdateAppendTable(Table2 table) { return table.IsAutoImportActive() && table.ImportType == Table2.TableImportType.UpdateAppend; }
        /// <summary>
        /// The flag is passed to the replication dispatcher created in PrepareRun.
        /// </summary>
        public bool IsDeterministic()
        {
            return deterministic;
        }
        public void SetDeterministic(bool value)
        {
            deterministic = value;
        }
        /// <summary>
        /// Checks come before any state changes, so a refused run leaves nothing to clean up.
        /// Warnings do not stop the run: the reset-statistics one is raised as a message, and the
        /// update-append one goes to statsOutput only when a callback is given. r set means an
        /// input-analysis run, which gets the bootstrap handlers instead of the full set.
        /// </summary>
        private void PrepareRun(ExperimentScenario r = null, Action<string> statsOutput = null, bool forceHighFidelityStats = false)
        {
            if (Model2.GetValidationErrors().Count > 0)
            {
                throw new InvalidOperationException("Cannot run experiment while model contains errors.");
            }

            if (activeRun != null)
            {
                throw new InvalidOperationException("Experiment is already running.");
            }

            Model2.GetSettings().Flush();
            if (GetResetStatistics() && !RunEnvironmentProvider().BB())
            {
                this.RaiseMessage(ResourceStrings.Oy());
            }

            if (EnumerateNodes().Any(IsUpdateAppendTable) || EnumerateCollectionItems().Any(IsUpdateAppendTable))
            {
                statsOutput?.Invoke(ResourceStrings.RunExperimentUpdateAppendTableWarning());
            }

            // A new dispatcher is created for each run and disposed in FinishRun.
            progressReporter = ReplicationDispatcher.Create(HXo, GetReplicationRunType(), GetResetStatistics(), StatisticsCollector(), GetReplicationBatchSize(), false, null, DiscoveryState.Idle, IsDeterministic(), new IReplicationDiscovererFactory[0]);
            activeRun = new ExperimentRunContext(this, progressReporter, forceHighFidelityStats);
            rowHost = r;
            // An empty run is only reported; preparation continues.
            if (!activeRun.HasReplicationsToRun())
            {
                this.RaiseMessage(ResourceStrings.OZ());
            }

            // Progress and message forwarding are attached in both modes.
            activeRun.bqV += OnRunProgress;
            activeRun.bqv += OnRunUpdate;
            // The handler set chosen here must match the one FinishRun detaches, and FinishRun
            // decides by rowHost as well.
            if (rowHost == null)
            {
                activeRun.A(new EventHandler<ReplicationEventArgs>(OnReplicationStarted));
                activeRun.B(new EventHandler<ReplicationEventArgs>(OnReplicationCompleted));
                activeRun.C(new EventHandler<ReplicationEventArgs>(OnReplicationCanceled));
                activeRun.A(new EventHandler<ReplicationResultEventArgs>(OnRunCompleted));
                activeRun.D(new EventHandler<ReplicationEventArgs>(OnReplicationMessage));
                activeRun.A(new EventHandler<ProgressStatus>(OnRunFailed));
                activeRun.A(new EventHandler<RunStartedEventArgs>(HandleRunStarted));
                activeRun.A(new EventHandler<RunCompletedEventArgs>(HandleRunCompleted));
                Statistics().C();
            }
            else
            {
                activeRun.A(new EventHandler<ReplicationResultEventArgs>(OnRunStopped));
                activeRun.A(new EventHandler<RunCompletedEventArgs>(HandleRunCompletedSignal));
            }
        }
        /// <summary>
        /// Undoes PrepareRun. The run is stopped, the same handler set is detached, the context and
        /// dispatcher are disposed, and the results are stored. rowHost is cleared last because it
        /// picks the handler set to detach and where the result goes.
        /// </summary>
        private void FinishRun()
        {
            activeRun.Stop();
            if (activeRun != null)
            {
                // Removing a new delegate for the same method and target works because delegate
                // equality compares target and method.
                activeRun.bqV = (EventHandler<StatusMessageEventArgs>)System.Delegate.Remove(activeRun.bqV, new EventHandler<StatusMessageEventArgs>(OnRunProgress));
            }

            if (rowHost == null)
            {
                activeRun.a(new EventHandler<ReplicationEventArgs>(OnReplicationStarted));
                activeRun.b(new EventHandler<ReplicationEventArgs>(OnReplicationCompleted));
                activeRun.c(new EventHandler<ReplicationEventArgs>(OnReplicationCanceled));
                activeRun.a(new EventHandler<ReplicationResultEventArgs>(OnRunCompleted));
                activeRun.d(new EventHandler<ReplicationEventArgs>(OnReplicationMessage));
                activeRun.a(new EventHandler<ProgressStatus>(OnRunFailed));
                activeRun.a(new EventHandler<RunStartedEventArgs>(HandleRunStarted));
                activeRun.a(new EventHandler<RunCompletedEventArgs>(HandleRunCompleted));
            }
            else
            {
                activeRun.a(new EventHandler<ReplicationResultEventArgs>(OnRunStopped));
                activeRun.a(new EventHandler<RunCompletedEventArgs>(HandleRunCompletedSignal));
            }

            activeRun.Dispose();
            activeRun = null;
            if (progressReporter != null)
            {
                progressReporter.Dispose();
            }

            progressReporter = null;
            // A full run records the pending count as CurrentScenarioIndex; an input-analysis run
            // records it as the analysis's selected bootstrap instead.
            if (rowHost == null)
            {
                Statistics().c();
                CurrentScenarioIndex = ModelDocument().GetFacilityModel().GetPendingCountB();
            }
            else
            {
                var analysis = GetOrAddExperimentInput(rowHost);
                if (analysis != null)
                {
                    analysis.SetSelectedBootstrap(ModelDocument().GetFacilityModel().GetPendingCountB());
                }
            }

            // Once cleared, Progress goes back to summing active scenarios.
            rowHost = null;
        }
        /// <summary>
        /// Scenarios are matched by InstanceName; results for unknown names are ignored here and in
        /// the other replication handlers.
        /// </summary>
        private void OnReplicationStarted(object sender, ReplicationEventArgs args)
        {
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == args.ScenarioName);
            if (scenario != null)
            {
                scenario.RunStatus = ExperimentationStatus.Running;
            }
        }
        /// <summary>
        /// A scenario still marked Running gets RaiseScenarioStarted before it is marked Completed,
        /// and then RaiseReplicationStarted with args.a().
        /// </summary>
        private void OnReplicationCompleted(object sender, ReplicationEventArgs args)
        {
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == args.ScenarioName);
            if (scenario != null)
            {
                if (scenario.RunStatus == ExperimentationStatus.Running)
                {
                    RaiseScenarioStarted(scenario);
                }

                scenario.RunStatus = ExperimentationStatus.Completed;
                RaiseReplicationStarted(scenario, args.a());
            }
        }
        private void OnReplicationCanceled(object sender, ReplicationEventArgs args)
        {
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == args.ScenarioName);
            if (scenario != null)
            {
                scenario.RunStatus = ExperimentationStatus.Canceled;
            }
        }
        /// <summary>
        /// Passes on a warning only when the user state is a ReplicationMessageState holding a
        /// result that has a warning.
        /// </summary>
        private void OnReplicationMessage(object sender, ReplicationEventArgs args)
        {
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == args.ScenarioName);
            if (scenario != null)
            {
                var state = args.UserState as ReplicationMessageState;
                if (state != null && state.GetResult() != null && state.GetResult().GetWarning() != null)
                {
                    this.RaiseResponseChanged(scenario.Name, args.a(), state.GetResult().GetWarning());
                }
            }
        }
        /// <summary>
        /// RunReplications raises this with the caught exception's message.
        /// </summary>
        private void OnRunFailed(object sender, ProgressStatus args)
        {
            this.RaiseMessage(args.A());
        }
        /// <summary>
        /// Status comes from the args: a set args.a() means UserTerminated, otherwise args.B()
        /// means Canceled, otherwise Completed. The completed count goes up in every case,
        /// including cancellation.
        /// </summary>
        private void OnRunCompleted(object sender, ReplicationResultEventArgs args)
        {
            var result = args.A();
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == result.ScenarioName);
            var status = ExperimentationStatus.Completed;
            if (args.a() != null)
            {
                status = ExperimentationStatus.UserTerminated;
            }
            else if (args.B())
            {
                status = ExperimentationStatus.Canceled;
            }

            scenario.IncrementReplicationsCompleted();
            if (status == ExperimentationStatus.UserTerminated)
            {
                scenario.RunStatus = ExperimentationStatus.UserTerminated;
                scenario.IsResultsStale = true;
            }
            else if (status == ExperimentationStatus.Canceled)
            {
                scenario.RunStatus = ExperimentationStatus.Canceled;
            }
            else if (scenario.ReplicationsCompleted >= scenario.ReplicationsRequired)
            {
                scenario.RunStatus = ExperimentationStatus.Completed;
            }

            scenario.SetReplicationResult(result.GetReplicationNumber(), result);
            ApplyReplicationResponses(result, scenario);
            ApplyInputParameterResults(result, scenario);
            RaiseReplicationEnded(scenario, result.GetReplicationNumber(), result.GetEndSimulationTime(), result.GetDuration().TotalSeconds, status, args.a());
            // Example: with 5 required, the fifth result raises ScenarioEnded, even when that
            // result was canceled.
            if (scenario.ReplicationsCompleted >= scenario.ReplicationsRequired)
            {
                this.RaiseScenarioEnded(scenario);
            }
        }
        /// <summary>
        /// Input-analysis mode: sample responses are applied only for results that pass both checks
        /// OnRunCompleted maps to Canceled and UserTerminated.
        /// </summary>
        private void OnRunStopped(object sender, ReplicationResultEventArgs args)
        {
            var result = args.A();
            var scenario = (ExperimentScenario)BX().Find(instance => instance.InstanceName == result.ScenarioName);
            if (!args.B() && args.a() == null)
            {
                ApplySampleResponses(result, scenario);
            }
        }
        private void OnRunProgress(object sender, StatusMessageEventArgs args)
        {
            ProgressRaised?.Invoke(this, args);
        }
        private void OnRunUpdate(object sender, StatusMessageEventArgs args)
        {
            MessagePosted?.Invoke(this, args);
        }
        /// <summary>
        /// Needs at least one response with an objective, and at least two active scenarios that
        /// each have two or more completed replications. Inactive scenarios are ignored. Example:
        /// three active scenarios with 5, 5 and 1 done gives false.
        /// </summary>
        public bool IsReadyForComparison()
        {
            var objectiveCount = 0;
            foreach (var response in Responses())
            {
                if (response.Objective != ResponseObjective.None)
                {
                    objectiveCount++;
                }
            }

            if (objectiveCount == 0)
            {
                return false;
            }

            var activeCount = 0;
            foreach (ExperimentScenario scenario in BX())
            {
                if (scenario.Active)
                {
                    activeCount++;
                    if (scenario.ReplicationsCompleted < 2)
                    {
                        return false;
                    }
                }
            }

            return activeCount >= 2;
        }
    }
}

namespace App.Diagnostics
{
    /// <summary>
    /// Runs an experiment's scenarios as the experiment's add-in runner directs (the host's own
    /// runner, AddInLoader.ExperimentRunner, without an add-in): it is the runner's context, which
    /// submits each replication to the dispatcher, as the risk analysis runner submits its
    /// replications, hands back their results and records them, and tells the experiment as each
    /// replication starts and ends and as the run starts and ends.
    /// </summary>
    internal class ExperimentRunContext : IDisposable, IExperimentationContext
    {
        private readonly App.Experimentation.Experiment2 experiment;
        private readonly IReplicationRunner dispatcher;
        private readonly bool forceHighFidelityStats;
        /// <summary>
        /// Linked to the caller's token for each RunReplications call, so both that token and Stop
        /// cancel the run.
        /// </summary>
        private CancellationTokenSource cancelSource;
        /// <summary>
        /// Filled by the dispatcher's callbacks through results.Add and drained by WaitForResults;
        /// recreated for each run.
        /// </summary>
        private System.Collections.Concurrent.BlockingCollection<RunnerEvent> results;
        /// <summary>
        /// A model snapshot that exists only during RunReplications; SubmitReplication reads its
        /// Name, so it must be called within a run.
        /// </summary>
        private System.IO.FileStream modelFile;

        /// <summary>Progress of the run (the experiment passes it on as progress).</summary>
        public EventHandler<StatusMessageEventArgs> bqV;

        /// <summary>Messages of the run (the experiment passes them on as posted messages).</summary>
        public EventHandler<StatusMessageEventArgs> bqv;

        private EventHandler<ReplicationEventArgs> replicationStarted;
        private EventHandler<ReplicationEventArgs> replicationCompleted;
        private EventHandler<ReplicationEventArgs> replicationCanceled;
        private EventHandler<ReplicationEventArgs> replicationMessage;
        private EventHandler<ReplicationResultEventArgs> replicationEnded;
        private EventHandler<ProgressStatus> runFailed;
        private EventHandler<GalteZa.RunStartedEventArgs> runStarted;
        private EventHandler<GalteZa.RunCompletedEventArgs> runCompleted;

        public ExperimentRunContext(App.Experimentation.Experiment2 experiment, IReplicationRunner dispatcher, bool forceHighFidelityStats)
        {
            this.experiment = experiment;
            this.dispatcher = dispatcher;
            this.forceHighFidelityStats = forceHighFidelityStats;
        }

        /// <summary>
        /// Each event has an upper-case subscribe and a lower-case unsubscribe, overloaded by
        /// handler type.
        /// </summary>
        public void A(EventHandler<ReplicationEventArgs> handler) => replicationStarted += handler;
        public void a(EventHandler<ReplicationEventArgs> handler) => replicationStarted -= handler;
        public void B(EventHandler<ReplicationEventArgs> handler) => replicationCompleted += handler;
        public void b(EventHandler<ReplicationEventArgs> handler) => replicationCompleted -= handler;
        public void C(EventHandler<ReplicationEventArgs> handler) => replicationCanceled += handler;
        public void c(EventHandler<ReplicationEventArgs> handler) => replicationCanceled -= handler;
        public void D(EventHandler<ReplicationEventArgs> handler) => replicationMessage += handler;
        public void d(EventHandler<ReplicationEventArgs> handler) => replicationMessage -= handler;
        public void A(EventHandler<ReplicationResultEventArgs> handler) => replicationEnded += handler;
        public void a(EventHandler<ReplicationResultEventArgs> handler) => replicationEnded -= handler;
        public void A(EventHandler<ProgressStatus> handler) => runFailed += handler;
        public void a(EventHandler<ProgressStatus> handler) => runFailed -= handler;
        public void A(EventHandler<GalteZa.RunStartedEventArgs> handler) => runStarted += handler;
        public void a(EventHandler<GalteZa.RunStartedEventArgs> handler) => runStarted -= handler;
        public void A(EventHandler<GalteZa.RunCompletedEventArgs> handler) => runCompleted += handler;
        public void a(EventHandler<GalteZa.RunCompletedEventArgs> handler) => runCompleted -= handler;

        /// <summary>True when some active scenario has replications still to run (else the experiment warns there is nothing to run).</summary>
        public bool HasReplicationsToRun()
        {
            return ScenariosToRun(null).Any();
        }

        /// <summary>
        /// A given scenario is returned alone whatever its state; otherwise only active scenarios
        /// with replications still owed.
        /// </summary>
        private IEnumerable<App.Experimentation.ExperimentScenario> ScenariosToRun(App.Experimentation.ExperimentScenario scenario)
        {
            if (scenario != null)
                return new[] { scenario };
            return experiment.GetScenarios().OfType<App.Experimentation.ExperimentScenario>()
                .Where(s => s.Active && s.ReplicationsCompleted < s.ReplicationsRequired);
        }

        /// <summary>
        /// Runs the replications and returns when all have ended or the run is cancelled: for a
        /// given scenario, <paramref name="count"/> of it, else those the experiment's add-in
        /// runner submits. The configurations are the input samples the caller passes for the run.
        /// </summary>
        public void RunReplications(CancellationToken token, ParameterItem[] configurations, App.Experimentation.ExperimentScenario scenario, int count)
        {
            // The token source is set before runStarted, so Stop and SubmitReplication find it
            // during the run.
            cancelSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            results = new System.Collections.Concurrent.BlockingCollection<RunnerEvent>(new System.Collections.Concurrent.ConcurrentQueue<RunnerEvent>());
            DateTime startTime = DateTime.Now;
            runStarted?.Invoke(this, new GalteZa.RunStartedEventArgs());
            Exception error = null;
            bool cancelled = false;
            try
            {
                // The replications read a copy of the model file, as the risk analysis runs.
                modelFile = ModelFileSnapshot.Create(experiment.ModelDocument(), null, true, ExperimentRunner.RunMode.None);
                // A given scenario gets a default runner for count replications of it; otherwise
                // the add-in's runner is used, or a default runner with no scenario when there is
                // no add-in.
                IExperimentRunner runner = scenario != null ? new AddInLoader.ExperimentRunner(scenario, count)
                    : experiment.AddIn()?.ExperimentRunner ?? new AddInLoader.ExperimentRunner(null, 0);
                runner.Run(this);
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            catch (Exception ex)
            {
                error = ex;
                runFailed?.Invoke(this, new ProgressStatus(ex.Message));
            }
            finally
            {
                // The snapshot is released in every case before runCompleted is raised.
                modelFile?.Dispose();
                modelFile = null;
            }
            // Also cancelled when the token was tripped even though the runner returned normally.
            cancelled = cancelled || cancelSource.IsCancellationRequested;
            // The duration runs from just before runStarted; the error message is null when there
            // was no error.
            runCompleted?.Invoke(this, new GalteZa.RunCompletedEventArgs(error, cancelled, DateTime.Now - startTime, error?.Message));
        }

        public IExperiment Experiment => experiment;

        public int NumberOfSimultaneousReplications => dispatcher.NumberOfSimultaneousReplications;

        /// <summary>
        /// Sends one replication of the scenario to the dispatcher, with the scenario's control
        /// values and the experiment's responses.
        /// </summary>
        public void SubmitReplication(IScenario scenario, int replicationNumber, object userState = null)
        {
            AddInRegistry.ExperimentRunner model = experiment.ModelDocument();
            var controls = new List<FenleVio.RunReplicationRequestControl>();
            // A control goes into the request only when the scenario reports a value for it.
            foreach (IExperimentControl control in ((IExperiment)experiment).Controls)
            {
                string value = null;
                if (scenario.GetControlValue(control, ref value))
                    controls.Add(new FenleVio.RunReplicationRequestControl { Name = control.Name, Value = value });
            }
            // Each request gets a new ID. ProjectPath is null when the model has no file path.
            var request = new FenleVio.RunReplicationRequest()
            {
                ID = Guid.NewGuid().ToString(),
                FileName = modelFile.Name,
                FileNameID = System.IO.Path.GetFileNameWithoutExtension(modelFile.Name),
                ProjectPath = string.IsNullOrEmpty(model.Model?.FilePath) ? null : System.IO.Path.GetDirectoryName(model.Model.FilePath),
                ProjectName = model.Model?.Name,
                ScenarioName = scenario.Name,
                ModelName = model.Name,
                ExperimentName = experiment.Name,
                ReplicationNumber = replicationNumber,
                ReplicationsRequired = scenario.ReplicationsRequired,
                Controls = controls.ToArray(),
                Responses = experiment.Responses().Select(response => new FenleVio.RunReplicationResponseRequest { Name = response.Name, DisplayName = response.DisplayName, Expression = response.Expression }).ToArray(),
                StartingTime = model.GetSettings().StartTime,
                EndingTimeHours = model.GetSettings().EndTimeHours
            };
            // Raised before dispatch, so the scenario is marked Running before its result can
            // reach the queue.
            replicationStarted?.Invoke(this, new ReplicationEventArgs(scenario.Name, replicationNumber, userState));
            // The dispatcher delivers results by calling results.Add, which puts them in the queue
            // WaitForResults reads.
            dispatcher.SubmitReplication(request, cancelSource.Token, userState, results.Add);
        }

        /// <summary>
        /// Waits for the next replication to end and tells the experiment it completed or was
        /// cancelled; null once the run is cancelled.
        /// </summary>
        public IReplicationResults WaitForResults()
        {
            // Take blocks until an item arrives or the token is cancelled. Items that are not
            // ReplicationResult, and Running or Warning statuses, are skipped. A Canceled result
            // raises replicationCanceled, any other replicationCompleted.
            try
            {
                while (true)
                {
                    AddInRegistry.ReplicationResult result = results.Take(cancelSource.Token) as AddInRegistry.ReplicationResult;
                    if (result == null || result.GetStatus() == ExperimentationStatus.Running || result.GetStatus() == ExperimentationStatus.Warning)
                        continue;
                    var args = new ReplicationEventArgs(result.ScenarioName, result.GetReplicationNumber(), result.GetUserState());
                    if (result.GetStatus() == ExperimentationStatus.Canceled)
                        replicationCanceled?.Invoke(this, args);
                    else
                        replicationCompleted?.Invoke(this, args);
                    return result;
                }
            }
            catch (OperationCanceledException)
            {
                // Take throws when the run is cancelled, and the runner sees null.
                return null;
            }
        }

        /// <summary>The experiment takes the replication's result into its scenario.</summary>
        public void RecordReplicationResults(IReplicationResults results)
        {
            // The results must be an AddInRegistry.ReplicationResult for the cast; the canceled
            // flag comes from the status.
            replicationEnded?.Invoke(this, new ReplicationResultEventArgs((AddInRegistry.ReplicationResult)results, null, results.Status == ExperimentationStatus.Canceled));
        }

        public void ReportProgress(int percentComplete, string message = null)
        {
            // Without a message the text is the percentage, e.g. 40 becomes "40%".
            bqV?.Invoke(this, new StatusMessageEventArgs(message ?? percentComplete + "%", ScriptLanguage.Default));
        }

        public void WriteLogMessage(string message)
        {
            bqv?.Invoke(this, new StatusMessageEventArgs(message, ScriptLanguage.Default));
        }

        /// <summary>Stops the run: replications not yet ended are cancelled.</summary>
        public void Stop()
        {
            // Does nothing before a run starts or after Dispose.
            cancelSource?.Cancel();
        }

        public void Dispose()
        {
            // Only the token source is released; the snapshot was already closed by
            // RunReplications.
            cancelSource?.Dispose();
            cancelSource = null;
        }
    }

    /// <summary>
    /// The user state a replication message carries: the replication's result, whose warning the
    /// experiment passes on for the scenario and replication.
    /// </summary>
    internal class ReplicationMessageState
    {
        private readonly ReplicationResult result;

        /// <summary>
        /// A null result makes OnReplicationMessage skip the message.
        /// </summary>
        public ReplicationMessageState(ReplicationResult result)
        {
            this.result = result;
        }

        public ReplicationResult GetResult() => result;
    }
}
