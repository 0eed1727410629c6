using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AddInContexts;
using AddInLoader;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Support;
using App.Support2;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;
using Logs;
using Parsing;
using Resources;
using Dorvetec;
using Dorvetec.Engine.TaskSequences;
using Dorvetec.DorvetecEnums;
using StepDefinitions;
using Steps;
using Targets;
using ValueProviders;
using App.Adapters;
using RandomStreamCache = Containers.RandomStreamCache;
using RequestBatchPool = Containers.RequestBatchPool;
using RouterPool = Containers.RouterPool;
using ResourceSeizurePool = Containers.ResourceSeizurePool;
using TravelRequestPool = Containers.TravelRequestPool;
using PeriodicTallyRecordSink = LogSinks.PeriodicTallyRecordSink;

namespace AddInRegistry
{
    /// <summary>
    /// One object per run, made with the model, run setup and seed, and disposed with Dispose. Most
    /// members fall into a few groups: getters over fields fixed at construction, pools made on
    /// first request, Log methods that forward to a recorder only when it exists, the warning and
    /// error paths that post work to the clock, and one-line aliases near the end that forward to
    /// those getters.
    /// </summary>
    internal class SimulationRun : ITraceSink, IDisposable
    {
        /// <summary>
        /// The arguments that the move and release handlers receive. The run keeps a single
        /// instance in moveEventArgs and refills it before every event, so a handler that stores
        /// the object sees FromObject and ToObject overwritten by the next move; it should copy the
        /// two fields if it needs them later.
        /// </summary>
        public class ObjectMoveEventArgs : EventArgs
        {
            public ObjectRunSpace FromObject;
            public ObjectRunSpace ToObject;
        }

        /// <summary>
        /// Hands out consecutive integers, starting at the value given to the constructor. Next
        /// reads and increments a plain field with no lock, so a counter must only be used from one
        /// thread at a time.
        /// </summary>
        public class SequenceCounter
        {
            private int value;

            public SequenceCounter(int start = 0)
            {
                value = start;
            }

            /// <summary>
            /// Returns the current value and then advances it, so a counter started at 1 returns 1,
            /// 2 and 3 on its first three calls, and one started at the default 0 returns 0 first.
            /// </summary>
            public int Next()
            {
                return value++;
            }
        }

        /// <summary>
        /// The phase of the run as stored by SetCurrentPhase. Nothing in this class changes it on
        /// its own, so it stays at Setup, value 0 and the field default, until a caller sets
        /// another phase.
        /// </summary>
        public enum RunPhase
        {
            Setup = 0,
            Running = 1,
            Completed = 2,
        }

        /// <summary>
        /// The model that the run was made for. It is set only when the constructor receives no
        /// instance; a run made for an instance leaves it null, while sourceModel is set in both
        /// cases, and the rule lookups read sourceModel.
        /// </summary>
        private readonly ExperimentRunner model;
        /// <summary>
        /// The run setup passed to the constructor. It may be null, and in that case the clock gets
        /// a fixed 24-hour window and the compatibility flags keep their defaults.
        /// </summary>
        private readonly DateParser runSettings;
        /// <summary>
        /// The root of the run-space tree. It is passed as the owner in almost every log call and
        /// warning. It stays null when no instance is given and the model has no facility model or
        /// its facility model has no parent element.
        /// </summary>
        private readonly BreakpointRunSpace rootRunSpace;
        /// <summary>
        /// The run's event calendar. The constructor always assigns it, either from the run setup
        /// and replication info or as the fixed default window.
        /// </summary>
        private readonly CalendarCore runClock;
        /// <summary>
        /// Set only when a run setup is given, from its time zone id or the local zone; without a
        /// run setup it stays null.
        /// </summary>
        private TimeZoneInfo timeZone;
        /// <summary>
        /// First taken from the replication info, then overwritten from the model settings' J()
        /// when no instance is given; it stays null if neither source applies.
        /// </summary>
        private readonly UnitConversionsSet unitConversions;
        private readonly ExportSettings modelSettings;
        private readonly Dictionary<string, string> stringParameters;
        /// <summary>
        /// The script host context. The constructor starts it and Dispose disposes it, and the
        /// constructor also disposes it itself when starting it throws.
        /// </summary>
        private readonly ExportRunContext executionHost;
        private readonly ExperimentRunner sourceModel;
        /// <summary>
        /// Set only in interactive runs without an instance, from the run setup's
        /// GenerateProfileReport. It is one of the three conditions checked by IsProfilingEnabled.
        /// </summary>
        private readonly bool profileReportRequested;
        /// <summary>
        /// An optional predicate read by CanContinue; while it is null the run may always continue.
        /// </summary>
        private Func<bool> continueCondition;
        /// <summary>
        /// Starts true when the model settings' aG() is false; otherwise it changes only through
        /// SetStopped. IsRunning reports its negation.
        /// </summary>
        private bool isStopped;
        private readonly bool statisticsReportingEnabled;
        /// <summary>
        /// The one conversion context that the run passes to every recorder call and end-of-run
        /// notice.
        /// </summary>
        private readonly ConversionContext conversionContext;
        /// <summary>
        /// Result-log recorders, fifteen fields from here to periodicTallyRecordSink. Any of them
        /// may be null, and every method that uses one checks for null first, so a run without a
        /// recorder drops that kind of record silently. Which recorders exist depends on the run
        /// mode, the interactive logging switches, or the arguments given for an instance run.
        /// </summary>
        private ResourceUsageTracker resourceUsageTracker;
        private ResourceStateLogger objectExitTracker;
        private ResourceCapacityTracker capacityTracker;
        /// <summary>
        /// The reused event-arguments object described on ObjectMoveEventArgs; it is created once
        /// per run and refilled before each move or release event.
        /// </summary>
        private ObjectMoveEventArgs moveEventArgs;
        /// <summary>
        /// The multicast handler lists for move and release events. The Add and Remove methods
        /// update them with compare-and-swap loops, so that concurrent subscriptions do not
        /// overwrite each other.
        /// </summary>
        private EventHandler<ObjectMoveEventArgs> objectMovedHandlers;
        private EventHandler<ObjectMoveEventArgs> objectReleasedHandlers;
        private TransporterUsageRecorder transporterUsageRecorder;
        private readonly ConstraintRecorder constraintRecorder;
        /// <summary>
        /// The state intervals opened by BeginStateInterval and not yet ended, keyed by entity
        /// name, element name and state. The Begin and End methods keep at most one open record per
        /// key.
        /// </summary>
        private Dictionary<CompositeKey, ConstraintRecord> openStateIntervals;
        /// <summary>
        /// True unless the run setup's g() returns false; GetReportsEnabled reports it.
        /// </summary>
        private readonly bool reportsEnabled;
        private StateRecorder stateRecorder;
        private TallyRecordSink tallyRecordSink;
        private readonly MaterialUsageHandler materialUsageHandler;
        private InventoryRecordAdder inventoryRecordAdder;
        private TaskRecordManager taskRecordManager;
        private TaskStateLogTracker sequenceRecorder;
        private ResourceInfoLogger objectEventRecorder;
        private PeriodicStatisticLoader periodicStatisticLoader;
        private StatisticRecordSink statisticRecordSink;
        private PeriodicTallyRecordSink periodicTallyRecordSink;
        /// <summary>
        /// Holds the token given to FinishRun only while the root run space is being cleared and is
        /// reset to None afterward, so IsCancellationRequested answers for that cleanup alone.
        /// </summary>
        private CancellationToken cancellationToken;
        private RandomStreamCache randomStreams;
        /// <summary>
        /// Forced true in both operational planning modes. Otherwise it comes from the run setup
        /// or, for an instance run, from the disableRandomness argument.
        /// </summary>
        private bool randomnessDisabled;
        /// <summary>
        /// The pools and helpers from here to samplePool are created on first request by their
        /// getters and kept for the rest of the run. The getters use a plain null check with no
        /// lock, so they expect to be called from the run's own thread.
        /// </summary>
        private TokenPools tokenPools;
        private FencePool fencePool;
        private AllocationBatchPool processController;
        private StagePool stagePool;
        private App.Batching.BatchMemberPool batchMemberPool;
        private RidePickupVisitPool ridePickupVisitPool;
        private RequestBatchPool requestBatchPool;
        private Containers.SeizeRequestPool releaseHandler;
        private TaskSequenceExecutionPool taskSequenceExecutionPool;
        private Steps.SeizeRequestPool stationHelper;
        private InterruptionProcessorPool interruptionProcessorPool;
        private PendingInterruptPool pendingInterruptPool;
        private RouterPool routerPool;
        private RoutingRequestFactory routingRequestFactory;
        private IP processWaiter;
        private StationTransferRequestPool stationTransferRequestPool;
        private LinkTraversalPool entityHelper;
        private IW containerHelper;
        private ResourceSeizurePool resourceSeizurePool;
        private TravelRequestPool travelRequestPool;
        private LotAllocationPool lotAllocationPool;
        private EdgeNodePool edgeNodePool;
        private EntryTravelerFactory entryTravelerFactory;
        private TokenPool tokenPool;
        private CursorPool cursorPool;
        private FlowTransferPool flowTransferPool;
        private WaitSubscriptionPool waitSubscriptionPool;
        private ProcessingSegmentPool changeoverManager;
        private WorkScheduleCache workScheduleCache;
        private RunSpacePool runSpacePool;
        private RunSpaceContextPool runSpaceContextPool;
        private TravelWaitPool travelWaitPool;
        private InstanceDataMap instanceDataMap;
        private EventTriggerPool eventTriggerPool;
        private ConditionWatcherPool conditionWatcherPool;
        private ReservationPool reservationPool;
        private PeriodicSamplesFactory periodicSamplesFactory;
        private StepRunFactory stepRunFactory;
        private TriggerSubscriptionPool triggerSubscriptionPool;
        private ShortestPathNodePool shortestPathNodePool;
        private LinkTransferPool linkTransferPool;
        private LinkDirectionTracerPool linkDirectionTracerPool;
        /// <summary>
        /// Unlike the neighboring pools, this one is created in the constructor, so
        /// GetStockQuantPool needs no null check.
        /// </summary>
        private readonly StockQuantPool stockQuantPool;
        private StockRequirementsFactory stockRequirementsFactory;
        private iV stateCounter;
        private StockReservationFactory stockReservationFactory;
        private StockReserverPool stockReserverPool;
        private CandidatePool candidatePool;
        private StockReservationPool stockReservationPool;
        private global::Allocation.AllocationBatchPool locationTracker;
        private Je objectNavigator;
        private global::Allocation.AllocationLinePool linePool;
        private AllocationGroupPool allocationGroupPool;
        private SamplePool samplePool;
        public readonly Dictionary<string, object> ModelVariables;
        /// <summary>
        /// The node pools exposed to the run's queues. All of them except RouteSet, TokenWaitSet
        /// and SiteSet are also registered by element type in components, so FindComponent finds
        /// them. TokenWaitSet backs the queue of condition waits.
        /// </summary>
        public readonly NodePool<TokenRunSpace> TokenSet;
        public readonly NodePool<ObjectRunSpace> ObjectRunSpaceSet;
        public readonly NodePool<TravelingEntity> EntitySet;
        public readonly NodePool<ResourceAvailabilityChecker> ActorSet;
        public readonly NodePool<IVisitRequest> ItemSet;
        public readonly NodePool<App.FunctionBases.StockRequirement> FlowSet;
        public readonly NodePool<NodeRidePickupVisit> QueueSet;
        public readonly NodePool<StationTransferRequest> StatusSet;
        public readonly NodePool<LinkTraversal> TaskSet;
        public readonly NodePool<BatchStage> AssignmentSet;
        public readonly NodePool<MemberEntity> RuleSet;
        public readonly NodePool<NodeRouter> ScheduleSet;
        public readonly NodePool<EdgeNode> TransferSet;
        public readonly NodePool<EntryTraveler> SignalSet;
        public readonly NodePool<FlowTransfer2> ObservationSet;
        public readonly NodePool<PendingToken> RouteSet;
        public readonly NodePool<ConditionWatcher> TokenWaitSet;
        public readonly NodePool<LinkTransfer> CounterSet;
        public readonly NodePool<StockQuant2> SiteSet;
        /// <summary>
        /// Maps an element type to its node pool. It is filled once in the constructor and read by
        /// FindComponent.
        /// </summary>
        private Dictionary<Type, PoolBase> components;
        /// <summary>
        /// The id counters. Token and process ids start at 0 and the other four at 1, so the first
        /// token id handed out is 0 while the first object id is 1.
        /// </summary>
        private readonly SequenceCounter tokenIdSequence;
        private readonly SequenceCounter processIdSequence;
        private readonly SequenceCounter objectIdSequence;
        private readonly SequenceCounter entityIdSequence;
        private readonly SequenceCounter stateIdSequence;
        private readonly SequenceCounter linkIdSequence;
        /// <summary>
        /// The agent count at which the one-time high-agent warning is posted. Above it, free
        /// memory is checked every MemoryCheckInterval agents.
        /// </summary>
        private const int AgentWarningThreshold = 20000;
        private const int MemoryCheckInterval = 32;
        private int agentCount;
        private bool agentWarningIssued;
        private bool memoryWarningIssued;
        /// <summary>
        /// Reaching exactly this many live tokens posts the one-time high-token warning, with the
        /// list of the busiest processes attached.
        /// </summary>
        public const int HighTokenThreshold = 100000;
        private int tokenCount;
        private bool tokenWarningIssued;
        private ProgressCallback traceHandlers;
        /// <summary>
        /// A public delegate that RaiseError calls with each runtime error before the model's Dtf
        /// is called; it may be null.
        /// </summary>
        public ExperimentRunner.RunOptions ExperimentContext;
        private ExperimentHandler warningHandlers;
        private bool traceEnabled;
        private readonly UpdateLock primaryLock;
        /// <summary>
        /// The clock d() value at which reportedWarnings was last cleared. It starts as NaN, and
        /// NaN never compares equal, so the first warning of a run always clears the list.
        /// </summary>
        private double lastWarningTime;
        /// <summary>
        /// Clones of the warnings already raised at lastWarningTime, used to drop repeats posted at
        /// the same clock value.
        /// </summary>
        private readonly List<RuntimeWarning> reportedWarnings;
        /// <summary>
        /// When errorLock.A() returns true, runtimeErrorHandler and RaiseError throw the message at
        /// once instead of reporting it. AcquireErrorLock hands out the scope that comes from
        /// errorLock.b().
        /// </summary>
        private UpdateLock errorLock;
        private readonly UpdateLock secondaryLock;
        private readonly int executionNumber;
        private readonly ExperimentRunner.RunMode runMode;
        private Dictionary<string, object> runProperties;
        /// <summary>
        /// Set only for runs inside an experiment. Many getters below read it first and fall back
        /// to the model or to fixed defaults when it is null.
        /// </summary>
        private readonly IReplicationInfo replicationInfo;
        private bool isSuspended;
        /// <summary>
        /// The step stack depth at which PushStep reports an error. The two stack arrays have one
        /// slot more than this value.
        /// </summary>
        private const int MaxStepDepth = 200;
        private int stepDepth;
        /// <summary>
        /// Parallel arrays indexed by depth: the process pushed at each level and the id of the
        /// step to resume at that level.
        /// </summary>
        private readonly ProcessFlow[] stepStack;
        private readonly int[] stepResumeStack;
        private int reportedDepth;
        /// <summary>
        /// The step id reported when the stack is empty. PopStep updates it when frames remain, and
        /// SetCurrentStepFrame updates it as well.
        /// </summary>
        private int currentStepResume;
        private int activeRuleCount;
        public const int DefaultExpressionStack = 20;
        /// <summary>
        /// Taken from the run setup's compatibility settings; GetMaxExpressionStack never lets the
        /// effective limit fall below BaseExpressionStack.
        /// </summary>
        private int maxExpressionStackSize;
        /// <summary>
        /// One reusable array per expression nesting level, indexed by depth and grown on demand by
        /// AcquireExpressionStack.
        /// </summary>
        private List<ExpressionValue[]> expressionStacks;
        private int expressionStackDepth;
        /// <summary>
        /// Free double arrays keyed by exact length. RentDoubleArray asks only for power-of-two
        /// lengths.
        /// </summary>
        private readonly Dictionary<int, Stack<double[]>> doubleArrayPool;
        private readonly NodeSearchStatePool nodeSearchStatePool;
        private readonly HeapEntryPool heapEntryPool;
        /// <summary>
        /// Free ExpressionValue arrays keyed by exact length, with no rounding.
        /// </summary>
        private Dictionary<int, Stack<ExpressionValue[]>> expressionArrayPool;
        private HitCounter hitCounter;
        private RunPhase currentPhase;
        /// <summary>
        /// Tokens made ready while a batch scope is open. When the scope ends they move to the
        /// front of readyTokens.
        /// </summary>
        private List<TokenRunSpace> deferredTokens;
        private List<TokenRunSpace> readyTokens;
        /// <summary>
        /// The number of open batch scopes; TrackPendingToken defers tokens while it is above 0.
        /// </summary>
        private int batchScopeDepth;
        /// <summary>
        /// Breakpoint hit states created on first lookup. ResetRun sets their counts to 0 but keeps
        /// the objects.
        /// </summary>
        private Dictionary<Breakpoint, BreakpointHitState> keyedCounters;
        /// <summary>
        /// Compatibility flags from here to deferredRollbackEnabled. The constructor copies them
        /// from the run setup's compatibility settings and never reads them again; the defaults set
        /// there apply only when no run setup is given.
        /// </summary>
        private bool nanToZeroEnabled;
        private bool unitConversionSkipped;
        private bool foreignCastAssociationEnabled;
        private bool infinityLinkWeightAllowed;
        private bool inputNodeAssumptionEnabled;
        private bool shortCircuitIgnored;
        private bool primaryForeignKeyIgnored;
        private bool indexRangeErrorThrown;
        private bool performanceOptimized;
        private string defaultListStateClassificationItem;
        private bool monitorTriggeringPrevented;
        private bool harvestUnionEnabled;
        private bool dynamicSelectionAssociated;
        private bool jobStepSetOnSequence;
        private bool consistentTableSearch;
        private bool scheduleTableReferenceIgnored;
        private bool contextObjectIncluded;
        private bool firstEligibleAllocation;
        private bool tableStateRowIgnored;
        private bool destinationClearedBeforeRoute;
        private bool executingTokenUsed;
        private bool stationSpaceAllRedirects;
        private bool routeQueueBypassAllowed;
        private bool routeRequestProcessRun;
        private bool capacityAllocatedProcessRun;
        private bool capacityReleasedProcessRun;
        private bool lateAllocationScheduled;
        private bool suspensionFilterApplied;
        private bool routingGroupContext;
        private bool lateBatchingScheduled;
        private bool unrelatedRowExcluded;
        private bool materialCostReported;
        private bool immediateConsumeTried;
        private bool immediateAllocateTried;
        private bool unitTypeEvaluation;
        private bool fullBatchCheckAlways;
        private bool seizeGoalAlwaysUsed;
        private bool timerCountAdjusted;
        private bool zeroVolumeDestroyed;
        private bool pastRowIndexingAllowed;
        private bool associatedObjectSearched;
        private bool copySearchTableRef;
        private bool seizedCompatibilityMode;
        private bool releasedCompatibilityMode;
        private bool moveRequestAutoCancelled;
        private bool explicitCopySearchStep;
        private bool specificRunSpaceChecked;
        private bool childStationEntityExcluded;
        private bool minimalRouteChecking;
        private bool changeoverResourceAllowed;
        private bool bestForeignKeySearched;
        private bool tokenRowReferenceAllowed;
        private bool constraintQueueCheckScheduled;
        private bool stateVariableRecorded;
        private bool staticAgentIncluded;
        private bool crossNodeComparisonAllowed;
        private bool propertyParentUsed;
        private bool sequenceErrorThrown;
        private bool processElementReferenced;
        private bool parentTokenConsidered;
        private bool timeIndexedZeroOne;
        private bool explicitRowSelectionAllowed;
        private bool tokenTallyLogged;
        private bool tallyStatisticLogged;
        private bool materialUsageLogged;
        private bool networkPathChecked;
        private bool tableRowReferenceScoped;
        private bool rowRemovalClearsReference;
        private bool doubleStorageUsed;
        private bool stockQuantCreated;
        private bool stockConstraintDemand;
        private bool fullScanEnabled;
        private bool deferredRollbackEnabled;
        /// <summary>
        /// Null unless profiling is enabled in an interactive run; when it exists the constructor
        /// also hands it to the clock.
        /// </summary>
        private readonly PerformanceMonitor profileTimer;
        /// <summary>
        /// The rule lookups for seize, release, route and node rules. Each is built in the
        /// constructor when the model has rules of that kind, or on the first matching Add call.
        /// While one is null, the matching Can method allows everything.
        /// </summary>
        private DependencyLookup seizeRuleLookup;
        private RequirementRuleLookup releaseRuleLookup;
        private RouteRuleLookup routeRuleLookup;
        private RequirementRuleLookup nodeRuleLookup;
        private readonly ContextPool contextPool;
        /// <summary>
        /// A private pool made with ArrayPool.Create, separate from the shared ArrayPool.Shared
        /// instance.
        /// </summary>
        private readonly ArrayPool<TableReferenceTracker.PotentialRow> arrayPool;
        /// <summary>
        /// The queue of tokens waiting for a condition to hold. SubmitCandidate creates it on first
        /// use, and TryStartNextCandidate scans it.
        /// </summary>
        private LinkedQueue<ConditionWatcher> candidateQueue;
        private ParameterItem recorderFactory;
        private IProjection statisticsLogger;
        private int eventDepth;
        /// <summary>
        /// A stack of property instances that GetStreamStack exposes to other code; this class only
        /// creates it.
        /// </summary>
        private readonly Stack<PropertyInstance> streamStack;
        private App.Collections.StockRequirement currentStockRequirement;

        /// <summary>
        /// Static and writable, so one value is shared by every run in the process.
        /// GetMaxExpressionStack takes the larger of it and the run's own setting.
        /// </summary>
        public static int BaseExpressionStack = 20;
        /// <summary>
        /// Static. When it is true, IsPerformanceOptimized returns true for every run in the
        /// process, whatever the run setup says.
        /// </summary>
        public static bool OptimizedStepsOverride = false;

        /// <summary>
        /// The shortest form: an interactive run with no instance, no replication info, display
        /// data kept and statistics reported.
        /// </summary>
        public SimulationRun(ExperimentRunner model, DateParser runSetup, int seed = 1, int executionNumber = 1) : this(model, runSetup, seed, null, null, executionNumber, ExperimentRunner.RunMode.InteractiveMode, false, true)
        {
        }

        /// <summary>
        /// Passes null for all fifteen recorders and false for disableRandomness. When no instance
        /// is given the recorders are built from the model instead, so these nulls only take effect
        /// for instance runs.
        /// </summary>
        public SimulationRun(ExperimentRunner model, DateParser runSetup, int seed, AttachedObjectType instanceOverride, IReplicationInfo experimentationInfo, int executionNumber, ExperimentRunner.RunMode runMode, bool bypassDisplayData = false, bool reportStatistics = true) : this(model, runSetup, seed, instanceOverride, experimentationInfo, executionNumber, runMode, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, false, bypassDisplayData, reportStatistics)
        {
        }

        /// <summary>
        /// Builds the run in a fixed order: collections and pools that need no arguments,
        /// replication data, model settings, the script host, the clock and compatibility flags
        /// from the run setup, the random streams and the type-to-pool map. It ends with either the
        /// model-driven root and recorders or, when instance is given, the root for that instance
        /// and the recorders the caller passed in.
        /// </summary>
        public SimulationRun(ExperimentRunner modelObject, DateParser runSetup, int seed, AttachedObjectType instance, IReplicationInfo experimentationInfo, int executionNumber, ExperimentRunner.RunMode mode, ResourceUsageTracker usageTracker, ResourceStateLogger exitTracker, ResourceCapacityTracker capacity, ConstraintRecorder constraints, TransporterUsageRecorder transporterUsage, StateRecorder states, TallyRecordSink tallies, MaterialUsageHandler materialUsage, InventoryRecordAdder inventory, TaskRecordManager tasks, TaskStateLogTracker sequences, ResourceInfoLogger objectEvents, PeriodicStatisticLoader periodicStatistics, StatisticRecordSink statistics, PeriodicTallyRecordSink periodicTallies, bool disableRandomness, bool bypassDisplayData, bool reportStatistics = true)
        {
            // Collections made before anything reads the arguments, so every later step, including
            // the warning lambdas, can rely on them.
            stringParameters = new Dictionary<string, string>();
            conversionContext = new ConversionContext();
            moveEventArgs = new ObjectMoveEventArgs();
            openStateIntervals = new Dictionary<CompositeKey, ConstraintRecord>();
            reportsEnabled = true;
            cancellationToken = CancellationToken.None;
            ModelVariables = new Dictionary<string, object>();

            TokenSet = new NodePool<TokenRunSpace>();
            ObjectRunSpaceSet = new NodePool<ObjectRunSpace>();
            EntitySet = new NodePool<TravelingEntity>();
            ActorSet = new NodePool<ResourceAvailabilityChecker>();
            ItemSet = new NodePool<IVisitRequest>();
            FlowSet = new NodePool<App.FunctionBases.StockRequirement>();
            QueueSet = new NodePool<NodeRidePickupVisit>();
            StatusSet = new NodePool<StationTransferRequest>();
            TaskSet = new NodePool<LinkTraversal>();
            AssignmentSet = new NodePool<BatchStage>();
            RuleSet = new NodePool<MemberEntity>();
            ScheduleSet = new NodePool<NodeRouter>();
            TransferSet = new NodePool<EdgeNode>();
            SignalSet = new NodePool<EntryTraveler>();
            ObservationSet = new NodePool<FlowTransfer2>();
            RouteSet = new NodePool<PendingToken>();
            TokenWaitSet = new NodePool<ConditionWatcher>();
            CounterSet = new NodePool<LinkTransfer>();
            SiteSet = new NodePool<StockQuant2>();

            components = new Dictionary<Type, PoolBase>();

            tokenIdSequence = new SequenceCounter();
            processIdSequence = new SequenceCounter();
            objectIdSequence = new SequenceCounter(1);
            entityIdSequence = new SequenceCounter(1);
            stateIdSequence = new SequenceCounter(1);
            linkIdSequence = new SequenceCounter(1);

            // Three independent update locks: primaryLock and secondaryLock are only exposed by
            // getters, and errorLock decides whether errors throw at once.
            primaryLock = new UpdateLock(null);
            lastWarningTime = double.NaN;
            reportedWarnings = new List<RuntimeWarning>();
            errorLock = new UpdateLock(null);
            secondaryLock = new UpdateLock(null);

            // The extra slot leaves room for the push that brings the depth to MaxStepDepth: a
            // push at depth 199 writes slot 199, the depth becomes 200, and PushStep reports the
            // error at that point.
            stepStack = new ProcessFlow[MaxStepDepth + 1];
            stepResumeStack = new int[MaxStepDepth + 1];
            maxExpressionStackSize = DefaultExpressionStack;

            expressionStacks = new List<ExpressionValue[]>();

            doubleArrayPool = new Dictionary<int, Stack<double[]>>();
            nodeSearchStatePool = new NodeSearchStatePool();
            heapEntryPool = new HeapEntryPool();
            expressionArrayPool = new Dictionary<int, Stack<ExpressionValue[]>>();

            deferredTokens = new List<TokenRunSpace>();
            readyTokens = new List<TokenRunSpace>();
            keyedCounters = new Dictionary<Breakpoint, BreakpointHitState>();
            // Defaults for a run made without a run setup. The run-setup branch below overwrites
            // every flag set here, as well as maxExpressionStackSize.
            inputNodeAssumptionEnabled = true;
            indexRangeErrorThrown = true;
            performanceOptimized = true;
            defaultListStateClassificationItem = "Time$(StateValueLabel)";
            monitorTriggeringPrevented = true;
            dynamicSelectionAssociated = true;
            consistentTableSearch = true;
            contextObjectIncluded = true;
            firstEligibleAllocation = true;
            executingTokenUsed = true;
            stationSpaceAllRedirects = true;
            routeQueueBypassAllowed = true;
            capacityAllocatedProcessRun = true;
            capacityReleasedProcessRun = true;
            routingGroupContext = true;
            lateBatchingScheduled = true;
            unrelatedRowExcluded = true;
            materialCostReported = true;
            immediateConsumeTried = true;
            immediateAllocateTried = true;
            fullBatchCheckAlways = true;
            seizeGoalAlwaysUsed = true;
            timerCountAdjusted = true;
            zeroVolumeDestroyed = true;
            associatedObjectSearched = true;
            copySearchTableRef = true;
            streamStack = new Stack<PropertyInstance>();

            // The over-limit warnings handed to the usage trackers. Each posts a warning on the
            // root run space, with the model's BX() formatted into the details. GetRootRunSpace is
            // read when the warning fires, so the root assigned later in this constructor is the
            // one used.
            Action warnResourceUsageLogLarge = () => runtimeWarningHandler((ObjectRunSpace)GetRootRunSpace(), new RuntimeWarning("ResUsageLog_Large"), null, ResourceStrings.ResourceUsageExceededLimitHeading(), string.Format(ResourceStrings.ResourceUsageExceededLimitDetails(), modelObject.Model.BX()), null);
            Action warnTransporterUsageLogLarge = () => runtimeWarningHandler((ObjectRunSpace)GetRootRunSpace(), new RuntimeWarning("TransUsageLog_Large"), null, ResourceStrings.TransporterUsageExceededLimitHeading(), string.Format(ResourceStrings.TransporterUsageExceededLimitDetails(), modelObject.Model.BX()), null);

            // The replication info is stored first because GetRunMode and the unit conversions
            // read fields set here.
            replicationInfo = experimentationInfo;
            if (replicationInfo != null)
            {
                unitConversions = replicationInfo.UnitConversions;
            }

            this.executionNumber = executionNumber;
            runMode = mode;

            // The queue contents start as dpf and change to dpG only for an interactive run that
            // bypasses display data.
            CalendarCore.QueueContents queueContents = CalendarCore.QueueContents.dpf;
            if (GetRunMode() == ExperimentRunner.RunMode.InteractiveMode & bypassDisplayData)
            {
                queueContents = CalendarCore.QueueContents.dpG;
            }

            // The model settings read by GetModelSettings; the aG() test a few lines below already
            // depends on them.
            modelSettings = ExportSettings.A(modelObject.aZ());
            statisticsReportingEnabled = reportStatistics;
            sourceModel = modelObject;
            runSettings = runSetup;

            contextPool = new ContextPool(this);
            // A pool separate from ArrayPool.Shared, so rented row arrays are not mixed with other
            // users of the shared pool.
            arrayPool = ArrayPool<TableReferenceTracker.PotentialRow>.Create();
            // A model whose settings' aG() returns false starts out stopped, so IsRunning returns
            // false from the beginning.
            if (GetModelSettings().aG() == false)
            {
                SetStopped(true);
            }

            // Made here, rather than on request, because GetStockQuantPool returns the field
            // without a null check.
            stockQuantPool = new StockQuantPool(this, modelObject.aZ());

            executionHost = new ExportRunContext(this, modelObject.GetFacilityModel());
            // If the script host fails to start, it is disposed before the exception leaves the
            // constructor, because the caller never gets an object on which it could call Dispose.
            try
            {
                GetExecutionHost().StartScriptHostIfUsed();
            }
            catch
            {
                GetExecutionHost().Dispose();
                throw;
            }

            if (runSetup != null)
            {
                DateTime startTime = runSetup.StartTime;
                DateTime endTime = runSetup.EndTime;

                // An empty or null time zone id selects the local zone. An id the system does not
                // know makes FindSystemTimeZoneById throw TimeZoneNotFoundException out of the
                // constructor.
                SetTimeZone(!String.IsNullOrEmpty(runSetup.GetTimeZoneId()) ? TimeZoneInfo.FindSystemTimeZoneById(runSetup.GetTimeZoneId()) : TimeZoneInfo.Local);

                // Replication info overrides the run setup's window. An infinite EndingTimeHours
                // becomes DateTime.MaxValue because AddHours would throw; otherwise the end is the
                // start plus that many hours, so a start at hour 8 with 24 hours ends at hour 8 of
                // the next day.
                if (experimentationInfo != null)
                {
                    startTime = experimentationInfo.StartingTime;
                    if (Double.IsInfinity(experimentationInfo.EndingTimeHours))
                    {
                        endTime = DateTime.MaxValue;
                    }
                    else
                    {
                        endTime = startTime.AddHours(experimentationInfo.EndingTimeHours);
                    }
                }

                // The clock gets the run window, whether the run end type is the enum default
                // (value 0), TryStartNextCandidate as its callback and the queue contents chosen
                // above. TryStartNextCandidate is the method that releases the first waiting token
                // whose condition holds.
                runClock = new CalendarCore(startTime, endTime, runSetup.RunEndType == default(RunEndType), new Func<bool>(TryStartNextCandidate), queueContents);

                // Both operational planning modes disable randomness whatever the run setup says.
                if (mode == ExperimentRunner.RunMode.OperationalPlanningMode || mode == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
                {
                    randomnessDisabled = true;
                }
                else
                {
                    randomnessDisabled = runSetup.DisableRandomness;
                }

                // Each compatibility flag is read once here and no later code rereads the
                // settings, so changes to the run setup after construction do not reach this run.
                nanToZeroEnabled = runSetup.GetCompatibilitySettings().ChangeNaNToZeroInExpressions;
                unitConversionSkipped = runSetup.GetCompatibilitySettings().DontUnitConvertStateParameters;
                // A small value here does not lower the limit below BaseExpressionStack: with a
                // setting of 5 and a base of 20, GetMaxExpressionStack returns 20.
                maxExpressionStackSize = runSetup.GetCompatibilitySettings().MaxExpressionStackSize;
                foreignCastAssociationEnabled = runSetup.GetCompatibilitySettings().EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes;
                infinityLinkWeightAllowed = runSetup.GetCompatibilitySettings().AlwaysAllowInfinityAsLinkSelectionWeightValue;
                inputNodeAssumptionEnabled = runSetup.GetCompatibilitySettings().AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks;
                shortCircuitIgnored = runSetup.GetCompatibilitySettings().IgnoreShortCircuitEvaluationInExpressions;
                primaryForeignKeyIgnored = runSetup.GetCompatibilitySettings().IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction;
                indexRangeErrorThrown = runSetup.GetCompatibilitySettings().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction;
                performanceOptimized = runSetup.GetCompatibilitySettings().UsePerformanceOptimizedSteps;
                defaultListStateClassificationItem = runSetup.GetCompatibilitySettings().DefaultListStateResultsClassificationDataItemString;
                monitorTriggeringPrevented = runSetup.GetCompatibilitySettings().PreventMonitorTriggeringDuringStateInitialization;
                harvestUnionEnabled = runSetup.GetCompatibilitySettings().HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable;
                dynamicSelectionAssociated = runSetup.GetCompatibilitySettings().AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections;
                jobStepSetOnSequence = runSetup.GetCompatibilitySettings().SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable;
                consistentTableSearch = runSetup.GetCompatibilitySettings().UseConsistentTableReferenceSearches;
                scheduleTableReferenceIgnored = runSetup.GetCompatibilitySettings().IgnoreTableReferencesWhenResolvingScheduleExceptions;
                contextObjectIncluded = runSetup.GetCompatibilitySettings().IncludeContextObjectInTableReferenceSearches;
                firstEligibleAllocation = runSetup.GetCompatibilitySettings().AlwaysAllocateResourcesToFirstEligibleSeizeRequests;
                tableStateRowIgnored = runSetup.GetCompatibilitySettings().IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow;
                destinationClearedBeforeRoute = runSetup.GetCompatibilitySettings().AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep;
                executingTokenUsed = runSetup.GetCompatibilitySettings().UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression;
                stationSpaceAllRedirects = runSetup.GetCompatibilitySettings().NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations;
                routeQueueBypassAllowed = runSetup.GetCompatibilitySettings().AllowRouteRequestQueueBypassing;
                routeRequestProcessRun = runSetup.GetCompatibilitySettings().RunOnEvaluatingRouteRequestAsRegularProcess;
                capacityAllocatedProcessRun = runSetup.GetCompatibilitySettings().RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess;
                capacityReleasedProcessRun = runSetup.GetCompatibilitySettings().RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess;
                lateAllocationScheduled = runSetup.GetCompatibilitySettings().ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased;
                suspensionFilterApplied = runSetup.GetCompatibilitySettings().TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken;
                routingGroupContext = runSetup.GetCompatibilitySettings().RoutingGroupAsContextOnEvaluatingToken;
                lateBatchingScheduled = runSetup.GetCompatibilitySettings().ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted;
                unrelatedRowExcluded = runSetup.GetCompatibilitySettings().ExcludeUnrelatedRowsInTimerArrivalTables;
                materialCostReported = runSetup.GetCompatibilitySettings().ReportMaterialConsumptionCostAsUsageCostCharged;
                immediateConsumeTried = runSetup.GetCompatibilitySettings().AlwaysTryImmediatelyConsumeMaterial;
                immediateAllocateTried = runSetup.GetCompatibilitySettings().AlwaysTryImmediatelyAllocateMaterial;
                unitTypeEvaluation = runSetup.GetCompatibilitySettings().EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression;
                fullBatchCheckAlways = runSetup.GetCompatibilitySettings().AlwaysDoFullChecksOfBatchLogicParentQueues;
                seizeGoalAlwaysUsed = runSetup.GetCompatibilitySettings().AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue;
                timerCountAdjusted = runSetup.GetCompatibilitySettings().AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne;
                zeroVolumeDestroyed = runSetup.GetCompatibilitySettings().AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow;
                pastRowIndexingAllowed = runSetup.GetCompatibilitySettings().AllowIndexingPastRelatedRowsForTableStateIndexing;
                associatedObjectSearched = runSetup.GetCompatibilitySettings().SearchAssociatedObjectsOfCandidateObjectsForTableReferences;
                // From here on the flags are assigned through private setters, which store the
                // value just as the direct assignments above do.
                SetSeizedCompatibilityMode(runSetup.GetCompatibilitySettings().OnSeizedProcessCompatibilityMode);
                SetReleasedCompatibilityMode(runSetup.GetCompatibilitySettings().OnReleasedProcessCompatibilityMode);
                copySearchTableRef = runSetup.GetCompatibilitySettings().SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced;
                SetMoveRequestAutoCancelled(runSetup.GetCompatibilitySettings().AutoCancelMoveRequestIfResourceReleased);
                SetExplicitCopySearchStep(runSetup.GetCompatibilitySettings().SearchStepUsesExplicitCopyOverTableRowReferences);
                SetSpecificRunSpaceChecked(runSetup.GetCompatibilitySettings().AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences);
                SetChildStationEntityExcluded(runSetup.GetCompatibilitySettings().ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization);
                SetMinimalRouteChecking(runSetup.GetCompatibilitySettings().MinimalAutomaticRouteRequestQueueChecking);
                SetChangeoverResourceAllowed(runSetup.GetCompatibilitySettings().AllChangeoverLogicExpressionEvaluationsAllowResourceReferences);
                SetBestForeignKeySearched(runSetup.GetCompatibilitySettings().SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship);
                SetTokenRowReferenceAllowed(runSetup.GetCompatibilitySettings().AllowTokenBasedTableRowReferencesInQueueRankingExpressions);
                SetConstraintQueueCheckScheduled(runSetup.GetCompatibilitySettings().ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents);
                SetStateVariableRecorded(runSetup.GetCompatibilitySettings().RecordStateVariableValueWheneverStateStatisticFunctionCalled);
                SetStaticAgentIncluded(runSetup.GetCompatibilitySettings().IncludeStaticAgentObjectInTableReferenceSearches);
                SetCrossNodeComparisonAllowed(runSetup.GetCompatibilitySettings().AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules);
                SetPropertyParentUsed(runSetup.GetCompatibilitySettings().AlwaysUsePropertyParentTableReferences);
                SetSequenceErrorThrown(runSetup.GetCompatibilitySettings().AlwaysThrowIfSetSequenceTableRowReferenceError);
                SetProcessElementReferenced(runSetup.GetCompatibilitySettings().UseProcessElementTableRowReferences);
                SetParentTokenConsidered(runSetup.GetCompatibilitySettings().AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep);
                SetTimeIndexedZeroOne(runSetup.GetCompatibilitySettings().TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows);
                SetExplicitRowSelectionAllowed(runSetup.GetCompatibilitySettings().AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections);
                SetTokenTallyLogged(runSetup.GetCompatibilitySettings().IncludeTokenInTallyObservationLogExpressionEvaluations);
                SetTallyStatisticLogged(runSetup.GetCompatibilitySettings().IncludeTallyStatisticInTallyObservationLogExpressionEvaluations);
                SetMaterialUsageLogged(runSetup.GetCompatibilitySettings().IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations);
                SetNetworkPathChecked(runSetup.GetCompatibilitySettings().AutomaticNetworkPathExistenceChecksForVisitRequests);
                SetTableRowReferenceScoped(runSetup.GetCompatibilitySettings().TableRowReferencesScopedToParent);
                SetRowRemovalClearsReference(runSetup.GetCompatibilitySettings().TableRowRuntimeRemovalClearsReferenceToRow);
                SetDoubleStorageUsed(runSetup.GetCompatibilitySettings().UseDoubleStorageForDateTimeStates);
                SetStockQuantCreated(runSetup.GetCompatibilitySettings().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants);
                SetStockConstraintDemand(runSetup.GetCompatibilitySettings().TreatStockConstraintReservationRequestsAsDemand);

                // The rule lookups are prebuilt only when the model holds rules of that kind;
                // otherwise they stay null until an Add call creates them. Entity layers feed the
                // seize lookup, entity lists the release lookup, data tables the route lookup and
                // report views the node lookup.
                if (modelObject.GetEntityLayers().Count > 0)
                {
                    CreateSeizeRuleLookup(GetSourceModel());
                }

                if (modelObject.GetEntityLists().Count > 0)
                {
                    CreateReleaseRuleLookup(GetSourceModel());
                }

                if (modelObject.GetDataTables().Count > 0)
                {
                    CreateRouteRuleLookup(GetSourceModel());
                }

                if (modelObject.GetReportViews().Count > 0)
                {
                    CreateNodeRuleLookup(GetSourceModel());
                }

                // The run setup's coordinate system becomes the projection returned by
                // GetStatisticsLogger and GetWorkSet.
                SetProjection(runSetup?.GetCoordinateSystem());
                reportsEnabled = runSetup.g();
            }
            else
            {
                // Without a run setup the clock spans a fixed 24-hour window from a constant
                // start, with the end-type flag true and the same callback. The time zone then
                // stays null.
                runClock = new CalendarCore(new DateTime(2000, 1, 1), new DateTime(2000, 1, 1).AddHours(24), true, new Func<bool>(TryStartNextCandidate), queueContents);
            }

            // Each run gets its own stream cache seeded from the seed argument, which is 1 by
            // default. The seed is cast to uint.
            randomStreams = new RandomStreamCache();
            GetRandomStreams().SetBaseSeed((uint)seed);

            // Only these sixteen types are registered. FindComponent returns null for
            // PendingToken, ConditionWatcher and StockQuant2 even though the run has pools for
            // them.
            components.Add(typeof(TokenRunSpace), (PoolBase)TokenSet);
            components.Add(typeof(ObjectRunSpace), (PoolBase)ObjectRunSpaceSet);
            components.Add(typeof(TravelingEntity), (PoolBase)EntitySet);
            components.Add(typeof(ResourceAvailabilityChecker), (PoolBase)ActorSet);
            components.Add(typeof(IVisitRequest), (PoolBase)ItemSet);
            components.Add(typeof(App.FunctionBases.StockRequirement), (PoolBase)FlowSet);
            components.Add(typeof(NodeRidePickupVisit), (PoolBase)QueueSet);
            components.Add(typeof(StationTransferRequest), (PoolBase)StatusSet);
            components.Add(typeof(LinkTraversal), (PoolBase)TaskSet);
            components.Add(typeof(BatchStage), (PoolBase)AssignmentSet);
            components.Add(typeof(MemberEntity), (PoolBase)RuleSet);
            components.Add(typeof(NodeRouter), (PoolBase)ScheduleSet);
            components.Add(typeof(EdgeNode), (PoolBase)TransferSet);
            components.Add(typeof(EntryTraveler), (PoolBase)SignalSet);
            components.Add(typeof(FlowTransfer2), (PoolBase)ObservationSet);
            components.Add(typeof(LinkTransfer), (PoolBase)CounterSet);

            // No instance: the run belongs to the model itself, builds its root from the facility
            // model and creates its recorders according to the run mode.
            if (instance == null)
            {
                model = modelObject;

                // The model is pointed back at this run, so the model can reach the run that is
                // executing it. Instance runs do not do this.
                modelObject.ActiveModel = this;

                if (model != null)
                {
                    // The model settings' J() replaces any unit conversions taken from the
                    // replication info.
                    unitConversions = model.GetSettings().J();
                }

                // The root is created only when the facility model and its parent element exist;
                // otherwise rootRunSpace stays null.
                if (modelObject.GetFacilityModel() != null && modelObject.GetFacilityModel().ParentElement != null)
                {
                    rootRunSpace = new BreakpointRunSpace(null, this, modelObject.GetFacilityModel().ParentElement);
                }
                // Only the plain operational planning mode writes to the plan results writer, and
                // it builds all fifteen recorders. The mode with animation builds none here.
                if (modelObject.GetFacilityModel() != null && mode == ExperimentRunner.RunMode.OperationalPlanningMode)
                {
                    // The size limit is the model's BX(), or int.MaxValue when there is no model.
                    // The over-limit warning is passed only when the model's Bx() is true, and
                    // null otherwise.
                    resourceUsageTracker = new ResourceUsageTracker(modelObject.PlanResultsWriter().C(), GetModelObject().GetFacilityModel().GetResourceLogExpressions(), modelObject, modelObject.Model?.BX() ?? Int32.MaxValue, modelObject.Model?.Bx() ?? false ? new Action(warnResourceUsageLogLarge) : null);
                    objectExitTracker = new ResourceStateLogger(modelObject.PlanResultsWriter().c(), GetModelObject().GetFacilityModel().GetResourceStateExpressions(), modelObject);
                    capacityTracker = new ResourceCapacityTracker(modelObject.PlanResultsWriter().D(), GetModelObject().GetFacilityModel().GetCapacityLogExpressions(), modelObject);
                    constraintRecorder = new ConstraintRecorder(modelObject.PlanResultsWriter().d(), GetModelObject().GetFacilityModel().GetConstraintExpressions(), modelObject);
                    transporterUsageRecorder = new TransporterUsageRecorder(modelObject.PlanResultsWriter().E(), GetModelObject().GetFacilityModel().GetTransporterUsageLogExpressions(), modelObject, modelObject.Model?.BX() ?? Int32.MaxValue, modelObject.Model?.Bx() ?? false ? new Action(warnTransporterUsageLogLarge) : null);
                    stateRecorder = new StateRecorder(modelObject.PlanResultsWriter().e(), GetModelObject().GetFacilityModel().GetStateObservationLogExpressions(), modelObject);
                    tallyRecordSink = new TallyRecordSink(modelObject.PlanResultsWriter().F(), GetModelObject().GetFacilityModel().GetTallyObservationLogExpressions(), modelObject);
                    materialUsageHandler = new MaterialUsageHandler(modelObject.PlanResultsWriter().f(), GetModelObject().GetFacilityModel().GetMaterialUsageLogExpressions(), modelObject);
                    inventoryRecordAdder = new InventoryRecordAdder(modelObject.PlanResultsWriter().G(), GetModelObject().GetFacilityModel().GetInventoryReviewExpressions(), modelObject);
                    taskRecordManager = new TaskRecordManager(modelObject.PlanResultsWriter().g(), GetModelObject().GetFacilityModel().GetTaskLogExpressions(), modelObject);
                    sequenceRecorder = new TaskStateLogTracker(modelObject.PlanResultsWriter().H(), GetModelObject().GetFacilityModel().GetTaskStateLogExpressions(), modelObject);
                    objectEventRecorder = new ResourceInfoLogger(modelObject.PlanResultsWriter().h(), GetModelObject().GetFacilityModel().GetInfoLogExpressions(), modelObject);
                    periodicStatisticLoader = new PeriodicStatisticLoader(modelObject.PlanResultsWriter().I(), GetModelObject().GetFacilityModel().GetPeriodicOutputStatisticLogExpressions(), modelObject);
                    statisticRecordSink = new StatisticRecordSink(modelObject.PlanResultsWriter().i(), GetModelObject().GetFacilityModel().GetPeriodicStateLogExpressions(), modelObject);
                    periodicTallyRecordSink = new PeriodicTallyRecordSink(modelObject.PlanResultsWriter().J(), GetModelObject().GetFacilityModel().GetPeriodicTallyLogExpressions(), modelObject);
                }

                // In interactive mode the recorders write to the model's regular results writer.
                if (modelObject.GetFacilityModel() != null && mode == ExperimentRunner.RunMode.InteractiveMode)
                {
                    // When LogInteractiveRuntimeData is on, three model switches choose groups of
                    // recorders. A switch counts as on unless the model returns false, so a null
                    // model turns every group on.
                    if (runSetup != null && runSetup.LogInteractiveRuntimeData)
                    {
                        bool logResources = modelObject.Model?.Bw() != false;
                        bool logTransporters = modelObject.Model?.BV() != false;
                        bool logStatistics = modelObject.Model?.BW() != false;

                        // Resource or transporter logging enables the usage, task, transporter,
                        // material usage and information recorders.
                        if (logResources || logTransporters)
                        {
                            resourceUsageTracker = new ResourceUsageTracker(modelObject.ResultsWriter().C(), GetModelObject().GetFacilityModel().GetResourceLogExpressions(), modelObject, modelObject.Model?.BX() ?? Int32.MaxValue, modelObject.Model?.Bx() ?? false ? new Action(warnResourceUsageLogLarge) : null);
                            taskRecordManager = new TaskRecordManager(modelObject.ResultsWriter().g(), GetModelObject().GetFacilityModel().GetTaskLogExpressions(), modelObject);
                            transporterUsageRecorder = new TransporterUsageRecorder(modelObject.ResultsWriter().E(), GetModelObject().GetFacilityModel().GetTransporterUsageLogExpressions(), modelObject, modelObject.Model?.BX() ?? Int32.MaxValue, modelObject.Model?.Bx() ?? false ? new Action(warnTransporterUsageLogLarge) : null);
                            materialUsageHandler = new MaterialUsageHandler(modelObject.ResultsWriter().f(), GetModelObject().GetFacilityModel().GetMaterialUsageLogExpressions(), modelObject);
                            objectEventRecorder = new ResourceInfoLogger(modelObject.ResultsWriter().h(), GetModelObject().GetFacilityModel().GetInfoLogExpressions(), modelObject);
                        }

                        // Resource logging alone adds the state, capacity, constraint, task state
                        // and inventory recorders.
                        if (logResources)
                        {
                            objectExitTracker = new ResourceStateLogger(modelObject.ResultsWriter().c(), GetModelObject().GetFacilityModel().GetResourceStateExpressions(), modelObject);
                            capacityTracker = new ResourceCapacityTracker(modelObject.ResultsWriter().D(), GetModelObject().GetFacilityModel().GetCapacityLogExpressions(), modelObject);
                            constraintRecorder = new ConstraintRecorder(modelObject.ResultsWriter().d(), GetModelObject().GetFacilityModel().GetConstraintExpressions(), modelObject);
                            sequenceRecorder = new TaskStateLogTracker(modelObject.ResultsWriter().H(), GetModelObject().GetFacilityModel().GetTaskStateLogExpressions(), modelObject);
                            inventoryRecordAdder = new InventoryRecordAdder(modelObject.ResultsWriter().G(), GetModelObject().GetFacilityModel().GetInventoryReviewExpressions(), modelObject);
                        }

                        // The statistics switch adds the three periodic recorders.
                        if (logStatistics)
                        {
                            periodicStatisticLoader = new PeriodicStatisticLoader(modelObject.ResultsWriter().I(), GetModelObject().GetFacilityModel().GetPeriodicOutputStatisticLogExpressions(), modelObject);
                            statisticRecordSink = new StatisticRecordSink(modelObject.ResultsWriter().i(), GetModelObject().GetFacilityModel().GetPeriodicStateLogExpressions(), modelObject);
                            periodicTallyRecordSink = new PeriodicTallyRecordSink(modelObject.ResultsWriter().J(), GetModelObject().GetFacilityModel().GetPeriodicTallyLogExpressions(), modelObject);
                        }
                    }

                    // The state observation and tally recorders exist in every interactive run
                    // without an instance, whatever the logging switches say.
                    stateRecorder = new StateRecorder(modelObject.ResultsWriter().e(), GetModelObject().GetFacilityModel().GetStateObservationLogExpressions(), modelObject);
                    tallyRecordSink = new TallyRecordSink(modelObject.ResultsWriter().F(), GetModelObject().GetFacilityModel().GetTallyObservationLogExpressions(), modelObject);

                    profileReportRequested = runSetup?.GenerateProfileReport ?? false;
                    if (IsProfilingEnabled())
                    {
                        modelObject.GetReportSettings().ResetProfileData();
                        // The profiler reads the clock's d() through a lambda, so it sees the
                        // clock's later values rather than one captured now. The clock receives
                        // the profiler through HTx.
                        profileTimer = new PerformanceMonitor(modelObject.GetReportSettings(), new Func<double>(() => GetRunClock().d()));
                        GetRunClock().HTx = GetProfileTimer();
                    }
                }
            }
            else
            {
                // An instance run builds its root for the given instance and takes the caller's
                // recorders and randomness flag. model stays null here, so GetModelObject returns
                // null for this run.
                rootRunSpace = new BreakpointRunSpace(null, this, instance);
                resourceUsageTracker = usageTracker;
                objectExitTracker = exitTracker;
                capacityTracker = capacity;
                constraintRecorder = constraints;
                transporterUsageRecorder = transporterUsage;
                stateRecorder = states;
                tallyRecordSink = tallies;
                materialUsageHandler = materialUsage;
                inventoryRecordAdder = inventory;
                taskRecordManager = tasks;
                sequenceRecorder = sequences;
                objectEventRecorder = objectEvents;
                periodicStatisticLoader = periodicStatistics;
                statisticRecordSink = statistics;
                periodicTallyRecordSink = periodicTallies;
                randomnessDisabled = disableRandomness;
            }
        }

        /// <summary>
        /// Null for a run made for an instance. Callers that dereference the result assume a run
        /// made for the model.
        /// </summary>
        public ExperimentRunner GetModelObject()
        {
            return model;
        }

        /// <summary>
        /// May be null, as described on rootRunSpace; FinishRun and the warning walk allow for
        /// that.
        /// </summary>
        public BreakpointRunSpace GetRootRunSpace()
        {
            return rootRunSpace;
        }

        /// <summary>
        /// The root run space as an object run space, the owner that run-wide log expressions are
        /// evaluated against.
        /// </summary>
        public ObjectRunSpace GetObjectRunSpace() => GetRootRunSpace();

        public CalendarCore GetRunClock()
        {
            return runClock;
        }

        public TimeZoneInfo GetTimeZone()
        {
            return timeZone;
        }

        private void SetTimeZone(TimeZoneInfo zone)
        {
            timeZone = zone;
        }

        public UnitConversionsSet GetUnitConversions()
        {
            return unitConversions;
        }

        /// <summary>
        /// The run setup this run was started with; null for a run made without one.
        /// </summary>
        public DateParser GetRunSettings()
        {
            return runSettings;
        }

        public ExportSettings GetModelSettings()
        {
            return modelSettings;
        }

        public Dictionary<string, string> GetStringParameters()
        {
            return stringParameters;
        }

        /// <summary>
        /// Internal access to the script host context that Dispose releases.
        /// </summary>
        internal ExportRunContext GetExecutionHost()
        {
            return executionHost;
        }

        private ExperimentRunner GetSourceModel()
        {
            return sourceModel;
        }

        /// <summary>
        /// Profiling needs all three: a profile report requested in the run setup, the model not in
        /// verbose mode, and the model settings' ag() true. The method dereferences the model, but
        /// profileReportRequested is only set on runs that have one.
        /// </summary>
        private bool IsProfilingEnabled()
        {
            return profileReportRequested && !GetModelObject().GetVerboseMode() && GetModelSettings().ag();
        }

        /// <summary>
        /// Clears the model's output settings and starts them over with the clock and the profiler,
        /// and only when profiling is enabled, so callers need no check of their own.
        /// </summary>
        internal void FinishProfiling()
        {
            if (this.IsProfilingEnabled())
            {
                this.GetModelObject().GetOutputSettings().Clear4();
                this.GetModelObject().GetOutputSettings().Start(this.GetRunClock(), this.GetProfileTimer());
            }
        }

        /// <summary>
        /// Hands a profiling state change for item to the output settings, together with the clock
        /// and the profiler; it does nothing unless profiling is enabled.
        /// </summary>
        internal void ReportInfo(ExperimentRunner.ModelItem item)
        {
            if (this.IsProfilingEnabled())
            {
                this.GetModelObject().GetOutputSettings().ChangeState(item, this.GetRunClock(), this.GetProfileTimer());
            }
        }

        internal void SetContinueCondition(Func<bool> condition)
        {
            continueCondition = condition;
        }

        /// <summary>
        /// True when no condition is set; otherwise whatever the condition returns at the time of
        /// the call.
        /// </summary>
        public bool CanContinue()
        {
            return continueCondition == null || continueCondition();
        }

        public bool GetIsStopped()
        {
            return isStopped;
        }

        public void SetStopped(bool stopped)
        {
            isStopped = stopped;
        }

        /// <summary>
        /// Both must hold: the model settings' Be() and the reportStatistics argument given to the
        /// constructor.
        /// </summary>
        public bool CanReportStatistics()
        {
            return GetModelSettings().Be() && statisticsReportingEnabled;
        }

        /// <summary>
        /// Records a transfer of units and amount from one object to another. The usage tracker
        /// gets the root, both objects, both lists, the element and the destination's location
        /// parent. Then the source object's capacity record is refreshed, and the move event is
        /// raised with the shared arguments.
        /// </summary>
        internal void LogObjectTransfer(ObjectRunSpace from, ObjectRunSpace to, int units, double amount, ListReference2 fromList, ListReference2 toList, ElementRunSpace element)
        {
            if (resourceUsageTracker != null)
            {
                // The amount is truncated toward zero by the cast, so 2.9 is logged as 2.
                resourceUsageTracker.Track((ObjectRunSpace)GetRootRunSpace(), from, to, units, (int)amount, GetRunClock().e(), fromList, toList, element, to.CurrentLocationParent, conversionContext);
            }

            if (capacityTracker != null)
            {
                // Only the source object's capacity record is refreshed here; the destination is
                // not passed to the capacity tracker.
                capacityTracker.UpdateRecord(GetRootRunSpace(), from, GetRunClock().e(), conversionContext, false);
            }

            // Handlers run synchronously on the calling thread, with this run as sender and the
            // shared arguments filled in just before the call.
            if (objectMovedHandlers != null)
            {
                moveEventArgs.FromObject = from;
                moveEventArgs.ToObject = to;
                objectMovedHandlers(this, moveEventArgs);
            }
        }

        /// <summary>
        /// Works like LogObjectTransfer but takes a single list and no unit count or element, and
        /// raises the release event instead of the move event.
        /// </summary>
        internal void LogObjectMove(ObjectRunSpace from, ObjectRunSpace to, double amount, ListReference2 list)
        {
            if (resourceUsageTracker != null)
            {
                resourceUsageTracker.Update((ObjectRunSpace)GetRootRunSpace(), from, to, (int)amount, GetRunClock().e(), list);
            }

            if (capacityTracker != null)
            {
                capacityTracker.UpdateRecord(GetRootRunSpace(), from, GetRunClock().e(), conversionContext, false);
            }

            if (objectReleasedHandlers != null)
            {
                moveEventArgs.FromObject = from;
                moveEventArgs.ToObject = to;
                objectReleasedHandlers(this, moveEventArgs);
            }
        }

        /// <summary>
        /// Order for an object leaving: the usage tracker clears the owner first, then the object's
        /// state record and capacity record are refreshed, all at the same clock e() value.
        /// </summary>
        internal void LogObjectExit(ObjectRunSpace runSpace)
        {
            if (resourceUsageTracker != null)
            {
                resourceUsageTracker.ClearOwner(runSpace, GetRunClock().e(), false);
            }

            if (objectExitTracker != null)
            {
                objectExitTracker.UpdateState(GetRootRunSpace(), runSpace, GetRunClock().e(), conversionContext, false);
            }

            if (capacityTracker != null)
            {
                capacityTracker.UpdateRecord(GetRootRunSpace(), runSpace, GetRunClock().e(), conversionContext, false);
            }
        }

        /// <summary>
        /// Refreshes only the object's capacity record, at the clock's e() value.
        /// </summary>
        internal void LogProcessExit(ObjectRunSpace runSpace)
        {
            if (capacityTracker != null)
            {
                capacityTracker.UpdateRecord(GetRootRunSpace(), runSpace, GetRunClock().e(), conversionContext, false);
            }
        }

        /// <summary>
        /// A lock-free add: combine the handler with a snapshot, publish the result with
        /// CompareExchange, and retry with the newer value if another thread changed the field
        /// meanwhile. When two threads add A and B at once, one exchange fails, its loop sees the
        /// other's handler and combines again, so both stay subscribed.
        /// </summary>
        public void AddObjectMovedHandler(EventHandler<ObjectMoveEventArgs> handler)
        {
            EventHandler<ObjectMoveEventArgs> current = objectMovedHandlers;
            EventHandler<ObjectMoveEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<ObjectMoveEventArgs> combined = (EventHandler<ObjectMoveEventArgs>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref objectMovedHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same retry loop with Delegate.Remove. Removing a handler that is not subscribed
        /// leaves the list unchanged, and removing the last one sets the field to null.
        /// </summary>
        public void RemoveObjectMovedHandler(EventHandler<ObjectMoveEventArgs> handler)
        {
            EventHandler<ObjectMoveEventArgs> current = objectMovedHandlers;
            EventHandler<ObjectMoveEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<ObjectMoveEventArgs> remaining = (EventHandler<ObjectMoveEventArgs>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref objectMovedHandlers, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same compare-and-swap add as AddObjectMovedHandler, applied to the release handlers.
        /// </summary>
        public void AddObjectReleasedHandler(EventHandler<ObjectMoveEventArgs> handler)
        {
            EventHandler<ObjectMoveEventArgs> current = objectReleasedHandlers;
            EventHandler<ObjectMoveEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<ObjectMoveEventArgs> combined = (EventHandler<ObjectMoveEventArgs>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref objectReleasedHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same compare-and-swap removal, applied to the release handlers.
        /// </summary>
        public void RemoveObjectReleasedHandler(EventHandler<ObjectMoveEventArgs> handler)
        {
            EventHandler<ObjectMoveEventArgs> current = objectReleasedHandlers;
            EventHandler<ObjectMoveEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<ObjectMoveEventArgs> remaining = (EventHandler<ObjectMoveEventArgs>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref objectReleasedHandlers, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Starts a transporter ride record for the rider with the given units, at the clock's e()
        /// value.
        /// </summary>
        public void LogResourceAllocation(TransporterRunSpace transporter, TravelingEntity rider, int units)
        {
            if (transporterUsageRecorder != null)
            {
                transporterUsageRecorder.StartRecord((ObjectRunSpace)GetRootRunSpace(), transporter, rider, units, GetRunClock().e(), conversionContext);
            }
        }

        /// <summary>
        /// Forwards to the transporter recorder's UpdateRideTime at the clock's e() value.
        /// </summary>
        public void LogResourceRelease(TransporterRunSpace transporter, TravelingEntity rider)
        {
            if (transporterUsageRecorder != null)
            {
                transporterUsageRecorder.UpdateRideTime((ObjectRunSpace)GetRootRunSpace(), transporter, rider, GetRunClock().e());
            }
        }

        /// <summary>
        /// Forwards to UpdateWithContext, which takes the conversion context and no time.
        /// </summary>
        public void LogTokenAllocation(TransporterRunSpace transporter, TravelingEntity rider)
        {
            if (transporterUsageRecorder != null)
            {
                transporterUsageRecorder.UpdateWithContext((ObjectRunSpace)GetRootRunSpace(), transporter, rider, conversionContext);
            }
        }

        /// <summary>
        /// Forwards to the recorder's EndRide at the clock's e() value.
        /// </summary>
        public void LogTokenStart(TransporterRunSpace transporter, TravelingEntity rider)
        {
            if (transporterUsageRecorder != null)
            {
                transporterUsageRecorder.EndRide(GetRootRunSpace(), transporter, rider, GetRunClock().e());
            }
        }

        /// <summary>
        /// Forwards to the recorder's CompleteRecord at the clock's e() value.
        /// </summary>
        public void LogTokenStop(TransporterRunSpace transporter, TravelingEntity rider)
        {
            if (transporterUsageRecorder != null)
            {
                transporterUsageRecorder.CompleteRecord(GetRootRunSpace(), transporter, rider, GetRunClock().e());
            }
        }

        /// <summary>
        /// True exactly when a constraint recorder exists; ResponsesCreated returns the same
        /// answer.
        /// </summary>
        public bool HasUsageLog()
        {
            return constraintRecorder != null;
        }

        /// <summary>
        /// The run space is passed on with an as cast, so a run space that is not a TravelingEntity
        /// arrives as null. Returns null when there is no recorder; CloseInterval then does
        /// nothing, because it checks the same recorder.
        /// </summary>
        public ConstraintRecord OpenInterval(ObjectRunSpace runSpace, int index, string name, string category, string detail, string state)
        {
            if (constraintRecorder != null)
            {
                return constraintRecorder.CreateRecord(runSpace as TravelingEntity, index, name, category, detail, state, GetRunClock().e(), conversionContext);
            }

            return null;
        }

        public void CloseInterval(ConstraintRecord record)
        {
            if (constraintRecorder != null)
            {
                constraintRecorder.EndRecord(record, GetRunClock().e());
            }
        }

        /// <summary>
        /// Returns false only when an interval with the same entity, element and state is already
        /// open. With no recorder it returns true and records nothing. A null entity or element
        /// puts a null name into the key, so two calls for one entity with a null element and the
        /// same state collide.
        /// </summary>
        public bool BeginStateInterval(TravelingEntity entity, ElementRunSpace element, string state, int index)
        {
            if (constraintRecorder != null)
            {
                CompositeKey key = new CompositeKey(entity != null ? entity.HierarchicalName : null, element != null ? element.HierarchicalName : null, state);

                if (openStateIntervals.ContainsKey(key))
                {
                    return false;
                }

                // The arguments follow OpenInterval's order of name, category, detail and state:
                // the state goes in the name slot, and the element's hierarchical name, display
                // name and title fill the rest.
                ConstraintRecord record = constraintRecorder.CreateRecord(entity, index, state, element?.HierarchicalName, element?.GetHierarchicalDisplayName(), element?.GetDisplayTitle(), GetRunClock().e(), conversionContext);
                openStateIntervals.Add(key, record);
            }

            return true;
        }

        /// <summary>
        /// Returns false when no matching interval is open. Otherwise the record is ended at the
        /// clock's e() value and its key is freed, so a later Begin with the same key opens a new
        /// record.
        /// </summary>
        public bool EndStateInterval(TravelingEntity entity, ElementRunSpace element, string state)
        {
            if (constraintRecorder != null)
            {
                CompositeKey key = new CompositeKey(entity != null ? entity.HierarchicalName : null, element != null ? element.HierarchicalName : null, state);
                ConstraintRecord record;

                if (!openStateIntervals.TryGetValue(key, out record))
                {
                    return false;
                }

                constraintRecorder.EndRecord(record, GetRunClock().e());
                openStateIntervals.Remove(key);
            }

            return true;
        }

        public bool GetReportsEnabled()
        {
            return reportsEnabled;
        }

        /// <summary>
        /// This method and the Log methods down to LogValue pass the root run space and the shared
        /// conversion context along with their own arguments, and do nothing when their recorder is
        /// absent. This one writes a state observation with an explicit time, value range and unit.
        /// </summary>
        public void LogTransport(DateTime time, ElementRunSpace element, string name, string category, string detail, string state, string label, double value, double minimum, double maximum, UnitType unitType, string unit, string extra)
        {
            if (stateRecorder != null)
            {
                stateRecorder.Record(GetRootRunSpace(), time, element, name, category, detail, state, label, value, minimum, maximum, unitType, unit, conversionContext, extra);
            }
        }

        /// <summary>
        /// Writes a tally observation for the token and statistic at the given time.
        /// </summary>
        public void LogDelivery(TokenRunSpace token, StatisticRunSpace statistic, DateTime time, string name, string category, string detail, string state, string label, double value, UnitType unitType)
        {
            if (tallyRecordSink != null)
            {
                tallyRecordSink.AddRecord(GetRootRunSpace(), token, statistic, time, name, category, detail, state, label, value, unitType, conversionContext);
            }
        }

        /// <summary>
        /// Writes a material usage record with quantity, cost and rate. The time is taken from the
        /// caller, not from the clock.
        /// </summary>
        public void LogTokenRun(DateTime time, TokenRunSpace tokenRunSpace, ObjectRunSpace objectRunSpace, InventoryElementRunSpace inventory, BreakpointRunSpace siteObjectRunSpace, ElementRunSpace element, string name, string category, string detail, int count, string label, string unit, string extra, double quantity, double cost, double rate)
        {
            if (materialUsageHandler != null)
            {
                materialUsageHandler.RecordUsage(GetRootRunSpace(), time, tokenRunSpace, objectRunSpace, inventory, siteObjectRunSpace, element, name, category, detail, count, label, unit, extra, quantity, cost, rate, conversionContext);
            }
        }

        /// <summary>
        /// Writes an inventory review record with five values, five optional values and a total.
        /// </summary>
        public void LogProcessRun(DateTime time, ObjectRunSpace objectRunSpace, ElementRunSpace element, string name, string category, string detail, double value1, double value2, double value3, double value4, double value5, double? optional1, double? optional2, double? optional3, double? optional4, double? optional5, double total)
        {
            if (inventoryRecordAdder != null)
            {
                inventoryRecordAdder.AddRecord(GetRootRunSpace(), objectRunSpace, element, time, name, category, detail, value1, value2, value3, value4, value5, optional1, optional2, optional3, optional4, optional5, total, conversionContext);
            }
        }

        /// <summary>
        /// Starts task state tracking for the task id, with no time argument.
        /// </summary>
        public void LogSequence(int taskId)
        {
            if (sequenceRecorder != null)
            {
                sequenceRecorder.StartTracking(taskId);
            }
        }

        /// <summary>
        /// Returns the task record, or null when there is no task recorder. Callers treat the
        /// result as opaque and give it back to EndTask.
        /// </summary>
        public object StartTask(TokenRunSpace token, ObjectRunSpace objectRunSpace, TaskSequenceRunSpace sequence, int taskId, string name, TaskState state)
        {
            if (taskRecordManager != null)
            {
                return taskRecordManager.CreateRecord(token, objectRunSpace, sequence, taskId, name, state, GetRunClock().e(), conversionContext);
            }

            return null;
        }

        /// <summary>
        /// Task state tracking is stopped before the task record is completed, both at the same
        /// clock e() value. A null record from StartTask only reaches CompleteRecord when a task
        /// recorder exists, and in that case StartTask would not have returned null.
        /// </summary>
        public void EndTask(object record, TokenRunSpace token, ObjectRunSpace objectRunSpace, TaskSequenceRunSpace sequence, int taskId)
        {
            if (sequenceRecorder != null)
            {
                sequenceRecorder.StopTracking(taskId, (ObjectRunSpace)GetRootRunSpace(), objectRunSpace, GetRunClock().e());
            }

            if (taskRecordManager != null)
            {
                taskRecordManager.CompleteRecord(record, GetRunClock().e(), token, objectRunSpace, sequence);
            }
        }

        /// <summary>
        /// Sets the task's state in the task records and then in the task state log, both at the
        /// clock's e() value.
        /// </summary>
        public void LogTaskState(ObjectRunSpace objectRunSpace, int taskId, TaskState state)
        {
            if (taskRecordManager != null)
            {
                taskRecordManager.SetStateByTaskId(taskId, state, GetRunClock().e());
            }

            if (sequenceRecorder != null)
            {
                sequenceRecorder.RecordState(taskId, state, (ObjectRunSpace)GetRootRunSpace(), objectRunSpace, null, null, GetRunClock().e(), conversionContext, false, null);
            }
        }

        /// <summary>
        /// Logs the object in the resource information log, which keeps only the first record per
        /// object.
        /// </summary>
        public void LogObjectEvent(ObjectRunSpace runSpace)
        {
            if (objectEventRecorder != null)
            {
                objectEventRecorder.LogResource(runSpace);
            }
        }

        /// <summary>
        /// Writes a periodic output statistic record for the start-to-end interval.
        /// </summary>
        public void LogUsage(string name, DateTime start, DateTime end, string category, string detail, string state, string label, string unit, double value, double total, UnitType unitType)
        {
            if (periodicStatisticLoader != null)
            {
                periodicStatisticLoader.AddRecord(GetRootRunSpace(), name, start, end, category, detail, state, label, unit, value, total, unitType, conversionContext);
            }
        }

        /// <summary>
        /// Writes a periodic state statistic with average, minimum, maximum, total and half-width.
        /// </summary>
        public void LogCost(string name, DateTime start, DateTime end, string category, string detail, string state, string label, string unit, double average, double minimum, double maximum, double total, double halfWidth, UnitType unitType)
        {
            if (statisticRecordSink != null)
            {
                statisticRecordSink.AddRecord(GetRootRunSpace(), name, start, end, category, detail, state, label, unit, average, minimum, maximum, total, halfWidth, unitType, conversionContext);
            }
        }

        /// <summary>
        /// Writes a periodic tally statistic with count, average, minimum and maximum.
        /// </summary>
        public void LogValue(string name, DateTime start, DateTime end, string category, string detail, string state, string label, string unit, int count, double average, double minimum, double maximum, UnitType unitType)
        {
            if (periodicTallyRecordSink != null)
            {
                periodicTallyRecordSink.AddRecord(GetRootRunSpace(), name, start, end, category, detail, state, label, unit, count, average, minimum, maximum, unitType, conversionContext);
            }
        }

        /// <summary>
        /// Prepares a run: it sets the modeling mode, then, inside the clock's setup-lock scope,
        /// zeroes the agent count, runs the root initialization through RunHeld, resets every
        /// breakpoint hit count and writes a trace line when the root traces. The using block
        /// releases the scope even if initialization throws. The token count and the warning-issued
        /// flags are not reset here.
        /// </summary>
        public void ResetRun(ModelingMode mode = ModelingMode.Standard)
        {
            GetRunClock().SetModelingMode(mode);

            using (UpdateLock.UpdateScope scope = GetRunClock().SetupLock.b())
            {
                agentCount = 0;

                // RunRootInitialization calls the root run space's RunInitializationSequence; the
                // clock's RunHeld runs it.
                GetRunClock().RunHeld(new Action(RunRootInitialization));

                // The hit-state objects are kept and only their counts are zeroed, so references
                // handed out earlier by GetKeyedCounter stay valid.
                foreach (BreakpointHitState hitState in keyedCounters.Values)
                {
                    hitState.HitCount = 0;
                }

                if (GetRootRunSpace().TraceFlag)
                {
                    GetRootRunSpace().traceMethod((TokenRunSpace)null, ExperimentPhase.Member0, ResourceStrings.aVb());
                }
            }
        }

        /// <summary>
        /// The warm-up-ending processes are started before the root is initialized, in that order;
        /// the root is then initialized with the arguments false and true.
        /// </summary>
        public void InitializeRun()
        {
            GetRootRunSpace().InitiateAllOnRunWarmUpEndingProcesses();
            GetRootRunSpace().Initialize(false, true);
        }

        /// <summary>
        /// Ends the run's logging. Every recorder that exists is told the run ended at one clock
        /// e() value, and their answers are combined; in a planning mode a change adds the gls
        /// filter to the model. Then onEnded runs, and the root is cleared while token is the
        /// active cancellation token.
        /// </summary>
        internal void FinishRun(Action onEnded = null, CancellationToken token = default)
        {
            DateTime now = GetRunClock().e();

            // The answers are combined with |= rather than ||, so every recorder is notified even
            // after one has reported a change. If only the state recorder returns true, hasChanges
            // ends true.
            bool hasChanges = false;

            if (resourceUsageTracker != null)
            {
                hasChanges |= resourceUsageTracker.NotifySimulationEnded(now, conversionContext);
            }

            if (objectExitTracker != null)
            {
                hasChanges |= objectExitTracker.NotifySimulationEnded(now, conversionContext);
            }

            if (capacityTracker != null)
            {
                hasChanges |= capacityTracker.NotifySimulationEnded(now, conversionContext);
            }

            if (transporterUsageRecorder != null)
            {
                hasChanges |= transporterUsageRecorder.NotifySimulationEnded(now, conversionContext);
            }

            if (constraintRecorder != null)
            {
                hasChanges |= constraintRecorder.NotifySimulationEnded(now, conversionContext);
            }

            if (materialUsageHandler != null)
            {
                hasChanges |= materialUsageHandler.NotifySimulationEnded(now, conversionContext);
            }

            if (inventoryRecordAdder != null)
            {
                hasChanges |= inventoryRecordAdder.NotifySimulationEnded(now, conversionContext);
            }

            if (taskRecordManager != null)
            {
                hasChanges |= taskRecordManager.NotifySimulationEnded(now, conversionContext);
            }

            if (sequenceRecorder != null)
            {
                hasChanges |= sequenceRecorder.NotifySimulationEnded(now, conversionContext);
            }

            if (stateRecorder != null)
            {
                hasChanges |= stateRecorder.NotifySimulationEnded(now, conversionContext);
            }

            if (tallyRecordSink != null)
            {
                hasChanges |= tallyRecordSink.NotifySimulationEnded(now, conversionContext);
            }

            if (objectEventRecorder != null)
            {
                hasChanges |= objectEventRecorder.NotifySimulationEnded(now, conversionContext);
            }

            if (periodicStatisticLoader != null)
            {
                hasChanges |= periodicStatisticLoader.NotifySimulationEnded(now, conversionContext);
            }

            if (statisticRecordSink != null)
            {
                hasChanges |= statisticRecordSink.NotifySimulationEnded(now, conversionContext);
            }

            if (periodicTallyRecordSink != null)
            {
                hasChanges |= periodicTallyRecordSink.NotifySimulationEnded(now, conversionContext);
            }

            if (hasChanges)
            {
                // The filter is added only in the two planning modes, and only when at least one
                // recorder reported something.
                if (this.GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode || this.GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
                {
                    this.GetModelObject()?.AddItemFilter(FacilityModel.ChangeKind.gls);
                }
            }

            if (onEnded != null)
            {
                onEnded();
            }

            // The token is visible through IsCancellationRequested only while Clear runs. finally
            // restores None even if Clear throws, so later checks do not see a stale token.
            try
            {
                cancellationToken = token;
                GetRootRunSpace()?.Clear(ResultKind.Member0);
            }
            finally
            {
                cancellationToken = CancellationToken.None;
            }
        }

        internal bool IsCancellationRequested()
        {
            return cancellationToken.IsCancellationRequested;
        }

        public RandomStreamCache GetRandomStreams()
        {
            return randomStreams;
        }

        public bool GetRandomnessDisabled()
        {
            return randomnessDisabled;
        }

        /// <summary>
        /// Returns the clock's a() item pool; GetItemPool and GetScheduledItemPool are aliases of
        /// this method.
        /// </summary>
        public ItemPool GetModelRecord()
        {
            return GetRunClock().a();
        }

        /// <summary>
        /// Made on first request and bound to this run; it holds one token pool per token
        /// definition.
        /// </summary>
        public TokenPools GetTokenPools()
        {
            if (tokenPools == null)
            {
                tokenPools = new TokenPools(this);
            }

            return tokenPools;
        }

        public FencePool GetFencePool()
        {
            if (fencePool == null)
            {
                fencePool = new FencePool(this);
            }

            return fencePool;
        }

        internal AllocationBatchPool GetProcessController()
        {
            if (processController == null)
            {
                processController = new AllocationBatchPool(this);
            }

            return processController;
        }

        public StagePool GetStagePool()
        {
            if (stagePool == null)
            {
                stagePool = new StagePool(this);
            }

            return stagePool;
        }

        public App.Batching.BatchMemberPool GetBatchMemberPool()
        {
            if (batchMemberPool == null)
            {
                batchMemberPool = new App.Batching.BatchMemberPool(this);
            }

            return batchMemberPool;
        }

        public RidePickupVisitPool GetRidePickupVisitPool()
        {
            if (ridePickupVisitPool == null)
            {
                ridePickupVisitPool = new RidePickupVisitPool();
            }

            return ridePickupVisitPool;
        }

        public RequestBatchPool GetRequestBatchPool()
        {
            if (requestBatchPool == null)
            {
                requestBatchPool = new RequestBatchPool();
            }

            return requestBatchPool;
        }

        public Containers.SeizeRequestPool GetReleaseHandler()
        {
            if (releaseHandler == null)
            {
                releaseHandler = new Containers.SeizeRequestPool();
            }

            return releaseHandler;
        }

        public TaskSequenceExecutionPool GetTaskSequenceExecutionPool()
        {
            if (taskSequenceExecutionPool == null)
            {
                taskSequenceExecutionPool = new TaskSequenceExecutionPool();
            }

            return taskSequenceExecutionPool;
        }

        public Steps.SeizeRequestPool GetStationHelper()
        {
            if (stationHelper == null)
            {
                stationHelper = new Steps.SeizeRequestPool();
            }

            return stationHelper;
        }

        public InterruptionProcessorPool GetInterruptionProcessorPool()
        {
            if (interruptionProcessorPool == null)
            {
                interruptionProcessorPool = new InterruptionProcessorPool();
            }

            return interruptionProcessorPool;
        }

        public PendingInterruptPool GetPendingInterruptPool()
        {
            if (pendingInterruptPool == null)
            {
                pendingInterruptPool = new PendingInterruptPool();
            }

            return pendingInterruptPool;
        }

        public RoutingRequestFactory GetRoutingRequestFactory()
        {
            if (routingRequestFactory == null)
            {
                routingRequestFactory = new RoutingRequestFactory();
            }

            return routingRequestFactory;
        }

        public RouterPool GetRouterPool()
        {
            if (routerPool == null)
            {
                routerPool = new RouterPool();
            }

            return routerPool;
        }

        public IP GetProcessWaiter()
        {
            if (processWaiter == null)
            {
                processWaiter = new IP();
            }

            return processWaiter;
        }

        public StationTransferRequestPool GetStationTransferRequestPool()
        {
            if (stationTransferRequestPool == null)
            {
                stationTransferRequestPool = new StationTransferRequestPool();
            }

            return stationTransferRequestPool;
        }

        public LinkTraversalPool GetEntityHelper()
        {
            if (entityHelper == null)
            {
                entityHelper = new LinkTraversalPool();
            }

            return entityHelper;
        }

        public IW GetContainerHelper()
        {
            if (containerHelper == null)
            {
                containerHelper = new IW();
            }

            return containerHelper;
        }

        public ResourceSeizurePool GetResourceSeizurePool()
        {
            if (resourceSeizurePool == null)
            {
                resourceSeizurePool = new ResourceSeizurePool(this);
            }

            return resourceSeizurePool;
        }

        public TravelRequestPool GetTravelRequestPool()
        {
            if (travelRequestPool == null)
            {
                travelRequestPool = new TravelRequestPool(this);
            }

            return travelRequestPool;
        }

        internal LotAllocationPool GetLotAllocationPool()
        {
            if (lotAllocationPool == null)
            {
                lotAllocationPool = new LotAllocationPool(this);
            }

            return lotAllocationPool;
        }

        public EdgeNodePool GetEdgeNodePool()
        {
            if (edgeNodePool == null)
            {
                edgeNodePool = new EdgeNodePool();
            }

            return edgeNodePool;
        }

        public EntryTravelerFactory GetEntryTravelerFactory()
        {
            if (entryTravelerFactory == null)
            {
                entryTravelerFactory = new EntryTravelerFactory();
            }

            return entryTravelerFactory;
        }

        public TokenPool GetTokenPool()
        {
            if (tokenPool == null)
            {
                tokenPool = new TokenPool();
            }

            return tokenPool;
        }

        /// <summary>
        /// The cursor pool is built on the fence pool, which is created first if it does not exist
        /// yet.
        /// </summary>
        public CursorPool GetCursorPool()
        {
            if (cursorPool == null)
            {
                cursorPool = new CursorPool(GetFencePool());
            }

            return cursorPool;
        }

        public FlowTransferPool GetFlowTransferPool()
        {
            if (flowTransferPool == null)
            {
                flowTransferPool = new FlowTransferPool();
            }

            return flowTransferPool;
        }

        public WaitSubscriptionPool GetWaitSubscriptionPool()
        {
            if (waitSubscriptionPool == null)
            {
                waitSubscriptionPool = new WaitSubscriptionPool();
            }

            return waitSubscriptionPool;
        }

        public ProcessingSegmentPool GetChangeoverManager()
        {
            if (changeoverManager == null)
            {
                changeoverManager = new ProcessingSegmentPool();
            }

            return changeoverManager;
        }

        /// <summary>
        /// Bound to this run so that the schedules it builds can use the run's clock and root run
        /// space.
        /// </summary>
        public WorkScheduleCache GetWorkScheduleCache()
        {
            if (workScheduleCache == null)
            {
                workScheduleCache = new WorkScheduleCache(this);
            }

            return workScheduleCache;
        }

        public RunSpacePool GetRunSpacePool()
        {
            if (runSpacePool == null)
            {
                runSpacePool = new RunSpacePool(this);
            }

            return runSpacePool;
        }

        public RunSpaceContextPool GetRunSpaceContextPool()
        {
            if (runSpaceContextPool == null)
            {
                runSpaceContextPool = new RunSpaceContextPool(this);
            }

            return runSpaceContextPool;
        }

        public TravelWaitPool GetTravelWaitPool()
        {
            if (travelWaitPool == null)
            {
                travelWaitPool = new TravelWaitPool();
            }

            return travelWaitPool;
        }

        public InstanceDataMap GetInstanceDataMap()
        {
            if (instanceDataMap == null)
            {
                instanceDataMap = new InstanceDataMap();
            }

            return instanceDataMap;
        }

        public EventTriggerPool GetEventTriggerPool()
        {
            if (eventTriggerPool == null)
            {
                eventTriggerPool = new EventTriggerPool();
            }

            return eventTriggerPool;
        }

        public ConditionWatcherPool GetConditionWatcherPool()
        {
            if (conditionWatcherPool == null)
            {
                conditionWatcherPool = new ConditionWatcherPool();
            }

            return conditionWatcherPool;
        }

        public ReservationPool GetReservationPool()
        {
            if (reservationPool == null)
            {
                reservationPool = new ReservationPool(this);
            }

            return reservationPool;
        }

        /// <summary>
        /// The factory keeps the run clock, which the constructor always sets, so the schedules it
        /// makes run on this run's calendar.
        /// </summary>
        public PeriodicSamplesFactory GetPeriodicSamplesFactory()
        {
            if (periodicSamplesFactory == null)
            {
                periodicSamplesFactory = new PeriodicSamplesFactory(GetRunClock());
            }

            return periodicSamplesFactory;
        }

        public StepRunFactory GetStepRunFactory()
        {
            if (stepRunFactory == null)
            {
                stepRunFactory = new StepRunFactory(GetRunClock());
            }

            return stepRunFactory;
        }

        internal TriggerSubscriptionPool GetTriggerSubscriptionPool()
        {
            if (triggerSubscriptionPool == null)
            {
                triggerSubscriptionPool = new TriggerSubscriptionPool();
            }

            return triggerSubscriptionPool;
        }

        internal ShortestPathNodePool GetShortestPathNodePool()
        {
            if (shortestPathNodePool == null)
            {
                shortestPathNodePool = new ShortestPathNodePool();
            }

            return shortestPathNodePool;
        }

        internal LinkTransferPool GetLinkTransferPool()
        {
            if (linkTransferPool == null)
            {
                linkTransferPool = new LinkTransferPool(this);
            }

            return linkTransferPool;
        }

        internal LinkDirectionTracerPool GetLinkDirectionTracerPool()
        {
            if (linkDirectionTracerPool == null)
            {
                linkDirectionTracerPool = new LinkDirectionTracerPool(this);
            }

            return linkDirectionTracerPool;
        }

        /// <summary>
        /// Returns the pool made in the constructor; it is never null.
        /// </summary>
        internal StockQuantPool GetStockQuantPool()
        {
            return stockQuantPool;
        }

        internal StockRequirementsFactory GetStockRequirementsFactory()
        {
            if (stockRequirementsFactory == null)
            {
                stockRequirementsFactory = new StockRequirementsFactory(this);
            }

            return stockRequirementsFactory;
        }

        internal iV GetStateCounter()
        {
            if (stateCounter == null)
            {
                stateCounter = new iV();
            }

            return stateCounter;
        }

        internal StockReservationFactory GetStockReservationFactory()
        {
            if (stockReservationFactory == null)
            {
                stockReservationFactory = new StockReservationFactory(this);
            }

            return stockReservationFactory;
        }

        internal StockReserverPool GetStockReserverPool()
        {
            if (stockReserverPool == null)
            {
                stockReserverPool = new StockReserverPool();
            }

            return stockReserverPool;
        }

        internal CandidatePool GetCandidatePool()
        {
            if (candidatePool == null)
            {
                candidatePool = new CandidatePool();
            }

            return candidatePool;
        }

        internal StockReservationPool GetStockReservationPool()
        {
            if (stockReservationPool == null)
            {
                stockReservationPool = new StockReservationPool(this);
            }

            return stockReservationPool;
        }

        internal global::Allocation.AllocationBatchPool GetLocationTracker()
        {
            if (locationTracker == null)
            {
                locationTracker = new global::Allocation.AllocationBatchPool(this);
            }

            return locationTracker;
        }

        internal global::Allocation.AllocationLinePool GetLinePool()
        {
            if (linePool == null)
            {
                linePool = new global::Allocation.AllocationLinePool(this);
            }

            return linePool;
        }

        internal Je GetObjectNavigator()
        {
            if (objectNavigator == null)
            {
                objectNavigator = new Je(this);
            }

            return objectNavigator;
        }

        internal AllocationGroupPool GetAllocationGroupPool()
        {
            if (allocationGroupPool == null)
            {
                allocationGroupPool = new AllocationGroupPool();
            }

            return allocationGroupPool;
        }

        internal SamplePool GetSamplePool()
        {
            if (samplePool == null)
            {
                samplePool = new SamplePool();
            }

            return samplePool;
        }

        /// <summary>
        /// Returns null for a type that is not registered. The lookup matches the exact type only,
        /// so a subclass of a registered type also gets null.
        /// </summary>
        public PoolBase FindComponent(Type type)
        {
            PoolBase pool;
            components.TryGetValue(type, out pool);
            return pool;
        }

        public SequenceCounter GetTokenIdSequence()
        {
            return tokenIdSequence;
        }

        public SequenceCounter GetProcessIdSequence()
        {
            return processIdSequence;
        }

        public SequenceCounter GetObjectIdSequence()
        {
            return objectIdSequence;
        }

        public SequenceCounter GetEntityIdSequence()
        {
            return entityIdSequence;
        }

        public SequenceCounter GetStateIdSequence()
        {
            return stateIdSequence;
        }

        public SequenceCounter GetLinkIdSequence()
        {
            return linkIdSequence;
        }

        /// <summary>
        /// On the change from 0 to 1 agents the clock is told that agents exist. At exactly 20000
        /// the one-time warning is posted. Above that, every 32nd count (20032, 20064 and so on)
        /// checks free memory, and that check can throw and end the run.
        /// </summary>
        public void IncrementAgentCount()
        {
            agentCount++;

            if (agentCount == 1)
            {
                GetRunClock().SetHasAgents(true);
            }

            if (agentCount == AgentWarningThreshold)
            {
                WarnHighAgentCount();
            }

            if (agentCount > AgentWarningThreshold && agentCount % MemoryCheckInterval == 0)
            {
                CheckMemoryUsage();
            }
        }

        /// <summary>
        /// On reaching 0 the clock is told that no agents remain.
        /// </summary>
        public void DecrementAgentCount()
        {
            agentCount--;

            if (agentCount == 0)
            {
                GetRunClock().SetHasAgents(false);
            }
        }

        public int GetAgentCount()
        {
            return agentCount;
        }

        /// <summary>
        /// Posted at most once per run object; the flag is not cleared by ResetRun.
        /// </summary>
        void WarnHighAgentCount()
        {
            if (agentWarningIssued == false)
            {
                // The object run space passed is null, so RaiseWarning skips its walk up the
                // definitions and goes straight to the suppression check.
                runtimeWarningHandler((ObjectRunSpace)null, new RuntimeWarning("Model_HighNumberOfAgentsInSystem"), (TokenRunSpace)null, string.Format(ResourceStrings.aYS(), AgentWarningThreshold), ResourceStrings.aYr(), (string)null);
                agentWarningIssued = true;
            }
        }

        /// <summary>
        /// Below 128 MiB of free physical memory this throws the engine's runtime exception, which
        /// stops the run. Below 1 GiB it posts a warning once on the root. Otherwise it does
        /// nothing.
        /// </summary>
        public void CheckMemoryUsage()
        {
            switch (MemoryCheck.CheckMemory())
            {
                case MemoryCheck.MemoryState.eyE:
                    throw new GalteZa.DorvetecRuntimeException(ResourceStrings.kf());
                case MemoryCheck.MemoryState.eye:
                    if (memoryWarningIssued == false)
                    {
                        memoryWarningIssued = true;
                        runtimeWarningHandler((ObjectRunSpace)GetRootRunSpace(), new RuntimeWarning("CloseToOutOfx64Memory"), (TokenRunSpace)null, ResourceStrings.aYo(), ResourceStrings.aYO(), (string)null);
                    }

                    break;
            }
        }

        /// <summary>
        /// The warning fires only when the count reaches exactly 100000; a count that passes that
        /// value again later triggers nothing more, because of the issued flag.
        /// </summary>
        public void IncrementTokenCount()
        {
            tokenCount++;

            if (tokenCount == HighTokenThreshold)
            {
                WarnHighTokenCount();
            }
        }

        public void DecrementTokenCount()
        {
            tokenCount--;
        }

        public int GetTokenCount()
        {
            return tokenCount;
        }

        /// <summary>
        /// The details string listing the busiest processes is built now, when the warning is made,
        /// and not when the posted warning is raised.
        /// </summary>
        void WarnHighTokenCount()
        {
            if (tokenWarningIssued == false)
            {
                runtimeWarningHandler((ObjectRunSpace)null, new RuntimeWarning("Model_HighNumberOfTokensInSystem"), (TokenRunSpace)null, string.Format(ResourceStrings.aYT(), HighTokenThreshold), ResourceStrings.aYs(), DescribeTopTokenCounts());
                tokenWarningIssued = true;
            }
        }

        /// <summary>
        /// A lazy iterator that yields the root first and then the tree below it, as produced by
        /// SequenceHelper.A over the root's children with ChildRunSpaces giving each node's
        /// children. It yields nothing when there is no root.
        /// </summary>
        IEnumerable<ObjectRunSpace> EnumerateRunSpaces()
        {
            var root = GetRootRunSpace();

            if (root == null)
            {
                yield break;
            }

            yield return root;

            IEnumerable<ObjectRunSpace> ChildRunSpaces(ObjectRunSpace runSpace)
            {
                if (runSpace is Agent2 agent && agent.IsAgentPopulationStaticParent)
                {
                    // Include both the static child agent and the agent as a child of that static agent
                    return ((IEnumerable<ObjectRunSpace>)agent.GetHierarchicalDisplayName().Cjv).Concat(agent.EnumerateChildRunSpaces());
                }

                return runSpace.EnumerateChildRunSpaces();
            }

            foreach (var runSpace in SequenceHelper.A(root.EnumerateChildRunSpaces(), ChildRunSpaces))
            {
                yield return runSpace;
            }
        }

        /// <summary>
        /// Adds up token counts per process in two ways and formats the six largest of each. The
        /// definition section groups by the parent definition's name plus the process instance
        /// name, and the runtime section groups by the process's hierarchical name. Two processes
        /// with the same key are summed, so 3 and 4 tokens give one line reading "7" followed by
        /// the key.
        /// </summary>
        string DescribeTopTokenCounts()
        {
            var countsByHierarchicalName = new Dictionary<string, int>();
            var countsByDefinition = new Dictionary<string, int>();

            foreach (var process in EnumerateRunSpaces().SelectMany(runSpace => runSpace.InterfaceProcessRunSpaces))
            {
                // Null entries and processes holding no tokens are skipped, so an idle model gives
                // two empty sections.
                if (process == null)
                {
                    continue;
                }

                if (process.TokenCount == 0)
                {
                    continue;
                }

                var processDefinition = process.HierarchicalName;
                var processRuntime = $"{process.ParentObjectRunSpace2.Definition.ParentName}.{process.Definition.InstanceName}";

                if (!countsByHierarchicalName.TryGetValue(processDefinition, out var count1))
                {
                    count1 = 0;
                }

                countsByHierarchicalName[processDefinition] = count1 + process.TokenCount;

                if (!countsByDefinition.TryGetValue(processRuntime, out var count2))
                {
                    count2 = 0;
                }

                countsByDefinition[processRuntime] = count2 + process.TokenCount;
            }

            var definitionCounts = FormatTopCounts(countsByDefinition);
            var runtimeCounts = FormatTopCounts(countsByHierarchicalName);

            // A bare \n separates the headings and sections, while the lines inside a section are
            // joined with Environment.NewLine.
            return $"Top token counts by process definition location:\n{definitionCounts}\n\nTop token counts by process runtime location:\n{runtimeCounts}\n";

            string FormatTopCounts(Dictionary<string, int> counts)
            {
                var ordered = counts
                    .Select(pair => new
                    {
                        Name = pair.Key,
                        Count = pair.Value
                    })
                    .OrderByDescending(item => item.Count)
                    .Select(item => string.Format("{0} {1}", item.Count, item.Name));

                // OrderByDescending is stable, so equal counts keep the dictionaries' enumeration
                // order; Take(6) limits each section to six lines.
                return string.Join(Environment.NewLine, ordered.Take(6));
            }
        }

        /// <summary>
        /// Finds the nearest facility run space that both objects share, or returns null. The fast
        /// paths cover one object being the other's current facility. Otherwise each object becomes
        /// itself if it supports a facility view, else its current facility, and for every step up
        /// the first chain the whole second chain is scanned from its start.
        /// </summary>
        public static ObjectRunSpace FindCommonFacility(ObjectRunSpace first, ObjectRunSpace second)
        {
            if (first == null || second == null)
            {
                return null;
            }

            if (first == second.CurrentFacilityRunSpace)
            {
                return first;
            }

            if (second == first.CurrentFacilityRunSpace)
            {
                return second;
            }

            ObjectRunSpace result = null;

            // For example, first chain F1, F2, R and second chain F3, F2, R: F1 matches nothing,
            // then F2 matches on the second chain's second step, so the result is F2.
            ObjectRunSpace firstFacility = first.GetSupportsFacilityView() ? first : first.CurrentFacilityRunSpace;
            ObjectRunSpace secondFacility = second.GetSupportsFacilityView() ? second : second.CurrentFacilityRunSpace;

            while (firstFacility != null && result == null)
            {
                while (secondFacility != null)
                {
                    if (firstFacility == secondFacility)
                    {
                        result = firstFacility;
                        break;
                    }

                    secondFacility = secondFacility.CurrentFacilityRunSpace;
                }

                firstFacility = firstFacility.CurrentFacilityRunSpace;
                // The second chain is restarted from its beginning for each step up the first
                // chain, so the cost grows with the product of the two chain lengths.
                secondFacility = second.GetSupportsFacilityView() ? second : second.CurrentFacilityRunSpace;
            }

            return result;
        }

        /// <summary>
        /// The same compare-and-swap add as the move handlers, applied to the trace callbacks that
        /// traceMethod invokes.
        /// </summary>
        public void AddTraceHandler(ProgressCallback handler)
        {
            ProgressCallback current = traceHandlers;
            ProgressCallback previous;

            do
            {
                previous = current;
                ProgressCallback combined = (ProgressCallback)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref traceHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same compare-and-swap removal, applied to the trace callbacks.
        /// </summary>
        public void RemoveTraceHandler(ProgressCallback handler)
        {
            ProgressCallback current = traceHandlers;
            ProgressCallback previous;

            do
            {
                previous = current;
                ProgressCallback remaining = (ProgressCallback)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref traceHandlers, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same compare-and-swap add, applied to the warning handlers that RaiseWarning
        /// invokes.
        /// </summary>
        public void AddWarningHandler(ExperimentHandler handler)
        {
            ExperimentHandler current = warningHandlers;
            ExperimentHandler previous;

            do
            {
                previous = current;
                ExperimentHandler combined = (ExperimentHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref warningHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The same compare-and-swap removal, applied to the warning handlers.
        /// </summary>
        public void RemoveWarningHandler(ExperimentHandler handler)
        {
            ExperimentHandler current = warningHandlers;
            ExperimentHandler previous;

            do
            {
                previous = current;
                ExperimentHandler remaining = (ExperimentHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref warningHandlers, remaining, previous);
            } while (current != previous);
        }

        public void SetExperimentContext(ExperimentRunner.RunOptions context)
        {
            ExperimentContext = context;
        }

        /// <summary>
        /// When replication info exists it alone decides. Otherwise a warning that the model
        /// contains is suppressed. With neither, nothing is suppressed.
        /// </summary>
        private bool IsWarningSuppressed(RuntimeWarning warning)
        {
            if (replicationInfo != null)
            {
                return replicationInfo.IsWarningSuppressed(warning);
            }

            return GetModelObject() != null && GetModelObject().ContainsItem(warning);
        }

        /// <summary>
        /// Evaluates as traceEnabled || (model != null &amp;&amp; model traces), because &amp;&amp;
        /// binds tighter than ||. A local SetTraceEnabled(true) therefore turns tracing on even
        /// without a model.
        /// </summary>
        public bool TraceFlag
        {
            get
            {
                return traceEnabled || GetModelObject() != null && GetModelObject().IsTraceOn();
            }
        }

        public void SetTraceEnabled(bool enabled)
        {
            traceEnabled = enabled;
        }

        /// <summary>
        /// Returns the model's trace-resolve-table-row setting, or false without a model.
        /// </summary>
        public bool BeginAgentScope()
        {
            return model?.GetTraceResolveTableRow() ?? false;
        }

        public UpdateLock GetPrimaryLock()
        {
            return primaryLock;
        }

        /// <summary>
        /// Returns the model's step-level trace setting, or false without a model.
        /// </summary>
        public bool EndAgentScope()
        {
            return model?.GetUseStepLevelTrace() ?? false;
        }

        /// <summary>
        /// Returns the model's process-level trace setting, or false without a model.
        /// </summary>
        public bool GetModelAgentCount()
        {
            return model?.GetUseProcessLevelTrace() ?? false;
        }

        /// <summary>
        /// Stamps the message with the clock's d() value and passes it on to the overload that
        /// takes an explicit time.
        /// </summary>
        public void traceMethod(TokenRunSpace tokenRunSpace, ExperimentPhase phase, string message)
        {
            traceMethod(GetRunClock().d(), tokenRunSpace, phase, message);
        }

        /// <summary>
        /// The trace callbacks run first and the model's ReportTrace second, both synchronously on
        /// the calling thread.
        /// </summary>
        public void traceMethod(double time, TokenRunSpace tokenRunSpace, ExperimentPhase phase, string message)
        {
            if (traceHandlers != null)
            {
                traceHandlers.Invoke(time, tokenRunSpace, phase, message);
            }

            if (GetModelObject() != null)
            {
                GetModelObject().ReportTrace(time, tokenRunSpace, phase, message);
            }
        }

        /// <summary>
        /// Uses the clock's d() value as the warning time.
        /// </summary>
        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace tokenRunSpace, string heading, string content, string details)
        {
            runtimeWarningHandler(objectRunSpace, warning, GetRunClock().d(), tokenRunSpace, heading, content, details);
        }

        /// <summary>
        /// Raises nothing directly. It hands the clock's PostOrPause an action that calls
        /// RaiseWarning later with the captured arguments. The warning object is captured by
        /// reference, and RaiseWarning passes names to its A method, so callers should not reuse
        /// the object.
        /// </summary>
        public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace tokenRunSpace, string heading, string content, string details)
        {
            GetRunClock().PostOrPause(new Action(() =>
            {
                RaiseWarning(objectRunSpace, warning, time, tokenRunSpace, heading, content, details);
            }));
        }

        /// <summary>
        /// Filters and raises a posted warning. The walk goes from the object up through its parent
        /// run spaces and stops at the root. At each level it passes the previous level's instance
        /// name to warning.A and stops silently if this level's definition disables the warning.
        /// After the suppression check and the same-time check, it calls the handlers and then the
        /// model.
        /// </summary>
        void RaiseWarning(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace tokenRunSpace, string heading, string content, string details)
        {
            AttachedObjectType definition = null;

            // The cast to ElementRunSpace is needed for IsRoot. definition is left holding the
            // highest non-root level visited, which is the one handed to the model's AddItem
            // below.
            for (var runSpace = objectRunSpace; runSpace != null && !((ElementRunSpace)runSpace).IsRoot(); runSpace = runSpace.ParentObjectRunSpace2)
            {
                if (definition != null)
                {
                    warning.A(definition.InstanceName);
                }

                definition = runSpace.Definition as AttachedObjectType;

                if (definition?.HasRuntimeWarning(warning) == true)
                {
                    return;
                }
            }

            if (IsWarningSuppressed(warning))
            {
                return;
            }

            // The same-time check compares against the clock's d() value at raise time, not
            // against the time argument. At a value already seen, a warning that reportedWarnings
            // contains by its equality is dropped; a new value clears the list first.
            if (lastWarningTime == GetRunClock().d())
            {
                if (reportedWarnings.Contains(warning))
                {
                    return;
                }
            }
            else
            {
                lastWarningTime = GetRunClock().d();
                reportedWarnings.Clear();
            }

            // A clone is stored, so later calls that pass names to the original warning's A do not
            // change the stored entry.
            reportedWarnings.Add(warning.Clone() as RuntimeWarning);

            WarningEventArgs args = new WarningEventArgs(time, tokenRunSpace, heading, content, details, warning);

            // The run's own handlers see the warning before the model does.
            if (warningHandlers != null)
            {
                warningHandlers(this, args);
            }

            if (GetModelObject() != null)
            {
                // When the model's BE() level is ReportAsRuntimeError, the warning becomes a
                // runtime error with content as its message. Otherwise the model's RaiseCompleted
                // receives the arguments, and if a handler marked them handled, the model records
                // the warning with the definition found above.
                if (GetModelObject().BE() == WarningNotificationLevel.ReportAsRuntimeError)
                {
                    runtimeErrorHandler(time, (IRunSpaceContext)objectRunSpace, (ObjectInstance)null, (PropertyInstance)null, content, (ElementRunSpace)null);
                }
                else
                {
                    GetModelObject().RaiseCompleted(this, args);

                    if (args.GetHandled())
                    {
                        GetModelObject().AddItem(warning, definition);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the error with the clock's d() value and passes it on to the overload that takes
        /// an explicit time.
        /// </summary>
        public void runtimeErrorHandler(IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            runtimeErrorHandler(GetRunClock().d(), context, instance, property, message, foreignElementRunSpace);
        }

        /// <summary>
        /// Reports a runtime error in two stages: an immediate throw when errorLock.A() is true, or
        /// a trace of the cleaned message for token contexts, followed by a posted RaiseError. The
        /// posted action still carries the original, uncleaned message.
        /// </summary>
        public void runtimeErrorHandler(double time, IRunSpaceContext runSpaceContext, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            string cleanedMessage = message;
            // Removes every stretch between a pair of __INSTRUCTION_FAILURE_INDICATOR__ markers,
            // including the markers. The pattern is lazy and matches across lines, so "a" marker
            // "x" marker "b" becomes "ab". A match running past two seconds throws
            // RegexMatchTimeoutException.
            if (message.Contains("__INSTRUCTION_FAILURE_INDICATOR__"))
            {
                cleanedMessage = System.Text.RegularExpressions.Regex.Replace(cleanedMessage, "__INSTRUCTION_FAILURE_INDICATOR__[\\s\\S]*?__INSTRUCTION_FAILURE_INDICATOR__", "", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds(2));
            }

            // While errorLock.A() is true, the cleaned message is thrown at once and nothing is
            // posted.
            if (errorLock.A())
            {
                throw new GalteZa.DorvetecRuntimeException(cleanedMessage);
            }

            // Only token contexts get the trace lines, one per non-blank line of the cleaned
            // message, all stamped with the error's time.
            TokenRunSpace token = runSpaceContext as TokenRunSpace;
            if (token != null && GetModelObject() != null)
            {
                foreach (var line in cleanedMessage.Split('\n'))
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    GetModelObject().ReportTrace(time, token, ExperimentPhase.Member2, line);
                }
            }

            GetRunClock().PostOrPause(new Action(() =>
            {
                RaiseError(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
            }));
        }

        /// <summary>
        /// errorLock is checked again when the posted action runs, because the lock may have
        /// changed since posting. Then ExperimentContext is called and, after it, the model's Dtf.
        /// </summary>
        private void RaiseError(double time, IRunSpaceContext runSpaceContext, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
        {
            if (errorLock.A())
            {
                throw new GalteZa.DorvetecRuntimeException(message);
            }

            if (ExperimentContext != null)
            {
                ExperimentContext(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
            }

            if (GetModelObject() != null)
            {
                GetModelObject().Dtf(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
            }
        }

        /// <summary>
        /// Returns the scope from errorLock.b(); BeginUpdateScope is an alias of this method.
        /// </summary>
        public UpdateLock.UpdateScope AcquireErrorLock()
        {
            return errorLock.b();
        }

        public UpdateLock GetSecondaryLock()
        {
            return secondaryLock;
        }

        public int GetExecutionNumber()
        {
            return executionNumber;
        }

        public ExperimentRunner.RunMode GetRunMode()
        {
            return runMode;
        }

        public Dictionary<string, object> GetRunProperties()
        {
            return runProperties;
        }

        public void SetRunProperties(Dictionary<string, object> properties)
        {
            runProperties = properties;
        }

        /// <summary>
        /// The model's name comes first, then the replication info's project name, then null.
        /// </summary>
        public string GetProjectName()
        {
            if (GetModelObject() != null && GetModelObject().Model != null)
            {
                return GetModelObject().Model.Name;
            }

            if (replicationInfo != null)
            {
                return replicationInfo.ProjectName;
            }

            return null;
        }

        /// <summary>
        /// With a model, any exception while reading its path, including a null Model, gives null;
        /// the replication info's folder is used only when there is no model.
        /// </summary>
        public string GetProjectFolder()
        {
            string folder;

            if (GetModelObject() != null)
            {
                try
                {
                    folder = Path.GetDirectoryName(GetModelObject().Model.HWl);
                }
                catch
                {
                    folder = null;
                }
            }
            else
            {
                if (replicationInfo != null)
                {
                    return replicationInfo.ProjectFolder;
                }

                return null;
            }

            return folder;
        }

        /// <summary>
        /// The model's Name comes first, then the replication info's model name, then null.
        /// </summary>
        public string GetModelName()
        {
            if (GetModelObject() != null)
            {
                return GetModelObject().Name;
            }

            if (replicationInfo != null)
            {
                return replicationInfo.ModelName;
            }

            return null;
        }

        /// <summary>
        /// Experiment-only values: without replication info the getters from here to
        /// GetConfidenceLevel return null, 0 or the enum default, and GetReplicationIndex falls
        /// back to the model.
        /// </summary>
        public string GetExperimentName()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ExperimentName;
            }

            return null;
        }

        public double GetWarmUpPeriod()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.WarmUpPeriod;
            }

            return 0;
        }

        public string GetScenarioName()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ScenarioName;
            }

            return null;
        }

        /// <summary>
        /// Without replication info this reads the model's SpecificReplicationNumber, so a run with
        /// neither replication info nor a model cannot answer.
        /// </summary>
        public int GetReplicationIndex()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ReplicationNumber;
            }

            if (GetRunMode() == ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData)
            {
                return GetModelObject().GetSettings().SpecificReplicationNumber;
            }

            return GetModelObject().GetSettings().SpecificReplicationNumber;
        }

        /// <summary>
        /// Outside an experiment the model's own run mode, not this run's mode, decides between the
        /// planning run id and the interactive run id.
        /// </summary>
        public Guid GetResultSetId()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ResultSetId;
            }

            if (GetModelObject().GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode || GetModelObject().GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
            {
                return GetModelObject().GetPlanningRunId();
            }

            return GetModelObject().GetInteractiveRunId();
        }

        /// <summary>
        /// The timestamp follows the same choice as GetResultSetId: replication info first, then
        /// the planning start or the interactive start by the model's run mode.
        /// </summary>
        public DateTime GetResultSetTimestamp()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ResultSetTimeStampUtc;
            }

            if (GetModelObject().GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode || GetModelObject().GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
            {
                return GetModelObject().GetPlanningStart();
            }

            return GetModelObject().GetInteractiveStart();
        }

        public int GetReplicationsRequired()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ReplicationsRequired;
            }

            return 0;
        }

        public StatisticConfidenceIntervalType GetConfidenceLevel()
        {
            if (replicationInfo != null)
            {
                return replicationInfo.ConfidenceLevel;
            }

            return default(StatisticConfidenceIntervalType);
        }

        /// <summary>
        /// Unlike most getters here, this one prefers the model's setting over the replication
        /// info, and it defaults to 1.0 hour.
        /// </summary>
        public double GetUpdateIntervalHours()
        {
            if (GetModelObject() != null)
            {
                return GetModelObject().GetSettings().GetUpdateIntervalHours();
            }

            if (replicationInfo != null)
            {
                return replicationInfo.UpdateIntervalHours;
            }

            return 1.0;
        }

        /// <summary>
        /// The offset applies only when the model settings' q() is true and a model exists;
        /// otherwise it is 0.
        /// </summary>
        public double GetStatisticsOffset()
        {
            if (GetModelSettings().q() && GetModelObject() != null)
            {
                return GetModelObject().GetSettings().GetValueE();
            }

            return 0;
        }

        /// <summary>
        /// Reads the model settings' BE(), not the model object's BE() level that RaiseWarning
        /// consults.
        /// </summary>
        public bool ReportsWarningsAsErrors()
        {
            return GetModelSettings().BE();
        }

        public bool GetIsSuspended()
        {
            return isSuspended;
        }

        public void SetIsSuspended(bool suspended)
        {
            isSuspended = suspended;
        }

        #region Run space stack

        /// <summary>
        /// Push a run space onto the stack.
        /// </summary>
        /// <param name="tokenRunSpace">The token that executes the process.</param>
        /// <param name="process">The process to push.</param>
        /// <param name="resumingFromStep">The step to resume from, if any.</param>
        internal void PushStep(TokenRunSpace tokenRunSpace, ProcessFlow process, StepBase resumingFromStep = null)
        {
            stepStack[stepDepth] = process;
            // The resume slot holds the given step's instance id or, when no step is given, the id
            // of the process's primary exit step.
            stepResumeStack[stepDepth] = (resumingFromStep != null) ? resumingFromStep.InstanceId : process.PrimaryExitStep.InstanceId;
            stepDepth++;

            // The check comes after the push, so the frame stays on the stack even when the depth
            // is reported. The message lists the hierarchical names of at most ten entries that
            // SequenceHelper.a yields for the occupied slots.
            if (stepDepth >= MaxStepDepth)
            {
                var stack = SequenceHelper.a(stepStack, stepDepth - 1).Take(10);

                ErrorReporter.Report((IRunSpaceContext)tokenRunSpace, string.Format(ResourceStrings.Mb(), string.Join(Environment.NewLine, stack.Select(entry => entry.HierarchicalName))));
            }
        }

        /// <summary>
        /// The length of the run space stack.
        /// </summary>
        internal int GetStepDepth()
        {
            return stepDepth;
        }

        /// <summary>
        /// Clears the top slots so that the arrays do not keep the process alive. currentStepResume
        /// is updated only while frames remain, so popping the last frame leaves its previous
        /// value. A pop at depth 0 makes the index -1 and the store throws.
        /// </summary>
        internal void PopStep()
        {
            stepDepth--;
            stepStack[stepDepth] = null;
            stepResumeStack[stepDepth] = 0;
            if (stepDepth > 0)
            {
                currentStepResume = stepResumeStack[stepDepth - 1];
            }
        }

        /// <summary>
        /// A depth value that callers store and read back; nothing in this class sets or checks it.
        /// </summary>
        public int GetReportedDepth()
        {
            return reportedDepth;
        }

        public void SetReportedDepth(int depth)
        {
            reportedDepth = depth;
        }

        /// <summary>
        /// Updates the stack frame to the specified step cursor.
        /// </summary>
        /// <param name="stepCursor">The step cursor.</param>
        public void SetCurrentStepFrame(int stepCursor)
        {
            // Needs at least one frame on the stack; at depth 0 the index is -1 and the store
            // throws IndexOutOfRangeException.
            stepResumeStack[stepDepth - 1] = stepCursor;
            currentStepResume = stepCursor;
        }

        /// <summary>
        /// The cursor for the last run space that is on the stack.
        /// </summary>
        public int GetCurrentStepResume()
        {
            if (stepDepth > 0)
            {
                return stepResumeStack[stepDepth - 1];
            }
            else
            {
                return currentStepResume;
            }
        }
        #endregion

        public int GetActiveRuleCount()
        {
            return activeRuleCount;
        }

        public void SetActiveRuleCount(int count)
        {
            activeRuleCount = count;
        }

        /// <summary>
        /// For example, a base of 20 and a setting of 50 give 50, while a setting of 5 gives 20.
        /// </summary>
        public int GetMaxExpressionStack()
        {
            return Math.Max(BaseExpressionStack, maxExpressionStackSize);
        }

        /// <summary>
        /// Allocates a new expression evaluation stack.
        /// </summary>
        /// <param name="length">The number of values required in the stack.</param>
        /// <param name="tokenRunSpace">The run space to use when checking the stack depth</param>
        /// <param name="objectRunSpace">The object run space to use when checking the stack depth</param>
        /// <param name="reporter">Receives the error when the stack is too deep.</param>
        /// <returns>The expression evaluation stack.</returns>
        internal ExpressionValue[] AcquireExpressionStack(int length, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, IRuleReporter reporter)
        {
            // The check runs before the push and uses >, so the depth can pass the limit by one
            // before it is reported. The allocation below goes ahead once ReportError returns.
            if (expressionStackDepth > GetMaxExpressionStack())
            {
                reporter.ReportError(ResourceStrings.kx(), tokenRunSpace, objectRunSpace, null);
            }

            // Arrays are reused per depth and replaced only when too short, so the array returned
            // may be longer than length and may still hold values from its last use.
            if (expressionStacks.Count <= expressionStackDepth)
            {
                expressionStacks.Add(new ExpressionValue[length]);
            }
            else
            {
                if (expressionStacks[expressionStackDepth].Length < length)
                {
                    expressionStacks[expressionStackDepth] = new ExpressionValue[length];
                }
            }

            expressionStackDepth++;

            return expressionStacks[expressionStackDepth - 1];
        }

        /// <summary>
        /// Releases an expression evaluation stack.
        /// </summary>
        /// <param name="stack">The stack to release.</param>
        internal void ReleaseExpressionStack(ExpressionValue[] stack)
        {
            // The array argument is not checked; only the depth drops, so releases must mirror
            // acquisitions in reverse order. One release too many throws after the depth has
            // already gone negative.
            expressionStackDepth--;

            if (expressionStackDepth < 0)
            {
                throw new GalteZa.DorvetecRuntimeException("ReleaseExpressionEvaluationStack called at bad time.");
            }
        }

        /// <summary>
        /// Gets a double[].
        /// </summary>
        /// <param name="minimumLength">The minimum length of the array.</param>
        internal double[] RentDoubleArray(int minimumLength)
        {
            // The length is rounded up to a power of two: for 5, the log is about 2.32, the
            // ceiling is 3 and the length is 8. An input of 1 gives 1, and 0 gives a zero-length
            // array, because Pow(2, -Infinity) is 0. Pooled arrays are returned uncleared.
            int length = (int)Math.Pow(2, Math.Ceiling(Math.Log(minimumLength, 2)));
            Stack<double[]> pooled = null;

            if (doubleArrayPool.TryGetValue(length, out pooled) && pooled.Count > 0)
            {
                return pooled.Pop();
            }

            return new double[length];
        }

        /// <summary>
        /// Releases a double[].
        /// </summary>
        /// <param name="array">The array to release.</param>
        internal void ReturnDoubleArray(double[] array)
        {
            if (array == null)
            {
                return;
            }

            Stack<double[]> pooled = null;
            if (doubleArrayPool.TryGetValue(array.Length, out pooled) == false)
            {
                pooled = new Stack<double[]>();
                doubleArrayPool[array.Length] = pooled;
            }
            pooled.Push(array);
        }

        internal NodeSearchStatePool GetNodeSearchStatePool()
        {
            return nodeSearchStatePool;
        }

        internal HeapEntryPool GetHeapEntryPool()
        {
            return heapEntryPool;
        }

        /// <summary>
        /// Gets an ExpressionValue[].
        /// </summary>
        /// <param name="length">The length of the array.</param>
        public ExpressionValue[] RentExpressionArray(int length)
        {
            Stack<ExpressionValue[]> pooled;

            if (expressionArrayPool.TryGetValue(length, out pooled) && pooled.Count > 0)
            {
                return pooled.Pop();
            }

            return new ExpressionValue[length];
        }

        /// <summary>
        /// Releases an ExpressionValue[].
        /// </summary>
        /// <param name="array">The array to release.</param>
        public void ReturnExpressionArray(ExpressionValue[] array)
        {
            int length = array.Length;

            Stack<ExpressionValue[]> pooled;
            if (expressionArrayPool.TryGetValue(length, out pooled) == false)
            {
                pooled = new Stack<ExpressionValue[]>();
                expressionArrayPool[length] = pooled;
            }
            pooled.Push(array);
        }

        /// <summary>
        /// Made on first request and kept for the run.
        /// </summary>
        public HitCounter GetHitCounter()
        {
            if (hitCounter == null)
            {
                hitCounter = new HitCounter();
            }

            return hitCounter;
        }

        public RunPhase GetCurrentPhase()
        {
            return currentPhase;
        }

        public void SetCurrentPhase(RunPhase phase)
        {
            currentPhase = phase;
        }

        /// <summary>
        /// While a batch scope is open the token goes to the deferred list, otherwise to the ready
        /// list. Returns false when the token is already in the list it would join; the other list
        /// is not checked. Contains is a linear scan.
        /// </summary>
        public bool TrackPendingToken(TokenRunSpace token)
        {
            if (IsBatchScopeActive())
            {
                if (deferredTokens.Contains(token))
                {
                    return false;
                }

                deferredTokens.Add(token);
            }
            else
            {
                if (readyTokens.Contains(token))
                {
                    return false;
                }

                readyTokens.Add(token);
            }

            return true;
        }

        /// <summary>
        /// Takes tokens in first-in, first-out order from the front of the list and returns null
        /// when none are ready. RemoveAt(0) shifts the rest of the list.
        /// </summary>
        public TokenRunSpace DequeueReadyToken()
        {
            TokenRunSpace token = null;

            if (readyTokens.Count > 0)
            {
                token = readyTokens[0];
                readyTokens.RemoveAt(0);
            }

            return token;
        }

        internal bool IsBatchScopeActive()
        {
            return batchScopeDepth > 0;
        }

        /// <summary>
        /// Each scope raises the depth. Dispose moves the deferred tokens ahead of the ready ones
        /// even while an outer scope is still open, so disposing an inner scope already releases
        /// them. Disposing the same scope twice lowers the depth twice.
        /// </summary>
        private class BatchScope : IDisposable
        {
            private SimulationRun owner;

            public BatchScope(SimulationRun run)
            {
                owner = run;
                owner.batchScopeDepth++;
            }

            public void Dispose()
            {
                // Deferred tokens keep their order and go ahead of the tokens already ready: ready
                // [r1] with deferred [d1, d2] becomes [d1, d2, r1].
                owner.readyTokens.InsertRange(0, owner.deferredTokens);
                owner.deferredTokens.Clear();
                owner.batchScopeDepth--;
            }
        }

        /// <summary>
        /// The caller must dispose the returned scope, usually with using; until then, tokens that
        /// become ready are held back.
        /// </summary>
        public IDisposable BeginBatchScope()
        {
            return new BatchScope(this);
        }

        /// <summary>
        /// Holds back the run's token execution while the model is changed in bulk: tokens that
        /// become ready meanwhile are deferred and go first once the scope ends (a batch scope).
        /// </summary>
        public IDisposable SuspendExecution() => BeginBatchScope();

        /// <summary>
        /// Creates a hit state with default values on first lookup and returns the same object
        /// afterward, so the caller's changes persist between hits.
        /// </summary>
        internal BreakpointHitState GetKeyedCounter(Breakpoint breakpoint)
        {
            BreakpointHitState hitState = null;
            if (!keyedCounters.TryGetValue(breakpoint, out hitState))
            {
                hitState = new BreakpointHitState();
                keyedCounters[breakpoint] = hitState;
            }
            return hitState;
        }

        /// <summary>
        /// Without a model the value comes back unchanged. With a model, each of the twelve listed
        /// unit types goes through its own settings conversion, and every other type passes through
        /// unchanged.
        /// </summary>
        public double ConvertUnits(double value, UnitType unitType)
        {
            if (GetModelObject() != null)
            {
                switch (unitType)
                {
                    case UnitType.Time:
                        return GetModelObject().GetSettings().B(value);
                    case UnitType.TravelAcceleration:
                        return GetModelObject().GetSettings().b(value);
                    case UnitType.Length:
                        return GetModelObject().GetSettings().C(value);
                    case UnitType.TravelRate:
                        return GetModelObject().GetSettings().c(value);
                    case UnitType.Currency:
                        return GetModelObject().GetSettings().D(value);
                    case UnitType.CurrencyPerTimeUnit:
                        return GetModelObject().GetSettings().d(value);
                    case UnitType.Area:
                        return GetModelObject().GetSettings().E(value);
                    case UnitType.AreaRate:
                        return GetModelObject().GetSettings().e(value);
                    case UnitType.Volume:
                        return GetModelObject().GetSettings().F(value);
                    case UnitType.VolumeFlowRate:
                        return GetModelObject().GetSettings().f(value);
                    case UnitType.Weight:
                        return GetModelObject().GetSettings().G(value);
                    case UnitType.WeightFlowRate:
                        return GetModelObject().GetSettings().g(value);
                    default:
                        return value;
                }
            }

            return value;
        }

        /// <summary>
        /// With a model, the labels come from the model settings. Without one, the label is built
        /// by UnitConverter.A from fixed indices, with CurrencyConverter.coT for currency, and the
        /// rate types nest a second UnitConverter.A call. Unlisted types give an empty string.
        /// </summary>
        public string GetUnitLabel(UnitType unitType)
        {
            if (GetModelObject() != null)
            {
                switch (unitType)
                {
                    case UnitType.Time:
                        return GetModelObject().GetSettings().GetStatusTimeUnits();
                    case UnitType.TravelAcceleration:
                        return GetModelObject().GetSettings().Q();
                    case UnitType.Length:
                        return GetModelObject().GetSettings().GetStatusLengthUnits();
                    case UnitType.TravelRate:
                        return GetModelObject().GetSettings().GetStatusRateUnits();
                    case UnitType.Currency:
                        return GetModelObject().GetSettings().r();
                    case UnitType.CurrencyPerTimeUnit:
                        return GetModelObject().GetSettings().S();
                    case UnitType.Area:
                        return GetModelObject().GetSettings().GetStatusAreaUnits();
                    case UnitType.AreaRate:
                        return GetModelObject().GetSettings().GetStatusAreaFlowRateUnits();
                    case UnitType.Volume:
                        return GetModelObject().GetSettings().GetStatusVolumeUnits();
                    case UnitType.VolumeFlowRate:
                        return GetModelObject().GetSettings().GetStatusVolumeFlowRateUnits();
                    case UnitType.Weight:
                        return GetModelObject().GetSettings().GetStatusMassUnits();
                    case UnitType.WeightFlowRate:
                        return GetModelObject().GetSettings().GetStatusMassFlowRateUnits();
                    default:
                        return string.Empty;
                }
            }

            switch (unitType)
            {
                case UnitType.Time:
                    return UnitConverter.A(UnitType.Time, 0);
                case UnitType.TravelAcceleration:
                    return UnitConverter.A(UnitType.TravelAcceleration, UnitConverter.A(0, 0));
                case UnitType.Length:
                    return UnitConverter.A(UnitType.Length, 0);
                case UnitType.TravelRate:
                    return UnitConverter.A(UnitType.TravelRate, UnitConverter.A(0, 0));
                case UnitType.Currency:
                    return UnitConverter.A(UnitType.Currency, CurrencyConverter.coT);
                case UnitType.CurrencyPerTimeUnit:
                    return UnitConverter.A(UnitType.CurrencyPerTimeUnit, UnitConverter.A(CurrencyConverter.coT, 0));
                case UnitType.Area:
                    return UnitConverter.A(UnitType.Area, 0);
                case UnitType.AreaRate:
                    return UnitConverter.A(UnitType.AreaRate, UnitConverter.A(0, 0));
                case UnitType.Volume:
                    return UnitConverter.A(UnitType.Volume, 0);
                case UnitType.VolumeFlowRate:
                    return UnitConverter.A(UnitType.VolumeFlowRate, UnitConverter.A(0, 0));
                case UnitType.Weight:
                    return UnitConverter.A(UnitType.Weight, 0);
                case UnitType.WeightFlowRate:
                    return UnitConverter.A(UnitType.WeightFlowRate, UnitConverter.A(0, 0));
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The getters from here to IsStockConstraintDemand only read flags fixed in the
        /// constructor. The private setters among them are called only from the constructor.
        /// </summary>
        public bool IsNaNToZeroEnabled()
        {
            return nanToZeroEnabled;
        }

        public bool IsUnitConversionSkipped()
        {
            return unitConversionSkipped;
        }

        public bool IsForeignCastAssociationEnabled()
        {
            return foreignCastAssociationEnabled;
        }

        public bool IsInfinityLinkWeightAllowed()
        {
            return infinityLinkWeightAllowed;
        }

        public bool IsInputNodeAssumptionEnabled()
        {
            return inputNodeAssumptionEnabled;
        }

        public bool IsShortCircuitIgnored()
        {
            return shortCircuitIgnored;
        }

        public bool IsPrimaryForeignKeyIgnored()
        {
            return primaryForeignKeyIgnored;
        }

        public bool IsIndexRangeErrorThrown()
        {
            return indexRangeErrorThrown;
        }

        /// <summary>
        /// True when the run setup enabled optimized steps or the static override is on for the
        /// whole process.
        /// </summary>
        public bool IsPerformanceOptimized()
        {
            return performanceOptimized || OptimizedStepsOverride;
        }

        public string GetDefaultListStateClassificationItem()
        {
            return defaultListStateClassificationItem;
        }

        public bool IsMonitorTriggeringPrevented()
        {
            return monitorTriggeringPrevented;
        }

        public bool IsHarvestUnionEnabled()
        {
            return harvestUnionEnabled;
        }

        public bool IsDynamicSelectionAssociated()
        {
            return dynamicSelectionAssociated;
        }

        public bool IsJobStepSetOnSequence()
        {
            return jobStepSetOnSequence;
        }

        public bool IsConsistentTableSearch()
        {
            return consistentTableSearch;
        }

        public bool IsScheduleTableReferenceIgnored()
        {
            return scheduleTableReferenceIgnored;
        }

        public bool IsContextObjectIncluded()
        {
            return contextObjectIncluded;
        }

        public bool IsFirstEligibleAllocation()
        {
            return firstEligibleAllocation;
        }

        public bool IsTableStateRowIgnored()
        {
            return tableStateRowIgnored;
        }

        public bool IsDestinationClearedBeforeRoute()
        {
            return destinationClearedBeforeRoute;
        }

        public bool IsExecutingTokenUsed()
        {
            return executingTokenUsed;
        }

        public bool IsStationSpaceAllRedirects()
        {
            return stationSpaceAllRedirects;
        }

        public bool IsRouteQueueBypassAllowed()
        {
            return routeQueueBypassAllowed;
        }

        public bool IsRouteRequestProcessRun()
        {
            return routeRequestProcessRun;
        }

        public bool IsCapacityAllocatedProcessRun()
        {
            return capacityAllocatedProcessRun;
        }

        public bool IsCapacityReleasedProcessRun()
        {
            return capacityReleasedProcessRun;
        }

        public bool IsLateAllocationScheduled()
        {
            return lateAllocationScheduled;
        }

        public bool IsSuspensionFilterApplied()
        {
            return suspensionFilterApplied;
        }

        public bool IsRoutingGroupContext()
        {
            return routingGroupContext;
        }

        public bool IsLateBatchingScheduled()
        {
            return lateBatchingScheduled;
        }

        public bool IsUnrelatedRowExcluded()
        {
            return unrelatedRowExcluded;
        }

        public bool IsMaterialCostReported()
        {
            return materialCostReported;
        }

        public bool IsImmediateConsumeTried()
        {
            return immediateConsumeTried;
        }

        public bool IsImmediateAllocateTried()
        {
            return immediateAllocateTried;
        }

        public bool IsUnitTypeEvaluation()
        {
            return unitTypeEvaluation;
        }

        public bool IsFullBatchCheckAlways()
        {
            return fullBatchCheckAlways;
        }

        public bool IsSeizeGoalAlwaysUsed()
        {
            return seizeGoalAlwaysUsed;
        }

        public bool IsTimerCountAdjusted()
        {
            return timerCountAdjusted;
        }

        public bool IsZeroVolumeDestroyed()
        {
            return zeroVolumeDestroyed;
        }

        public bool IsPastRowIndexingAllowed()
        {
            return pastRowIndexingAllowed;
        }

        public bool IsAssociatedObjectSearched()
        {
            return associatedObjectSearched;
        }

        public bool IsCopySearchTableRef()
        {
            return copySearchTableRef;
        }

        public bool IsSeizedCompatibilityMode()
        {
            return seizedCompatibilityMode;
        }

        void SetSeizedCompatibilityMode(bool value)
        {
            seizedCompatibilityMode = value;
        }

        public bool IsReleasedCompatibilityMode()
        {
            return releasedCompatibilityMode;
        }

        void SetReleasedCompatibilityMode(bool value)
        {
            releasedCompatibilityMode = value;
        }

        public bool IsMoveRequestAutoCancelled()
        {
            return moveRequestAutoCancelled;
        }

        void SetMoveRequestAutoCancelled(bool value)
        {
            moveRequestAutoCancelled = value;
        }

        public bool IsExplicitCopySearchStep()
        {
            return explicitCopySearchStep;
        }

        void SetExplicitCopySearchStep(bool value)
        {
            explicitCopySearchStep = value;
        }

        public bool IsSpecificRunSpaceChecked()
        {
            return specificRunSpaceChecked;
        }

        void SetSpecificRunSpaceChecked(bool value)
        {
            specificRunSpaceChecked = value;
        }

        public bool IsChildStationEntityExcluded()
        {
            return childStationEntityExcluded;
        }

        void SetChildStationEntityExcluded(bool value)
        {
            childStationEntityExcluded = value;
        }

        public bool IsMinimalRouteChecking()
        {
            return minimalRouteChecking;
        }

        void SetMinimalRouteChecking(bool value)
        {
            minimalRouteChecking = value;
        }

        public bool IsChangeoverResourceAllowed()
        {
            return changeoverResourceAllowed;
        }

        void SetChangeoverResourceAllowed(bool value)
        {
            changeoverResourceAllowed = value;
        }

        public bool IsBestForeignKeySearched()
        {
            return bestForeignKeySearched;
        }

        void SetBestForeignKeySearched(bool value)
        {
            bestForeignKeySearched = value;
        }

        public bool IsTokenRowReferenceAllowed()
        {
            return tokenRowReferenceAllowed;
        }

        void SetTokenRowReferenceAllowed(bool value)
        {
            tokenRowReferenceAllowed = value;
        }

        public bool IsConstraintQueueCheckScheduled()
        {
            return constraintQueueCheckScheduled;
        }

        void SetConstraintQueueCheckScheduled(bool value)
        {
            constraintQueueCheckScheduled = value;
        }

        public bool IsStateVariableRecorded()
        {
            return stateVariableRecorded;
        }

        void SetStateVariableRecorded(bool value)
        {
            stateVariableRecorded = value;
        }

        public bool IsStaticAgentIncluded()
        {
            return staticAgentIncluded;
        }

        void SetStaticAgentIncluded(bool value)
        {
            staticAgentIncluded = value;
        }

        public bool IsCrossNodeComparisonAllowed()
        {
            return crossNodeComparisonAllowed;
        }

        void SetCrossNodeComparisonAllowed(bool value)
        {
            crossNodeComparisonAllowed = value;
        }

        public bool IsPropertyParentUsed()
        {
            return propertyParentUsed;
        }

        void SetPropertyParentUsed(bool value)
        {
            propertyParentUsed = value;
        }

        public bool IsSequenceErrorThrown()
        {
            return sequenceErrorThrown;
        }

        void SetSequenceErrorThrown(bool value)
        {
            sequenceErrorThrown = value;
        }

        public bool IsProcessElementReferenced()
        {
            return processElementReferenced;
        }

        void SetProcessElementReferenced(bool value)
        {
            processElementReferenced = value;
        }

        public bool IsParentTokenConsidered()
        {
            return parentTokenConsidered;
        }

        void SetParentTokenConsidered(bool value)
        {
            parentTokenConsidered = value;
        }

        public bool IsTimeIndexedZeroOne()
        {
            return timeIndexedZeroOne;
        }

        void SetTimeIndexedZeroOne(bool value)
        {
            timeIndexedZeroOne = value;
        }

        public bool IsExplicitRowSelectionAllowed()
        {
            return explicitRowSelectionAllowed;
        }

        void SetExplicitRowSelectionAllowed(bool value)
        {
            explicitRowSelectionAllowed = value;
        }

        public bool IsTokenTallyLogged()
        {
            return tokenTallyLogged;
        }

        void SetTokenTallyLogged(bool value)
        {
            tokenTallyLogged = value;
        }

        public bool IsTallyStatisticLogged()
        {
            return tallyStatisticLogged;
        }

        void SetTallyStatisticLogged(bool value)
        {
            tallyStatisticLogged = value;
        }

        public bool IsMaterialUsageLogged()
        {
            return materialUsageLogged;
        }

        void SetMaterialUsageLogged(bool value)
        {
            materialUsageLogged = value;
        }

        public bool IsNetworkPathChecked()
        {
            return networkPathChecked;
        }

        void SetNetworkPathChecked(bool value)
        {
            networkPathChecked = value;
        }

        public bool IsTableRowReferenceScoped()
        {
            return tableRowReferenceScoped;
        }

        void SetTableRowReferenceScoped(bool value)
        {
            tableRowReferenceScoped = value;
        }

        public bool IsRowRemovalClearsReference()
        {
            return rowRemovalClearsReference;
        }

        void SetRowRemovalClearsReference(bool value)
        {
            rowRemovalClearsReference = value;
        }

        public bool IsDoubleStorageUsed()
        {
            return doubleStorageUsed;
        }

        void SetDoubleStorageUsed(bool value)
        {
            doubleStorageUsed = value;
        }

        public bool IsStockQuantCreated()
        {
            return stockQuantCreated;
        }

        void SetStockQuantCreated(bool value)
        {
            stockQuantCreated = value;
        }

        public bool IsStockConstraintDemand()
        {
            return stockConstraintDemand;
        }

        void SetStockConstraintDemand(bool value)
        {
            stockConstraintDemand = value;
        }

        /// <summary>
        /// Whether a material allocation line that allows no partial allocation tries all its
        /// groups after one fails (full scan) and undoes the allocated ones only at the end
        /// (deferred rollback); a line stops at the first failure unless both are on.
        /// </summary>
        public bool IsFullScanEnabled()
        {
            return fullScanEnabled;
        }

        public bool IsDeferredRollbackEnabled()
        {
            return deferredRollbackEnabled;
        }

        public PerformanceMonitor GetProfileTimer()
        {
            return profileTimer;
        }

        /// <summary>
        /// True once the seize lookup exists, whether it was built from the model's entity layers
        /// or by a run-time AddSeizeRule.
        /// </summary>
        public bool HasChangeoverContext()
        {
            return seizeRuleLookup != null;
        }

        /// <summary>
        /// The first call builds the lookup from the source model's entity layers, so a rule added
        /// at run time joins the model's rules rather than replacing them.
        /// </summary>
        private DependencyLookup GetSeizeRuleLookup()
        {
            if (seizeRuleLookup == null)
            {
                CreateSeizeRuleLookup(GetSourceModel());
            }

            return seizeRuleLookup;
        }

        private void CreateSeizeRuleLookup(ExperimentRunner source)
        {
            seizeRuleLookup = new DependencyLookup(source.GetEntityLayers());
        }

        /// <summary>
        /// Builds a dependency bound to the source model's facility model from the five values and
        /// indexes it in the seize lookup, creating the lookup if needed.
        /// </summary>
        public void AddSeizeRule(string resourceOrListName, string candidateEntity, string followsEntity, int priorUsageCount, string seizeLocation)
        {
            ResourceAllocationDependency dependency = new ResourceAllocationDependency(GetSourceModel().GetFacilityModel());
            dependency.ResourceOrListName = resourceOrListName;
            dependency.CandidateEntity = candidateEntity;
            dependency.FollowsEntity = followsEntity;
            dependency.PriorUsageCount = priorUsageCount;
            dependency.SeizeLocation = seizeLocation;
            GetSeizeRuleLookup().IndexDependency(dependency, true);
        }

        /// <summary>
        /// With no seize lookup every seize is allowed; otherwise the lookup decides.
        /// </summary>
        public bool CanSeize(string resourceOrListName, string candidateEntity, string followsEntity)
        {
            return seizeRuleLookup == null || seizeRuleLookup.IsSatisfied(resourceOrListName, candidateEntity, followsEntity);
        }

        /// <summary>
        /// The lookup is queried with the candidate's display name, the list name when the list is
        /// bound or else the resource's display name, and the location's hierarchical name or null.
        /// Without a lookup the result is CPc.
        /// </summary>
        public RuleTarget SelectSeizeOption(ObjectRunSpace candidate, ListReference2 list, ObjectRunSpace resource, ObjectRunSpace location)
        {
            if (seizeRuleLookup != null)
            {
                return seizeRuleLookup.GetLookupResult(((ElementRunSpace)candidate).GetHierarchicalDisplayName(), !list.IsUnbound() ? list.Name() : ((ElementRunSpace)resource).GetHierarchicalDisplayName(), location != null ? location.HierarchicalName : null);
            }
            return RuleTarget.CPc;
        }

        public bool HasNodeChangeoverContext()
        {
            return releaseRuleLookup != null;
        }

        /// <summary>
        /// The first call builds the lookup from the source model's entity lists, so a rule added
        /// at run time joins the model's release rules.
        /// </summary>
        private RequirementRuleLookup GetReleaseRuleLookup()
        {
            if (releaseRuleLookup == null)
            {
                CreateReleaseRuleLookup(GetSourceModel());
            }

            return releaseRuleLookup;
        }

        private void CreateReleaseRuleLookup(ExperimentRunner source)
        {
            releaseRuleLookup = new RequirementRuleLookup(source.GetEntityLists());
        }

        /// <summary>
        /// Adds a requirement that the candidate entity take the required resource from the
        /// resource list, at the seize location or, when the location is blank, anywhere.
        /// </summary>
        public void AddReleaseRule(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
        {
            ResourceListRequirement requirement = new ResourceListRequirement(GetSourceModel().GetFacilityModel());
            requirement.CandidateEntity = candidateEntity;
            requirement.ResourceListName = resourceListName;
            requirement.RequiredResource = requiredResource;
            requirement.SeizeLocation = seizeLocation;
            GetReleaseRuleLookup().AddRule(requirement);
        }

        /// <summary>
        /// Without a lookup every release is allowed. Example: after AddReleaseRule("E", "L", "R1",
        /// null), CanRelease("E", "L", "R2", "Loc") finds no rule at Loc, falls back to the
        /// location-free rule and returns false, while "R1" returns true.
        /// </summary>
        public bool CanRelease(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
        {
            return releaseRuleLookup == null || releaseRuleLookup.IsAllowed(candidateEntity, resourceListName, requiredResource, seizeLocation);
        }

        public bool HasRoutingContext()
        {
            return routeRuleLookup != null;
        }

        /// <summary>
        /// The first call builds the lookup from the source model's data tables, so a rule added at
        /// run time joins the model's routing rules.
        /// </summary>
        private RouteRuleLookup GetRouteRuleLookup()
        {
            if (routeRuleLookup == null)
            {
                CreateRouteRuleLookup(GetSourceModel());
            }

            return routeRuleLookup;
        }

        private void CreateRouteRuleLookup(ExperimentRunner source)
        {
            routeRuleLookup = new RouteRuleLookup(source.GetDataTables());
        }

        /// <summary>
        /// Adds a routing rule, passing true for fromRun. A blank list, candidate or followed
        /// entity makes RouteRuleLookup ignore the rule.
        /// </summary>
        public void AddRouteRule(string nodeListName, string candidateEntity, string followsEntity, int priorUsageCount, string routingGroup)
        {
            NodeListRoutingDependency rule = new NodeListRoutingDependency(GetSourceModel().GetFacilityModel());
            rule.NodeListName = nodeListName;
            rule.CandidateEntity = candidateEntity;
            rule.FollowsEntity = followsEntity;
            rule.PriorUsageCount = priorUsageCount;
            rule.RoutingGroup = routingGroup;
            GetRouteRuleLookup().AddRule(rule, true);
        }

        /// <summary>
        /// With no route lookup every route is allowed.
        /// </summary>
        public bool CanRoute(string nodeListName, string candidateEntity, string followsEntity)
        {
            return routeRuleLookup == null || routeRuleLookup.IsSatisfied(nodeListName, candidateEntity, followsEntity);
        }

        /// <summary>
        /// Records the route under the candidate's display name, the list name and the routing
        /// group's hierarchical name. routingGroup is dereferenced whenever a lookup exists.
        /// Without a lookup the result is Member0.
        /// </summary>
        public VisitPhase SelectRoute(ObjectRunSpace candidate, ListReference2 list, ElementRunSpace routingGroup)
        {
            if (routeRuleLookup != null)
            {
                return routeRuleLookup.RecordRoute(((ElementRunSpace)candidate).GetHierarchicalDisplayName(), list.Name(), routingGroup.HierarchicalName);
            }
            return VisitPhase.Member0;
        }

        public bool HasNodeRoutingContext()
        {
            return nodeRuleLookup != null;
        }

        /// <summary>
        /// The first call builds the lookup from the source model's report views, so a rule added
        /// at run time joins the model's node rules.
        /// </summary>
        private RequirementRuleLookup GetNodeRuleLookup()
        {
            if (nodeRuleLookup == null)
            {
                CreateNodeRuleLookup(GetSourceModel());
            }
            return nodeRuleLookup;
        }

        private void CreateNodeRuleLookup(ExperimentRunner source)
        {
            nodeRuleLookup = new RequirementRuleLookup(source.GetReportViews());
        }

        /// <summary>
        /// Adds a requirement that the candidate entity take the required node from the node list,
        /// within the routing group or, when the group is blank, anywhere.
        /// </summary>
        public void AddNodeRule(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
        {
            NodeListRequirement rule = new NodeListRequirement(GetSourceModel().GetFacilityModel());
            rule.CandidateEntity = candidateEntity;
            rule.NodeListName = nodeListName;
            rule.RequiredNode = requiredNode;
            rule.RoutingGroup = routingGroup;
            GetNodeRuleLookup().AddRule(rule);
        }

        /// <summary>
        /// With no node lookup every node is allowed; otherwise the location-specific rule is
        /// checked first, then the location-free one.
        /// </summary>
        public bool CanUseNode(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
        {
            return nodeRuleLookup == null || nodeRuleLookup.IsAllowed(candidateEntity, nodeListName, requiredNode, routingGroup);
        }

        public ContextPool GetContextPool()
        {
            return contextPool;
        }

        internal ArrayPool<TableReferenceTracker.PotentialRow> GetArrayPool()
        {
            return arrayPool;
        }

        /// <summary>
        /// The queue is created on first use, over the TokenWaitSet pool, and Drain is called on it
        /// once with a default ranking. Each call then takes a watcher for the token and condition,
        /// rents a queue item for it and enqueues it at the clock's d() value. A token submitted
        /// twice gets two entries.
        /// </summary>
        public void SubmitCandidate(TokenRunSpace token, ExpressionProperty condition)
        {
            if (candidateQueue == null)
            {
                candidateQueue = new LinkedQueue<ConditionWatcher>(TokenWaitSet);
                candidateQueue.Drain(default(QueueRanking));
            }

            ConditionWatcher watcher = GetConditionWatcherPool().Acquire(token, condition);
            QueueItem<ConditionWatcher> item = TokenWaitSet.Rent(watcher);
            candidateQueue.Enqueue(item, GetRunClock().d());
        }

        public void WaitForCondition(TokenRunSpace token, ExpressionProperty condition) => SubmitCandidate(token, condition);

        /// <summary>
        /// Removes the first entry whose watcher's context is the token, returns the item to the
        /// queue's pool and releases the watcher. It does nothing when the token is absent, but the
        /// queue must already exist: before any SubmitCandidate the field is null and Enumerate
        /// throws.
        /// </summary>
        public void RemoveCandidate(TokenRunSpace token)
        {
            QueueItem<ConditionWatcher> found = null;
            using (LinkedQueue<ConditionWatcher>.QueueEnumerator enumerator = candidateQueue.Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    QueueItem<ConditionWatcher> item = enumerator.Current;
                    if (item.E().Context == token)
                    {
                        found = item;
                        break;
                    }
                }
            }

            if (found != null)
            {
                ConditionWatcher watcher = found.E();
                candidateQueue.Remove(found);
                candidateQueue.Pool.Return(found);
                GetConditionWatcherPool().Release(watcher);
            }
        }

        /// <summary>
        /// A waiting token that completes (its condition watcher hears it end) leaves the queue of
        /// tokens waiting for a condition.
        /// </summary>
        public void RecheckCondition(TokenRunSpace token) => RemoveCandidate(token);

        /// <summary>
        /// Scans from the head in queue order and releases only the first token whose condition
        /// holds, then returns true. It returns false when no condition holds or there is no queue.
        /// With T1 false, T2 true and T3 true, only T2 leaves on this call, and T3 waits for a
        /// later one.
        /// </summary>
        public bool TryStartNextCandidate()
        {
            if (candidateQueue != null && candidateQueue.Count() > 0)
            {
                // Without a profiler the scope is null, and using skips disposal of a null scope.
                using (PerformanceMonitor.ProfilerScope? scope = GetProfileTimer()?.a("Scan Conditions", null))
                {
                    for (QueueItem<ConditionWatcher> item = candidateQueue.First(); item != null; item = item.g())
                    {
                        ConditionWatcher watcher = item.E();
                        if (watcher.IsConditionMet())
                        {
                            if (TraceFlag)
                            {
                                traceMethod(watcher.Context, ExperimentPhase.Member0, ResourceStrings.atI());
                            }

                            // The entry is removed and pooled before the token is passed to its
                            // host's PrimaryExit.A, and the method returns at once, so the loop
                            // never goes on from a removed item.
                            candidateQueue.Remove(item);
                            candidateQueue.Pool.Return(item);
                            watcher.Context.simulationHost.PrimaryExit.A(watcher.Context);
                            GetConditionWatcherPool().Release(watcher);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public ParameterItem GetRecorderFactory()
        {
            return recorderFactory;
        }

        public void SetRecorderFactory(ParameterItem factory)
        {
            recorderFactory = factory;
        }

        internal IProjection GetStatisticsLogger()
        {
            return statisticsLogger;
        }

        /// <summary>
        /// Private, and called only from the constructor with the run setup's coordinate system.
        /// </summary>
        private void SetProjection(IProjection projection)
        {
            statisticsLogger = projection;
        }

        public int GetEventDepth()
        {
            return eventDepth;
        }

        public void SetEventDepth(int depth)
        {
            eventDepth = depth;
        }

        internal Stack<PropertyInstance> GetStreamStack()
        {
            return streamStack;
        }

        /// <summary>
        /// The stock requirement being worked on, as set by callers; this class only stores it.
        /// </summary>
        internal App.Collections.StockRequirement CurrentStockRequirement
        {
            get
            {
                return currentStockRequirement;
            }
            set
            {
                currentStockRequirement = value;
            }
        }

        /// <summary>
        /// The members from here to SetNodeRuns forward to getters and checks above, so changing a
        /// target changes every alias that reads it. Several of them, such as
        /// IsExternalIsolatedExpression and UsesRunProjectRng, end up at TraceFlag.
        /// </summary>
        public RunSpacePool GetProxyPool() => GetRunSpacePool();

        internal AllocationGroupPool GetGroupPool() => GetAllocationGroupPool();

        public FencePool GetReferenceContext() => GetFencePool();

        public ItemPool GetItemPool() => GetModelRecord();

        public CalendarCore GetCalendar() => GetRunClock();

        public FencePool GetFenceFactory() => GetFencePool();

        public Steps.SeizeRequestPool GetSeizeRequestPool() => GetStationHelper();

        public ProcessingSegmentPool GetProcessingSegmentPool() => GetChangeoverManager();

        public PerformanceMonitor GetPerformanceMonitor() => GetProfileTimer();

        public ExperimentRunner GetModel() => GetModelObject();

        public ExperimentRunner.RunMode SupportsFacilityView() => GetRunMode();

        public UnitConversionsSet GetEntities() => GetUnitConversions();

        public bool IsExternalIsolatedExpression() => GetExpressionServices();

        public bool UsesRunProjectRng() => IsTracing();

        internal IProjection GetWorkSet() => GetStatisticsLogger();

        public TaskSequenceExecutionPool GetTaskSequenceExecutions() => GetTaskSequenceExecutionPool();

        /// <summary>
        /// Returns the error-lock scope; disposing it ends that scope.
        /// </summary>
        public UpdateLock.UpdateScope BeginUpdateScope() => AcquireErrorLock();

        public bool CanEvaluate() => IsMaterialUsageLogged();

        public bool ConcernsObjectType() => IsTokenTallyLogged();

        public bool ConcernsObjectName() => IsTallyStatisticLogged();

        public bool IgnoresParentSuspension() => IsSuspensionFilterApplied();

        public bool UseElementProxies() => IsChangeoverResourceAllowed();

        public int GetStepId() => GetCurrentStepResume();

        /// <summary>
        /// The id of the step a token goes on to after the current one; 0 once the token has
        /// stopped (ProcessFlow.ExecuteStep keeps it in the active rule count).
        /// </summary>
        public int GetNextStepId() => GetActiveRuleCount();

        /// <summary>
        /// The same value as GetStepId: the resume id of the top frame, or currentStepResume when
        /// the stack is empty.
        /// </summary>
        public int ActiveStepId => GetCurrentStepResume();

        public bool IsTracing() => TraceFlag;

        public bool GetTraceSink() => TraceFlag;

        public bool GetExpressionServices() => TraceFlag;

        public UnitConversionsSet GetProject() => GetUnitConversions();

        public UnitConversionsSet GetExecutionContext() => GetUnitConversions();

        public UnitConversionsSet GetExpressionSettings() => GetUnitConversions();

        public bool ReportsIndexErrors() => IsIndexRangeErrorThrown();

        public bool UsesNumericDateTimes() => IsDoubleStorageUsed();

        internal BreakpointHitState GetState(Breakpoint breakpoint) => GetKeyedCounter(breakpoint);

        internal BreakpointHitState StateMap(Breakpoint breakpoint) => GetKeyedCounter(breakpoint);

        public double ToDisplayValue(double value, UnitType unitType) => ConvertUnits(value, unitType);

        public double ConvertToDisplayUnit(double value, UnitType unitType) => ConvertUnits(value, unitType);

        public double FormatValue(double value, UnitType unitType) => ConvertUnits(value, unitType);

        public string GetDisplayUnitName(UnitType unitType) => GetUnitLabel(unitType);

        public void StipulateOffset(string resourceOrListName, string candidateEntity, string followsEntity, int priorUsageCount, string seizeLocation)
            => AddSeizeRule(resourceOrListName, candidateEntity, followsEntity, priorUsageCount, seizeLocation);

        public void StipulateArrival(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
            => AddReleaseRule(candidateEntity, resourceListName, requiredResource, seizeLocation);

        public void StipulateBatch(string nodeListName, string candidateEntity, string followsEntity, int priorUsageCount, string routingGroup)
            => AddRouteRule(nodeListName, candidateEntity, followsEntity, priorUsageCount, routingGroup);

        public void StipulateDownstream(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
            => AddNodeRule(candidateEntity, nodeListName, requiredNode, routingGroup);

        public double FormatTimeValue(double value, UnitType unitType) => ConvertUnits(value, unitType);

        public double ToCurrentUnits(double value, UnitType unitType) => ConvertUnits(value, unitType);

        public string GetDisplayString(UnitType unitType) => GetUnitLabel(unitType);

        public string GetDisplayUnitString(UnitType unitType) => GetUnitLabel(unitType);

        public ItemPool GetScheduledItemPool() => GetModelRecord();

        public LinkTraversalPool GetLinkTraversalPool() => GetEntityHelper();

        public RandomStreamCache GetRandomNumberSet() => GetRandomStreams();

        public bool GetStreamInitializer() => GetRandomnessDisabled();

        public bool ResponsesCreated() => HasUsageLog();

        public ConstraintRecord StartReportData(ObjectRunSpace runSpace, int index, string name, string category, string detail, string state)
            => OpenInterval(runSpace, index, name, category, detail, state);

        public void StopReportData(ConstraintRecord record) => CloseInterval(record);

        /// <summary>
        /// True until SetStopped(true), and false from the start when the model settings' aG() is
        /// false.
        /// </summary>
        public bool IsRunning() => !GetIsStopped();

        public SimulationRun GetSimulation() => this;

        public bool IsErrorCheckingEnabled() => IsIndexRangeErrorThrown();

        public bool IsRuntimeCheckEnabled() => IsIndexRangeErrorThrown();

        public RouterPool GetNodeRouter() => GetRouterPool();

        public TokenPool GetTransferTokenPool() => GetTokenPool();

        public StepRunFactory SetNodeRuns() => GetStepRunFactory();

        /// <summary>
        /// Disposes only the execution host; the pools, recorders and lists are not touched.
        /// </summary>
        public void Dispose()
        {
            GetExecutionHost().Dispose();
        }

        /// <summary>
        /// Passed to the clock's RunHeld by ResetRun, so the root's initialization runs through the
        /// clock.
        /// </summary>
        private void RunRootInitialization()
        {
            GetRootRunSpace().RunInitializationSequence();
        }
    }
}

namespace AddInRegistry
{
    /// <summary>
    /// The token pools of one run, one per token definition, made on first request. A process
    /// takes its tokens from the pool of its token definition and hands them back there.
    /// </summary>
    internal class TokenPools
    {
        private readonly SimulationRun run;
        private readonly Dictionary<TokenDefinition, DataStorage.RunSpacePool> pools = new Dictionary<TokenDefinition, DataStorage.RunSpacePool>();

        public TokenPools(SimulationRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Keyed by the token definition as the dictionary compares keys. A null definition makes
        /// TryGetValue throw ArgumentNullException. Each definition gets exactly one pool, bound to
        /// this run.
        /// </summary>
        public DataStorage.RunSpacePool GetTokenPool(TokenDefinition tokenDefinition)
        {
            if (!pools.TryGetValue(tokenDefinition, out DataStorage.RunSpacePool pool))
            {
                pool = new DataStorage.RunSpacePool(tokenDefinition, run);
                pools.Add(tokenDefinition, pool);
            }
            return pool;
        }

    }

    /// <summary>
    /// An entity waiting in a station's entry queue, with the token that moves it. Release hands
    /// it back to the run's pool once it has left the queue.
    /// </summary>
    internal class StationTransferRequest
    {
        private readonly StationTransferRequestPool pool;
        private TokenRunSpace token;
        private TravelingEntity entity;
        private Station2 station;

        internal StationTransferRequest(StationTransferRequestPool pool)
        {
            this.pool = pool;
        }

        /// <summary>
        /// The link to the next free request while the request is pooled; it is null while the
        /// request is in use.
        /// </summary>
        internal StationTransferRequest NextPooled { get; set; }

        internal void Initialize(TokenRunSpace token, TravelingEntity entity, Station2 station)
        {
            this.token = token;
            this.entity = entity;
            this.station = station;
        }

        public TokenRunSpace Token() => token;

        public TravelingEntity Entity() => entity;

        public Station2 Station() => station;

        /// <summary>
        /// Clears the references before pooling, so a pooled request keeps no token, entity or
        /// station alive. Release must be called once per request, since each call pushes the
        /// request onto the free stack again.
        /// </summary>
        public void Release()
        {
            token = null;
            entity = null;
            station = null;
            pool.Return(this);
        }
    }

    /// <summary>
    /// Reuses the entry requests of stations; released ones form a stack linked through
    /// NextPooled.
    /// </summary>
    internal class StationTransferRequestPool
    {
        private StationTransferRequest firstFree;

        /// <summary>
        /// Pops the free stack, last in first out, or makes a new request bound to this pool. After
        /// R1 and then R2 are released, the next two requests are R2 and then R1.
        /// </summary>
        public StationTransferRequest CreateTransferRequest(TokenRunSpace token, TravelingEntity entity, Station2 station)
        {
            StationTransferRequest request;
            if (firstFree == null)
            {
                request = new StationTransferRequest(this);
            }
            else
            {
                request = firstFree;
                firstFree = request.NextPooled;
                request.NextPooled = null;
            }
            request.Initialize(token, entity, station);
            return request;
        }

        /// <summary>
        /// Pushes the request onto the free stack; it is called from
        /// StationTransferRequest.Release.
        /// </summary>
        internal void Return(StationTransferRequest request)
        {
            request.NextPooled = firstFree;
            firstFree = request;
        }
    }

    /// <summary>
    /// Reuses the wait contexts of Wait steps; released ones form a stack linked through Parent.
    /// </summary>
    internal class WaitSubscriptionPool
    {
        private Containers.WaitSubscription firstFree;

        /// <summary>
        /// Parent serves as the free-list link while a subscription is pooled, so Acquire clears it
        /// before Initialize and a subscription in use does not point into the free list.
        /// </summary>
        public Containers.WaitSubscription Acquire(TokenRunSpace token, Containers.WaitTokenWaitAction action)
        {
            Containers.WaitSubscription subscription;
            if (firstFree == null)
            {
                subscription = new Containers.WaitSubscription();
            }
            else
            {
                subscription = firstFree;
                firstFree = subscription.Parent;
                subscription.Parent = null;
            }
            subscription.Initialize(token, action);
            return subscription;
        }

        public void Release(Containers.WaitSubscription subscription)
        {
            // The context drops its triggers and handlers before it is pooled again.
            subscription.Release();
            // The push happens after the subscription's own Release, so the Parent link set here
            // is not overwritten by that call.
            subscription.Parent = firstFree;
            firstFree = subscription;
        }
    }

    /// <summary>
    /// The run-time schedules of the work schedules that need no per-object exceptions, one per
    /// work schedule for the whole run, evaluated in the root run space.
    /// </summary>
    internal class WorkScheduleCache
    {
        private readonly SimulationRun run;
        private readonly Dictionary<App.Experimentation.WorkSchedule, Schedule2> schedules = new Dictionary<App.Experimentation.WorkSchedule, Schedule2>();

        public WorkScheduleCache(SimulationRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// A null schedule gives null. Otherwise the first call builds a Schedule2 on the run
        /// clock, with a context taken from the proxy pool's A over the root run space, and every
        /// later call for the same schedule returns that object.
        /// </summary>
        public Schedule2 GetSchedule(App.Experimentation.WorkSchedule schedule)
        {
            if (schedule == null)
            {
                return null;
            }
            if (!schedules.TryGetValue(schedule, out Schedule2 result))
            {
                ObjectRunSpace root = run.GetRootRunSpace();
                result = new Schedule2(schedule, run.GetRunClock(), run.GetProxyPool().A(root, null, root, new RefSetCache(run, null)), root, null, null);
                schedules.Add(schedule, result);
            }
            return result;
        }

    }

    /// <summary>
    /// Makes the entries of a node's entry queue: the traveler waiting to enter and its token.
    /// </summary>
    internal class EntryTravelerFactory
    {
        /// <summary>
        /// Each call makes a new EntryTraveler from the entity and token; nothing is pooled.
        /// </summary>
        public EntryTraveler Create(TokenRunSpace token, TravelingEntity entity, TransferNode node) => new EntryTraveler(entity, token);
    }

    /// <summary>
    /// Makes the stock requirements an entity carries, on the first requirement a Create step
    /// gives it.
    /// </summary>
    internal class StockRequirementsFactory
    {
        private readonly SimulationRun run;

        public StockRequirementsFactory(SimulationRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Each call makes a new requirements object for the entity; nothing is cached.
        /// </summary>
        public EntityStockRequirements Create(TravelingEntity entity) => new EntityStockRequirements(entity);
    }

    /// <summary>
    /// Makes the storage reservations of a run: a quantity reserved at a stock quant for a stock
    /// requirement.
    /// </summary>
    internal class StockReservationFactory
    {
        private readonly SimulationRun run;

        public StockReservationFactory(SimulationRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// The reservation is tied to the run and started with the entity, reservation type,
        /// quantity, requirement and stock quant before it is returned, so callers get an active
        /// reservation.
        /// </summary>
        internal Marker Create(TokenRunSpace entity, Dorvetec.Engine.Materials.Storage.StockReservationType reservationType, double quantity, App.Collections.StockRequirement requirement, StockQuant2 stockQuant)
        {
            Marker reservation = new Marker(run);
            reservation.Start(entity, reservationType, quantity, requirement, stockQuant);
            return reservation;
        }
    }

    /// <summary>
    /// A helper of the run that the run makes on first request; no caller reads anything from it.
    /// </summary>
    internal class IP
    {
    }

    /// <summary>
    /// A helper of the run that the run makes on first request; no caller reads anything from it.
    /// </summary>
    internal class IW
    {
    }

    /// <summary>
    /// A helper of the run that the run makes on first request; no caller reads anything from it.
    /// </summary>
    internal class iV
    {
    }

    /// <summary>
    /// A helper of the run that the run makes on first request; no caller reads anything from it.
    /// </summary>
    internal class Je
    {
        private readonly SimulationRun run;

        public Je(SimulationRun run)
        {
            this.run = run;
        }
    }

    /// <summary>
    /// Requirement rules of a run: the member of a list (a resource of a resource list, a node of
    /// a node list) a candidate entity must take, at a location (the seize location, the routing
    /// group) or anywhere when the rule names none. A candidate with no rule may take any member.
    /// </summary>
    internal class RequirementRuleLookup
    {
        /// <summary>
        /// Maps the key (candidate, list, location) to the set of members that candidate may take.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> required = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// foreach with an explicit element type casts every item, so an item of another type makes
        /// the constructor throw InvalidCastException.
        /// </summary>
        public RequirementRuleLookup(EntityListCollection rules)
        {
            foreach (ResourceListRequirement rule in rules)
            {
                AddRule(rule);
            }
        }

        /// <summary>
        /// The same cast applies here: every report view item must be a NodeListRequirement.
        /// </summary>
        public RequirementRuleLookup(ReportViewCollection rules)
        {
            foreach (NodeListRequirement rule in rules)
            {
                AddRule(rule);
            }
        }

        public void AddRule(ResourceListRequirement rule) => Add(rule.ResourceListName, rule.CandidateEntity, rule.RequiredResource, rule.SeizeLocation);

        public void AddRule(NodeListRequirement rule) => Add(rule.NodeListName, rule.CandidateEntity, rule.RequiredNode, rule.RoutingGroup);

        /// <summary>
        /// Rules with a blank list, candidate or member are not indexed.
        /// </summary>
        private void Add(string listName, string candidateEntity, string member, string location)
        {
            if (string.IsNullOrWhiteSpace(listName) || string.IsNullOrWhiteSpace(candidateEntity) || string.IsNullOrWhiteSpace(member))
            {
                return;
            }
            // Duplicate members collapse in the set. Two rules for the same candidate, list and
            // location widen the allowed set, so rules for R1 and R2 allow both.
            string key = Key(candidateEntity, listName, location);
            if (!required.TryGetValue(key, out HashSet<string> members))
            {
                members = new HashSet<string>();
                required.Add(key, members);
            }
            members.Add(member);
        }

        /// <summary>
        /// Checks the rule at the location first, then the location-free rule.
        /// </summary>
        public bool IsAllowed(string candidateEntity, string listName, string member, string location)
        {
            // A rule at the location hides the location-free one. With E/L/R1 at Loc and E/L/R2 at
            // no location, only R1 is allowed at Loc and only R2 elsewhere.
            if (required.TryGetValue(Key(candidateEntity, listName, location), out HashSet<string> members))
            {
                return members.Contains(member);
            }
            // The fallback is skipped when the location is blank, because that key was already
            // tried in the first lookup.
            if (!string.IsNullOrWhiteSpace(location) && required.TryGetValue(Key(candidateEntity, listName, null), out members))
            {
                return members.Contains(member);
            }
            return true;
        }

        /// <summary>
        /// Blank and null locations share one key.
        /// </summary>
        private static string Key(string candidateEntity, string listName, string location)
        {
            // The NUL separators keep ("ab", "c") apart from ("a", "bc"), as long as the names
            // themselves hold no NUL character.
            return candidateEntity + "\0" + listName + "\0" + (string.IsNullOrWhiteSpace(location) ? string.Empty : location);
        }
    }

    /// <summary>
    /// Routing rules of a run, with the count and follow rules of the seize rules: a candidate
    /// entity takes a node of a node list only after the followed entity has been routed by that
    /// list PriorUsageCount times, within the routing group or anywhere when the rule names none.
    /// Each recorded route strikes one occurrence of the routed entity from the lists waiting on it.
    /// </summary>
    internal class RouteRuleLookup
    {
        /// <summary>
        /// Maps the key (candidate, list, group) to the names of the followed entities still owed,
        /// one entry per required prior route.
        /// </summary>
        private readonly Dictionary<string, List<string>> followers = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps the key (followed entity, list, group) to the very list objects stored in
        /// followers, so a name struck through this map shows up in IsSatisfied.
        /// </summary>
        private readonly Dictionary<string, List<List<string>>> waiting = new Dictionary<string, List<List<string>>>();

        public RouteRuleLookup(DataTableCollection rules)
        {
            foreach (NodeListRoutingDependency rule in rules)
            {
                AddRule(rule, false);
            }
        }

        /// <summary>
        /// Rules with a blank node list, candidate or followed entity are not indexed. A rule
        /// added twice adds its names twice.
        /// </summary>
        public void AddRule(NodeListRoutingDependency rule, bool fromRun)
        {
            if (string.IsNullOrWhiteSpace(rule.NodeListName) || string.IsNullOrWhiteSpace(rule.CandidateEntity) || string.IsNullOrWhiteSpace(rule.FollowsEntity))
            {
                return;
            }
            string key = Key(rule.CandidateEntity, rule.NodeListName, rule.RoutingGroup);
            if (!followers.TryGetValue(key, out List<string> names))
            {
                names = new List<string>();
                followers.Add(key, names);
            }
            // Adds PriorUsageCount copies of the name: B with a count of 2 adds [B, B], so B must
            // be routed twice. A count of 0 adds nothing and the rule is satisfied at once. A
            // negative count makes Enumerable.Repeat throw ArgumentOutOfRangeException.
            names.AddRange(Enumerable.Repeat(rule.FollowsEntity, rule.PriorUsageCount));

            // The reverse entry uses the same list and group as the rule, so only routes of the
            // followed entity through that list and group count.
            string followedKey = Key(rule.FollowsEntity, rule.NodeListName, rule.RoutingGroup);
            if (!waiting.TryGetValue(followedKey, out List<List<string>> lists))
            {
                lists = new List<List<string>>();
                waiting.Add(followedKey, lists);
            }
            // The same list object as the forward map, so a recorded route shows in lookups.
            lists.Add(names);
        }

        /// <summary>
        /// Checks the rule within the routing group first, then the group-free rule. Having no
        /// rule at either level counts as satisfied.
        /// </summary>
        public bool IsSatisfied(string candidateEntity, string nodeListName, string routingGroup)
        {
            if (followers.TryGetValue(Key(candidateEntity, nodeListName, routingGroup), out List<string> names))
            {
                // Satisfied once every owed name has been struck from the list.
                return names.Count == 0;
            }
            if (!string.IsNullOrWhiteSpace(routingGroup) && followers.TryGetValue(Key(candidateEntity, nodeListName, null), out names))
            {
                return names.Count == 0;
            }
            return true;
        }

        /// <summary>
        /// Records a route of the entity by the node list: one occurrence of its name is struck
        /// from every list waiting on it within the routing group and, when a group is named, from
        /// those waiting on it anywhere. Member1 when some list became empty.
        /// </summary>
        public VisitPhase RecordRoute(string candidateEntity, string nodeListName, string routingGroup)
        {
            // Example: a rule where C follows B twice in list L gives followers[C|L|] = [B, B],
            // with waiting[B|L|] pointing at that list. The first RecordRoute(B, L, "") leaves [B]
            // and returns Member0; the second leaves [] and returns Member1, and IsSatisfied(C, L,
            // "") is then true.
            bool released = RemoveFollower(candidateEntity, nodeListName, routingGroup);
            if (!string.IsNullOrWhiteSpace(routingGroup))
            {
                released |= RemoveFollower(candidateEntity, nodeListName, null);
            }
            return released ? VisitPhase.Member1 : VisitPhase.Member0;
        }

        /// <summary>
        /// Strikes one occurrence of the entity's name from every list waiting on it under this
        /// key. List.Remove takes only the first match, so [B, B] becomes [B].
        /// </summary>
        private bool RemoveFollower(string candidateEntity, string nodeListName, string routingGroup)
        {
            bool released = false;
            if (waiting.TryGetValue(Key(candidateEntity, nodeListName, routingGroup), out List<List<string>> lists))
            {
                foreach (List<string> names in lists)
                {
                    int count = names.Count;
                    names.Remove(candidateEntity);
                    // Only a change from one name to none counts: [B] becoming [] releases, while
                    // a list that was already empty, or one that does not hold the name, does not.
                    if (count == 1 && names.Count == 0)
                    {
                        released = true;
                    }
                }
            }
            return released;
        }

        /// <summary>
        /// Blank and null routing groups share one key.
        /// </summary>
        private static string Key(string entity, string nodeListName, string routingGroup)
        {
            // The same keying as RequirementRuleLookup, with the routing group in the third place.
            return entity + "\0" + nodeListName + "\0" + (string.IsNullOrWhiteSpace(routingGroup) ? string.Empty : routingGroup);
        }
    }

    /// <summary>
    /// The memory check a run makes while its agent count is high: whether the machine still has
    /// a margin of free memory to go on with (a smaller margin to go on at all).
    /// </summary>
    internal static class MemoryCheck
    {
        internal enum MemoryState
        {
            None,
            // Close to running out: the run warns once.
            eye,
            // Out of memory: the run stops.
            eyE,
        }

        /// <summary>
        /// 1024 × 1024 × 1024 = 1,073,741,824 bytes of free physical memory.
        /// </summary>
        private const ulong WarningMarginBytes = 1024UL * 1024 * 1024;
        /// <summary>
        /// 128 × 1024 × 1024 = 134,217,728 bytes of free physical memory.
        /// </summary>
        private const ulong FailureMarginBytes = 128UL * 1024 * 1024;

        /// <summary>
        /// The failure margin is tested first, so 100 MiB free gives eyE and 500 MiB gives eye. The
        /// figure is free physical memory on the machine as reported by a new ComputerInfo, not the
        /// process's own usage.
        /// </summary>
        public static MemoryState CheckMemory()
        {
            ulong available = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
            if (available < FailureMarginBytes)
            {
                return MemoryState.eyE;
            }
            if (available < WarningMarginBytes)
            {
                return MemoryState.eye;
            }
            return MemoryState.None;
        }
    }

    /// <summary>
    /// Makes the period schedules of periodic statistics on the run's clock.
    /// </summary>
    internal class PeriodicSamplesFactory
    {
        private readonly CalendarCore calendar;

        public PeriodicSamplesFactory(CalendarCore calendar)
        {
            this.calendar = calendar;
        }

        /// <summary>
        /// The list is copied to an array, so later changes to periods do not reach the schedule.
        /// </summary>
        public IStatisticSamples CreatePeriodicSamples(double anchorTime, List<App.Storage.SampleRecord> periods, bool repeatPattern)
        {
            return new PeriodicSamples(calendar, anchorTime, periods.ToArray(), repeatPattern);
        }

        /// <summary>
        /// The periods of a pattern laid out from the anchor time: for each row, the gap before,
        /// its periods with the gap between two of them, and the gap after; the rows over again
        /// when the pattern repeats. Periods that ended before the schedule was made are skipped.
        /// Each period's start and end are raised at their times on the clock.
        /// </summary>
        private sealed class PeriodicSamples : IStatisticSamples
        {
            private readonly CalendarCore calendar;
            private readonly App.Storage.SampleRecord[] rows;
            private readonly bool repeatPattern;
            /// <summary>
            /// The total number of periods in one round of the pattern, with negative row counts
            /// taken as 0.
            /// </summary>
            private readonly int periodCount;
            /// <summary>
            /// The time one round of the pattern takes; a value of 0 or less stops repetition in
            /// NextPeriod.
            /// </summary>
            private readonly double cycleLength;
            /// <summary>
            /// One scheduled item reused for every start and end event of the schedule; it is
            /// rescheduled after each event.
            /// </summary>
            private readonly ScheduledItem item;
            private EventHandler periodStarted;
            private EventHandler periodEnded;
            /// <summary>
            /// row is the current pattern row. periodInRow is the index within that row, or -1
            /// between rows, before the row's OffsetBefore has been applied.
            /// </summary>
            private int row;
            private int periodInRow = -1;
            /// <summary>
            /// The number of periods started so far, so during the first period it is 1.
            /// </summary>
            private int currentIndex;
            private double cursor;
            /// <summary>
            /// NaN until NextPeriod has produced a first period.
            /// </summary>
            private double periodStart = double.NaN;
            private double periodEnd = double.NaN;
            /// <summary>
            /// Tells OnDue whether the next due event ends a period (true) or starts one (false).
            /// </summary>
            private bool inPeriod;

            /// <summary>
            /// cycleLength example: a row with OffsetBefore 1, three periods of length 2,
            /// OffsetBetween 0.5 and OffsetAfter 1 contributes 1 + 1 + 3 × 2 + 2 × 0.5 = 9.
            /// </summary>
            public PeriodicSamples(CalendarCore calendar, double anchorTime, App.Storage.SampleRecord[] rows, bool repeatPattern)
            {
                this.calendar = calendar;
                this.rows = rows;
                this.repeatPattern = repeatPattern;
                cursor = anchorTime;
                foreach (App.Storage.SampleRecord record in rows)
                {
                    int count = Math.Max(record.NumberOfPeriods, 0);
                    periodCount += count;
                    cycleLength += record.OffsetBefore + record.OffsetAfter + count * record.PeriodLength + Math.Max(count - 1, 0) * record.OffsetBetween;
                }
                item = new ScheduledItem(calendar);
                item.Handler(OnDue);
                // The periods are walked from the anchor until one ends after the clock's d()
                // value. Its start time is scheduled even when it lies before now, as for a period
                // already under way. When every period has already ended, nothing is scheduled.
                double now = calendar.d();
                while (NextPeriod())
                {
                    if (periodEnd > now)
                    {
                        item.DueTime(periodStart);
                        calendar.A(item);
                        break;
                    }
                }
            }

            /// <summary>
            /// Moves to the next period of the pattern; false when the pattern has ended. A pattern
            /// without periods has none, and one whose round takes no time is not gone round again.
            /// </summary>
            private bool NextPeriod()
            {
                if (periodCount == 0)
                {
                    return false;
                }
                while (true)
                {
                    // At a row boundary: wrap to row 0 when repeating, skip rows without periods
                    // while still adding their offsets, and otherwise add OffsetBefore and begin
                    // the row's first period.
                    if (periodInRow < 0)
                    {
                        if (row >= rows.Length)
                        {
                            // Without the cycleLength test, a round that takes no time would yield
                            // the same instants over and over.
                            if (!repeatPattern || cycleLength <= 0)
                            {
                                return false;
                            }
                            row = 0;
                        }
                        if (rows[row].NumberOfPeriods <= 0)
                        {
                            cursor += rows[row].OffsetBefore + rows[row].OffsetAfter;
                            row++;
                            continue;
                        }
                        cursor += rows[row].OffsetBefore;
                        periodInRow = 0;
                    }
                    else if (periodInRow + 1 < rows[row].NumberOfPeriods)
                    {
                        cursor += rows[row].OffsetBetween;
                        periodInRow++;
                    }
                    else
                    {
                        cursor += rows[row].OffsetAfter;
                        periodInRow = -1;
                        row++;
                        continue;
                    }
                    // With the row from the constructor example and anchor 0, the periods are [1,
                    // 3], [3.5, 5.5] and [6, 8], after which OffsetAfter moves the cursor to 9 for
                    // the next row.
                    periodStart = cursor;
                    cursor += rows[row].PeriodLength;
                    periodEnd = cursor;
                    return true;
                }
            }

            /// <summary>
            /// Alternates between start and end events. A start marks the period open, counts it,
            /// raises periodStarted and reschedules the item for periodEnd. An end raises
            /// periodEnded and schedules the next period's start, or nothing when the pattern is
            /// over. Handlers see the bounds of the period just begun or ended, since NextPeriod
            /// runs only after periodEnded.
            /// </summary>
            private void OnDue(ScheduledItem due)
            {
                if (!inPeriod)
                {
                    inPeriod = true;
                    currentIndex++;
                    periodStarted?.Invoke(this, EventArgs.Empty);
                    item.DueTime(periodEnd);
                    calendar.A(item);
                    return;
                }
                inPeriod = false;
                periodEnded?.Invoke(this, EventArgs.Empty);
                if (NextPeriod())
                {
                    item.DueTime(periodStart);
                    calendar.A(item);
                }
            }

            public int GetCurrentIndex() => currentIndex;

            public int GetPeriodCount() => periodCount;

            public double GetPeriodStartTime() => periodStart;

            public double GetPeriodEndTime() => periodEnd;

            /// <summary>
            /// Plain delegate += and -=, with no locking.
            /// </summary>
            public void AddPeriodStartedHandler(EventHandler handler) => periodStarted += handler;

            public void RemovePeriodStartedHandler(EventHandler handler) => periodStarted -= handler;

            public void AddPeriodEndedHandler(EventHandler handler) => periodEnded += handler;

            public void RemovePeriodEndedHandler(EventHandler handler) => periodEnded -= handler;
        }
    }

    /// <summary>
    /// Keeps the resource information log of a run: one record per tracked resource object,
    /// made when the object logs itself at initialization (its id, name and display category, as
    /// the resource usage records take them, and the information expressions evaluated then), and
    /// the end-time expressions evaluated for every record when the run ends.
    /// </summary>
    internal class ResourceInfoLogger : ISimulationEndListener
    {
        private readonly ResourceRecordList2 log;
        private readonly InfoLogExpressionCollection expressions;
        private readonly IUnitContext unitContext;
        /// <summary>
        /// Maps each object to its record and is also the set walked when the run ends.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, ResourceRecord2> records = new Dictionary<ObjectRunSpace, ResourceRecord2>();

        public ResourceInfoLogger(ResourceRecordList2 log, InfoLogExpressionCollection expressions, IUnitContext unitContext)
        {
            this.log = log;
            this.expressions = expressions;
            this.unitContext = unitContext;
        }

        /// <summary>
        /// Records the resource once; an object that logs itself again keeps its first record.
        /// </summary>
        public void LogResource(ObjectRunSpace resource)
        {
            if (records.ContainsKey(resource))
            {
                return;
            }
            // The record takes its name, display name and display category from the object. The
            // definition is cast with as and dereferenced at once, so an object whose definition
            // is not an AttachedObjectType throws NullReferenceException.
            ResourceRecord2 record = new ResourceRecord2(resource.HierarchicalName, ((ElementRunSpace)resource).GetHierarchicalDisplayName(), (resource.Definition as AttachedObjectType).GetDisplayInfo().GetDisplayCategoryName(resource, resource.ParentObjectRunSpace2));
            // The start-time expressions are evaluated with the object's parent run space as
            // context, once, when the record is made.
            record.ExpressionValues.Evaluate(GalteZa.LogExpressionEvaluationType.StartTimeValue, expressions, resource.ParentObjectRunSpace2, resource, null, null, null);
            log.Add(record);
            records.Add(resource, record);
        }

        /// <summary>
        /// Evaluates the end-time expressions for every record, again in the parent run space, and
        /// returns true when at least one record exists.
        /// </summary>
        public bool NotifySimulationEnded(DateTime time, ConversionContext context)
        {
            foreach (KeyValuePair<ObjectRunSpace, ResourceRecord2> entry in records)
            {
                entry.Value.ExpressionValues.Evaluate(GalteZa.LogExpressionEvaluationType.EndTimeValue, expressions, entry.Key.ParentObjectRunSpace2, entry.Key, null, null, null);
            }
            return records.Count > 0;
        }
    }

    /// <summary>
    /// Keeps the resource state log of a run: each tracked resource's current state (its name, its
    /// automatic state and its value) as a record from the time it was entered until the next
    /// change, as the capacity tracker keeps the capacity records. The run calls UpdateState whenever a
    /// resource's state may have changed; a record opened and changed at the same time is
    /// replaced; the records still open are closed when the run ends.
    /// </summary>
    internal class ResourceStateLogger : ISimulationEndListener
    {
        private readonly ResourceStateLog log;
        private readonly ResourceStateExpressionList expressions;
        private readonly IUnitContext unitContext;
        /// <summary>
        /// Maps each object to its open record and the source run space it was opened with; that
        /// source is reused to close the record.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, Tuple<App.Properties.IResourceStateRecordImpl, ObjectRunSpace>> openRecords = new Dictionary<ObjectRunSpace, Tuple<App.Properties.IResourceStateRecordImpl, ObjectRunSpace>>();

        public ResourceStateLogger(ResourceStateLog log, ResourceStateExpressionList expressions, IUnitContext unitContext)
        {
            this.log = log;
            this.expressions = expressions;
            this.unitContext = unitContext;
        }

        /// <summary>
        /// Reads the current state name, state value and automatic state name. If the open record
        /// matches all three and force is false, nothing changes. Otherwise the open record is
        /// closed at time, or dropped if it started at time, and a new record from time to
        /// DateTime.MaxValue is added and evaluated.
        /// </summary>
        public void UpdateState(ObjectRunSpace source, ObjectRunSpace resource, DateTime time, ConversionContext context, bool force)
        {
            Containers.CapacityTracker state = resource.GetResourceState();
            string stateName = state.CurrentStateName();
            int stateValue = state.CurrentStateValue();
            string autoStateName = state.CurrentAutoState().GetCurrentStateName();

            if (openRecords.TryGetValue(resource, out Tuple<App.Properties.IResourceStateRecordImpl, ObjectRunSpace> entry))
            {
                App.Properties.IResourceStateRecordImpl open = entry.Item1;
                // force reopens even when nothing changed. Example: a record Idle opened at t1
                // whose state becomes Busy at t2 > t1 ends at t2, and Busy opens at t2; a further
                // change at t2 removes Busy from the log.
                if (open.StateValue == stateValue && open.StateName == stateName && open.AutoStateName == autoStateName && !force)
                {
                    return;
                }
                if (open.StartTime == time)
                {
                    // A record that would last no time is dropped rather than closed.
                    log.Remove(open);
                }
                else
                {
                    open.SetEndTime(time, expressions, source, resource);
                }
                openRecords.Remove(resource);
            }

            App.Properties.IResourceStateRecordImpl record = new App.Properties.IResourceStateRecordImpl(resource.HierarchicalName, ((ElementRunSpace)resource).GetHierarchicalDisplayName(), (resource.Definition as AttachedObjectType).GetDisplayInfo().GetDisplayCategoryName(resource, resource.ParentObjectRunSpace2), stateName, autoStateName, stateValue, time, DateTime.MaxValue, context);
            record.HXT.Evaluate(GalteZa.LogExpressionEvaluationType.StartTimeValue, expressions, source, resource, null, null, null);
            log.Add(record);
            // An indexer assignment, because the entry was removed above or never existed.
            openRecords[resource] = new Tuple<App.Properties.IResourceStateRecordImpl, ObjectRunSpace>(record, source);
        }

        /// <summary>
        /// Closes every open record at time with the source stored for it, then clears the map, so
        /// a second call closes nothing and returns false.
        /// </summary>
        public bool NotifySimulationEnded(DateTime time, ConversionContext context)
        {
            foreach (KeyValuePair<ObjectRunSpace, Tuple<App.Properties.IResourceStateRecordImpl, ObjectRunSpace>> entry in openRecords)
            {
                entry.Value.Item1.SetEndTime(time, expressions, entry.Value.Item2, entry.Key);
            }
            bool closed = openRecords.Count > 0;
            openRecords.Clear();
            return closed;
        }
    }
}
