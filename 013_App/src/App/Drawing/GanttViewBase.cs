/*
 * Holds the logic shared by the interactive and planning entity Gantt views, built around one
 * OwnerGantt over the runner's results. LoadAsync attaches that gantt to a renderer and passes it
 * the wire and unwire callbacks, so subscription to model events is tied to the attach. The
 * runner's theme-image handler is managed separately, by the constructor and Dispose. Run-state
 * changes, list resets and log-expression events become calls on the OwnerGantt, and subclasses
 * map record batches onto row and summary collections. Commands toggle six row-visibility flags,
 * which a nested view state writes to and reads back from XML.
 */
using AddInRegistry;
using App.Adapters2;
using App.Diagnostics;
using App.Elements;
using App.Elements2;
using App.Expressions2;
using App.FunctionBases;
using App.Interop;
using App.ListViews;
using App.Properties;
using App.Tables;
using Commands;
using Parsing;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Timeline;
using ValueProviders;

namespace App.Drawing
{
	// The namespace App.OwnerGantt would hide the Gantt class of the same name.
	using OwnerGantt = global::Timeline.OwnerGantt;

	internal abstract class GanttViewBase : GanttControllerBase, IDisposable
	{
		#region Construction/Destruction
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="runner"></param>
		/// <param name="modelLogs"></param>
		/// <param name="projectController"></param>
		/// <param name="viewManager"></param>
		internal GanttViewBase(ExperimentRunner runner, IModelLogs modelLogs, ProjectController projectController, ModelViewManager viewManager)
			: base(runner, projectController)
		{
			// The results source receives this view as its last argument. The OwnerGantt built on
			// it is the single gantt that every other member works through.
			fOwnerGantt = new OwnerGantt(new ModelResultsSource(runner, modelLogs, projectController, this));

			// Cache references.
			fRunner = runner;
			fModelLogs = modelLogs;
			fProjectController = projectController;
			// The subclasses' Create methods pass null here. The wiring overrides and
			// ItemDoubleClicked check for null before using it.
			displaySource = viewManager;

			// Wire up events.
			fRunner.AddStateChanged3(OnThemeResourceImagesChanged);
		}

		#endregion Construction/Destruction

		#region Resource Management

		/// <summary>
		/// Whether the gantt has to be reloaded when a run is interrupted.
		/// </summary>
		protected abstract bool ForceReloadWhenRunInterrupted(ExperimentRunner runner);
		
		/// <summary>
		/// Returns the gantt suitable for accessing dorvetec data.
		/// </summary>
		public override ScheduleGridBase Gantt => fOwnerGantt;

		/// <summary>
		/// Gets the view of the gantt.
		/// </summary>
		protected override IGanttControl GanttView => fOwnerGantt.GetFreezeTime();

		/// <summary>
		/// Load data and display.
		/// </summary>
		/// <param name="renderer"></param>
		/// <returns></returns>
		public async Task LoadAsync(IGanttRenderer renderer)
		{
			// With no renderer, the gantt is attached in a single call and the method returns
			// before FlushDeferredRanges, so deferred ranges stay pending.
			if (renderer == null)
			{
				fOwnerGantt.AttachTo(renderer, UnwireFromModelEvents, WireToModelEvents);
				return;
			}

			// The attach runs inside the renderer's iterative load. UnwireFromModelEvents and
			// WireToModelEvents are passed in as callbacks, and nothing in this class calls them
			// directly.
			await renderer.DoIterativeLoadOperation(() => fOwnerGantt.AttachToSteps(renderer, UnwireFromModelEvents, WireToModelEvents));

			// Final step in load is to apply the ranges
			// that were deferred while loading
			FlushDeferredRanges();
		}

		/// <summary>
		/// 
		/// </summary>
		protected virtual void WireToModelEvents()
		{
			// Subscribes to run state, Reset events on four model-log lists, inserts, changes and
			// removals of resource usage expressions, and three expression notifications.
			// UnwireFromModelEvents must mirror each of these subscriptions one for one.
			fRunner.AddStateChanged2(OnRunStateChanged);
			fModelLogs.GetTasks().ListChanged += OnTasksListChanged;
			fModelLogs.GetRows().ListChanged += OnRowsListChanged;
			fModelLogs.GetTaskCategories().ListChanged += OnTaskCategoriesListChanged;
			fModelLogs.GetConstraintTargets().ListChanged += OnConstraintTargetsChanged;
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.AddInsertedHandler(OnResourceUsageExpressionInserted);
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.AddChangedHandler(OnResourceUsageExpressionChanged);
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.AddRemovedHandler(OnResourceUsageExpressionRemoved);
			fRunner.GetLogExpressions().Subscribe(new Action<ResourceUsageLogExpression>(OnResourceUsageLogExpressionUpdated));
			fRunner.GetLogExpressions().Subscribe(new Action<string, ResourceUsageLogExpression>(OnResourceUsageLogPropertyChanged));
			fRunner.GetLogExpressions().Subscribe(new Action<string, TaskLogExpression>(OnTaskLogPropertyChanged));
		}

		/// <summary>
		/// 
		/// </summary>
		protected virtual void UnwireFromModelEvents()
		{
			// Removes the same handlers in the same order as WireToModelEvents. Any subscription
			// added there without a matching removal here stays attached.
			fRunner.RemoveStateChanged2(OnRunStateChanged);
			fModelLogs.GetTasks().ListChanged -= OnTasksListChanged;
			fModelLogs.GetRows().ListChanged -= OnRowsListChanged;
			fModelLogs.GetTaskCategories().ListChanged -= OnTaskCategoriesListChanged;
			fModelLogs.GetConstraintTargets().ListChanged -= OnConstraintTargetsChanged;
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.RemoveInsertedHandler(OnResourceUsageExpressionInserted);
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.RemoveChangedHandler(OnResourceUsageExpressionChanged);
			fRunner.GetLogExpressions().ResourceUsageLogExpressions.RemoveRemovedHandler(OnResourceUsageExpressionRemoved);
			fRunner.GetLogExpressions().Unsubscribe(new Action<ResourceUsageLogExpression>(OnResourceUsageLogExpressionUpdated));
			fRunner.GetLogExpressions().Unsubscribe(new Action<string, ResourceUsageLogExpression>(OnResourceUsageLogPropertyChanged));
			fRunner.GetLogExpressions().Unsubscribe(new Action<string, TaskLogExpression>(OnTaskLogPropertyChanged));
		}

		/// <summary>
		/// Assumes this has already called BeginUpdate.
		/// </summary>
		/// <param name="resourceUsageRecords"></param>
		protected void OnResourceUsageRecordsReceived(IEnumerable<ResourceUsageRecord> resourceUsageRecords)
		{
			// Usage on rows
			fOwnerGantt.MapOwnerRecords<IResourceUsageRecord, UsageItem>(resourceUsageRecords,
				row => new[] { row.resourceUsages, row.childTimelines.SelectMany(summaryRow => summaryRow.usages) },
				usageRecord => usageRecord.GetUserReference());

			// usage within summary
			fOwnerGantt.MapOwnerRecords<IResourceUsageRecord, UsageItem>(resourceUsageRecords,
				summary => new[] { summary.resourceItems },
				usageRecord => usageRecord.GetUserReference());
		}

		/// <summary>
		/// Assumes this has already called BeginUpdate.
		/// </summary>
		/// <param name="transporterUsageRecords"></param>
		protected void OnTransporterUsageRecordsReceived(IEnumerable<TransporterRideRecord> transporterUsageRecords)
		{
			// Usage on rows
			fOwnerGantt.MapOwnerRecords<ITransporterUsageRecord, TransporterUsageItem>(transporterUsageRecords,
				row => new[] { row.transporterUsages },
				usageRecord => usageRecord.GetRecord());
		}

		/// <summary>
		/// Assumes this has already called BeginUpdate.
		/// </summary>
		/// <param name="constraintRecords"></param>
		protected void OnConstraintRecordsReceived(IEnumerable<ConstraintRecord> constraintRecords)
		{
			// Usage on rows
			fOwnerGantt.MapOwnerRecords<IConstraintRecord, ConstraintItem>(constraintRecords,
				row => new[] { row.constraintUsages },
				constraintRecord => constraintRecord.GetRecord());

			// usage within summary
			fOwnerGantt.MapOwnerRecords<IConstraintRecord, ConstraintItem>(constraintRecords,
				summary => new[] { summary.constraintItems },
				constraintRecord => constraintRecord.GetRecord());

		}

		/// <summary>
		/// Assumes this has already called BeginUpdate.
		/// </summary>
		/// <param name="taskRecords"></param>
		protected void OnTaskRecordsReceived(IEnumerable<TaskRecord> taskRecords)
		{
			// usage within summary
			fOwnerGantt.MapOwnerRecords<ITaskRecord, TaskItem>(taskRecords,
				summary => new[] { summary.taskItems },
				usageRecord => usageRecord.GetRecord());

		}

        /// <summary>
        /// On every runner state change, each subclass decides through
        /// ForceReloadWhenRunInterrupted what value is passed to IsEnabled.
        /// </summary>
        private void OnRunStateChanged(object sender, EventArgs e)
        {
            fOwnerGantt.IsEnabled(ForceReloadWhenRunInterrupted(fRunner));
        }

        /// <summary>
        /// Only a Reset of the tasks list reaches the gantt; adds, deletes and item changes are
        /// ignored. The rows, task category and constraint target handlers below follow the same
        /// rule.
        /// </summary>
        private void OnTasksListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.Reset)
				fOwnerGantt.ClearIfEmpty();
		}

		private void OnRowsListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.Reset)
				fOwnerGantt.ClearIfEmpty();
		}

		private void OnTaskCategoriesListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.Reset)
				fOwnerGantt.ClearIfEmpty();
		}

		private void OnConstraintTargetsChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.Reset)
				fOwnerGantt.ClearIfEmpty();
		}

		#endregion Resource Management

		#region Layout
		/// <summary>
		/// Neither subclass overrides this, so both gantt views save their layout under the same
		/// element name.
		/// </summary>
		public override string ViewStateXmlElementName => "OperationalPlanningOwnerGantt";

		protected override App.ListViews.GanttViewState CreateGanttViewState()
		{
			return new GanttViewState(fOwnerGantt, this.ViewStateXmlElementName, fRunner);
		}

		/// <summary>
		/// The whole gantt is refreshed first, and only then does the base run its own update.
		/// </summary>
		protected override void UpdateDisplayToViewState()
		{
			fOwnerGantt.RefreshAll();

			base.UpdateDisplayToViewState();
		}

		private void OnResourceUsageExpressionInserted(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs e)
		{
			// Only expressions displayed on the entity gantt get a column; other display types are
			// ignored on insert.
			if (e.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.EntityGantt)
				fOwnerGantt.AddExpressionColumn(new ExpressionAdapter(e.Item));
		}

		private void OnResourceUsageExpressionChanged(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs e)
		{
			if (e.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.EntityGantt)
				fOwnerGantt.RemoveExpressionColumn(new ExpressionAdapter(e.Item));
		}

		private void OnResourceUsageExpressionRemoved(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs e)
		{
			if (e.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.EntityGantt)
			    fOwnerGantt.AddExpressionColumn(new ExpressionAdapter(e.Item));
            else
                fOwnerGantt.RemoveExpressionColumn(new ExpressionAdapter(e.Item));
        }

		private void OnResourceUsageLogExpressionUpdated(ResourceUsageLogExpression expression)
		{
			fOwnerGantt.IsEnabled(true);
		}

		private void OnResourceUsageLogPropertyChanged(string propertyName, ResourceUsageLogExpression expression)
		{
			// Only a change to the owner row name property re-enables the gantt; other property
			// changes are ignored.
			if (propertyName == "OwnerGanttOwnerRowName")
				fOwnerGantt.IsEnabled(true);
		}

		private void OnTaskLogPropertyChanged(string propertyName, TaskLogExpression expression)
		{
			// Either of the two task row and category naming properties triggers IsEnabled(true);
			// other task log properties do not.
			if (propertyName == "OwnerGanttTaskRowName" || propertyName == "OwnerGanttTaskCategoryName")
				fOwnerGantt.IsEnabled(true);
		}

		#endregion

		#region Gui Management

		/// <summary>
		/// Handles the item double clicked event.
		/// Activates the gantt object associated with the row.
		/// </summary>
		/// <param name="ganttObject">The gantt object clicked.</param>
		public override void ItemDoubleClicked(object ganttObject)
		{
			// The value from BorderColorFor stands for the clicked row. When it is null, only the
			// base double-click handling runs.
			object clickedRow = fOwnerGantt.BorderColorFor(ganttObject);
			if (clickedRow != null)
			{
				// Target view depends on whether this gantt is interactive or not
				fProjectController.ShowModelView(IsInteractive ? ModelViewType.InteractiveOwnerGantt : ModelViewType.PlanningOwnerGantt);

				DateTime startTime, endTime;
				// The gantt view's current time range is read here. It is then passed, with the
				// clicked row and item, to the resource gantt that matches this view's
				// interactivity.
				fOwnerGantt.GetFreezeTime().GetTimeRange(out startTime, out endTime);

				if (displaySource != null)
				{
					// Starts with the interactive resource gantt and switches to the planning one
					// for non-interactive views. If that view is missing, the call does nothing.
					// ganttObject is passed as null when it is not a ScheduleItemBase.
					ResourceGanttBase commands = displaySource.InteractiveResourceGanttView;
					if (IsInteractive == false) 
						commands = displaySource.PlanningResourceGanttView;
					commands?.ApplyDeferredRange(startTime, endTime, clickedRow, ganttObject as ScheduleItemBase);
				}
			}

			// Runs whether or not a row was found.
			base.ItemDoubleClicked(ganttObject);
		}
		
		/// <summary>
		/// Refreshes the owner charts.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnThemeResourceImagesChanged(object sender, EventArgs e)
		{
			fOwnerGantt.RefreshOwnerCharts();
		}

		/// <summary>
		/// Shows or hides a specified row.
		/// </summary>
		/// <param name="command">The command clicked</param>
		/// <param name="visible">True show</param>
		public void SetCommandState(DorvetecCommand command, bool visible)
		{
			// Every change happens between BeginUpdate and EndUpdate on the gantt view, so each
			// flag and its follow-up call form one batch. An unlisted command still opens and
			// closes the update, with no change.
			fOwnerGantt.GetFreezeTime().BeginUpdate();

			switch (command)
			{
				// Each case sets one flag and then calls its matching update. For example,
				// OwnerGanttViewSummaryRows sets the gantt options flag and then calls
				// ApplyGanttOptions.
				case DorvetecCommand.OwnerGanttViewConstraintRows:
					fOwnerGantt.SetOwnerConstraintsVisible(visible);
					fOwnerGantt.UpdateAllOwnerRows();
					break;
				case DorvetecCommand.OwnerGanttViewTaskRows:
					fOwnerGantt.SetTaskRowsVisible(visible);
					fOwnerGantt.UpdateTaskRowVisibilities();
					break;
				case DorvetecCommand.OwnerGanttViewSummaryRows:
					fOwnerGantt.SetGanttOptionsEnabled(visible);
					fOwnerGantt.ApplyGanttOptions();
					break;
				case DorvetecCommand.OwnerGanttViewTargets:
					fOwnerGantt.SetOwnerLayerVisible(visible);
					fOwnerGantt.UpdateOwnerLayerVisibilities();
					break;
				case DorvetecCommand.OwnerGanttViewTaskResourceUsageRows:
					fOwnerGantt.SetTaskSubRowsVisible(visible);
					fOwnerGantt.UpdateTaskSubRowVisibilities();
					break;
				case DorvetecCommand.OwnerGanttViewTaskConstraintRows:
					fOwnerGantt.SetTaskLayersVisible(visible);
					fOwnerGantt.UpdateTaskLayerVisibilities();
					break;
			}

			fOwnerGantt.GetFreezeTime().EndUpdate();
		}

		/// <summary>
		/// Determines whether the gantt is currently displaying the row type accociated with the command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns>True if visible.</returns>
		public bool GetCommandState(DorvetecCommand command)
		{
			// Handles the same six commands as SetCommandState. Any other command reports false,
			// so an unknown command looks the same as a hidden row type.
			switch (command)
			{
				case DorvetecCommand.OwnerGanttViewConstraintRows:
					return fOwnerGantt.OwnerConstraintsVisible();
				case DorvetecCommand.OwnerGanttViewTaskRows:
					return fOwnerGantt.TaskRowsVisible();
				case DorvetecCommand.OwnerGanttViewSummaryRows:
					return fOwnerGantt.GanttOptionsEnabled();
				case DorvetecCommand.OwnerGanttViewTargets:
					return fOwnerGantt.OwnerLayerVisible();
				case DorvetecCommand.OwnerGanttViewTaskResourceUsageRows:
					return fOwnerGantt.TaskSubRowsVisible();
				case DorvetecCommand.OwnerGanttViewTaskConstraintRows:
					return fOwnerGantt.TaskLayersVisible();
				default:
					return false;
			}
		}

		/// <summary>
		/// Implements IDisposable interface.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{

			// Repeat calls return at once. The subclasses keep their own flags and reach this
			// method only through base.Dispose.
			if (fDisposed)
				return;

			if (disposing == true)
			{
				// Only explicit disposal removes the theme-image handler added in the constructor.
				// The model-event handlers are left to the unwire callback given to the gantt.
				fRunner.RemoveStateChanged3(OnThemeResourceImagesChanged);
			}

			fDisposed = true;
		}

		#endregion Gui Management

		#region LayoutHandler

		/// <summary>
		/// Layout handler.
		/// </summary>
		private class GanttViewState : App.ListViews.GanttViewState
		{
			public GanttViewState(OwnerGantt dataLoader, string elementName, ExperimentRunner runner)
				: base(elementName, dataLoader, runner)
			{
				fGanttDataLoader = dataLoader;
			}

			public override bool HasData
			{
				get
				{
					// View state counts as having data when the base has data or any of the six
					// row-visibility flags is off. With every flag on and no base data, HasData is
					// false.
					return base.HasData
						|| fGanttDataLoader.OwnerConstraintsVisible() != true
						|| fGanttDataLoader.TaskRowsVisible() != true
						|| fGanttDataLoader.GanttOptionsEnabled() != true
						|| fGanttDataLoader.OwnerLayerVisible() != true
						|| fGanttDataLoader.TaskSubRowsVisible() != true
						|| fGanttDataLoader.TaskLayersVisible() != true;
				}
			}

			protected override void WriteToXmlCore(XmlWriter writer)
			{
				base.WriteToXmlCore(writer);

				// opened is passed by reference to each WriteRowVisibility call. A single end
				// element is written afterwards only if some call set it to true.
				bool opened = false;
				WriteRowVisibility(writer, fGanttDataLoader.OwnerConstraintsVisible(), "ConstraintRows", ref opened);
				WriteRowVisibility(writer, fGanttDataLoader.TaskRowsVisible(), "TaskRows", ref opened);
				WriteRowVisibility(writer, fGanttDataLoader.GanttOptionsEnabled(), "SummaryRows", ref opened);
				WriteRowVisibility(writer, fGanttDataLoader.OwnerLayerVisible(), "Targets", ref opened);
				WriteRowVisibility(writer, fGanttDataLoader.TaskSubRowsVisible(), "TaskResourceUsageRows", ref opened);
				WriteRowVisibility(writer, fGanttDataLoader.TaskLayersVisible(), "TaskConstraintRows", ref opened);

				if (opened == true)
					writer.WriteEndElement();
			}

			protected override bool ReadFromXmlCore(XmlReader reader)
			{
				// If the base reads the element, this returns at once; otherwise a RowVisibility
				// element is read.
				if (base.ReadFromXmlCore(reader))
					return true;

				return XmlHelper.ReadElements(reader, "RowVisibility", ReadRowVisibility, null);
			}

			private void ReadRowVisibility(XmlReader reader)
			{
				// Each known child name maps to one setter. These setters only store the flags;
				// nothing here applies them to the rows.
				XmlHelper.ReadElement(reader, "ConstraintRows", HandleConstraintRows);
				XmlHelper.ReadElement(reader, "TaskRows", HandleTaskRows);
				XmlHelper.ReadElement(reader, "SummaryRows", HandleSummaryRows);
				XmlHelper.ReadElement(reader, "Targets", HandleTargets);
				XmlHelper.ReadElement(reader, "TaskResourceUsageRows", HandleTaskResourceUsageRows);
				XmlHelper.ReadElement(reader, "TaskConstraintRows", HandleTaskConstraintRows);
			}

			private void HandleConstraintRows(bool value)
			{
				fGanttDataLoader.SetOwnerConstraintsVisible(value);
			}

			private void HandleTaskRows(bool value)
			{
				fGanttDataLoader.SetTaskRowsVisible(value);
			}

			private void HandleSummaryRows(bool value)
			{
				fGanttDataLoader.SetGanttOptionsEnabled(value);
			}

			private void HandleTargets(bool value)
			{
				fGanttDataLoader.SetOwnerLayerVisible(value);
			}

			private void HandleTaskResourceUsageRows(bool value)
			{
				fGanttDataLoader.SetTaskSubRowsVisible(value);
			}

			private void HandleTaskConstraintRows(bool value)
			{
				fGanttDataLoader.SetTaskLayersVisible(value);
			}


			/// <summary>
			/// This is the same OwnerGantt instance the outer view uses, so saving and restoring
			/// state read and change the live gantt.
			/// </summary>
			private readonly OwnerGantt fGanttDataLoader;
		}
		#endregion LayoutHandler

		#region Private Methods
		
		/// <summary>
		/// Created once in the constructor and shared with the nested view state, which holds a
		/// reference to it.
		/// </summary>
		private readonly OwnerGantt fOwnerGantt;
		private ExperimentRunner fRunner;
		private IModelLogs fModelLogs;
		private ProjectController fProjectController;
		/// <summary>
		/// Both subclasses' wiring overrides read this field. It is null when the view came from a
		/// Create method.
		/// </summary>
		internal ModelViewManager displaySource;
		private bool fDisposed;

		#endregion Private Methods
	}
}
