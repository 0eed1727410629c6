/*
 * Factory for the application's views. Each Create method takes the state object of one model
 * area, log, report, experiment or library list and returns its view typed only as object, the
 * same type that ShowView, CloseView and SetViewTitle accept. CreateViewContainer returns a
 * further IViewFactory placed at a layout position with an id and a tab key, so containers can
 * nest. Process views go through a create, replace and remove trio keyed by a host object, and
 * EnsureVisible brings a step within a view into sight.
 */
using AgentModel;
using App.Adapters;
using App.Adapters2;
using App.Caching;
using App.Commands.Tables;
using App.Containers;
using App.Drawing;
using App.Elements2;
using App.ListViews;
using App.ResourceLogs;
using App.Tables;
using App.ViewStates;
using SymbolEditor = App.Containers.SymbolEditor;
using ScriptedStepsView = App.ViewStates.ScriptedStepsView;

namespace Commands
{
	internal interface IViewFactory
	{
		/// <summary>
		/// Returns another IViewFactory; the kind, parent layout position, numeric id and tab key
		/// place the new container.
		/// </summary>
		IViewFactory CreateViewContainer(ViewContainerKind type, ViewContainerLayout parentLocation, int id, string tabKey);
		/// <summary>
		/// Every Create method returns object, matching the parameter type of ShowView, CloseView
		/// and SetViewTitle below.
		/// </summary>
		object CreateFacilityView(FacilityView diagram);
		object CreateFacilityRuntimeView(FacilityRuntime diagram);
		object CreateExternalView(ExternalSource diagram);
		object CreateExternalAdditionalSymbolsView(ExternalSymbolSource diagram);
		object CreateDashboardView(DashboardElement dashboard);
		/// <summary>
		/// InterfaceSource, declared below, has no members, so this view can read no data from its
		/// argument.
		/// </summary>
		object CreateInterfaceView(InterfaceSource ui);
		object CreatePropertyView(PropertySource property);
		object CreateStateView(StatesView state);
		object CreateEventView(EventsView evt);
		object CreateExpressionFunctionView(ExpressionFunctionSource func);
		object CreateInputParameterView(InputParameterSource p);
		object CreateScheduleDataView(ScheduleSelectionProvider data);
		object CreateListDataView(ListsView data);
		object CreateChangeoverMatrixView(ChangeoverMatrixView matrix);
		object CreateLookupTableView(LookupTablesView table);
		object CreateRateTableView(RateTableSource table);
		object CreateNeuralNetworkModelView(NeuralNetworkModelsView model);
		object CreateTableView(TablesViewModel table);
		object CreateTableBindingsView(TableBindingsProvider bindings);
		object CreateOwnerGanttView(GanttViewBase gantt);
		object CreateResourceGanttView(ResourceGanttBase gantt);
		object CreateInteractiveReportView(InteractiveReportSource report);
		object CreateInteractiveResultGridView(ResultGridSource results);
		object CreateInteractiveDashboardReportView(DashboardReportBase report);
		object CreateTableReportsView(TableReportController reports);
		/// <summary>
		/// CreateOperationalFacilityView takes the same SceneView type; the two methods build
		/// different views from it.
		/// </summary>
		object CreateDisplayView(SceneView display);
		object CreateElementView(ElementsView element);
		object CreateTokensView(ObjectTokenView tokens);
		object CreateScriptedStepsView(ScriptedStepsView steps);
		/// <summary>
		/// Log views from here down take one source, presenter or view-model per log, each of its
		/// own type.
		/// </summary>
		object CreateResourceUsageLogView(FilterableLogReport log);
		object CreateResourceStateLogView(ResourceStateLogPresenter log);
		object CreateResourceCapacityLogView(ResourceCapacitySource log);
		object CreateConstraintLogView(ConstraintLogGrid log);
		object CreateTransporterUsageLogView(GroupingExpressionView log);
		object CreateStateObservationLogView(StateObservationSource log);
		object CreateTallyObservationLogView(ExpressionLogViewBase log);
		object CreateMaterialUsageLogView(MaterialUsageLogView log);
		object CreateInventoryReviewLogView(ExpressionLogBase log);
		object CreateTaskLogView(ExpressionLogView log);
		object CreateTaskStateLogView(TaskStateLogView log);
		object CreateResourceInfoLogView(ResourceInfoLogPresenter log);
		object CreatePeriodicOutputStatisticLogView(ExpressionLogViewModel log);
		object CreatePeriodicStateStatisticLogView(StateLogViewModel log);
		object CreatePeriodicTallyStatisticLogView(TallyLogViewBase log);
		object CreateOperationalTableView(OperationalTableView table);
		/// <summary>
		/// Shares the SceneView parameter type with CreateDisplayView but builds the operational
		/// facility view.
		/// </summary>
		object CreateOperationalFacilityView(SceneView diagram);
		object CreateTargetPerformanceSummaryView(PerformanceSummaryProvider targetSummary);
		object CreateTargetPerformanceDetailView(PerformanceDetailProvider targetSummary);
		object CreateTargetResultsView(TargetResultsView table);
		object CreatePlanResultsGridView(PlanResultsSource planResultsGrid);
		object CreateOperationalReportView(ResourceSummaryView operationalReport);
		object CreateProcessListView(StepSetPanel processes);
		/// <summary>
		/// Builds a process view for a host object and its process bindings; ReplaceProcessView and
		/// RemoveProcessView take the same host object again.
		/// </summary>
		object CreateProcessView(object hawk, ProcessSource bindings);
		/// <summary>
		/// Swaps an existing view for one built from new bindings and returns the replacement.
		/// </summary>
		object ReplaceProcessView(object hawk, object originalView, ProcessSource bindings);
		/// <summary>
		/// Takes a view wrapper, an element and a step so that the step can be brought into view.
		/// </summary>
		void EnsureVisible(object viewWrapper, object element, StepBase figure);
		/// <summary>
		/// Counterpart of CreateProcessView, taking the same host object and the view that it
		/// returned.
		/// </summary>
		void RemoveProcessView(object hawk, object view);
		object CreateSymbolEditingView(SymbolEditor viewer);
		object CreateSymbolLooksView(SymbolLooksPresenter symbol);
		/// <summary>
		/// Experiment views: design, responses, report, result grid, and input sensitivity and
		/// uncertainty analyses.
		/// </summary>
		object CreateExperimentDesignView(ExperimentManager design);
		object CreateExperimentResponseView(ExperimentResponseSource manager);
		object CreateExperimentReportView(ExperimentReportSource manager);
		object CreateExperimentResultGridView(ExperimentResultSource history);
		object CreateExperimentInputSensitivityView(ExperimentSensitivity planner);
		object CreateExperimentInputUncertaintyView(InputUncertaintyViewModel planner);
		object CreatePathDecoratorEditingView(PathDecoratorEditor editor);
		/// <summary>
		/// Library lists for models, experiments, symbols, textures, sky boxes and path decorators.
		/// </summary>
		object CreateModelsView(ModelListView models);
		object CreateExperimentsView(ExperimentsView experiments);
		object CreateSymbolsView(SymbolListView symbols);
		object CreateTexturesView(TextureMaterialView textures);
		object CreateSkyBoxesView(SkyBoxCollection skyBoxes);
		object CreatePathDecoratorsView(PathDecoratorsView decorators);
		object CreateStartView(ModelEditorView view);
		object CreateSimBitsView(SimBitsPage view);
		object CreatePlanningContactUsView(PlanningContactUsUi view);
		/// <summary>
		/// These three act on object handles of the kind that the Create methods above return.
		/// </summary>
		void ShowView(object v);
		void CloseView(object v);
		void SetViewTitle(object view, string title);
	}

	/// <summary>
	/// What a model's interface view shows, as CreateInterfaceView takes it. No view host of the
	/// application opens an interface view (the model's external face is the external view,
	/// CreateExternalView), so nothing makes one and it carries no members.
	/// </summary>
	internal sealed class InterfaceSource
	{
	}
}
