using System;
using System.Collections.Generic;
using System.Threading;
using App.Diagnostics;
using App.Experimentation;
using App.Facility;
using PropertyGrid;

namespace AddInRegistry;

internal sealed partial class ExperimentRunner
{
	private readonly FacilityModel editTarget;

	private readonly global::AgentStatistics.ModelContext modelContext;

	private readonly DateParser itemDescriptor;

	private Action<IGridObject> reselectHandlers;

	private EventHandler modelChangedHandler;

	private EventHandler displayUnitsChangedHandler;

	private EventHandler facilityViewChanged;

	private EventHandler stateChanged;

	private EventHandler stateChanged3;

	private EventHandler<MessageEventArgs> statusChanged;

	private EventHandler refreshed;

	private EventHandler<ElementEventArgs> replacementRequested;

	private EventHandler<IntValueEventArgs> changedHandlers;

	private EventHandler<ElementChildEventArgs> tableAdded;

	private Action<Experiment2, int> tableChanged;

	private Action<Experiment2> tableRemoved;

	private Action completed;

	private ExperimentRunner parentRun;

	private ExperimentRunner nextRun;

	private string masterModelName;

	private string compareToModelName;

	private string label;

	private string interactiveDetail;

	private string resourceDispatchList;

	private string resourceUsage;

	private CancellationTokenSource cancelSource;

	private List<RuntimeWarning> pendingItems;

	private CallbackMode callbackMode;

	private int replicationIndex;

	private int completedReplications;

	private int selectedIndex = -1;

	private int previousIndex = -1;

	private int currentIndex = -1;

	private bool runAborted;

	private bool runnable;

	private bool isLocked;

	private bool useStepLevelTrace = true;

	private bool useProcessLevelTrace = true;

	private bool traceOn;

	private TraceType traceType;

	private bool traceResolveTableRow;

	private bool isNested;

	private bool endRequested;

	private bool interactionEnabled;

	private bool autoRun;

	private bool verboseMode;

	private int highRiskThreshold;

	private System.Drawing.Color errorColor;

	private System.Drawing.Color secondaryColor;

	private System.Drawing.Color accentColor;

	private Action<ExperimentRunner> deleted;

	private readonly System.ComponentModel.BindingList<Experiment2> elementList = new System.ComponentModel.BindingList<Experiment2>();

	private int mediumRiskThreshold;

	private string haltReason;

	private string publishUrl;

	private string publishName;

	private string publishDescription;

	private DateTime? resultsTimeStamp;

	private DateTime? planTimeStamp;

	private DateTime interactiveStartTime;

	private DateTime planningStartTime;

	private Guid interactiveRunId;

	private Guid planningRunId;

	private EventHandler<System.ComponentModel.CancelEventArgs> runStarting;

	private EventHandler runFinished;

	private ExperimentHandler warningReported;

	private EventHandler stopping;

	private EventHandler stopped;

	private EventHandler frameStarting;

	private EventHandler frameUpdating;

	private EventHandler frameFinished;

	private Action<SimulationRun> runInitialized;

	private EventHandler<ItemEventArgs> runResumed;

	private global::Dorvetec.WarningNotificationLevel warningLevel;

	private readonly global::App.ResourceLocations.UpdateLock closeGate = new global::App.ResourceLocations.UpdateLock(null);

	private readonly global::App.ResourceLocations.UpdateLock inputCollection = new global::App.ResourceLocations.UpdateLock(null);

	private readonly global::App.ResourceLocations.UpdateLock messageSink = new global::App.ResourceLocations.UpdateLock(null);

	private global::AgentStatistics.BreakpointList bindingItems;

	private global::App.Collections.PerformanceRecorder outputSettings;

	private global::App.Definitions.TargetPerformanceBindingList resourceStatistics;

	private global::App.Definitions.TableRowList statisticsCollector;

	private global::App.Model.DependencyBindingList entityLayers;

	private bool? isReadOnlyCache;

	private bool isDirty;

	private double cachedFrameInterval = -1;

	/// <summary>
	/// Seconds in one hour of simulated time, the unit the settings keep the frame interval in.
	/// </summary>
	private const double FrameIntervalScale = 3600.0;

	/// <summary>
	/// The top of the frame interval slider, whose values run from 0 to 100.
	/// </summary>
	private const int FrameSliderMaximum = 100;

	/// <summary>
	/// The element a model is saved as, and its attribute naming the definition the model runs.
	/// </summary>
	private const string ModelTag = "Model";

	private const string DefinitionTag = "Definition";

	private global::AgentStatistics.ScheduledItem animationEvent;

	private global::App.Expressions3.StatisticsReturnValueCollection primaryDispatcher;

	private global::App.Expressions3.StatisticsReturnValueCollection secondaryDispatcher;

	private IModelLogs resultsWriter;

	private IModelLogs planResultsWriter;

	private global::App.Definitions.TableReportStore resourceConstraints;

	private global::ValueProviders.StandardDashboard firstSectionView;

	private global::ValueProviders.ExperimentDashboard secondSectionView;

	/// <summary>
	/// Creates the runtime of the specified definition in the specified model context.
	/// </summary>
	public ExperimentRunner(FacilityModel definition, global::AgentStatistics.ModelContext context)
	{
		this.editTarget = definition;
		this.modelContext = context;
		this.itemDescriptor = new DateParser(() => definition.GetEventHub());
		this.runnable = definition.DefaultRunnable;
	}

	/// <summary>
	/// Creates the runtime of the specified definition, read into the specified project.
	/// </summary>
	public ExperimentRunner(AddInDataSource project, global::AgentStatistics.ModelContext context, ExperimentRunner parent, FacilityModel definition)
		: this(definition, context)
	{
		this.Model = project;
		this.parentRun = parent;
	}

	/// <summary>
	/// The project that holds this model. Once it is given one, the model tells those waiting for
	/// its project to open.
	/// </summary>
	public AddInDataSource Model
	{
		get => owningProject;
		set
		{
			owningProject = value;
			if (value != null)
				this.editTarget?.OnProjectOpened();
		}
	}

	private AddInDataSource owningProject;

	/// <summary>
	/// The run in progress, or null when none is.
	/// </summary>
	public SimulationRun ActiveModel { get; set; }

	/// <summary>
	/// Whether the run in progress animates (an interactive run does).
	/// </summary>
	public bool AnimationEnabled { get; private set; }

	/// <summary>
	/// The definition this runtime runs.
	/// </summary>
	public FacilityModel GetFacilityModel() => this.editTarget;

	public FacilityModel GetFacility() => this.GetFacilityModel();

	public FacilityModel GetModel() => this.GetFacilityModel();

	public FacilityModel GetDefinition() => this.GetFacilityModel();

	public FacilityModel GetModelDefinition() => this.GetFacilityModel();

	public FacilityModel GetUserDataSource() => this.GetFacilityModel();

	public FacilityModel Facility => this.GetFacilityModel();

	public FacilityModel GetPropertyGridContext() => this.GetFacilityModel();

	public global::App.Model.PropertyGridContext GetRootContext() => this.GetPropertyGridContext();

	public global::App.Model.PropertyGridContext GetGridContext() => this.GetPropertyGridContext();

	/// <summary>
	/// Whether the specified definition is the one this runtime edits.
	/// </summary>
	public bool IsEditingModel(FacilityModel definition) => object.ReferenceEquals(this.editTarget, definition);

	public bool IsActiveModel(FacilityModel definition) => this.IsEditingModel(definition);

	public bool SupportsFacilityView() => this.GetSupportsFacilityView();

	public AddInDataSource Project => this.Model;

	public global::AgentStatistics.ModelContext GetModelContext() => this.modelContext;

	public global::AgentStatistics.ModelContext ModelContext => this.GetModelContext();

	public global::AgentStatistics.ModelContext GetProject() => this.GetModelContext();

	public global::AgentStatistics.ModelContext GetExportScope() => this.GetModelContext();

	public global::AgentStatistics.ModelContext GetExportOptions() => this.GetModelContext();

	public global::AgentStatistics.ModelContext GetSystemRequirements() => this.GetModelContext();

	public global::AgentStatistics.ModelContext GetProjectDefinition() => this.GetModelContext();

	/// <summary>
	/// The mode of the run in progress; None when no run is.
	/// </summary>
	public RunMode GetRunMode() => this.ActiveModel?.GetRunMode() ?? RunMode.None;

	/// <summary>
	/// Whether this model can be run (written as Runnable="False" when it can't).
	/// </summary>
	public bool IsEnabled() => this.runnable;

	public bool GetRunnable() => this.IsEnabled();

	public void SetEnabled(bool value)
	{
		this.runnable = value;
	}

	/// <summary>
	/// Whether runs trace step level detail (written as UseStepLevelTrace only when off).
	/// </summary>
	public bool GetUseStepLevelTrace() => this.useStepLevelTrace;

	public bool UseStepLevelTrace() => this.GetUseStepLevelTrace();

	public void SetUseStepLevelTrace(bool value)
	{
		this.useStepLevelTrace = value;
	}

	/// <summary>
	/// Whether runs trace process level detail (written as UseProcessLevelTrace only when off).
	/// </summary>
	public bool GetUseProcessLevelTrace() => this.useProcessLevelTrace;

	public bool UseProcessLevelTrace() => this.GetUseProcessLevelTrace();

	public void SetUseProcessLevelTrace(bool value)
	{
		this.useProcessLevelTrace = value;
	}

	private void RaiseRefreshed() => this.RaiseRefreshed2();

	private string GetModelName() => this.GetObjectName();

	private System.Drawing.Image GetIconValue() => this.GetIcon();

	private bool GetModelLocked() => this.GetLocked();

	private void SetModelLocked(bool value) => this.SetLocked2(value);

	private bool GetHasFacilityView() => this.GetSupportsFacilityView();

	private void SetHasFacilityView(bool value) => this.SetSupportsFacilityView(value);

	private bool GetReadOnlyFlag() => this.GetUseDefault();

	private void SetReadOnlyFlag(bool value) => this.SetUseDefault(value);

	private bool GetHiddenFlag() => this.GetAllowZero();

	private void SetHiddenFlag(bool value) => this.SetAllowZero(value);

	private bool GetPinnedFlag() => this.GetHideInactive();

	private void SetPinnedFlag(bool value) => this.SetHideInactive(value);

	private bool GetSealedFlag() => this.GetShowLabels();

	private void SetSealedFlag(bool value) => this.SetShowLabels(value);

	private bool GetFrozenFlag() => this.GetIsActive();

	private void SetFrozenFlag(bool value) => this.SetIsActive(value);

	private void SetModelName(string name) => this.SetName(name);

	public FacilityModel GetActiveModel() => this.GetFacilityModel();

	public FacilityModel GetLogs() => this.GetFacilityModel();

	public FacilityModel GetLogExpressions() => this.GetFacilityModel();

	public AddInDataSource HWG => this.Model;

	public global::AgentStatistics.ModelContext aZ() => this.GetModelContext();

	/// <summary>
	/// The edition and license capabilities of the model's context, which decide the property
	/// items shown and the settings that may be changed.
	/// </summary>
	public global::Engine.ExportSettings GetOptions() => global::Engine.ExportSettings.A(this.GetModelContext());

	private global::Engine.ExportSettings GetEdition() => this.GetOptions();

	public global::Engine.ExportSettings Ba() => this.GetOptions();

	/// <summary>
	/// The capabilities that decide whether plan results are saved with the model.
	/// </summary>
	public global::Engine.ExportSettings GetPlanSettings() => this.GetOptions();

	private global::AgentStatistics.ModelContext GetLicense() => this.GetModelContext();

	/// <summary>
	/// Whether a run exists (built and not yet released), whatever its state.
	/// </summary>
	public bool Be() => this.ActiveModel != null;

	/// <summary>
	/// Whether a run has been built, the state every run state but stopped needs.
	/// </summary>
	public bool IsInitialized() => this.Be();

	public SimulationRun DtE => this.ActiveModel;

	public string dWE => this.HaltReason;

	public AddInDataSource dWD => this.Model;

	public bool IsBusy() => this.IsRunEnding();

	public global::AutoCompleteProviders.UnitFilter GetUnitFilterHolder() => this.GetCurrencyOptions();

	public IModelLogs GetPlanLogs() => this.PlanResultsWriter();

	public IModelLogs GetPlanningLogs() => this.PlanResultsWriter();

	public IModelLogs GetInteractiveLogs() => this.ResultsWriter();

	/// <summary>
	/// Whether runs write a trace (the model's Trace element).
	/// </summary>
	public bool IsTraceOn() => this.traceOn;

	public void SetTraceOn(bool value)
	{
		this.traceOn = value;
	}

	/// <summary>
	/// What a trace covers (the model's TypeOfTrace element).
	/// </summary>
	public TraceType GetTraceType() => this.traceType;

	public void SetTraceType(TraceType value)
	{
		this.traceType = value;
	}

	/// <summary>
	/// Whether a trace tells how table rows were resolved (the model's TraceResolveTableRow element).
	/// </summary>
	public bool GetTraceResolveTableRow() => this.traceResolveTableRow;

	public void SetTraceResolveTableRow(bool value)
	{
		this.traceResolveTableRow = value;
	}

	/// <summary>
	/// Whether breakpoints set from outside the program stop runs (written only when on).
	/// </summary>
	public bool EnableExternalBreakpoints { get; set; }

	public bool DUk
	{
		get => this.EnableExternalBreakpoints;
		set => this.EnableExternalBreakpoints = value;
	}

	private string GetSecondaryName() => this.GetDetails();

	private void SetSecondaryName(string value) => this.SetDetails(value);

	private string GetSecondaryDescription() => this.GetNotes();

	private void SetSecondaryDescription(string value) => this.SetNotes(value);

	private double GetEpsilon() => this.GetMinimumValue();

	private void SetEpsilon(double value) => this.SetMinimumValue(value);

	private bool IsToleranceVisible() => this.IsExactComparison();

	private bool IsEpsilonVisible() => this.IsInexactComparison();

	private bool CanEditResourceLogic() => this.IsEditable2();

	private bool IsInteractionDisabled() => this.IsNotTraced();

	private int GetUpdateCountValue() => this.GetRevision();

	private bool IsLoadActionVisible() => this.CanRunInstance();

	private bool IsLoadActionEnabled() => this.CanRunModel();

	private string GetPortalLink() => this.PublishUrl();

	private string GetPortalDescription() => this.PublishDescription();

	/// <summary>
	/// Messages of table imports and runs; Default opens an operation, CSharp ends it.
	/// </summary>
	public event EventHandler<global::AddInContexts.StatusMessageEventArgs> DebugModelOutputEvent;

	/// <summary>
	/// Messages of table and log exports; Default opens an export, CSharp ends it.
	/// </summary>
	public event EventHandler<global::AddInContexts.StatusMessageEventArgs> ResultsModelOutputEvent;

	/// <summary>
	/// Messages that the model's scripts log.
	/// </summary>
	public event EventHandler<global::Engine.StringEventArgs> AutomationScriptLogEvent;

	/// <summary>
	/// Reports the state of an import to the import output.
	/// </summary>
	public void A(string message, global::AddInContexts.ScriptLanguage messageType)
	{
		this.DebugModelOutputEvent?.Invoke(this, new global::AddInContexts.StatusMessageEventArgs(message, messageType));
	}

	/// <summary>
	/// Reports the state of an export to the export output.
	/// </summary>
	public void a(string message, global::AddInContexts.ScriptLanguage messageType)
	{
		this.ResultsModelOutputEvent?.Invoke(this, new global::AddInContexts.StatusMessageEventArgs(message, messageType));
	}

	public void ReportProgress(string message, global::AddInContexts.ScriptLanguage messageType) => this.A(message, messageType);

	public void ReportStatus(string message, global::AddInContexts.ScriptLanguage messageType) => this.a(message, messageType);

	public void SetStatus(string message, global::AddInContexts.ScriptLanguage messageType) => this.a(message, messageType);

	private void RaiseLogged(string message)
	{
		this.AutomationScriptLogEvent?.Invoke(this, new global::Engine.StringEventArgs(message));
	}

	/// <summary>
	/// Adds a handler told as a run is being released, before it is disposed.
	/// </summary>
	public void AddRunEnding(EventHandler value)
	{
		this.stopping += value;
	}

	/// <summary>
	/// Adds a handler told once a run has been released.
	/// </summary>
	public void AddRunReset(EventHandler value)
	{
		this.stopped += value;
	}

	public void b(EventHandler value)
	{
		this.stopped -= value;
	}

	public void AddMoved(Action<ExperimentRunner> value)
	{
		this.deleted += value;
	}

	/// <summary>
	/// Adds a handler told when the runner's lock state changes (the runner's one event that
	/// hands the runner itself).
	/// </summary>
	public void AddCompleted(Action<ExperimentRunner> value) => this.AddMoved(value);

	/// <summary>
	/// Adds a handler told of each message the runner logs (the export messages around a run),
	/// with the message's text.
	/// </summary>
	public void AddCompleted(Action<string> value)
	{
		this.AutomationScriptLogEvent += (sender, e) => value(e.Message);
	}

	/// <summary>
	/// Adds a handler asked before each run starts; setting Cancel stops the run (ConfirmRun).
	/// </summary>
	public void AddRunStarting(System.ComponentModel.CancelEventHandler value)
	{
		this.runStarting += new EventHandler<System.ComponentModel.CancelEventArgs>(value);
	}

	public void RemoveMoved(Action<ExperimentRunner> value)
	{
		this.deleted -= value;
	}

	/// <summary>
	/// Adds a handler told of each new run once it is built, before its logic is reset.
	/// </summary>
	public void AddCompleted(Action<SimulationRun> value)
	{
		this.runInitialized += value;
	}

	public void RemoveCompleted(Action<SimulationRun> value)
	{
		this.runInitialized -= value;
	}

	private void A(SimulationRun run)
	{
		this.runInitialized?.Invoke(run);
	}

	/// <summary>
	/// Adds a handler told each time the run goes on, with the kind of run (interactive, fast or silent).
	/// </summary>
	public void AddReplacementRequested(EventHandler<ItemEventArgs> value)
	{
		this.runResumed += value;
	}

	public void RemoveReplacementRequested(EventHandler<ItemEventArgs> value)
	{
		this.runResumed -= value;
	}

	public void AddResumed(EventHandler<ItemEventArgs> value) => this.AddReplacementRequested(value);

	public void RemoveResumed(EventHandler<ItemEventArgs> value) => this.RemoveReplacementRequested(value);

	private void A(ModelItem runningMode)
	{
		this.runResumed?.Invoke(this, new ItemEventArgs(runningMode));
	}

	public void AddFrameStarting(EventHandler value)
	{
		this.frameStarting += value;
	}

	public void AddFrameUpdating(EventHandler value)
	{
		this.frameUpdating += value;
	}

	public void AddFrameFinished(EventHandler value)
	{
		this.frameFinished += value;
	}

	/// <summary>
	/// Shows the run's current state as one frame: the frame starts, the views update, and the frame
	/// finishes, in that order.
	/// </summary>
	private void NotifyUpdated()
	{
		this.frameStarting?.Invoke(this, EventArgs.Empty);
		this.frameUpdating?.Invoke(this, EventArgs.Empty);
		this.frameFinished?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// How warnings of a run are reported (as warnings, or as run-time errors).
	/// </summary>
	public global::Dorvetec.WarningNotificationLevel BE() => this.warningLevel;

	public global::Dorvetec.WarningNotificationLevel GetResourceState() => this.BE();

	public void SetWarningLevel(global::Dorvetec.WarningNotificationLevel value)
	{
		this.warningLevel = value;
	}

	public FacilityModel GetModelData() => this.GetFacilityModel();

	public FacilityModel GetContext() => this.GetFacilityModel();

	public bool Contains(FacilityModel definition) => this.IsEditingModel(definition);

	public AddInDataSource DataSource => this.Model;

	public global::AgentStatistics.ModelContext GetFrameworkSymbolTable() => this.GetModelContext();

	public global::AgentStatistics.DashboardDataStore GetDashboardDataStore(SectionKind kind) => this.GetSectionView(kind);

	public static string Decrypt(string encrypted, string password = null) => DecryptString(encrypted, password);

	private RunOptions runtimeErrorHandler;

	/// <summary>
	/// Where the runs of this model send run-time expression errors (SimulationRun invokes it).
	/// The controller sets its own handler when it wires the model; until then ReportError
	/// writes the error out and throws it.
	/// </summary>
	public RunOptions Dtf
	{
		get { return this.runtimeErrorHandler ?? new RunOptions(this.ReportError); }
		set { this.runtimeErrorHandler = value; }
	}

	public void A(System.Xml.XmlWriter xmlWriter, global::Parsing.XmlWriteContext context, AddInDataSource.ModelWriteHandler writeModel, AddInDataSource.XmlWriteContext experimentContext) => this.WriteXml(xmlWriter, context, writeModel, experimentContext);

	public static ExperimentRunner A(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, AddInDataSource project, ExperimentRunner parent, Priority priority, AddInDataSource.ExtraReaderDelegate readModelDel, AddInDataSource.CustomReaderHandler readExperimentDel, global::AgentStatistics.ModelContext modelContext) => ReadModel(reader, context, project, parent, priority, readModelDel, readExperimentDel, modelContext);

	/// <summary>
	/// Marks the runner changed since it was last read, so the change is saved.
	/// </summary>
	public void MarkDirty()
	{
		this.isDirty = true;
	}

	private void ClearDirty()
	{
		this.isDirty = false;
	}

	private double GetUpdateIntervalValue() => this.GetSettings().GetUpdateInterval();

	private void SetUpdateInterval(double value) => this.GetSettings().SetUpdateInterval(value);

	private string GetTimeUnits() => global::Csv.UnitConverter.GetUnitName(global::Dorvetec.DorvetecEnums.UnitType.Time, this.GetSettings().GetTimeUnitIndex());

	private void SetTimeUnits(string units) => this.GetSettings().SetTimeUnitIndex(global::Csv.UnitConverter.GetUnitIndex(global::Dorvetec.DorvetecEnums.UnitType.Time, units, false));

	private string[] GetTimeUnitNames() => global::Csv.UnitConverter.GetUnitNames(global::Dorvetec.DorvetecEnums.UnitType.Time, this.GetUnitFilterHolder());

	private bool GetUpdateEnabled() => this.GetSettings().IsUpdateEnabled();

	private void SetUpdateEnabled(bool value) => this.GetSettings().SetUpdateEnabled(value);

	private int GetReplicationLimit() => this.GetSettings().GetReplicationLimit();

	private void SetReplicationLimit(int value) => this.GetSettings().SetReplicationLimit(value);

	private double GetStartOffset() => this.GetSettings().GetStartOffset();

	private void SetStartOffset(double value) => this.GetSettings().SetStartOffset(value);

	/// <summary>
	/// The model this runtime runs: the definition whose options and tables the commands read.
	/// </summary>
	public FacilityModel GetOwnerModel() => this.GetFacilityModel();

	public FacilityModel GetDataManager() => this.GetFacilityModel();

	/// <summary>
	/// True while a run exists, when editing commands on the model stay disabled.
	/// </summary>
	public bool IsInstancesObjectContext() => this.IsRunning();

	/// <summary>
	/// The run of this runtime, or null while none is built.
	/// </summary>
	public SimulationRun Facade => this.ActiveModel;

	/// <summary>
	/// The run whose breakpoint states are shown; null while none is built.
	/// </summary>
	public SimulationRun ListState => this.ActiveModel;

	/// <summary>
	/// Whether breakpoints of other projects stop this runtime's runs.
	/// </summary>
	public bool IsDebugging => this.EnableExternalBreakpoints;

	/// <summary>
	/// Whether the run of this runtime is an interactive one.
	/// </summary>
	public bool IsInteractive => this.GetRunMode() == RunMode.InteractiveMode;

	/// <summary>
	/// Whether a run is built, so edits to the model must also reach its running copy.
	/// </summary>
	public bool UpdateLogResourceUsage() => this.Be();

	/// <summary>
	/// Currency exchange rates feed the display conversions, so a change to them refreshes what
	/// the displayed values are converted with.
	/// </summary>
	public void RaiseConversionsChanged() => this.RefreshDisplayUnits();

	/// <summary>
	/// Builds a fresh run in the mode given, so a caller can schedule on it from the run start.
	/// </summary>
	public void PrepareRun(RunMode runMode, bool cloneHookItems) => this.RestartRun(runMode, cloneHookItems);

	/// <summary>
	/// The watch list refreshes its values when the display units they are shown in change.
	/// </summary>
	public void AddValuesChanged(EventHandler handler) => this.AddDisplayUnitsChanged(handler);

	public void RemoveValuesChanged(EventHandler handler) => this.RemoveDisplayUnitsChanged(handler);

	/// <summary>
	/// A view that follows the run is shown once a run has been built and reset, and hidden once
	/// the run has been released.
	/// </summary>
	public void AddSelectedHandler(EventHandler handler) => this.AddReplacementRequested(handler);

	public void RemoveSelectedHandler(EventHandler handler) => this.RemoveReplacementRequested(handler);

	public void AddDeselectedHandler(EventHandler handler) => this.AddRunReset(handler);

	public void RemoveDeselectedHandler(EventHandler handler) => this.b(handler);

	/// <summary>
	/// Whether transfer messages of a run are shown: only an animated run shows them.
	/// </summary>
	public bool BW() => this.AnimationEnabled;

	/// <summary>
	/// Whether a run is built whose current and next steps can be gone to.
	/// </summary>
	public bool HasWatchItems() => this.Be();

	/// <summary>
	/// Whether this runtime is not one of its project's models.
	/// </summary>
	public bool IsDetached() => this.Model == null || !this.Model.Runners.Contains(this);

	/// <summary>
	/// The run whose execution a bulk change of the model holds back; null while none is built.
	/// </summary>
	public SimulationRun GetActiveSet() => this.ActiveModel;
}
