/*
 * Builds and owns the tree of model views for one experiment runner. The constructor picks a
 * layout text, and BuildViews turns it line by line into shell containers and view hosts. Each
 * created host is appended to views after the root container, which sits at index 0. The
 * ExportSettings flags read through Settings() decide which shells and views appear, together with
 * the planning and log checks that read the hasBoundTables value computed before the tree is
 * built. Views for attached objects are added, renamed and removed later through the same views
 * list, and they hang under the facility container.
 */
using AgentModel;
using App.Adapters;
using App.Caching;
using App.Collections;
using App.Commands.Tables;
using App.Containers;
using App.Drawing;
using App.Elements2;
using App.Expressions;
using App.Facility;
using App.Gauges;
using App.ResourceLogs;
using App.Tables;
using App.ViewStates;
using App.Views2;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using Logs;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.IO;
using App.Links;
using GeoRouteCache = App.Support2.GeoRouteCache;

namespace App.ListViews
{
	/// <summary>
	/// Visual tree for the document.
	/// </summary>
	internal class ModelViewManager : EnumSelectorBase<ModelViewType>
	{
		#region Static Properties and Methods

			/// <summary>
			/// Default layout, used when no other source supplies a configuration and none of the
			/// q()/v(), W() or w() cases apply. The reader splits the text into lines on CRLF. Each
			/// line is a backslash path: every segment but the last names a shell, and the last
			/// names a view. So Definitions\\ExternalContainer\\External puts External two shells
			/// deep. The + joins only split the literal, for example "Planning" +
			/// "\\PlanningLogs..." reads back as one Planning\\PlanningLogs path.
			/// </summary>
			internal static readonly string FullLayout = "Facility\\Facility\r\nProcess\r\nDefinitions\\Elements\r\nDefinitions\\Properties\r\nDefinitions\\States\r\nDefinitions\\Events\r\nDefinitions\\ExpressionFunctions\r\nDefinitions\\Lists\r\nDefinitions\\Tokens\r\nDefinitions\\ScriptedSteps\r\nDefinitions\\ExternalContainer\\External\r\nDefinitions\\ExternalContainer\\ExternalAdditionalSymbols\r\nDefinitions\\Console\r\nData\\Tables\r\nData\\TableBindings\r\nData\\LookupTables\r\nData\\RateTables\r\nData\\Schedules\r\nData\\Changeovers\r\nData\\InputParameters\r\nData\\NeuralNetworkModels\r" + "\nResults\\PivotGrid\r\nResults\\Reports\r\nResults\\InteractiveDashboardReports\r\nResults\\InteractiveTableReports\r\nResults\\InteractiveResourceGantt\r\nResults\\InteractiveOwnerGantt\r\nResults\\InteractiveLogs\\InteractiveResourceUsageLog\r\nResults\\InteractiveLogs\\InteractiveResourceStateLog\r\nResults\\InteractiveLogs\\InteractiveResourceCapacityLog\r\nResults\\InteractiveLogs\\InteractiveResourceInfoLog\r\nResults\\InteractiveLogs\\InteractiveConstraintLog\r\nResults\\InteractiveLogs\\InteractiveTransporterUsageLog\r\nResults\\InteractiveLogs\\InteractiveMaterialUsageLog\r\nResults\\InteractiveLogs\\InteractiveInventoryReviewLog\r\nResults\\InteractiveLogs\\InteractiveTaskLog\r\nResults\\InteractiveLogs\\InteractiveTaskStateLog\r\nResults\\InteractiveLogs\\InteractiveStateObservationLog\r\nResults\\InteractiveLogs\\InteractiveTallyObservationLog\r\nResults\\InteractiveLogs\\InteractivePeriodicOutputStatisticLog\r\nResults\\InteractiveLogs\\InteractivePeriodicStateStatisticLog\r\n" + "Results\\InteractiveLogs\\InteractivePeriodicTallyStatisticLog\r\nPlanningContactUs\r\nPlanning\\PlanningResourceGantt\r\nPlanning\\PlanningOwnerGantt\r\nPlanning\\PlanningLogs\\PlanningResourceUsageLog\r\nPlanning\\PlanningLogs\\PlanningResourceStateLog\r\nPlanning\\PlanningLogs\\PlanningResourceCapacityLog\r\nPlanning\\PlanningLogs\\PlanningResourceInfoLog\r\nPlanning\\PlanningLogs\\PlanningConstraintLog\r\nPlanning\\PlanningLogs\\PlanningTransporterUsageLog\r\nPlanning\\PlanningLogs\\PlanningMaterialUsageLog\r\nPlanning\\PlanningLogs\\PlanningInventoryReviewLog\r\nPlanning\\PlanningLogs\\PlanningTaskLog\r\nPlanning\\PlanningLogs\\PlanningTaskStateLog\r\nPlanning\\PlanningLogs\\PlanningStateObservationLog\r\nPlanning\\PlanningLogs\\PlanningTallyObservationLog\r\nPlanning\\PlanningLogs\\PlanningPeriodicOutputStatisticLog\r\nPlanning" + "\\PlanningLogs\\PlanningPeriodicStateStatisticLog\r\nPlanning\\PlanningLogs\\PlanningPeriodicTallyStatisticLog\r\nPlanning\\PlanningTables\r\nPlanning\\PlanningSchedules\r\nPlanning\\PlanningChangeovers\r\nPlanning\\PlanningFacility\r\nPlanning\\PlanningResults\\PlanningTargetSummary\r\nPlanning\\PlanningResults\\PlanningTargetDetail\r\nPlanning\\PlanningResults\\TargetResults\r\nPlanning\\PlanningResults\\DetailedResults\r\nPlanning\\PlanningResults\\PlanningReports\r\nPlanning\\PlanningResults\\PlanningDashboardReports\r\nPlanning\\PlanningResults\\PlanningTableReports";
			/// <summary>
			/// Layout used when q() and v() are both true and no earlier source gave a
			/// configuration. Its paths start at the PlanningLogs or PlanningResults shells or at
			/// bare leaf names, so planning views sit directly under the root rather than under a
			/// Planning shell. Those shells and leaves are still gated by IsPlanningEnabled in
			/// BuildViews.
			/// </summary>
			internal static readonly string PlanningLayout = "PlanningResourceGantt\r\nPlanningOwnerGantt\r\nPlanningLogs\\PlanningResourceUsageLog\r\nPlanningLogs\\PlanningResourceStateLog\r\nPlanningLogs\\PlanningResourceCapacityLog\r\nPlanningLogs\\PlanningConstraintLog\r\nPlanningLogs\\PlanningTransporterUsageLog\r\nPlanningLogs\\PlanningMaterialUsageLog\r\nPlanningLogs\\PlanningInventoryReviewLog\r\nPlanningLogs\\PlanningTaskLog\r\nPlanningLogs\\PlanningTaskStateLog\r\nPlanningLogs\\PlanningStateObservationLog\r" + "\nPlanningLogs\\PlanningTallyObservationLog\r\nPlanningLogs\\PlanningPeriodicOutputStatisticLog\r\nPlanningLogs\\PlanningPeriodicStateStatisticLog\r\nPlanningLogs\\PlanningPeriodicTallyStatisticLog\r\nPlanningTables\r\nPlanningSchedules\r\nPlanningChangeovers\r\nPlanningFacility\r\nPlanningResults\\PlanningTargetSummary\r\nPlanningResults\\PlanningTargetDetail\r\nPlanningResults\\TargetResults\r\nPlanningResults\\DetailedResults\r\nPlanningResults\\PlanningReports\r\nPlanningResults\\PlanningDashboardReports\r\nPlanningResults\\PlanningTableReports";
			/// <summary>
			/// Layout used when W() is true and the planning pair is not. It holds the runtime
			/// facility at the root, the Tables view under Data, and the result views and
			/// interactive logs under Results. It has no Definitions, Process or Planning entries.
			/// </summary>
			internal static readonly string InteractiveLayout = "FacilityRuntime\r\nData\\Tables\r\nResults\\PivotGrid\r\nResults\\Reports\r\nResults\\InteractiveDashboardReports\r\nResults\\InteractiveTableReports\r\nResults\\InteractiveResourceGantt\r\nResults\\InteractiveOwnerGantt\r\nResults\\InteractiveLogs\\InteractiveResourceUsageLog\r\nResults\\InteractiveLogs\\InteractiveResourceStateLog\r\nResults\\InteractiveLogs\\InteractiveResourceCapacityLog\r\nResults\\InteractiveLogs\\InteractiveResourceInfoLog\r\nResults\\InteractiveLogs\\InteractiveConstraintLog\r\nResults\\InteractiveLogs\\InteractiveTransporterUsageLog\r\nResults\\InteractiveLogs\\InteractiveMaterialUsageLog\r\nResults\\InteractiveLogs\\InteractiveInventoryReviewLog\r\nResults\\InteractiveLogs\\InteractiveTaskLog\r\nResults\\InteractiveLogs\\InteractiveTaskStateLog\r\nResults\\InteractiveLogs\\InteractiveStateObservationLog\r\nResults\\InteractiveLogs\\InteractiveTallyObservationLog\r\nResults\\InteractiveLogs\\InteractivePeriodicOutputStatisticLog\r\nResults\\InteractiveLogs\\InteractivePeriodicStateStatisticLog\r\n" + "Results\\InteractiveLogs\\InteractivePeriodicTallyStatisticLog";
			/// <summary>
			/// Layout used when w() is true and neither earlier case applied. It carries the
			/// runtime facility, all eight Data views, the Results views and a Planning branch, but
			/// no Definitions, Process or Facility entries. When IsPlanningEnabled is false,
			/// BuildViews drops the Planning shell and its leaves. PlanningContactUs stays, because
			/// it depends on T() alone.
			/// </summary>
			internal static readonly string RuntimeLayout = "FacilityRuntime\r\nData\\Tables\r\nData\\TableBindings\r\nData\\LookupTables\r\nData\\RateTables\r\nData\\Schedules\r\nData\\Changeovers\r\nData\\InputParameters\r\nData\\NeuralNetworkModels\r\nResults\\PivotGrid\r\nResults\\Reports\r\nResults\\InteractiveDashboardReports\r\nResults\\InteractiveTableReports\r\nResults\\InteractiveResourceGantt\r\nResults\\InteractiveOwnerGantt\r\nResults\\InteractiveLogs\\InteractiveResourceUsageLog\r\nResults\\InteractiveLogs\\InteractiveResourceStateLog\r\nResults\\InteractiveLogs\\InteractiveResourceCapacityLog\r\nResults\\InteractiveLogs\\InteractiveResourceInfoLog\r\nResults\\InteractiveLogs\\InteractiveConstraintLog\r\nResults\\InteractiveLogs\\InteractiveTransporterUsageLog\r\nResults\\InteractiveLogs\\InteractiveMaterialUsageLog\r\nResults\\InteractiveLogs\\InteractiveInventoryReviewLog\r\nResults\\InteractiveLogs\\InteractiveTaskLog\r\nResults\\InteractiveLogs\\InteractiveTaskStateLog\r\nResults\\InteractiveLogs\\InteractiveStateObservationLog\r\nResults\\InteractiveLogs\\InteractiveTallyObservationLog\r\nResults\\InteractiveLogs\\InteractivePeriodicOutputStatisticLog\r\nResults\\InteractiveLogs\\InteractivePeriodicStateStatisticLog\r\nResults\\InteractiveLogs\\InteractivePeriodicTallyStatisticLog\r\nPlanningContactUs\r\nPlanning\\PlanningResourceGantt\r\nPlanning\\PlanningOwnerGantt\r\nPlanning\\PlanningLogs\\PlanningResourceUsageLog\r\nPlanning\\PlanningLogs\\PlanningResourceStateLog\r\nPlanning\\PlanningLogs\\PlanningResourceCapacityLog\r\nPlanning\\PlanningLogs\\PlanningResourceInfoLog\r\nPlanning\\PlanningLogs\\PlanningConstraintLog\r\nPlanning\\PlanningLogs\\PlanningTransporterUsageLog\r\nPlanning\\PlanningLogs\\PlanningMaterialUsageLog\r\nPlanning\\PlanningLogs\\PlanningInventoryReviewLog\r\nPlanning\\PlanningLogs\\PlanningTaskLog\r\nPlanning\\PlanningLogs\\PlanningTaskStateLog\r\nPlanning\\PlanningLogs\\PlanningStateObservationLog\r\nPlanning\\PlanningLogs\\PlanningTallyObservationLog\r\nPlanning\\PlanningLogs\\PlanningPeriodicOutputStatisticLog\r\nPlanning\\PlanningLogs\\PlanningPeriodicStateStatisticLog\r\nPlanning\\PlanningLogs\\PlanningPeriodicTallyStatisticLog\r\nPlanning\\PlanningTables\r\nPlanning\\PlanningFacility\r\nPlanning\\PlanningResults\\PlanningTargetSummary\r\nPlanning\\PlanningResults\\PlanningTargetDetail\r\nPlanning\\PlanningResults\\TargetResults\r\nPlanning\\PlanningResults\\DetailedResults\r\nPlanning\\PlanningResults\\PlanningReports\r\nPlanning\\PlanningResults\\PlanningDashboardReports\r\nPlanning\\PlanningResults\\PlanningTableReports";

			/// <summary>
			/// A q() value of true enables planning outright. Otherwise planning needs a runner,
			/// the stored hasBoundTables value, R(), and Br() on the runner's model. The &amp;&amp;
			/// chain stops at the first false term, so runner.Model is read only after the null
			/// check. Tables are not rescanned here; the value the constructor stored before
			/// BuildViews is used.
			/// </summary>
			private bool IsPlanningEnabled()
			{
				if (Settings().q())
					return true;

				return runner != null && hasBoundTables && Settings().R() && runner.Model.Br();
			}

			/// <summary>
			/// Unlike the planning check, this depends only on T(), with no runner or table
			/// condition.
			/// </summary>
			private bool IsContactUsEnabled()
			{
				return Settings().T();
			}

			/// <summary>
			/// Same shape as IsPlanningEnabled: aT() true enables outright, otherwise at() is
			/// needed together with a runner, bound tables and Br(). BuildViews also demands aO()
			/// before it creates any interactive resource log, so aT() alone does not make those
			/// logs appear.
			/// </summary>
			private bool AreInteractiveResourceLogsEnabled()
			{
				if (Settings().aT())
					return true;

				return runner != null && hasBoundTables && Settings().at() && runner.Model.Br();
			}

			/// <summary>
			/// Same shape again, with aV() as the override and av() as the flag that needs a runner
			/// and bound tables. Both the interactive and the planning periodic statistic logs use
			/// this check. The planning ones also need IsPlanningEnabled, and the interactive ones
			/// need aO().
			/// </summary>
			private bool ArePeriodicStatisticLogsEnabled()
			{
				if (Settings().aV())
					return true;

				return runner != null && hasBoundTables && Settings().av() && runner.Model.Br();
			}

			/// <summary>
			/// Scans the facility model's tables and stops at the first whose scope context reports
			/// a nonzero bG() count. For example, tables with counts 0, 0 and 2 return true on the
			/// third. With no runner, no facility model, no tables or all counts zero, the result
			/// is false.
			/// </summary>
			private bool HasBoundTables()
			{
				if (runner != null && runner.GetFacilityModel() != null)
				{
					foreach (Table2 table in runner.GetFacilityModel().GetTables())
					{
						if (table.GetScopeContext().bG().Count > 0)
							return true;
					}
				}

				return false;
			}

		#endregion

		#region Public Properties and Methods

			/// <summary>
			/// View models that BuildViews publishes. Each field is set only when its layout line
			/// is read and its check passes, and is null otherwise. Callers, including the alias
			/// properties below, must therefore expect null for any view that the chosen layout or
			/// the settings left out.
			/// </summary>
			public FacilityView FacilityModelView;
			public FacilityRuntime FacilityRuntimeView;
			public ExternalSource ExternalView;
			public ExternalSymbolSource ExternalAdditionalSymbolsView;
			public DashboardElement ConsoleView;
			public StepSetPanel ProcessView;
			public PropertySource PropertiesView;
			public StatesView StatesView;
			public EventsView EventsView;
			public ExpressionFunctionSource ExpressionFunctionsView;
			public InputParameterSource InputParametersView;
			public ScheduleSelectionProvider SchedulesView;
			public ScheduleSelectionProvider PlanningSchedulesView;
			public ListsView ListsView;
			public ChangeoverMatrixView ChangeoversView;
			public ChangeoverMatrixView PlanningChangeoversView;
			public TablesViewModel TablesView;
			public TableBindingsProvider TableBindingsView;
			public LookupTablesView LookupTablesView;
			public RateTableSource RateTablesView;
			public NeuralNetworkModelsView NeuralNetworkView;
			public OperationalTableView PlanningTablesView;
			public OperationalFacilityView PlanningFacilityView;
			public GanttViewBase PlanningOwnerGanttView;
			public ResourceGanttBase PlanningResourceGanttView;
			public GanttViewBase InteractiveOwnerGanttView;
			public ResourceGanttBase InteractiveResourceGanttView;
			public FilterableLogReport PlanningResourceUsageLogView;
			public FilterableLogReport InteractiveResourceUsageLogView;
			public ResourceStateLogPresenter PlanningResourceStateLogView;
			public ResourceStateLogPresenter InteractiveResourceStateLogView;
			public ResourceCapacitySource PlanningResourceCapacityLogView;
			public ResourceCapacitySource InteractiveResourceCapacityLogView;
			public ConstraintLogGrid PlanningConstraintLogView;
			public ConstraintLogGrid InteractiveConstraintLogView;
			public GroupingExpressionView PlanningTransporterUsageLogView;
			public GroupingExpressionView InteractiveTransporterUsageLogView;
			public StateObservationSource PlanningStateObservationLogView;
			public StateObservationSource InteractiveStateObservationLogView;
			public ExpressionLogViewBase PlanningTallyObservationLogView;
			public ExpressionLogViewBase InteractiveTallyObservationLogView;
			public MaterialUsageLogView PlanningMaterialUsageLogView;
			public MaterialUsageLogView InteractiveMaterialUsageLogView;
			public ExpressionLogBase PlanningInventoryReviewLogView;
			public ExpressionLogBase InteractiveInventoryReviewLogView;
			public ExpressionLogView PlanningTaskLogView;
			public ExpressionLogView InteractiveTaskLogView;
			public App.ViewStates.TaskStateLogView PlanningTaskStateLogView;
			public App.ViewStates.TaskStateLogView InteractiveTaskStateLogView;
			public ResourceInfoLogPresenter PlanningResourceInfoLogView;
			public ResourceInfoLogPresenter InteractiveResourceInfoLogView;
			public ExpressionLogViewModel PlanningPeriodicOutputStatisticLogView;
			public ExpressionLogViewModel InteractivePeriodicOutputStatisticLogView;
			public StateLogViewModel PlanningPeriodicStateStatisticLogView;
			public StateLogViewModel InteractivePeriodicStateStatisticLogView;
			public TallyLogViewBase PlanningPeriodicTallyStatisticLogView;
			public TallyLogViewBase InteractivePeriodicTallyStatisticLogView;
			public PerformanceSummaryProvider PlanningTargetSummaryView;
			public PerformanceDetailProvider PlanningTargetDetailView;
			public TargetResultsView TargetResultsView;
			public NamedViewsHolder DetailedResultsView;
			public ResourceSummaryView PlanningReportsView;
			public ClassifiedReport ReportsView;
			public NamedViewsHolder PivotGridView;
			public DashboardReportBase InteractiveDashboardReportsView;
			public DashboardReportBase PlanningDashboardReportsView;
			public TableReportController InteractiveTableReportsView;
			public TableReportController PlanningTableReportsView;
			public ElementsView ResultsDataSource;
			public ObjectTokenView TableBindingsSource;
			public PlanningContactUsUi PlanningContactUsView;
			public App.ViewStates.ScriptedStepsView ScriptedStepsView;
			/// <summary>
			/// Trackers assigned in the constructor after the view tree is built. They are
			/// readonly, so only the constructor sets them. Each one except RuntimeTree is null
			/// when its base.B().b() flag is false.
			/// </summary>
			public readonly TraceSource StateMonitor;
			public readonly ElementListModel GeographicView;
			public readonly PropertyListPresenter RuntimeTree;
			public readonly NodeListBinder OwnerTracker;
			public readonly IProfileModel ResourceTracker;
			public readonly OutputLogger ResourceCapacityTracker;
			public readonly ContainerItemsSynchronizer ResourceGanttTracker;
			public readonly SelectionSynchronizer ResourceInfoTracker;

			public bool IsReady = true;

			/// <summary>
			/// Returns the runner given to the constructor, the same object that every view host
			/// and tracker here receives.
			/// </summary>
			internal ExperimentRunner GetModel() => runner;

			internal GeoRouteCache GetGeographicTools() => geoRouteCache;

			/// <summary>
			/// Setting checks go through this accessor. settings is assigned once in the
			/// constructor from the runner, before HasBoundTables and BuildViews run.
			/// </summary>
			private ExportSettings Settings() => settings;

			#region Other Names Callers Use

				// The view host of a view type, the window a view type is shown in, and the
				// views themselves, under the names callers reach them by.
				public object A(ModelViewType viewType) => FindViewByType(viewType);

				/// <summary>
				/// GetViewKey, GetView and A(ModelViewType) all forward to FindViewByType, so they
				/// return the same object for the same view type.
				/// </summary>
				public object GetViewKey(ModelViewType viewType) => FindViewByType(viewType);

				public object GetView(ModelViewType viewType) => FindViewByType(viewType);

				/// <summary>
				/// a and b forward to HasView and GetViewType on the given host view, passing the
				/// argument through unchanged.
				/// </summary>
				public bool a(object hostView) => HasView(hostView);

				public ModelViewType b(object hostView) => GetViewType(hostView);

				public void A(object hostView, IWorkbenchServices services) => ShowViewOf(hostView, services);

				/// <summary>
				/// Forwards all four arguments, in order, to OpenViewCloseIfClosed.
				/// </summary>
				public object A(ModelViewType viewType, IWorkbenchServices services, string name, bool closeIfNotFound) => OpenViewCloseIfClosed(viewType, services, name, closeIfNotFound);

				/// <summary>
				/// Note the argument order: services comes first here, while CloseAllViews receives
				/// it first as well, so the host view is the second argument.
				/// </summary>
				public bool A(IWorkbenchServices services, object hostView) => CloseAllViews(services, hostView);

				/// <summary>
				/// Same signature and argument order as GetOrCreateView, which does the lookup and
				/// creation.
				/// </summary>
				public object A(AttachedObjectType objectType, ProjectController controller, ExperimentRunner experimentRunner, IWorkbenchServices services) => GetOrCreateView(objectType, controller, experimentRunner, services);

				/// <summary>
				/// Second name for GetGeographicTools; both return the geoRouteCache made in the
				/// constructor.
				/// </summary>
				internal GeoRouteCache GetFileManager() => GetGeographicTools();

				// The run's user scripts, which both open-scripts commands reach.
				internal ScriptEditSynchronizer UserScripts => scriptEditSynchronizer;

				/// <summary>
				/// Returns the same synchronizer as UserScripts; both read the readonly field
				/// created in the constructor.
				/// </summary>
				internal ScriptEditSynchronizer cjO => scriptEditSynchronizer;

				/// <summary>
				/// Each property below reads its view field at call time, not a value captured at
				/// construction. It returns whatever BuildViews assigned and stays null for views
				/// that were not built.
				/// </summary>
				public FacilityView cJe => FacilityModelView;
				public ExternalSource cJf => ExternalView;
				public ExternalSymbolSource cJG => ExternalAdditionalSymbolsView;
				public TablesViewModel SelectionController => TablesView;
				public TablesViewModel cJm => TablesView;
				public OperationalTableView cJP => PlanningTablesView;
				public OperationalFacilityView cJp => PlanningFacilityView;
				public TableBindingsProvider TableBindings => TableBindingsView;
				public RateTableSource RateTables => RateTablesView;
				public NeuralNetworkModelsView NeuralNetworkModels => NeuralNetworkView;
				public ChangeoverMatrixView cJl => ChangeoversView;
				public ChangeoverMatrixView cJM => PlanningChangeoversView;
				public ElementsView ElementsView => ResultsDataSource;
				public ObjectTokenView cjN => TableBindingsSource;
				public ElementListModel cjP => GeographicView;
				public OutputLogger Logger => ResourceCapacityTracker;
				public ContainerItemsSynchronizer ItemsSynchronizer => ResourceGanttTracker;
				public SelectionSynchronizer SelectionSynchronizer => ResourceInfoTracker;
				public TargetResultsView cjI => TargetResultsView;
				public PerformanceSummaryProvider cjH => PlanningTargetSummaryView;
				public PerformanceDetailProvider cjh => PlanningTargetDetailView;
				public NamedViewsHolder cji => DetailedResultsView;

				/// <summary>
				/// Several names share one field. InteractiveGanttView and InteractiveTaskGantt
				/// both read InteractiveOwnerGanttView. PlanningGanttView, PlanTaskGantt and cJQ
				/// all read PlanningOwnerGanttView.
				/// </summary>
				public GanttViewBase InteractiveGanttView => InteractiveOwnerGanttView;
				public GanttViewBase InteractiveTaskGantt => InteractiveOwnerGanttView;
				public GanttViewBase PlanningGanttView => PlanningOwnerGanttView;
				public GanttViewBase PlanTaskGantt => PlanningOwnerGanttView;
				public GanttViewBase cJQ => PlanningOwnerGanttView;
				public ResourceGanttBase InteractiveResourceGantt => InteractiveResourceGanttView;
				public ResourceGanttBase PlanningResourceGantt => PlanningResourceGanttView;
				public ResourceGanttBase PlanResourceGantt => PlanningResourceGanttView;

				/// <summary>
				/// The log aliases are grouped by log kind. Names starting with Interactive read
				/// the interactive field, and names starting with Plan or Planning read the
				/// planning field. In each lower/upper pair of this block, such as cja/cjA or
				/// cJy/cJY, the lower-case name reads the interactive field and the upper-case name
				/// the planning one. cJS has no pair and reads the planning resource usage log.
				/// </summary>
				public FilterableLogReport InteractiveResourceUsageLog => InteractiveResourceUsageLogView;
				public FilterableLogReport InteractiveLogReport => InteractiveResourceUsageLogView;
				public FilterableLogReport PlanResourceUsageLog => PlanningResourceUsageLogView;
				public FilterableLogReport PlanningLogReport => PlanningResourceUsageLogView;
				public FilterableLogReport cJS => PlanningResourceUsageLogView;
				public ResourceStateLogPresenter InteractiveResourceStateLog => InteractiveResourceStateLogView;
				public ResourceStateLogPresenter PlanResourceStateLog => PlanningResourceStateLogView;
				public ResourceStateLogPresenter PlanningResourceStateLog => PlanningResourceStateLogView;
				public ResourceCapacitySource InteractiveResourceCapacityLog => InteractiveResourceCapacityLogView;
				public ResourceCapacitySource PlanResourceCapacityLog => PlanningResourceCapacityLogView;
				public ResourceCapacitySource PlanningResourceCapacityLog => PlanningResourceCapacityLogView;
				public ConstraintLogGrid InteractiveConstraintLog => InteractiveConstraintLogView;
				public ConstraintLogGrid PlanConstraintLog => PlanningConstraintLogView;
				public ConstraintLogGrid PlanningConstraintLog => PlanningConstraintLogView;
				public GroupingExpressionView InteractiveGroupingLog => InteractiveTransporterUsageLogView;
				public GroupingExpressionView InteractiveGroupingView => InteractiveTransporterUsageLogView;
				public GroupingExpressionView PlanGroupingLog => PlanningTransporterUsageLogView;
				public GroupingExpressionView PlanningGroupingView => PlanningTransporterUsageLogView;
				public MaterialUsageLogView InteractiveMaterialUsageLog => InteractiveMaterialUsageLogView;
				public MaterialUsageLogView PlanMaterialUsageLog => PlanningMaterialUsageLogView;
				public MaterialUsageLogView cJz => InteractiveMaterialUsageLogView;
				public MaterialUsageLogView cJZ => PlanningMaterialUsageLogView;
				public ExpressionLogBase PlanExpressionLog => PlanningInventoryReviewLogView;
				public ExpressionLogBase cja => InteractiveInventoryReviewLogView;
				public ExpressionLogBase cjA => PlanningInventoryReviewLogView;
				public ExpressionLogView InteractiveTaskLog => InteractiveTaskLogView;
				public ExpressionLogView PlanTaskLog => PlanningTaskLogView;
				public ExpressionLogView PlanningExpressionLog => PlanningTaskLogView;
				public ExpressionLogView InteractiveExpressionLog => InteractiveTaskLogView;
				public ExpressionLogView cjb => InteractiveTaskLogView;
				public ExpressionLogView cjB => PlanningTaskLogView;
				public App.ViewStates.TaskStateLogView InteractiveTaskStateLog => InteractiveTaskStateLogView;
				public App.ViewStates.TaskStateLogView PlanTaskStateLog => PlanningTaskStateLogView;
				public App.ViewStates.TaskStateLogView cjc => InteractiveTaskStateLogView;
				public App.ViewStates.TaskStateLogView cjC => PlanningTaskStateLogView;
				public ResourceInfoLogPresenter InteractiveResourceInfoLog => InteractiveResourceInfoLogView;
				public ResourceInfoLogPresenter PlanResourceInfoLog => PlanningResourceInfoLogView;
				public ResourceInfoLogPresenter PlanningResourceInfoLog => PlanningResourceInfoLogView;
				public ResourceInfoLogPresenter cjd => InteractiveResourceInfoLogView;
				public ResourceInfoLogPresenter cjD => PlanningResourceInfoLogView;
				public StateObservationSource InteractiveStateObservationLog => InteractiveStateObservationLogView;
				public StateObservationSource PlanStateObservationLog => PlanningStateObservationLogView;
				public ExpressionLogViewBase InteractiveExpressionValueLog => InteractiveTallyObservationLogView;
				public ExpressionLogViewBase PlanExpressionValueLog => PlanningTallyObservationLogView;
				public ExpressionLogViewBase cJy => InteractiveTallyObservationLogView;
				public ExpressionLogViewBase cJY => PlanningTallyObservationLogView;
				public ExpressionLogViewModel InteractiveOutputStatisticsLog => InteractivePeriodicOutputStatisticLogView;
				public ExpressionLogViewModel PlanOutputStatisticsLog => PlanningPeriodicOutputStatisticLogView;
				public ExpressionLogViewModel cje => InteractivePeriodicOutputStatisticLogView;
				public ExpressionLogViewModel cjE => PlanningPeriodicOutputStatisticLogView;
				public StateLogViewModel InteractiveStateStatisticsLog => InteractivePeriodicStateStatisticLogView;
				public StateLogViewModel PlanStateStatisticsLog => PlanningPeriodicStateStatisticLogView;
				public StateLogViewModel cjf => InteractivePeriodicStateStatisticLogView;
				public StateLogViewModel cjF => PlanningPeriodicStateStatisticLogView;
				public TallyLogViewBase InteractiveTallyLog => InteractivePeriodicTallyStatisticLogView;
				public TallyLogViewBase PlanTallyLog => PlanningPeriodicTallyStatisticLogView;
				public TallyLogViewBase cjg => InteractivePeriodicTallyStatisticLogView;
				public TallyLogViewBase cjG => PlanningPeriodicTallyStatisticLogView;

			#endregion


			/// <summary>
			/// Relies on the constructor placing the ModelContainerView root first in views. The
			/// as-cast yields null rather than throwing if index 0 holds another kind of entry.
			/// </summary>
			private ModelContainerView GetRootContainer()
			{
				return views[0] as ModelContainerView;
			}

			/// <summary>
			/// Returns the ItemStatusView made for the Facility shell. It is null when the layout
			/// had no Facility prefix, the shell's check failed, or Dispose has run.
			/// GetOrCreateView parents attached-object views here.
			/// </summary>
			private ViewHostBase GetFacilityContainer()
			{
				return facilityContainer;
			}

			/// <summary>
			/// Linear scan of every view entry that skips anything not a DisplayView. The source
			/// comparison goes through an object cast, so it is a reference check: only the very
			/// same AttachedObjectType instance matches, not an equal one. Returns the first match,
			/// or null.
			/// </summary>
			private DisplayView FindCustomView(AttachedObjectType objectType)
			{
				foreach (IViewDescriptor viewItem in views)
				{
					DisplayView displayView = viewItem as DisplayView;
					if ((displayView != null) && ((object)(displayView.Model().V() as RunSpaceDisplay).GetSource() == objectType))
						return displayView;
				}
				return null;
			}

			/// <summary>
			/// Reuses the view already made for this object instance, so repeated calls return the
			/// same HostView. Otherwise it builds a DisplayView under the facility container. The
			/// view is added to views before CreateViewIfNeeded and UpdateName run, so a lookup
			/// made during those calls already finds it. InstanceName becomes the initial name.
			/// </summary>
			public object GetOrCreateView(AttachedObjectType objectType, ProjectController controller, ExperimentRunner experimentRunner, IWorkbenchServices services)
			{
				DisplayView displayView = FindCustomView(objectType);
				if (displayView == null)
				{
					displayView = new DisplayView(GetFacilityContainer(), controller, experimentRunner, objectType);
					views.Add(displayView);
					displayView.CreateViewIfNeeded(services);
					displayView.UpdateName(services, objectType.InstanceName);
				}
				return displayView.HostView;
			}

			/// <summary>
			/// Reverses GetOrCreateView. It closes the view through the workbench services while
			/// the view is still live, then drops it from views so FindCustomView stops returning
			/// it. Only after that is the view disposed and removed from the facility container's
			/// g() collection, a step the ?. skips once that container is gone. An object with no
			/// view is ignored.
			/// </summary>
			public void CloseViewFor(AttachedObjectType objectType, IWorkbenchServices services)
			{
				DisplayView displayView = FindCustomView(objectType);
				if (displayView != null)
				{
					displayView.CloseView(services);
					views.Remove(displayView);
					displayView.Dispose();
					GetFacilityContainer()?.g().Remove(displayView);
				}
			}

			/// <summary>
			/// Reapplies the object's current InstanceName, for example after a rename. It does
			/// nothing when no view exists for that instance.
			/// </summary>
			public void UpdateViewName(AttachedObjectType objectType, IWorkbenchServices services)
			{
				DisplayView displayView = FindCustomView(objectType);
				if (displayView != null)
					displayView.UpdateName(services, objectType.InstanceName);
			}

		#endregion

		#region Private Properties, Methods and Fields

			/// <summary>
			/// Created in the constructor and shut down in Dispose, which calls it without a null
			/// check because the constructor assigns it on its only path. It is exposed as
			/// UserScripts and cjO.
			/// </summary>
			private readonly ScriptEditSynchronizer scriptEditSynchronizer;
			/// <summary>
			/// Set only when BuildViews creates the Facility shell. Dispose releases it and then
			/// nulls it.
			/// </summary>
			private ItemStatusView facilityContainer;
			private ExperimentRunner runner;
			/// <summary>
			/// Result of HasBoundTables, taken in the constructor before BuildViews. The three
			/// enable checks read it instead of rescanning the tables.
			/// </summary>
			private bool hasBoundTables;
			private readonly ExportSettings settings;
			/// <summary>
			/// Built from the host window's GeographicTools, or from null when there is no host
			/// window; exposed through GetGeographicTools and GetFileManager.
			/// </summary>
			private readonly GeoRouteCache geoRouteCache;
			/// <summary>
			/// Guards Dispose so that its cleanup runs at most once.
			/// </summary>
			private bool disposed;

			#region Base Class Overrides

				/// <summary>
				/// NoneType tells the base class which member means no view. ToInt and ToVal
				/// convert by plain casts in both directions, so any int maps back to a
				/// ModelViewType even when no named member has that value.
				/// </summary>
				protected override ModelViewType NoneType => ModelViewType.None;

				protected override ViewContainerLayout ItemType => ViewContainerLayout.Option0;

				protected override int ToInt(ModelViewType value) => (int)value;

				protected override ModelViewType ToVal(int value) => (ModelViewType)value;

				/// <summary>
				/// A second call returns at once because of the disposed flag. Managed cleanup runs
				/// only when disposing is true, while base.Dispose runs in both cases. The flag is
				/// set last, after the base call.
				/// </summary>
				protected override void Dispose(bool disposing)
				{
					if (disposed)
						return;

					if (disposing)
					{
						// free managed resources
						if (facilityContainer != null)
						{
							facilityContainer.Dispose();
							// Nulling the field makes GetFacilityContainer return null afterwards,
							// so the ?. in CloseViewFor skips the removal.
							facilityContainer = null;
						}
						// Of the trackers, only StateMonitor, ResourceGanttTracker and
						// ResourceInfoTracker are disposed here. Each may be null when its
						// constructor flag was off, hence the checks.
						if (StateMonitor != null)
							StateMonitor.Dispose();

						if (ResourceGanttTracker != null)
							ResourceGanttTracker.Dispose();

						if (ResourceInfoTracker != null)
							ResourceInfoTracker.Dispose();

						scriptEditSynchronizer.Shutdown();
					}

					base.Dispose(disposing);

					disposed = true;
				}

			#endregion

			/// <summary> Called from the constructor to initialize the tree. </summary>
			private void BuildViews(TextReader reader, ViewHostBase root, ProjectController controller)
			{
				// Shells created so far, keyed by bare segment name rather than full path. A later
				// line that names Results at any depth hangs its view under the same Results
				// container.
				Dictionary<string, ViewHostBase> containers = new Dictionary<string, ViewHostBase>();
				string line = null;
				// One group or view per line. ReadLine strips the line break, the last line is
				// read even without a trailing break, and the loop ends at the end of the text.
				while ((line = reader.ReadLine()) != null)
				{
					ViewHostBase container = null;

					// A line containing a colon declares a named group: the text before the colon
					// is the name and the text after it picks the kind. TABS gives Option1, while
					// SIDEBAR or any other word gives Option0. The group is parented to the root
					// and registered under its name, so later path lines can use it as a prefix.
					// The line itself adds no view.
					string[] groupParts = line.Split(':');
					if (groupParts.Length > 1)
					{
						string groupName = groupParts[0];
						ViewContainerKind kind = ViewContainerKind.Option0;
						if (NameComparer.A(groupParts[1], "TABS"))
							kind = ViewContainerKind.Option1;
						else if (NameComparer.A(groupParts[1], "SIDEBAR"))
							kind = ViewContainerKind.Option0;
						container = new CustomTitleView(root, groupName, kind);
						containers[groupName] = container;
					}
					else
					{
						// Path line. For example, Results\\InteractiveLogs\\InteractiveTaskLog
						// splits into three parts: the first two are shells walked down from the
						// root, and the last is the view name. A one-part line such as Process
						// puts its view directly under the root.
						string[] pathParts = line.Split('\\');
						string viewName = null;
						if (pathParts.Length > 1)
						{
							ViewHostBase parent = root;
							for (int i = 0; i < pathParts.Length - 1; ++i)
							{
								string prefix = pathParts[i];
								// On a miss, TryGetValue sets container to null, and the branches
								// below depend on that. A keyword whose check fails leaves
								// container null and sets showShell to false, so nothing is
								// created or registered for that segment.
								if (!containers.TryGetValue(prefix, out container))
								{
									// Starts true so that a prefix matching no keyword still
									// becomes a plain titled shell. Only a keyword branch whose
									// check fails turns it off.
									bool showShell = true;
									// Each known prefix has its own container class and condition.
									// Data, Definitions, Results and InteractiveLogs follow am(),
									// aN(), an() and aO(), and every planning-related prefix
									// follows IsPlanningEnabled.
									if (NameComparer.A(prefix, "DATA"))
									{
										if (Settings().am())
											container = new CustomView(parent);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "DEFINITIONS"))
									{
										if (Settings().aN())
											container = new SummaryView(parent);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "RESULTS"))
									{
										// The Results, InteractiveLogs and planning shells, unlike
										// the Data and Definitions ones, also receive the
										// controller and runner.
										if (Settings().an())
											container = new ResultsContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "INTERACTIVELOGS"))
									{
										if (Settings().aO())
											container = new InteractiveLogsContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "PLANNING"))
									{
										if (IsPlanningEnabled())
											container = new PlanningContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "PLANNINGRESOURCES"))
									{
										if (IsPlanningEnabled())
											container = new PlanningResourcesContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "PLANNINGOWNERS"))
									{
										if (IsPlanningEnabled())
											container = new PlanningOwnersContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "PLANNINGLOGS"))
									{
										if (IsPlanningEnabled())
											container = new PlanningLogsContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "PLANNINGRESULTS"))
									{
										if (IsPlanningEnabled())
											container = new PlanningResultsContainerView(parent, controller, runner);
										else showShell = false;
									}
									else if (NameComparer.A(prefix, "FACILITY"))
									{
										// The Facility shell needs ao() plus either runner support
										// for a facility view or Bd(). The shell is also kept in
										// facilityContainer, because attached-object views made
										// later by GetOrCreateView are parented to it.
										if (Settings().ao())
										{
											if ((runner.SupportsFacilityView()) || (Settings().Bd()))
											{
												facilityContainer = new ItemStatusView(parent, controller, runner);
												container = facilityContainer;
											}
											else
												showShell = false;
										}
										else
											showShell = false;
									}
									else if (NameComparer.A(prefix, "EXTERNALCONTAINER"))
									{
										// ExternalContainer shares aN() with Definitions, so the
										// External leaves under it appear under the same setting.
										if (Settings().aN())
											container = new ExternalFileView(parent, controller, runner);
										else showShell = false;
									}

									// A prefix matching no keyword, such as a custom word in a
									// host-supplied layout, gets a CustomTitleView showing that
									// text. A keyword shell whose check failed gets nothing.
									if ((container == null) && showShell)
										container = new CustomTitleView(parent, prefix, ViewContainerKind.Option0);

									// Only created shells are cached. A hidden one is looked up
									// and checked again on each later line that names it.
									if (container != null)
										containers[prefix] = container;
								}

								// When a shell was hidden, parent becomes null, and deeper
								// segments and the leaf see a null container. For example, with
								// am() false, Data\\Tables reaches the TABLES check with a null
								// container; that check also needs am(), so no view is made.
								parent = container;
							}
							// After the walk, the container is the innermost shell (or null), and
							// the last segment names the view to create in it.
							viewName = pathParts[pathParts.Length - 1];
							container = parent;
						}
						else
						{
							viewName = line;
							container = root;
						}

						// viewItem stays null when the name matches none of the branches below or
						// the matching check fails, and then nothing is added. Shells already made
						// for the path remain, though. For example, an InteractiveLogs shell
						// exists without its task log when aO() is true but
						// AreInteractiveResourceLogsEnabled() is false.
						IViewDescriptor viewItem = null;
						if (NameComparer.A(viewName, "FACILITY"))
						{
							// Repeats the Facility shell's condition, so in Facility\\Facility the
							// leaf is created exactly when its shell was. The host also gets an
							// extra value read through the project context.
							if (Settings().ao() && ((runner.SupportsFacilityView()) || (Settings().Bd())))
							{
								FacilityViewHost facilityShortCut = new FacilityViewHost(container, controller, runner, controller.GetProjectContext().A().bd());
								FacilityModelView = facilityShortCut.GetFacilityView();
								viewItem = facilityShortCut;
							}
						}
						else if (NameComparer.A(viewName, "FACILITYRUNTIME"))
						{
							// Unlike FACILITY, this has no ao() term: runner support or Bd() is
							// enough. The runtime facility at the root of the Interactive and
							// Runtime layouts therefore appears even with ao() off.
							if ((runner.SupportsFacilityView()) || (Settings().Bd()))
							{
								FacilityRuntimeViewHost resultShortCut = new FacilityRuntimeViewHost(container, controller, runner);
								FacilityRuntimeView = resultShortCut.GetRuntimeView();
								viewItem = resultShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PROCESS"))
						{
							// Process depends on V() alone. Process, Elements, Tokens and
							// ScriptedSteps are the hosts that also receive the controller's host
							// window.
							if (Settings().V())
							{
								ProcessListView processShortCut = new ProcessListView(container, controller, runner, controller.GetHostWindow());
								ProcessView = processShortCut.Model();
								viewItem = processShortCut;
							}
						}
						else if (NameComparer.A(viewName, "ELEMENTS"))
						{
							// The Definitions leaves from here through Events,
							// ExpressionFunctions, Lists, Console and the two External entries use
							// aN(), the same flag as their shells.
							if (Settings().aN())
							{
								ElementView elementsShortCut = new ElementView(container, controller, runner, controller.GetHostWindow());
								// ElementView publishes into ResultsDataSource, which ElementsView
								// also returns. The tokens branch below fills TableBindingsSource,
								// not TableBindingsView.
								ResultsDataSource = elementsShortCut.Model();
								viewItem = elementsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "TOKENS"))
						{
							if (Settings().aN())
							{
								TokensView tokensShortCut = new TokensView(container, controller, runner, controller.GetHostWindow());
								TableBindingsSource = tokensShortCut.Model();
								viewItem = tokensShortCut;
							}
						}
						else if (NameComparer.A(viewName, "SCRIPTEDSTEPS"))
						{
							if (Settings().aN())
							{
								App.Containers.ScriptedStepsView scriptedStepsShortCut = new App.Containers.ScriptedStepsView(container, controller, runner, controller.GetHostWindow());
								ScriptedStepsView = scriptedStepsShortCut.Model();
								viewItem = scriptedStepsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PROPERTIES"))
						{
							if (Settings().aN())
							{
								PropertyViewHost propertiesShortCut = new PropertyViewHost(container, controller, runner);
								PropertiesView = propertiesShortCut.GetPropertyView();
								viewItem = propertiesShortCut;
							}
						}
						else if (NameComparer.A(viewName, "STATES"))
						{
							if (Settings().aN())
							{
								StateViewHost statesShortCut = new StateViewHost(container, controller, runner);
								StatesView = statesShortCut.GetStateView();
								viewItem = statesShortCut;
							}
						}
						else if (NameComparer.A(viewName, "EVENTS"))
						{
							if (Settings().aN())
							{
								EventViewHost eventsShortCut = new EventViewHost(container, controller, runner);
								EventsView = eventsShortCut.GetEventView();
								viewItem = eventsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "EXPRESSIONFUNCTIONS"))
						{
							if (Settings().aN())
							{
								ExpressionFunctionViewHost functionsShortCut = new ExpressionFunctionViewHost(container, controller, runner);
								ExpressionFunctionsView = functionsShortCut.GetExpressionFunctionView();
								viewItem = functionsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INPUTPARAMETERS"))
						{
							// The Data leaves (InputParameters, Tables, TableBindings,
							// LookupTables, RateTables, Schedules, Changeovers) use am(), matching
							// the Data shell's condition.
							if (Settings().am())
							{
								InputParametersViewHost inputParametersShortCut = new InputParametersViewHost(container, controller, runner);
								InputParametersView = inputParametersShortCut.Model();
								viewItem = inputParametersShortCut;
							}
						}
						else if (NameComparer.A(viewName, "TABLES"))
						{
							if (Settings().am())
							{
								// The table-type hosts from here through the neural network branch
								// take the controller first and the container last, the reverse of
								// the other hosts in this method.
								TableView tablesShortcut = new TableView(controller, runner, container);
								TablesView = tablesShortcut.Model();
								viewItem = tablesShortcut;
							}
						}
						else if (NameComparer.A(viewName, "TABLEBINDINGS"))
						{
							if (Settings().am())
							{
								App.Containers.TableBindingsView tableBindingsShortcut = new App.Containers.TableBindingsView(controller, runner, container);
								TableBindingsView = tableBindingsShortcut.Model();
								viewItem = tableBindingsShortcut;
							}
						}
						else if (NameComparer.A(viewName, "LOOKUPTABLES"))
						{
							if (Settings().am())
							{
								LookupTableView lookupTablesShortcut = new LookupTableView(controller, runner, container);
								LookupTablesView = lookupTablesShortcut.Model();
								viewItem = lookupTablesShortcut;
							}
						}
						else if (NameComparer.A(viewName, "RATETABLES"))
						{
							if (Settings().am())
							{
								RateTableView rateTablesShortcut = new RateTableView(controller, runner, container);
								RateTablesView = rateTablesShortcut.Model();
								viewItem = rateTablesShortcut;
							}
						}
						else if (NameComparer.A(viewName, "SCHEDULES"))
						{
							if (Settings().am())
							{
								ScheduleDataViewBase scheduleShortCut = new ScheduleDataViewHost(controller, runner, container);
								SchedulesView = scheduleShortCut.Model();
								viewItem = scheduleShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGSCHEDULES"))
						{
							// PLANNINGSCHEDULES fills its own field, separate from SchedulesView,
							// and is gated by IsPlanningEnabled instead of am().
							// PLANNINGCHANGEOVERS below follows the same pattern.
							if (IsPlanningEnabled())
							{
								ScheduleDataViewBase scheduleShortCut = new PlanningScheduleDataViewHost(controller, runner, container);
								PlanningSchedulesView = scheduleShortCut.Model();
								viewItem = scheduleShortCut;
							}
						}
						else if (NameComparer.A(viewName, "LISTS"))
						{
							if (Settings().aN())
							{
								ListDataView listsShortCut = new ListDataView(controller, runner, container);
								ListsView = listsShortCut.Model();
								viewItem = listsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "CHANGEOVERS"))
						{
							if (Settings().am())
							{
								ChangeoverMatrixViewBase changeoversShortCut = new ChangeoverMatrixViewHost(controller, runner, container);
								ChangeoversView = changeoversShortCut.Model();
								viewItem = changeoversShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGCHANGEOVERS"))
						{
							if (IsPlanningEnabled())
							{
								ChangeoverMatrixViewBase changeoverShortcut = new PlanningChangeoverMatrixViewHost(controller, runner, container);
								PlanningChangeoversView = changeoverShortcut.Model();
								viewItem = changeoverShortcut;
							}
						}
						else if (NameComparer.A(viewName, "NEURALNETWORKMODELS"))
						{
							// All three terms must hold: U(), am(), and the trainer constant. With
							// any one false the NeuralNetworkModels line produces no view, even
							// though its Data shell may exist.
							if (Settings().U() && Settings().am() && NeuralTrainerConstants.EnableTraining)
							{
								NeuralNetworkModelView neuralNetworksShortCut = new NeuralNetworkModelView(controller, runner, container);
								NeuralNetworkView = neuralNetworksShortCut.Model();
								viewItem = neuralNetworksShortCut;
							}
						}
						else if (NameComparer.A(viewName, "CONSOLE"))
						{
							if (Settings().aN())
							{
								DashboardViewHost consoleShortCut = new DashboardViewHost(container, controller, runner);
								ConsoleView = consoleShortCut.GetDashboardView();
								viewItem = consoleShortCut;
							}
						}
						else if (NameComparer.A(viewName, "REPORTS"))
						{
							// The Results leaves (Reports, PivotGrid, interactive Gantts,
							// dashboard and table reports) use an(), the same flag as the Results
							// shell.
							if (Settings().an())
							{
								InteractiveReportsViewHost reportsShortCut = new InteractiveReportsViewHost(container, controller, runner);
								ReportsView = reportsShortCut.Model();
								viewItem = reportsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PIVOTGRID"))
						{
							if (Settings().an())
							{
								InteractiveResultsPivotGridViewHost pivotGridShortCut = new InteractiveResultsPivotGridViewHost(container, controller, runner);
								PivotGridView = pivotGridShortCut.Model();
								viewItem = pivotGridShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEOWNERGANTT"))
						{
							if (Settings().an())
							{
								// The four Gantt hosts, interactive and planning, owner and
								// resource, are the only hosts constructed with this manager as an
								// argument.
								InteractiveOwnerGanttViewHost ganttShortCut = new InteractiveOwnerGanttViewHost(container, controller, runner, this);
								InteractiveOwnerGanttView = ganttShortCut.Model();
								viewItem = ganttShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVERESOURCEGANTT"))
						{
							if (Settings().an())
							{
								InteractiveResourceGanttViewHost ganttShortCut = new InteractiveResourceGanttViewHost(container, controller, runner, this);
								InteractiveResourceGanttView = ganttShortCut.Model();
								viewItem = ganttShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEDASHBOARDREPORTS"))
						{
							if (Settings().an())
							{
								DashboardReportViewBase dashboardShortCut = new InteractiveDashboardReportViewHost(container, controller, runner);
								InteractiveDashboardReportsView = dashboardShortCut.Model();
								viewItem = dashboardShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGDASHBOARDREPORTS"))
						{
							if (IsPlanningEnabled())
							{
								DashboardReportViewBase dashboardShortCut = new PlanningDashboardReportViewHost(container, controller, runner);
								PlanningDashboardReportsView = dashboardShortCut.Model();
								viewItem = dashboardShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVETABLEREPORTS"))
						{
							if (Settings().an())
							{
								TableReportsViewBase tableReportsShortCut = new InteractiveTableReportsViewHost(container, controller, runner);
								InteractiveTableReportsView = tableReportsShortCut.Model();
								viewItem = tableReportsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTABLEREPORTS"))
						{
							if (IsPlanningEnabled())
							{
								TableReportsViewBase tableReportsShortCut = new PlanningTableReportsViewHost(container, controller, runner);
								PlanningTableReportsView = tableReportsShortCut.Model();
								viewItem = tableReportsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVESTATEOBSERVATIONLOG"))
						{
							// The interactive state and tally observation logs need only an(), not
							// aO() or the resource-log check. Each planning counterpart uses a
							// Detail host class and IsPlanningEnabled.
							if (Settings().an())
							{
								StateObservationLogViewBase logShortCut = new StateObservationLogView(container, controller, runner);
								InteractiveStateObservationLogView = logShortCut.Model();
								viewItem = logShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGSTATEOBSERVATIONLOG"))
						{
							if (IsPlanningEnabled())
							{
								StateObservationLogViewBase logShortCut = new StateObservationDetailLogView(container, controller, runner);
								PlanningStateObservationLogView = logShortCut.Model();
								viewItem = logShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVETALLYOBSERVATIONLOG"))
						{
							if (Settings().an())
							{
								TallyObservationLogViewBase logShortCut = new TallyObservationLogView(container, controller, runner);
								InteractiveTallyObservationLogView = logShortCut.Model();
								viewItem = logShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTALLYOBSERVATIONLOG"))
						{
							if (IsPlanningEnabled())
							{
								TallyObservationLogViewBase logShortCut = new TallyObservationDetailLogView(container, controller, runner);
								PlanningTallyObservationLogView = logShortCut.Model();
								viewItem = logShortCut;
							}
						}
						else if (NameComparer.A(viewName, "EXTERNAL"))
						{
							if (Settings().aN())
							{
								ExternalViewHost externalShortCut = new ExternalViewHost(container, controller, runner);
								ExternalView = externalShortCut.GetExternalView();
								viewItem = externalShortCut;
							}
						}
						else if (NameComparer.A(viewName, "EXTERNALADDITIONALSYMBOLS"))
						{
							if (Settings().aN())
							{
								// External symbols are skipped when the facility model is a
								// LinkElement or a NodeObject, even with aN() on.
								if ((!((object)runner.GetFacilityModel() is LinkElement)) && (!((object)runner.GetFacilityModel() is NodeObject)))
								{
									ExternalSymbolsViewHost symbolsShortCut = new ExternalSymbolsViewHost(container, controller, runner);
									ExternalAdditionalSymbolsView = symbolsShortCut.GetExternalSymbolsView();
									viewItem = symbolsShortCut;
								}
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTABLES"))
						{
							if (IsPlanningEnabled())
							{
								PlanningTablesViewHost planningTablesShortcut = new PlanningTablesViewHost(container, controller, runner);
								PlanningTablesView = planningTablesShortcut.Model();
								viewItem = planningTablesShortcut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGFACILITY"))
						{
							if (IsPlanningEnabled())
							{
								PlanningFacilityViewHost planningFacilityShortCut = new PlanningFacilityViewHost(container, controller, runner);
								PlanningFacilityView = planningFacilityShortCut.Model();
								viewItem = planningFacilityShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGOWNERGANTT"))
						{
							if (IsPlanningEnabled())
							{
								PlanningOwnerGanttViewHost ganttShortCut = new PlanningOwnerGanttViewHost(container, controller, runner, this);
								PlanningOwnerGanttView = ganttShortCut.Model();
								viewItem = ganttShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGRESOURCEGANTT"))
						{
							if (IsPlanningEnabled())
							{
								PlanningResourceGanttViewHost ganttShortCut = new PlanningResourceGanttViewHost(container, controller, runner, this);
								PlanningResourceGanttView = ganttShortCut.Model();
								viewItem = ganttShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGRESOURCEUSAGELOG"))
						{
							if (IsPlanningEnabled())
							{
								ResourceUsageLogViewBase usageLogShortCut = new ResourceUsageDetailLogView(container, controller, runner);
								PlanningResourceUsageLogView = usageLogShortCut.Model();
								viewItem = usageLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVERESOURCEUSAGELOG"))
						{
							// Interactive resource, constraint, transporter, inventory, task,
							// task-state and info logs all need aO(), the InteractiveLogs shell's
							// flag, together with AreInteractiveResourceLogsEnabled(). With aT()
							// true the second check passes whatever the runner or tables.
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								ResourceUsageLogViewBase usageLogShortCut = new ResourceUsageLogView(container, controller, runner);
								InteractiveResourceUsageLogView = usageLogShortCut.Model();
								viewItem = usageLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGRESOURCESTATELOG"))
						{
							if (IsPlanningEnabled())
							{
								ResourceStateLogViewBase stateLogShortCut = new ResourceStateDetailLogView(container, controller, runner);
								PlanningResourceStateLogView = stateLogShortCut.Model();
								viewItem = stateLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVERESOURCESTATELOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								ResourceStateLogViewBase stateLogShortCut = new ResourceStateLogView(container, controller, runner);
								InteractiveResourceStateLogView = stateLogShortCut.Model();
								viewItem = stateLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGRESOURCECAPACITYLOG"))
						{
							if (IsPlanningEnabled())
							{
								ResourceCapacityLogViewBase capacityLogShortCut = new ResourceCapacityDetailLogView(container, controller, runner);
								PlanningResourceCapacityLogView = capacityLogShortCut.Model();
								viewItem = capacityLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVERESOURCECAPACITYLOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								ResourceCapacityLogViewBase capacityLogShortCut = new ResourceCapacityLogView(container, controller, runner);
								InteractiveResourceCapacityLogView = capacityLogShortCut.Model();
								viewItem = capacityLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGCONSTRAINTLOG"))
						{
							if (IsPlanningEnabled())
							{
								ConstraintLogViewBase constraintLogShortCut = new ConstraintDetailLogView(container, controller, runner);
								PlanningConstraintLogView = constraintLogShortCut.Model();
								viewItem = constraintLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVECONSTRAINTLOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								ConstraintLogViewBase constraintLogShortCut = new ConstraintLogView(container, controller, runner);
								InteractiveConstraintLogView = constraintLogShortCut.Model();
								viewItem = constraintLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTRANSPORTERUSAGELOG"))
						{
							if (IsPlanningEnabled())
							{
								TransporterUsageLogViewBase transporterLogShortCut = new TransporterUsageDetailLogView(container, controller, runner);
								PlanningTransporterUsageLogView = transporterLogShortCut.Model();
								viewItem = transporterLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVETRANSPORTERUSAGELOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								TransporterUsageLogViewBase transporterLogShortCut = new TransporterUsageLogView(container, controller, runner);
								InteractiveTransporterUsageLogView = transporterLogShortCut.Model();
								viewItem = transporterLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGMATERIALUSAGELOG"))
						{
							if (IsPlanningEnabled())
							{
								ProcessDataViewBase materialLogShortCut = new ProcessTableView(container, controller, runner);
								PlanningMaterialUsageLogView = materialLogShortCut.Model();
								viewItem = materialLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEMATERIALUSAGELOG"))
						{
							// The interactive material usage log replaces the resource-log check
							// with MaterialUsageLog.ShouldLog over the settings and the runner's
							// model.
							if (Settings().aO() && MaterialUsageLog.ShouldLog(Settings(), runner.Model))
							{
								ProcessDataViewBase materialLogShortCut = new ProcessChartView(container, controller, runner);
								InteractiveMaterialUsageLogView = materialLogShortCut.Model();
								viewItem = materialLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGINVENTORYREVIEWLOG"))
						{
							if (IsPlanningEnabled())
							{
								InventoryReviewViewBase inventoryLogShortCut = new InventoryReviewDetailView(container, controller, runner);
								PlanningInventoryReviewLogView = inventoryLogShortCut.Model();
								viewItem = inventoryLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEINVENTORYREVIEWLOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								InventoryReviewViewBase inventoryLogShortCut = new InventoryReviewLogView(container, controller, runner);
								InteractiveInventoryReviewLogView = inventoryLogShortCut.Model();
								viewItem = inventoryLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTASKLOG"))
						{
							if (IsPlanningEnabled())
							{
								TaskLogViewBase taskLogShortCut = new TaskDetailLogView(container, controller, runner);
								PlanningTaskLogView = taskLogShortCut.Model();
								viewItem = taskLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVETASKLOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								TaskLogViewBase taskLogShortCut = new TaskLogView(container, controller, runner);
								InteractiveTaskLogView = taskLogShortCut.Model();
								viewItem = taskLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTASKSTATELOG"))
						{
							if (IsPlanningEnabled())
							{
								TaskStateLogViewBase taskStateLogShortCut = new TaskStateDetailLogView(container, controller, runner);
								PlanningTaskStateLogView = taskStateLogShortCut.Model();
								viewItem = taskStateLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVETASKSTATELOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								TaskStateLogViewBase taskStateLogShortCut = new App.Views2.TaskStateLogView(container, controller, runner);
								InteractiveTaskStateLogView = taskStateLogShortCut.Model();
								viewItem = taskStateLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGRESOURCEINFOLOG"))
						{
							if (IsPlanningEnabled())
							{
								ResourceInfoLogViewBase infoLogShortCut = new ResourceInfoDetailLogView(container, controller, runner);
								PlanningResourceInfoLogView = infoLogShortCut.Model();
								viewItem = infoLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVERESOURCEINFOLOG"))
						{
							if ((Settings().aO() && AreInteractiveResourceLogsEnabled()))
							{
								ResourceInfoLogViewBase infoLogShortCut = new ResourceInfoLogView(container, controller, runner);
								InteractiveResourceInfoLogView = infoLogShortCut.Model();
								viewItem = infoLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGPERIODICOUTPUTSTATISTICLOG"))
						{
							// Periodic statistic logs need the periodic check as well as their
							// mode's own condition: IsPlanningEnabled for planning and aO() for
							// interactive. For example, with q() true and aV() false and av()
							// false, no planning periodic log is built.
							if ((IsPlanningEnabled() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicOutputLogViewBase outputLogShortCut = new PeriodicOutputDetailLogView(container, controller, runner);
								PlanningPeriodicOutputStatisticLogView = outputLogShortCut.Model();
								viewItem = outputLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEPERIODICOUTPUTSTATISTICLOG"))
						{
							if ((Settings().aO() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicOutputLogViewBase outputLogShortCut = new PeriodicOutputLogView(container, controller, runner);
								InteractivePeriodicOutputStatisticLogView = outputLogShortCut.Model();
								viewItem = outputLogShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGPERIODICSTATESTATISTICLOG"))
						{
							if ((IsPlanningEnabled() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicStateLogViewBase stateStatisticShortCut = new PeriodicStateDetailLogView(container, controller, runner);
								PlanningPeriodicStateStatisticLogView = stateStatisticShortCut.Model();
								viewItem = stateStatisticShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEPERIODICSTATESTATISTICLOG"))
						{
							if ((Settings().aO() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicStateLogViewBase stateStatisticShortCut = new PeriodicStateLogView(container, controller, runner);
								InteractivePeriodicStateStatisticLogView = stateStatisticShortCut.Model();
								viewItem = stateStatisticShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGPERIODICTALLYSTATISTICLOG"))
						{
							if ((IsPlanningEnabled() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicTallyLogViewBase tallyStatisticShortCut = new PeriodicTallyDetailLogView(container, controller, runner);
								PlanningPeriodicTallyStatisticLogView = tallyStatisticShortCut.Model();
								viewItem = tallyStatisticShortCut;
							}
						}
						else if (NameComparer.A(viewName, "INTERACTIVEPERIODICTALLYSTATISTICLOG"))
						{
							if ((Settings().aO() && ArePeriodicStatisticLogsEnabled()))
							{
								PeriodicTallyLogViewBase tallyStatisticShortCut = new PeriodicTallyLogView(container, controller, runner);
								InteractivePeriodicTallyStatisticLogView = tallyStatisticShortCut.Model();
								viewItem = tallyStatisticShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTARGETSUMMARY"))
						{
							if (IsPlanningEnabled())
							{
								PlanningTargetSummaryViewHost targetSummaryShortCut = new PlanningTargetSummaryViewHost(container, controller, runner);
								PlanningTargetSummaryView = targetSummaryShortCut.Model();
								viewItem = targetSummaryShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGTARGETDETAIL"))
						{
							if (IsPlanningEnabled())
							{
								PlanningTargetDetailViewHost targetDetailShortCut = new PlanningTargetDetailViewHost(container, controller, runner);
								PlanningTargetDetailView = targetDetailShortCut.Model();
								viewItem = targetDetailShortCut;
							}
						}
						else if (NameComparer.A(viewName, "TARGETRESULTS"))
						{
							// TARGETRESULTS and DETAILEDRESULTS fill TargetResultsView and
							// DetailedResultsView. Like the other planning results, they are gated
							// by IsPlanningEnabled.
							if (IsPlanningEnabled())
							{
								PlanningTargetResultsViewHost targetResultsShortCut = new PlanningTargetResultsViewHost(container, controller, runner);
								TargetResultsView = targetResultsShortCut.Model();
								viewItem = targetResultsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "DETAILEDRESULTS"))
						{
							if (IsPlanningEnabled())
							{
								PlanningDetailedResultsViewHost detailedResultsShortCut = new PlanningDetailedResultsViewHost(container, controller, runner);
								DetailedResultsView = detailedResultsShortCut.Model();
								viewItem = detailedResultsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGREPORTS"))
						{
							if (IsPlanningEnabled())
							{
								PlanningReportsViewHost planningReportsShortCut = new PlanningReportsViewHost(container, controller, runner);
								PlanningReportsView = planningReportsShortCut.Model();
								viewItem = planningReportsShortCut;
							}
						}
						else if (NameComparer.A(viewName, "PLANNINGCONTACTUS"))
						{
							// The contact-us leaf depends only on T(), so it can appear beside a
							// hidden Planning shell.
							if (IsContactUsEnabled())
							{
								PlanningContactUsTab contactUsShortCut = new PlanningContactUsTab(container, controller, runner);
								PlanningContactUsView = contactUsShortCut.GetViewUi();
								viewItem = contactUsShortCut;
							}
						}

						// Created hosts are appended after the root in layout order, one per
						// accepted line. Their parent shells are not added to views here.
						if (viewItem != null)
							views.Add(viewItem);
					}
				}
			}

		#endregion

		#region Intialization
			public ModelViewManager(ProjectController controller, ExperimentRunner experimentRunner) : base(controller)
			{
				// The runner must be stored first, because the script synchronizer, the settings,
				// HasBoundTables and every check in BuildViews read it.
				runner = experimentRunner;
				scriptEditSynchronizer = new ScriptEditSynchronizer(controller, runner);
				// Assigned before anything calls Settings(), which happens from HasBoundTables
				// onward through BuildViews.
				settings = ExportSettings.A(runner.aZ());
				// Computed before BuildViews, because IsPlanningEnabled and the resource and
				// periodic log checks read the stored value.
				hasBoundTables = HasBoundTables();

				// The ?. passes null GeographicTools when the controller has no host window.
				geoRouteCache = new GeoRouteCache(controller.GetHostWindow()?.GeographicTools);

				ModelContainerView root = new ModelContainerView(settings);

				// The root goes in first so that GetRootContainer finds it at index 0; BuildViews
				// appends after it.
				views = new List<IViewDescriptor>() { root };

				// Configuration sources in priority order: the facility model's protected views
				// when the runner is editable, then the scheduler view config when q() and v()
				// hold, then the host window's ModelViewConfiguration, then a built-in layout.
				// Each later step runs only while configuration is still null.
				string configuration = null;

				// If the model has a configuration already set, we use that first.
				if ((experimentRunner.IsEditable()) && (!String.IsNullOrWhiteSpace(experimentRunner.GetFacilityModel().GetProtectedViews())))
				{
					configuration = experimentRunner.GetFacilityModel().GetProtectedViews();
				}

				// A whitespace-only scheduler config is skipped, leaving configuration null for
				// the host window step.
				if ((configuration == null) && Settings().q() && Settings().v())
				{
					string modelConfiguration = experimentRunner.SchedulerViewConfig();
					if (!String.IsNullOrWhiteSpace(modelConfiguration))
						configuration = modelConfiguration;
				}

				// Used whenever non-null, without the whitespace check applied to the first two
				// sources.
				if ((configuration == null) && (controller.GetHostWindow() != null))
					configuration = controller.GetHostWindow().ModelViewConfiguration;

				if (configuration == null)
				{
					// Built-in fallback order: q() with v() picks PlanningLayout, otherwise W()
					// picks InteractiveLayout, otherwise w() picks RuntimeLayout, otherwise
					// FullLayout. For example, q() true, v() false, W() false and w() true give
					// RuntimeLayout.
					if (Settings().q() && Settings().v())
					{
						configuration = PlanningLayout;
					}
					else if (Settings().W())
					{
						configuration = InteractiveLayout;
					}
					else if (Settings().w())
					{
						configuration = RuntimeLayout;
					}
					else
					{
						configuration = FullLayout;
					}
				}

				// BuildViews reads the whole text synchronously, so the reader can be disposed as
				// soon as it returns.
				using (TextReader reader = new StringReader(configuration))
					BuildViews(reader, root, controller);

				// Trackers are created after the view tree. Each depends on its own base.B().b()
				// flag, except RuntimeTree, which is created unconditionally.
				if (base.B().b().ae())
					StateMonitor = new TraceSource(controller, runner, null);

				if (base.B().b().aF())
					GeographicView = new ElementListModel(controller, runner);

				RuntimeTree = new PropertyListPresenter(controller, runner);

				if (base.B().b().aG())
					OwnerTracker = new NodeListBinder(controller, runner);

				if (base.B().b().ag())
					ResourceTracker = new IProfileModel(controller, runner);

				if (base.B().b().aH())
					ResourceCapacityTracker = new OutputLogger(controller, runner);

				if (base.B().b().ah())
					ResourceGanttTracker = new ContainerItemsSynchronizer(controller, runner);

				// Takes the runner before the controller, the reverse of the other trackers.
				if (base.B().b().aI())
					ResourceInfoTracker = new SelectionSynchronizer(runner, controller);
			}

		#endregion
	}
}
