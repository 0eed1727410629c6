/*
 * Holds one process of a facility model: a list of steps joined into a graph by exit connectors
 * and entry points, plus the process's bound properties, category, repeat count and token state.
 * Editing methods splice steps into and out of that graph and return handle objects, which the
 * matching Restore methods replay for undo. Most changes end in NotifyStepsChanged, which raises
 * the step-list event and then asks the parent model to update. Writing and reading XML round-trip
 * the process and its steps. Step links are resolved only after every step is read, and steps that
 * cannot be reached from the begin step are then dropped. Notifications for the two repeat groups
 * are forwarded to two listener objects built in the constructor.
 */
namespace App.Facility
{
    using AddInContexts;
    using AddInRegistry;
    using AgentStatistics;
    using App.Elements;
    using App.Inventory;
    using App.Memory;
    using App.Model;
    using App.Properties;
    using ExpressionProperty = App.Storage.ExpressionProperty;
    using App.Storage;
    using App.Tables;
    using App.Tokens;
    using Csv;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using Dorvetec;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using XmlHelper = global::Parsing.XmlHelper;

    /// <summary>
    /// A facility element whose run-time counterpart is a ProcessFlow. An interface process is one
    /// with interfaceProcessIndex set, and its run spaces sit in the owning run space's
    /// InterfaceProcessRunSpaces array at RunSpaceIndex.
    /// </summary>
    internal class ProcessElement : Element
    {
        /// <summary>
        /// Property references filled by BindPropertyInstanceReferences from consecutive slots of
        /// the property group; they stay null until that binding runs.
        /// </summary>
        private EventNameProperty entryLink;
        private ExpressionProperty argumentTable;
        private BindingReference stateVariables;
        private RepeatGroup repeatGroupA;
        private RepeatGroup repeatGroupB;
        private EnumPropertyItem tokenAction;
        private EnumPropertyItem startExpression;
        private EnumPropertyItem endExpression;
        private BooleanProperty resourceTable;
        /// <summary>
        /// The token definition and the instance created from it whenever the state-variable
        /// property is set outside undo; PropertyUpdated destroys the old instance before replacing
        /// both.
        /// </summary>
        private TokenDefinition tokenDefinition;
        private TokenInstance tokenInstance;
        /// <summary>
        /// Every step of the process, begin and end steps included. Links between steps live on the
        /// steps' connectors, so list order says nothing about flow order.
        /// </summary>
        private readonly List<StepBase> steps;
        public bool isOverride;
        /// <summary>
        /// Paired with interfaceProcessIndex to look up the interface-process name when writing
        /// XML.
        /// </summary>
        public ObjectClass ObjectClassKind;
        /// <summary>
        /// Default repeat count, and the value a category edit made through the property grid sets.
        /// </summary>
        public const int UnlimitedCount = int.MaxValue;
        private readonly ValueDefinitionFactory stateVariableListener;
        private readonly TextPropertyDefinitionProvider repeatGroupListener;
        /// <summary>
        /// Written to and read from XML under the ExcludedFromLimits attribute. AddStep and
        /// RemoveStepCore reset it to false.
        /// </summary>
        private bool stepsChanged;
        /// <summary>
        /// The property between PropertyUpdating and PropertyUpdated; while it is set,
        /// PostCompileCheck skips resolving state-variable names.
        /// </summary>
        private PropertyInstance updatingProperty;
        private const string ProcessXmlName = "Process";
        private string processCategory;
        /// <summary>
        /// -1 marks a process that is not an interface process; otherwise it is the index used to
        /// look up the interface-process name and ID.
        /// </summary>
        public int interfaceProcessIndex = -1;
        private int repeatCount = UnlimitedCount;
        /// <summary>
        /// Cached positions of the begin and end steps in Steps(); -1 means not yet looked up or
        /// not found. Only ResetStepIndices clears them, so a list change that shifts those steps
        /// leaves the cache at the old positions until it is called.
        /// </summary>
        private int beginStepIndex = -1;
        private int endStepIndex = -1;
        private bool showAsUserExecutableProcess = true;

        /// <summary>Set on a process read from the clipboard by a paste.</summary>
        private bool pasted;
        /// <summary>
        /// Name passed to CreateInstance each time a token instance is made.
        /// </summary>
        private static readonly string TokenInstanceName = "TokenInstance";
        public static readonly string DeprecatedProcessesCategory = "Deprecated Processes";

        /// <summary>
        /// Raised by NotifyStepsChanged with the process as argument.
        /// </summary>
        private event Action<ProcessElement> StepListChanged;

        /// <summary>
        /// Raised by the ProcessCategory setter with the previous category.
        /// </summary>
        private event EventHandler<ProcessElement2.TokenEventArgs> CategoryChanged;

        /// <summary>
        /// The two listeners receive the repeat-group references as they stand when the constructor
        /// body runs; those fields are set only by BindPropertyInstanceReferences.
        /// </summary>
        public ProcessElement(string name, ElementScope scope, ModelContext context) : base(ProcessElement2.Create(context), name, scope)
        {
            steps = new List<StepBase>(4);
            isOverride = false;
            stateVariableListener = new ValueDefinitionFactory(this, RepeatGroupA(), context);
            repeatGroupListener = new TextPropertyDefinitionProvider(this, RepeatGroupB());
        }

        public EventNameProperty EntryLink()
        {
            return entryLink;
        }

        private void SetEntryLink(EventNameProperty part)
        {
            entryLink = part;
        }

        public ExpressionProperty ArgumentTable()
        {
            return argumentTable;
        }

        private void SetArgumentTable(ExpressionProperty part)
        {
            argumentTable = part;
        }

        public BindingReference StateVariables()
        {
            return stateVariables;
        }

        private void SetStateVariables(BindingReference part)
        {
            stateVariables = part;
        }

        public RepeatGroup RepeatGroupA()
        {
            return repeatGroupA;
        }

        private void SetRepeatGroupA(RepeatGroup part)
        {
            repeatGroupA = part;
        }

        public RepeatGroup RepeatGroupB()
        {
            return repeatGroupB;
        }

        private void SetRepeatGroupB(RepeatGroup part)
        {
            repeatGroupB = part;
        }

        public EnumPropertyItem TokenAction()
        {
            return tokenAction;
        }

        private void SetTokenAction(EnumPropertyItem part)
        {
            tokenAction = part;
        }

        public EnumPropertyItem StartExpression()
        {
            return startExpression;
        }

        private void SetStartExpression(EnumPropertyItem part)
        {
            startExpression = part;
        }

        public EnumPropertyItem EndExpression()
        {
            return endExpression;
        }

        private void SetEndExpression(EnumPropertyItem part)
        {
            endExpression = part;
        }

        public BooleanProperty ResourceTable()
        {
            return resourceTable;
        }

        private void SetResourceTable(BooleanProperty part)
        {
            resourceTable = part;
        }

        /// <summary>
        /// Finds this process's run space in the root run space's interface array by RunSpaceIndex
        /// and returns its token count. A missing link anywhere in that chain, or a null entry,
        /// yields 0.
        /// </summary>
        public int InterfaceProcessRepeatCount()
        {
            ProcessFlow processFlow = Parent?.Runtime?.DtE?.GetRootRunSpace().InterfaceProcessRunSpaces?[RunSpaceIndex];
            if (processFlow != null)
            {
                return processFlow.TokenCount;
            }
            return 0;
        }

        /// <summary>
        /// Slots must follow the property group's order exactly. After the base class takes its
        /// slots, nine more are cast in sequence. For example, if base returns 5, the fields take
        /// slots 5 through 13 and 14 is returned for a subclass to continue from. A slot of the
        /// wrong type throws InvalidCastException at its cast.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int startIndex)
        {
            startIndex = base.BindPropertyInstanceReferences(startIndex);
            SetEntryLink((EventNameProperty)propertyGroup[startIndex++]);
            SetArgumentTable((ExpressionProperty)propertyGroup[startIndex++]);
            SetStateVariables((BindingReference)propertyGroup[startIndex++]);
            SetRepeatGroupA((RepeatGroup)propertyGroup[startIndex++]);
            SetRepeatGroupB((RepeatGroup)propertyGroup[startIndex++]);
            SetTokenAction((EnumPropertyItem)propertyGroup[startIndex++]);
            SetStartExpression((EnumPropertyItem)propertyGroup[startIndex++]);
            SetEndExpression((EnumPropertyItem)propertyGroup[startIndex++]);
            SetResourceTable((BooleanProperty)propertyGroup[startIndex++]);
            return startIndex;
        }

        /// <summary>
        /// Each run space gets its own ProcessFlow for this process.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runSpace, SimulationRun run)
        {
            return new ProcessFlow(runSpace, run, this);
        }

        /// <summary>
        /// Prefers the definition bound to the state-variable property. When that binding yields no
        /// TokenDefinition, it falls back to resolving one from the parent.
        /// </summary>
        public TokenDefinition DefinitionHolder()
        {
            TokenDefinition definition = StateVariables().bK() as TokenDefinition;
            if (definition == null)
            {
                definition = TokenDefinition.Resolve(Parent.HXo);
            }
            return definition;
        }

        public List<StepBase> Steps()
        {
            return steps;
        }

        public int RepeatCount()
        {
            return repeatCount;
        }

        /// <summary>
        /// Notifies listeners, so SetCategory's repeat-count change reaches them through here.
        /// </summary>
        public void SetRepeatCount(int value)
        {
            repeatCount = value;
            NotifyStepsChanged();
        }

        internal ValueDefinitionFactory StateVariableListenerAccess()
        {
            return stateVariableListener;
        }

        internal TextPropertyDefinitionProvider RepeatGroupListenerAccess()
        {
            return repeatGroupListener;
        }

        public bool StepsChanged()
        {
            return stepsChanged;
        }

        public void SetStepsChanged(bool value)
        {
            stepsChanged = value;
        }

        /// <summary>
        /// Call after the step list is rebuilt so BeginStep and EndStep search again.
        /// </summary>
        public void ResetStepIndices()
        {
            beginStepIndex = -1;
            endStepIndex = -1;
        }

        /// <summary>
        /// Same as AddStepsChangedHandler.
        /// </summary>
        public void A(Action<ProcessElement> handler) => AddStepsChangedHandler(handler);

        public void AddStepsChangedHandler(Action<ProcessElement> handler)
        {
            StepListChanged += handler;
        }

        public void RemoveStepsChangedHandler(Action<ProcessElement> handler)
        {
            StepListChanged -= handler;
        }

        /// <summary>
        /// Central change signal: it raises StepListChanged with this process and then, if the
        /// process is attached to a model, asks the parent to update. Step edits, renames,
        /// description and repeat-count changes all end here.
        /// </summary>
        public void NotifyStepsChanged()
        {
            if (StepListChanged != null)
            {
                StepListChanged(this);
            }
            if (Parent != null)
            {
                Parent.Update(FacilityModel.ChangeKind.glt);
            }
        }

        /// <summary>
        /// Refuses a rename onto a name held by one of the parent's interface processes, unless
        /// that entry is this process's own slot. With interfaceProcessIndex 2, a name matching the
        /// entry with index 2 goes on to the base check, while one matching index 3 is refused. A
        /// process with index -1 is refused on any match. Without a parent, only the base check
        /// applies.
        /// </summary>
        protected override bool InstanceNameChanging(string oldName, string newName)
        {
            if (Parent != null)
            {
                List<INamedIndex> interfaceProcessInformation = new List<INamedIndex>();
                Parent.GetInterfaceProcessInformation(interfaceProcessInformation);
                INamedIndex match = interfaceProcessInformation.Find(item => item.Name == newName);
                if (match != null)
                {
                    if (interfaceProcessIndex == -1 || match.Index != interfaceProcessIndex)
                    {
                        return false;
                    }
                }
            }
            return base.InstanceNameChanging(oldName, newName);
        }

        public override string Description
        {
            get
            {
                return base.Description;
            }
            set
            {
                // Description changes count as a step-list change for listeners.
                base.Description = value;
                NotifyStepsChanged();
            }
        }

        /// <summary>
        /// Interface processes keep their run spaces in the separate InterfaceProcessRunSpaces
        /// array, indexed by RunSpaceIndex.
        /// </summary>
        protected override ElementRunSpace GetRunSpaceOutOfParent(ObjectRunSpace runSpace)
        {
            return runSpace.InterfaceProcessRunSpaces[RunSpaceIndex];
        }

        /// <summary>
        /// Rebuilds the array without this process's run space. The loop covers every old entry,
        /// since the old length is newLength + 1; for an old length of 3 it visits indexes 0 to 2
        /// and keeps the two that do not match. With a single entry, the array becomes null rather
        /// than empty.
        /// </summary>
        public override void RemoveExistingRunSpace(ObjectRunSpace runSpace)
        {
            ElementRunSpace existing = base.GetRunSpace(runSpace);
            int newLength = runSpace.InterfaceProcessRunSpaces.Length - 1;
            if (newLength > 0)
            {
                List<ProcessFlow> remaining = new List<ProcessFlow>(newLength);
                for (int i = 0; i <= newLength; i++)
                {
                    ProcessFlow processFlow = runSpace.InterfaceProcessRunSpaces[i];
                    if (processFlow != existing)
                    {
                        remaining.Add(processFlow);
                    }
                }
                runSpace.InterfaceProcessRunSpaces = new ProcessFlow[newLength];
                remaining.CopyTo(runSpace.InterfaceProcessRunSpaces);
                return;
            }
            runSpace.InterfaceProcessRunSpaces = null;
        }

        /// <summary>
        /// Inserts a new ProcessFlow at RunSpaceIndex, or creates a one-element array when none
        /// exists. The flow is initialized only after it is in place.
        /// </summary>
        public override void AddNewRunSpace(ObjectRunSpace runSpace)
        {
            ProcessFlow processFlow = (ProcessFlow)CreateElementRunSpace(runSpace, ((ElementRunSpace)runSpace).GetRunSpaceContext());
            if (runSpace.InterfaceProcessRunSpaces != null)
            {
                runSpace.InterfaceProcessRunSpaces = InsertItem(runSpace.InterfaceProcessRunSpaces, processFlow, RunSpaceIndex);
            }
            else
            {
                runSpace.InterfaceProcessRunSpaces = new ProcessFlow[1];
                runSpace.InterfaceProcessRunSpaces[0] = processFlow;
            }
            processFlow.Initialize(true, true);
        }

        /// <summary>
        /// Creates a step of type V and returns it cast through object to T; the cast throws if the
        /// created step is not a T.
        /// </summary>
        public T RaisePropertyChanged<T, V>(string instanceName) where T : DefinitionBase<V> where V : TypedStep<V>
        {
            return (T)(object)CreateStepOfType<V>(instanceName);
        }

        public T p<T, V>(string instanceName) where T : DefinitionBase<V> where V : TypedStep<V> => RaisePropertyChanged<T, V>(instanceName);

        /// <summary>
        /// The step type comes from TypedStep&lt;T&gt;.LoadSteps on the parent's HXo and must be a
        /// Step2, so Parent has to be set.
        /// </summary>
        public StepBase CreateStepOfType<T>(string instanceName) where T : TypedStep<T>
        {
            return AddStep((Step2)TypedStep<T>.LoadSteps(Parent.HXo), instanceName);
        }

        /// <summary>
        /// Clears the StepsChanged flag, creates the step, appends it, gives it the process's
        /// parent, runs Bz on its property group and raises the creation event. The new step is
        /// linked to nothing, and no step-list notification is raised here.
        /// </summary>
        public StepBase AddStep(Step2 type, string instanceName)
        {
            SetStepsChanged(false);
            StepBase step = type.CreateStep(instanceName, this);
            Steps().Add(step);
            ((ObjectInstance)step).Parent = Parent;
            step.propertyGroup.Bz();
            if (Parent != null)
            {
                Parent.RaiseObjectCreated(step);
            }
            return step;
        }

        /// <summary>
        /// Finds the first step whose exact type is BeginStepInstance, so subclasses do not match,
        /// and caches its index. When none is found, the search repeats on every call and null is
        /// returned.
        /// </summary>
        public BeginStepInstance BeginStep()
        {
            if (beginStepIndex == -1)
            {
                beginStepIndex = Steps().FindIndex(step => step.GetType() == typeof(BeginStepInstance));
            }
            if (beginStepIndex != -1)
            {
                return (BeginStepInstance)Steps()[beginStepIndex];
            }
            return null;
        }

        /// <summary>
        /// Same lookup and caching as BeginStep, for the end step.
        /// </summary>
        public EndStepInstance EndStep()
        {
            if (endStepIndex == -1)
            {
                endStepIndex = Steps().FindIndex(step => step.GetType() == typeof(EndStepInstance));
            }
            if (endStepIndex != -1)
            {
                return (EndStepInstance)Steps()[endStepIndex];
            }
            return null;
        }

        /// <summary>
        /// Only one incoming exit can be chosen for a relink. The choice is made by IncomingExitChooser.Choose through
        /// the IExitInfo adapter, and the chosen item is unwrapped back to its Connector.
        /// </summary>
        private Connector ChooseExit(List<Connector> exits)
        {
            return ((ExitConnectorAdapter)IncomingExitChooser.Choose(exits.ConvertAll<IExitInfo>(exit => new ExitConnectorAdapter(exit)))).GetExit();
        }

        /// <summary>
        /// Points the chosen exit of predecessorStep at step and records that exit with its former
        /// target, so RestoreStepHandle can reverse the change. The exits of step itself are left
        /// alone, so the former target is not reattached after step.
        /// </summary>
        public StepLinkState ConnectStepExitOfType(StepBase step, StepBase predecessorStep, StepExitType exitType)
        {
            StepLinkState state = default(StepLinkState);
            switch (exitType)
            {
                case StepExitType.Main:
                    state.Exit = predecessorStep.PrimaryExit;
                    break;

                case StepExitType.Alternate:
                    state.Exit = predecessorStep.AlternateExit;
                    break;

                case StepExitType.SecondAlternate:
                    state.Exit = predecessorStep.SecondAlternateExit;
                    break;
            }
            state.Target = state.Exit.LinkedEntryPoint;
            state.Exit.A(step);
            NotifyStepsChanged();
            return state;
        }

        /// <summary>
        /// Splices step in front of successorStep. One incoming exit of the successor, picked by
        /// ChooseExit, is redirected to step, and the primary exit of step is linked to the
        /// successor's input. Only that one predecessor moves. The returned state holds the exit
        /// and the successor's input.
        /// </summary>
        public StepLinkState InsertStepBefore(StepBase step, StepBase successorStep)
        {
            StepLinkState state = default(StepLinkState);
            state.Exit = ChooseExit(successorStep.InputPort.ElementItems);
            state.Exit.A(step);
            state.Target = successorStep.InputPort;
            step.PrimaryExit.A(state.Target);
            NotifyStepsChanged();
            return state;
        }

        /// <summary>
        /// Links the predecessor's chosen exit to the first pasted step. The returned state holds
        /// only that exit, and its Target stays default. An unknown exit type throws
        /// ArgumentException before any link changes.
        /// </summary>
        public object PasteStepsAfter(IEnumerable<StepBase> stepsToInsert, StepBase firstStep, StepBase lastStep, StepBase predecessorStep, StepExitType predecessorExitType)
        {
            StepLinkState state = default(StepLinkState);
            Connector exit;
            switch (predecessorExitType)
            {
                case StepExitType.Main:
                    exit = predecessorStep.PrimaryExit;
                    break;

                case StepExitType.Alternate:
                    exit = predecessorStep.AlternateExit;
                    break;

                case StepExitType.SecondAlternate:
                    exit = predecessorStep.SecondAlternateExit;
                    break;

                default:
                    throw new ArgumentException();
            }
            state.Exit = exit;
            state.Exit.A(firstStep);
            NotifyStepsChanged();
            return state;
        }

        /// <summary>
        /// Places a pasted chain before successorStep. One incoming exit of the successor is moved
        /// to firstStep, and the chosen exit of lastStep is linked to the successor's input.
        /// </summary>
        public object PasteStepsBefore(IEnumerable<StepBase> stepsToInsert, StepBase firstStep, StepBase lastStep, StepExitType lastStepExitType, StepBase successorStep)
        {
            StepLinkState state = default(StepLinkState);
            state.Exit = ChooseExit(successorStep.InputPort.ElementItems);
            state.Exit.A(firstStep);
            state.Target = successorStep.InputPort;
            Connector exit;
            switch (lastStepExitType)
            {
                case StepExitType.Main:
                    exit = lastStep.PrimaryExit;
                    break;

                case StepExitType.Alternate:
                    exit = lastStep.AlternateExit;
                    break;

                case StepExitType.SecondAlternate:
                    exit = lastStep.SecondAlternateExit;
                    break;

                default:
                    throw new ArgumentException();
            }
            exit.A(state.Target);
            NotifyStepsChanged();
            return state;
        }

        /// <summary>
        /// Splices step out of the primary path without removing it from Steps(). Its primary exit
        /// is unlinked from the successor. Every exit that entered step is pointed at that
        /// successor, or left unlinked if there was none, and the input list of step is emptied.
        /// Alternate exits are untouched. For example, A→B→C becomes A→C with B isolated.
        /// </summary>
        public void DetachStep(StepBase step)
        {
            EntryPointPropertyInstance successor = step.PrimaryExit.LinkedEntryPoint;
            if (successor != null)
            {
                successor.ElementItems.Remove(step.PrimaryExit);
                step.PrimaryExit.LinkedEntryPoint = null;
            }
            foreach (Connector incoming in step.InputPort.ElementItems)
            {
                incoming.LinkedEntryPoint = successor;
                if (successor != null)
                {
                    successor.ElementItems.Add(incoming);
                }
            }
            step.InputPort.ElementItems.Clear();
        }

        /// <summary>
        /// Cuts one exit from its target. With removeOrphans set, a target left with no incoming
        /// exits is removed in turn through RemoveStepCore. A chain reached only through this exit
        /// is therefore removed step by step, and each removal adds its own snapshot.
        /// </summary>
        private void DisconnectExit(Connector exit, bool removeOrphans, RemovalMode mode, List<StepStateSnapshot> snapshots)
        {
            if (exit != null && exit.LinkedEntryPoint != null)
            {
                exit.LinkedEntryPoint.ElementItems.Remove(exit);
                if (removeOrphans && exit.LinkedEntryPoint.ElementItems.Count == 0)
                {
                    RemoveStepCore(exit.LinkedEntryPoint.Source, removeOrphans, mode, snapshots);
                }
                exit.LinkedEntryPoint = null;
            }
        }

        /// <summary>
        /// Takes the snapshot before any link changes so Restore can relink the step. In Disconnect
        /// mode the primary exit is simply cut. In any other mode the successor is kept and every
        /// incoming exit is moved onto it, which splices the step out. If the primary exit loops
        /// back to the step itself, the successor is dropped, so incoming exits end up unlinked
        /// rather than pointing at the removed step.
        /// </summary>
        private void RemoveStepCore(StepBase step, bool removeOrphans, RemovalMode mode, List<StepStateSnapshot> snapshots)
        {
            snapshots.Add(new StepStateSnapshot(step, this));
            EntryPointPropertyInstance successor = null;
            if (mode == RemovalMode.Disconnect)
            {
                DisconnectExit(step.PrimaryExit, removeOrphans, mode, snapshots);
            }
            else
            {
                successor = step.PrimaryExit.LinkedEntryPoint;
                if (successor != null)
                {
                    successor.ElementItems.Remove(step.PrimaryExit);
                    step.PrimaryExit.LinkedEntryPoint = null;
                    if (successor.Source == step)
                    {
                        successor = null;
                    }
                }
            }
            foreach (Connector incoming in step.InputPort.ElementItems)
            {
                incoming.LinkedEntryPoint = successor;
                if (successor != null)
                {
                    successor.ElementItems.Add(incoming);
                }
            }
            step.InputPort.ElementItems.Clear();
            // Alternate exits are always cut, whatever the mode, and may remove orphans.
            DisconnectExit(step.AlternateExit, removeOrphans, RemovalMode.Disconnect, snapshots);
            DisconnectExit(step.SecondAlternateExit, removeOrphans, RemovalMode.Disconnect, snapshots);
            Steps().Remove(step);
            if (Parent != null)
            {
                Parent.RaiseObjectDeleted(step);
            }
            SetStepsChanged(false);
        }

        /// <summary>
        /// Refuses null, the begin and end steps and steps not in this process with
        /// ArgumentException. Returns the snapshot list as undo data: the step's own snapshot comes
        /// first, followed by any orphans removed through its alternate exits.
        /// </summary>
        public object RemoveStep(StepBase step, bool removeOrphans)
        {
            if (step == null || step == BeginStep() || step == EndStep() || !Steps().Contains(step))
            {
                throw new ArgumentException();
            }
            List<StepStateSnapshot> snapshots = new List<StepStateSnapshot>();
            RemoveStepCore(step, removeOrphans, RemovalMode.Bypass, snapshots);
            NotifyStepsChanged();
            return snapshots;
        }

        /// <summary>
        /// Restores the last removed step first. List.Reverse flips the stored list in place, and
        /// each snapshot throws if it is restored a second time.
        /// </summary>
        public void UndoRemoveStep(object data)
        {
            List<StepStateSnapshot> snapshots = (List<StepStateSnapshot>)data;
            snapshots.Reverse();
            foreach (StepStateSnapshot snapshot in snapshots)
            {
                snapshot.Restore();
            }
            NotifyStepsChanged();
        }

        /// <summary>
        /// Cuts a chain out of the flow and joins its outside predecessor to what followed it. The
        /// chosen exit of lastStep is unlinked first and its old successor is kept. The first
        /// incoming exit of firstStep whose owner lies outside the range is then pointed at that
        /// successor. For example, removing B and C from A→B→C→D leaves A→D. First throws when
        /// every incoming exit comes from inside the range.
        /// </summary>
        public object RemoveStepRange(IEnumerable<StepBase> stepsToRemove, StepBase firstStepToRemove, StepBase lastStepToRemove, StepExitType lastStepExitType)
        {
            StepBase successorStep = null;
            if (lastStepToRemove != null)
            {
                successorStep = ReconnectExit(lastStepToRemove, lastStepExitType, null);
            }
            Connector incomingExit = firstStepToRemove.InputPort.ElementItems.First(exit => !stepsToRemove.Contains(exit.OwnerStep));
            StepBase predecessorStep = incomingExit.OwnerStep;
            // The predecessor's exit must have led to firstStep; otherwise the range is not a
            // chain entered at firstStep, and the method throws with the outer links already
            // changed.
            if (ReconnectExit(predecessorStep, incomingExit, successorStep) != firstStepToRemove)
            {
                throw new InvalidOperationException();
            }
            List<StepStateSnapshot> snapshots = new List<StepStateSnapshot>();
            // Steps are removed in Bypass mode without orphan removal, because the range was
            // already cut off from both sides above.
            foreach (StepBase step in stepsToRemove)
            {
                RemoveStepCore(step, false, RemovalMode.Bypass, snapshots);
            }
            NotifyStepsChanged();
            // The handle records both joins, so RestoreSteps can put B and C back and relink A to
            // B and C to D.
            return new RestoreStepsHandle(this, snapshots, firstStepToRemove, lastStepToRemove, lastStepExitType, predecessorStep, predecessorStep.GetExitType(incomingExit), successorStep);
        }

        /// <summary>
        /// Accepts either a RestoreStepsHandle from RemoveStepRange or the snapshot list from
        /// RemoveStep; anything else throws ArgumentException. A handle calls back into this method
        /// with its snapshot list, so the notification happens in that inner call. Here Reverse is
        /// the LINQ version and leaves the stored list untouched.
        /// </summary>
        public void RestoreSteps(object data)
        {
            RestoreStepsHandle handle = data as RestoreStepsHandle;
            if (handle != null)
            {
                handle.Restore();
                return;
            }
            IEnumerable<StepStateSnapshot> snapshots = data as IEnumerable<StepStateSnapshot>;
            if (!(data is IEnumerable<StepStateSnapshot>))
            {
                throw new ArgumentException();
            }
            foreach (StepStateSnapshot snapshot in snapshots.Reverse())
            {
                snapshot.Restore();
            }
            NotifyStepsChanged();
        }

        /// <summary>
        /// Lifts step out of its place. Its primary target is saved and disconnected, and one
        /// incoming exit chosen by ChooseExit is then pointed at that target, so the flow goes
        /// around step. Returns the chosen exit and the old target.
        /// </summary>
        private StepLinkState UnlinkStep(StepBase step)
        {
            StepLinkState state = default(StepLinkState);
            state.Target = step.PrimaryExit.LinkedEntryPoint;
            step.PrimaryExit.Disconnect();
            state.Exit = ChooseExit(step.InputPort.ElementItems);
            state.Exit.A(state.Target);
            return state;
        }

        /// <summary>
        /// Moves step to sit before successorStep and returns a handle for RestoreStep.
        /// </summary>
        public object ConnectStepExit(StepBase step, StepBase successorStep)
        {
            StepLinkState unlinkState = UnlinkStep(step);
            StepLinkState linkState = InsertStepBefore(step, successorStep);
            return new RestoreStepHandle(step, this, unlinkState, linkState);
        }

        /// <summary>
        /// Moves step onto the given exit of predecessorStep and returns a handle for RestoreStep.
        /// </summary>
        public object ConnectStepExit(StepBase step, StepBase predecessorStep, StepExitType exitType)
        {
            StepLinkState unlinkState = UnlinkStep(step);
            StepLinkState linkState = ConnectStepExitOfType(step, predecessorStep, exitType);
            return new RestoreStepHandle(step, this, unlinkState, linkState);
        }

        /// <summary>
        /// data must be a RestoreStepHandle from ConnectStepExit; any other type throws
        /// InvalidCastException.
        /// </summary>
        public void RestoreStep(object data)
        {
            ((RestoreStepHandle)data).Restore();
            NotifyStepsChanged();
        }

        /// <summary>
        /// An exit type outside the three cases leaves exit null, so the call below changes no link
        /// but still notifies and returns null.
        /// </summary>
        public StepBase ReconnectExit(StepBase predecessorStep, StepExitType exitType, StepBase newSuccessorStep)
        {
            Connector exit = null;
            switch (exitType)
            {
                case StepExitType.Main:
                    exit = predecessorStep.PrimaryExit;
                    break;

                case StepExitType.Alternate:
                    exit = predecessorStep.AlternateExit;
                    break;

                case StepExitType.SecondAlternate:
                    exit = predecessorStep.SecondAlternateExit;
                    break;
            }
            return ReconnectExit(predecessorStep, exit, newSuccessorStep);
        }

        /// <summary>
        /// Points exit at newSuccessorStep and returns the step it led to before, or null.
        /// RemoveStepRange passes null here when it detaches a range. Notification happens even
        /// when exit is null.
        /// </summary>
        public StepBase ReconnectExit(StepBase predecessorStep, Connector exit, StepBase newSuccessorStep)
        {
            StepBase oldSuccessorStep = null;
            if (exit != null)
            {
                if (exit.LinkedEntryPoint != null)
                {
                    oldSuccessorStep = exit.LinkedEntryPoint.Source;
                }
                exit.A(newSuccessorStep);
            }
            NotifyStepsChanged();
            return oldSuccessorStep;
        }

        protected override void InstanceNameChanged(string oldName, string newName)
        {
            base.InstanceNameChanged(oldName, newName);
            NotifyStepsChanged();
        }

        /// <summary>
        /// Remembers the property being edited; PropertyUpdated clears it again only when called
        /// for that same property.
        /// </summary>
        public override void PropertyUpdating(PropertyInstance property)
        {
            updatingProperty = property;
            base.PropertyUpdating(property);
        }

        /// <summary>
        /// Changing the state-variable property outside undo replaces the token definition and
        /// instance. The old instance is destroyed, and a non-empty value creates a fresh one.
        /// Undo paths never create or destroy tokens here.
        /// </summary>
        public override object PropertyUpdated(PropertyInstance property, bool isUndo, object data)
        {
            if (updatingProperty == property)
            {
                updatingProperty = null;
            }
            if (!isUndo && (object)property == StateVariables())
            {
                if (property.HXJ != null && property.HXJ != string.Empty)
                {
                    if (tokenInstance != null && tokenDefinition != null)
                    {
                        tokenDefinition.DestroyInstance(tokenInstance);
                    }
                    tokenDefinition = (TokenDefinition)StateVariables().bK();
                    tokenInstance = tokenDefinition.CreateInstance(TokenInstanceName) as TokenInstance;
                }
                else
                {
                    if (tokenInstance != null && tokenDefinition != null)
                    {
                        tokenDefinition.DestroyInstance(tokenInstance);
                    }
                    tokenDefinition = null;
                    tokenInstance = null;
                }
            }
            object result;
            // An edit to a repeat-group row cell leads to I(null) being called on the same column
            // of every other row of its group.
            if (property is RepeatGroupRow && property.BW() != null)
            {
                RepeatGroup repeatGroup = property.BW().dvO;
                ClearColumnInOtherRows(property, repeatGroup);
            }
            NotifyStepsChanged();
            result = base.PropertyUpdated(property, isUndo, data);
            // When the base yields no result for the input-argument state-variable name, the row
            // index of the edited cell is passed with the undo data to the state-variable
            // listener, and the listener's answer becomes the return value.
            if (result == null && property.Bv().Name == "InputArgumentStateVariableName")
            {
                int rowIndex = property.BW().dvP;
                result = StateVariableListenerAccess().ResolveValue(rowIndex, data);
            }
            return result;
        }

        /// <summary>
        /// Resolution runs only when no property update is pending; during an update,
        /// PropertyUpdated handles the same name itself.
        /// </summary>
        public override void PostCompileCheck(PropertyInstance toCheck, string nameUsed, ref string errors)
        {
            if (updatingProperty == null && toCheck.Bv().Name == "InputArgumentStateVariableName")
            {
                int rowIndex = toCheck.BW().dvP;
                StateVariableListenerAccess().ResolveValue(rowIndex, null);
            }
            base.PostCompileCheck(toCheck, nameUsed, ref errors);
        }

        /// <summary>
        /// With three rows and an edit in column 1 of row 1, rows 0 and 2 have I(null) called on
        /// their column-1 cells. Cells that are not RepeatGroupRow are skipped, and so is the
        /// edited cell itself. A null repeat group does nothing.
        /// </summary>
        private static void ClearColumnInOtherRows(PropertyInstance property, RepeatGroup repeatGroup)
        {
            if (repeatGroup != null)
            {
                int column = property.Bv().dup;
                foreach (TableRow row in repeatGroup.HXN)
                {
                    RepeatGroupRow other = row[column] as RepeatGroupRow;
                    if (other != null && other != property)
                    {
                        other.I(null);
                    }
                }
            }
        }

        /// <summary>
        /// Steps report renames, changes and type changes through these methods so listeners and
        /// the parent model refresh.
        /// </summary>
        internal void OnStepRenamed(StepBase step, string oldInstanceName)
        {
            NotifyStepsChanged();
        }

        internal void OnStepChanged(StepBase step)
        {
            NotifyStepsChanged();
        }

        internal void NotifyRepeatGroupB(StepBase step)
        {
            NotifyStepsChanged();
        }

        internal void OnStepPropertyChanged(StepBase step)
        {
            NotifyStepsChanged();
        }

        internal void OnStepTypeChanged(Step2 type)
        {
            NotifyStepsChanged();
        }

        /// <summary>
        /// A local override counts only when the process belongs to facility, is marked as an
        /// override and does not override a bound interface process. A process with any other
        /// parent is marked FromOtherObject. IsInterfaceProcess is set whenever an interface index
        /// is held, independently of the other two flags.
        /// </summary>
        public new PasteFlags IsInHierarchyOf(FacilityModel facility)
        {
            PasteFlags flags = default(PasteFlags);
            if (Parent == facility && isOverride && !IsOverrideOfBoundProcess())
            {
                flags.IsLocalOverride = true;
            }
            else if (Parent != facility)
            {
                flags.FromOtherObject = true;
            }
            if (interfaceProcessIndex != -1)
            {
                flags.IsInterfaceProcess = true;
            }
            return flags;
        }

        /// <summary>
        /// True by default; WriteXml3 stores the value only when it is false.
        /// </summary>
        public bool ShowAsUserExecutableProcess()
        {
            return showAsUserExecutableProcess;
        }

        /// <summary>Marks the process as read from the clipboard (the selection's paste sets it).</summary>
        public void SetPasted(bool value)
        {
            pasted = value;
        }

        public void SetShowAsUserExecutableProcess(bool value)
        {
            showAsUserExecutableProcess = value;
        }

        public override int IconIndex
        {
            get
            {
                return 13;
            }
        }

        public override AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get
            {
                return AutoCompleteChoiceType.Process;
            }
        }

        public override ColorIndex AutoCompleteChoiceIconIndex
        {
            get
            {
                return ColorIndex.Member6;
            }
        }

        /// <summary>
        /// Sets the token action default by the number context.L() returns: up to 8 gives action 0,
        /// above 8 and below 77 gives action 1, and 77 or more keeps the current value. Base
        /// defaults are loaded afterwards.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
        {
            if (context.L() <= 8)
            {
                TokenAction().HXJ = ((TokenProcessingAction)0).ToString();
            }
            if (context.L() > 8 && context.L() < 77)
            {
                TokenAction().HXJ = ((TokenProcessingAction)1).ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Writes the Process element. Attributes appear only for non-default values: IsOverride
        /// only when true, ShowAsUserExecutableProcess only when false and Scope only when public.
        /// The base content follows, then a Steps element with every step except the begin and end
        /// steps.
        /// </summary>
        public void WriteXml3(XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement(ProcessXmlName);
            XmlHelper.a(writer, NameXmlName, InstanceName);
            if (isOverride)
            {
                XmlHelper.a(writer, "IsOverride", "True");
            }
            if (!ShowAsUserExecutableProcess())
            {
                XmlHelper.a(writer, "ShowAsUserExecutableProcess", "False");
            }
            if (interfaceProcessIndex != -1)
            {
                string interfaceProcessName = null;
                if (Parent != null)
                {
                    interfaceProcessName = FacilityModel.GetInterfaceProcessName(ObjectClassKind, interfaceProcessIndex);
                }
                if (!string.IsNullOrEmpty(interfaceProcessName))
                {
                    // The ID has the form Class.Name, for example Object.Run, which LoadProcess
                    // splits on the dot back into the enum value and the name.
                    string interfaceProcessId = ObjectClassKind.ToString() + "." + interfaceProcessName;
                    XmlHelper.a(writer, "InterfaceProcessID", interfaceProcessId);
                }
            }
            if (BeginStep().PrimaryExit.LinkedEntryPoint != null)
            {
                // BeginStepID records the position in Steps() of the step the begin step leads to;
                // ReadXml3 turns it into a pending connection.
                XmlHelper.a(writer, "BeginStepID", Steps().IndexOf(BeginStep().PrimaryExit.LinkedEntryPoint.Source).ToString());
            }
            if (GetScope() == ElementScope.Public)
            {
                XmlHelper.a(writer, "Scope", "Public");
            }
            if (!string.IsNullOrEmpty(processCategory))
            {
                XmlHelper.a(writer, "Category", processCategory);
            }
            if (!string.IsNullOrEmpty(Description))
            {
                XmlHelper.a(writer, "Description", Description);
            }
            // Written under the ExcludedFromLimits name and only when true; ReadXml3 sets it back
            // as its last step.
            if (StepsChanged())
            {
                XmlHelper.A(writer, "ExcludedFromLimits", StepsChanged());
            }
            WriteXml(writer, context);
            writer.WriteStartElement("Steps");
            for (int i = 0; i < Steps().Count; i++)
            {
                StepBase step = Steps()[i];
                if (!(step is BeginStepInstance) && !(step is EndStepInstance))
                {
                    step.WriteToXml(writer, context, StepBase.WriteContext.Standalone, null);
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes first, then the children, offering each child to the base reader
        /// and then to ReadSteps. The begin-step link is added to pendingConnections during the
        /// attribute pass, so it is resolved together with the step links when the Steps element
        /// ends.
        /// </summary>
        internal void ReadXml3(XmlReader reader, LoadContext context)
        {
            reader.MoveToContent();
            List<PendingConnection> pendingConnections = new List<PendingConnection>();
            int beginStepId = -1;
            bool excludedFromLimits = false;
            bool unresolvedConnections = false;
            XmlHelper.A(reader, ProcessXmlName, new XmlHelper.ElementReadAction(processReader =>
            {
                if (NameComparer.A(processReader.GetAttribute("Scope"), "Public"))
                {
                    SetScope(ElementScope.Public);
                }
                string category = processReader.GetAttribute("Category");
                if (!string.IsNullOrEmpty(category))
                {
                    // Going through the property setter raises CategoryChanged, and setting
                    // Description below also notifies listeners.
                    ProcessCategory = category;
                }
                string description = processReader.GetAttribute("Description");
                if (!string.IsNullOrEmpty(description))
                {
                    Description = description;
                }
                XmlHelper.A(reader, "ExcludedFromLimits", new Action<bool>(value => excludedFromLimits = value));
                XmlHelper.A(reader, "ShowAsUserExecutableProcess", new Action<bool>(value => SetShowAsUserExecutableProcess(value)));
                string beginStepAttribute = processReader.GetAttribute("BeginStepID");
                if (!string.IsNullOrEmpty(beginStepAttribute))
                {
                    int.TryParse(beginStepAttribute, out beginStepId);
                }
                if (beginStepId != -1)
                {
                    pendingConnections.Add(new PendingConnection { Exit = BeginStep().PrimaryExit, StepIndex = beginStepId });
                }
            }), new XmlHelper.ElementHandler(childReader =>
            {
                if (ReadXml(reader, context))
                {
                    return true;
                }
                IEnumerable<StepBase> readSteps;
                StepBase firstStep;
                StepBase lastStep;
                StepExitType lastStepExitType;
                if (ReadSteps(reader, context, pendingConnections, ref unresolvedConnections, out readSteps, out firstStep, out lastStep, out lastStepExitType))
                {
                    return true;
                }
                return false;
            }));
            // Parent must be set here, since the warning names the parent object.
            if (unresolvedConnections)
            {
                context.AddWarning(string.Format("Process '{0}' of object '{1}' had step connections that could not be resolved.", InstanceName, Parent.Name), null);
            }
            // Unreachable steps are dropped before the flag is set, because each RemoveStep resets
            // it to false through RemoveStepCore.
            RemoveUnreachableSteps();
            SetStepsChanged(excludedFromLimits);
        }

        /// <summary>Reads pasted steps into the process, as ReadSteps reads them.</summary>
        public bool PasteSteps(XmlReader reader, LoadContext context, List<PendingConnection> pendingConnections, ref bool unresolvedConnections, out IEnumerable<StepBase> readSteps, out StepBase firstStep, out StepBase lastStep, out StepExitType lastStepExitType)
            => ReadSteps(reader, context, pendingConnections, ref unresolvedConnections, out readSteps, out firstStep, out lastStep, out lastStepExitType);

        /// <summary>
        /// Reads a Steps element when loading and when pasting. FirstStepID, LastStepID and
        /// LastStepExitType describe the ends of a pasted chain. When XmlHelper.A returns false,
        /// the method returns false with an empty step list, null end steps and StepExitType.None.
        /// </summary>
        public bool ReadSteps(
            XmlReader reader,
            LoadContext context,
            List<PendingConnection> pendingConnections,
            ref bool unresolvedConnections,
            out IEnumerable<StepBase> readSteps,
            out StepBase firstStep,
            out StepBase lastStep,
            out StepExitType lastStepExitType)
        {
            Dictionary<int, int> stepIndexMap = new Dictionary<int, int>();
            unresolvedConnections = false;
            firstStep = null;
            lastStep = null;
            lastStepExitType = StepExitType.None;
            List<StepBase> stepsRead = new List<StepBase>();
            bool missingConnection = false;
            int firstStepId = -1;
            int lastStepId = -1;
            StepExitType readExitType = StepExitType.None;
            if (XmlHelper.A(reader, "Steps", new XmlHelper.ElementReadAction(stepsReader =>
            {
                string attribute = stepsReader.GetAttribute("FirstStepID");
                if (!string.IsNullOrEmpty(attribute))
                {
                    int.TryParse(attribute, out firstStepId);
                }
                attribute = stepsReader.GetAttribute("LastStepID");
                if (!string.IsNullOrEmpty(attribute))
                {
                    int.TryParse(attribute, out lastStepId);
                }
                XmlHelper.A<StepExitType>(stepsReader, "LastStepExitType", new Action<StepExitType>(value => readExitType = value));
            }), null, new XmlHelper.ElementHandler(stepReader =>
            {
                // ReadStep calls back with the step's ID from the file, and the map stores the
                // position of the last step in Steps() at that moment.
                StepBase step = StepBase.ReadStep(reader, context, this, pendingConnections, new Action<int>(id => stepIndexMap[id] = Steps().Count - 1));
                if (step != null)
                {
                    stepsRead.Add(step);
                    return true;
                }
                return false;
            }), new XmlHelper.ElementEnder(endReader =>
            {
                // Runs when the Steps element ends, so a link may point forward to a step read
                // later. An ID that maps to no step marks the result unresolved. A mapped index
                // outside the list is skipped without that mark.
                foreach (PendingConnection pending in pendingConnections)
                {
                    int index = -1;
                    if (stepIndexMap.TryGetValue(pending.StepIndex, out index))
                    {
                        if (index >= 0 && index < Steps().Count)
                        {
                            StepBase step = Steps()[index];
                            if (step != null)
                            {
                                pending.Exit.A(step);
                            }
                        }
                    }
                    else
                    {
                        missingConnection = true;
                    }
                }
            })))
            {
                // The values read are checked once the whole file is read (the nodes and elements
                // they name come later), as AddStep checks a new step's defaults.
                context.AddPostLoadAction(() => stepsRead.ForEach(step => step.propertyGroup.Bz()));
                readSteps = stepsRead;
                unresolvedConnections = missingConnection;
                int index;
                // The chain's ends are looked up through the same ID map; an ID not in the map
                // leaves firstStep or lastStep null.
                if (stepIndexMap.TryGetValue(firstStepId, out index))
                {
                    firstStep = Steps()[index];
                }
                if (stepIndexMap.TryGetValue(lastStepId, out index))
                {
                    lastStep = Steps()[index];
                }
                lastStepExitType = readExitType;
                return true;
            }
            readSteps = Array.Empty<StepBase>();
            return false;
        }

        /// <summary>
        /// Marks steps reachable from the begin step, then removes the rest from the highest index
        /// down, so a removal never shifts the indexes still to be checked. With five steps where 1
        /// and 3 are unreachable, step 3 goes first and step 1 is still at index 1. Begin and end
        /// steps are kept even when unreachable.
        /// </summary>
        private void RemoveUnreachableSteps()
        {
            bool[] reachable = new bool[Steps().Count];
            ForEachReachableStep(step => reachable[Steps().IndexOf(step)] = true);
            for (int i = reachable.Length - 1; i >= 0; i--)
            {
                if (!reachable[i])
                {
                    StepBase step = Steps()[i];
                    if (step != BeginStep() && step != EndStep())
                    {
                        RemoveStep(step, false);
                    }
                }
            }
        }

        private void ForEachReachableStep(Action<StepBase> action)
        {
            VisitSteps(BeginStep(), action, new List<StepBase>());
        }

        /// <summary>
        /// Depth-first walk from the given step along the primary and both alternate exits.
        /// processedSteps stops the walk from looping on cycles, since a step can feed back into
        /// its own input.
        /// </summary>
        private void VisitSteps(StepBase step, Action<StepBase> action, List<StepBase> processedSteps)
        {
            if (!processedSteps.Contains(step))
            {
                action(step);
                processedSteps.Add(step);
                if (step.PrimaryExit != null && step.PrimaryExit.LinkedEntryPoint != null)
                {
                    VisitSteps(step.PrimaryExit.LinkedEntryPoint.Source, action, processedSteps);
                }
                if (step.AlternateExit != null && step.AlternateExit.LinkedEntryPoint != null)
                {
                    VisitSteps(step.AlternateExit.LinkedEntryPoint.Source, action, processedSteps);
                }
                if (step.SecondAlternateExit != null && step.SecondAlternateExit.LinkedEntryPoint != null)
                {
                    VisitSteps(step.SecondAlternateExit.LinkedEntryPoint.Source, action, processedSteps);
                }
            }
        }

        /// <summary>
        /// Tries the base name first, then appends _1, _2 and so on until no process in the parent
        /// has that Name. With Run and Run_1 taken, Run becomes Run_2.
        /// </summary>
        private static string MakeUniqueName(string baseName, FacilityModel parent)
        {
            string candidate = baseName;
            int suffix = 1;
            while (parent.Experiments2.Find(process => process.Name == candidate) != null)
            {
                candidate = baseName + "_" + suffix.ToString();
                suffix++;
            }
            return candidate;
        }

        /// <summary>
        /// Same as LoadProcess.
        /// </summary>
        public static ProcessElement CreateFromXml(XmlReader reader, LoadContext context, FacilityModel parent, PasteMode mode) => LoadProcess(reader, context, parent, mode);

        /// <summary>
        /// Everything runs inside the parent's suspend scope. Change notification is raised only
        /// once, after the scope ends and the process is fully loaded. In desktop copy-paste, an
        /// override marker reuses an existing process with the same name. Otherwise an interface
        /// process ID maps to the matching interface process. Only when neither applies is a new
        /// process added. WarningException always propagates. Other exceptions are swallowed only when
        /// context.K() allows it, and then the partly built process is removed and null is
        /// returned.
        /// </summary>
        public static ProcessElement LoadProcess(XmlReader reader, LoadContext context, FacilityModel parent, PasteMode mode)
        {
            ProcessElement process = null;
            ProcessElement overriddenProcess = null;
            using (parent.SuspendScope())
            {
                try
                {
                    if (reader.Name == ProcessXmlName)
                    {
                        string name = reader.GetAttribute(NameXmlName);
                        string interfaceProcessId = reader.GetAttribute("InterfaceProcessID");
                        // The fixup may rewrite both the name and the interface ID before they are
                        // used.
                        parent.DoInterfaceProcessNameFixup(context, ref name, ref interfaceProcessId);
                        if (mode == PasteMode.DesktopCopyPaste)
                        {
                            bool isOverrideProcess = false;
                            XmlHelper.A(reader, "IsOverride", new Action<bool>(value => isOverrideProcess = value));
                            if (isOverrideProcess)
                            {
                                ProcessElement existingProcess = parent.Experiments2.Find(item => item.InstanceName == name);
                                if (existingProcess != null)
                                {
                                    process = parent.OverrideProcessEmpty(existingProcess, false);
                                    overriddenProcess = existingProcess;
                                }
                            }
                            if (!string.IsNullOrEmpty(interfaceProcessId) && process == null)
                            {
                                // An ID whose name part holds another dot splits into more than
                                // two parts and is ignored, and so is one with an unknown class or
                                // an unknown name.
                                string[] idParts = interfaceProcessId.Split(new[] { '.' }, StringSplitOptions.None);
                                if (idParts.Length == 2)
                                {
                                    ObjectClass objectClass = ObjectClass.Object;
                                    if (Enum.TryParse<ObjectClass>(idParts[0], out objectClass))
                                    {
                                        int index = FacilityModel.GetInterfaceProcessIndex(objectClass, idParts[1]);
                                        if (index != -1)
                                        {
                                            process = parent.GetOrCreateInterfaceProcess(objectClass, index);
                                        }
                                    }
                                }
                            }
                        }
                        // Outside DesktopCopyPaste mode this is always the path taken.
                        if (process == null)
                        {
                            process = parent.AddProcess();
                        }
                        // Renames only when the name from the file differs from the process's
                        // current name under NameComparer.a. An override or interface process that
                        // already carries the name keeps it unchanged.
                        if (name != null && !NameComparer.a(process.InstanceName, name))
                        {
                            process.InstanceName = MakeUniqueName(name, parent);
                        }
                        process.ReadXml3(reader, context);
                        // The replacement is applied only after the override's content has been
                        // fully read.
                        if (overriddenProcess != null)
                        {
                            parent.ApplyProcessReplacement(overriddenProcess, process);
                        }
                    }
                }
                catch (global::App.Diagnostics.WarningException)
                {
                    throw;
                }
                catch (Exception ex) when (context.IsPastedContent())
                {
                    Trace.TraceError("Problem pasting process. Message: " + ex.Message);
                    if (process != null)
                    {
                        parent.RemoveConnectorOrDestroy(process);
                        process = null;
                    }
                }
            }
            // Runs after the suspend scope has ended.
            if (process != null)
            {
                process.NotifyStepsChanged();
            }
            return process;
        }

        /// <summary>
        /// Adds a Category row whose getter, setter, sorted choice list and edit callback are the
        /// private helpers below; ApplyCategoryEdit supplies the undoable edit.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext context)
        {
            PropertyGridItem category = list.AddCategory(ResourceStrings.DE());
            list.Add(new PropertyGridItem("Category", category, ProcessCategory, string.Empty, PropertyGridFeel.editlist, "Category of the process", new RestorableGridProperty<string>(new Func<string>(GetCategory), new Action<string>(SetCategoryValue), null, new Func<string[]>(GetCategoryChoices), null, null, null, null, null, new Func<object, object, object>(ApplyCategoryEdit))));
            return base.GetGridPropertyItemList(list, context);
        }

        [AdditionalPropertyBagInstanceTypeListProperty]
        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        [Category("General")]
        public string ProcessCategory
        {
            get
            {
                // Auto-created processes show the stored category formatted into a resource
                // string, with an empty string in place of null. Other processes return the stored
                // value unchanged.
                if (AutoCreated)
                {
                    return string.Format(ResourceStrings.bH(), processCategory ?? string.Empty);
                }
                return processCategory;
            }
            set
            {
                // CategoryChanged is raised with the old value on every set, even when the value
                // is the same.
                string oldProcessCategory = processCategory;
                processCategory = value;
                OnProcessCategoryChanged(oldProcessCategory);
            }
        }

        /// <summary>
        /// Sets the category and repeat count and returns their previous values for
        /// ApplyCategoryEdit to restore. The old category is read through ProcessCategory, so for
        /// an auto-created process it is the formatted text, not the stored value.
        /// </summary>
        private object SetCategory(string category, int newRepeatCount)
        {
            string oldCategory = ProcessCategory;
            int oldRepeatCount = RepeatCount();
            ProcessCategory = category;
            SetRepeatCount(newRepeatCount);
            return new CategorySnapshot { Category = oldCategory, RepeatCount = oldRepeatCount };
        }

        public void AddProcessCategoryChangedHandler(EventHandler<ProcessElement2.TokenEventArgs> handler)
        {
            CategoryChanged += handler;
        }

        public void RemoveProcessCategoryChangedHandler(EventHandler<ProcessElement2.TokenEventArgs> handler)
        {
            CategoryChanged -= handler;
        }

        private void OnProcessCategoryChanged(string oldProcessCategory)
        {
            if (CategoryChanged != null)
            {
                CategoryChanged(this, new ProcessElement2.TokenEventArgs(oldProcessCategory));
            }
        }

        /// <summary>
        /// True when the parent is the root class; Parent must be set.
        /// </summary>
        public bool IsInterfaceProcessBound()
        {
            return Parent.IsRootClass();
        }

        /// <summary>
        /// Asks whether the process at this process's RunSpaceIndex in the parent facility's list
        /// is bound. Only override processes whose parent has a parent facility are checked.
        /// </summary>
        private bool IsOverrideOfBoundProcess()
        {
            if (isOverride && Parent.ParentFacility != null && Parent.ParentFacility.Experiments2[RunSpaceIndex].IsInterfaceProcessBound())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeat-group events are routed by group: group A goes to the state-variable listener,
        /// group B to the other listener, and any other group only to the base. Inserts hand over a
        /// snapshot through RestoreSnapshot before the change and CommitAdd after it. Removals do
        /// the same with SavePendingSnapshot, given the row index, and TakePendingSnapshot.
        /// </summary>
        internal override void NotifyInsertingIntoRepeatGroup(RepeatGroup repeatGroup, object data)
        {
            if (repeatGroup == RepeatGroupA())
            {
                StateVariableListenerAccess().RestoreSnapshot(data);
            }
            else if (repeatGroup == RepeatGroupB())
            {
                RepeatGroupListenerAccess().RestoreSnapshot(data);
            }
            base.NotifyInsertingIntoRepeatGroup(repeatGroup, data);
        }

        /// <summary>
        /// For groups A and B the listener's result is returned, and the base is not called.
        /// </summary>
        internal override object NotifyInsertedIntoRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == RepeatGroupA())
            {
                return StateVariableListenerAccess().CommitAdd();
            }
            if (repeatGroup == RepeatGroupB())
            {
                return RepeatGroupListenerAccess().CommitAdd();
            }
            return base.NotifyInsertedIntoRepeatGroup(repeatGroup);
        }

        internal override void NotifyRemovingFromRepeatGroup(RepeatGroup repeatGroup, TableRow row, object preNotifyData)
        {
            if (repeatGroup == RepeatGroupA())
            {
                StateVariableListenerAccess().SavePendingSnapshot(preNotifyData, row.dvP);
            }
            else if (repeatGroup == RepeatGroupB())
            {
                RepeatGroupListenerAccess().SavePendingSnapshot(preNotifyData, row.dvP);
            }
            base.NotifyRemovingFromRepeatGroup(repeatGroup, row, preNotifyData);
        }

        /// <summary>
        /// As with inserts, the base is skipped for groups A and B.
        /// </summary>
        internal override object NotifyRemovedFromRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == RepeatGroupA())
            {
                return StateVariableListenerAccess().TakePendingSnapshot();
            }
            if (repeatGroup == RepeatGroupB())
            {
                return RepeatGroupListenerAccess().TakePendingSnapshot();
            }
            return base.NotifyRemovedFromRepeatGroup(repeatGroup);
        }

        /// <summary>
        /// Swaps are mirrored into the listener here and committed in NotifySwappedInRepeatGroup;
        /// the base is called for every group in both.
        /// </summary>
        internal override void NotifySwappingInRepeatGroup(RepeatGroup repeatGroup, int index1, int index2)
        {
            if (repeatGroup == RepeatGroupA())
            {
                StateVariableListenerAccess().SwapItems(index1, index2);
            }
            else if (repeatGroup == RepeatGroupB())
            {
                RepeatGroupListenerAccess().SwapItems(index1, index2);
            }
            base.NotifySwappingInRepeatGroup(repeatGroup, index1, index2);
        }

        internal override void NotifySwappedInRepeatGroup(RepeatGroup repeatGroup)
        {
            if (repeatGroup == RepeatGroupA())
            {
                StateVariableListenerAccess().CommitChange();
            }
            else if (repeatGroup == RepeatGroupB())
            {
                RepeatGroupListenerAccess().CommitChange();
            }
            base.NotifySwappedInRepeatGroup(repeatGroup);
        }

        /// <summary>
        /// The row's first cell is passed, and that cell's own column index decides which column of
        /// the other rows is affected.
        /// </summary>
        public override void NotifyRepeatGroupRowRemoved(RepeatGroup repeatGroup, TableRow row)
        {
            if (repeatGroup == RepeatGroupA())
            {
                ClearColumnInOtherRows(row[0], RepeatGroupA());
            }
            else if (repeatGroup == RepeatGroupB())
            {
                ClearColumnInOtherRows(row[0], RepeatGroupB());
            }
            base.NotifyRepeatGroupRowRemoved(repeatGroup, row);
        }

        public override void NotifyRepeatGroupRowInserted(RepeatGroup repeatGroup, TableRow row, int index, object restoreHandle)
        {
            if (repeatGroup == RepeatGroupA())
            {
                ClearColumnInOtherRows(row[0], RepeatGroupA());
            }
            else if (repeatGroup == RepeatGroupB())
            {
                ClearColumnInOtherRows(row[0], RepeatGroupB());
            }
            base.NotifyRepeatGroupRowInserted(repeatGroup, row, index, restoreHandle);
        }

        private string GetCategory()
        {
            return ProcessCategory;
        }

        private void SetCategoryValue(string value)
        {
            ProcessCategory = value;
        }

        /// <summary>
        /// Collects the distinct non-empty categories of the parent's processes and sorts them, so
        /// B, A, B and an empty category give A, B. Auto-created processes add their formatted
        /// category text.
        /// </summary>
        private string[] GetCategoryChoices()
        {
            Dictionary<string, string> processCategories = new Dictionary<string, string>();
            foreach (ProcessElement process in Parent.Experiments2)
            {
                if (!string.IsNullOrEmpty(process.ProcessCategory))
                {
                    processCategories[process.ProcessCategory] = string.Empty;
                }
            }
            return new List<string>(processCategories.Keys).OrderBy(category => category).ToArray();
        }

        /// <summary>
        /// Receives either undo data or an editor value. A CategorySnapshot restores the recorded
        /// category and repeat count. A string sets that category and resets the repeat count to
        /// UnlimitedCount. Anything else returns null. Each path returns the snapshot needed to go
        /// back.
        /// </summary>
        private object ApplyCategoryEdit(object editor, object data)
        {
            if (data is CategorySnapshot)
            {
                CategorySnapshot snapshot = (CategorySnapshot)data;
                return SetCategory(snapshot.Category, snapshot.RepeatCount);
            }
            string category = editor as string;
            if (category != null)
            {
                return SetCategory(category, UnlimitedCount);
            }
            return null;
        }

        /// <summary>
        /// Presents a connector to IncomingExitChooser through IExitInfo, answering each question
        /// from the step that owns the exit.
        /// </summary>
        private class ExitConnectorAdapter : IExitInfo
        {
            private readonly Connector exit;

            public ExitConnectorAdapter(Connector exit)
            {
                this.exit = exit;
            }

            public Connector GetExit()
            {
                return exit;
            }

            public bool IsAlternateExit
            {
                get
                {
                    // True for either alternate exit of the owning step.
                    return GetExit().OwnerStep.AlternateExit == GetExit() || GetExit().OwnerStep.SecondAlternateExit == GetExit();
                }
            }

            public bool HasSource
            {
                get
                {
                    return true;
                }
            }

            public int SourceIncomingCount
            {
                get
                {
                    return GetExit().OwnerStep.InputPort.ElementItems.Count;
                }
            }

            public bool SourceIsBegin
            {
                get
                {
                    return GetExit().OwnerStep.GetType() == typeof(BeginStepInstance);
                }
            }

            /// <summary>
            /// True when the exit leads back into its own step's input.
            /// </summary>
            public bool LoopsToSource
            {
                get
                {
                    return GetExit().OwnerStep.InputPort.ElementItems.Contains(GetExit());
                }
            }

            /// <summary>
            /// New adapters for every exit entering the owning step.
            /// </summary>
            public IList<IExitInfo> ExitsIntoSource
            {
                get
                {
                    return GetExit().OwnerStep.InputPort.ElementItems.ConvertAll<IExitInfo>(item => new ExitConnectorAdapter(item));
                }
            }

            public object ActualObject
            {
                get
                {
                    return GetExit();
                }
            }
        }

        /// <summary>
        /// Records a step's outgoing targets and incoming exits at removal time. Restore relinks
        /// them all and appends the step to Steps(), so list order can differ after undo.
        /// </summary>
        private class StepStateSnapshot
        {
            private StepBase step;
            private EntryPointPropertyInstance primaryTarget;
            private EntryPointPropertyInstance alternateTarget;
            private EntryPointPropertyInstance secondAlternateTarget;
            private List<Connector> incomingExits;
            private ProcessElement process;
            private bool restored;

            public StepStateSnapshot(StepBase step, ProcessElement process)
            {
                this.step = step;
                this.process = process;
                primaryTarget = this.step.PrimaryExit.LinkedEntryPoint;
                if (this.step.AlternateExit != null)
                {
                    alternateTarget = this.step.AlternateExit.LinkedEntryPoint;
                }
                if (this.step.SecondAlternateExit != null)
                {
                    secondAlternateTarget = this.step.SecondAlternateExit.LinkedEntryPoint;
                }
                incomingExits = new List<Connector>(this.step.InputPort.ElementItems);
            }

            /// <summary>
            /// Alternate exits are relinked only if they had a target, while the primary exit is
            /// relinked with whatever target was recorded.
            /// </summary>
            public void Restore()
            {
                if (restored)
                {
                    throw new InvalidOperationException("Can't restore more than once!");
                }
                restored = true;
                step.PrimaryExit.A(primaryTarget);
                if (alternateTarget != null)
                {
                    step.AlternateExit.A(alternateTarget);
                }
                if (secondAlternateTarget != null)
                {
                    step.SecondAlternateExit.A(secondAlternateTarget);
                }
                foreach (Connector incoming in incomingExits)
                {
                    incoming.A(step.InputPort);
                }
                process.Steps().Add(step);
                if (process.Parent != null)
                {
                    process.Parent.RaiseObjectCreated(step);
                }
            }
        }

        /// <summary>
        /// Undo data from RemoveStepRange: the snapshots plus both joins needed to put the chain
        /// back.
        /// </summary>
        private class RestoreStepsHandle
        {
            private readonly ProcessElement process;
            private readonly IEnumerable<StepStateSnapshot> removedSteps;
            private readonly StepBase firstStep;
            private readonly StepBase lastStep;
            private readonly StepExitType lastStepExitType;
            private readonly StepBase predecessorStep;
            private readonly StepExitType predecessorExitType;
            private readonly StepBase successorStep;
            private bool restored;

            public RestoreStepsHandle(ProcessElement process, IEnumerable<StepStateSnapshot> removedSteps, StepBase firstStep, StepBase lastStep, StepExitType lastStepExitType, StepBase predecessorStep, StepExitType predecessorExitType, StepBase successorStep)
            {
                this.process = process;
                this.removedSteps = removedSteps;
                this.firstStep = firstStep;
                this.lastStep = lastStep;
                this.lastStepExitType = lastStepExitType;
                this.predecessorStep = predecessorStep;
                this.predecessorExitType = predecessorExitType;
                this.successorStep = successorStep;
            }

            /// <summary>
            /// Order matters: the removed steps come back first, then the predecessor's exit is
            /// pointed back at firstStep, and finally, only when a last step was given, lastStep is
            /// pointed back at the old successor.
            /// </summary>
            public void Restore()
            {
                if (restored)
                {
                    throw new InvalidOperationException("RestoreStepsHandle has already been restored");
                }
                restored = true;
                process.RestoreSteps(removedSteps);
                process.ReconnectExit(predecessorStep, predecessorExitType, firstStep);
                if (lastStep != null)
                {
                    process.ReconnectExit(lastStep, lastStepExitType, successorStep);
                }
            }
        }

        private class RestoreStepHandle
        {
            private ProcessElement process;
            private StepBase step;
            private StepLinkState unlinkState;
            private StepLinkState linkState;
            private bool restored;

            public RestoreStepHandle(StepBase step, ProcessElement process, StepLinkState unlinkState, StepLinkState linkState)
            {
                this.process = process;
                this.step = step;
                this.unlinkState = unlinkState;
                this.linkState = linkState;
            }

            /// <summary>
            /// Undoes ConnectStepExit in reverse order. The exit used for the insertion goes back
            /// to its earlier target, the exit that was rerouted around step is pointed back at
            /// step, and the primary exit of step returns to its former successor.
            /// </summary>
            public void Restore()
            {
                if (restored)
                {
                    throw new InvalidOperationException();
                }
                restored = true;
                linkState.Exit.A(linkState.Target);
                unlinkState.Exit.A(step);
                step.PrimaryExit.A(unlinkState.Target);
            }
        }

        /// <summary>
        /// RemoveStepCore treats Disconnect as cutting the primary exit and every other value as
        /// splicing the step out.
        /// </summary>
        private enum RemovalMode
        {
            Bypass = 0,
            Preserve = 1,
            Disconnect = 2
        }

        public struct PasteFlags
        {
            public bool FromOtherObject;
            public bool IsLocalOverride;
            public bool IsInterfaceProcess;

            /// <summary>
            /// A process another object defines, not overridden in the model at hand, is shown
            /// there but edited only where it is defined (a local override is the model's own).
            /// </summary>
            public bool IsReadOnly => FromOtherObject;

            // The flags under the names the step panel tests before it lets a process be edited.
            public bool gvc => FromOtherObject;

            public bool gvD => IsLocalOverride;

            // The step panel's link command overrides the process in the model at hand and its
            // unlink command restores it: linked is a local override, and only a process another
            // object defines can be linked.
            public bool IsLinked => IsLocalOverride;

            public bool CanLink => FromOtherObject;
        }

        /// <summary>
        /// In LoadProcess, only DesktopCopyPaste enables matching against override and interface
        /// processes.
        /// </summary>
        public enum PasteMode
        {
            DesktopCopyPaste = 0,
            Normal = 1,
            // The same modes under the names the model's reader (a process read with the model,
            // which maps an overriding or interface process onto the one it stands for) and the
            // selection's paste call them.
            gvF = DesktopCopyPaste,
            Copy = DesktopCopyPaste
        }

        /// <summary>
        /// One link taken or made by an edit, kept for undo: the exit and the entry point it led
        /// to.
        /// </summary>
        public struct StepLinkState
        {
            public Connector Exit;
            public EntryPointPropertyInstance Target;
        }

        /// <summary>
        /// A link to make after the steps are read; StepIndex holds the step ID from the file,
        /// which ReadSteps maps to a list position.
        /// </summary>
        public struct PendingConnection
        {
            public Connector Exit;
            public int StepIndex;
        }

        /// <summary>
        /// Undo data for a category edit, holding the values from before it.
        /// </summary>
        private struct CategorySnapshot
        {
            public string Category;
            public int RepeatCount;
        }
    }
}
