/*
 * Holds the per-instance state of a facility model definition and builds it in one of two ways: as
 * a root definition with a caller-given type guid, or as a definition derived from a parent whose
 * content it copies. Both constructors wire the same locks and helper objects and create fifteen
 * log-expression containers. They then call Initialize and only afterwards create the fifteen
 * table sources, each wrapping one container through the same selector letter. The root path also
 * adds a public network element and defines the schema under a suspend scope, while the derived
 * path runs wholly under one. A static helper makes a left collection match a right sequence
 * position by position, through caller-supplied delegates that move, insert and trim items, and an
 * overload accepts the right side as an IList.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Inventory;
using App.ModelHelper;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using App.Support;
using App.Tables;
using AutoCompleteProviders;
using Constraints;
using Engine;
using GalteZa;
using System;
using System.Collections.Generic;
using ValueProviders;

namespace App.Facility
{
  internal partial class FacilityModel : ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
  {
    private string authorName = string.Empty;
    private readonly System.Collections.Generic.Dictionary<string, ResourceUsageLogExpression> objectsByName = new System.Collections.Generic.Dictionary<string, ResourceUsageLogExpression>();
    private readonly System.Collections.Generic.Dictionary<string, TaskLogExpression> elementsByName = new System.Collections.Generic.Dictionary<string, TaskLogExpression>();
    /// <summary>
    /// Public and readonly: the list reference is fixed for the object's life, but any caller can
    /// change its contents.
    /// </summary>
    public readonly System.Collections.Generic.List<FacilityModel.ModelSlot> Modules = new System.Collections.Generic.List<FacilityModel.ModelSlot>();
    private System.Guid InstanceGuid = System.Guid.Empty;
    /// <summary>
    /// Built with a null callback, unlike the gate and refresh locks made in the constructors, so
    /// nothing is run when this lock or ReadOnlyGuard is released.
    /// </summary>
    private readonly UpdateLock ExecutionGuard = new UpdateLock(null);
    public readonly UpdateLock ReadOnlyGuard = new UpdateLock(null);
    /// <summary>
    /// A HashSet, so registering the same model twice keeps a single entry.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<FacilityModel> childModels = new System.Collections.Generic.HashSet<FacilityModel>();
    /// <summary>
    /// Entries are nullable, so a slot can sit in the list without holding a Location2 value.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Nullable<Location2>> nodeLocations = new System.Collections.Generic.List<System.Nullable<Location2>>();
    private readonly System.Collections.Generic.List<PendingOperation> initialValueOverrides = new System.Collections.Generic.List<PendingOperation>();
    private readonly System.Collections.Generic.Stack<FacilityModel> buildingStack = new System.Collections.Generic.Stack<FacilityModel>();
    private string definitionPath = string.Empty;
    private string description = string.Empty;
    private readonly System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();
    private System.Collections.Generic.List<StringReplacementChange> changeStringReplacements = new System.Collections.Generic.List<StringReplacementChange>();
    private System.Collections.Generic.List<ChangeDescription> changeDescriptions = new System.Collections.Generic.List<ChangeDescription>();
    private int modificationCount = 1;
    private bool autoUpdate = true;
    private int availableForExpressRevision = -1;
    /// <summary>
    /// These four flags all start true on a new instance; anything that needs them false must clear
    /// them after construction.
    /// </summary>
    private bool isLocked = true;
    private bool isReadOnly = true;
    private bool isHidden = true;
    private bool isPinned = true;
    private bool supportsFacilityView = true;
    private double tolerance = 1E-09;
    private double epsilon = 1E-12;
    /// <summary>
    /// Two separate lock objects, so holding one never blocks code that locks only the other.
    /// </summary>
    private readonly object syncRoot = new object();
    private readonly object logLock = new object();
    private string unitLabel = "";

    /// <summary>
    /// Builds a root definition with the type guid passed in. The context comes from appContext or,
    /// when that is null, from runner, so runner must be non-null in that case or the base call
    /// throws a NullReferenceException.
    /// </summary>
    protected FacilityModel(
      string definitionName,
      ExperimentRunner runner,
      Guid typeGuid,
      ModelContext appContext = null) : base(definitionName, appContext ?? runner.GetModelContext())
    {
      // The execution gate and the refresh locks run the given callback when they are released.
      this.ExecutionGate = new UpdateLock(new Action(this.RefreshIfPending));
      // The tracker and helper objects that follow each receive this half-built instance; they
      // exist before Initialize runs, so they must not rely on state that Initialize sets up.
      this.ChangeTracker = new UnitFilter(this);
      this.RefreshResources = new UpdateLock(new Action(this.RaiseRefreshed));
      this.RefreshTasks = new UpdateLock(new Action(this.EndSuspendListChanges));
      this.RefreshStates = new UpdateLock(new Action(this.ClearCache));
      this.ModelMonitor = new ModelHelperAddInManager(this);
      this.Scheduler = new EventScheduler(this);
      this.LinkManager = new ExpressionValueCache(this);
      this.ShapeCache = new ScriptedStepList(this);
      this.PathFinder = new PathFinder(this);
      this.ConnectionRegistry = new PackageScanner(this);
      // Only this container and Tasks get take and restore callbacks; the other thirteen pass null
      // for both, so expression reuse applies to resource usage and task logs alone.
      this.ResourceUsages = new LogExpressionContainer<ResourceUsageLogExpression>(this, this.GetResourceUsageSchema(), DelegateCache.Instance.SelectCollectionA, this.TakeMatchingUsageExpressions, this.RestoreUsageExpressions);
      this.ResourceStates = new LogExpressionContainer<ResourceStateLogExpression>(this, this.GetResourceStateExpressions(), DelegateCache.Instance.SelectCollectionB, null, null);
      this.ResourceCapacities = new LogExpressionContainer<CapacityLogExpression>(this, this.GetResourceCapacitySchema(), DelegateCache.Instance.SelectCollectionC, null, null);
      // The take and restore methods given here differ from those given to ResourceUsages,
      // although both containers have the same shape.
      this.Tasks = new LogExpressionContainer<TaskLogExpression>(this, this.GetTaskLogExpressions(), DelegateCache.Instance.SelectCollectionD, this.TakeMatchingExpressions, this.RestoreExpressions);
      this.TaskStates = new LogExpressionContainer<ProcessCollection>(this, this.GetTaskStateLogExpressions(), DelegateCache.Instance.SelectCollectionE, null, null);
      this.ResourceInfos = new LogExpressionContainer<InfoLogExpression>(this, this.GetInfoLogExpressions(), DelegateCache.Instance.SelectCollectionF, null, null);
      this.Constraints = new LogExpressionContainer<ConstraintLogExpression>(this, this.GetConstraintExpressions(), DelegateCache.Instance.SelectCollectionG, null, null);
      this.TransporterUsages = new LogExpressionContainer<TransporterUsageLogExpression>(this, this.GetTransporterUsageLogExpressions(), DelegateCache.Instance.SelectCollectionH, null, null);
      this.MaterialUsages = new LogExpressionContainer<MaterialUsageExpression>(this, this.GetMaterialUsageLogExpressions(), DelegateCache.Instance.SelectCollectionI, null, null);
      this.InventoryReviews = new LogExpressionContainer<InventoryReviewExpression>(this, this.GetInventoryReviewExpressions(), DelegateCache.Instance.SelectCollectionJ, null, null);
      this.StateObservations = new LogExpressionContainer<StateObservationLogExpression>(this, this.GetStateObservationLogExpressions(), DelegateCache.Instance.SelectCollectionK, null, null);
      this.TallyObservations = new LogExpressionContainer<TallyObservationLogExpression>(this, this.GetTallyObservationLogExpressions(), DelegateCache.Instance.SelectCollectionL, null, null);
      this.PeriodicOutputStatistics = new LogExpressionContainer<PeriodicOutputStatisticLogExpression>(this, this.GetPeriodicOutputStatisticLogExpressions(), DelegateCache.Instance.SelectCollectionM, null, null);
      this.PeriodicStateStatistics = new LogExpressionContainer<PeriodicStateLogExpression>(this, this.GetPeriodicStateLogExpressions(), DelegateCache.Instance.SelectCollectionN, null, null);
      this.PeriodicTallyStatistics = new LogExpressionContainer<PeriodicTallyLogExpression>(this, this.GetPeriodicTallyLogExpressions(), DelegateCache.Instance.SelectCollectionO, null, null);
      // Nodes is created just before Initialize, as the last helper built ahead of that call.
      this.Nodes = new ExternalNodeCollection(this);
      // Root initialization: true selects the root path and no parent is given, whereas the
      // derived constructor passes false, a fresh guid and its parent.
      this.Initialize(runner, typeGuid, true, null);
      // Table sources are built only after Initialize. Each receives the container assigned above
      // with the matching selector letter, used once as a logs selector and once as a row-filter
      // selector, so a source must never be built before its container.
      this.ProcessDefinitions = new ExpressionTableSource<ResourceUsageLogExpression>("Resource Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionA), this.GetResourceUsageSchema(), this.ResourceUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionA));
      this.ResourceStateLog = new ExpressionTableSource<ResourceStateLogExpression>("Resource State Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionB), this.GetResourceStateExpressions(), this.ResourceStates, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionB));
      this.ResourceCapacityLog = new ExpressionTableSource<CapacityLogExpression>("Resource Capacity Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionC), this.GetResourceCapacitySchema(), this.ResourceCapacities, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionC));
      this.TaskLog = new ExpressionTableSource<TaskLogExpression>("Task Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionD), this.GetTaskLogExpressions(), this.Tasks, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionD));
      this.TaskStateLog = new ExpressionTableSource<ProcessCollection>("Task State Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionE), this.GetTaskStateLogExpressions(), this.TaskStates, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionE));
      this.ResourceInfoLog = new ExpressionTableSource<InfoLogExpression>("Resource Info Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionF), this.GetInfoLogExpressions(), this.ResourceInfos, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionF));
      this.ConstraintLog = new ExpressionTableSource<ConstraintLogExpression>("Constraint Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionG), this.GetConstraintExpressions(), this.Constraints, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionG));
      this.TransporterUsageLog = new ExpressionTableSource<TransporterUsageLogExpression>("Transporter Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionH), this.GetTransporterUsageLogExpressions(), this.TransporterUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionH));
      this.MaterialUsageLog = new ExpressionTableSource<MaterialUsageExpression>("Material Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionI), this.GetMaterialUsageLogExpressions(), this.MaterialUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionI));
      this.InventoryReviewLog = new ExpressionTableSource<InventoryReviewExpression>("Inventory Review Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionJ), this.GetInventoryReviewExpressions(), this.InventoryReviews, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionJ));
      this.StateObservationLog = new ExpressionTableSource<StateObservationLogExpression>("State Observation Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionK), this.GetStateObservationLogExpressions(), this.StateObservations, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionK));
      this.TallyObservationLog = new ExpressionTableSource<TallyObservationLogExpression>("Tally Observation Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionL), this.GetTallyObservationLogExpressions(), this.TallyObservations, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionL));
      this.PeriodicOutputStatisticLog = new ExpressionTableSource<PeriodicOutputStatisticLogExpression>("Periodic Output Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionM), this.GetPeriodicOutputStatisticLogExpressions(), this.PeriodicOutputStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionM));
      this.PeriodicStateStatisticLog = new ExpressionTableSource<PeriodicStateLogExpression>("Periodic State Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionN), this.GetPeriodicStateLogExpressions(), this.PeriodicStateStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionN));
      this.PeriodicTallyStatisticLog = new ExpressionTableSource<PeriodicTallyLogExpression>("Periodic Tally Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectCollectionO), this.GetPeriodicTallyLogExpressions(), this.PeriodicTallyStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectCollectionO));
      // Runs after every table source exists, so adding the network element can reach a complete
      // set of logs.
      NetworkElementInstance network = this.AddElement<NetworkElementInstance>(NetworkElementDefinition.CreateNetworkElement(NetworkElementDefinition.GlobalScopeName, this.Context), Dorvetec.DorvetecEnums.ElementScope.Public);
      network.Description = ResourceStrings.DefaultNetworkDescription();
      // The link type is stored as text: ToString on the enum yields the member name when the enum
      // defines value 1, and the digits otherwise.
      network.GetLinksType().Value = ((Dorvetec.DorvetecEnums.NetworkLinksType)1).ToString();
      // Only schema definition is suspended on the root path; the element added above can raise
      // notifications as usual.
      using (this.SuspendScope())
        this.DefineSchema();
      // Creation time is set last, in UTC, from the clock of a newly created default author.
      this.SetCreationTime(new DateTime?(this.CreateDefaultAuthor().GetClock().RightNowUTC));
    }

    /// <summary>
    /// Builds a definition that derives from parentClass. The whole body runs inside a suspend
    /// scope, so wiring, copying and registration raise no change notifications while the object is
    /// only partly built. The selectors are the derived variants of the ones the root constructor
    /// uses; the callbacks are the same.
    /// </summary>
    public FacilityModel(string definitionName, ExperimentRunner runner, FacilityModel parentClass, ModelContext appContext = null) : base(definitionName, appContext ?? runner.GetModelContext())
    {
      using (this.SuspendScope())
      {
        this.ExecutionGate = new UpdateLock(new Action(this.RefreshIfPending));
        this.ChangeTracker = new UnitFilter(this);
        this.RefreshResources = new UpdateLock(new Action(this.RaiseRefreshed));
        this.RefreshTasks = new UpdateLock(new Action(this.EndSuspendListChanges));
        this.RefreshStates = new UpdateLock(new Action(this.ClearCache));
        this.ModelMonitor = new ModelHelperAddInManager(this);
        this.Scheduler = new EventScheduler(this);
        this.LinkManager = new ExpressionValueCache(this);
        this.ShapeCache = new ScriptedStepList(this);
        this.PathFinder = new PathFinder(this);
        this.ConnectionRegistry = new PackageScanner(this);
        // Same construction sequence as the root constructor, but every container and table source
        // uses the Derived selector with the same letter.
        this.ResourceUsages = new LogExpressionContainer<ResourceUsageLogExpression>(this, this.GetResourceUsageSchema(), DelegateCache.Instance.SelectDerivedCollectionA, this.TakeMatchingUsageExpressions, this.RestoreUsageExpressions);
        this.ResourceStates = new LogExpressionContainer<ResourceStateLogExpression>(this, this.GetResourceStateExpressions(), DelegateCache.Instance.SelectDerivedCollectionB, null, null);
        this.ResourceCapacities = new LogExpressionContainer<CapacityLogExpression>(this, this.GetResourceCapacitySchema(), DelegateCache.Instance.SelectDerivedCollectionC, null, null);
        this.Tasks = new LogExpressionContainer<TaskLogExpression>(this, this.GetTaskLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionD, this.TakeMatchingExpressions, this.RestoreExpressions);
        this.TaskStates = new LogExpressionContainer<ProcessCollection>(this, this.GetTaskStateLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionE, null, null);
        this.ResourceInfos = new LogExpressionContainer<InfoLogExpression>(this, this.GetInfoLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionF, null, null);
        this.Constraints = new LogExpressionContainer<ConstraintLogExpression>(this, this.GetConstraintExpressions(), DelegateCache.Instance.SelectDerivedCollectionG, null, null);
        this.TransporterUsages = new LogExpressionContainer<TransporterUsageLogExpression>(this, this.GetTransporterUsageLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionH, null, null);
        this.MaterialUsages = new LogExpressionContainer<MaterialUsageExpression>(this, this.GetMaterialUsageLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionI, null, null);
        this.InventoryReviews = new LogExpressionContainer<InventoryReviewExpression>(this, this.GetInventoryReviewExpressions(), DelegateCache.Instance.SelectDerivedCollectionJ, null, null);
        this.StateObservations = new LogExpressionContainer<StateObservationLogExpression>(this, this.GetStateObservationLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionK, null, null);
        this.TallyObservations = new LogExpressionContainer<TallyObservationLogExpression>(this, this.GetTallyObservationLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionL, null, null);
        this.PeriodicOutputStatistics = new LogExpressionContainer<PeriodicOutputStatisticLogExpression>(this, this.GetPeriodicOutputStatisticLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionM, null, null);
        this.PeriodicStateStatistics = new LogExpressionContainer<PeriodicStateLogExpression>(this, this.GetPeriodicStateLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionN, null, null);
        this.PeriodicTallyStatistics = new LogExpressionContainer<PeriodicTallyLogExpression>(this, this.GetPeriodicTallyLogExpressions(), DelegateCache.Instance.SelectDerivedCollectionO, null, null);
        // A null parent is replaced by CreateNewBaseClassDefinition. The base version returns
        // null, so a caller passing null needs a subclass override that returns a definition,
        // because IsRootClass is later called on this value.
        if (parentClass == null)
          parentClass = this.CreateNewBaseClassDefinition();
        this.Nodes = new ExternalNodeCollection(this);
        // Each derived definition gets a freshly generated guid instead of a caller-supplied type
        // guid, and it gets the parent for initialization.
        this.Initialize(runner, Guid.NewGuid(), false, parentClass);
        this.ProcessDefinitions = new ExpressionTableSource<ResourceUsageLogExpression>("Resource Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionA), this.GetResourceUsageSchema(), this.ResourceUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionA));
        this.ResourceStateLog = new ExpressionTableSource<ResourceStateLogExpression>("Resource State Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionB), this.GetResourceStateExpressions(), this.ResourceStates, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionB));
        this.ResourceCapacityLog = new ExpressionTableSource<CapacityLogExpression>("Resource Capacity Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionC), this.GetResourceCapacitySchema(), this.ResourceCapacities, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionC));
        this.TaskLog = new ExpressionTableSource<TaskLogExpression>("Task Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionD), this.GetTaskLogExpressions(), this.Tasks, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionD));
        this.TaskStateLog = new ExpressionTableSource<ProcessCollection>("Task State Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionE), this.GetTaskStateLogExpressions(), this.TaskStates, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionE));
        this.ResourceInfoLog = new ExpressionTableSource<InfoLogExpression>("Resource Info Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionF), this.GetInfoLogExpressions(), this.ResourceInfos, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionF));
        this.ConstraintLog = new ExpressionTableSource<ConstraintLogExpression>("Constraint Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionG), this.GetConstraintExpressions(), this.Constraints, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionG));
        this.TransporterUsageLog = new ExpressionTableSource<TransporterUsageLogExpression>("Transporter Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionH), this.GetTransporterUsageLogExpressions(), this.TransporterUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionH));
        this.MaterialUsageLog = new ExpressionTableSource<MaterialUsageExpression>("Material Usage Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionI), this.GetMaterialUsageLogExpressions(), this.MaterialUsages, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionI));
        this.InventoryReviewLog = new ExpressionTableSource<InventoryReviewExpression>("Inventory Review Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionJ), this.GetInventoryReviewExpressions(), this.InventoryReviews, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionJ));
        this.StateObservationLog = new ExpressionTableSource<StateObservationLogExpression>("State Observation Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionK), this.GetStateObservationLogExpressions(), this.StateObservations, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionK));
        this.TallyObservationLog = new ExpressionTableSource<TallyObservationLogExpression>("Tally Observation Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionL), this.GetTallyObservationLogExpressions(), this.TallyObservations, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionL));
        this.PeriodicOutputStatisticLog = new ExpressionTableSource<PeriodicOutputStatisticLogExpression>("Periodic Output Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionM), this.GetPeriodicOutputStatisticLogExpressions(), this.PeriodicOutputStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionM));
        this.PeriodicStateStatisticLog = new ExpressionTableSource<PeriodicStateLogExpression>("Periodic State Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionN), this.GetPeriodicStateLogExpressions(), this.PeriodicStateStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionN));
        this.PeriodicTallyStatisticLog = new ExpressionTableSource<PeriodicTallyLogExpression>("Periodic Tally Statistic Log", this, new Func<IModelLogs, object>(DelegateCache.Instance.SelectDerivedCollectionO), this.GetPeriodicTallyLogExpressions(), this.PeriodicTallyStatistics, new Func<IRowFilter, object>(DelegateCache.Instance.SelectDerivedCollectionO));
        // Only a non-root parent records this model among its children. A root parent instead
        // hands its ResourceLogic over below.
        if (!parentClass.IsRootClass())
          parentClass.ChildModels.Add(this);
        // Copying runs after all containers and table sources exist, so copied content has
        // somewhere to land, and it runs while the suspend scope is still open.
        this.CopyFrom(parentClass);
        // This assignment happens after CopyFrom, so for a root parent the shared ResourceLogic
        // object replaces whatever the copy set.
        if (parentClass != null && parentClass.IsRootClass())
          this.ResourceLogic = parentClass.ResourceLogic;
        // As in the root constructor, creation time is stamped last, still inside the suspend
        // scope.
        this.SetCreationTime(new DateTime?(this.CreateDefaultAuthor().GetClock().RightNowUTC));
      }
    }

    /// <summary>
    /// Returns null here. Derived types override it to supply the parent used when the derived
    /// constructor is given none.
    /// </summary>
    public virtual FacilityModel CreateNewBaseClassDefinition() => (FacilityModel) null;

    /// <summary>
    /// Builds a root definition with the class-level DefinitionName and TypeGuid, leaving only the
    /// runner and context to the caller.
    /// </summary>
    internal FacilityModel(ExperimentRunner runner, ModelContext appContext) : this(FacilityModel.DefinitionName, runner, FacilityModel.TypeGuid, appContext)
    {
    }

    /// <summary>
    /// Makes tl1 hold, in order, items equal under compare to the items of tl2. First it pairs each
    /// right index with a left index, then it moves or inserts left items position by position, and
    /// last it trims surplus left items from the end. Example: left [A,B,C] and right [C,A,D] pair
    /// as [2,0,-1]. Moving C to 0 gives [C,A,B], inserting D at 2 gives [C,A,D,B], and the trim
    /// removes B.
    /// </summary>
    private static void SynchronizeCollection<T, TL, TL2>(
      TL tl1,
      TL2 tl2,
      FacilityModel.CountSelector<TL> getCount,
      FacilityModel.ItemSelector<T, TL> getLeft,
      FacilityModel.ItemInserter<T, TL> addLeftAt,
      FacilityModel.ItemRemover<TL> moveLeft,
      Comparison<T> compare,
      FacilityModel.ItemTruncator<TL> removeLeft,
      FacilityModel.ItemMatcher<T, TL> processPair,
      FacilityModel.CountSelector<TL2> getCountRight,
      FacilityModel.ItemSelector<T, TL2> getRight)
    {
      // Counts are read once up front. The trim loop at the end reads the left count again, since
      // inserts change it.
      int num1 = getCount(tl1);
      int num2 = getCountRight(tl2);
      // For each right index, the left position of its paired item, or -1 when no unclaimed left
      // item compares equal.
      int[] numArray = new int[num2];
      // Marks left items already paired, so each left item is paired with at most one right item.
      bool[] flagArray = new bool[num1];
      for (int index = 0; index < numArray.Length; ++index)
      {
        numArray[index] = -1;
        // Fast path: an item already at the same position is kept there when it is unclaimed and
        // equal. It still has to be unclaimed, because an earlier right item may have taken it
        // through the scan below.
        if (num1 > index && !flagArray[index] && compare(getLeft(tl1, index), getRight(tl2, index)) == 0)
        {
          numArray[index] = index;
          flagArray[index] = true;
        }
        else
        {
          // This scan breaks on the first match. With duplicates, the first unclaimed equal left
          // item wins, and every later equal one is left unclaimed. For example, if left has two
          // equal items at 0 and 1, right index 1 claims left 0 and left 1 stays free for a later
          // right item.
          for (int i = 0; i < num1; ++i)
          {
            if (!flagArray[i] && compare(getLeft(tl1, i), getRight(tl2, index)) == 0)
            {
              numArray[index] = i;
              flagArray[i] = true;
              break;
            }
          }
        }
      }
      // Invariant: when position index1 is reached, left positions 0 to index1-1 already hold
      // right items 0 to index1-1, so every later paired item sits at index1 or beyond.
      for (int index1 = 0; index1 < numArray.Length; ++index1)
      {
        if (numArray[index1] != index1)
        {
          // An empty right index with no match gets a copy of the right item; a right sequence
          // longer than left is filled this way.
          if (numArray[index1] == -1)
          {
            addLeftAt(tl1, index1, getRight(tl2, index1));
            // The insert shifts every left item at index1 or beyond up by one. Entries of -1 stay
            // as they are because index1 is never negative.
            for (int index2 = 0; index2 < numArray.Length; ++index2)
            {
              if (numArray[index2] >= index1)
                ++numArray[index2];
            }
          }
          else
          {
            // By the invariant above, source is at least index1, so the move always pulls an item
            // forward.
            int source = numArray[index1];
            // moveLeft receives the from position and the to position, in that order; tl1 keeps
            // the same count.
            moveLeft(tl1, source, index1);
            // Taking the item out at source shifts later items down by one. For example, recorded
            // positions 4 and 5 with source 3 become 3 and 4.
            for (int index3 = 0; index3 < numArray.Length; ++index3)
            {
              if (numArray[index3] > source)
                --numArray[index3];
            }
            // Putting the item back in at index1 shifts items from index1 upward by one. Together
            // with the step above, positions past source end where they began and those between
            // index1 and source rise by one.
            for (int index4 = 0; index4 < numArray.Length; ++index4)
            {
              if (numArray[index4] >= index1)
                ++numArray[index4];
            }
          }
        }
        // processPair runs for every right position, including just-inserted items, and always
        // sees the left and right items now at that same position. It must not reorder or resize
        // tl1, because numArray still tracks positions in it.
        if (processPair != null)
        {
          // A MatchResult with a non-null Left hands its Left and Right to ApplyPipeline together
          // with the same delegates, so a paired item can have its own contents processed in turn.
          FacilityModel.MatchResult<T, TL> result = processPair(getLeft(tl1, index1), tl1, getRight(tl2, index1), tl2);
          if (result.Left != null)
            FacilityModel.ApplyPipeline<T, TL>(result.Left, result.Right, getCount, getLeft, addLeftAt, moveLeft, compare, removeLeft, processPair);
        }
      }
      // Every paired or inserted item now sits at positions 0 to num2-1, so only unpaired items
      // lie past the end. They are removed from the back until the count equals the right count;
      // an empty right side removes everything.
      for (num1 = getCount(tl1); num1 > num2; --num1)
        removeLeft(tl1, num1 - 1);
    }

    /// <summary>
    /// Overload for a right side held in an IList: it supplies the count and indexer delegates and
    /// forwards everything else unchanged.
    /// </summary>
    private static void SynchronizeCollection<T, TL>(
      TL tl,
      IList<T> list,
      FacilityModel.CountSelector<TL> getCount,
      FacilityModel.ItemSelector<T, TL> getLeft,
      FacilityModel.ItemInserter<T, TL> addLeftAt,
      FacilityModel.ItemRemover<TL> moveLeft,
      Comparison<T> compare,
      FacilityModel.ItemTruncator<TL> removeLeft,
      FacilityModel.ItemMatcher<T, TL> processPair)
    {
      TL tl1 = tl;
      IList<T> list1 = list;
      FacilityModel.CountSelector<TL> countSelector = getCount;
      FacilityModel.ItemSelector<T, TL> itemSelector = getLeft;
      FacilityModel.ItemInserter<T, TL> itemInserter = addLeftAt;
      FacilityModel.ItemRemover<TL> itemMover = moveLeft;
      Comparison<T> comparison = compare;
      FacilityModel.ItemTruncator<TL> itemTruncator = removeLeft;
      FacilityModel.ItemMatcher<T, TL> itemMatcher = processPair;
      // The count is read once by the three-parameter version, so the list must not grow or shrink
      // while synchronization runs, or later indexing can go out of range.
      FacilityModel.CountSelector<IList<T>> countRight = items => items.Count;
      FacilityModel.ItemSelector<T, IList<T>> itemRight = (items, index) => items[index];
      FacilityModel.SynchronizeCollection<T, TL, IList<T>>(tl1, list1, countSelector, itemSelector, itemInserter, itemMover, comparison, itemTruncator, itemMatcher, countRight, itemRight);
    }
  }
}
