/*
 * Holds the run-time state of one placed object during a simulation run. The constructor reads the
 * object's FacilityModel definition and builds run spaces for its elements, nodes, child objects,
 * interface processes, tables and input parameters, so every instance becomes the root of a tree
 * of run spaces. Clear, Initialize, AfterInitialize, statistics reporting and the lifecycle
 * process triggers walk that tree through ForEachChild or explicit recursion into NodeRunSpaces
 * and ChildRunSpaces. The Cost state in slot 4 pushes each change to the cost centers through
 * OnCostChanged. Seize records tie this object to target objects whose CapacityTracker counts
 * allocated units and charges per-use cost. RunInitializationSequence fixes the start-up order:
 * Initialize, the initialized event, the created and run-initialized processes, then
 * AfterInitialize.
 */
using System.Linq;

namespace App.Facility
{
    internal partial class ObjectRunSpace : global::App.Elements.ElementRunSpace, global::App.Collections.ITokenContext, global::Engine.ICostCenter, System.IEquatable<App.Facility.ObjectRunSpace>
    {
        /// <summary>
        /// Flags enumeration to represent the state of this object using a single integer
        /// </summary>
        [System.Flags]
        protected enum RunSpaceFlags
        {
            /// <summary>
            /// Zero is the value ResetStateFlags writes back. HasFlag(None) is always true, because
            /// (flags &amp; 0) == 0 holds for any flags.
            /// </summary>
            None = 0x00,
            /// <summary>
            /// Set through SetTracked, which UpdateLogResourceUsage calls with
            /// GetLogResourceUsageSetting. When this bit is set, Initialize and AfterInitialize log
            /// the object's exit for objects with resource logic. SeizeUnits and ReleaseSeizedUnits
            /// on this object as a target also log transfers and moves when it is set.
            /// </summary>
            Tracked = 0x01,
            /// <summary>
            /// Written by ParentCostCenter on the first resolve: true when the definition's
            /// cost-center expression gave null and DefaultParentCostCenter was used instead.
            /// </summary>
            NeedsDefaultCostCenter = 0x02,
            /// <summary>
            /// While this bit is set, every read of ParentCostCenter with a cached value replaces
            /// that value with DefaultParentCostCenter. The bit itself is not cleared by that read.
            /// </summary>
            ParentCostCenterStale = 0x04,
            /// <summary>
            /// Only read and written through IsSizeBindingPending and SetSizeBindingPending. Like
            /// the other bits, it is cleared by Clear for any kind except Member3.
            /// </summary>
            SizeBindingPending = 0x08,
        }

        /// <summary>
        /// Value returned by IsReportable. Every SetRank call replaces it.
        /// </summary>
        private int rank;
        /// <summary>
        /// Holds the first non-zero rank given to SetRank and never changes after that, which keeps
        /// GetHashCode stable. Example: SetRank(7) then SetRank(3) leaves rank at 3 and hashRank at
        /// 7.
        /// </summary>
        private int hashRank;

        /// <summary>
        /// Hides the base member of the same name and returns the rank number. Code in this class
        /// that needs the base meaning calls base.IsReportable(), as GetReportedStatistics does.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new int IsReportable() { return rank; }
        /// <summary>
        /// A first value of 0 leaves hashRank at 0, so the next non-zero rank still fixes it.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetRank(int aa) { rank = aa; if (hashRank == 0) hashRank = aa; }

        /// <summary>
        /// The hash comes from hashRank, not rank. An instance stored in a HashSet or dictionary
        /// therefore keeps its bucket even after a later SetRank.
        /// </summary>
        public override int GetHashCode() { return hashRank.GetHashCode(); }
        /// <summary>
        /// Equality is reference identity. Two run spaces with equal ranks are still unequal, which
        /// agrees with a hash taken from a per-instance sequence number.
        /// </summary>
        public override bool Equals(object aa) { return ((object)this == aa); }
        public bool Equals(App.Facility.ObjectRunSpace aa) { return ((object)this == (object)aa); }

        /// <summary>
        /// These arrays stay null, not empty, when the definition has no matching members. Walkers
        /// such as ForEachChild test each array for null before using it.
        /// </summary>
        public global::App.Elements.ElementRunSpace[] ElementRunSpaces;
        /// <summary>
        /// Slot i matches entry i of the definition's process list. A slot holds null where that
        /// entry is null or already bound, so loops over this array skip null entries.
        /// </summary>
        public App.Facility.ProcessFlow[] InterfaceProcessRunSpaces;
        /// <summary>
        /// One TransferNode per node definition, in definition order. The constructor fills every
        /// slot.
        /// </summary>
        public global::App.Containers.TransferNode[] NodeRunSpaces;
        /// <summary>
        /// One child object run space per attached object type in the definition, in definition
        /// order.
        /// </summary>
        public App.Facility.ObjectRunSpace[] ChildRunSpaces;
        /// <summary>
        /// One RunSpaceManager per table in the definition, each built over the table's child
        /// collection with this object as its owner.
        /// </summary>
        public global::App.Expressions3.RunSpaceManager[] ObjectProcesses;
        /// <summary>
        /// Returns the same array instance as ObjectProcesses under a second name.
        /// </summary>
        public global::App.Expressions3.RunSpaceManager[] TableRunSpaces => ObjectProcesses;
        /// <summary>
        /// Sized to the definition's object count when that count is positive. The constructor
        /// leaves every slot null.
        /// </summary>
        public global::App.Containers.TransferNode[] ReservedNodeRunSpaces;
        /// <summary>
        /// One accumulator per input parameter of the definition, each created by the parameter
        /// itself.
        /// </summary>
        public global::PropertyGrid.ParameterAccumulator[] ConnectionSlots;

        /// <summary>
        /// True only while ResetState resets the Cost state. OnCostChanged checks it so the reset
        /// is not pushed to the cost centers as a cost change.
        /// </summary>
        private bool isResettingCost;
        /// <summary>
        /// Lazily filled by ParentCostCenter. Clear sets it back to null, so the next read resolves
        /// the expression again.
        /// </summary>
        protected global::Engine.ICostCenter CachedParentCostCenter;
        /// <summary>
        /// Value read from the time source at the start of Initialize when its first argument is
        /// true. GetStartingCost returns it.
        /// </summary>
        private double startingCost;

        /// <summary>
        /// Read-only wrappers built in the constructor over entityQueue and ItemQueue.
        /// </summary>
        public readonly global::Resources.ReadOnlyList<global::App.Tokens.TokenRunSpace> EntityQueueView;
        public readonly global::Resources.ReadOnlyList<global::App.Collections.IQueueItem> ItemQueueView;

        /// <summary>
        /// Unordered list: DequeueEntity moves the last token into the freed slot. Each token's
        /// Rank must therefore equal its current index in this list.
        /// </summary>
        private readonly System.Collections.Generic.List<global::App.Tokens.TokenRunSpace> entityQueue = new System.Collections.Generic.List<global::App.Tokens.TokenRunSpace>(4);
        /// <summary>
        /// Uses the same swap-remove scheme as entityQueue. Each item's
        /// AssociatedObjectQueueItemListIndex must equal its position.
        /// </summary>
        protected readonly System.Collections.Generic.List<global::App.Collections.IQueueItem> ItemQueue = new System.Collections.Generic.List<global::App.Collections.IQueueItem>(4);
        /// <summary>
        /// Agents added by RegisterToken and removed by UnregisterToken. As a set it holds an agent
        /// once, however often it is registered.
        /// </summary>
        public readonly System.Collections.Generic.HashSet<global::AgentModel.Agent2> ActiveTokens = new System.Collections.Generic.HashSet<global::AgentModel.Agent2>();

        private RunSpaceFlags flags = RunSpaceFlags.None;

        /// <summary>
        /// Read-only wrapper over seizeRecords, built in the constructor.
        /// </summary>
        public readonly global::Resources.ReadOnlyList<global::Containers.ResourceSeizure> SeizeRecordsView;
        /// <summary>
        /// Seizes this object holds on target objects, in seize order. ReleaseSeizedUnits walks it
        /// forwards or backwards by release order and drops records whose units reach zero.
        /// </summary>
        private readonly System.Collections.Generic.List<global::Containers.ResourceSeizure> seizeRecords = new System.Collections.Generic.List<global::Containers.ResourceSeizure>(4);

        /// <summary>
        /// The five lifecycle process fields are filled by CacheInterfaceProcessRunSpaces. Each
        /// stays null when the definition has no such process, and each Execute method tests for
        /// null first.
        /// </summary>
        private ProcessFlow onRunInitializedProcess;
        private ProcessFlow onCreatedProcess;
        private ProcessFlow onDestroyingProcess;
        private ProcessFlow onRunWarmUpEndingProcess;
        private ProcessFlow onRunEndingProcess;

        /// <summary>
        /// Set by RaiseInitialized and cleared by Clear for every kind except Member3.
        /// </summary>
        private bool isInitialized;
        private System.EventHandler initialized;

        /// <summary>
        /// Created only when the definition has resource logic, and otherwise null. SeizeUnits and
        /// ReleaseSeizedUnits call GetResourceState on the target and use the result directly, so a
        /// target object needs this tracker.
        /// </summary>
        private global::Containers.CapacityTracker resourceState;
        /// <summary>
        /// Created by the first AddPendingCostTransfer. ApplyPendingCostTransfers charges the
        /// entries and empties the list, and Clear drops it.
        /// </summary>
        private System.Collections.Generic.List<global::Containers.ObjectAmountPair> pendingCostTransfers;
        /// <summary>
        /// Cached by GetSizeIndexChangedAction. EvaluateSizeIndex subscribes and ResetSizeIndex
        /// unsubscribes the very same delegate object.
        /// </summary>
        private global::App.Expressions3.ContextAction sizeIndexChangedAction;

        /// <summary>
        /// True once EvaluateSizeIndex finds a current-size-index state, and reset by
        /// ResetSizeIndex.
        /// </summary>
        private bool hasSizeExpression;

        private System.EventHandler<RunSpaceEventArgs> referenceRegistered;

        private System.EventHandler<RunSpaceEventArgs> referenceUnregistered;

        private System.EventHandler<global::Containers.ResourceSeizureEventArgs> seized;

        private System.EventHandler sizeIndexChanged;

        /// <summary>
        /// Static delegates for the four fixed clear kinds, for detach and for the two common
        /// initialize calls. Clear, ReleaseChildrenOnRun and Initialize reuse them instead of
        /// building a capturing lambda on each call.
        /// </summary>
        private static readonly System.Action<global::App.Elements.ElementRunSpace> clearMember0Action = aElement => aElement.Clear(global::App.Diagnostics.ResultKind.Member0);
        private static readonly System.Action<global::App.Elements.ElementRunSpace> clearMember1Action = aElement => aElement.Clear(global::App.Diagnostics.ResultKind.Member1);
        private static readonly System.Action<global::App.Elements.ElementRunSpace> clearMember2Action = aElement => aElement.Clear(global::App.Diagnostics.ResultKind.Member2);
        private static readonly System.Action<global::App.Elements.ElementRunSpace> clearMember3Action = aElement => aElement.Clear(global::App.Diagnostics.ResultKind.Member3);
        private static readonly System.Action<global::App.Elements.ElementRunSpace> detachAction = aElement => aElement.Detach();
        /// <summary>
        /// Initialize(true, true) for each child. Initialize uses it when both of its arguments are
        /// true.
        /// </summary>
        private static readonly System.Action<global::App.Elements.ElementRunSpace> initializeRunAction = aElement => aElement.Initialize(true, true);
        /// <summary>
        /// Initialize(false, true) for each child. Initialize uses it when only the second argument
        /// is true.
        /// </summary>
        private static readonly System.Action<global::App.Elements.ElementRunSpace> initializeWarmUpAction = aElement => aElement.Initialize(false, true);

        /// <summary>
        /// Passes the agent given to RegisterToken or UnregisterToken on to the reference event
        /// handlers.
        /// </summary>
        public class RunSpaceEventArgs : System.EventArgs
        {
            private global::AgentModel.Agent2 agent;

            public RunSpaceEventArgs(global::AgentModel.Agent2 aa) { this.agent = aa; }

            /// <summary>
            /// Returns the agent passed to the constructor.
            /// </summary>
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public global::AgentModel.Agent2 GetRunSpace() { return agent; }
        }

        /// <summary>
        /// Selects which DimensionModel member GetSize reads: Maximum gives Width, Minimum gives
        /// Height and Nominal gives Depth.
        /// </summary>
        internal enum SizeDimension
        {
            Maximum,
            Minimum,
            Nominal,
        }

        /// <summary>
        /// Passed to SetLocation. The base SetLocation stores the location for either value, and
        /// UpdateLocation always passes Runtime.
        /// </summary>
        public enum LocationAssignmentMode
        {
            Static = 0,
            Runtime = 1,
        }

        /// <summary>
        /// Plain holder of a run space, an element and a destination kind. SeizeUnits reads it
        /// through RecentDestinationDetails only when its run space is the seized target, then sets
        /// that property to null.
        /// </summary>
        public class DestinationDetails
        {
            private App.Facility.ObjectRunSpace runSpace; private global::App.Elements.ElementRunSpace element;
            /// <summary>
            /// Starts as the Empty list reference. SeizeUnits also uses Empty as the reason when no
            /// matching details are present.
            /// </summary>
            private global::App.Expressions2.ListReference2 destinationKind = global::App.Expressions2.ListReference2.Empty;
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public global::App.Expressions2.ListReference2 GetDestinationKind() { return destinationKind; }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public void SetDestinationKind(global::App.Expressions2.ListReference2 aa) { destinationKind = aa; }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public App.Facility.ObjectRunSpace GetRunSpace() { return runSpace; }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public void SetRunSpace(App.Facility.ObjectRunSpace aa) { runSpace = aa; }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public global::App.Elements.ElementRunSpace GetElement() { return element; }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            public void SetElement(global::App.Elements.ElementRunSpace aa) { element = aa; }
        }

        /// <summary>
        /// Runs after the base constructor, so the run-space context and the StateRunSpaces slots
        /// used by Cost already exist here. The body fills the child arrays from the definition,
        /// then hooks OnCostChanged onto the Cost state.
        /// </summary>
        public ObjectRunSpace(ObjectRunSpace aa, global::AddInRegistry.SimulationRun ab, AttachedObjectType ac) : base(aa, ab, ac)
        {
            // Each new run space takes the next id from the context's token id sequence. That id
            // becomes both its rank and its fixed hash.
            this.SetRank(base.GetRunSpaceContext().GetTokenIdSequence().Next());
            this.EntityQueueView = global::Resources.ItemSetFactory.A<global::App.Tokens.TokenRunSpace>(this.entityQueue);
            this.ItemQueueView = global::Resources.ItemSetFactory.A<global::App.Collections.IQueueItem>(this.ItemQueue);
            this.SeizeRecordsView = global::Resources.ItemSetFactory.A<global::Containers.ResourceSeizure>(this.seizeRecords);

            // Enough to initialize the RunSpace object array of objects.  Each RunSpace object will keep track of its connections to the model
            // such as contained elements, nodes, child objects and processes.
            FacilityModel aIntelligentObjectSchema = ac.definition as FacilityModel;
            // The locals alias the definition's lists. ac.definition must be a FacilityModel:
            // otherwise the as-cast yields null and this line throws NullReferenceException.
            System.ComponentModel.BindingList<global::App.Elements.Element> STElements = aIntelligentObjectSchema.Elements3;
            System.Collections.Generic.List<App.Facility.ProcessElement> InterfaceProcessesDefinition = aIntelligentObjectSchema.Experiments2;
            System.Collections.Generic.List<App.Facility.AttachedObjectType> ObjectRunSpace = aIntelligentObjectSchema.Elements2;
            System.Collections.Generic.List<global::App.Containers.FacilityNode> NodeDefinition = aIntelligentObjectSchema.Connectors;

            // Setup the collections for the runState objects
            if (aIntelligentObjectSchema.GetObjects().Count > 0)
                ReservedNodeRunSpaces = new global::App.Containers.TransferNode[aIntelligentObjectSchema.GetObjects().Count];
            // Each block below runs only for a non-empty list. An empty list leaves its array
            // null, which the walkers treat as having no children.
            if (STElements.Count > 0)
            {
                this.ElementRunSpaces = STElements.Count > 0 ? new global::App.Elements.ElementRunSpace[STElements.Count] : System.Array.Empty<global::App.Elements.ElementRunSpace>();
                int runSpaceIx = 0;
                // Element run spaces are stored in definition order, so index i here matches
                // element i of the definition.
                foreach (global::App.Elements.Element ste in STElements)
                    this.ElementRunSpaces[runSpaceIx++] = ste.CreateElementRunSpace(this, ab);
            }
            if (NodeDefinition.Count > 0)
            {
                this.NodeRunSpaces = NodeDefinition.Count > 0 ? new global::App.Containers.TransferNode[NodeDefinition.Count] : System.Array.Empty<global::App.Containers.TransferNode>();
                int runSpaceIx = 0;
                // The direct cast expects each node definition to create a TransferNode. Any other
                // run space type throws InvalidCastException here.
                foreach (global::App.Containers.FacilityNode aLikeObjectNode in NodeDefinition)
                    this.NodeRunSpaces[runSpaceIx++] = (global::App.Containers.TransferNode)(object)aLikeObjectNode.CreateElementRunSpace(this, ab);
            }
            if (ObjectRunSpace.Count > 0)
            {
                this.ChildRunSpaces = ObjectRunSpace.Count > 0 ? new App.Facility.ObjectRunSpace[ObjectRunSpace.Count] : System.Array.Empty<ObjectRunSpace>();
                int runSpaceIx = 0;
                foreach (AttachedObjectType aIntelligentObjectMethodDefinition in ObjectRunSpace)
                {
                    // A child definition that creates something other than an ObjectRunSpace
                    // throws InvalidCastException at this cast.
                    App.Facility.ObjectRunSpace aIntelligentObjectRunSpace = (App.Facility.ObjectRunSpace)(object)aIntelligentObjectMethodDefinition.CreateElementRunSpace(this, ab);
                    this.ChildRunSpaces[runSpaceIx++] = aIntelligentObjectRunSpace;
                }
            }
            // Only when the definition has interface processes is CacheInterfaceProcessRunSpaces
            // called. With none, the five lifecycle fields stay null and the Execute methods do
            // nothing.
            if (InterfaceProcessesDefinition.Count > 0)
            {
                // Setup the runSpace version of the interface processes
                this.InterfaceProcessRunSpaces = InterfaceProcessesDefinition.Count > 0 ? new App.Facility.ProcessFlow[InterfaceProcessesDefinition.Count] : System.Array.Empty<ProcessFlow>();
                int runSpaceIx = 0;
                foreach (ProcessElement aIntelligentObjectInterfaceProcessDefinition in InterfaceProcessesDefinition)
                {
                    // Null or already-bound entries still use up a slot, set to null. This keeps
                    // each array index aligned with the definition list.
                    if (aIntelligentObjectInterfaceProcessDefinition != null && !aIntelligentObjectInterfaceProcessDefinition.IsInterfaceProcessBound())
                        this.InterfaceProcessRunSpaces[runSpaceIx++] = (App.Facility.ProcessFlow)(object)aIntelligentObjectInterfaceProcessDefinition.CreateElementRunSpace(this, ab);
                    else
                        this.InterfaceProcessRunSpaces[runSpaceIx++] = null;
                }

                // Cache the various interface processes
                CacheInterfaceProcessRunSpaces();
            }
            if (aIntelligentObjectSchema.GetTables().Count > 0)
            {
                this.ObjectProcesses = aIntelligentObjectSchema.GetTables().Count > 0 ? new global::App.Expressions3.RunSpaceManager[aIntelligentObjectSchema.GetTables().Count] : System.Array.Empty<global::App.Expressions3.RunSpaceManager>();
                int runSpaceIx = 0;
                // Each table gets a RunSpaceManager over its child collection, owned by this run
                // space and the simulation run.
                foreach (global::App.Tables.Table2 aTableDefinition in aIntelligentObjectSchema.GetTables())
                    this.ObjectProcesses[runSpaceIx++] = new global::App.Expressions3.RunSpaceManager(aTableDefinition.GetChildCollection(), this, ab);
            }
            if (aIntelligentObjectSchema.GetInputParameters().Count > 0)
            {
                this.ConnectionSlots = aIntelligentObjectSchema.GetInputParameters().Count > 0 ? new global::PropertyGrid.ParameterAccumulator[aIntelligentObjectSchema.GetInputParameters().Count] : System.Array.Empty<global::PropertyGrid.ParameterAccumulator>();
                int runSpaceIx = 0;
                // Each input parameter makes its own accumulator, stored in parameter order.
                foreach (global::ValueProviders.InputParameter2 aLinkClassDefinition in aIntelligentObjectSchema.GetInputParameters())
                    this.ConnectionSlots[runSpaceIx++] = aLinkClassDefinition.CreateAccumulator();
            }

            // Only definitions with resource logic get a CapacityTracker. GetReportedStatistics
            // and GetLogResourceUsageSetting branch on whether it is present.
            if (aIntelligentObjectSchema.ResourceLogic)
                this.resourceState = new global::Containers.CapacityTracker(this);

            // Registers OnCostChanged as a callback on the Cost state in slot 4, passing null as
            // the second argument. ResetState works with OnCostChanged through isResettingCost.
            Cost.A(new global::App.Expressions3.ContextAction(this.OnCostChanged), null);
        }

        /// <summary>
        /// Yields the child objects that are LinkRuntime instances. With no child objects it
        /// returns an empty sequence rather than null.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public System.Collections.Generic.IEnumerable<global::App.Containers.LinkRuntime> GetLinks()
        {
            return this.ChildRunSpaces?.OfType<global::App.Containers.LinkRuntime>() ?? System.Linq.Enumerable.Empty<global::App.Containers.LinkRuntime>();
        }

        /// <summary>
        /// Hides the base member of the same name and returns FindNetworkRunSpace's result, which
        /// may be null.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new global::App.Inventory.NetworkRunSpace GetHierarchicalDisplayName()
        {
            return this.FindNetworkRunSpace();
        }

        /// <summary>
        /// Same result as GetHierarchicalDisplayName.
        /// </summary>
        public global::App.Inventory.NetworkRunSpace @as()
        {
            return GetHierarchicalDisplayName();
        }

        /// <summary>
        /// Scans ElementRunSpaces for a NetworkRunSpace whose Name equals the global scope name.
        /// The Where/Count test decides whether one exists, then First returns the earliest such
        /// element. Null means no match.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        private global::App.Inventory.NetworkRunSpace FindNetworkRunSpace()
        {
            // The first element that is the global-scope network run space is returned, wherever
            // it sits in the element list.
            if (this.ElementRunSpaces.Where(aElement => aElement is global::App.Inventory.NetworkRunSpace && aElement.Name == global::App.Inventory.NetworkElementDefinition.GlobalScopeName).Count() > 0)
                return (global::App.Inventory.NetworkRunSpace)(object)this.ElementRunSpaces.First(aElement => aElement is global::App.Inventory.NetworkRunSpace && aElement.Name == global::App.Inventory.NetworkElementDefinition.GlobalScopeName);
            return null;
        }

        /// <summary>
        /// Hides the base member and returns state slot 1 as a DimensionModel. This is the size
        /// model that OnSizeIndexChanged, the size getters and setters, and ApplySizeSpecification
        /// read or write.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new global::App.Expressions3.DimensionModel GetHierarchicalNameWithDisplay()
        {
            return (global::App.Expressions3.DimensionModel)(object)this.StateRunSpaces[1];
        }

        /// <summary>
        /// Hides the base IsRoot and returns state slot 2 through an as-cast. The result is null
        /// when slot 2 is not that QueueState type. ParentCostCenter and Location call
        /// base.IsRoot() for the root test instead.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new QueueState<global::App.FunctionBases.ResourceAvailabilityChecker> IsRoot()
        {
            return (object)this.StateRunSpaces[2] as QueueState<global::App.FunctionBases.ResourceAvailabilityChecker>;
        }

        /// <summary>
        /// Returns state slot 3, cast directly to IntegerCell.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new global::App.Expressions3.IntegerCell GetElementData()
        {
            return (global::App.Expressions3.IntegerCell)(object)this.StateRunSpaces[3];
        }

        /// <summary>
        /// State slot 4, cast to AccumulatedValue. OnCostChanged, UpdateCostStateAndRate, the
        /// queues and the statistics all read cost from it.
        /// </summary>
        public global::App.Support.AccumulatedValue Cost
        {
            get { return (global::App.Support.AccumulatedValue)(object)this.StateRunSpaces[4]; }
        }

        /// <summary>
        /// First entry of EventRunSpaces.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public new global::Constraints.ElementEvent GetRunSpaceOwner()
        {
            return this.EventRunSpaces[0];
        }

        /// <summary>
        /// Wraps the reset of the Cost state in isResettingCost, so OnCostChanged does not push the
        /// reset to the cost centers. Every other state resets directly.
        /// </summary>
        protected override void ResetState(global::App.Model.StateRunSpace aa)
        {
            if ((object)aa == (object)this.Cost)
            {
                this.isResettingCost = true;
                base.ResetState(aa);
                this.isResettingCost = false;
                return;
            }
            base.ResetState(aa);
        }

        /// <summary>
        /// Clears all four flag bits at once. Clear calls it for every kind except Member3.
        /// </summary>
        protected void ResetStateFlags()
        {
            flags = RunSpaceFlags.None;
        }

        #region Flag mutators
        /// <summary>
        /// True only when every bit in aa is set, so a combined mask needs all of its bits.
        /// </summary>
        private bool HasFlag(RunSpaceFlags aa)
        {
            return (flags & aa) == aa;
        }

        /// <summary>
        /// Sets the bits of aa when ab is true and clears them otherwise. Other bits are left
        /// unchanged.
        /// </summary>
        private void SetFlag(RunSpaceFlags aa, bool ab)
        {
            if (ab)
                flags |= aa;
            else
                flags &= ~aa;
        }
        #endregion

        /// <summary>
        /// The accessor pairs below each map one flag bit to HasFlag and SetFlag.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool IsTracked()
        {
            return this.HasFlag(RunSpaceFlags.Tracked);
        }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetTracked(bool aa)
        {
            this.SetFlag(RunSpaceFlags.Tracked, aa);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool NeedsDefaultCostCenter()
        {
            return this.HasFlag(RunSpaceFlags.NeedsDefaultCostCenter);
        }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetNeedsDefaultCostCenter(bool aa)
        {
            this.SetFlag(RunSpaceFlags.NeedsDefaultCostCenter, aa);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool IsParentCostCenterStale() { return this.HasFlag(RunSpaceFlags.ParentCostCenterStale); }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetParentCostCenterStale(bool aa)
        {
            this.SetFlag(RunSpaceFlags.ParentCostCenterStale, aa);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool IsSizeBindingPending()
        {
            return this.HasFlag(RunSpaceFlags.SizeBindingPending);
        }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetSizeBindingPending(bool aa)
        {
            this.SetFlag(RunSpaceFlags.SizeBindingPending, aa);
        }

        /// <summary>
        /// Evaluates the definition's display-name expression under the context's error lock and
        /// secondary lock. If the profile timer is present, the work is also timed under a profiler
        /// scope. It returns the expression's string only when the check returns exactly 1.0 and
        /// the value is a string; otherwise it falls back to base.DisplayName.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // The two using scopes are disposed in reverse order when the getter leaves,
                // including on the early return inside.
                using (global::App.ResourceLocations.UpdateLock.UpdateScope val = base.GetRunSpaceContext().AcquireErrorLock())
                using (global::App.ResourceLocations.UpdateLock.UpdateScope val2 = base.GetRunSpaceContext().GetSecondaryLock().b())
                {
                    // When there is no profile timer, the ?. yields null and the using statement
                    // has nothing to dispose.
                    using (global::Resources.PerformanceMonitor.ProfilerScope? aAutoTrace = base.GetRunSpaceContext().GetProfileTimer()?.a(string.Concat("Resolve Display Name (", this.Definition.InstanceName, ")"), (object)this.Definition))
                    {
                        try
                        {
                            global::App.Storage.ExpressionProperty custEvalContext = ((App.Facility.AttachedObjectType)this.Definition).DisplayNameProperty();
                            // Only a result of exactly 1.0 from A counts. Any other value skips
                            // straight to the base name.
                            if (custEvalContext.A((global::AutoCompleteProviders.IRunSpaceContext)this, this.ParentObjectRunSpace2) == 1.0)
                            {
                                global::Engine.ExpressionValue dispNameEval = (global::Engine.ExpressionValue)custEvalContext.F(this, this.ParentObjectRunSpace2);
                                // A number or other non-string result also falls through to
                                // base.DisplayName.
                                if (dispNameEval.ResultType == Dorvetec.ExpressionResultType.String)
                                    return dispNameEval.GetString();
                            }
                        }
                        catch (System.Exception aErr)
                        {
                            // Any exception becomes a runtime warning that carries the
                            // hierarchical name and the exception message. The getter then still
                            // returns base.DisplayName.
                            base.GetRunSpaceContext().runtimeWarningHandler(this,
                                new global::App.Diagnostics.RuntimeWarning("Object_FailedDisplayNameResolution"), null, global::AddInContexts.ResourceStrings.aYX(),
                                string.Format(global::AddInContexts.ResourceStrings.aYw(), this.HierarchicalName, aErr.Message), null);
                        }
                    }
                }
                return base.DisplayName;
            }
        }

        /// <summary>
        /// Pushes the change since the last rebase to every cost center. It does nothing while
        /// isResettingCost is set. Example: target 10 and level 14 give a state delta of 4; ceiling
        /// 2 and rate 2.5 give a rate delta of 0.5. Each cost center then receives (4, 0.5) through
        /// UpdateCostStateAndRate.
        /// </summary>
        private void OnCostChanged(global::App.Model.StateRunSpace aa)
        {
            if (!this.isResettingCost)
            {
                double oldInstantaneousCost = this.Cost.GetTarget();
                double oldRate = this.Cost.GetCeiling();
                double aCostStateDelta = this.Cost.GetLevel() - oldInstantaneousCost;
                double aRateDelta = this.Cost.GetRate() - oldRate;

                // The cost-center iterator sits in a using block, so it is disposed even when an
                // update throws.
                using (global::Engine.CostUpdateIterator it = global::Engine.CostCenterEnumeration.A(this).A())
                {
                    while (it.MoveNext())
                        it.GetCurrent().UpdateCostStateAndRate(aCostStateDelta, aRateDelta);
                }
                // After propagation, RebaseState runs on Cost. The next call measures its deltas
                // from GetTarget and GetCeiling again.
                this.Cost.RebaseState();
            }
        }

        /// <summary>
        /// Fallback cost center: CurrentFacilityRunSpace, which is ParentObjectRunSpace2 unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual global::Engine.ICostCenter DefaultParentCostCenter { get { return this.CurrentFacilityRunSpace; } }

        /// <summary>
        /// On the first read, a non-root object resolves the definition's cost-center entity. A
        /// null result sets NeedsDefaultCostCenter and uses DefaultParentCostCenter. A root object
        /// caches nothing, so it resolves again on every read and gets null. Later reads return the
        /// cache, unless ParentCostCenterStale is set, in which case the default overwrites it.
        /// </summary>
        public global::Engine.ICostCenter ParentCostCenter
        {
            get
            {
                if (null == this.CachedParentCostCenter)
                {
                    // Cost center not yet evaluated - resolve the expression and fall back to the default
                    if (!base.IsRoot())
                    {
                        this.CachedParentCostCenter = global::App.Bindings.ElementResolver.ResolveEntity((global::AutoCompleteProviders.IRunSpaceContext)this, ((App.Facility.AttachedObjectType)this.Definition).CG());
                        this.SetNeedsDefaultCostCenter(this.CachedParentCostCenter == null);
                        if (this.NeedsDefaultCostCenter())
                            this.CachedParentCostCenter = this.DefaultParentCostCenter;
                    }
                }
                else if (this.IsParentCostCenterStale())
                {
                    // The stale flag stays set here, so each later read writes the default again.
                    this.CachedParentCostCenter = this.DefaultParentCostCenter;
                }

                return this.CachedParentCostCenter;
            }
        }

        /// <summary>
        /// Called by OnCostChanged on each cost center with the level and rate deltas. It adds them
        /// to this object's Cost state.
        /// </summary>
        public void UpdateCostStateAndRate(double aa, double ab)
        {
            // Example: level 20 and rate 2.0 with deltas (4, 0.5) become level 24 and rate 2.5.
            // The rate passes through FloatComparer.A with tolerance 1e-8 before it is stored.
            Cost.InitializeState(Cost.GetLevel() + aa, global::App.Support2.FloatComparer.A(Cost.GetRate() + ab, 1e-8)); // USE THIS TO AVOID ROUND OFF ERROR ACCUMULATION
        }

        /// <summary>
        /// The base rate is the Cost state's current rate. Subclasses may report a different
        /// effective rate.
        /// </summary>
        public virtual double GetEffectiveCostRate()
        {
            return Cost.GetRate();
        }

        /// <summary>
        /// Value captured by Initialize when its first argument is true.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public double GetStartingCost() { return this.startingCost; }

        /// <summary>
        /// The base class always reports RunInitialization. Subclasses may override it.
        /// </summary>
        public virtual Dorvetec.ObjectCreationReason CreationReason { get { return Dorvetec.ObjectCreationReason.RunInitialization; } }

        /// <summary>
        /// Clears the whole subtree first, with the kind-specific delegate, then lets each table
        /// manager react to the same kind. For every kind except Member3 it then drops per-run
        /// state. base.Clear runs last.
        /// </summary>
        public override void Clear(global::App.Diagnostics.ResultKind aa)
        {
            switch (aa)
            {
                case global::App.Diagnostics.ResultKind.Member0: this.ForEachChild(ObjectRunSpace.clearMember0Action); break;
                case global::App.Diagnostics.ResultKind.Member1: this.ForEachChild(ObjectRunSpace.clearMember1Action); break;
                case global::App.Diagnostics.ResultKind.Member2: this.ForEachChild(ObjectRunSpace.clearMember2Action); break;
                case global::App.Diagnostics.ResultKind.Member3: this.ForEachChild(ObjectRunSpace.clearMember3Action); break;
                // Kinds other than Member0–Member3 need a lambda that captures aa, so one is built
                // per call.
                default: this.ForEachChild(x => x.Clear(aa)); break;
            }

            // Table slots are tested for null one by one, as ForEachChild does.
            if (null != this.ObjectProcesses)
                foreach (var aTable in this.ObjectProcesses)
                    if (null != aTable)
                        aTable.OnModelEvent(aa);

            // Member3 clears the children and tables but keeps this object's flags, seizes,
            // cost-center cache, size subscription, tokens and handlers.
            if (aa != global::App.Diagnostics.ResultKind.Member3)
            {
                // Clears the flags, which drops Tracked as well. Logging stays off until
                // UpdateLogResourceUsage runs again.
                ResetStateFlags();
                this.seizeRecords.Clear();
                this.pendingCostTransfers = null;
                this.CachedParentCostCenter = null;
                // Unsubscribes OnSizeIndexChanged from the size-index state and sets
                // hasSizeExpression back to false.
                this.ResetSizeIndex();
                this.ActiveTokens.Clear();
                this.isInitialized = false;
                // Setting these event fields to null drops every Initialized and Seized
                // subscriber. The reference and size-index events keep theirs.
                this.initialized = null;
                this.seized = null;
            }

            base.Clear(aa);
        }

        /// <summary>
        /// Detaches every direct child through ForEachChild, then recurses into child objects to
        /// detach their children in turn.
        /// </summary>
        internal void ReleaseChildrenOnRun()
        {
            // This level is detached before the recursion below it.
            ForEachChild(detachAction);

            if (this.ChildRunSpaces != null)
                foreach (var aChild in ChildRunSpaces) // Reset from lowest-most children first to bubble all the way up through my children
                    aChild.ReleaseChildrenOnRun();
        }

        /// <summary>
        /// Appends the token to the entity queue for O(1) removal later.
        /// </summary>
        internal void EnqueueEntity(global::App.Tokens.TokenRunSpace aa)
        {
            // The index is written before Add, so Rank equals the new position. Example: with 3
            // tokens queued, the new one gets Rank 3.
            aa.Rank = this.entityQueue.Count;
            this.entityQueue.Add(aa);
        }

        /// <summary>
        /// Removes in O(1) by swapping with the tail. Example: tokens A(0) B(1) C(2), remove A: C
        /// moves to slot 0 with Rank 0, and the queue becomes C, B. The removed token's own Rank is
        /// left unchanged.
        /// </summary>
        internal void DequeueEntity(global::App.Tokens.TokenRunSpace aa)
        {
            // When the token is already last, there is nothing to move; only the tail is dropped.
            if (aa.Rank < this.entityQueue.Count - 1)
            {
                this.entityQueue[aa.Rank] = this.entityQueue[this.entityQueue.Count - 1];
                this.entityQueue[aa.Rank].Rank = aa.Rank;
            }
            this.entityQueue.RemoveAt(this.entityQueue.Count - 1);
        }

        /// <summary>
        /// Records the item's index and stamps CostValue with the current cost level. DequeueItem
        /// later turns that stamp into the cost accrued while queued.
        /// </summary>
        internal void EnqueueItem(global::App.Collections.IQueueItem aa)
        {
            aa.AssociatedObjectQueueItemListIndex = this.ItemQueue.Count;
            this.ItemQueue.Add(aa);
            aa.CostValue = Cost.GetLevel();
        }

        /// <summary>
        /// The last item is removed directly. Any other item with index 0 or more is swapped with
        /// the tail. A negative index removes nothing, but CostValue is still recomputed.
        /// </summary>
        internal void DequeueItem(global::App.Collections.IQueueItem aa)
        {
            if (aa.AssociatedObjectQueueItemListIndex == this.ItemQueue.Count - 1)
                this.ItemQueue.RemoveAt(aa.AssociatedObjectQueueItemListIndex);
            else if (aa.AssociatedObjectQueueItemListIndex >= 0)
            {
                // Example: items X(0) Y(1) Z(2), dequeue X. Z takes index 0, the tail slot is
                // removed, then Z is written into slot 0, leaving Z, Y.
                global::App.Collections.IQueueItem aReplOutOfListObj = this.ItemQueue[this.ItemQueue.Count - 1];
                aReplOutOfListObj.AssociatedObjectQueueItemListIndex = aa.AssociatedObjectQueueItemListIndex;
                this.ItemQueue.RemoveAt(this.ItemQueue.Count - 1);
                this.ItemQueue[aReplOutOfListObj.AssociatedObjectQueueItemListIndex] = aReplOutOfListObj;
            }
            // Turns the enqueue stamp into a delta. Example: level 100 at enqueue and 120 now give
            // a CostValue of 20.
            aa.CostValue = Cost.GetLevel() - aa.CostValue;
        }

        /// <summary>
        /// Linear scan. It returns true on the first queued item whose parent queue state type
        /// matches, and false for an empty queue.
        /// </summary>
        public bool HasQueueState(Dorvetec.Containers.QueueStateType aa)
        {
            foreach (global::App.Collections.IQueueItem aIntelligentObjectQueueItem in this.ItemQueue)
                if (aIntelligentObjectQueueItem.ParentQueueStateType == aa)
                    return true;
            return false;
        }

        /// <summary>
        /// Report Stats
        /// </summary>
        public override void GetReportedStatistics(global::App.Expressions3.IStatisticsArchive aa)
        {
            // Nothing is reported unless base.IsReportable() is true and this is not an
            // agent-population static parent. Otherwise it reports cost, then the resource figures
            // when a tracker exists, then recurses into elements, interface processes, nodes and
            // child objects, and finally calls the base.
            if (base.IsReportable() && !this.IsAgentPopulationStaticParent) // Some object types may exist in the database even though they are not being used in the run
            {
                // The activity flag is 0 only for a cost level of exactly 0.0. Any other level,
                // negative included, gives 1.
                global::App.Expressions3.StatisticFlag aHadActivity = (global::App.Expressions3.StatisticFlag)(this.Cost.GetLevel() == 0.0 ? 0 : 1);
                aa.ReportStatistic(global::Parsing.QueueStatisticNames.bJw, global::Parsing.StatisticGroup.bjj, global::Parsing.StatisticSubject.bJf, (global::App.Expressions3.IDataSourceInfoProvider)this, this.Cost.GetLevel(), global::Engine.StatisticsLabels.bJb, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Currency);

                // Add in resource summary reports if I've captured resource information
                if (this.GetResourceState() != null)
                {
                    // All utilization and capacity figures share one activity flag, which is 1
                    // only when cumulative allocation is positive.
                    aHadActivity = (global::App.Expressions3.StatisticFlag)(this.GetResourceState().CumulativeAllocation > 0.0 ? 1 : 0);
                    string aCategoryName = global::Parsing.StatisticSubject.bJe, aObjTypeName = global::Engine.StatisticsLabels.biZ;
                    string aStatCategory = global::Parsing.QueueStatisticNames.bJL;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjH, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().AverageUtilized, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjI, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().MinUtilized, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjh, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().MaxUtilized, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                    aStatCategory = global::Parsing.QueueStatisticNames.bJl;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjk, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().UtilizationPercent, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                    aStatCategory = global::Parsing.QueueStatisticNames.bJK;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjj, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().CumulativeAllocation, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                    aStatCategory = global::Parsing.QueueStatisticNames.bJk;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjH, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().AverageCapacity, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjI, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().MinCapacity, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjh, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().MaxCapacity, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Unspecified);

                    // The category switches back to the cost subject for the two cost totals. Each
                    // total sets its own activity flag from its own value.
                    aCategoryName = global::Parsing.StatisticSubject.bJf; // Now objectType Cost
                    aHadActivity = (global::App.Expressions3.StatisticFlag)(this.GetResourceState().TotalCost > 0.0 ? 1 : 0);
                    aStatCategory = global::Parsing.QueueStatisticNames.bJX;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjj, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().TotalCost, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Currency);
                    aHadActivity = (global::App.Expressions3.StatisticFlag)(this.GetResourceState().TotalSecondaryCost > 0.0 ? 1 : 0);
                    aStatCategory = global::Parsing.QueueStatisticNames.bJx;
                    aa.ReportStatistic(aStatCategory, global::Parsing.StatisticGroup.bjj, aCategoryName, (global::App.Expressions3.IDataSourceInfoProvider)this,
                        this.GetResourceState().TotalSecondaryCost, aObjTypeName, aHadActivity, Dorvetec.DorvetecEnums.UnitType.Currency);
                }

                // Only interface process slots can hold null (see the constructor), so only that
                // loop tests each entry.
                if (null != this.ElementRunSpaces)
                    foreach (var runState in this.ElementRunSpaces)
                        runState.GetReportedStatistics(aa);
                if (null != this.InterfaceProcessRunSpaces)
                    foreach (var runState in this.InterfaceProcessRunSpaces)
                        if (runState != null)
                            runState.GetReportedStatistics(aa);
                if (null != this.NodeRunSpaces)
                    foreach (var runState in this.NodeRunSpaces)
                        runState.GetReportedStatistics(aa);
                if (null != this.ChildRunSpaces)
                    foreach (var aRunSpace in this.ChildRunSpaces)
                        aRunSpace.GetReportedStatistics(aa);
                // The base statistics are reported last, and only when this object passed the
                // check above.
                base.GetReportedStatistics(aa);
            }
        }

        /// <summary>
        /// Every state is reported except the one returned by IsRoot (slot 2). If slot 2 is not
        /// that QueueState type, IsRoot is null and every non-null state is reported.
        /// </summary>
        public override bool ReportStateStatistics(global::App.Model.StateRunSpace aa)
        {
            return (object)aa != (object)this.IsRoot();
        }

        public override App.Facility.ObjectRunSpace GetStatisticsDataSourceIntelligentObject() { return this; }

        #region Subscribers to reference registration changes
        /// <summary>
        /// This event is fired whenever a token registers this object as being referenced.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void AddReferenceRegisteredHandler(System.EventHandler<RunSpaceEventArgs> aa)
        {
            // Lock-free add: combine the handler onto a snapshot and publish it with
            // CompareExchange. If another thread changed the field in between, the loop retries
            // with the value that thread stored.
            System.EventHandler<RunSpaceEventArgs> aHandler = this.referenceRegistered, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<RunSpaceEventArgs> aHandler3 = (System.EventHandler<RunSpaceEventArgs>)System.Delegate.Combine(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.referenceRegistered, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void RemoveReferenceRegisteredHandler(System.EventHandler<RunSpaceEventArgs> aa)
        {
            // Same retry loop, using Delegate.Remove. Removing a handler that is not subscribed
            // leaves the list as it was.
            System.EventHandler<RunSpaceEventArgs> aHandler = this.referenceRegistered, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<RunSpaceEventArgs> aHandler3 = (System.EventHandler<RunSpaceEventArgs>)System.Delegate.Remove(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.referenceRegistered, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        /// <summary>
        /// Does nothing without subscribers. A new args object is built for each notification.
        /// </summary>
        private void RaiseReferenceRegistered(global::AgentModel.Agent2 aa)
        {
            if (this.referenceRegistered != null)
                this.referenceRegistered(this, new RunSpaceEventArgs(aa));
        }

        /// <summary>
        /// Registers a token as referencing this object and notifies the subscribers.
        /// </summary>
        public void RegisterToken(global::AgentModel.Agent2 aa)
        {
            // Adds the agent, marks the agent tracked, then notifies. The event fires even when
            // the agent was already in the set.
            this.ActiveTokens.Add(aa);
            aa.SetTracked(true);
            this.RaiseReferenceRegistered(aa); // fire off the change notice
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void AddReferenceUnregisteredHandler(System.EventHandler<RunSpaceEventArgs> aa)
        {
            // Same CompareExchange retry loop as AddReferenceRegisteredHandler, on the
            // unregistered event.
            System.EventHandler<RunSpaceEventArgs> aHandler = this.referenceUnregistered, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<RunSpaceEventArgs> aHandler3 = (System.EventHandler<RunSpaceEventArgs>)System.Delegate.Combine(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.referenceUnregistered, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void RemoveReferenceUnregisteredHandler(System.EventHandler<RunSpaceEventArgs> aa)
        {
            // Same retry loop with Delegate.Remove, on the unregistered event.
            System.EventHandler<RunSpaceEventArgs> aHandler = this.referenceUnregistered, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<RunSpaceEventArgs> aHandler3 = (System.EventHandler<RunSpaceEventArgs>)System.Delegate.Remove(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.referenceUnregistered, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        /// <summary>
        /// Does nothing without subscribers.
        /// </summary>
        private void RaiseReferenceUnregistered(global::AgentModel.Agent2 aa)
        {
            if (this.referenceUnregistered != null)
                this.referenceUnregistered(this, new RunSpaceEventArgs(aa));
        }

        /// <summary>
        /// HashSet.Remove returns false for an agent that is not present. The agent is still marked
        /// untracked and the event still fires.
        /// </summary>
        public void UnregisterToken(global::AgentModel.Agent2 aa)
        {
            this.ActiveTokens.Remove(aa);
            aa.SetTracked(false);
            this.RaiseReferenceUnregistered(aa);
        }

        /// <summary>
        /// Takes an agent out of this run space: the one SetNewLocation registered it with when it
        /// was placed here (as UnregisterToken).
        /// </summary>
        public void RemoveObject(global::AgentModel.Agent2 aa) => this.UnregisterToken(aa);

        #endregion

        #region Interface Processes
        /// <summary>
        /// Looks up the five lifecycle processes by kind. The ?. yields null when the definition
        /// has none, and the as-cast yields null when the run space is not a ProcessFlow. Because
        /// this method is virtual and called from the base constructor, an override runs before the
        /// derived constructor body.
        /// </summary>
        protected virtual void CacheInterfaceProcessRunSpaces()
        {
            FacilityModel aIntelligentObjectSchema = this.Definition.definition as FacilityModel;
            // Each lookup repeats one pattern: the definition's process for the kind, resolved to
            // its run space for this object.
            ProcessElement anInitializeIOP = aIntelligentObjectSchema.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized);
            onRunInitializedProcess = ((global::App.Elements.Element)anInitializeIOP)?.GetRunSpace(this) as ProcessFlow;
            ProcessElement aCreatedIOP = aIntelligentObjectSchema.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnCreated);
            onCreatedProcess = ((global::App.Elements.Element)aCreatedIOP)?.GetRunSpace(this) as ProcessFlow;
            ProcessElement aDestroyingIOP = aIntelligentObjectSchema.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnDestroying);
            onDestroyingProcess = ((global::App.Elements.Element)aDestroyingIOP)?.GetRunSpace(this) as ProcessFlow;
            ProcessElement aWarmupEndingIOP = aIntelligentObjectSchema.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunWarmUpEnding);
            onRunWarmUpEndingProcess = ((global::App.Elements.Element)aWarmupEndingIOP)?.GetRunSpace(this) as ProcessFlow;
            ProcessElement anEndingIOP = aIntelligentObjectSchema.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunEnding);
            onRunEndingProcess = ((global::App.Elements.Element)anEndingIOP)?.GetRunSpace(this) as ProcessFlow;
        }

        /// <summary>
        /// Runs only when the process exists and has routable exits. This object is the context,
        /// with no entity, no extra objects and a default filter.
        /// </summary>
        internal void ExecuteOnRunInitialized()
        {
            if (onRunInitializedProcess != null && onRunInitializedProcess.HasRoutableExits)
                onRunInitializedProcess.ExecuteProcess(this, null, default(global::StepDefinitions.Entity2), null, null, default(global::App.Expressions2.ConstraintFilter), false, false);
        }

        /// <summary>
        /// Same guard and arguments as ExecuteOnRunInitialized, for the created process.
        /// </summary>
        internal void ExecuteOnCreated()
        {
            if (onCreatedProcess != null && onCreatedProcess.HasRoutableExits)
                onCreatedProcess.ExecuteProcess(this, null, default(global::StepDefinitions.Entity2), null, null, default(global::App.Expressions2.ConstraintFilter), false, false);
        }

        /// <summary>
        /// Same guard and arguments, for the destroying process.
        /// </summary>
        internal void ExecuteOnDestroying()
        {
            if (onDestroyingProcess != null && onDestroyingProcess.HasRoutableExits)
                onDestroyingProcess.ExecuteProcess(this, null, default(global::StepDefinitions.Entity2), null, null, default(global::App.Expressions2.ConstraintFilter), false, false);
        }

        /// <summary>
        /// Same guard and arguments, for the warm-up-ending process.
        /// </summary>
        internal void ExecuteOnWarmUpEnding()
        {
            if (onRunWarmUpEndingProcess != null && onRunWarmUpEndingProcess.HasRoutableExits)
                onRunWarmUpEndingProcess.ExecuteProcess(this, null, default(global::StepDefinitions.Entity2), null, null, default(global::App.Expressions2.ConstraintFilter), false, false);
        }

        /// <summary>
        /// Unlike the other Execute methods, this one is skipped when the time source reports a
        /// stop request, and it passes true as the seventh argument.
        /// </summary>
        internal void ExecuteOnRunEnding()
        {
            if (onRunEndingProcess != null && onRunEndingProcess.HasRoutableExits && !this.GetTimeSource().IsStopRequested())
            {
                onRunEndingProcess.ExecuteProcess(this, null, default(global::StepDefinitions.Entity2), null, null, default(global::App.Expressions2.ConstraintFilter), true, false);
                // Tokens still in the process after execution trigger an error report naming the
                // ending process, the innermost waiting token, that token's host trace name and
                // that token's process.
                if (onRunEndingProcess.TokenCount > 0) // The ending process was suspended, e.g. waiting for an event.
                {
                    // Follows the first subscription of each token through its bsi link until a
                    // token with no subscriptions is reached. That is the token named in the
                    // report.
                    var stackHead = onRunEndingProcess.HeadToken;
                    while (stackHead.Subscriptions.Count > 0) stackHead = stackHead.Subscriptions[0].bsi;
                    global::App.Bindings.ErrorReporter.Report((global::AutoCompleteProviders.IRunSpaceContext)this, string.Format(global::AddInContexts.ResourceStrings.lW(), onRunEndingProcess.HierarchicalName, stackHead.Name, stackHead.simulationHost.TraceName, stackHead.GetProcessFlow().HierarchicalName));
                }
            }
        }
        #endregion
        #region Intelligent Object Events

        /// <summary>
        /// Pre-order walk: this object's process runs first, then every node, then every child
        /// object, each recursing the same way. The CanContinue check at each level stops the walk
        /// below it.
        /// </summary>
        internal virtual void InitiateAllOnRunInitializedProcesses()
        {
            if (!base.GetRunSpaceContext().CanContinue())
                return;
            ExecuteOnRunInitialized();
            if (null != NodeRunSpaces)
                for (int i = 0; i < NodeRunSpaces.Length; i++)
                    NodeRunSpaces[i].InitiateAllOnRunInitializedProcesses();
            if (null != ChildRunSpaces)
                for (int i = 0; i < ChildRunSpaces.Length; i++) // Recurse into contained RunSpace objects
                    ChildRunSpaces[i].InitiateAllOnRunInitializedProcesses();
        }

        /// <summary>
        /// Walks child objects depth-first. Nodes are not visited here, and there is no CanContinue
        /// check.
        /// </summary>
        internal virtual void InitiateAllOnCreatedProcesses()
        {
            if (null != ChildRunSpaces)
                for (int i = 0; i < ChildRunSpaces.Length; i++) // Recurse into contained RunSpace objects
                    ChildRunSpaces[i].InitiateAllOnCreatedProcesses();
        }

        /// <summary>
        /// Same pre-order walk and CanContinue check as InitiateAllOnRunInitializedProcesses, for
        /// the warm-up-ending process.
        /// </summary>
        internal virtual void InitiateAllOnRunWarmUpEndingProcesses()
        {
            if (!base.GetRunSpaceContext().CanContinue())
                return;
            ExecuteOnWarmUpEnding();
            if (null != NodeRunSpaces)
                for (int i = 0; i < NodeRunSpaces.Length; i++)
                    NodeRunSpaces[i].InitiateAllOnRunWarmUpEndingProcesses();
            if (null != ChildRunSpaces)
                for (int i = 0; i < ChildRunSpaces.Length; i++) // Recurse into contained RunSpace objects
                    ChildRunSpaces[i].InitiateAllOnRunWarmUpEndingProcesses();
        }

        /// <summary>
        /// Same pre-order walk for the run-ending process. ExecuteOnRunEnding adds its own
        /// stop-request check at each level.
        /// </summary>
        internal virtual void InitiateAllOnRunEndingProcesses()
        {
            if (!base.GetRunSpaceContext().CanContinue())
                return;
            ExecuteOnRunEnding();
            if (null != NodeRunSpaces)
                for (int i = 0; i < NodeRunSpaces.Length; i++)
                    NodeRunSpaces[i].InitiateAllOnRunEndingProcesses();
            if (null != ChildRunSpaces)
                for (int i = 0; i < ChildRunSpaces.Length; i++) // Recurse into contained RunSpace objects
                    ChildRunSpaces[i].InitiateAllOnRunEndingProcesses();
        }

        /// <summary>
        /// Resolves the current-size-index state for this object. With more than one size defined,
        /// it validates the state, subscribes OnSizeIndexChanged and applies the current index
        /// once. hasSizeExpression is set whenever the state exists, even with a single size.
        /// </summary>
        protected void EvaluateSizeIndex()
        {
            AttachedObjectType theIntelligentObjectDefinition = this.Definition as AttachedObjectType;

            global::App.Model.StateRunSpace aDisplay = theIntelligentObjectDefinition.CurrentSizeIndexProperty().GetStateRunSpace(this, this.ParentObjectRunSpace2, null);
            if (aDisplay != null)
            {
                // A single size leaves nothing to switch, so no callback is subscribed.
                if (theIntelligentObjectDefinition.GetSizeList().Count > 1)
                {
                    // This state is a size index.  Provide ability to change the size during simulation.
                    if ((object)aDisplay == (object)this.GetHierarchicalNameWithDisplay())
                        theIntelligentObjectDefinition.CurrentSizeIndexProperty().ReportError(global::AddInContexts.ResourceStrings.OA(), null, this, null);
                    // Both checks only report an error. The subscription and first size update
                    // below still happen.
                    if (aDisplay.ExpressionType != 0)
                        theIntelligentObjectDefinition.CurrentSizeIndexProperty().ReportError(global::AddInContexts.ResourceStrings.nz(), null, this, null);

                    // Uses the cached delegate so ResetSizeIndex can remove this exact
                    // subscription.
                    aDisplay.A(this.GetSizeIndexChangedAction(), null);
                    this.OnSizeIndexChanged(aDisplay); // Change the size
                }

                this.hasSizeExpression = true;
            }
        }

        /// <summary>
        /// Undoes EvaluateSizeIndex's subscription under the same rule of more than one size.
        /// hasSizeExpression is cleared in every case.
        /// </summary>
        protected void ResetSizeIndex()
        {
            var methodDefinition = Definition as AttachedObjectType;
            if (methodDefinition.GetSizeList().Count > 1)
            {
                global::App.Model.StateRunSpace aDisplay = null;
                try
                {
                    // A runtime exception while resolving the state is caught below, and the code
                    // then skips the unsubscribe.
                    aDisplay = methodDefinition.CurrentSizeIndexProperty().GetStateRunSpace(this, this.ParentObjectRunSpace2, null);
                } catch (GalteZa.DorvetecRuntimeException)
                {
                    // The size index may not be resolvable here; there is then no callback to remove.
                    aDisplay = null;
                }
                // GetSizeIndexChangedAction returns the cached delegate, so this removes the one
                // added by EvaluateSizeIndex.
                if (aDisplay != null)
                    aDisplay.UnsubscribeStateChange(GetSizeIndexChangedAction(), null);
            }

            hasSizeExpression = false;
        }

        /// <summary>
        /// Calls the base and the resource tracker with the same two flags. When the first flag is
        /// true it also does run-start work on this object: starting cost, initial cost, size
        /// index, table propagation and resource logging. It then initializes every child and keeps
        /// table values between runs where configured.
        /// </summary>
        public override void Initialize(bool aa, bool ab)
        {
            // The base state is initialized before anything here reads Cost or the size model.
            base.Initialize(aa, ab);

            // The resource tracker, if any, is initialized with the same flags before the cost and
            // size work below.
            if (null != this.resourceState)
                resourceState.Initialize(aa, ab);

            if (aa)
            {
                this.startingCost = this.GetTimeSource().d(); // Do this first before anything that uses this variable is executed.
                var aIntelligentObjectSchema = this.Definition as AttachedObjectType;

                // Evaluate all time weighted cost.
                double aAmt = (double)aIntelligentObjectSchema.Cg().F(this, this.ParentObjectRunSpace2);
                // Both the initial amount and the rate come from definition expressions evaluated
                // in the parent's context.
                double aRate = (double)aIntelligentObjectSchema.CH().F(this, this.ParentObjectRunSpace2);
                // Example: amount 0 and rate 0 skip this block. Amount 5 and rate 0 set the Cost
                // bounds, then call OnCostChanged directly so the cost centers receive the
                // starting amount.
                if (aAmt != 0.0 || aRate != 0.0)
                {
                    this.Cost.ChangeBounds(aAmt, aRate);
                    OnCostChanged(this.Cost);
                }

                // Subscribes and applies the size index only after the cost is in place.
                EvaluateSizeIndex();

                // Each table of the definition propagates itself into this run space.
                FacilityModel methodDefinition = this.Definition.definition as FacilityModel;
                if (methodDefinition.GetTables().Count > 0)
                    foreach (var table in methodDefinition.GetTables())
                        table.PropagateToRunSpace(this);

                // Logs the exit here for tracked objects with resource logic. AfterInitialize logs
                // the same again.
                if (resourceState != null && this.IsTracked())
                    base.GetRunSpaceContext().LogObjectExit(this);
            }

            // aa & ab is a bool AND that evaluates both sides. The two common cases reuse the
            // static delegates; only ab false needs a new closure.
            if (aa & ab)
                this.ForEachChild(initializeRunAction);
            else if (ab)
                this.ForEachChild(initializeWarmUpAction);
            else
                this.ForEachChild(w => w.Initialize(aa, ab));

            // When statistics can be reported, each table whose definition keeps values for this
            // execution number gets a column predicate.
            if (base.GetRunSpaceContext().CanReportStatistics() && this.ObjectProcesses != null)
            {
                for (int i = 0; i < this.ObjectProcesses.Length; i++)
                {
                    var t = this.ObjectProcesses[i];
                    if (t != null)
                    {
                        global::App.Tables.Table2 def = t.GetModel().GetTable();
                        // Tables not set to keep values for this execution number are left alone.
                        if (def.ShouldKeepValues(base.GetRunSpaceContext().GetExecutionNumber()))
                        {
                            def.GetChildCollection().A(t, (global::App.Model.StateVariable2 col) =>
                            {
                                // A top-level table accepts every column. Otherwise a column is
                                // accepted for Always, or for OnRunRestart when the execution
                                // number is above 1. Example: OnRunRestart is rejected in
                                // execution 1 and accepted in execution 2.
                                if (def.IsTopLevel())
                                    return true;
                                Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption bToKeepReadValueOnNextRun = def.GetScopeContext().GetKeepValuesOption(col);
                                return bToKeepReadValueOnNextRun == Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.Always ||
                                    bToKeepReadValueOnNextRun == Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.OnRunRestart && base.GetRunSpaceContext().GetExecutionNumber() > 1;
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The fixed start-up order: full initialize, the initialized event, created processes for
        /// child objects, run-initialized processes for the whole tree, then AfterInitialize.
        /// </summary>
        public void RunInitializationSequence()
        {
            this.Initialize(true, true);
            RaiseInitialized();
            InitiateAllOnCreatedProcesses();
            InitiateAllOnRunInitializedProcesses();
            AfterInitialize();
        }

        /// <summary>
        /// Repeats the resource exit log for tracked objects with resource logic, then recurses
        /// into every child through ForEachChild.
        /// </summary>
        public override void AfterInitialize()
        {
            if (this.resourceState != null && this.IsTracked())
                base.GetRunSpaceContext().LogObjectExit(this);

            this.ForEachChild(a => a.AfterInitialize());
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void AddInitializedHandler(System.EventHandler aa)
        {
            // Same CompareExchange retry loop as the other handler adders, on the initialized
            // event.
            System.EventHandler aHandler = this.initialized, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler aHandler3 = (System.EventHandler)System.Delegate.Combine(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.initialized, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void RemoveInitializedHandler(System.EventHandler aa)
        {
            // Same retry loop with Delegate.Remove, on the initialized event.
            System.EventHandler aHandler = this.initialized, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler aHandler3 = (System.EventHandler)System.Delegate.Remove(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.initialized, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }
        /// <summary>
        /// Marks the object initialized, then notifies any subscribers.
        /// </summary>
        internal void RaiseInitialized()
        {
            // The flag is set before the handlers run, so they already see GetIsInitialized return
            // true.
            isInitialized = true;
            initialized?.Invoke(this, System.EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool GetIsInitialized() { return this.isInitialized; }

        /// <summary>
        /// Visits elements, interface processes, nodes, child objects, then every run space inside
        /// each table manager, in that order. Null arrays are skipped. Null entries are skipped
        /// too, except in the element and node arrays, which the constructor fills completely.
        /// </summary>
        private void ForEachChild(System.Action<global::App.Elements.ElementRunSpace> aWhat)
        {
            if (null != ElementRunSpaces)
                foreach (var aChild in ElementRunSpaces) aWhat(aChild);
            if (null != InterfaceProcessRunSpaces)
                foreach (var aChild in InterfaceProcessRunSpaces)
                    if (aChild != null)
                        aWhat(aChild);
            if (null != NodeRunSpaces)
                foreach (var aChild in NodeRunSpaces) aWhat(aChild);
            if (null != ChildRunSpaces)
                foreach (var aChild in ChildRunSpaces)
                    if (aChild != null)
                        aWhat(aChild);
            if (null != ObjectProcesses)
                foreach (var aChild in ObjectProcesses)
                    if (aChild != null)
                        aChild.ForEachRunSpace(aWhat);
        }

        #endregion
        #region Entity Lifetime Conveyance

        /// <summary>
        /// Seizes units of the target object on behalf of this object.
        /// </summary>
        public void SeizeUnits(global::App.Tokens.TokenRunSpace aTransferEntity, ObjectRunSpace aTargetNode, int aTokenQuantity,
            double aTokenProcessingTime, global::App.Tokens.TokenRunSpace aTransferAsEntity, global::StepDefinitions.Entity2 aTransferToExpr,
            ProcessFlow userOperations, bool reportTransfers, Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod seizePerUseCostAccrualMethod, global::App.Expressions2.ListReference2 aReasonForAllocationExpr,
            global::App.Containers.TransferNode sourceNode, ProcessFlow sourceNodeOps)
        {
            // The seize is recorded for aTransferAsEntity when one is given, else for
            // aTransferEntity. transferTo must be non-null, because its TableRows is read at once.
            global::App.Tokens.TokenRunSpace transferTo = aTransferAsEntity ?? aTransferEntity;
            // A RefSetCache is built and filled from the entity's TableRows only when the entity
            // has rows. Otherwise null is passed on.
            var aReasonForAllocation = (transferTo.TableRows != null) ? new global::App.Definitions.RefSetCache(base.GetRunSpaceContext(), null) : null;
            aReasonForAllocation?.CopyFrom(transferTo.TableRows);

            // The seize record comes from the context's pool. ReleaseSeizedUnits hands it back to
            // that pool once its units reach zero.
            global::Containers.ResourceSeizure aRA = base.GetRunSpaceContext().GetResourceSeizurePool().A(this, aTargetNode, transferTo, aTransferToExpr ?? transferTo.GetEntity(),
                                    aTokenQuantity, aTokenProcessingTime, reportTransfers, seizePerUseCostAccrualMethod, aReasonForAllocationExpr, sourceNode, aReasonForAllocation, sourceNodeOps);
            // The record goes both into this object's list and into the target's resource state.
            // ReleaseSeizedUnits removes it from both.
            this.seizeRecords.Add(aRA);
            aTargetNode.GetResourceState().AddSeizeRequest(aRA);

            // Tracing follows the entity's TraceFlag when an entity is given, and this object's
            // TraceFlag otherwise.
            if ((aTransferEntity != null && aTransferEntity.TraceFlag) ||
                (aTransferEntity == null && this.TraceFlag))
            {
                string aTraceMessage = string.Format(global::AddInContexts.ResourceStrings.aSH(), this.HierarchicalName, aTokenQuantity, aTargetNode.HierarchicalName);
                this.traceMethod(aTransferEntity, global::App.Diagnostics.ExperimentPhase.Member0, aTraceMessage);
            }

            // Do perUse cost on demand
            if (reportTransfers)
            {
                // Per-use cost is worked out from the record's claim and multiplied by the
                // quantity. Example: 2.5 per use × 4 units = 10.
                double aPerUseCost = aTargetNode.GetResourceState().ComputeSecondaryCost(aRA.Claim()); // Cost per use for that specific target node
                // AtSeize charges the target now. AtNextStation only queues the charge, and only
                // when this object is a TravelingEntity; ApplyPendingCostTransfers charges it
                // later. Other methods charge nothing at seize.
                if (seizePerUseCostAccrualMethod == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.AtSeize)
                    aTargetNode.GetResourceState().ChargeCost(this, aPerUseCost * aTokenQuantity);
                else if (seizePerUseCostAccrualMethod == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.AtNextStation)
                {
                    if (this is global::App.Containers.TravelingEntity aNode)
                        ((ObjectRunSpace)aNode).AddPendingCostTransfer(aTargetNode, aPerUseCost * aTokenQuantity);
                }
            }

            // Capacity is allocated by the seized quantity. The same amount is then released from
            // the target's reservation for this object.
            aTargetNode.GetResourceState().AllocateCapacity(aTokenQuantity);
            aTargetNode.GetResourceState().ReleaseReservedAmount(this, aTokenQuantity, aTransferEntity, false, false, true);

            // The chosen rule target decides whether other candidates re-register at the end of
            // this method.
            global::App.Bindings.RuleTarget aState = base.GetRunSpaceContext().SelectSeizeOption(this, aReasonForAllocationExpr, aTargetNode, this.CurrentLocationParent);

            // A context flag picks the order. Normally the target's capacity-allocated process
            // runs before the user operations; when the flag is set, the user operations run
            // first. In compatibility mode the user operations receive the target and this object
            // in swapped positions.
            if (!base.GetRunSpaceContext().IsCapacityAllocatedProcessRun())
            {
                aTargetNode.GetResourceState().OnCapacityAllocatedProcess?.ExecuteProcess(this, aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
                if (null != userOperations)
                    userOperations.ExecuteProcess(base.GetRunSpaceContext().IsSeizedCompatibilityMode() ? aTargetNode : this, base.GetRunSpaceContext().IsSeizedCompatibilityMode() ? this : aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
            }
            else
            {
                // Swap the order that they are executed
                if (null != userOperations)
                    userOperations.ExecuteProcess(base.GetRunSpaceContext().IsSeizedCompatibilityMode() ? aTargetNode : this, base.GetRunSpaceContext().IsSeizedCompatibilityMode() ? this : aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
                aTargetNode.GetResourceState().OnCapacityAllocatedProcess?.ExecuteProcess(this, aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
            }

            // Transfers are logged only for tracked targets, through the target's own context.
            if (aTargetNode.IsTracked())
            {
                global::App.Expressions2.ListReference2 aReason = global::App.Expressions2.ListReference2.Empty;
                global::App.Elements.ElementRunSpace aSourceElement = null;
                // The reason and source element come from RecentDestinationDetails only when it
                // names this target, and that property is then cleared. The base property always
                // returns null, so Empty and null are used unless a subclass supplies details.
                if (null != this.RecentDestinationDetails && this.RecentDestinationDetails.GetRunSpace() == aTargetNode)
                {
                    aReason = this.RecentDestinationDetails.GetDestinationKind();
                    aSourceElement = this.RecentDestinationDetails.GetElement();
                    this.RecentDestinationDetails = null;
                }
                ((global::App.Elements.ElementRunSpace)aTargetNode).GetRunSpaceContext().LogObjectTransfer(aTargetNode, this, aTransferEntity?.GetEntity()?.C() ?? 0, aTokenQuantity, aReasonForAllocationExpr, aReason, aSourceElement);
            }

            // Notify listeners of the seize.
            this.seized?.Invoke(this, new global::Containers.ResourceSeizureEventArgs(aRA));

            // For the CPD rule target with a bound allocation expression, every other candidate
            // listed by the expression re-registers its allocation. The seized target itself is
            // skipped.
            if (aState == global::App.Bindings.RuleTarget.CPD && !aReasonForAllocationExpr.IsUnbound())
            {
                using (global::App.Expressions2.ListReference2.ColumnEnumerator aCandidates = aReasonForAllocationExpr.EnumerateColumns((global::AutoCompleteProviders.IRunSpaceContext)this, aReasonForAllocationExpr.Scope()).A())
                {
                    while (aCandidates.MoveNext())
                    {
                        // Null candidates are skipped along with the seized target.
                        ObjectRunSpace aCandidate = aCandidates.Current.A();
                        if (aCandidate != null && aCandidate != aTargetNode)
                            aCandidate.GetResourceState().UpdateAllocationRegistration();
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void AddSeizedHandler(System.EventHandler<global::Containers.ResourceSeizureEventArgs> aa)
        {
            // Same CompareExchange retry loop as the other handler adders, on the seized event.
            System.EventHandler<global::Containers.ResourceSeizureEventArgs> aHandler = this.seized, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<global::Containers.ResourceSeizureEventArgs> aHandler3 = (System.EventHandler<global::Containers.ResourceSeizureEventArgs>)System.Delegate.Combine(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.seized, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void RemoveSeizedHandler(System.EventHandler<global::Containers.ResourceSeizureEventArgs> aa)
        {
            // Same retry loop with Delegate.Remove, on the seized event.
            System.EventHandler<global::Containers.ResourceSeizureEventArgs> aHandler = this.seized, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler<global::Containers.ResourceSeizureEventArgs> aHandler3 = (System.EventHandler<global::Containers.ResourceSeizureEventArgs>)System.Delegate.Remove(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.seized, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        /// <summary>
        /// Shortcut release: no entity, first-seized-first order, no filter or process, not
        /// reported and a NaN time. allOrNone is true, so the target tries to allocate again
        /// afterwards.
        /// </summary>
        public void ReleaseUnits(global::App.Facility.ObjectRunSpace aTargetNode, int aTokenQuantity, global::App.Expressions2.ListReference2 theReferenceObjectToAllocate)
        {
            this.ReleaseSeizedUnits(null, aTargetNode, aTokenQuantity, null, Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeizedFirst, null, theReferenceObjectToAllocate, false, double.NaN, true);
        }

        /// <summary>
        /// Releases units of the target object that were seized by this object.
        /// </summary>
        /// <param name="aTransferEntity">Entity releasing the units</param>
        /// <param name="aTargetNode">The object to which the seizes were made</param>
        /// <param name="aTokenQuantity">Number of units to release</param>
        /// <param name="canRelease">Optional filter of the seizes that may be released</param>
        /// <param name="releaseOrder">Order in which the seizes are released</param>
        /// <param name="userOperations">Optional process run on release</param>
        /// <param name="aReasonForDeallocationExpr">Optional expression for the release</param>
        /// <param name="reportTransfers">Whether the release is recorded</param>
        /// <param name="nextDateTime">Time passed on with the recorded release</param>
        /// <param name="allOrNone">Whether the target tries to allocate again after the release</param>
        /// <returns>The number of units released</returns>
        public double ReleaseSeizedUnits(global::App.Tokens.TokenRunSpace aTransferEntity, global::App.Facility.ObjectRunSpace aTargetNode, int aTokenQuantity, global::Containers.SeizeResourceRequirement canRelease, Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrder, ProcessFlow userOperations, global::App.Expressions2.ListReference2 aReasonForDeallocationExpr, bool reportTransfers, double nextDateTime, bool allOrNone)
        {
            // Example: two records on target T holding 3 and 5 units, release 4,
            // first-seized-first. The first drops to 0 (3 released) and the second to 4 (1
            // released), for a total of 4. Any other release order walks from the newest record
            // instead. Asking for more than is held releases what matches and returns that smaller
            // count.
            int aTokenQuantityReleased = 0;
            int aTokensRemainingToRelease = aTokenQuantity;
            double aTotalPerUseCostAmt = 0;
            for (int i = 0; i < this.seizeRecords.Count; i++)
            {
                // The index maps i to the oldest record first, or to Count − 1 − i for newest
                // first.
                var aRA = this.seizeRecords[(releaseOrder == Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeizedFirst) ? i : this.seizeRecords.Count - 1 - i];
                if (aRA.TargetResource() == aTargetNode)
                {
                    // A null filter accepts every record on the target.
                    if (canRelease is null || canRelease.IsMatchingAllocation(aRA, false))
                    {
                        // Takes no more than the record still holds. The record keeps its
                        // remainder.
                        int aReleasedNow = System.Math.Min(aTokensRemainingToRelease, aRA.Units());
                        aRA.SetUnits(aRA.Units() - aReleasedNow); // Reduce the remaining count for the seize record
                        aTokenQuantityReleased += aReleasedNow;

                        // Do perRelease/perUse cost on demand
                        if (aRA.IsAccruing() && aRA.CostAccrualMethod() == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.AtRelease)
                        {
                            // Only records still accruing with the AtRelease method add per-use
                            // cost, weighted by the units released from that record.
                            double aPerUseCost = aTargetNode.GetResourceState().ComputeSecondaryCost(aRA.Claim()); // Cost per use for that specific target node
                            aTotalPerUseCostAmt += aPerUseCost * aReleasedNow;
                        }

                        // The loop stops once the full quantity has been found.
                        aTokensRemainingToRelease -= aReleasedNow;
                        if (aTokensRemainingToRelease == 0)
                            break; // We've found enough
                    }
                }
            }

            // Same tracing rule as SeizeUnits, with the count actually released.
            if (aTransferEntity != null && aTransferEntity.TraceFlag ||
                (aTransferEntity == null && TraceFlag))
            {
                string aTraceMessage = string.Format(global::AddInContexts.ResourceStrings.aSg(), HierarchicalName, aTokenQuantityReleased.ToString(), aTargetNode.HierarchicalName);
                traceMethod(aTransferEntity, global::App.Diagnostics.ExperimentPhase.Member0, aTraceMessage);
            }

            // The cost is charged even when it is 0. Capacity is then reduced by the released
            // count.
            aTargetNode.GetResourceState().ChargeCost(this, aTotalPerUseCostAmt);
            aTargetNode.GetResourceState().AllocateCapacity(-aTokenQuantityReleased);

            // Remove the emptied records
            int i2 = 0;
            // Removes records left with zero units, handing each back to the target's resource
            // state and to the pool. The index advances only when nothing was removed, so the
            // entry that slides into place is not skipped.
            while (i2 < this.seizeRecords.Count)
            {
                var aRA = this.seizeRecords[i2];
                if (aRA.Units() == 0)
                {
                    this.seizeRecords.Remove(aRA);

                    aTargetNode.GetResourceState().RemoveSeizeRequest(aRA);
                    base.GetRunSpaceContext().GetResourceSeizurePool().Return(aRA);
                }
                else // Only advance if no item was removed at this position
                    i2++;
            }

            // When reporting, the released units are added to the target as a reservation, with
            // nextDateTime and the deallocation expression.
            if (reportTransfers)
                aTargetNode.GetResourceState().AddReservation(aTokenQuantityReleased, nextDateTime, this, aTransferEntity, aReasonForDeallocationExpr);

            // Same ordering rule as SeizeUnits, using the released-side context flags.
            if (!base.GetRunSpaceContext().IsCapacityReleasedProcessRun())
            {
                aTargetNode.GetResourceState().OnCapacityReleasedProcess?.ExecuteProcess(this, aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
                if (null != userOperations)
                    userOperations.ExecuteProcess(base.GetRunSpaceContext().IsReleasedCompatibilityMode() ? aTargetNode : this, base.GetRunSpaceContext().IsReleasedCompatibilityMode() ? this : aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
            }
            else
            {
                if (null != userOperations)
                    userOperations.ExecuteProcess(base.GetRunSpaceContext().IsReleasedCompatibilityMode() ? aTargetNode : this, base.GetRunSpaceContext().IsReleasedCompatibilityMode() ? this : aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
                aTargetNode.GetResourceState().OnCapacityReleasedProcess?.ExecuteProcess(this, aTargetNode, aTransferEntity?.GetEntity(), aTransferEntity?.ActiveResource, aTransferEntity?.TableRows, default(global::App.Expressions2.ConstraintFilter), false, false);
            }

            // Moves are logged only for tracked targets, through the target's context.
            if (aTargetNode.IsTracked())
                ((global::App.Elements.ElementRunSpace)aTargetNode).GetRunSpaceContext().LogObjectMove(aTargetNode, this, aTokenQuantityReleased, aReasonForDeallocationExpr);

            // allOrNone lets the target try a full allocation right away. Otherwise it only
            // refreshes its allocation registration.
            if (allOrNone)
                aTargetNode.GetResourceState().TryAllocate();
            else
                aTargetNode.GetResourceState().UpdateAllocationRegistration();

            // The count actually released, which can be less than requested.
            return aTokenQuantityReleased;
        }

        protected virtual void OnRunSpaceSet(ObjectRunSpace aa)
        {
        }
        #endregion
        #region Resource Statistics
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public global::Containers.CapacityTracker GetResourceState() { return resourceState; }

        /// <summary>
        /// These resource notifications do nothing in the base class. Subclasses override them.
        /// </summary>
        public virtual void OnResourceInitialCapacityAssigned(double aMassLike) { }
        public virtual void OnResourceCapacityChanged(double aMassLike) { }
        public virtual void OnResourceCapacityAllocatedChanged(double aMassLike) { }
        public virtual void OnResourceCapacityUtilizedChanged(double aMassLike) { }
        public virtual bool GetLogResourceUsageSetting()
        {
            // Returns false when there is a parent other than this object, that parent is not the
            // root, has its own resource state, and is itself not logging. Otherwise it evaluates
            // the definition's log-resource-usage property in the parent's context, or calls bK on
            // it when there is no parent.
            return ((this.ParentObjectRunSpace2 != null) && (this.ParentObjectRunSpace2 != this) && (!((global::App.Elements.ElementRunSpace)this.ParentObjectRunSpace2).IsRoot()) && (this.ParentObjectRunSpace2.GetResourceState() != null) && (!this.ParentObjectRunSpace2.GetLogResourceUsageSetting())) ?
            false : // Some other object is the tracker.  Don't log here.
            ((this.ParentObjectRunSpace2 != null) ? ((App.Facility.AttachedObjectType)this.Definition).LogResourceUsageProperty().A(null, this.ParentObjectRunSpace2) : ((App.Facility.AttachedObjectType)this.Definition).LogResourceUsageProperty().bK());
        }
        /// <summary>
        /// Copies the setting into the Tracked bit, which the logging calls in this class check.
        /// </summary>
        internal void UpdateLogResourceUsage()
        {
            this.SetTracked(this.GetLogResourceUsageSetting());
        }

        /// <summary>
        /// Records this object as source, the seized object as target, and the amount.
        /// </summary>
        internal void AddPendingCostTransfer(ObjectRunSpace aa, double ab)
        {
            // The list is created only on the first pending transfer.
            if (this.pendingCostTransfers == null)
                this.pendingCostTransfers = new System.Collections.Generic.List<global::Containers.ObjectAmountPair>();

            this.pendingCostTransfers.Add(new global::Containers.ObjectAmountPair(this, aa, ab));
        }

        /// <summary>
        /// Charges each pending amount to the target's resource state on behalf of the source, in
        /// the order added, then empties the list.
        /// </summary>
        internal void ApplyPendingCostTransfers()
        {
            if (this.pendingCostTransfers != null)
            {
                for (int i = 0; i < this.pendingCostTransfers.Count; i++)
                {
                    var itemToRemove = this.pendingCostTransfers[i].Source();
                    var fromResource = this.pendingCostTransfers[i].Target();
                    double removeTokenProcTime = this.pendingCostTransfers[i].Amount();
                    fromResource.GetResourceState().ChargeCost(itemToRemove, removeTokenProcTime);
                }
                // Emptied, not set to null, so the list is reused by later transfers.
                this.pendingCostTransfers.Clear();
            }
        }
        #endregion Resource Statistics
        #region ModelLocationInformation Interface

        /// <summary>
        /// The base class always returns null and ignores sets. Subclasses that override it let
        /// SeizeUnits log a reason and source element.
        /// </summary>
        internal virtual ObjectRunSpace.DestinationDetails RecentDestinationDetails { get { return null; } set { } }

        /// <summary>
        /// A root object reports a fixed Location2 value. An object whose logical location is
        /// another object returns that object's Location, which may chain further. Otherwise it
        /// returns LocationCore.
        /// </summary>
        public virtual global::Engine.Location2 Location
        {
            get
            {
                if (base.IsRoot())
                    return global::Engine.Location2.biG;
                else if (this.ObjectUsedAsMyLogicalLocation == this)
                    return this.LocationCore;
                else
                    return this.ObjectUsedAsMyLogicalLocation.Location;
            }
        }

        /// <summary>
        /// Written only by the base SetLocation and read only by the base LocationCore.
        /// </summary>
        private global::Engine.Location2 location;

        /// <summary>The location the object holds itself, as last set; kinds that keep it elsewhere override it.</summary>
        protected virtual global::Engine.Location2 LocationCore
        {
            get { return this.location; }
        }

        /// <summary>Places the object; the base keeps the location whatever the mode.</summary>
        public virtual void SetLocation(global::Engine.Location2 newLocation, LocationAssignmentMode mode)
        {
            // Both modes store the location in the base class.
            this.location = newLocation;
        }

        /// <summary>
        /// Given two objectRunSpace objects, compute the as the crow flies distance between them when they are on the same facility
        /// </summary>
        public double DistanceToRunSpace(global::App.Facility.ObjectRunSpace aa)
        {
            // NaN when the other object is null or when the two logical locations sit in different
            // facilities. Otherwise it returns the straight-line distance between the two
            // Locations.
            if (aa == null)
                return double.NaN;
            else if (this.ObjectUsedAsMyLogicalLocation.CurrentFacilityRunSpace != aa.ObjectUsedAsMyLogicalLocation.CurrentFacilityRunSpace)
                return double.NaN;
            else
                return this.DistanceTo(aa.Location);
        }
        /// <summary>
        /// Result of A() on the difference between this object's Location and the given location.
        /// </summary>
        public double DistanceTo(global::Engine.Location2 aLocation)
        {
            return (this.Location - aLocation).A();
        }

        /// <summary>
        /// NaN for a null node. Otherwise the node is cast to ObjectRunSpace and measured with
        /// DistanceToRunSpace, so the same-facility rule applies.
        /// </summary>
        public virtual double GetShortestPathDistanceToNode(global::App.Containers.TransferNode aNode)
        {
            if (aNode == null)
                return double.NaN;
            return this.DistanceToRunSpace((ObjectRunSpace)aNode);
        }
        #endregion
        #region IGetRunPosition Members
        /// <summary>
        /// Defaults to the object itself. Location and DistanceToRunSpace follow whatever a
        /// subclass returns here.
        /// </summary>
        public virtual global::App.Facility.ObjectRunSpace ObjectUsedAsMyLogicalLocation { get { return this; } }

        // For most objects, CurrentLocationParent, CurrentParentObject and Current Facility are the same parent object
        public virtual global::App.Facility.ObjectRunSpace CurrentLocationParent { get { return ParentObjectRunSpace2; } }
        /// <summary>
        /// CurrentLocationParent, CurrentParentObjectRunSpace and CurrentFacilityRunSpace all
        /// default to ParentObjectRunSpace2 and can be overridden one by one.
        /// </summary>
        public virtual global::App.Facility.ObjectRunSpace CurrentParentObjectRunSpace { get { return ParentObjectRunSpace2; } }
        public virtual global::App.Facility.ObjectRunSpace CurrentFacilityRunSpace { get { return ParentObjectRunSpace2; } }
        #endregion
        #region IGetFacilityConfiguration Members
        /// <summary>
        /// Reads the flag from the FacilityModel definition. A definition of any other type gives
        /// null and throws.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool GetSupportsFacilityView() { return ((this.Definition.definition as FacilityModel)).SupportsFacilityView; }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public int GetDepthLevel() { return ((this.Definition.definition as FacilityModel)).ReadModificationCount(); }
        #endregion IGetFacilityConfiguration Members
        #region IGetEntityStationRunStatusInformation Members

        // By default, these do nothing, but they can be overriden if necessary
        internal virtual void NotifyEntityEnteredStation(global::App.Containers.TravelingEntity aa, Station2 ab) { }

        /// <summary>
        /// These station notifications do nothing in the base class.
        /// </summary>
        internal virtual void NotifyEntityExitedStation(global::App.Containers.TravelingEntity aa, Station2 ab) { }

        internal virtual void NotifyEntityTransferredBackIntoCurrentStation(global::App.Containers.TravelingEntity aa, Station2 ab) { }
        #endregion

        #region Movement Controller
        // For simple things, nothing is movable, thus, no generic impl, its overriden for things like entity and moving resource
        public virtual bool HasMovementCharacteristics { get { return false; } }

        /// <summary>
        /// With no movement in the base class, the suspension count is always 0, and Suspend and
        /// Resume do nothing.
        /// </summary>
        public virtual int CurrentNumberMovementSuspensions { get { return 0; } }

        public virtual void SuspendMovement() { }

        public virtual void ResumeMovement() { }
        #endregion

        /// <summary>
        /// Creates the delegate on first use and returns the same instance afterwards.
        /// Unsubscribing depends on getting the instance that was subscribed.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        private global::App.Expressions3.ContextAction GetSizeIndexChangedAction()
        {
            if (null == sizeIndexChangedAction) sizeIndexChangedAction = new global::App.Expressions3.ContextAction(OnSizeIndexChanged);
            return sizeIndexChangedAction;
        }

        /// <summary>
        /// An override that returns false makes OnSizeIndexChanged do nothing, including not
        /// raising the size-index-changed event.
        /// </summary>
        protected virtual bool HandleCurrentSizeIndexChanged()
        {
            return true;
        }

        /// <summary>
        /// Callback for the size-index state. It is also called once directly by EvaluateSizeIndex.
        /// </summary>
        private void OnSizeIndexChanged(global::App.Model.StateRunSpace aa)
        {
            if (!HandleCurrentSizeIndexChanged()) return;

            // Set the new size of the object based upon the index value
            global::Engine.ValueKey aSizeIndexData = global::Engine.ValueKey.Default;
            // SetBounds receives the size entry's secondary, primary and tertiary values, in that
            // order. An index that cannot be read leaves the size unchanged.
            if (this.TryGetSizeData(aa, out aSizeIndexData))
                this.GetHierarchicalNameWithDisplay().SetBounds(aSizeIndexData.GetSecondaryValue(), aSizeIndexData.GetPrimaryValue(), aSizeIndexData.GetTertiaryValue());

            // The event fires whether or not the size data could be read.
            sizeIndexChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Succeeds only for a numeric state and a non-empty size list. Otherwise ab is Default and
        /// the result is false.
        /// </summary>
        private bool TryGetSizeData(global::App.Model.StateRunSpace aa, out global::Engine.ValueKey ab)
        {
            if (aa.ExpressionValue.ResultType == Dorvetec.ExpressionResultType.Number)
            {
                // Truncates the number, then clamps it into 0..count−1. With 3 sizes: 4.7 → 4 → 2,
                // −1 → 0 and 1.9 → 1. With an empty list the clamp gives 0, and the check below
                // fails.
                double theSizeIndex = System.Math.Max(0, System.Math.Min((int)aa.ExpressionValue.GetNumber(), ((App.Facility.AttachedObjectType)Definition).GetSizeList().Count - 1));
                if (theSizeIndex >= 0 && theSizeIndex < ((App.Facility.AttachedObjectType)Definition).GetSizeList().Count)
                {
                    ab = ((App.Facility.AttachedObjectType)Definition).GetSizeList()[(int)theSizeIndex]; // Found it, return directly
                    return true;

                }
            }

            // Non-numeric values and empty lists end here.
            ab = global::Engine.ValueKey.Default;
            return false;
        }

        /// <summary>
        /// Same CompareExchange retry loop as the other handler adders, on the size-index-changed
        /// event.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void AddSizeIndexChangedHandler(System.EventHandler aa)
        {
            System.EventHandler aHandler = this.sizeIndexChanged, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler aHandler3 = (System.EventHandler)System.Delegate.Combine(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.sizeIndexChanged, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        /// <summary>
        /// Same retry loop with Delegate.Remove, on the size-index-changed event.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void RemoveSizeIndexChangedHandler(System.EventHandler aa)
        {
            System.EventHandler aHandler = this.sizeIndexChanged, aHandler2;
            do
            {
                aHandler2 = aHandler;
                System.EventHandler aHandler3 = (System.EventHandler)System.Delegate.Remove(aHandler2, aa);
                aHandler = System.Threading.Interlocked.CompareExchange(ref this.sizeIndexChanged, aHandler3, aHandler2);
            }
            while (aHandler != aHandler2);
        }

        /// <summary>
        /// Set by EvaluateSizeIndex when a size-index state exists, and cleared by ResetSizeIndex.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public bool GetHasSizeExpression() { return this.hasSizeExpression; }

        /// <summary>
        /// The size accessors pair Maximum with Width, Minimum with Height and Nominal with Depth
        /// of the slot-1 size model. The getters go through the virtual GetSize, while the setters
        /// write the model directly.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public double GetMaximumSize() { return GetSize(this.GetHierarchicalNameWithDisplay(), SizeDimension.Maximum); }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetMaximumSize(double aa) { this.GetHierarchicalNameWithDisplay().Width = aa; }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public double GetMinimumSize() { return GetSize(this.GetHierarchicalNameWithDisplay(), SizeDimension.Minimum); }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetMinimumSize(double aa) { this.GetHierarchicalNameWithDisplay().Height = aa; }

        [System.Runtime.CompilerServices.CompilerGenerated()]
        public double GetNominalSize() { return GetSize(this.GetHierarchicalNameWithDisplay(), SizeDimension.Nominal); }
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public void SetNominalSize(double aa) { this.GetHierarchicalNameWithDisplay().Depth = aa; }

        /// <summary>
        /// Maps each dimension to its DimensionModel member.
        /// </summary>
        internal virtual double GetSize(global::App.Expressions3.DimensionModel aa, SizeDimension ab)
        {
            switch (ab)
            {
                case SizeDimension.Maximum:
                    return aa.Width;
                case SizeDimension.Minimum:
                    return aa.Height;
                case SizeDimension.Nominal:
                    return aa.Depth;
                default:
                    // Any value outside the three defined members throws ArgumentException.
                    throw (new System.ArgumentException());
            }
        }
        /// <summary>
        /// The base size is static, so its rate of change is 0.
        /// </summary>
        internal virtual double GetSizeRateOfChange(global::App.Expressions3.DimensionModel aa, SizeDimension ab)
        {
            return 0.0;
        }
        /// <summary>
        /// The base volume is the model's Offset.
        /// </summary>
        internal virtual double GetSizeVolume(global::App.Expressions3.DimensionModel aa)
        {
            return aa.Offset;
        }
        /// <summary>
        /// These size notifications do nothing in the base class.
        /// </summary>
        internal virtual void NotifySizeChanging(double aa, double ab, double ac)
        {
        }
        internal virtual void NotifySizeChanged(global::App.Expressions3.DimensionModel aa)
        {
        }

        /// <summary>
        /// Returns the orientation yaw of the object
        /// </summary>
        public virtual double OrientationYaw
        {
            // When the size-index state resolves and its index reads, yaw comes from that size
            // entry's value. Otherwise it falls back to the definition's fixed Yaw.
            get
            {
                var aIntelligentObjectSchema = (App.Facility.AttachedObjectType)Definition;
                global::App.Model.StateRunSpace aExpr = aIntelligentObjectSchema.CurrentSizeIndexProperty().GetStateRunSpace(this, this.ParentObjectRunSpace2, null);
                global::Engine.ValueKey aSizeIndexData;
                if (aExpr != null)
                    if (this.TryGetSizeData(aExpr, out aSizeIndexData))
                        return aSizeIndexData.GetValue();

                return aIntelligentObjectSchema.Yaw;
            }
        }

        /// <summary>
        /// The base object has no roll.
        /// </summary>
        public virtual double OrientationRoll { get { return 0; } }

        /// <summary>
        /// Built from OrientationYaw with 0 as the second argument, so it follows the size-index
        /// yaw when one applies.
        /// </summary>
        public virtual global::App.Memory.DoubleVector3 OrientationDirection
        {
            get
            {
                return global::App.Memory.DoubleVector3.A(OrientationYaw, 0);
            }
        }
        #region Object Network
        /// <summary>
        /// An object run space is its own associated and context object, and its element instance
        /// is its definition.
        /// </summary>
        public override global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get { return this; } }
        public override global::App.Facility.ObjectRunSpace ContextObjectRunSpace { get { return this; } }
        public override global::App.Elements.Element MyElementInstance { get { return this.Definition; } }

        /// <summary>
        /// As a token context, an object supplies no token and names itself as the associated
        /// object.
        /// </summary>
        global::App.Tokens.TokenRunSpace global::App.Collections.ITokenContext.TokenRunSpace { get { return null; } }
        ObjectRunSpace global::App.Collections.ITokenContext.AssociatedObjectRunSpace { get { return this; } }
        #endregion
        #region Object Run-space Network Manipulation
        /// <summary>
        /// The run space whose FacilityModel is the element's direct Parent gets a new run space
        /// for it. Any other run space recurses into its nodes and child objects. Every instance of
        /// the owning definition in the subtree is reached, because matching instances sit in
        /// separate branches.
        /// </summary>
        public void AddElementInstance(global::App.Elements.Element aIntelligentObjectElement)
        {
            var cOwningDefinition = this.Definition.definition as FacilityModel;
            if (aIntelligentObjectElement.Parent == cOwningDefinition)
                aIntelligentObjectElement.AddNewRunSpace(this);
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.AddElementInstance(aIntelligentObjectElement);
        }

        /// <summary>
        /// Same search as AddElementInstance, removing the element's run space from each owning
        /// instance.
        /// </summary>
        public void RemoveElementInstance(global::App.Elements.Element aIntelligentObjectElement)
        {
            var cOwningDefinition = this.Definition.definition as FacilityModel;
            if (aIntelligentObjectElement.Parent == cOwningDefinition)
                aIntelligentObjectElement.RemoveExistingRunSpace(this);
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.RemoveElementInstance(aIntelligentObjectElement);
        }

        /// <summary>
        /// Same search. At the owner it initializes the link's run space with (true, true); the
        /// as-cast gives null, and the call throws, if that run space is not a LinkRuntime.
        /// </summary>
        public void InitializeLinkInstance(global::App.Containers.NetworkLink aNodeElement)
        {
            var cOwningDefinition = this.Definition.definition as FacilityModel;
            if (aNodeElement.Parent == cOwningDefinition)
                (((global::App.Elements.Element)aNodeElement).GetRunSpace(this) as global::App.Containers.LinkRuntime).Initialize(true, true);
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.InitializeLinkInstance(aNodeElement);
        }

        /// <summary>
        /// Same search. At the owner it asks the network run space for a deferred shortest-path
        /// update.
        /// </summary>
        public void ApplyNetworkPathUpdate(global::App.Inventory.NetworkElementInstance aActiveElement)
        {
            var cOwningDefinition = this.Definition.definition as FacilityModel;
            if (aActiveElement.Parent == cOwningDefinition)
                (aActiveElement.GetRunSpace(this) as global::App.Inventory.NetworkRunSpace).Update(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType.Deferred, true);
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.ApplyNetworkPathUpdate(aActiveElement);
        }

        /// <summary>
        /// Unlike the methods around it, this does not recurse. It returns when the link has no
        /// LinkRuntime in this object.
        /// </summary>
        public void RefreshLinkInstance(global::App.Containers.NetworkLink aNodeElement)
        {
            var cOwningDefinition = this.Definition.definition as FacilityModel;
            var anExternalRunSpace = ((global::App.Elements.Element)aNodeElement).GetRunSpace(this) as global::App.Containers.LinkRuntime;
            if (anExternalRunSpace == null) return;
            // Each attachment whose links-type expression, evaluated with the link run space,
            // yields 1 gets the link added and a deferred shortest-path update. A matching run
            // space that is not a NetworkRunSpace throws at the Cast.
            foreach (var anActiveStation in cOwningDefinition.Attachments.Where(a => a.GetLinksType().A(null, (ObjectRunSpace)anExternalRunSpace, null, a.GetRunSpace(this)).A() == 1).Select(a => a.GetRunSpace(this)).Cast<global::App.Inventory.NetworkRunSpace>())
            {
                anActiveStation.AddLink(anExternalRunSpace);
                anActiveStation.Update(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType.Deferred, true);
            }
        }

        /// <summary>
        /// Same search. At the owner it sets the slot-1 size model's bounds from the definition's
        /// length, width and height.
        /// </summary>
        public void ApplySizeSpecification(AttachedObjectType aDefinitionalElement)
        {
            var owningDefinition = this.Definition.definition as FacilityModel;
            if (aDefinitionalElement.Parent == owningDefinition)
                (((global::App.Elements.Element)aDefinitionalElement).GetRunSpace(this) as ObjectRunSpace).GetHierarchicalNameWithDisplay().SetBounds(aDefinitionalElement.GetSizeState().GetLength(), aDefinitionalElement.GetSizeState().GetWidth(), aDefinitionalElement.GetSizeState().GetHeight());
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.ApplySizeSpecification(aDefinitionalElement);
        }

        /// <summary>
        /// Same search. At the owner it moves only run spaces that support runtime location
        /// assignment, using Runtime mode.
        /// </summary>
        internal void UpdateLocation(global::AgentModel.BreakpointElement aDefinitionalElement)
        {
            var owningDefinition = this.Definition.definition as FacilityModel;
            if (aDefinitionalElement.Parent == owningDefinition)
            {
                var runSpace = ((global::App.Elements.Element)aDefinitionalElement).GetRunSpace(this) as global::AgentModel.BreakpointRunSpace;
                if (runSpace.SupportsRuntimeLocationAssignment)
                    runSpace.SetLocation((global::Engine.Location2)aDefinitionalElement.Location, LocationAssignmentMode.Runtime);
            }
            else
                foreach (var cRunSpace in this.EnumerateChildRunSpaces())
                    cRunSpace.UpdateLocation(aDefinitionalElement);
        }

        /// <summary>
        /// The node run spaces and the child object run spaces of this object.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ObjectRunSpace> EnumerateChildRunSpaces()
        {
            // Lazy iterator: all nodes first, then non-null child objects. Each array is read as
            // the iteration reaches it.
            if (this.NodeRunSpaces != null)
                foreach (var aElement in this.NodeRunSpaces)
                    yield return aElement;
            if (this.ChildRunSpaces != null)
                foreach (var aRunSpaceObject in this.ChildRunSpaces)
                    if (aRunSpaceObject != null)
                        yield return aRunSpaceObject;
        }
        #endregion
        #region Create Element Data

        /// <summary>
        /// The element data for an object run space is a FacilityRuntimeData built around it.
        /// </summary>
        protected override GalteZa.IElementData CreateElementData()
        {
            return new global::ValueProviders.FacilityRuntimeData(this);
        }

        /// <summary>
        /// Returns null when the element data does not implement IIntelligentObjectRuntimeData.
        /// </summary>
        [System.Runtime.CompilerServices.CompilerGenerated()]
        public GalteZa.IIntelligentObjectRuntimeData GetRuntimeData()
        {
            return (object)base.GetElementData() as GalteZa.IIntelligentObjectRuntimeData;
        }
        #endregion
    }
}
