namespace App.ResourceLocations
{
	using System.Collections.Generic;
	using System.Windows.Forms;
	using AgentModel;
	using AgentPopulations;
	using App.Adapters;
	using App.Adapters2;
	using App.Caching;
	using App.ChartHosting;
	using App.Commands.Tables;
	using App.Containers;
	using App.Drawing;
	using App.Elements2;
	using App.ListViews;
	using App.ResourceLogs;
	using App.Resources;
	using App.Tables;
	using App.ViewStates;
	using Dorvetec;
	using Dorvetec.Subdermal;
	using ViewContainerKind = global::Commands.ViewContainerKind;
	using ViewContainerLayout = global::Commands.ViewContainerLayout;
	using SymbolEditor = App.Containers.SymbolEditor;
	using ScriptedStepsView = App.ViewStates.ScriptedStepsView;

	/// <summary>
	/// The window's view factory: each view is the control made for its presenter, added to this
	/// factory's host (the main window's views area, or a container made by CreateViewContainer,
	/// which is a factory of its own over the container's host). The view object handed back is
	/// the control, or for the 3D scene views the control's camera viewport.
	/// </summary>
	internal partial class IIdleTarget : global::Commands.IViewFactory
	{
		private IDockPanelHost viewHost;
		private global::Commands.ProjectController controller;
		private readonly IIdleTarget parent;
		private readonly Dictionary<object, Control> views = new Dictionary<object, Control>();
		private readonly List<IIdleTarget> containers = new List<IIdleTarget>();

		/// <summary>A container inside the parent's host; the idle loop stays the window's.</summary>
		private IIdleTarget(IIdleTarget parent, IDockPanelHost viewHost)
		{
			this.parent = parent;
			this.viewHost = viewHost;
			hostFactory = parent.hostFactory;
			engine = parent.engine;
			renderTimer = parent.renderTimer;
			activationHandler = parent.activationHandler;
			controller = parent.controller;
			host = parent.host;
		}

		private global::Commands.CommandManager Commands => controller.GetCommandDispatcher();

		private object Add(object view, Control control, string title = "")
		{
			views[view] = control;
			viewHost.AddControl(control, title, null, null, null);
			return view;
		}

		private object AddControl(Control control, string title = "") => Add(control, control, title);

		/// <summary>The factory (this one or a container inside it) whose host holds the view.</summary>
		private IIdleTarget Owner(object view)
		{
			if (view != null && views.ContainsKey(view))
				return this;
			foreach (IIdleTarget container in containers)
			{
				IIdleTarget owner = container.Owner(view);
				if (owner != null)
					return owner;
			}
			return null;
		}

		public global::Commands.IViewFactory CreateViewContainer(ViewContainerKind type, ViewContainerLayout parentLocation, int id, string tabKey)
		{
			var container = new IIdleTarget(this, hostFactory.CreateSecondary(type));
			containers.Add(container);
			return (IIdleTarget)Add(container, container.viewHost.Control);
		}

		/// <summary>Shows the view, and each container holding it in its own container.</summary>
		public void ShowView(object v)
		{
			IIdleTarget owner = Owner(v);
			if (owner == null)
				return;
			object shown = v;
			for (IIdleTarget factory = owner; factory != null; shown = factory, factory = factory.parent)
				factory.viewHost.ShowControl(factory.views[shown]);
			activationHandler?.Invoke(v);
		}

		public void CloseView(object v)
		{
			IIdleTarget owner = Owner(v);
			if (owner == null)
				return;
			Control control = owner.views[v];
			owner.views.Remove(v);
			owner.containers.Remove(v as IIdleTarget);
			owner.viewHost.RemoveControl(control);
			control.Dispose();
		}

		public void SetViewTitle(object view, string title)
		{
			IIdleTarget owner = Owner(view);
			owner?.viewHost.SetControlTitle(owner.views[view], title);
		}

		/// <summary>A 3D view of the scene view: its graphics get a scene when they have none.</summary>
		private object AddScene(SceneView view)
		{
			var control = new App.Views.Model3DView(controller);
			ShowScene(control.view3D, view);
			return Add(control.view3D.ViewportWidth(), control);
		}

		private void ShowScene(Timeline.View3DControl control, SceneView view)
		{
			ChangeKind graphics = view.GetProject();
			if (graphics.Host == null)
				graphics.Host = controller.ThumbnailSource().CreateHost(HostKind.Standard);
			control.ViewportWidth().Initialize(graphics.Scene, view);
			view.SetViewControl(control.ViewportWidth());
		}

		/// <summary>The definitions and other item lists, in the tree's item list control.</summary>
		private object AddList(App.Commands.ListViewBase<IItemDescriptor> items) => AddControl(new App.Dashboards.InterfaceView { CurrentItems = items });

		private object AddReport(ReportBase report) => AddControl(new App.Grid.TimeEditors.ReportView(Commands, DorvetecCommand.OpenReportDesignerForResults) { ReportSource = report });

		public object CreateFacilityView(App.Containers.FacilityView diagram)
		{
			var control = new App.Dashboards.FacilityView(controller);
			ShowScene(control.Facility3DView, diagram);
			return AddControl(control);
		}

		public object CreateFacilityRuntimeView(FacilityRuntime diagram) => AddScene(diagram);
		public object CreateExternalView(ExternalSource diagram) => AddScene(diagram);
		public object CreateExternalAdditionalSymbolsView(ExternalSymbolSource diagram) => AddScene(diagram);
		public object CreateDashboardView(DashboardElement dashboard) => AddScene(dashboard);
		public object CreateDisplayView(SceneView display) => AddScene(display);
		public object CreateOperationalFacilityView(SceneView diagram) => AddScene(diagram);
		public object CreateSymbolEditingView(SymbolEditor viewer) => AddScene(viewer);
		public object CreateSymbolLooksView(SymbolLooksPresenter symbol) => AddScene(symbol);

		public object CreatePropertyView(PropertySource property) => AddList(property);
		public object CreateStateView(StatesView state) => AddList(state);
		public object CreateEventView(EventsView evt) => AddList(evt);
		public object CreateExpressionFunctionView(ExpressionFunctionSource func) => AddList(func);
		public object CreateListDataView(ListsView data) => AddList(data);
		public object CreateChangeoverMatrixView(ChangeoverMatrixView matrix) => AddList(matrix);
		public object CreateLookupTableView(LookupTablesView table) => AddList(table);
		public object CreateRateTableView(RateTableSource table) => AddList(table);
		public object CreateNeuralNetworkModelView(NeuralNetworkModelsView model) => AddList(model);
		public object CreateTableBindingsView(TableBindingsProvider bindings) => AddList(bindings);
		public object CreateElementView(global::Commands.ElementsView element) => AddList(element);
		public object CreateScriptedStepsView(ScriptedStepsView steps) => AddList(steps);
		public object CreateModelsView(ModelListView models) => AddList(models);
		public object CreateExperimentsView(ExperimentsView experiments) => AddList(experiments);
		public object CreateSymbolsView(SymbolListView symbols) => AddList(symbols);
		public object CreateTexturesView(TextureMaterialView textures) => AddList(textures);
		public object CreateSkyBoxesView(SkyBoxCollection skyBoxes) => AddList(skyBoxes);
		public object CreatePathDecoratorsView(PathDecoratorsView decorators) => AddList(decorators);

		public object CreateInputParameterView(InputParameterSource p) => AddControl(new App.Dashboards.InputParameterView { CurrentItemSource = p });
		public object CreateTokensView(ObjectTokenView tokens) => AddControl(new App.Editors.TokensView { Model = tokens });
		public object CreateScheduleDataView(ScheduleSelectionProvider data) => AddControl(new App.Grid.TimeEditors.ScheduleDataView { Model = data });
		public object CreateTableView(TablesViewModel table) => AddControl(new Timeline.TableView { TableProvider = table });
		public object CreateOperationalTableView(OperationalTableView table) => AddControl(new Timeline.TableView { TableProvider = table });

		public object CreateOwnerGanttView(GanttViewBase gantt)
		{
			var control = new App.Experimentation.OwnerGanttView();
			control.Attach(gantt, Commands);
			return AddControl(control);
		}

		public object CreateResourceGanttView(ResourceGanttBase gantt)
		{
			var control = new App.Experimentation.ResourceGanttView();
			control.BindPresenter(gantt, Commands);
			return AddControl(control);
		}

		public object CreateInteractiveReportView(InteractiveReportSource report) => AddReport(report);
		public object CreateOperationalReportView(ResourceSummaryView operationalReport) => AddReport(operationalReport);
		public object CreateExperimentReportView(ExperimentReportSource manager) => AddReport(manager);
		public object CreateTableReportsView(TableReportController reports) => AddReport(reports);
		public object CreateInteractiveDashboardReportView(DashboardReportBase report) => AddControl(new App.Dashboards.DashboardReportView(report, Commands));

		public object CreateInteractiveResultGridView(ResultGridSource results) => AddControl(new App.Experimentation.InteractiveResultsGridView(Commands) { Results = results });
		public object CreateExperimentResultGridView(ExperimentResultSource history) => AddControl(new App.Experimentation.ExperimentResultsGridView(Commands) { Results = history });
		public object CreateTargetResultsView(TargetResultsView table) => AddControl(new Timeline.TargetResultsView(Commands) { Analysis = table });
		public object CreateExperimentResponseView(ExperimentResponseSource manager) => AddControl(new App.Experimentation.ExperimentResponseView(Commands) { Run = manager });
		public object CreateExperimentInputSensitivityView(ExperimentSensitivity planner) => AddControl(new App.Grid.TimeEditors.ExperimentInputSensitivityView(Commands) { SensitivityData = planner });
		public object CreatePathDecoratorEditingView(PathDecoratorEditor editor) => AddControl(new App.Views.PathDecoratorView(editor, controller.ThumbnailSource()));

		public object CreateStartView(ModelEditorView view)
		{
			var control = new StartPage();
			control.SetHost(view);
			return AddControl(control);
		}

		/// <summary>The process list is a container of its own, one process view in it per process.</summary>
		public object CreateProcessListView(StepSetPanel processes) => CreateViewContainer(ViewContainerKind.Option0, default(ViewContainerLayout), 0, null);

		public object CreateProcessView(object hawk, ProcessSource bindings) => ((IIdleTarget)hawk).AddControl(new FlowDiagramControl(bindings), bindings.GetGrid().Container()?.Name ?? string.Empty);

		public object ReplaceProcessView(object hawk, object originalView, ProcessSource bindings)
		{
			RemoveProcessView(hawk, originalView);
			return CreateProcessView(hawk, bindings);
		}

		public void RemoveProcessView(object hawk, object view) => ((IIdleTarget)hawk).CloseView(view);

		public void EnsureVisible(object viewWrapper, object element, StepBase figure)
		{
			ShowView(element);
			((FlowDiagramControl)element).LocateNode(figure, out _);
		}

		/// <summary>The logs, each in the log grid control over its presenter.</summary>
		private object AddLog(App.Adapters2.IExpressionLogView log) => AddControl(new LogGridView(log, Commands));

		public object CreateResourceUsageLogView(FilterableLogReport log) => AddLog(log);
		public object CreateResourceStateLogView(ResourceStateLogPresenter log) => AddLog(log);
		public object CreateResourceCapacityLogView(ResourceCapacitySource log) => AddLog(log);
		public object CreateConstraintLogView(global::Commands.ConstraintLogGrid log) => AddLog(log);
		public object CreateTransporterUsageLogView(GroupingExpressionView log) => AddLog(log);
		public object CreateStateObservationLogView(StateObservationSource log) => AddLog(log);
		public object CreateTallyObservationLogView(ExpressionLogViewBase log) => AddLog(log);
		public object CreateMaterialUsageLogView(MaterialUsageLogView log) => AddLog(log);
		public object CreateInventoryReviewLogView(ExpressionLogBase log) => AddLog(log);
		public object CreateTaskLogView(ExpressionLogView log) => AddLog(log);
		public object CreateTaskStateLogView(TaskStateLogView log) => AddLog(log);
		public object CreateResourceInfoLogView(ResourceInfoLogPresenter log) => AddLog(log);
		public object CreatePeriodicOutputStatisticLogView(ExpressionLogViewModel log) => AddLog(log);
		public object CreatePeriodicStateStatisticLogView(StateLogViewModel log) => AddLog(log);
		public object CreatePeriodicTallyStatisticLogView(TallyLogViewBase log) => AddLog(log);

		// No control of the tree shows these presenters (the interface view, the plan results
		// grid, the target summaries, the experiment design and uncertainty views, the start
		// page's SimBits and the planning contact page): no view opens for them.
		public object CreateInterfaceView(global::Commands.InterfaceSource ui) => null;
		public object CreatePlanResultsGridView(PlanResultsSource planResultsGrid) => null;
		public object CreateTargetPerformanceSummaryView(PerformanceSummaryProvider targetSummary) => null;
		public object CreateTargetPerformanceDetailView(PerformanceDetailProvider targetSummary) => null;
		public object CreateExperimentDesignView(ExperimentManager design) => null;
		public object CreateExperimentInputUncertaintyView(InputUncertaintyViewModel planner) => null;
		public object CreateSimBitsView(SimBitsPage view) => null;
		public object CreatePlanningContactUsView(PlanningContactUsUi view) => null;
	}
}
