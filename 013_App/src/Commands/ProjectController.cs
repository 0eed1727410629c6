/*
 * Ties one project workbench session together: the constructor takes the host window and a model
 * context, builds the command manager, registers its commands with their handlers and hooks the
 * project document so that models, experiments and symbols keep their views and handlers. Run and
 * add-in events end in RaiseStateChanged, which calls the stateChanged listeners, refreshes the
 * license status and then calls the command manager's UpdateAll. A busy lock holds
 * SetDefaultModelView back until it is released. Script run errors throw at once or are collected
 * while the refresh lock is held. Public helpers find commands by identifier to execute, queue,
 * set or query them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using AddInContexts;
using AddInRegistry;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Caching;
using App.Diagnostics;
using App.Drawing;
using App.Edits;
using App.Elements;
using App.Experimentation;
using App.ListViews;
using App.Model;
using App.Model2;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Support2;
using App.ViewStates;
using AutoCompleteProviders;
using Csv;
using Displays;
using Engine;
using Parsing;
using Presentation;
using ItemEventArgs = App.Diagnostics.ItemEventArgs;
using PropertyGrid;
using Dorvetec.Subdermal;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// The view type ResetViews asks the view router for when the controller starts or its
        /// views are reset; the enum value is written as a cast number, not as a member name.
        /// </summary>
        private const Dorvetec.DorvetecEnums.AppViewType StartAppView = (Dorvetec.DorvetecEnums.AppViewType)1;
        /// <summary>
        /// The view type ApplyDesignMode asks the view router for when design mode is switched on,
        /// after the tree selection has been saved and the active model, experiment and scenario
        /// cleared.
        /// </summary>
        private const Dorvetec.DorvetecEnums.AppViewType DesignAppView = (Dorvetec.DorvetecEnums.AppViewType)2;
        /// <summary>
        /// The project view type HandleViewAction shows, with an empty string, for ImportMode.Skip
        /// just before it raises a state change.
        /// </summary>
        private const Dorvetec.DorvetecEnums.ProjectViewType DefaultProjectView = (Dorvetec.DorvetecEnums.ProjectViewType)1;

        /// <summary>
        /// Listeners added and removed through the plain EventHandler overloads of AddViewRefreshed
        /// and RemoveViewRefreshed. The field is only ever replaced by the compare-and-exchange
        /// helpers, so two threads subscribing at the same moment both end up in the invocation
        /// list.
        /// </summary>
        private EventHandler runStateChanged;
        /// <summary>
        /// The workbench given to the constructor. The constructor and most members test it for
        /// null before use, and every accessor from GetHostWindow to Repository hands back this
        /// same reference.
        /// </summary>
        private IWorkbenchServices host;
        /// <summary>
        /// Stored and returned by SetSyncContext and GetSyncContext exactly as given; null is
        /// accepted and nothing in this class checks it.
        /// </summary>
        private SynchronizationContext syncContext;
        /// <summary>
        /// Never null once constructed: a null model context passed to the constructor is replaced
        /// by a new one, so GetServices, GetDefault and GetEntityPaster can be dereferenced without
        /// a check.
        /// </summary>
        private readonly ModelContext services;
        /// <summary>
        /// Made once in the constructor from the model context and handed out by GetEngine and
        /// Options. The bool its ao returns decides whether the document settings and options items
        /// are shown, and its HsB text, when not empty, becomes the information notice in
        /// HandleViewAction.
        /// </summary>
        private readonly ExportSettings commandProvider;
        /// <summary>
        /// The project tree's model. ApplyDesignMode saves and then clears its selection on
        /// entering design mode, and restores that selection on leaving it.
        /// </summary>
        private ProjectTreeModel viewState;
        /// <summary>
        /// Stays null until GetViewRouter's first call creates it; read it only through that
        /// method.
        /// </summary>
        private ViewSelector selectionTracker;
        /// <summary>
        /// The project-changed, element, status, run, panel and selection handlers here are each
        /// made once in the constructor and kept in fields, so the exact delegate instances handed
        /// to the document and to each runner remain at hand for detaching later rather than being
        /// rebuilt on every attach.
        /// </summary>
        private EventHandler<ItemEventArgs> onProjectChanged;
        private Action<ExperimentRunner> onElementChanged;
        private EventHandler<ElementChildEventArgs> onStatusChanged;
        private Action<Experiment2> onRunChanged;
        /// <summary>
        /// onPanelChanged and onSelectionChanged go onto the document's extension store in
        /// AttachView: the first on SymbolAdded, the second on Removed.
        /// </summary>
        private EventHandler<SymbolList.SymbolEventArgs> onPanelChanged;
        private EventHandler<ValueEventArgs<SymbolDefinition>> onSelectionChanged;
        /// <summary>
        /// The one handler AddSelectionChanged stores; a later call replaces it rather than adding
        /// to it, and InvokeCommandHandler does nothing while it is null.
        /// </summary>
        private Action<CommandManager> commandHandler;
        /// <summary>
        /// Called first by OnStateChanged, ahead of the license status refresh and the command
        /// updates; changed only through the compare-and-exchange helpers.
        /// </summary>
        private EventHandler stateChanged;
        /// <summary>
        /// Created in the constructor before RegisterCommands fills it; every command helper from
        /// ExecuteCommand to IsCommandVisible looks commands up in its collection.
        /// </summary>
        private CommandManager commandDispatcher;
        private ModelSession commandHost;
        private readonly AutoRecovery viewFactory;
        private const int defaultViewCount = 2;
        private object activeObject;
        private ExperimentRunner activeElement;
        private Experiment2 activeExperiment;
        private SymbolDefinition activeScenario;
        private ObjectSelectionListener optionsLink;
        /// <summary>
        /// Read by IsRunStateActive; b sets it to null when the closing symbol's view set answers
        /// true from its A for this key.
        /// </summary>
        private object activeViewKey;
        /// <summary>
        /// May be null; IsRunStateActive then reports false instead of consulting it.
        /// </summary>
        private ProjectViewRegistry primaryViewHost;
        /// <summary>
        /// Listeners added and removed through the ProgressArgs overloads of AddViewRefreshed and
        /// RemoveViewRefreshed, kept apart from runStateChanged and updated with the same
        /// compare-and-exchange loop.
        /// </summary>
        private EventHandler<ProgressArgs> progressChanged;
        private object[] pendingArgs;
        private IndexChangeCommand documentModel;
        private int operationCount;
        private IResourceLoader primarySnapshot;
        private IResourceLoader secondarySnapshot;
        private IResourceLoader tertiarySnapshot;
        private IResourceLoader lastSnapshot;
        /// <summary>
        /// These menu item lists are static, so a single set is shared by every controller in the
        /// process and outlives any one project or controller.
        /// </summary>
        private static List<IMenuItem> commandQueue;
        private static List<IMenuItem> undoStack;
        private static List<IMenuItem> redoStack;
        private static List<IMenuItem> recentCommands;
        private static List<IMenuItem> addTablePropertyItems;
        private static List<IMenuItem> addTablePropertyItemsAlt;
        private static List<IMenuItem> addTablePropertyItemsOther;
        private static List<IMenuItem> changeToTablePropertyItems;
        private static List<IMenuItem> changeToTablePropertyItemsAlt;
        private static List<IMenuItem> bufferedActions;
        /// <summary>
        /// Tested by ApplyDesignMode: true takes the design view path that clears the active items,
        /// false only restores the saved tree selection.
        /// </summary>
        private bool isDesignMode;
        private string searchText;
        private Action<FreeSpaceSteeringModel> BeforeProjectSwitch;
        private Action<FreeSpaceSteeringModel> ProjectSwitched;
        private Action<FreeSpaceSteeringModel> BeforeProjectRead;
        private Action<ExperimentRunner> onElementSelected;
        private Action<Experiment2> experimentChanged;
        private Action<SymbolDefinition> ExperimentRemoved;
        private Action<FreeSpaceSteeringModel> ProjectSaved;
        private bool isBusy;
        /// <summary>
        /// Created in the constructor only after onProjectChanged, with the completion handler's
        /// Complete as its release action, so the document's list changes and the lock's release
        /// reach the same completion object.
        /// </summary>
        private UpdateLock busyIndicator;
        private Action<string> FileSaved;
        private bool isClosing;
        private System.Drawing.Image iconOpen;
        private System.Drawing.Image iconSave;
        private System.Drawing.Image iconRun;
        private System.Drawing.Image iconQuaternary;
        private System.Drawing.Image iconPause;
        private string gcStatusText;
        private System.Drawing.Image thumbnail;
        private System.Drawing.Image placeholder;
        private IObjectListView circleGaugeLook;
        private IObjectListView linearGaugeLook;
        private IObjectListView pieLook;
        private IObjectListView barLook;
        private IObjectListView plotLook;
        private ProjectObjectList resourceLook;
        private IObjectListView auxPanel;
        private SymbolDefinition pendingSelection;
        private string pendingName;
        private System.Drawing.Image overlayImage;
        private SymbolResourceList summaryView;
        private PlanSelectionList layoutSettings;
        private IObjectListView dockPanel;
        private MaterialResourceLoader exportOptions;
        private MaterialBase zoomPolicy;
        private System.Drawing.Image badgeImage;
        private SkyBoxResourceLoader jobView;
        private IObjectListView headerPanel;
        private IObjectListView footerPanel;
        private IObjectListView sidePanel;
        private IObjectListView menuPanel;
        private PathDecoratorLoader hostBinding;
        private ViewTracker<PathDecorator, PathDecoratorEditor> resultCache;
        private UpdateLock loadingIndicator;
        private Tuple<IGridObject, PropertyGridContext> pairedItem;
        private readonly PropertyGridController dataBinder;
        private Action<IGridObject> onItemChanged;
        private UpdateLock progressIndicator;
        private bool isReadOnly;
        private ScheduledItem activeRun;
        private System.Drawing.Image previewImage;
        private System.Drawing.Image infoImage;
        private IHostProvider outputBuffer;
        private const int ThumbnailSize = 64;
        private int retryCount;
        private System.Drawing.Image errorImage;
        private System.Drawing.Image warningImage;
        private bool isInitialized;
        private bool isClosing2;

        /// <summary>
        /// The messages ValidateAndRecord collects while errors are being collected; each such call
        /// appends one string, with no check for duplicates.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// An update lock with no release action; ValidateAndRecord passes it to
        /// ErrorReporter.TryBuildMessage on every call.
        /// </summary>
        private readonly UpdateLock activityIndicator = new UpdateLock(null);
        private Dictionary<ExperimentRunner, AutoCompleteProvider> elementViews = new Dictionary<ExperimentRunner, AutoCompleteProvider>();
        /// <summary>
        /// The view manager of each model, keyed by the model's runner. DocumentHooks looks its
        /// runner up here to close an element's view on delete and to retitle the views on rename,
        /// and does nothing when the runner has no entry.
        /// </summary>
        private Dictionary<ExperimentRunner, ModelViewManager> elementStates = new Dictionary<ExperimentRunner, ModelViewManager>();
        /// <summary>
        /// The view set of each experiment; RefreshExperimentView retitles it when the experiment
        /// is renamed, and an experiment without an entry is simply skipped.
        /// </summary>
        private Dictionary<Experiment2, ExperimentViewSet> runResults = new Dictionary<Experiment2, ExperimentViewSet>();
        /// <summary>
        /// The view tabs of each symbol; b closes, disposes and removes the entry when the symbol
        /// leaves the project, and OnSymbolViewChanged retitles the tabs on a rename.
        /// </summary>
        private Dictionary<SymbolDefinition, SymbolViewTabs> selectionStates = new Dictionary<SymbolDefinition, SymbolViewTabs>();
        private NotificationKind displayDefaults = NotificationKind.Option1;
        private DateTime lastActivity = DateTime.MinValue;
        private ChangeTracker loadTracker = new ChangeTracker(ChangeTracker.EmptyColor);
        private List<IImporterInfo> outputItems = new List<IImporterInfo>();
        /// <summary>
        /// 104857600 bytes is 100 × 1024 × 1024, that is 100 MiB.
        /// </summary>
        private int maxBufferBytes = 104857600;
        private List<IGeometrySource2> outputLines = new List<IGeometrySource2>();
        /// <summary>
        /// readonly fixes only the outer dictionary's reference; the nested dictionaries and their
        /// entries can still be added, replaced and removed.
        /// </summary>
        private readonly Dictionary<object, Dictionary<object, RepeatingPropertyController>> bindingCache = new Dictionary<object, Dictionary<object, RepeatingPropertyController>>();
        private ChangeTracker saveTracker = new ChangeTracker(ChangeTracker.EmptyColor);
        private readonly UpdateLock idleIndicator = new UpdateLock(null);
        private ChangeTracker closeTracker = new ChangeTracker(ChangeTracker.EmptyColor);
        private ChangeTracker exitTracker = new ChangeTracker(ChangeTracker.EmptyColor);

        /// <summary>
        /// The EventHandler and EventHandler&lt;ProgressArgs&gt; overloads pick their field by
        /// delegate type: this one stores into runStateChanged. Adding the same handler twice makes
        /// it run twice, and each matching Remove takes one copy out.
        /// </summary>
        public void AddViewRefreshed(EventHandler handler)
        {
            CombineHandler(ref runStateChanged, handler);
        }

        public void RemoveViewRefreshed(EventHandler handler)
        {
            RemoveFromHandler(ref runStateChanged, handler);
        }

        /// <summary>
        /// This overload stores into progressChanged, a field separate from runStateChanged, so
        /// removing through one overload never touches the listeners added through the other.
        /// </summary>
        public void AddViewRefreshed(EventHandler<ProgressArgs> handler)
        {
            CombineHandler(ref progressChanged, handler);
        }

        public void RemoveViewRefreshed(EventHandler<ProgressArgs> handler)
        {
            RemoveFromHandler(ref progressChanged, handler);
        }

        /// <summary>
        /// Every accessor from here to Repository returns this same host reference, null included;
        /// none of them creates or caches anything, so assigning host changes what all of them
        /// return.
        /// </summary>
        public IWorkbenchServices GetHostWindow() => host;

        public IWorkbenchServices A() => this.GetHostWindow();

        // The host window under the names the script, state and report views use.
        public IWorkbenchServices GetApplication() => this.GetHostWindow();

        public IWorkbenchServices GetLocalEditor() => this.GetHostWindow();

        public IWorkbenchServices ProjectTab() => this.GetHostWindow();

        public IWorkbenchServices Repository() => this.GetHostWindow();

        /// <summary>
        /// g and b both go through GetProjectContext; b reads Document from it, and that document
        /// may be null, a case SetDefaultModelView allows for.
        /// </summary>
        public ModelSession g() => this.GetProjectContext();

        public FreeSpaceSteeringModel b() => this.GetProjectContext().Document;

        /// <summary>
        /// Kept as given, null included; nothing in this class checks or captures it.
        /// </summary>
        public SynchronizationContext GetSyncContext() => syncContext;

        public void SetSyncContext(SynchronizationContext value) => syncContext = value;

        public ModelContext GetServices() => services;

        // The model context that pasted and loaded fragments are read against, under the names
        // the list views use.
        public ModelContext GetDefault() => this.GetServices();

        public ModelContext GetEntityPaster() => this.GetServices();

        /// <summary>
        /// Holds the busy lock (the one OpenProject holds while a project loads) for the life of
        /// the returned scope; when the last holder lets go, the completion handler sets the
        /// default model view once.
        /// </summary>
        public IDisposable BeginBatchUpdate() => busyIndicator.b();

        // The busy scope a progress handle holds, under the name CreateProgressHandle uses.
        private IDisposable BeginProgressScope() => this.BeginBatchUpdate();

        /// <summary>True while the busy lock is held (a project load or a batch update).</summary>
        public bool IsRefreshSuppressed() => busyIndicator.IsHeld();

        /// <summary>
        /// The readonly settings object made in the constructor; the same instance is returned for
        /// the controller's whole life.
        /// </summary>
        public ExportSettings GetEngine() => commandProvider;

        // The session's options under the name the entity states grid reads its watch-window
        // option from: the engine settings, which hold the application's option flags.
        public ExportSettings Options() => GetEngine();

        /// <summary>
        /// Order matters throughout: the handler delegates are made before AttachView attaches
        /// them, RegisterCommands runs after the command manager exists, and ResetViews runs last,
        /// when every field it can reach has been assigned.
        /// </summary>
        public ProjectController(IWorkbenchServices workbench, ModelContext modelContext)
        {
            // The completion handler is made first because onProjectChanged and the busy lock both
            // take members of it.
            CompletionHandler completion = new CompletionHandler();
            // Owner is set to this controller before any of the handler's members are handed out.
            completion.Owner = this;
            host = workbench;
            // Must stay ahead of the ExportSettings line, which reads the context back through
            // GetServices.
            services = modelContext ?? new ModelContext();
            commandProvider = ExportSettings.A(GetServices());
            // AutoRecovery and CommandManager receive this controller before the icons, handler
            // delegates, busy lock and views exist; anything they read from it during their own
            // construction sees those fields still at their default values.
            viewFactory = new AutoRecovery(this);
            commandDispatcher = new CommandManager(this);
            LoadStandardIcons();
            // OnCompleted is assigned only after the icons are loaded; until this line the
            // completion handler has no completion action.
            completion.OnCompleted = new Action(SetDefaultModelView);
            onProjectChanged = new EventHandler<ItemEventArgs>(completion.HandleEvent);
            // IsRefreshSuppressed, BeginBatchUpdate and SetDefaultModelView need this lock, so
            // none of them may run before this line.
            busyIndicator = new UpdateLock(new Action(completion.Complete));
            onElementChanged = new Action<ExperimentRunner>(ReleaseViewResources);
            onStatusChanged = new EventHandler<ElementChildEventArgs>(OnLoadedModelChanged);
            onRunChanged = new Action<Experiment2>(ReleaseExperimentResources);
            onPanelChanged = new EventHandler<SymbolList.SymbolEventArgs>(OnSymbolSelectionChanged);
            onSelectionChanged = new EventHandler<ValueEventArgs<SymbolDefinition>>(OnSymbolChanged);
            // GetPythonDebugFactory goes to the context under the ModelKeys.dqB key as a function
            // from the context to a log-options factory. The context argument is not read, and
            // each call of the returned function looks at ActiveRun afresh, so the debug flag
            // reflects whichever model is active at the time of that call.
            GetServices().A<Func<LogOptions>>(ModelContext.ModelKeys.dqB, new Func<ModelContext, Func<LogOptions>>(GetPythonDebugFactory));
            // The application's log, where scripts write their messages (read back by LogFactory).
            GetServices().A<global::Resources.ILogSink>(ModelContext.ModelKeys.LogSink, host?.Log);
            // The current document is hooked here, after every handler delegate AttachView
            // attaches exists; AttachView returns at once when the session has no document.
            AttachView(GetProjectContext().Document);
            RegisterCommands();
            dataBinder = new PropertyGridController(this, true);
            resultCache = new ViewTracker<PathDecorator, PathDecoratorEditor>(new ModelFactory(this), this, host);
            viewState = new ProjectTreeModel(this);
            // The search view is set only when the host, its static view container and the primary
            // view host all exist; otherwise the step is skipped without error.
            if (host != null && host.StaticViewContainer != null && GetPrimaryViewHost() != null)
            {
                host.StaticViewContainer.SetCurrentSearchView(GetPrimaryViewHost().Tree);
            }
            // ResetViews runs last: it clears the active model, experiment and scenario and goes
            // to the view router, reading fields set above.
            ResetViews();
        }

        public ProjectTreeModel GetViewState() => viewState;

        /// <summary>
        /// Wires each command to its handlers: the run commands, the window title and status bar
        /// names and units, the new models, the experiments, the financials, resource work
        /// exceptions and plan baselines, the elements, lists, changeover matrices, function and
        /// rate tables and layers, the tokens and their states, the labels, queues and display
        /// settings of the selection, materials, path decorators and process steps, the log
        /// expressions and filtered log exports, the Gantt views, the project's new, open, save,
        /// close and template commands, undo and redo, the clipboard, the application settings,
        /// exit, the trace options, the view orientation, the named views, the bound table imports
        /// and exports, the result exports, named pivot views and dashboard reports, the response
        /// plot, and each command class (CommandBase) of the application. Each command is
        /// registered once; the property grid registers its own.
        /// </summary>
        private void RegisterCommands()
        {
            // The collection every Add below goes into; RunCommand, IsCommandEnabled and the other
            // helpers later read from this same collection through the command manager.
            CommandManager.CommandCollection commands = commandDispatcher.GetCommands();
            // The commands written as classes of their own (CommandBase) bring their handlers and
            // descriptions with them.
            foreach (Type type in typeof(ProjectController).Assembly.GetTypes())
            {
                if (DelegateCache.Instance.IsComponentClass(type))
                {
                    // The using block disposes each command object once its command identifier,
                    // its execute, update and harvest-values handlers and both descriptions have
                    // been read into the CommandItem.
                    using (CommandBase command = (CommandBase)Activator.CreateInstance(type))
                    {
                        CommandItem item = new CommandItem(command.GetCommand(), command.ExecuteHandler, command.UpdateHandler, command.HarvestValuesHandler);
                        item.SetShortDescription(command.ShortDescription);
                        item.SetLongDescription(command.LongDescription);
                        // These class-based commands are added before any of the commands
                        // registered by hand below.
                        commands.Add(item);
                    }
                }
            }
            // RunMode
            commands.Add(new CommandItem(DorvetecCommand.RunPause, ExecuteRun, UpdateRunCommandState2, (CommandItem.ExecutedHandler)null));
            // FineStep, CoarseStep and FastForward share UpdateFastForwardState; each has its own
            // execute handler, and the shared update handler receives whichever CommandItem is
            // being updated.
            commands.Add(new CommandItem(DorvetecCommand.FineStep, ExecuteFineStep, UpdateFastForwardState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.CoarseStep, ExecuteCoarseStep, UpdateFastForwardState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.FastForward, ExecuteFastForward, UpdateFastForwardState, (CommandItem.ExecutedHandler)null));
            // RunPlan and RunRiskAnalysis share UpdateRunPlanState, and ResetPlanAndRisk and
            // ClearInteractiveResults share UpdateSimulationActive, so each pair is enabled by the
            // same rule.
            commands.Add(new CommandItem(DorvetecCommand.Reset, ExecuteReset, UpdateStepState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunPlan, ExecuteRunPlanCommand, UpdateRunPlanState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResetPlanAndRisk, ExecuteResetPlan, UpdateSimulationActive, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.Stop, ExecuteStop, UpdateStopState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunRiskAnalysis, ExecuteRunRiskAnalysis, UpdateRunPlanState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ClearInteractiveResults, ExecuteClearInteractiveResults, UpdateSimulationActive, (CommandItem.ExecutedHandler)null));
            // From here to the end of the run group the execute handler is null: these items are
            // status indicators whose text, progress or icon comes only from their update
            // handlers.
            commands.Add(new CommandItem(DorvetecCommand.RunningNormal, (CommandItem.ExecuteHandler)null, UpdateInteractiveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunningPlan, (CommandItem.ExecuteHandler)null, UpdatePlanningState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SimulationInfinteProgressStatus, (CommandItem.ExecuteHandler)null, UpdateCompletionCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SimulationProgressStatus, (CommandItem.ExecuteHandler)null, UpdateProgressCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SimulationTimeStatus, (CommandItem.ExecuteHandler)null, UpdateRunTimeCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunStatus, (CommandItem.ExecuteHandler)null, UpdateIconCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.InteractiveResultsStatus, (CommandItem.ExecuteHandler)null, UpdateInteractiveResultsStatus, (CommandItem.ExecutedHandler)null));
            // The status bar units (each with the unit names of its unit type)
            commands.Add(new CommandItem(DorvetecCommand.StatusAreaUnits, (CommandItem.ExecuteHandler)null, WriteModelName, new CommandItem.ValueHandler(GetEnumUnitValue)));
            commands.Add(new CommandItem(DorvetecCommand.StatusAreaFlowRateUnits, SetModelName, WriteModelNote, new CommandItem.ValueHandler(GetAltUnitValue)));
            commands.Add(new CommandItem(DorvetecCommand.StatusVolumeUnits, SetModelNote, WriteModelTag, new CommandItem.ValueHandler(GetTagUnitValue)));
            commands.Add(new CommandItem(DorvetecCommand.StatusVolumeFlowRateUnits, SetModelTag, WriteModelLabel, new CommandItem.ValueHandler(GetLabelUnitValue)));
            commands.Add(new CommandItem(DorvetecCommand.StatusMassUnits, SetModelLabel, WriteModelOwner, new CommandItem.ValueHandler(GetOwnerUnitValue)));
            commands.Add(new CommandItem(DorvetecCommand.StatusMassFlowRateUnits, SetModelOwner, WriteModelVersion, new CommandItem.ValueHandler(GetVersionUnitValue)));
            // New models
            commands.Add(new CommandItem(DorvetecCommand.AddNewModel, AddFixedObjectClass, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewModelOrProject, AddObjectOrFixed, WriteAddFlags, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewFixedModel, AddFixedObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewAgentModel, AddAgentObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewEntityModel, AddEntityObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewTransporterModel, AddTransporterObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewLinkModel, AddLinkObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNewNodeModel, AddNodeObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            // Window title and the names in the status bar
            commands.Add(new CommandItem(DorvetecCommand.TitleBarContent, (CommandItem.ExecuteHandler)null, ComposeWindowTitle, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectedObjectName, (CommandItem.ExecuteHandler)null, ComposeGridObjectLabel, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectedProjectItemName, (CommandItem.ExecuteHandler)null, ComposeHeaderText, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectedNavigationName, (CommandItem.ExecuteHandler)null, ComposeSelectionLabel, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectedBrowseName, (CommandItem.ExecuteHandler)null, ComposeDetailLabel, (CommandItem.ExecutedHandler)null));
            // Project
            commands.Add(new CommandItem(DorvetecCommand.NewProject, NewProject, UpdateCanSaveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.NewProjectFromTemplate, NewProjectFromTemplateAsync, UpdateSaveAsState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.NewProjectFromTemplateList, (CommandItem.ExecuteHandler)null, UpdateSaveAsState, new CommandItem.ValueHandler(GetTemplateMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.OpenProject, OpenProjectCommandAsync, UpdateSaveState2, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SaveProject, SaveCurrentProject, UpdateCloseState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SaveAsProject, SaveProjectInPlace, UpdateSaveAsEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.CloseProject, CreateNewProject, UpdateProjectLoadedState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.Undo, Undo3, UpdateUndoState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.Redo, Redo, UpdateRedoState, (CommandItem.ExecutedHandler)null));
            // ExitApplication, ManageApplicationSettings and ManageLicenses have no update
            // handler, so nothing here sets their state.
            commands.Add(new CommandItem(DorvetecCommand.ExitApplication, ExitApplication, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ManageApplicationSettings, SaveApplicationSettings, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ManageLicenses, ManageLicenses, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            // Experiments
            commands.Add(new CommandItem(DorvetecCommand.AddExperimentToModel, OpenSelectedModel, WriteOpenFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DuplicateExperiment, OpenDetails, WriteDetailsFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunExperiment, RunExperiment, WriteRunFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.CancelExperiment, CancelExperimentRun, WriteCancelFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResetExperiment, ResetExperimentRun, WriteNotRunningFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResetSelectedScenarios, ResetSelectedScenarios, WriteSelectedScenariosFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddExperimentResponse, OpenScenarioEditor, WriteCanEditFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveExperimentResponse, OpenResultView, WriteResultViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddExperimentConstraint, OpenRunDetails, WriteRunDetailsFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveExperimentConstraint, OpenEntityView, WriteEntityViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunSubsetSelection, StopExperimentRun, WriteStopFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectExperimentationAddIn, LoadAddInDefinition, WriteAddInFlag, new CommandItem.ValueHandler(BuildAddInMenu)));
            commands.Add(new CommandItem(DorvetecCommand.CurrentExperimentationAddIn, (CommandItem.ExecuteHandler)null, WriteAddInCaption, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ClearExperimentationAddIn, OpenAddInSettings, WriteAddInEnabled, (CommandItem.ExecutedHandler)null));
            // The design add-ins' menu (its items, one a loaded add-in) and the run of the item chosen
            commands.Add(new CommandItem(DorvetecCommand.SelectDesignAddIn, (CommandItem.ExecuteHandler)null, UpdateDesignAddInsState, new CommandItem.ValueHandler(BuildDesignAddInItems)));
            commands.Add(new CommandItem(DorvetecCommand.RunDesignAddIn, ExecuteDesignAddIn, ShowDesignAddInsMenu, (CommandItem.ExecutedHandler)null));
            // Financials, resource work exceptions and plan baselines
            commands.Add(new CommandItem(DorvetecCommand.FinancialsOptions, (CommandItem.ExecuteHandler)null, WriteCanSaveFlag, (CommandItem.ExecutedHandler)null));
            // SetDefaultCurrency, ResourceWorkDayExceptionDayPattern and SelectModelToCompareTo
            // each carry a ValueHandler: the currency codes, the category list and the compare
            // names respectively.
            commands.Add(new CommandItem(DorvetecCommand.SetDefaultCurrency, WriteCurrencyDefault, WriteCurrencyFilter, new CommandItem.ValueHandler(GetCurrencyCodes)));
            commands.Add(new CommandItem(DorvetecCommand.SetCurrencyExchangeRates, ShowCurrencyConversions, WriteHasModelFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkDayExceptionDate, SetDateFromSelection, WriteTimeValueSingle, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkDayExceptionDayPattern, ApplySelectedRows, WriteSelectedText, new CommandItem.ValueHandler(GetCategoryList)));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkDayExceptionDescription, ApplyRowText, DisableTextFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkPeriodExceptionStart, SetStartFromSelection, WriteTimeSingleSix, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkPeriodExceptionEnd, SetEndFromSelection, WriteMarkerSingle, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkPeriodExceptionValue, ApplyNumericRows, WriteNumericSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceWorkPeriodExceptionDescription, ApplyTextRows, WriteTextSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SaveCurrentPlanAsBaseline, SaveModelAsCompareTo, WriteCanCopyFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowBaselineComparisons, ToggleCompare, WriteCompareAvailability, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectModelToCompareTo, SelectCompareModel, WriteCompareState, new CommandItem.ValueHandler(GetCompareNames)));
            // Elements, lists, changeover matrices, function and rate tables, layers
            commands.Add(new CommandItem(DorvetecCommand.AddBatchLogic, ApplyAIh, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddMonitor, ApplyAIt, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddOutput, ApplyAIz, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStateStatistics, ApplyAif, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTallyStatistics, ApplyAil, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPeriodicStatistic, ApplyAic, UpdateAvailableCount, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTimer, ApplyAio, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddActivity, ApplyAIG, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddMaterial, ApplyAIS, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddInventory, ApplyAIq, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStorageArea, ApplyAiH, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStorageBin, ApplyAii, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddBillOfMaterials, ApplyAIJ, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddBillOfMaterialsGroup, ApplyAIk, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStation, ApplyAJu, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddOperation, ApplyAIY, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddFailure, ApplyAJA, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddRoutingGroup, ApplyAiE, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNetwork, ApplyAIV, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStorage, ApplyAiK, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddCostCenter, ApplyAit, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddContainer, ApplyAiS, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddRegulator, ApplyAJq, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTaskSequence, ApplyAiN, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddChangeoverLogic, ApplyAIM, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddConstraintLogic, ApplyAIn, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNeuralNetwork, ApplyAIw, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPathPlanner, ApplyAiB, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddCounter, ApplyAIP, UpdateViewModeFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddUserDefinedElement, OpenDefaultDefinition, UpdateViewModeFlag, new CommandItem.ValueHandler(BuildUserDefinedElementItems)));
            // Delete and rename of the selected element have update handlers of their own,
            // UpdateHasItemsState and UpdateIsEnabledState.
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedElement, ExecuteCurrent, UpdateHasItemsState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameSelectedElement, BeginRenameCurrentItem, UpdateIsEnabledState, (CommandItem.ExecutedHandler)null));
            // The four list-add commands share UpdateIsLayerMode; remove and rename of the
            // selected list share UpdateLayerSelected.
            commands.Add(new CommandItem(DorvetecCommand.AddStringList, SetLayerListAll, UpdateIsLayerMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddObjectList, SetLayerListByName, UpdateIsLayerMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTransporterList, SetLayerListFiltered, UpdateIsLayerMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNodeList, SetLayerListByCount, UpdateIsLayerMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveSelectedList, InvokeLayerAction, UpdateLayerSelected, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameSelectedList, BeginRenameLayer, UpdateLayerSelected, (CommandItem.ExecutedHandler)null));
            // Changeover matrices, function tables and rate tables each pair an add with its own
            // update handler, while remove and rename of the same kind share one.
            commands.Add(new CommandItem(DorvetecCommand.AddChangeoverMatrix, ExecuteViewCommand, SetViewType8Available, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveChangeoverMatrix, ExecuteSecondViewCommand, UpdateViewCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameChangeoverMatrix, BeginRenameSelectedItem2, UpdateViewCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddFunctionTable, ExecuteTypeTwelve, UpdateTypeTwelveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveFunctionTable, ExecuteTypeTwelveAlt, UpdateTypeTwelveSelected, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameFunctionTable, BeginRenameTypeTwelve, UpdateTypeTwelveSelected, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddRateTable, ExecuteTypeThirteen, UpdateTypeThirteenState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameRateTable, BeginRenameInPlace, UpdateCanEditSelection, (CommandItem.ExecutedHandler)null));
            // The layer group: add, rename and remove, then BuildLayerItems for the move-to-layer
            // menu and BuildSortedNameList for the active-layer choice.
            commands.Add(new CommandItem(DorvetecCommand.AddLayer, ExecuteAl, UpdateHasValueState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameLayer, CompleteCurrentAction, RefreshDependentState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveLayer, ExecuteAM, UpdateHasValueOnly, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForMoveSelectedObjectsToLayer, (CommandItem.ExecuteHandler)null, UpdateHasCountState, new CommandItem.ValueHandler(BuildLayerItems)));
            commands.Add(new CommandItem(DorvetecCommand.SetActiveLayer, SetCurrentName, UpdateDisplayName, new CommandItem.ValueHandler(BuildSortedNameList)));
            commands.Add(new CommandItem(DorvetecCommand.LayerVisible, ClearCurrent, UpdateFlagFromValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.LayerLocked, CommitCurrent, UpdateFlagFromValueInverse, (CommandItem.ExecutedHandler)null));
            // The model's properties, states, events, functions and input parameters (each list
            // view's add, rename, delete and move), its work schedules, day patterns and table
            // work schedules
            commands.Add(new CommandItem(DorvetecCommand.RenameProperty, RenameProperty, UpdatePropertyOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteProperty, DeleteProperty, UpdatePropertyOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddProperty, AddModelProperty, SetPropertiesViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStandardProperty, (CommandItem.ExecuteHandler)null, SetPropertiesViewEnabled, new CommandItem.ValueHandler(GetStandardPropertyItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddElementReferenceProperty, (CommandItem.ExecuteHandler)null, SetPropertiesViewEnabled, new CommandItem.ValueHandler(GetElementReferencePropertyItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddObjectReferenceProperty, (CommandItem.ExecuteHandler)null, SetPropertiesViewEnabled, new CommandItem.ValueHandler(GetObjectReferencePropertyItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddRepeatingProperty, AddModelRepeatingProperty, SetPropertiesViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MovePropertyUp, MovePropertyUp, SetMovePropertyUpEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MovePropertyDown, MovePropertyDown, SetMovePropertyDownEnabled, (CommandItem.ExecutedHandler)null));
            // Eleven state kinds share one handler pair; only the CommandItem passed in differs
            // among them.
            foreach (DorvetecCommand addState in new[] { DorvetecCommand.AddDiscreteState, DorvetecCommand.AddIntegerState, DorvetecCommand.AddBooleanState, DorvetecCommand.AddDateTimeState, DorvetecCommand.AddLevelState, DorvetecCommand.AddContinuousState, DorvetecCommand.AddListState, DorvetecCommand.AddStringState, DorvetecCommand.AddListReferenceState, DorvetecCommand.AddStockReservationReferenceState, DorvetecCommand.AddStockQuantReferenceState })
                commands.Add(new CommandItem(addState, AddModelState, SetStatesViewEnabled, (CommandItem.ExecutedHandler)null));
            // AddReferenceState has an execute handler of its own; the element and object
            // reference states only list choices through GetElementTypeItems and
            // GetObjectAndLinkItems.
            commands.Add(new CommandItem(DorvetecCommand.AddReferenceState, ApplyNewItem, SetStatesViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddElementReferenceState, (CommandItem.ExecuteHandler)null, SetStatesViewEnabled, new CommandItem.ValueHandler(GetElementTypeItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddObjectReferenceState, (CommandItem.ExecuteHandler)null, SetStatesViewEnabled, new CommandItem.ValueHandler(GetObjectAndLinkItems)));
            commands.Add(new CommandItem(DorvetecCommand.RenameState, BeginRenameSelectedItem, UpdateOwnershipState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteState, ExecuteSelectedTertiaryAction, UpdateOwnershipState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveStateUp, ExecuteSelectedPrimaryAction, SetSelectedPrimaryState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveStateDown, ExecuteSelectedSecondaryAction, SetSelectedSecondaryState, (CommandItem.ExecutedHandler)null));
            // Events, expression functions and input parameters follow one pattern: the adds of a
            // view share its enabled handler, and rename and delete share its ownership handler.
            commands.Add(new CommandItem(DorvetecCommand.AddEvent, RefreshPrimaryView, SetPrimaryViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameEvent, BeginRenamePrimaryItem, UpdatePrimaryViewOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteEvent, ExecutePrimaryViewAction, UpdatePrimaryViewOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddExpressionFunction, RefreshTertiaryView, SetTertiaryViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameExpressionFunction, BeginRenameTertiaryItem, UpdateTertiaryViewOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteExpressionFunction, ExecuteTertiaryViewAction, UpdateTertiaryViewOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddInputParameter, ExportSecondaryView, SetSecondaryViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddInputParameterDistribution, RefreshSecondaryView, SetSecondaryViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddInputParameterTableColumn, ResetSecondaryView, SetSecondaryViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameInputParameter, BeginRenameSecondaryItem, UpdateSecondaryViewOwnership, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteInputParameter, ExecuteSecondaryViewAction, UpdateSecondaryViewOwnership, (CommandItem.ExecutedHandler)null));
            // Work schedules, day patterns and table work schedules share SetGridViewEnabled for
            // adding; the table work schedule's rename and delete share
            // UpdateGridSelectionEnabled.
            commands.Add(new CommandItem(DorvetecCommand.AddWorkSchedule, AddGridRowForElement, SetGridViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddDayPattern, AddGridRowForObject, SetGridViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveSchedule, RefreshGridView, SetGridSelectionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTableWorkSchedule, AddTableWorkSchedule, SetGridViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameTableWorkSchedule, BeginRenameGridRow, UpdateGridSelectionEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableWorkSchedule, DeleteGridRow, UpdateGridSelectionEnabled, (CommandItem.ExecutedHandler)null));
            // Tokens and their states
            commands.Add(new CommandItem(DorvetecCommand.AddToken, CommitActiveEditor, UpdateModelViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveToken, ExecuteActiveEditor, EnableWhenOwnedSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameToken, BeginRenameSelected, EnableWhenOwnedSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenDiscreteState, AddTokenDiscreteState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenIntegerState, AddTokenIntegerState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenBooleanState, AddTokenBooleanState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenDateTimeState, AddTokenDateTimeState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenLevelState, AddTokenLevelState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenMovementState, AddTokenMovementState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenStringState, AddTokenStringState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenReferenceState, AddTokenReferenceState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenListReferenceState, AddTokenListReferenceState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenStockReservationReferenceState, AddTokenStockReservationReferenceState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenStockQuantReferenceState, AddTokenStockQuantReferenceState, EnableWhenSelectionOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenElementReferenceState, (CommandItem.ExecuteHandler)null, EnableWhenSelectionOwned, new CommandItem.ValueHandler(GetFirstBindingValue)));
            commands.Add(new CommandItem(DorvetecCommand.AddTokenObjectReferenceState, (CommandItem.ExecuteHandler)null, EnableWhenSelectionOwned, new CommandItem.ValueHandler(GetBindingValue)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTokenState, ApplyDefaults, EnableWhenLinkedOwned, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameTokenState, BeginRenameInPlace2, EnableWhenLinkedOwned, (CommandItem.ExecutedHandler)null));
            // Labels, queues and the selected objects' display settings
            commands.Add(new CommandItem(DorvetecCommand.LabelText, PromptAndApplyText, ReportHasSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.LabelCharacterWidth, ApplyIntegerValue, ReportIntegerValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyLabelBackColor, ApplyOptionalValue, ReportColorValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.LabelDefaultFontProportional, ApplyProportionalFont, ReportProportionalFont, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.LabelDefaultFontMonospace, ApplyMonospacedFont, ReportMonospacedFont, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueAlignmentNone, ApplyAlignmentType, ReportAlignmentType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueAlignmentInline, ApplyAlignmentType, ReportAlignmentType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueAlignmentPoint, ApplyAlignmentType, ReportAlignmentType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueAlignmentPointOrientation, ApplyAlignmentType, ReportAlignmentType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueOptionsKeepInPlace, ApplyUnalignedFlag, ReportCombinedFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueOptionsMatchAnimationSpeedOfAttached, ApplyUnflaggedState, ReportAlignmentOrFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueSetAlignmentNone, ApplySetAlignment, ReportSetAlignment, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueSetAlignmentInline, ApplySetAlignment, ReportSetAlignment, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueSetAlignmentPoint, ApplySetAlignment, ReportSetAlignment, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QueueSetOptionsKeepInPlace, ApplyUnsetFlag, ReportSetFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnterObjectHeight, ApplyFloatValue, ReportFloatValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnterLineWidth, ApplyDoubleValue2, ReportDoubleValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SolidLineStyle, ApplyLineStyleCommand, ReportLineStyleFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DashLineStyle, ApplyLineStyleCommand, ReportLineStyleFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DotLineStyle, ApplyLineStyleCommand, ReportLineStyleFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.TileTexture, RefreshDoubleItems, ReportBoolValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StretchTexture, RefreshDoubleItemsAlt, ReportBoolSelection, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.LockEdits, ApplyOsPresence, ReportOsPresence, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowInExternalView, ApplyOwPresence, ReportOwPresence, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowQueueLineInExternalView, ApplyAhPresence, ReportAhPresence, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ParentRotationChangesLocation, ApplyOdPresence, ReportOdPresence, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ParentRotationChangesOrientation, ApplyOdSecondPresence, ReportOdSecondPresence, (CommandItem.ExecutedHandler)null));
            // MoveObject only lists its choices through BuildMoveOptions; the two moves by map
            // position further down reuse its update handler ReportHasModel.
            commands.Add(new CommandItem(DorvetecCommand.MoveObject, (CommandItem.ExecuteHandler)null, ReportHasModel, new CommandItem.ValueHandler(BuildMoveOptions)));
            commands.Add(new CommandItem(DorvetecCommand.SetAsDefaultEntity, SetDefaultEntity, UpdateDefaultEntityState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectDefinitionToReplaceInstance, (CommandItem.ExecuteHandler)null, EnableWhenHasItems, new CommandItem.ValueHandler(BuildReplaceInstanceItems)));
            commands.Add(new CommandItem(DorvetecCommand.ReplaceInstanceWithDefinition, RunMultiSelectAction, EnableWhenHasItems, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ReplaceInstanceWithDefinitionFromInstance, PromptRenameSelected, UpdateCanEditState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameSelectedFacilityObject, RenameSelectedFacilityObject, UpdateRenameSelectedFacilityObject, (CommandItem.ExecutedHandler)null));
            // The facility view's context menu: delete, breakpoint, the instance's dashboard and
            // object list, external nodes, the resize, the node, object and transporter lists the
            // selection is added to or removed from (each menu's items carry the list), and the
            // links made between the placed nodes or along a route (each item carries the link
            // definition)
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedObject, DeleteSelectedObject, UpdateDeleteSelectedObject, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BreakpointSet, ExecuteToggleBreakpoint, UpdateStateFlags, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OpenDashboardViewOfInstance, OpenDashboardViewOfInstance, UpdateOpenDashboardViewOfInstance, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowObjectDataList, ShowObjectDataList, UpdateShowObjectDataList, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleTrackWithCameraList, (CommandItem.ExecuteHandler)null, UpdateTrackWithCameraList, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BindToExternalInputNode, BindToExternalInputNode, UpdateBindToExternalInputNode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BindToExternalOutputNode, BindToExternalOutputNode, UpdateBindToExternalOutputNode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResizeInstanceToGraphicSize, ResizeInstanceToGraphicSize, UpdateResizeInstanceToGraphicSize, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForAddToNodeList, (CommandItem.ExecuteHandler)null, UpdateNodeListState, new CommandItem.ValueHandler(BuildNodeListItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddToNodeList, ExecuteNodeList, UpdateNodeListEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddToCreatedNodeList, CreateNodeList, UpdateNodeListEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForAddToObjectList, (CommandItem.ExecuteHandler)null, UpdateNodeListAvailability, new CommandItem.ValueHandler(BuildObjectListItems2)));
            commands.Add(new CommandItem(DorvetecCommand.AddToObjectList, ExecuteObjectList, UpdateObjectListAvailability, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddToCreatedObjectList, CreateObjectList, UpdateObjectListAvailability, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForAddToTransporterList, (CommandItem.ExecuteHandler)null, UpdateSelectedItemsState, new CommandItem.ValueHandler(BuildTransporterListItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddToTransporterList, ExecuteTransporterList, UpdateTransporterListEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddToCreatedTransporterList, CreateTransporterList, UpdateTransporterListEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForRemoveFromList, (CommandItem.ExecuteHandler)null, UpdateRemoveState, new CommandItem.ValueHandler(BuildRemoveItems)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveFromList, RemoveFromListItems, UpdateHasRemovable, (CommandItem.ExecutedHandler)null));
            // Both placed-nodes items share UpdateCreateLinksBetweenPlacedNodes; the route menu
            // and the route action use different update handlers.
            commands.Add(new CommandItem(DorvetecCommand.CreateLinksBetweenPlacedNodesSelection, (CommandItem.ExecuteHandler)null, UpdateCreateLinksBetweenPlacedNodes, new CommandItem.ValueHandler(BuildPlacedNodesLinkItems)));
            commands.Add(new CommandItem(DorvetecCommand.CreateLinksBetweenPlacedNodes, CreateLinksBetweenPlacedNodes, UpdateCreateLinksBetweenPlacedNodes, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.CreateLinkByRouteBetweenSelectedNodes, (CommandItem.ExecuteHandler)null, UpdateCreateLinkByRouteMenu, new CommandItem.ValueHandler(BuildRouteLinkItems)));
            commands.Add(new CommandItem(DorvetecCommand.CreateLinkByRouteBetweenSelectedNodesWithLinkDef, CreateLinkByRouteBetweenSelectedNodesWithLinkDef, UpdateCreateLinkByRoute, (CommandItem.ExecutedHandler)null));
            // Materials, path decorators and process steps
            commands.Add(new CommandItem(DorvetecCommand.AddNewMaterial, ExecuteImportMaterial, UpdateImportMaterial, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddAndUseNewMaterial, ExecuteImportAndApplyMaterial, UpdateImportMaterial, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplySelectedMaterial, ExecuteApplyCurrentMaterial, UpdateApplyCurrentMaterial, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ClearPathDecorator, ExecuteRemovePathDecorator, UpdateApplyPathDecorator, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPathDecoratorRepeatPart, ExecuteAddPathDecoratorItem, UpdatePathDecoratorCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemovePathDecoratorRepeatPart, ExecuteRemovePathDecoratorItem, UpdateRemovePathDecoratorItem, (CommandItem.ExecutedHandler)null));
            // External symbols: from a file the user picks or from the registered geometry source, made
            // as a project symbol (Compact), made and placed (Tree) or applied to the selection (Detailed)
            commands.Add(new CommandItem(DorvetecCommand.OpenWebSiteToDownloadExternalSymbol, OpenWarehouseLink, SetGeometrySourcesAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DownloadExternalSymbol, ImportRegisteredAsGeometry, SetGeometrySourcesAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportExternalSymbol, ImportAsGeometry, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DownloadAndPlaceExternalSymbol, ImportRegisteredAsSymbol, SetGeometrySourcesAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportAndPlaceExternalSymbol, ImportAsSymbol, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DownloadAndApplyExternalSymbol, ImportRegisteredAsAnimatedModel, SetGeometrySourcesAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportAndApplyExternalSymbol, ImportAsAnimatedModel, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            // DisconnectSelectedStepAlternateExit further down reuses the ExecuteDisconnectExit
            // and UpdateDisconnectExit pair registered here.
            commands.Add(new CommandItem(DorvetecCommand.AddStep, ExecuteAddNewStep, UpdateStepSetCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveStep, ExecuteRemoveSelectedSteps, UpdateRemoveSelectedSteps, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SetStepColor, ExecuteStepColor, UpdateStepColor, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DisconnectSelectedStepExit, ExecuteDisconnectExit, UpdateDisconnectExit, (CommandItem.ExecutedHandler)null));
            // Log expressions and the filtered log exports
            commands.Add(new CommandItem(DorvetecCommand.AddLogExpression, AddActiveExpression, UpdateExpressionEditState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveLogExpressionColumnLeft, MoveActiveExpression, UpdateMoveExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveLogExpressionColumnRight, MoveActiveExpression, UpdateMoveExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveLogExpression, RemoveActiveExpressionCommand, UpdateRemoveExpressionState, (CommandItem.ExecutedHandler)null));
            // The resource usage, state and capacity, constraint and transporter logs each have an
            // add, remove and export trio with handlers of their own. The inventory review, task
            // state, resource info and periodic logs have their exports right after the remove
            // pairs, and the tally, material usage and state observation exports come further
            // down.
            commands.Add(new CommandItem(DorvetecCommand.AddResourceUsageLogExpression, AddResourceExpression, UpdateResourceExpressionAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveResourceUsageLogExpression, RemoveResourceExpression, UpdateResourceExpressionRemovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredResourceUsageLog, ClearResourceExpression, UpdateResourceExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddResourceStateLogExpression, AddTaskExpression, UpdateTaskExpressionAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveResourceStateLogExpression, RemoveTaskExpression, UpdateTaskExpressionRemovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredResourceStateLog, ClearTaskExpression, UpdateTaskExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddResourceCapacityLogExpression, AddRowExpression, UpdateRowExpressionAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveResourceCapacityLogExpression, RemoveRowExpression, UpdateRowExpressionRemovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredResourceCapacityLog, ClearRowExpression, UpdateRowExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddConstraintLogExpression, AddCategoryExpression, UpdateCategoryExpressionAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveConstraintLogExpression, RemoveCategoryExpression, UpdateCategoryExpressionRemovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredConstraintLog, ClearCategoryExpression, UpdateCategoryExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTransporterUsageLogExpression, AddGroupingExpression, UpdateGroupingExpressionAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTransporterUsageLogExpression, RemoveGroupingExpression, UpdateGroupingExpressionRemovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredTransporterUsageLog, ClearGroupingExpression, UpdateGroupingExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTallyObservationLogExpression, AddFirstListExpression, ApplyFirstListStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTallyObservationLogExpression, RemoveFirstListActiveExpression, UpdateFirstListRemoveState2, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddMaterialUsageLogExpression, AddSecondSetExpression, ApplySecondSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveMaterialUsageLogExpression, RemoveSecondSetActiveExpression, UpdateSecondSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddInventoryReviewLogExpression, AddThirdNetworkExpression, ApplyThirdNetworkStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveInventoryReviewLogExpression, RemoveThirdNetworkActiveExpression, UpdateThirdNetworkRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddStateObservationLogExpression, AddFourthSetExpression, ApplyFourthSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveStateObservationLogExpression, RemoveFourthSetActiveExpression, UpdateFourthSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTaskStateLogExpression, AddFifthSetExpression, ApplyFifthSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTaskStateLogExpression, RemoveFifthSetActiveExpression, UpdateFifthSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddResourceInfoLogExpression, AddSixthSetExpression, ApplySixthSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveResourceInfoLogExpression, RemoveSixthSetActiveExpression, UpdateSixthSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPeriodicOutputStatisticLogExpression, AddSeventhSetExpression, ApplySeventhSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemovePeriodicOutputStatisticLogExpression, RemoveSeventhSetActiveExpression, UpdateSeventhSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPeriodicStateStatisticLogExpression, AddEighthSetExpression, ApplyEighthSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemovePeriodicStateStatisticLogExpression, RemoveEighthSetActiveExpression, UpdateEighthSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddPeriodicTallyStatisticLogExpression, AddNinthSetExpression, ApplyNinthSetStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemovePeriodicTallyStatisticLogExpression, RemoveNinthSetActiveExpression, UpdateNinthSetRemoveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredInventoryReviewLog, RefreshThirdNetwork, SetThirdNetworkAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredTaskStateLog, ResetFifthSet, SetFifthSetAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredResourceInfoLog, ClearSixthSet, SetSixthSetAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredPeriodicOutputStatisticLog, ClearSeventhSet, SetSeventhSetAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredPeriodicStateStatisticLog, ClearEighthSet, SetEighthSetAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFilteredPeriodicTallyStatisticLog, ClearNinthSet, SetNinthSetAvailable, (CommandItem.ExecutedHandler)null));
            // Gantt views
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomIn, ExecuteGanttCommandAa, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomOut, ExecuteGanttCommandA, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomHour, SetGanttDisplayMode1, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomDay, SetGanttDisplayMode2, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomWeek, SetGanttDisplayMode3, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomMonth, SetGanttDisplayMode4, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomYear, SetGanttDisplayMode5, UpdateGanttAvailable, (CommandItem.ExecutedHandler)null));
            // Eleven row kinds share ToggleGanttViewFlag and UpdateGanttViewFlag, and the six
            // owner Gantt row kinds below share ToggleViewFlagA and UpdateViewFlagA.
            commands.Add(new CommandItem(DorvetecCommand.GanttViewSummaryRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewStateRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewExceptionRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTaskRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewConstraintRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewCapacityRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewPopulationRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTimeIndexedTableRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewStateStatisticRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTaskResourceUsageRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTaskConstraintRows, ToggleGanttViewFlag, UpdateGanttViewFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewSummaryRows, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewConstraintRows, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewTaskRows, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewTargets, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewTaskResourceUsageRows, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttViewTaskConstraintRows, ToggleViewFlagA, UpdateViewFlagA, (CommandItem.ExecutedHandler)null));
            // The plan views' status labels (the owner Gantt's, the plan logs', the target results')
            commands.Add(new CommandItem(DorvetecCommand.PlanResultsStatus, (CommandItem.ExecuteHandler)null, UpdatePlanResultsStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlanAndRiskAnalysisResultsStatus, (CommandItem.ExecuteHandler)null, UpdatePlanResultsStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExperimentResultsStatus, (CommandItem.ExecuteHandler)null, UpdateExperimentResultsStatus, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTransporterRidersOnMainRow, SetRiderMainRow, UpdateRiderMainRowState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewTransporterRidersOnSubRow, SetRiderSubRow, UpdateRiderSubRowState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewShowFilteredOutItems, SetGanttToggle, UpdateGanttEnabled, (CommandItem.ExecutedHandler)null));
            // Each go-to command has its own handlers; GanttGoToMruDates lists recent dates
            // through GetDateMenuItems and GanttGoToMruDate acts on the one chosen.
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToCurrentHome, ExecuteGanttResetLayout, UpdateGanttValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToToday, ExecuteGanttAction, UpdateLmxFudState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToStartOfThisWeek, ExecuteGanttAD, UpdateLmxFuEState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToStartOfThisMonth, ExecuteGanttAD2, UpdateLmxFueState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToChooseDate, ExecuteGanttAE, UpdateGanttStateC, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToMruDates, (CommandItem.ExecuteHandler)null, UpdateGanttAvailable, new CommandItem.ValueHandler(GetDateMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.GanttGoToMruDate, SetGanttDate, UpdateNullDataState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttRerunToHere, RunSimulationToSelectedObject, UpdateSelectedObjectsState, (CommandItem.ExecutedHandler)null));
            // Resource, entity, task sequence and task filters each have their own pair; the
            // expression column menu and its two filters share UpdateHasExpressionState.
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToResource, ApplyResourceFilterCommand, UpdateResourceFilterCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToEntity, ApplyEntityFilterCommand, UpdateEntityFilterCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToTaskSequence, ApplyTaskSequenceFilterCommand, UpdateTaskSequenceFilterCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToTask, ApplySelectedTaskName, UpdateTaskFilterCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToExpressionColumnMenu, (CommandItem.ExecuteHandler)null, UpdateHasExpressionState, new CommandItem.ValueHandler(BuildExpressionColumnItems)));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToResourceUsageLogExpressionColumn, ApplyResourceExpressionFilter, UpdateHasExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttFilterToTaskLogExpressionColumn, ApplyTaskExpressionFilter, UpdateHasExpressionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttClearFilter, ClearAllFilters, UpdateHasActiveFilters, (CommandItem.ExecutedHandler)null));
            // Clipboard
            commands.Add(new CommandItem(DorvetecCommand.Cut, ExecuteCopy, UpdateRunState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.Copy, ExecutePaste, UpdatePasteState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.Paste, ExecuteExport, UpdateSaveState, (CommandItem.ExecutedHandler)null));
            // The property grid: editable unless a run is busy
            commands.Add(new CommandItem(DorvetecCommand.EnablePropertyGrid, (CommandItem.ExecuteHandler)null, UpdateEditProperties, (CommandItem.ExecutedHandler)null));
            // Trace
            commands.Add(new CommandItem(DorvetecCommand.ToggleTrace, ToggleTraceEnabled, UpdateTraceEnabledState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.TraceTypeOptions, (CommandItem.ExecuteHandler)null, UpdateTraceActiveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleTraceEverything, SetTraceTypeEverything, UpdateTraceEverythingState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleTraceJustTopLevelModel, SetTraceTypeTopLevel, UpdateTraceTopLevelState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleTraceResolveTableRow, ToggleTraceRowResolution, UpdateTraceRowResolutionState, (CommandItem.ExecutedHandler)null));
            // View orientation
            commands.Add(new CommandItem(DorvetecCommand.ViewOrientationTopDown, SetViewOrientation, QueryViewOrientation, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewOrientationOrtho, SetViewOrientation, QueryViewOrientation, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewOrientationPerspective, SetViewOrientation, QueryViewOrientation, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewOrientationWalking, SetViewOrientation, QueryViewOrientation, (CommandItem.ExecutedHandler)null));
            // View display toggles (each handler pair sets and reads one setting of the active view)
            commands.Add(new CommandItem(DorvetecCommand.ViewGrid, ViewGrid, EnableWhenGrid, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewAxis, ToggleViewVisibilityFlag, EnableWhenSelected, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewLabels, ToggleModifierState, EnableWhenValid, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewLinkLabels, UpdateViewOnSelect, EnableWhenConnected, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewNodeLabels, EnableWhenLinked, EnableWhenLocked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewDynamicLabels, EnableWhenVisible, EnableWhenHidden, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewBreakpoints, EnableWhenEditable, EnableWhenReadOnly, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewSizeHint, DisableWhenPending, EnableWhenActive, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewPolylineArrows, EnableWhenDirty, EnableWhenNamed, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewNodes, EnableWhenSaved, EnableWhenRunning, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewQueues, EnableWhenPaused, EnableWhenStopped, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewLinks, EnableWhenQueued, EnableWhenBusy, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewStatusObjects, EnableWhenOpen, EnableWhenClosed, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewUserButtons, EnableWhenChecked, EnableWhenMarked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewShadows, EnableWhenRemovable, EnableWhenMovable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewObjectShadows, EnableWhenCopyable, EnableWhenPasteable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SnapToGrid, EnableWhenEnabledFlag, EnableWhenExportable, (CommandItem.ExecutedHandler)null));
            // ViewAll3DObjects and ViewRotate have no update handler.
            commands.Add(new CommandItem(DorvetecCommand.ViewAll3DObjects, ShowPrimaryView, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewRotate, ShowSecondaryView, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyViewBackgroundColor, SetColor, UpdateColorState, (CommandItem.ExecutedHandler)null));
            // The symbols of the selected graphic: add, the menu of its symbols (each item carries
            // the index SwitchActiveSymbol shows), remove, the external view symbol and its animations
            commands.Add(new CommandItem(DorvetecCommand.AddAdditionalSymbol, CommitView, EnableWhenSymbolsAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectActiveSymbol, IgnoreFlagCommand, UpdateSymbolThumbnail, new CommandItem.ValueHandler(BuildSymbolMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.SwitchActiveSymbol, SetActiveSymbol, EnableWhenMultiSymbol, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveActiveSymbol, ResetActiveView, EnableWhenSymbolCountAbove, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResetActiveSymbolToExternal, ReloadView, UpdateSymbolMetadata, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ListActiveSymbolAnimations, PromptAnimationList, UpdateAnimationFlag, (CommandItem.ExecutedHandler)null));
            // Painting the selection with a material colour: apply the chosen colour, choose it (the
            // colour galleries set its value and run it), stop painting
            commands.Add(new CommandItem(DorvetecCommand.ApplyMaterialColor, ResetColorWhenChanged, QueryEditorActive, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectMaterialColor, SetColorSetting, QueryColorSetting, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ClearMaterial, ClearViewModel, QueryEditorActive, (CommandItem.ExecutedHandler)null));
            // The active import and export binding of the selected table or log, with their names,
            // and the export binding set on every table and object by name
            commands.Add(new CommandItem(DorvetecCommand.SelectActiveTableDataImportBinding, SelectExportBinding, QueryBindingSelectionState, new CommandItem.ValueHandler(ListPlanBindingNames)));
            commands.Add(new CommandItem(DorvetecCommand.RenameActiveTableDataImportBinding, RefreshExportView, QueryBindingValidity, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectActiveDataExportBinding, ActivateFirstExportBinding, QueryExportBindingSelection, new CommandItem.ValueHandler(ListAllBindingNames)));
            commands.Add(new CommandItem(DorvetecCommand.SelectGlobalTableDataImportBinding, WriteCommandMessage, QueryPlanExportBindings, new CommandItem.ValueHandler(ListGlobalTableImportBindings)));
            commands.Add(new CommandItem(DorvetecCommand.SelectGlobalDataExportBinding, RebindAllExportBindings, QueryGlobalExportBindings, new CommandItem.ValueHandler(QueryPlanningState)));
            // The definition of the selected instance updated from it (property defaults, external
            // view), and the watch on the selected objects
            commands.Add(new CommandItem(DorvetecCommand.UpdateDefinitionPropertyDefaultsFromInstance, ShowSelectedProperties, UpdateHasReferencesState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.UpdateDefinitionExternalViewFromInstance, ReplaceInstancesOfDefinition, UpdateHasDependentsState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleWatchForObject, ApplyWatchState, UpdateWatchState, (CommandItem.ExecutedHandler)null));
            // The selected stacked bars' shape, scale and floor display (one handler pair serves
            // every entry of a group and reads its value from the command)
            commands.Add(new CommandItem(DorvetecCommand.StackedBarShapeSquare, ApplyBarShape, UpdateBarShapeChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarShapeCircle, ApplyBarShape, UpdateBarShapeChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarScaleTypeNone, ApplyBarScaleLabel, ApplyBarScaleType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarScaleTypeVolume, ApplyBarScaleLabel, ApplyBarScaleType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarFloorDisplayTypeNone, ApplyFloorDisplayLabel, ApplyFloorDisplayType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarFloorDisplayTypeLeft, ApplyFloorDisplayLabel, ApplyFloorDisplayType, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.StackedBarFloorDisplayTypeRight, ApplyFloorDisplayLabel, ApplyFloorDisplayType, (CommandItem.ExecutedHandler)null));
            // Inserting a node into the selected link, and removing the selected node to join its
            // two links (each menu's items carry the command that does it)
            commands.Add(new CommandItem(DorvetecCommand.ChooseInsertNodeIntoLink, (CommandItem.ExecuteHandler)null, SetLinkCheckState, new CommandItem.ValueHandler(GetInsertNodeChoices)));
            commands.Add(new CommandItem(DorvetecCommand.InsertNodeIntoLink, ApplyInsertNodeChoice, SetLinkCheckState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChooseRemoveNodeAndJoinLinks, (CommandItem.ExecuteHandler)null, SetRemoveNodeState, new CommandItem.ValueHandler(GetRemoveNodeChoices)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveNodeAndJoinLinks, ApplyRemoveNodeChoice, SetRemoveNodeState, (CommandItem.ExecutedHandler)null));
            // The selected pie, bar and plot charts: title, axis labels, style, legend, text scale,
            // and the plot's time range and its unit (with the time unit names)
            commands.Add(new CommandItem(DorvetecCommand.PieTitle, SetObjectVisibleState, ApplyObjectName, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyPieStyle, SetObjectLockedState, SetHasObjectsState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowPieLegend, ApplyObjectBoolToggle, ApplyObjectBoolValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowPieZeroValuesInLegend, ApplyObjectBoolFlagToggle, ApplyObjectBoolFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PieTextScale, ApplyObjectParsedFloat, ApplyObjectFloatValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BarTitle, ApplyLinkNameHandler, ApplyLinkNameValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BarXAxisLabel, ApplyLinkLabel, ApplyLinkNameFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BarYAxisLabel, ApplyLinkTextHandler, ApplyLinkNameAlt, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyBarStyle, ApplyLinkTextAlt, SetLinkEditState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowBarLegend, ApplyLinkBoolToggle, ApplyLinkBoolValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BarTextScale, ApplyLinkParsedFloat, ApplyLinkFloatValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyPlotStyle, ApplyNodeNameHandler, SetNodeEditState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlotTitle, ApplyNodeNameLabelHandler, ApplyNodeNameValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlotXAxisLabel, ApplyNodeNameLabel, ApplyNodeNameAlt, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlotYAxisLabel, ApplyNodeTextLabel, ApplyNodeTextValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlotTimeRange, ApplyNodeIntLabel, ApplyNodeIntValue, (CommandItem.ExecutedHandler)null));
            // PlotTimeScale is the only chart item with a value handler, GetNodeTypeNames.
            commands.Add(new CommandItem(DorvetecCommand.PlotTimeScale, ApplyNodeCodeLabel, ApplyNodeCodeValue, new CommandItem.ValueHandler(GetNodeTypeNames)));
            commands.Add(new CommandItem(DorvetecCommand.PlotTextScale, ApplyNodeParsedFloat, ApplyNodeFloatValue, (CommandItem.ExecutedHandler)null));
            // The vertices of the drawn path, and reconnecting the begin or end of the selected links
            commands.Add(new CommandItem(DorvetecCommand.AddNewVertex, RunRecordAction, SetRecordEditState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveExistingVertex, RunRecordStop, ApplyRecordEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToDifferentStartingNode, RunLinkReset, SetLinkRunState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToDifferentEndingNode, RunLinkClear, SetLinkRunState, (CommandItem.ExecutedHandler)null));
            // Moving the selected table property left or right (one handler pair for both)
            commands.Add(new CommandItem(DorvetecCommand.MoveTablePropertyLeft, ExecuteTableMoveLeft, SetTableMoveLeftEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTablePropertyRight, ExecuteTableMoveLeft, SetTableMoveLeftEnabled, (CommandItem.ExecutedHandler)null));
            // Adding a data table, or tables from a schema chosen in the schemas menu (its items carry the schema)
            commands.Add(new CommandItem(DorvetecCommand.AddDataTable, ExecuteCurrentActionA, SetSelectionEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ListAvailableDataTableSchemas, (CommandItem.ExecuteHandler)null, SetSelectionEnabled, new CommandItem.ValueHandler(BuildDataTableMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddDataTableFromSchema, SetCurrentContext, SetSelectionEnabled, (CommandItem.ExecutedHandler)null));
            // Adding a sequence or output table, the selected table's targets, and the schema viewer of the tables
            commands.Add(new CommandItem(DorvetecCommand.AddSequenceTable, ExecuteCurrentActionB, SetSelectionEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddOutputTable, ExecuteCurrentActionC, SetSelectionEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTableTarget, ExecuteCurrentActionD, SetOwnedItemEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableTarget, ExecuteCurrentActionE, SetOwnedItemEnabledAlt, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowTableSchemaViewer, ExecuteCurrentCommand, SetSelectionEnabledAlt, (CommandItem.ExecutedHandler)null));
            // SelectTableCategory lists through GetNoteOptions; SelectThisTableCategory applies
            // one.
            commands.Add(new CommandItem(DorvetecCommand.SelectTableCategory, SetNoteText, QueryNoteText, new CommandItem.ValueHandler(GetNoteOptions)));
            commands.Add(new CommandItem(DorvetecCommand.SelectThisTableCategory, SetNoteValue, SetSelectionActionsEnabled, (CommandItem.ExecutedHandler)null));
            // The selected table's property columns: adding one of a kind (each menu's items carry
            // the kind's factory to AddTableProperty) or a foreign key, changing the selected
            // column's kind, removing it, making it the key, moving columns
            commands.Add(new CommandItem(DorvetecCommand.AddTableProperty, CreateTableReference, SetReferenceEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTableStandardProperty, (CommandItem.ExecuteHandler)null, SetReferenceEnabled, new CommandItem.ValueHandler(GetAddTablePropertyItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddTableElementReferenceProperty, (CommandItem.ExecuteHandler)null, SetReferenceEnabled, new CommandItem.ValueHandler(GetAddTablePropertyItemsAlt)));
            commands.Add(new CommandItem(DorvetecCommand.AddTableObjectReferenceProperty, (CommandItem.ExecuteHandler)null, SetReferenceEnabled, new CommandItem.ValueHandler(GetAddTablePropertyItemsOther)));
            commands.Add(new CommandItem(DorvetecCommand.AddTableForeignKeyProperty, CreateTableReferenceNamed, SetReferenceEmptyState, (CommandItem.ExecutedHandler)null));
            // ChangeTableColumnType has neither an execute nor a value handler;
            // SetTableBindingEnabled alone sets its state.
            commands.Add(new CommandItem(DorvetecCommand.ChangeTableColumnType, (CommandItem.ExecuteHandler)null, SetTableBindingEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableProperty, AssignTableReference, SetTableSelectionEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableStandardProperty, (CommandItem.ExecuteHandler)null, SetTableSelectionEnabled, new CommandItem.ValueHandler(GetChangeToTablePropertyItems)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableElementReferenceProperty, (CommandItem.ExecuteHandler)null, SetTableSelectionEnabled, new CommandItem.ValueHandler(GetChangeToTablePropertyItemsAlt)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableObjectReferenceProperty, (CommandItem.ExecuteHandler)null, SetTableSelectionEnabled, new CommandItem.ValueHandler(GetChangeToTablePropertyItemsOther)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableForeignKeyProperty, ClearTableReference, SetTableEmptyState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableProperty, ExecuteTableMove, SetTableMoveEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ToggleTableColumnAsKey, ExecuteTableAction, SetTablePropertyState, (CommandItem.ExecutedHandler)null));
            // The four column moves share ExecuteMoveTableColumn and QueryMoveTableColumn.
            commands.Add(new CommandItem(DorvetecCommand.MoveTableColumnLeft, ExecuteMoveTableColumn, QueryMoveTableColumn, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTableColumnLeftmost, ExecuteMoveTableColumn, QueryMoveTableColumn, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTableColumnRight, ExecuteMoveTableColumn, QueryMoveTableColumn, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTableColumnRightmost, ExecuteMoveTableColumn, QueryMoveTableColumn, (CommandItem.ExecutedHandler)null));
            // The selected table's state columns: adding one of a kind (the element and object
            // reference menus' items carry the definition to AddTableReferenceState), changing the
            // selected state's kind, removing and moving it
            foreach (DorvetecCommand addState in new[] { DorvetecCommand.AddTableDiscreteState, DorvetecCommand.AddTableIntegerState, DorvetecCommand.AddTableBooleanState, DorvetecCommand.AddTableDateTimeState, DorvetecCommand.AddTableLevelState, DorvetecCommand.AddTableLevelWithAccelerationState, DorvetecCommand.AddTableListState, DorvetecCommand.AddTableStringState, DorvetecCommand.AddTableForeignKeyState, DorvetecCommand.AddTableListReferenceState, DorvetecCommand.AddTableStockReservationReferenceState, DorvetecCommand.AddTableStockQuantReferenceState })
                commands.Add(new CommandItem(addState, ExecuteAddTableState, QueryAddTableState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddTableReferenceState, ExecuteAddTableElementState, QueryAddTableState, (CommandItem.ExecutedHandler)null));
            // These two items have value handlers, QueryAddTableReferenceState and
            // GetAddTableReferenceState, and no execute handler.
            commands.Add(new CommandItem(DorvetecCommand.AddTableElementReferenceState, (CommandItem.ExecuteHandler)null, QueryAddTableState, new CommandItem.ValueHandler(QueryAddTableReferenceState)));
            commands.Add(new CommandItem(DorvetecCommand.AddTableObjectReferenceState, (CommandItem.ExecuteHandler)null, QueryAddTableState, new CommandItem.ValueHandler(GetAddTableReferenceState)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableState, ApplyChangeToTable, SetChangeToTableEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableStandardState, (CommandItem.ExecuteHandler)null, SetChangeToTableEnabled, new CommandItem.ValueHandler(GetChangeToTableStateItems)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableElementReferenceState, (CommandItem.ExecuteHandler)null, SetChangeToTableEnabled, new CommandItem.ValueHandler(GetChangeToTableElementItems)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableObjectReferenceState, (CommandItem.ExecuteHandler)null, SetChangeToTableEnabled, new CommandItem.ValueHandler(GetChangeToTableObjectItems)));
            commands.Add(new CommandItem(DorvetecCommand.ChangeToTableForeignKeyState, ChangeToNewTableState, SetChangeToTableEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableState, ExecuteRemoveTableState, QueryRemoveTableState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTableStateLeft, ExecuteMoveTableState, QueryMoveTableState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveTableStateRight, ExecuteMoveTableState, QueryMoveTableState, (CommandItem.ExecutedHandler)null));
            // The selected table's rows: inserting one, removing the selected ones, and removing
            // whatever is selected (rows, else the property column, else the state column)
            commands.Add(new CommandItem(DorvetecCommand.InsertTableRow, ExecuteRefreshTable, QueryImportTableEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableRow, ExecuteImportTable, QueryTableImportEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableSelection, ExecuteTableImportOptions, QueryTableImportOptions, (CommandItem.ExecutedHandler)null));
            // Binding the selected table to a grid data provider, or to an import binding of the
            // model (the menu's items), and importing it again through its import binding
            commands.Add(new CommandItem(DorvetecCommand.SelectBindGridData, (CommandItem.ExecuteHandler)null, UpdateApplyBindingState, new CommandItem.ValueHandler(GetBindGridDataItems)));
            commands.Add(new CommandItem(DorvetecCommand.BindGridData, SetGridDataProvider, UpdateDataProviderState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyTableBinding, ApplyBindingSelection, UpdateApplyBindingState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.CreateAndApplyImportTableBinding, CreateImportBinding, UpdateApplyBindingState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportBoundGridData, RefreshSelectedTable, UpdateBindingOwnership, (CommandItem.ExecutedHandler)null));
            // The import binding options button; the selected table imported through its import
            // binding by the operational planning scheduler; every bound table imported, and the
            // tables bound to the selected table's active import binding (each also for the
            // operational planning scheduler, only where the table allows manual import for it)
            commands.Add(new CommandItem(DorvetecCommand.BindingOptions, (CommandItem.ExecuteHandler)null, UpdateSelectionState5, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportBoundGridDataIfYouAreAnOperationalPlanningSchedulerKindOfUser, ApplyPlanningSetting, UpdateTableAutoCommitState, (CommandItem.ExecutedHandler)null));
            // ImportAllBoundGridData and its scheduler variant share
            // ApplyOperationalPlanningSetting, and ImportAllActiveBoundGridData and its variant
            // share ApplyExportLogSetting; each variant has its own update handler.
            commands.Add(new CommandItem(DorvetecCommand.ImportAllBoundGridData, ApplyOperationalPlanningSetting, UpdateHasBoundTablesState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportAllBoundGridDataIfYouAreAnOperationalPlanningSchedulerKindOfUser, ApplyOperationalPlanningSetting, UpdateAnyBoundTableState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportAllActiveBoundGridData, ApplyExportLogSetting, UpdateTableImportEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportAllActiveBoundGridDataIfYouAreAnOperationalPlanningSchedulerKindOfUser, ApplyExportLogSetting, UpdateTableAutoCommitState, (CommandItem.ExecutedHandler)null));
            // Binding the selected table (or log) to an export binding of the model or to a new
            // one of an exporter (the menu's items), and taking its import or export binding away
            commands.Add(new CommandItem(DorvetecCommand.SelectExportBindGridData, (CommandItem.ExecuteHandler)null, UpdateEnabledWhenLicensed, new CommandItem.ValueHandler(GetExportGridDataItems)));
            // Both export-binding items share UpdateEnabledWhenLicensed.
            commands.Add(new CommandItem(DorvetecCommand.CreateAndApplyExportTableBinding, CreateExportBinding, UpdateEnabledWhenLicensed, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.UnbindImportGridData, ExecuteTableRefresh, QueryTableRefresh, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.UnbindExportGridData, ClearActiveExportBinding, UpdateExportEnabled, (CommandItem.ExecutedHandler)null));
            // The export binding options button; the selected table (or log) exported through its
            // export binding; the tables bound to the selected table's active export binding
            // exported for the interactive run, or from the plan's tables for the plan
            commands.Add(new CommandItem(DorvetecCommand.ExportBindingOptions, (CommandItem.ExecuteHandler)null, UpdateEnabledWhenPermitted, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportBoundGridData, ExecuteExport2, UpdateExportLabels, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportAllActiveBoundGridDataForInteractive, ExportSelectedTable, UpdateExportTableEnabled2, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportAllActiveBoundGridDataForPlan, ExportSecondarySelectedTable, UpdateSecondaryExportEnabled, (CommandItem.ExecutedHandler)null));
            // The import and export order of the bound tables, each edited in a row editor
            commands.Add(new CommandItem(DorvetecCommand.EditImportSequence, OpenFirstSelectionDialog, SetHasFirstItemsState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EditExportSequence, OpenSecondSelectionDialog, SetHasSecondItemsState, (CommandItem.ExecutedHandler)null));
            // The selected table's CSV import and export
            commands.Add(new CommandItem(DorvetecCommand.ImportToTable, ImportCsvFile, QueryTableExportAllowed, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportFromTable, ExportTableToCsv, QueryHasActiveTable, (CommandItem.ExecutedHandler)null));
            // The import and export definitions offered for the table in the tree (each menu's
            // items carry the definition to the command that binds it)
            commands.Add(new CommandItem(DorvetecCommand.ListImportTableBindings, (CommandItem.ExecuteHandler)null, UpdateImportTableEnabled, new CommandItem.ValueHandler(GetImportTableMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.CreateImportTableBinding, ApplyImportDefinition, UpdateImportDefinitionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ListExportTableBindings, (CommandItem.ExecuteHandler)null, UpdateExportTableEnabled, new CommandItem.ValueHandler(GetExportTableMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.CreateExportTableBinding, ApplyExportDefinition, UpdateExportDefinitionState, (CommandItem.ExecutedHandler)null));
            // The bindings view's selected item removed (a table's binding, an importer, exporter,
            // file store or script) or renamed in place
            commands.Add(new CommandItem(DorvetecCommand.RemoveTableBinding, ResetTreeView, UpdateSelectionState3, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameTableBinding, BeginRenameTreeItem, UpdateSelectionState3, (CommandItem.ExecutedHandler)null));
            // The bindings view's selected importer's configurations (add, the active one chosen by
            // name, remove, rename), and the data connectors' import and interactive or plan export
            commands.Add(new CommandItem(DorvetecCommand.AddGridDataConfiguration, ExecuteTreeAction, UpdateTreeFlagState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectActiveGridDataConfiguration, SetTreeValueFromText, UpdateTreeSelectionValue, new CommandItem.ValueHandler(GetTreeValue)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveActiveGridDataConfiguration, ResetTreeLayout, UpdateTreeRState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameActiveGridDataConfiguration, ExecuteTreeCommandS, UpdateTreeSState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportForDataConnector, ExecuteTreeCommandU, UpdateTreeUState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportInteractiveForDataConnector, ExecuteTreeCommandV, UpdateExportInteractiveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportPlanForDataConnector, ExecuteTreeCommandW, UpdateExportInteractiveState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportExportForDataConnectorCommandsShown, (CommandItem.ExecuteHandler)null, UpdateSetEnabledBM, (CommandItem.ExecutedHandler)null));
            // Opening the model's import or export script data folder (one handler for both), from the
            // bindings view
            commands.Add(new CommandItem(DorvetecCommand.OpenImportScriptDataFolder, OpenScriptDataFolder, UpdateTreeAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OpenExportScriptDataFolder, OpenScriptDataFolder, UpdateTreeAvailable, (CommandItem.ExecutedHandler)null));
            // Named views
            commands.Add(new CommandItem(DorvetecCommand.AddNamedView, AddNamedView2, UpdateHasNamedViewState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyCameraToNamedView, RenameNamedView, UpdateHasNamedViewState, new CommandItem.ValueHandler(BuildNamedViewItems)));
            commands.Add(new CommandItem(DorvetecCommand.CycleNamedViews, CycleNamedViews2, UpdateHasNamedViewState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GoToNamedView, GoToNamedView, UpdateHasNamedViewState, new CommandItem.ValueHandler(BuildGoToViewItems)));
            commands.Add(new CommandItem(DorvetecCommand.SelectNamedView, SetSelectedViewIndex2, UpdateHasNamedViewState, new CommandItem.ValueHandler(GetNamedViewList)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveSelectedNamedView, RemoveNamedView, UpdateRemoveViewState, (CommandItem.ExecutedHandler)null));
            // Automatic data export
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportForEndOfPlanRun, ApplyExportOnPlanRunComplete, UpdateExportPlanRunState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportForEndOfRiskAnalysisRun, ApplyExportOnRiskAnalysisComplete, UpdateExportRiskAnalysisState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportForEndOfExperimentReplicationRun, ExportDataOnRunComplete, QueryExportOnRunCompleteEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportForProjectSaving, ExportDataOnProjectSave, QueryExportOnProjectSaveEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportPlanForProjectSaving, ExportPlanDataOnProjectSave, QueryExportPlanOnProjectSaveEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticExportForPlanPublish, ExportDataOnPlanPublish, QueryExportOnPlanPublishEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticBoundTableLogExporting, ToggleAutomaticTableExporting, QueryAutomaticTableExportEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportAllBoundGridData, ExecuteExportGridData, UpdateExportGridDataState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportBoundTableGridData, ExecuteExportGridData, UpdateExportGridDataState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportBoundLogGridData, ExecuteExportGridData, UpdateExportGridDataState, (CommandItem.ExecutedHandler)null));
            // Bound table import options
            commands.Add(new CommandItem(DorvetecCommand.ImportModeAutomatic, ApplyAutomaticImportMode, UpdateAutomaticImportMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportModeManual, ApplyManualImportMode, UpdateManualImportMode, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableManualImportForOperationalPlanning, ApplyManualImportPlanning, UpdateManualImportPlanning, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAutomaticBoundTableImporting, ApplyAutomaticTableImporting, UpdateAutomaticTableImporting, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableAppendAndUpdateTableImportingType, ApplyImportType, UpdateImportTypeUpdateAppend, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableImportOnModelLoad, ApplyImportDataOnModelLoad, UpdateImportDataOnModelLoad, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EnableImportForExperimentScenarios, ApplyImportForExperimentScenarios, UpdateImportForScenariosState, (CommandItem.ExecutedHandler)null));
            // The report designer over sample data of the results or of a log (one handler for the
            // four, which reads the kind from the command)
            foreach (DorvetecCommand designer in new[] { DorvetecCommand.OpenReportDesignerForResults, DorvetecCommand.OpenReportDesignerForResourceUsageLog, DorvetecCommand.OpenReportDesignerForResourceStateLog, DorvetecCommand.OpenReportDesignerForConstraintLog })
                commands.Add(new CommandItem(designer, OpenReportDesignerFor, SyncFlagPair, (CommandItem.ExecutedHandler)null));
            // Result exports, named pivot views and dashboard reports
            commands.Add(new CommandItem(DorvetecCommand.ExportModelResults, ExportResultsSummary, UpdateHasResultsSet, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportExperimentResultsDetail, ExportExperimentResultsDetail, UpdateCanExportResultsDetail, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportExperimentResultsSummary, ExportExperimentResultsSummary, UpdateCanExportResultsDetail, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AddNamedPivotView, PromptForNewViewName, UpdateHasView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ReplaceNamedPivotView, DeleteViewWithConfirmation, UpdateHasView, new CommandItem.ValueHandler(GetViewMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.CycleNamedPivotViews, ResetCurrentView, UpdateHasView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GoToNamedPivotView, GoToView2, UpdateHasView, new CommandItem.ValueHandler(GetGoToViewMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.SelectNamedPivotView, SetSelectedViewIndex, UpdateHasView, new CommandItem.ValueHandler(GetViewList)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveSelectedNamedPivotView, DeleteSelectedView, UpdateCanRenameView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EditSelectedNamedPivotView, RenameSelectedView, UpdateCanRenameView, (CommandItem.ExecutedHandler)null));
            // Each dashboard report command has its own pair; SelectDashboardReport lists its
            // reports through GetTableItems.
            commands.Add(new CommandItem(DorvetecCommand.AddDashboardReport, RefreshTableData, UpdateTableActionsEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectDashboardReport, SetTableFilter, UpdateTableItemsAvailable, new CommandItem.ValueHandler(GetTableItems)));
            commands.Add(new CommandItem(DorvetecCommand.EditActiveDashboardReport, ApplyTableChanges, UpdateTableExportEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.EditActiveDashboardReportTraits, ClearTableSelection, UpdateTableSortEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RemoveActiveDashboardReport, ShowTableItems, UpdateTableVisibleEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RenameActiveDashboardReport, CommitTable, UpdateTableEditEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ReloadActiveDashboardReport, RebuildTable, UpdateTableHasTarget, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DuplicateActiveDashboardReport, UnloadTable, UpdateTableRefreshEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SetDashboardReportsListOrder, PromptForTableText, UpdateTableSaveEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportActiveDashboardReport, ResetTableLayout, UpdateTableDeleteEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ImportDashboardReport, CloseTable, UpdateTableCopyEnabled, (CommandItem.ExecutedHandler)null));
            // The response plot (SMORE) of an experiment
            commands.Add(new CommandItem(DorvetecCommand.ShowLinesBetweenMeansForSMORE, ToggleSettingD, UpdateSettingC, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowConfidenceIntervalsForSMORE, ToggleActiveModelView, WriteActiveValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowObservationsForSMORE, ToggleSettingA, WriteActiveName, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowBoundsForSMORE, ToggleSettingB, UpdateSettingA, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowHistogramForSMORE, ToggleSettingC, UpdateSettingB, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowExpectedValueForSMORE, ToggleSettingE, UpdateSettingD, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowDescriptionForSMORE, ToggleSettingF, UpdateSettingE, (CommandItem.ExecutedHandler)null));
            // The response plot's image copy, zoom out and zoom all share WriteActiveFlag as their
            // update handler.
            commands.Add(new CommandItem(DorvetecCommand.CopySMOREPlotImage, SaveViewImage, WriteActiveFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ShowSMORERotated, ToggleSettingG, UpdateSettingF, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ZoomInSMORE, ZoomInPlot, UpdatePlotZoomed, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ZoomOutSMORE, ZoomOutPlot, WriteActiveFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ZoomAllSMORE, ZoomAllPlot, WriteActiveFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportResponseSummaryData, ExportResponseSummary, UpdateHasPivotView, (CommandItem.ExecutedHandler)null));
            // Handlers that no command named: drawing, gauges, the project lists, processes, results, Gantt views, ribbon pages and help
            commands.Add(new CommandItem(DorvetecCommand.DrawRectangle, RunPrimaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawLine, RunSecondaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawPolygon, RunTertiaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawCurve, RunQuaternaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawClosedCurve, RunQuinaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawEllipse, RunSenaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawLabel, RunSeptenaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DrawSquareLabel, RunOctonaryAction, SetCanDrawState, (CommandItem.ExecutedHandler)null));
            // The three gauge values each pair a write and a read handler for one kind of
            // property: float, scale and integer.
            commands.Add(new CommandItem(DorvetecCommand.GaugeMinValue, WriteFloatProperty, ReadFloatProperty, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GaugeMaxValue, WriteScaleProperty, ReadScaleProperty, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GaugeTicksValue, WriteIntegerProperty, ReadIntegerProperty, (CommandItem.ExecutedHandler)null));
            // SaveSymbolToLibrary has no update handler.
            commands.Add(new CommandItem(DorvetecCommand.SaveSymbolToLibrary, ApplyCurrentSetting, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ButtonTextScale, ApplyParsedDouble, ApplyDoubleValue, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.AnimateNodeParkingQueue, ToggleSelectedModelFlag, ReadSelectedModelFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.NodeLinkMergeTypeMerge, MergeNodeLinksCommand, MergeNodeLinks, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.NodeLinkMergeTypeNone, ClearNodeLinksCommand, ClearNodeLinks, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewNetworksModeUnion, SetViewNetworksModeAll, UpdateViewNetworksModeAll, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ViewNetworksModeIntersection, SetViewNetworksModeOther, UpdateViewNetworksModeOther, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BootstrapFixedProcessor, AddProcessorObject, WriteAddAgentFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OpenSelectedModel, RunModelView, UpdateModelViewHasItem, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedModel, ShowModelViewDetails, UpdateModelViewHasItem, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ProtectSelectedModel, ResetModelView, UpdateModelViewCheckedState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.UnprotectSelectedModel, ExecuteModelViewM, UpdateModelViewFlagState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SetProtectedViewsForSelectedModel, ExecuteModelViewN, UpdateModelViewLockState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SubclassSelectedModel, ExecuteModelViewO, UpdateModelViewVisibility, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SetChangeDescription, PromptRename, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            // The three experiment commands share UpdateOpenExperimentState, the three symbol
            // commands UpdateSymbolCommandState and the two path decorator commands
            // UpdateChartCommandState.
            commands.Add(new CommandItem(DorvetecCommand.OpenSelectedExperiment, EditExperiment, UpdateOpenExperimentState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DuplicateSelectedExperiment, OpenExperimentDesigner, UpdateOpenExperimentState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedExperiment, ShowExperimentProperties, UpdateOpenExperimentState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OpenSelectedSymbol, EditSymbol, UpdateSymbolCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedSymbol, OpenSymbolEditor, UpdateSymbolCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SaveSelectedSymbolToLibrary, ExportSymbol, UpdateSymbolCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedPathDecorator, OpenChart, UpdateChartCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SavePathDecorator, ExportChart, UpdateChartCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OverrideProcess, ExecuteLinkSelectedStep, UpdateLinkSelectedStep, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RestoreProcess, ExecuteUnlinkSelectedStep, UpdateUnlinkSelectedStep, (CommandItem.ExecutedHandler)null));
            // SelectProcess both executes and lists, the list coming from GetStepMenuItems.
            commands.Add(new CommandItem(DorvetecCommand.SelectProcess, ExecuteSelectStep, UpdateSelectStep, new CommandItem.ValueHandler(GetStepMenuItems)));
            commands.Add(new CommandItem(DorvetecCommand.RenameActiveProcessItem, ExecuteRename, UpdateRename, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportPlanResults, ExportPlanResultsSummary, UpdateCanEditCurrentView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportTallyObservationLog, ResetFirstList, SetFirstListAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportMaterialUsageLog, ResetSecondSet, SetSecondSetAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportStateObservationLog, ResetFourthSet, SetFourthSetAvailable, (CommandItem.ExecutedHandler)null));
            // The input sensitivity and uncertainty scenario choices list through
            // GetStatisticsViewItems and GetDataViewItems; InputUncertaintyNumberOfBootstraps has
            // no execute handler.
            commands.Add(new CommandItem(DorvetecCommand.SelectExperimentScenarioForInputSensitivity, SetStatisticsViewFilter, UpdateStatisticsViewSelection, new CommandItem.ValueHandler(GetStatisticsViewItems)));
            commands.Add(new CommandItem(DorvetecCommand.SelectExperimentScenarioForInputUncertainty, SetDataViewFilter, UpdateDataViewSelection, new CommandItem.ValueHandler(GetDataViewItems)));
            commands.Add(new CommandItem(DorvetecCommand.InputUncertaintyNumberOfBootstraps, (CommandItem.ExecuteHandler)null, UpdateDataViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.InputUncertaintyReplicationsPerBootstrap, SetDataViewIndex, UpdateDataViewDefault, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.RunExperimentInputUncertainty, RunInputUncertaintyExperiment, UpdateDataViewRunEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportInputUncertaintyDataToCsv, ResetDataView, UpdateDataViewHasItems, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttViewZoomAll, ExecuteGanttCommandB, UpdateGanttFlag, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.GanttShouldShowContextMenu, (CommandItem.ExecuteHandler)null, UpdateGanttStateD, (CommandItem.ExecutedHandler)null));
            // The six expression choices share two value handlers: the first two list
            // BuildResourceExpressionNames, the last four BuildTaskExpressionNames.
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttGroupingExpression, ApplyOwnerGroupingExpression, GetOwnerGroupingExpressionName, new CommandItem.ValueHandler(BuildResourceExpressionNames)));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttResourceUsageRowExpression, ApplyOwnerResourceRowExpression, ReadOwnerResourceRowName, new CommandItem.ValueHandler(BuildResourceExpressionNames)));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttTaskRowExpression, ApplyOwnerTaskRowExpression, ReadOwnerTaskRowName, new CommandItem.ValueHandler(BuildTaskExpressionNames)));
            commands.Add(new CommandItem(DorvetecCommand.ResourceGanttTaskRowExpression, ApplyResourceTaskRowExpression, ReadResourceTaskRowName, new CommandItem.ValueHandler(BuildTaskExpressionNames)));
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttTaskCategoryExpression, ApplyOwnerTaskCategoryExpression, ReadOwnerTaskCategoryName, new CommandItem.ValueHandler(BuildTaskExpressionNames)));
            commands.Add(new CommandItem(DorvetecCommand.ResourceGanttTaskCategoryExpression, ApplyResourceTaskCategoryExpression, ReadResourceTaskCategoryName, new CommandItem.ValueHandler(BuildTaskExpressionNames)));
            // The items whose names end in CommandsShown have no execute handler; each takes its
            // state from its own update handler alone.
            commands.Add(new CommandItem(DorvetecCommand.OwnerGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateTaskGanttEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.InteractiveOwnerGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateTaskGanttChartChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlanningOwnerGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateTaskGanttTimelineChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResourceGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateResourceGanttEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.InteractiveResourceGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateResourceGanttChartChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlanningResourceGanttCommandsShown, (CommandItem.ExecuteHandler)null, UpdateResourceGanttTimelineChecked, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ResultGridCommandsShown, (CommandItem.ExecuteHandler)null, UpdateHasModelView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExperimentResultGridCommandsShown, (CommandItem.ExecuteHandler)null, UpdateHasExperimentView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.OperationalResultGridCommandsShown, (CommandItem.ExecuteHandler)null, UpdateHasCurrentView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DashboardReportCommandsShown, (CommandItem.ExecuteHandler)null, UpdateIsModelTableView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DashboardReportDesignerCommandsShown, (CommandItem.ExecuteHandler)null, UpdateModelTableViewEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.PlanningDashboardReportCommandsShown, (CommandItem.ExecuteHandler)null, UpdateIsModelChartView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExperimentDashboardReportCommandsShown, (CommandItem.ExecuteHandler)null, UpdateIsExperimentTableView, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExperimentDashboardReportDesignerCommandsShown, (CommandItem.ExecuteHandler)null, UpdateExperimentTableEnabled, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.TableReportsCommandsShown, (CommandItem.ExecuteHandler)null, UpdateModelPanelEnabled, (CommandItem.ExecutedHandler)null));
            // Most support and help items share QueryResourceFoldersAvailable; the question, sales
            // and website items have no update handler, and the project e-mail item uses
            // QueryCanSendProjectFiles.
            commands.Add(new CommandItem(DorvetecCommand.SupportOnlinePublications, OpenPublicationsLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportPlanningAndSchedulingBook, ShowPlanningDocument, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportProcessImprovementBook, ShowProcessImprovementDocument, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportDeliverOnYourPromiseBook, OpenDeliveryPromiseLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportReferenceGuide, OpenReferenceGuideLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportAPIReferenceGuide, ShowApiReference, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportPublicationsWebPage, OpenPublicationsPage, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportReleaseNotes, ShowReleaseNotes, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportCompatibilityNotes, ShowCompatibilityNotes, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportQuickStart, OpenBeginningDorvetecLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportDorvetecUniversity, OpenUniversityLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportDorvetecWebinars, OpenWebinarsLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportYouTubeChannel, OpenYouTubeLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportLearningResources, OpenLearnToUseLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportTeachingResources, OpenAcademicsLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportHelp, OpenHelpContents, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportUserForum, OpenAccountLink, QueryResourceFoldersAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportEmailQuestion, SendSupportEmail, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportEmailProject, SendProjectSupportEmail, QueryCanSendProjectFiles, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportEmailSales, SendSalesInquiry, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportDorvetecWebsite, OpenDorvetecWebsite, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            // The version, license type and expiration items have no execute handler; their update
            // handlers fill them.
            commands.Add(new CommandItem(DorvetecCommand.SupportVersionInfo, (CommandItem.ExecuteHandler)null, QueryVersionInfo, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportLicenseType, (CommandItem.ExecuteHandler)null, QueryLicenseTypeInfo, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SupportExpirationInfo, (CommandItem.ExecuteHandler)null, QueryMaintenanceInfo, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ExportResponseDetailData, ExportResponseDetail, UpdateHasPivotView, (CommandItem.ExecutedHandler)null));
            // The commands the menus, views and panels name: a library's object subclassed or copied, an experiment added to a model, gauge styles, a texture or sky box deleted, a step's alternate exit, modelling helpers, moving an object by map position, layers, networks, additional symbols, target ranges
            commands.Add(new CommandItem(DorvetecCommand.ChooseSubclassModelFromLibrary, (CommandItem.ExecuteHandler)null, UpdateLibraryCommandState, new CommandItem.ValueHandler(GetLibraryCommandItems)));
            commands.Add(new CommandItem(DorvetecCommand.SubclassModelFromLibrary, AddModelFromLibrary, UpdateLibraryCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChooseCopyModelFromLibrary, (CommandItem.ExecuteHandler)null, UpdateLibraryCommandState, new CommandItem.ValueHandler(GetLibraryCommandItems)));
            commands.Add(new CommandItem(DorvetecCommand.CopyModelFromLibrary, SubclassModelFromLibrary, UpdateLibraryCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChooseCopyModelFromLibraryForModification, (CommandItem.ExecuteHandler)null, UpdateLibraryCommandState, new CommandItem.ValueHandler(GetLibraryCommandItems)));
            commands.Add(new CommandItem(DorvetecCommand.CopyModelFromLibraryForModification, CopyLibraryModel, UpdateLibraryCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ChooseAddNewExperimentForModel, (CommandItem.ExecuteHandler)null, UpdateExperimentCommandState, new CommandItem.ValueHandler(GetExperimentCommandItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddNewExperimentForModel, OpenExperiment, UpdateExperimentCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyCircleGaugeStyle, ApplyToModelNodesCommand, SetHasModelNodes, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ApplyLinearGaugeStyle, ApplyToCompositeNodesCommand, SetHasCompositeNodes, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedTexture, ApplyLayoutChanges, UpdateLayoutCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DeleteSelectedSkyBox, RefreshDataView, UpdateDataCommandState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.DisconnectSelectedStepAlternateExit, ExecuteDisconnectExit, UpdateDisconnectExit, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SelectModelingHelperAddIn, (CommandItem.ExecuteHandler)null, UpdateModelHelperState, new CommandItem.ValueHandler(BuildModelHelperItems)));
            commands.Add(new CommandItem(DorvetecCommand.EnableModelingHelperAddIn, ToggleModelHelperAddIn, ShowModelHelperMenu, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveObjectViaLatitudeLongitude, EditGeoPosition, ReportHasModel, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveObjectViaCurrentLocation, ApplyGeoPosition, ReportHasModel, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveSelectedObjectsToSpecificLayer, SetCurrentLayerName, UpdateCountAndCheck, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.MoveSelectedObjectsToNewLayer, ExecuteAn, UpdateCountState, (CommandItem.ExecutedHandler)null));
            // BuildMenuForAddLinkToNetwork and BuildMenuForRemoveLinkFromNetwork only list
            // networks; AddLinkToNetwork and RemoveLinkFromNetwork share
            // SetNetworkAvailableForType1.
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForAddLinkToNetwork, (CommandItem.ExecuteHandler)null, SetNetworkVisibleState, new CommandItem.ValueHandler(BuildQuickAddNetworkItems)));
            commands.Add(new CommandItem(DorvetecCommand.AddLinkToNetwork, AddNetworkMenuItems, SetNetworkAvailableForType1, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.QuickAddNewNetwork, PromptAndCreateNetwork, SetQuickAddAvailable, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForRemoveLinkFromNetwork, (CommandItem.ExecuteHandler)null, SetNetworkListAvailable, new CommandItem.ValueHandler(BuildNetworkListItems)));
            commands.Add(new CommandItem(DorvetecCommand.RemoveLinkFromNetwork, AddNetworkCommandItems, SetNetworkAvailableForType1, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.NoNetworksToDisplay, (CommandItem.ExecuteHandler)null, EnableNetworkCommand, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.BuildMenuForViewingNetworks, (CommandItem.ExecuteHandler)null, UpdateHasSelectionState, new CommandItem.ValueHandler(BuildNetworkViewItems)));
            commands.Add(new CommandItem(DorvetecCommand.SetNetworkViewState, ToggleNetworkViewItem, UpdateHasSelectionState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.ListAdditionalExternalSymbol, (CommandItem.ExecuteHandler)null, UpdateThumbnailCaption, new CommandItem.ValueHandler(BuildThumbnailItems)));
            commands.Add(new CommandItem(DorvetecCommand.SelectAdditionalExternalSymbol, SelectThumbnail, UpdateThumbnailState, (CommandItem.ExecutedHandler)null));
            commands.Add(new CommandItem(DorvetecCommand.SetTargetRangeLimits, ApplyViewScrollPosition, QueryViewScrollPosition, (CommandItem.ExecutedHandler)null));
        }

        /// <summary>
        /// Makes the router with this controller on the first call and keeps it, so every later
        /// call returns the same instance.
        /// </summary>
        private ViewSelector GetViewRouter()
        {
            if (selectionTracker == null)
            {
                selectionTracker = new ViewSelector(this);
            }
            return selectionTracker;
        }

        /// <summary>
        /// Clears the active model, experiment and scenario first, then calls the view router's A
        /// with StartAppView, the host and a fixed string, and hands the object it returns back to
        /// the router's other A overload together with the host.
        /// </summary>
        internal void ResetViews()
        {
            ActiveRun = null;
            SetActiveExperiment(null);
            SetActiveScenario(null);
            object view = GetViewRouter().A(StartAppView, host, "Dorvetec");
            GetViewRouter().A(view, host);
        }

        /// <summary>
        /// Runs on each change of the project's list of models and when the update lock is let go
        /// (the deferred refresh): while the lock is held nothing happens; otherwise, when nothing
        /// is active and the project has a model, its first model becomes the active one.
        /// </summary>
        private void SetDefaultModelView()
        {
            // Returning while the busy lock is held leaves the choice to the release path, so a
            // load that adds models one at a time does not pick a default after each one.
            if (IsRefreshSuppressed())
            {
                return;
            }
            FreeSpaceSteeringModel document = GetProjectContext().Document;
            // An active model or an active experiment wins: the default is applied only when
            // neither is set, so an existing choice is never replaced here.
            if (document == null || ActiveRun != null || GetActiveExperiment() != null)
            {
                return;
            }
            AddInDataSource project = document;
            // With three models and nothing active, the model at index 0 becomes ActiveRun; with
            // no models nothing changes and ActiveRun stays null.
            if (project.GetCount() > 0)
            {
                ActiveRun = project.GetAt(0);
            }
        }

        /// <summary>
        /// The log options a model's scripts read when they are built: they may run, and their
        /// debug-level messages are written while the active model has Python debugging on (the
        /// flag the Enable Python Debugging command checks and sets).
        /// </summary>
        private Func<LogOptions> GetPythonDebugFactory(ModelContext context)
        {
            return () =>
            {
                // With no active run the facility is null and the debug flag is false; the first
                // LogOptions argument is true in every case.
                App.Facility.FacilityModel facility = ActiveRun?.GetFacilityModel();
                return new LogOptions(true, facility != null && facility.IsDebuggingEnabled());
            };
        }

        private void ApplyDesignMode()
        {
            // Entering design mode saves the tree selection before clearing it, so that leaving
            // can restore it, and clears the active model, experiment and scenario before the
            // router is asked for DesignAppView, just as ResetViews does for StartAppView. Leaving
            // only restores the selection; it neither resets the views nor picks an active model
            // again.
            if (isDesignMode)
            {
                viewState.SaveSelection();
                viewState.ClearTreeSelection();
                ActiveRun = null;
                SetActiveExperiment(null);
                SetActiveScenario(null);
                object view = GetViewRouter().A(DesignAppView, host, "Dorvetec");
                GetViewRouter().A(view, host);
                return;
            }
            viewState.RestoreSelection();
        }

        internal bool IsRunStateActive()
        {
            // False when no primary view host is set; otherwise the result is what the host's a
            // returns for activeViewKey, which may itself be null.
            return primaryViewHost != null && primaryViewHost.a(activeViewKey);
        }

        public void HandleViewAction(ImportMode mode)
        {
            // Skip shows the default project view, raises a state change and returns; Replace
            // reports a licensing failure summary and an information text; Merge recovers earlier
            // sessions; any other value does nothing.
            switch (mode)
            {
                case ImportMode.Skip:
                    // The null-conditional call skips the view when there is no primary view host,
                    // but the state change is raised either way.
                    GetPrimaryViewHost()?.A(DefaultProjectView, host, string.Empty);
                    RaiseStateChanged();
                    return;
                case ImportMode.Replace:
                    // Each step of this chain may be null; a null anywhere leaves failureSummary
                    // null, and then nothing is written or shown.
                    string failureSummary = ExportSettings.A(GetServices())?.a()?.FailureSummary;
                    if (!string.IsNullOrEmpty(failureSummary))
                    {
                        // The summary goes to the trace listeners and, when a host exists, into an
                        // error notice built from the localized licensing-failure text.
                        System.Diagnostics.Trace.WriteLine(failureSummary);
                        host?.NotifyError(string.Format(LocalizedStrings.Error_LicensingFailure(), failureSummary), false);
                    }
                    // HsB is read twice, once to test it and once to show it; it is shown only
                    // when there is a host and the text is not empty.
                    if (host != null && !string.IsNullOrEmpty(GetEngine().HsB))
                    {
                        host.NotifyInformation(GetEngine().HsB, true);
                    }
                    break;
                case ImportMode.Merge:
                    // Recovery goes through GetViewFactory; no state change is raised on this
                    // path.
                    GetViewFactory().RecoverPreviousSessions();
                    break;
            }
        }

        private void AttachView(FreeSpaceSteeringModel model)
        {
            // A null document is ignored, which covers the constructor when the session has no
            // document yet.
            if (model == null)
            {
                return;
            }
            ((AddInDataSource)model).A(onProjectChanged);
            ((AddInDataSource)model).A(onElementChanged);
            // The explicit casts above throw InvalidCastException if the document is not an
            // AddInDataSource. The symbol handlers are the fields made in the constructor, so
            // every symbol added later gets WireSelection and every removed one loses its views.
            model.ExtensionStore.SymbolAdded += onPanelChanged;
            model.ExtensionStore.Removed += onSelectionChanged;
            // The path decorator handler is built here rather than kept in a field.
            model.SharedStore.Removed += new EventHandler<ValueEventArgs<PathDecorator>>(OnPathDecoratorReleased);
            ((AddInDataSource)model).A(new Func<object, AddInDataSource.ReferenceList, System.Threading.Tasks.Task>(ProcessMessageAsync));
            ((AddInDataSource)model).A(new Func<Tuple<Action<string, double>, IDisposable>>(CreateProgressHandle));
            // Both callbacks check for a missing host before they use it.
            model.A(new Action<object, string, bool, Action<object>>(ShowPassiveNotification));
            model.A(new Action<string>(OpenLink3));
        }

        private Tuple<Action<string, double>, IDisposable> CreateProgressHandle()
        {
            // The context gets this controller as owner before its Refresh becomes the release
            // action of a new update lock.
            ProgressContext context = new ProgressContext();
            context.Owner = this;
            // This update lock is local: the only reference kept is the UpdateScope its b returns,
            // which goes into the returned group.
            UpdateLock.UpdateScope scope = new UpdateLock(new Action(context.Refresh)).b();
            // The busy scope is held as well, so SetDefaultModelView stays deferred and
            // IsRefreshSuppressed reports true until the caller disposes the group.
            IDisposable busy = BeginProgressScope();
            context.Progress = host.CreateProgressNotification();
            HandleSet handles = new HandleSet(GetHostWindow(), GetEngine());
            // The caller gets a reporter and one DisposableGroup holding the update scope, the
            // busy scope, the progress notification and the HandleSet, so a single Dispose ends
            // all four.
            return Tuple.Create<Action<string, double>, IDisposable>(
                new Action<string, double>(context.ReportProgress),
                new DisposableGroup(new IDisposable[] { scope, busy, context.Progress, handles }));
        }

        private void ConfirmAndApply(object source, IList<AddInDataSource.ReferenceItem> items, ExportChoice choice = ExportChoice.Member0)
        {
            // An empty list returns without asking anything.
            if (items.Count > 0)
            {
                // The question is asked only when the project's view reports that it can undo;
                // with nothing to undo the updates are applied at once, and a no answer leaves
                // them unapplied. choice defaults to ExportChoice.Member0 and is passed on
                // unchanged.
                if (!GetProjectContext().View.CanUndo() || host.AskYesNoQuestion(LocalizedStrings.UpdateIsNotUndoableQuestion()))
                {
                    (source as AddInDataSource).ApplyReferenceUpdates((IEnumerable<AddInDataSource.ReferenceItem>)items, choice);
                }
            }
        }

        private void ApplyDocumentSettings(CommandItem item)
        {
            // One engine flag decides all three states together: false leaves the item hidden,
            // unavailable and disabled, true leaves it shown, available and enabled.
            bool enabled = GetEngine().ao();
            item.SetAvailable(enabled);
            item.SetVisible(enabled);
            item.SetEnabled(enabled);
        }

        private void ApplyDocumentOptions(CommandItem item)
        {
            // UpdateProjectLoadedState sets enabled first; the current value is read from the
            // document only when that left the item enabled.
            UpdateProjectLoadedState(item);
            if (item.IsEnabled())
            {
                item.SetCurrentValue(GetProjectContext().Document.bg());
            }
            // With the engine flag false the item ends hidden, unavailable and disabled whatever
            // came before; with it true the item is made visible and available, and its enabled
            // state stays as UpdateProjectLoadedState set it.
            if (!GetEngine().ao())
            {
                item.SetVisible(false);
                item.SetAvailable(false);
                item.SetEnabled(false);
                return;
            }
            item.SetVisible(true);
            item.SetAvailable(true);
        }

        private void PromptRename(CommandItem item)
        {
            // Nothing happens unless ActiveModelView2 and its ad result are both non-null, a host
            // exists and that result is an ExperimentRunner.
            if (ActiveModelView2() != null && ActiveModelView2().ad() != null && host != null)
            {
                ExperimentRunner runner = (object)ActiveModelView2().ad() as ExperimentRunner;
                if (runner != null)
                {
                    // The prompt opens with the facility model's current text; an empty or null
                    // answer leaves it unchanged, and any other answer is added through AddText.
                    string text = host.PromptForText(LocalizedStrings.ChangeDescriptionTitle(), LocalizedStrings.ChangeDescriptionPrompt(), runner.GetFacilityModel().GetCurrentText());
                    if (!string.IsNullOrEmpty(text))
                    {
                        runner.GetFacilityModel().AddText(text);
                    }
                }
            }
        }

        private void ShowPassiveNotification(object sender, string message, bool flag, Action<object> callback = null)
        {
            // Without a host or its static view container the notification is dropped silently;
            // otherwise it is shown with NotificationKind.Option3 and a final true, and the
            // callback, which may be null, is passed on.
            if (host != null && host.StaticViewContainer != null)
            {
                host.StaticViewContainer.DoPassiveNotification(sender, message, flag, NotificationKind.Option3, callback, true);
            }
        }

        private void OpenLink3(string url)
        {
            // A missing host makes this call do nothing.
            host?.OpenLink(url);
        }

        private void OpenInExplorer(string path)
        {
            try
            {
                // Only Win32Exception is caught, and its message is shown as an error notice; any
                // other exception goes to the caller. With no host window the call does nothing.
                GetHostWindow()?.CreateProcess("explorer.exe", path);
            }
            catch (Win32Exception exception)
            {
                host.NotifyError(exception.Message, false);
            }
        }

        private void WireElement(ExperimentRunner runner)
        {
            // One DocumentHooks object per wired runner holds the controller and the runner, so
            // each handler below knows which model's views to look up in elementStates.
            DocumentHooks hooks = new DocumentHooks();
            hooks.Controller = this;
            hooks.Runner = runner;
            // AddCompleted and AddReplacementRequested have overloads told apart by delegate type:
            // AddCompleted takes the lock-change, warning, log-message and experiment-removed
            // handlers, and AddReplacementRequested the run-built and status handlers.
            hooks.Runner.AddCompleted(new Action<ExperimentRunner>(hooks.OnLockChanged));
            hooks.Runner.AddRunStarting(new CancelEventHandler(hooks.OnRunStarting));
            hooks.Runner.AddReplacementRequested(new EventHandler(hooks.OnRunBuilt));
            hooks.Runner.AddRunReset(new EventHandler(hooks.OnRunReleased));
            hooks.Runner.AddCompleted(new ExperimentHandler(hooks.OnWarning));
            // Dtf is assigned, not added to, so this replaces whatever run options delegate the
            // runner held, with ValidateAndRecord as its target.
            hooks.Runner.Dtf = new ExperimentRunner.RunOptions(ValidateAndRecord);
            hooks.Runner.AddCompleted(new Action<string>(hooks.A));
            // The facility model's changed handlers are told apart by event argument type: a data
            // record event closes an element's view, an object text event retitles the model's
            // views.
            hooks.Runner.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.DataRecordEventArgs>(hooks.A));
            hooks.Runner.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.ObjectTextEventArgs>(hooks.OnElementRenamed));
            // The project saver's add-in hooks: one raises a state change while an add-in instance
            // is being created, the other shows a cancelled enable or import.
            hooks.Runner.GetFacilityModel().GetProjectSaver().AddInstanceCreatingHandler(new EventHandler<App.ModelHelper.ModelHelperAddInManager.AddInCreatingEventArgs>(hooks.A));
            hooks.Runner.GetFacilityModel().GetProjectSaver().AddBeforeEnableHandler(new Action<App.ModelHelper.ModelHelperAddInManager.ImportCancelArgs>(hooks.A));
            // The shared onStatusChanged and onRunChanged delegates are attached last, so an
            // experiment added to this runner gets WireRun and a removed one loses its views.
            hooks.Runner.AddReplacementRequested(onStatusChanged);
            hooks.Runner.AddCompleted(onRunChanged);
        }

        /// <summary>
        /// The handlers one model's runner and facility are wired to: each holds the controller
        /// (Controller) and the runner (Runner) it was made for.
        /// </summary>
        private sealed class DocumentHooks
        {
            /// <summary>
            /// Both fields are set by WireElement right after the object is made, before any
            /// handler is attached.
            /// </summary>
            public ProjectController Controller;
            public ExperimentRunner Runner;

            /// <summary>The runner's lock state changed: the commands take their state again.</summary>
            internal void OnLockChanged(ExperimentRunner runner)
            {
                Controller.RaiseStateChanged();
            }

            /// <summary>
            /// A run of the model is about to start: the project is saved for auto recovery first
            /// when the setting asks for it. The run is not cancelled here.
            /// </summary>
            internal void OnRunStarting(object sender, CancelEventArgs e)
            {
                Controller.GetViewFactory().SaveBeforeRunIfEnabled();
            }

            /// <summary>A new run was built and reset: the commands take their state again.</summary>
            internal void OnRunBuilt(object sender, EventArgs e)
            {
                Controller.RaiseStateChanged();
            }

            /// <summary>A run was released: the commands take their state again.</summary>
            internal void OnRunReleased(object sender, EventArgs e)
            {
                Controller.RaiseStateChanged();
            }

            /// <summary>A run reported a warning: it is shown to the user without interrupting.</summary>
            internal void OnWarning(SimulationRun run, WarningEventArgs e)
            {
                Controller.host?.NotifyInformationPassive(e.GetHeading(), e.GetContent(), e.Details, null);
            }

            /// <summary>The runner logged a message (an export's message around a run): it goes to the log.</summary>
            internal void A(string message)
            {
                Controller.WriteLog(message);
            }

            /// <summary>
            /// A model helper add-in is being enabled for the model: the commands take their state
            /// again once it is there. No scope is held for the add-in's lifetime.
            /// </summary>
            internal void A(object sender, App.ModelHelper.ModelHelperAddInManager.AddInCreatingEventArgs e)
            {
                Controller.RaiseStateChanged();
            }

            /// <summary>
            /// A model helper add-in cancelled an enable or import in the interactive environment:
            /// its title, message and details are shown to the user.
            /// </summary>
            internal void A(App.ModelHelper.ModelHelperAddInManager.ImportCancelArgs args)
            {
                Controller.host?.NotifyInformationExtended(args.ErrorTitle(), args.ErrorMessage(), args.ErrorDetails(), null);
            }

            /// <summary>
            /// An element of the model is being deleted: the view opened for it (ShowResultDocument)
            /// is closed with it.
            /// </summary>
            internal void A(object sender, App.Facility.FacilityModel.DataRecordEventArgs e)
            {
                ModelViewManager views = null;
                // TryGetValue makes a runner without a view manager a no-op; the deleted object is
                // read from the event arguments through an explicit cast to ChangeArgs.
                if (Controller.elementStates.TryGetValue(Runner, out views))
                {
                    views.CloseViewFor(((App.Facility.FacilityModel.ChangeArgs)e).Object(), Controller.host);
                }
            }

            /// <summary>
            /// An element of the model was renamed: the model's views take the model's name as
            /// their title again (it changes when the model's own element is renamed), as
            /// experiments' and symbols' views do on their renames.
            /// </summary>
            internal void OnElementRenamed(object sender, App.Facility.FacilityModel.ObjectTextEventArgs e)
            {
                ModelViewManager views = null;
                // Runner.Name is read when the event arrives, so the views take the name the
                // runner has at that moment.
                if (Controller.elementStates.TryGetValue(Runner, out views))
                {
                    views.UpdateViewNames(Controller.host, Runner.Name);
                }
            }
        }

        private void WireRun(Experiment2 experiment)
        {
            // Two handlers per experiment: RunStarted raises a state change and NameChanged
            // retitles its views.
            experiment.RunStarted += new EventHandler<GalteZa.RunStartedEventArgs>(OnRunStarted);
            experiment.NameChanged += new Action<Experiment2>(RefreshExperimentView);
        }

        private void WireSelection(SymbolDefinition symbol)
        {
            // Each added symbol gets one name-changed handler; OnSymbolViewChanged recovers the
            // symbol from the sender.
            symbol.AddNameChanged(new EventHandler(OnSymbolViewChanged));
        }

        /// <summary>A model left the project: its views go with it.</summary>
        private void ReleaseViewResources(ExperimentRunner runner)
        {
            DisposeModelView(runner);
        }

        /// <summary>An experiment left its model: its views go with it.</summary>
        private void ReleaseExperimentResources(Experiment2 experiment)
        {
            DisposeExperimentView(experiment);
        }

        /// <summary>An experiment was added to a model: its handlers are hooked up.</summary>
        private void OnLoadedModelChanged(object sender, ElementChildEventArgs e)
        {
            // GetSource gives the experiment that was added, and WireRun hooks its run-start and
            // rename handlers.
            WireRun(e.GetSource());
        }

        /// <summary>A symbol was added to the project: its handlers are hooked up.</summary>
        private void OnSymbolSelectionChanged(object sender, SymbolList.SymbolEventArgs e)
        {
            WireSelection(e.GetSymbol());
        }

        /// <summary>
        /// A run of an experiment started: the commands take their state again, as the experiment
        /// is now running.
        /// </summary>
        private void OnRunStarted(object sender, GalteZa.RunStartedEventArgs e)
        {
            RaiseStateChanged();
        }

        /// <summary>An experiment was renamed: its views take the new name as their title.</summary>
        private void RefreshExperimentView(Experiment2 experiment)
        {
            ExperimentViewSet views = null;
            // An experiment without a view set is skipped.
            if (runResults.TryGetValue(experiment, out views))
            {
                views.UpdateViewNames(host, experiment.Name);
            }
        }

        /// <summary>A symbol was renamed: its views take the new name as their title.</summary>
        private void OnSymbolViewChanged(object sender, EventArgs e)
        {
            // A sender that is not a SymbolDefinition, or a symbol without views, is ignored.
            SymbolDefinition symbol = sender as SymbolDefinition;
            SymbolViewTabs views = null;
            if (symbol != null && selectionStates.TryGetValue(symbol, out views))
            {
                views.UpdateViewNames(host, symbol.Name);
            }
        }

        /// <summary>A symbol left the project: its views are closed and released.</summary>
        private void OnSymbolChanged(object sender, ValueEventArgs<SymbolDefinition> e)
        {
            b(e.GetValue());
        }

        /// <summary>
        /// Closes and releases the views of a symbol, as DisposeModelView does for a model.
        /// </summary>
        private void b(SymbolDefinition symbol)
        {
            SymbolViewTabs views = null;
            if (selectionStates.TryGetValue(symbol, out views))
            {
                // When the views' A returns true for activeViewKey, the key is cleared before the
                // views are disposed.
                if (views.A(host, activeViewKey))
                {
                    activeViewKey = null;
                }

                // Dispose comes before Remove; afterwards the symbol has no entry, so a later
                // rename of it finds nothing to retitle.
                views.Dispose();
                selectionStates.Remove(symbol);
            }
        }

        /// <summary>
        /// Run-time errors are queued rather than thrown while the refresh lock is held;
        /// ProcessPendingRefresh reports them once it is released.
        /// </summary>
        private bool IsCollectingErrors() => IsRefreshLocked();

        /// <summary>
        /// When no message is built, the error is ignored. While errors are being collected, the
        /// message is queued in messages; otherwise it is thrown as a DorvetecRuntimeException, which
        /// stops the caller.
        /// </summary>
        public void ValidateAndRecord(double time, IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string expression, ElementRunSpace foreignElementRunSpace)
        {
            string message = null;
            // TryBuildMessage gets the activity lock, the run-time context and a final true; a
            // false return means no message was built, and the error is dropped.
            if (!global::App.Bindings.ErrorReporter.TryBuildMessage(activityIndicator, time, context, instance, property, expression, foreignElementRunSpace, out message, true))
            {
                return;
            }
            // Example: an error built while the refresh lock is held adds one string to messages
            // and the run goes on; the same error with the lock free throws the runtime exception
            // out of the runner's callback.
            if (IsCollectingErrors())
            {
                messages.Add(message);
                return;
            }
            throw new GalteZa.DorvetecRuntimeException(message);
        }

        /// <summary>
        /// Replaces any earlier handler rather than adding to it, and calls it at once for both the
        /// controller's command manager and the property grid controller's command manager.
        /// </summary>
        public void AddSelectionChanged(Action<CommandManager> handler)
        {
            // Passing null clears the handler, and both calls below then do nothing.
            commandHandler = handler;
            InvokeCommandHandler(GetCommandDispatcher());
            // The second call reaches the property grid's command manager through GetShell, so
            // that manager receives the handler as well.
            InvokeCommandHandler(GetShell().CommandManager);
        }

        internal void InvokeCommandHandler(CommandManager manager)
        {
            commandHandler?.Invoke(manager);
        }

        public CommandManager GetCommandDispatcher() => commandDispatcher;

        public void ExecuteCommand(DorvetecCommand command, object value)
        {
            // The same as ExecuteCommandWithCallback with a null callback.
            ExecuteCommandWithCallback(command, value, null);
        }

        public void ExecuteCommandWithCallback(DorvetecCommand command, object value, Action<object> callback)
        {
            // Each helper from here on looks the command up by identifier through the collection's
            // A; this method and QueueCommand then differ only in calling the instances' A or a
            // with the value and the callback.
            commandDispatcher.GetCommands().A(command).GetInstances().A(value, callback);
        }

        public void QueueCommand(DorvetecCommand command, object value, Action<object> callback)
        {
            commandDispatcher.GetCommands().A(command).GetInstances().a(value, callback);
        }

        public void QueueCommandNoCallback(DorvetecCommand command, object value)
        {
            commandDispatcher.GetCommands().A(command).GetInstances().a(value);
        }

        public void RunCommand(DorvetecCommand command)
        {
            // Runs the command with no value set first; SetCommandValue is the form that sets one
            // before running.
            commandDispatcher.GetCommands().A(command).Execute();
        }

        public void SetCommandValue(DorvetecCommand command, object value)
        {
            // The value is set before Execute, so the execute handler finds it as the current
            // value; swapping these two lines would run the command with the old value.
            commandDispatcher.GetCommands().A(command).SetCurrentValue(value);
            commandDispatcher.GetCommands().A(command).Execute();
        }

        public object GetCommandValue(DorvetecCommand command)
        {
            // Returns the stored current value; GetCommandDefault instead calls EvaluateValue.
            return commandDispatcher.GetCommands().A(command).GetCurrentValue();
        }

        public object GetCommandDefault(DorvetecCommand command)
        {
            return commandDispatcher.GetCommands().A(command).EvaluateValue();
        }

        public bool IsCommandEnabled(DorvetecCommand command)
        {
            return commandDispatcher.GetCommands().A(command).IsEnabled();
        }

        public bool IsCommandChecked(DorvetecCommand command)
        {
            return commandDispatcher.GetCommands().A(command).IsVisible();
        }

        public bool IsCommandVisible(DorvetecCommand command)
        {
            return commandDispatcher.GetCommands().A(command).IsAvailable();
        }

        public void RaiseStateChanged()
        {
            // Passes a null sender and EventArgs.Empty.
            OnStateChanged(null, EventArgs.Empty);
        }

        public void OnStateChanged(object sender, EventArgs e)
        {
            // The order is fixed: the stateChanged listeners first, then the license status, then
            // UpdateAll on the commands; a listener that throws stops the later steps.
            stateChanged?.Invoke(sender, e);
            UpdateLicenseStatus();
            // The null check covers calls made before the constructor has created the command
            // manager.
            if (commandDispatcher != null)
            {
                commandDispatcher.UpdateAll(sender, e);
            }
        }

        public void AddStateChanged(EventHandler handler)
        {
            CombineHandler(ref stateChanged, handler);
        }

        public void RemoveStateChanged(EventHandler handler)
        {
            RemoveFromHandler(ref stateChanged, handler);
        }

        private static void CombineHandler<T>(ref T target, T handler) where T : Delegate
        {
            // Compare-and-exchange loop: combine onto the value read, write only if the field
            // still holds that value, and retry with the fresh value otherwise; delegates are
            // immutable, so a failed attempt changes nothing. Example: thread one reads null,
            // thread two stores H2, thread one's exchange then finds H2 instead of null, loops and
            // stores H2 combined with H1, so neither handler is lost.
            T current = target;
            T previous;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref target, (T)Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        private static void RemoveFromHandler<T>(ref T target, T handler) where T : Delegate
        {
            // The same loop with Delegate.Remove, which takes out the last occurrence of handler;
            // when handler is not in the list, Remove returns the list unchanged, the exchange
            // succeeds at once and the loop ends. Removing the only handler leaves null.
            T current = target;
            T previous;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref target, (T)Delegate.Remove(previous, handler), previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// The progress of a long model change an add-in runs (CreateProgressHandle): reports go
        /// to the progress notification, and when the change's update scope is let go the
        /// controller's state is brought up to date.
        /// </summary>
        private sealed class ProgressContext
        {
            /// <summary>
            /// Set by CreateProgressHandle right after construction; Progress is set only after the
            /// local update lock exists.
            /// </summary>
            public ProjectController Owner;
            public IProgressReporter Progress;

            internal void ReportProgress(string message, double fraction)
            {
                // The fraction is passed on unchanged; its range is not checked here.
                Progress.OnProgress(message, fraction);
            }

            internal void Refresh()
            {
                // Runs as the release action of the local update lock in CreateProgressHandle.
                Owner.RaiseStateChanged();
            }
        }
    }
}
