/*
 * Controller base for a resource Gantt view. It builds a ResourceGanttView over a
 * ModelResultsSource and keeps that view in step with the facility model, the experiment runner
 * and the run logs. LoadAsync attaches the grid and hands it the wire and unwire callbacks, so the
 * view's attach steps decide when model and table subscriptions start and stop. Each handler
 * forwards one model, table, column, expression or log change to the view. Edits made in the Gantt
 * go through the project controller's undo manager and are gated by the engine's editing or
 * clearing permission. Row-visibility toggles are applied by ApplyViewCommand, reported by
 * GetViewCommandState and saved and restored by the nested view state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using AddInRegistry;
using App.Adapters2;
using App.Bindings;
using App.Caching;
using App.Diagnostics;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Interop;
using App.ListViews;
using App.Model;
using App.Properties;
using App.Support2;
using App.Tables;
using App.ViewStates;
using Commands;
using Logs;
using Parsing;
using Resources;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using GalteZa;
using Timeline;
using ValueProviders;

namespace App.Elements2
{
    /// <summary>
    /// Subclasses supply only ForceReloadWhenRunInterrupted. Event wiring, command routing and
    /// view-state persistence are all implemented in this class.
    /// </summary>
    internal abstract class ResourceGanttBase : GanttControllerBase
    {
        /// <summary>
        /// Results source shared by the view and by every ObjectDescriptor built in the object
        /// handlers. It is constructed with this controller as one of its arguments.
        /// </summary>
        private readonly ModelResultsSource resultsSource;
        /// <summary>
        /// The single view that almost every member here forwards to. Gantt and GetGanttControl
        /// both return it.
        /// </summary>
        private readonly ResourceGanttView resourceGantt;

        private readonly ExperimentRunner runner;
        private readonly IModelLogs logs;
        private readonly ProjectController controller;
        /// <summary>
        /// Used only by ItemDoubleClicked to reach the planning or interactive owner Gantt view.
        /// When it is null, a double-click switches the shown view but passes no range.
        /// </summary>
        internal readonly ModelViewManager doubleClickHandlers;

        /// <summary>
        /// The four row lists wrap the runner's entity layers, entity lists, data tables and report
        /// views in EditableBindingList instances bound to the project controller. They are
        /// returned by the Get...Rows accessors and emptied by ClearAllRows.
        /// </summary>
        private readonly IBindingList entityLayers;

        private readonly IBindingList entityLists;
        private readonly IBindingList dataTables;
        private readonly IBindingList reportViews;

        /// <summary>
        /// Queried on every runner state change. The bool it returns is passed unchanged to
        /// resourceGantt.IsEnabled(bool) by OnRunStateChanged.
        /// </summary>
        protected abstract bool ForceReloadWhenRunInterrupted(ExperimentRunner runner);

        internal ResourceGanttBase(ExperimentRunner runner, IModelLogs logs, ProjectController controller, ModelViewManager viewManager)
            : base(runner, controller)
        {
            // The results source takes this controller as an argument, and the view is built over
            // it. For that reason the source is created first.
            resultsSource = new ModelResultsSource(runner, logs, controller, this);
            resourceGantt = new ResourceGanttView(resultsSource);
            this.runner = runner;
            this.logs = logs;
            this.controller = controller;
            doubleClickHandlers = viewManager;

            // Each list is created once in the constructor over what the runner returns at that
            // time. The project controller is passed to each list, with null as the third
            // argument.
            entityLayers = new EditableBindingList(this.runner.GetEntityLayers(), controller, null);
            entityLists = new EditableBindingList(this.runner.GetEntityLists(), controller, null);
            dataTables = new EditableBindingList(this.runner.GetDataTables(), controller, null);
            reportViews = new EditableBindingList(this.runner.GetReportViews(), controller, null);
        }

        /// <summary>
        /// Gantt returns the same instance as GetGanttControl, typed as the base grid rather than
        /// the concrete view.
        /// </summary>
        public override ScheduleGridBase Gantt => resourceGantt;

        [SpecialName]
        public ResourceGanttView GetGanttControl()
        {
            return resourceGantt;
        }

        /// <summary>
        /// GanttView is whatever the view's parameterless IsEnabled() returns. Other members call
        /// BeginUpdate, EndUpdate and GetTimeRange on that same object.
        /// </summary>
        protected override IGanttControl GanttView => resourceGantt.IsEnabled();

        [SpecialName]
        public IBindingList GetPrimaryRows()
        {
            return entityLayers;
        }

        [SpecialName]
        public IBindingList GetSecondaryRows()
        {
            return entityLists;
        }

        [SpecialName]
        public IBindingList GetTertiaryRows()
        {
            return dataTables;
        }

        [SpecialName]
        public IBindingList GetQuaternaryRows()
        {
            return reportViews;
        }

        /// <summary>
        /// Passes the view four callbacks in this order: unwire model, unwire table, wire model,
        /// wire table. The table callbacks receive an object and cast it to Table2 with as before
        /// calling UnwireTable or WireTable.
        /// </summary>
        public async Task LoadAsync(IResourceGanttView view)
        {
            // When the view argument is null, the grid is attached in one direct call. The method
            // then returns without calling FlushDeferredRanges.
            if (view == null)
            {
                resourceGantt.AttachGrid(view, UnwireFromModelEvents, table => UnwireTable(table as Table2), WireToModelEvents,
                    table => WireTable(table as Table2));
                return;
            }

            // When a view is given, attaching runs as that view's iterative load operation over
            // the steps returned by AttachGridSteps.
            await view.DoIterativeLoadOperation(() =>
            {
                return resourceGantt.AttachGridSteps(view, UnwireFromModelEvents, table => UnwireTable(table as Table2), WireToModelEvents,
                    table => WireTable(table as Table2));
            });
            // Deferred ranges are flushed only after the whole load operation has been awaited, so
            // they are applied to the fully attached grid.
            FlushDeferredRanges();
        }

        /// <summary>
        /// Subscribes to four facility-model object events, six table and column events, runner
        /// state changes, the ListChanged event of seven run logs, three resource-usage expression
        /// events and task-expression property changes. UnwireFromModelEvents must mirror this list
        /// entry for entry; a handler added here but not removed there keeps receiving events after
        /// the grid detaches.
        /// </summary>
        protected virtual void WireToModelEvents()
        {
            runner.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnObjectAdded));
            runner.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(OnObjectRemoved));
            runner.GetFacilityModel().AddObjectUpdatedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnObjectUpdated));
            runner.GetFacilityModel().AddChangedHandler(new EventHandler<FacilityModel.ObjectTextEventArgs>(OnObjectRenamed));
            runner.GetFacilityModel().AttachListenerSource(new Action<Table2>(OnTableAdded));
            runner.GetFacilityModel().AddItemUpdated(new Action<Table2>(OnTableRemoved));
            runner.GetFacilityModel().AttachListenerSource(new Action<Table2, string>(OnTableValueChanged));
            runner.GetFacilityModel().AttachListenerSource(new Action<PropertyDefinition, Table2, int>(OnColumnAdded));
            runner.GetFacilityModel().AttachListenerSource(new Action<PropertyDefinition, Table2>(OnColumnRemoved));
            runner.GetFacilityModel().AttachListenerSource(new Action<PropertyDefinition, Table2, string>(OnColumnValueChanged));
            runner.AddStateChanged2(OnRunStateChanged);
            // The seven log handlers react only to Reset notifications, and each one clears the
            // whole Gantt.
            logs.ResourceUsageLog().ListChanged += OnResourceUsageLogChanged;
            logs.ResourceStateLog().ListChanged += OnResourceStateLogChanged;
            logs.ResourceCapacityLog().ListChanged += OnResourceCapacityLogChanged;
            logs.ConstraintLog().ListChanged += OnConstraintLogChanged;
            logs.TaskLog().ListChanged += OnTaskLogChanged;
            logs.TransporterUsageLog().ListChanged += OnTransporterUsageLogChanged;
            logs.StateObservationLog().ListChanged += OnStateObservationLogChanged;
            // The three resource-usage expression handlers are registered on different hooks:
            // inserted, changed and removed.
            runner.GetFacilityModel().ResourceUsages.AddInsertedHandler(AddUsageColumnIfShown);
            runner.GetFacilityModel().ResourceUsages.AddChangedHandler(RemoveUsageColumnIfShown);
            runner.GetFacilityModel().ResourceUsages.AddRemovedHandler(ToggleUsageColumn);
            runner.GetFacilityModel().AttachListenerSource(new Action<string, TaskLogExpression>(OnTaskExpressionChanged));
        }

        /// <summary>
        /// Builds new delegates over the same instance methods that WireToModelEvents used. In
        /// .NET, delegates with the same target and method compare equal, and standard event
        /// removal finds a subscription by that equality.
        /// </summary>
        protected virtual void UnwireFromModelEvents()
        {
            runner.GetFacilityModel().RemoveChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnObjectAdded));
            runner.GetFacilityModel().RemoveChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(OnObjectRemoved));
            runner.GetFacilityModel().RemoveObjectUpdatedHandler(new EventHandler<FacilityModel.ChangeArgs>(OnObjectUpdated));
            runner.GetFacilityModel().RemoveChangedHandler(new EventHandler<FacilityModel.ObjectTextEventArgs>(OnObjectRenamed));
            runner.GetFacilityModel().DetachListenerSource(new Action<Table2>(OnTableAdded));
            runner.GetFacilityModel().RemoveItemUpdated(new Action<Table2>(OnTableRemoved));
            runner.GetFacilityModel().DetachListenerSource(new Action<Table2, string>(OnTableValueChanged));
            runner.GetFacilityModel().DetachListenerSource(new Action<PropertyDefinition, Table2, int>(OnColumnAdded));
            runner.GetFacilityModel().DetachListenerSource(new Action<PropertyDefinition, Table2>(OnColumnRemoved));
            runner.GetFacilityModel().DetachListenerSource(new Action<PropertyDefinition, Table2, string>(OnColumnValueChanged));
            runner.RemoveStateChanged2(OnRunStateChanged);
            logs.ResourceUsageLog().ListChanged -= OnResourceUsageLogChanged;
            logs.ResourceStateLog().ListChanged -= OnResourceStateLogChanged;
            logs.ResourceCapacityLog().ListChanged -= OnResourceCapacityLogChanged;
            logs.ConstraintLog().ListChanged -= OnConstraintLogChanged;
            logs.TaskLog().ListChanged -= OnTaskLogChanged;
            logs.TransporterUsageLog().ListChanged -= OnTransporterUsageLogChanged;
            logs.StateObservationLog().ListChanged -= OnStateObservationLogChanged;
            runner.GetFacilityModel().ResourceUsages.RemoveInsertedHandler(AddUsageColumnIfShown);
            runner.GetFacilityModel().ResourceUsages.RemoveChangedHandler(RemoveUsageColumnIfShown);
            runner.GetFacilityModel().ResourceUsages.RemoveRemovedHandler(ToggleUsageColumn);
            runner.GetFacilityModel().DetachListenerSource(new Action<string, TaskLogExpression>(OnTaskExpressionChanged));
        }

        /// <summary>
        /// Every object handler wraps the model object from the event in a new ObjectDescriptor
        /// bound to the shared results source before passing it to the view.
        /// </summary>
        private void OnObjectAdded(object sender, FacilityModel.ChangeArgs args)
        {
            resourceGantt.HandleResourceAdded(sender, new ObjectDescriptor(args.Object(), resultsSource));
        }

        /// <summary>
        /// The removal args arrive as DataRecordEventArgs and are cast to ChangeArgs so the object
        /// can be read from them.
        /// </summary>
        private void OnObjectRemoved(object sender, FacilityModel.DataRecordEventArgs args)
        {
            resourceGantt.HandleResourceRemoved(sender, new ObjectDescriptor(((FacilityModel.ChangeArgs)args).Object(), resultsSource));
        }

        private void OnObjectUpdated(object sender, FacilityModel.ChangeArgs args)
        {
            resourceGantt.HandleResourceUpdated(sender, new ObjectDescriptor(args.Object(), resultsSource));
        }

        /// <summary>
        /// The view receives the descriptor together with both the old name and the new name taken
        /// from the event.
        /// </summary>
        private void OnObjectRenamed(object sender, FacilityModel.ObjectTextEventArgs args)
        {
            resourceGantt.HandleResourceRenamed(sender, new ObjectDescriptor(args.Object(), resultsSource), args.OldName(), args.NewName());
        }

        /// <summary>
        /// Subscribes to one table's PropertyChanged and to three column events on its scope
        /// context. It runs for tables handed over at attach time and for each table reported by
        /// OnTableAdded. UnwireTable removes the same four handlers.
        /// </summary>
        private void WireTable(Table2 table)
        {
            table.PropertyChanged += OnTablePropertyChanged;
            table.GetScopeContext().AddVisibilityChangedHandler(OnColumnVisibilityChanged);
            table.GetScopeContext().AddVisibilityChangingHandler(OnColumnVisibilityChanging);
            table.GetScopeContext().AddCategoryRenamedHandler(OnColumnCategoryRenamed);
        }

        private void UnwireTable(Table2 table)
        {
            table.PropertyChanged -= OnTablePropertyChanged;
            table.GetScopeContext().RemoveVisibilityChangedHandler(OnColumnVisibilityChanged);
            table.GetScopeContext().RemoveVisibilityChangingHandler(OnColumnVisibilityChanging);
            table.GetScopeContext().RemoveCategoryRenamedHandler(OnColumnCategoryRenamed);
        }

        /// <summary>
        /// The new table is wired before its time-indexed columns are added. Its later property and
        /// column events therefore reach this controller.
        /// </summary>
        private void OnTableAdded(Table2 table)
        {
            WireTable(table);
            resourceGantt.AddTimeIndexedColumns(table);
        }

        /// <summary>
        /// The table is unwired first, which stops its events before its visible columns are
        /// removed from the view.
        /// </summary>
        private void OnTableRemoved(Table2 table)
        {
            UnwireTable(table);
            resourceGantt.RemoveVisibleColumns(table);
        }

        private void OnTableValueChanged(Table2 table, string value)
        {
            resourceGantt.RefreshTableValues(table, value);
        }

        /// <summary>
        /// Each of the three column handlers looks up the column by the definition's Name in
        /// table.Columns and passes that column to the view.
        /// </summary>
        private void OnColumnAdded(PropertyDefinition definition, Table2 table, int index)
        {
            resourceGantt.HandleColumnAdded(table.Columns[definition.Name], table, index);
        }

        private void OnColumnRemoved(PropertyDefinition definition, Table2 table)
        {
            resourceGantt.HandleColumnRemoved(table.Columns[definition.Name], table);
        }

        private void OnColumnValueChanged(PropertyDefinition definition, Table2 table, string value)
        {
            resourceGantt.HandleColumnValueChanged(table.Columns[definition.Name], table, value);
        }

        /// <summary>
        /// Senders that are not a Table2 are ignored. Only a change to TimeIndexed rebuilds the
        /// table; other property names do nothing.
        /// </summary>
        private void OnTablePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Table2 table = sender as Table2;
            // The property name is resolved from an expression over TimeIndexed rather than
            // written as a string literal.
            if (table != null && args.PropertyName == PropertyNameResolver<Table2>.GetPropertyName<bool>(t => t.TimeIndexed)) resourceGantt.RebuildTable(table);
        }

        /// <summary>
        /// Only a ColumnPropertyDescriptor that carries a definition is handled. The table is found
        /// by scanning the model with FindTableFor, and the change is dropped if no table has the
        /// definition.
        /// </summary>
        private void OnColumnVisibilityChanged(PropertyDescriptor descriptor, bool visible, bool immediate)
        {
            if (!(descriptor is ColumnPropertyDescriptor definitionDescriptor)) return;
            PropertyDefinition definition = definitionDescriptor.GetDefinition();
            if (definition == null) return;
            Table2 table = FindTableFor(definition);
            // Both visibility flags, visible and immediate, are passed to the view unchanged.
            if (table != null) resourceGantt.HandleColumnVisibilityChanged(table, table.Columns[definition.Name], visible, immediate);
        }

        private void OnColumnVisibilityChanging(PropertyDescriptor descriptor, bool visible, bool immediate)
        {
        }

        /// <summary>
        /// Handles only a ColumnPropertyDescriptor that has a definition, like
        /// OnColumnVisibilityChanged does.
        /// </summary>
        private void OnColumnCategoryRenamed(PropertyDescriptor descriptor, string oldName, string newName)
        {
            if (!(descriptor is ColumnPropertyDescriptor definitionDescriptor)) return;
            PropertyDefinition definition = definitionDescriptor.GetDefinition();
            if (definition == null) return;
            Table2 ownerTable = definition.OwnerTable;
            // Unlike the visibility handler, this takes the definition's OwnerTable directly
            // instead of searching the model's tables.
            resourceGantt.HandleColumnCategoryRenamed(ownerTable.Columns[definition.Name], oldName, newName);
        }

        /// <summary>
        /// Walks the model's tables in the order GetTables returns them and returns the first one
        /// whose HasProperty accepts the definition. Returns null when no table does.
        /// </summary>
        private Table2 FindTableFor(PropertyDefinition definition)
        {
            foreach (Table2 table in runner.GetFacilityModel().GetTables())
            {
                if (table.HasProperty(definition)) return table;
            }

            return null;
        }

        /// <summary>
        /// Each overload hands one kind of record to ApplyToResources with two selectors. The first
        /// returns the item collections on a row that hold that kind of item. The second maps an
        /// item back to its record, through GetUserReference or GetRecord.
        /// </summary>
        protected void AddConstraintRecords(IEnumerable<ResourceUsageRecord> records)
        {
            // Usage items are matched to their records through GetUserReference rather than
            // GetRecord.
            resourceGantt.ApplyToResources<IResourceUsageRecord, UsageItem>(records, row => new List<UsageItem>[] { row.usages }, item => item.GetUserReference());
        }

        protected void AddConstraintRecords(IEnumerable<IResourceStateRecordImpl> records)
        {
            // State records are looked for in two collections: the plain state blocks, and the
            // named state blocks filtered to StateBlock with OfType.
            resourceGantt.ApplyToResources<IResourceStateRecord, StateBlock>(records, row => new IEnumerable<StateBlock>[] { row.stateBlocks, row.namedStateBlocks.OfType<StateBlock>() }, item => item.GetRecord());
        }

        protected void AddConstraintRecords(IEnumerable<ResourceCapacityRecord> records)
        {
            // Capacity blocks, like usage items, are matched to their records through
            // GetUserReference.
            resourceGantt.ApplyToResources<IResourceCapacityRecord, CapacityBlock>(records, row => new List<CapacityBlock>[] { row.capacityBlocks }, item => item.GetUserReference());
        }

        protected void AddConstraintRecords(IEnumerable<ConstraintRecord> records)
        {
            // Constraint items are matched to their records through GetRecord.
            resourceGantt.ApplyToResources<IConstraintRecord, ConstraintItem>(records, row => new List<ConstraintItem>[] { row.constraints }, item => item.GetRecord());
        }

        protected void AddConstraintRecords(IEnumerable<TaskRecord> records)
        {
            // This overload's row selector receives a group and reads its taskItems list.
            resourceGantt.ApplyToResources<ITaskRecord, TaskItem>(records, group => new List<TaskItem>[] { group.taskItems }, item => item.GetRecord());
        }

        protected void AddConstraintRecords(IEnumerable<TransporterRideRecord> records)
        {
            // Transporter usage items are read from each row's transporters list.
            resourceGantt.ApplyToResources<ITransporterUsageRecord, TransporterUsageItem>(records, row => new List<TransporterUsageItem>[] { row.transporters }, item => item.GetRecord());
        }

        protected void AddConstraintRecords(IEnumerable<StateRecord> records)
        {
            // State observation items live in a BindingList, so the selector returns BindingList
            // arrays rather than List arrays.
            resourceGantt.ApplyToResources<IStateObservationRecord, ValueItem>(records, row => new BindingList<ValueItem>[] { row.items }, item => item.GetRecord());
        }

        /// <summary>
        /// Runs on every runner state change. The subclass's answer for the current runner is
        /// passed straight to the view.
        /// </summary>
        private void OnRunStateChanged(object sender, EventArgs args)
        {
            resourceGantt.IsEnabled(ForceReloadWhenRunInterrupted(runner));
        }

        /// <summary>
        /// Only ListChangedType.Reset clears the Gantt. Added, deleted, moved or changed entries
        /// are ignored here.
        /// </summary>
        private void OnResourceUsageLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the resource state log.
        /// </summary>
        private void OnResourceStateLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the resource capacity log.
        /// </summary>
        private void OnResourceCapacityLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the constraint log.
        /// </summary>
        private void OnConstraintLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the task log.
        /// </summary>
        private void OnTaskLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the transporter usage log.
        /// </summary>
        private void OnTransporterUsageLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        /// <summary>
        /// Same Reset-only rule, applied to the state observation log.
        /// </summary>
        private void OnStateObservationLogChanged(object sender, ListChangedEventArgs args)
        {
            if (args.ListChangedType == ListChangedType.Reset) resourceGantt.ClearGantt();
        }

        public override string Description => LocalizedStrings.MbdsResourcePlanDescription();

        /// <summary>
        /// This name is also passed to ResourceGanttViewState. Changing it changes the XML element
        /// under which saved state is written and looked for when read back.
        /// </summary>
        public override string ViewStateXmlElementName => "OperationalPlanningResourceGantt";

        /// <summary>
        /// The state object wraps the same live view instance. Reading saved state therefore
        /// changes the view's flags directly.
        /// </summary>
        protected override GanttViewState CreateGanttViewState()
        {
            return new ResourceGanttViewState(resourceGantt, ViewStateXmlElementName, runner);
        }

        /// <summary>
        /// The base update is passed to RefreshAll as a callback through
        /// BaseUpdateDisplayToViewState, so it runs as part of the view's refresh.
        /// </summary>
        protected override void UpdateDisplayToViewState()
        {
            resourceGantt.RefreshAll(BaseUpdateDisplayToViewState);
        }

        /// <summary>
        /// Inserted expressions get a column only when their Gantt display type is ResourceGantt.
        /// All other display types are ignored.
        /// </summary>
        private void AddUsageColumnIfShown(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs args)
        {
            if (args.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.ResourceGantt)
            {
                resourceGantt.AddUsageExpressionColumn(new ExpressionAdapter(args.Item));
            }
        }

        /// <summary>
        /// Registered as the changed handler. It removes the column of an expression whose display
        /// type is ResourceGantt and ignores every other display type.
        /// </summary>
        private void RemoveUsageColumnIfShown(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs args)
        {
            if (args.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.ResourceGantt)
            {
                resourceGantt.RemoveUsageExpressionColumn(new ExpressionAdapter(args.Item));
            }
        }

        /// <summary>
        /// Registered as the removed handler. It adds a column when the display type is
        /// ResourceGantt and removes one otherwise, each time through a new ExpressionAdapter over
        /// the item.
        /// </summary>
        private void ToggleUsageColumn(object sender, LogExpressionContainer<ResourceUsageLogExpression>.LogExpressionEventArgs args)
        {
            if (args.Item.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.ResourceGantt)
                resourceGantt.AddUsageExpressionColumn(new ExpressionAdapter(args.Item));
            else
                resourceGantt.RemoveUsageExpressionColumn(new ExpressionAdapter(args.Item));
        }

        /// <summary>
        /// Only the task-expression properties ResourceGanttTaskRowName and
        /// ResourceGanttTaskCategoryName reach the view. For either one, IsEnabled(true) is called
        /// on it.
        /// </summary>
        private void OnTaskExpressionChanged(string propertyName, TaskLogExpression expression)
        {
            if (propertyName == "ResourceGanttTaskRowName" || propertyName == "ResourceGanttTaskCategoryName")
                resourceGantt.IsEnabled(true);
        }

        /// <summary>
        /// An item with a border-colour target switches to the owner Gantt view (planning or
        /// interactive, as this view is). The current time range is then passed to that owner
        /// Gantt view.
        /// </summary>
        public override void ItemDoubleClicked(object item)
        {
            // BorderColorFor yields the target for the item, or null. When it is null, only the
            // base double-click runs.
            object target = resourceGantt.BorderColorFor(item);
            if (target != null)
            {
                // The owner Gantt is shown first. The time range is then read from this view's own
                // control.
                controller.ShowModelView(!IsInteractive ? ModelViewType.PlanningOwnerGantt : ModelViewType.InteractiveOwnerGantt);
                resourceGantt.IsEnabled().GetTimeRange(out var start, out var end);
                // When there is no view manager, the range step is skipped and execution continues
                // to the base call.
                if (doubleClickHandlers != null)
                {
                    GanttViewBase ownerView = (!IsInteractive) ? doubleClickHandlers.PlanningOwnerGanttView : doubleClickHandlers.InteractiveOwnerGanttView;
                    // A missing owner view ends the method here, so base.ItemDoubleClicked is not
                    // called on this path.
                    if (ownerView == null)
                    {
                        return;
                    }

                    // The owner view receives this view's start and end, the target, and the item
                    // when it is a ScheduleItemBase, or null otherwise.
                    ownerView.ApplyDeferredRange(start, end, target, item as ScheduleItemBase);
                }
            }

            base.ItemDoubleClicked(item);
        }

        /// <summary>
        /// Both creation members forward directly to the view, with no editing-permission check
        /// here.
        /// </summary>
        public override bool CanBeginCreating(object item)
        {
            return resourceGantt.CanBeginCreating(item);
        }

        public override void BeginCreatingCompleted(object item, DateTime start, DateTime end)
        {
            resourceGantt.BeginCreatingCompleted(item, start, end);
        }

        public override void RemoveObjects(IEnumerable<object> items)
        {
            // All removals share one undo scope, which is cancelled when the flag below ends
            // false.
            using (UndoManager.IUndoScope scope = controller.GetProjectContext().UndoManager.CreateScope(null, null))
            {
                bool removed = false;
                foreach (object item in items)
                {
                    // Only TableRow items whose Owner is an AttachedObjectType are removed. Each
                    // is removed by the owner's Name; every other item is skipped here.
                    if (item is TableRow row && row.Owner is AttachedObjectType owner)
                    {
                        // The flag is set to each RemoveResourceItem result in turn, so it holds
                        // the result of the last matching item. It stays false when no item
                        // matched.
                        removed = resourceGantt.RemoveResourceItem(owner.Name, row);
                    }
                }

                if (!removed) scope.Cancel();
            }

            // The base removal runs after the scope is disposed, with the full item list, whether
            // or not the scope was cancelled.
            base.RemoveObjects(items);
        }

        /// <summary>
        /// Returns true only when editing is allowed and the view reports the item as completed.
        /// Because the editing check comes first and &amp;&amp; short-circuits, the view is not
        /// queried when editing is off.
        /// </summary>
        public bool GetObjectColor(object item)
        {
            return controller.GetEngine().IsEditingAllowed() && resourceGantt.IsCompletedFor(item);
        }

        /// <summary>
        /// Uses the same short-circuit gating. SetUserReference is called only when editing is
        /// allowed, and its result is returned.
        /// </summary>
        public bool LinkObjects(object first, object second)
        {
            return controller.GetEngine().IsEditingAllowed() && resourceGantt.SetUserReference(first, second);
        }

        /// <summary>
        /// Builds routing info from the three objects. When the view returns a context, a
        /// RowMoveCommand is executed through the undo manager; a null context does nothing.
        /// </summary>
        public void RelateObjects(object first, object second, object third)
        {
            if (!controller.GetEngine().IsEditingAllowed()) return;
            ServiceContext context = resourceGantt.CreateRoutingInfo(first, second, third);
            if (context != null)
                controller.GetProjectContext().UndoManager.Execute(new RowMoveCommand(runner, context));
        }

        /// <summary>
        /// Both dispatch commands call DispatchRange and differ only in the RuleScope they pass:
        /// Primary here, Alternate below.
        /// </summary>
        public void DispatchRangeCommand(object item, IEnumerable<object> selection, object target, DateTime start,
            DateTime end)
        {
            DispatchRange(item, selection, RuleScope.Primary, target, start, end);
        }

        public void DispatchRangeAlternateCommand(object item, IEnumerable<object> selection, object target, DateTime start,
            DateTime end)
        {
            DispatchRange(item, selection, RuleScope.Alternate, target, start, end);
        }

        /// <summary>
        /// Acts only when editing is allowed and the clicked item is a UsageItem. The selection is
        /// narrowed to UsageItems, then to those sharing the clicked usage's NodeList if it has
        /// one, then to those sharing its RoutingGroup if it has one. Example: with NodeList N and
        /// no RoutingGroup, every selected usage whose NodeList is N is kept, whatever its group.
        /// </summary>
        private void DispatchRange(object item, IEnumerable<object> selection, RuleScope scope, object target, DateTime start, DateTime end)
        {
            if (!controller.GetEngine().IsEditingAllowed()) return;
            if (item is UsageItem usage)
            {
                IEnumerable<UsageItem> usages = selection.OfType<UsageItem>();
                // The Where filters are deferred LINQ. They run when the owner-name sequence
                // passed to the command is enumerated, not at this point.
                if (usage.GetUserReference().NodeList != null)
                    usages = usages.Where(other => other.GetUserReference().NodeList == usage.GetUserReference().NodeList);
                if (usage.GetUserReference().RoutingGroup != null)
                    usages = usages.Where(other => other.GetUserReference().RoutingGroup == usage.GetUserReference().RoutingGroup);
                // The resource passed is ResourceList when that is not blank, and otherwise the
                // single ResourceName. The clicked owner name and the selected owner names are
                // passed separately.
                controller.GetProjectContext().UndoManager.Execute(
                    new RowRescheduleCommand(resourceGantt.IsEnabled(), target, start, end, usage.GetUserReference().OwnerName, usages.Select(other => other.GetUserReference().OwnerName),
                        usage.GetUserReference().NodeList, usage.GetUserReference().RoutingGroup,
                        string.IsNullOrWhiteSpace(usage.GetUserReference().ResourceList) ? usage.GetUserReference().ResourceName : usage.GetUserReference().ResourceList, usage.GetUserReference().SeizeLocation,
                        runner, scope));
            }
        }

        /// <summary>
        /// Runs only when the engine allows clearing. All four lists are emptied inside one undo
        /// scope.
        /// </summary>
        public void ClearAllRows()
        {
            if (!controller.GetEngine().IsClearingAllowed()) return;
            using (controller.GetProjectContext().UndoManager.CreateScope(null, null))
            {
                // Each loop removes from the end so the indexes of rows still to be removed do not
                // shift. With three rows it removes index 2, then 1, then 0.
                for (int i = GetPrimaryRows().Count - 1; i >= 0; i--) GetPrimaryRows().RemoveAt(i);
                for (int j = GetSecondaryRows().Count - 1; j >= 0; j--) GetSecondaryRows().RemoveAt(j);
                for (int k = GetTertiaryRows().Count - 1; k >= 0; k--) GetTertiaryRows().RemoveAt(k);
                for (int l = GetQuaternaryRows().Count - 1; l >= 0; l--) GetQuaternaryRows().RemoveAt(l);
            }
        }

        /// <summary>
        /// Each case sets one flag on the view and then reapplies that row kind's visibility to all
        /// rows. An unknown command still gets the BeginUpdate and EndUpdate pair but changes
        /// nothing.
        /// </summary>
        public void ApplyViewCommand(DorvetecCommand command, bool value)
        {
            // BeginUpdate and EndUpdate bracket the switch. Nothing in between catches exceptions,
            // so if a call throws, EndUpdate is not reached.
            resourceGantt.IsEnabled().BeginUpdate();
            switch (command)
            {
                case DorvetecCommand.GanttViewStateRows:
                    resourceGantt.SetResourceStateRowsShown(value);
                    resourceGantt.ApplyResourceStateVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewExceptionRows:
                    resourceGantt.SetExceptionRowsShown(value);
                    resourceGantt.ApplyExceptionVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewTaskRows:
                    resourceGantt.SetTaskRowsShown(value);
                    resourceGantt.ApplyTaskRowVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewConstraintRows:
                    resourceGantt.SetConstrainedEntityRowsShown(value);
                    resourceGantt.ApplyConstrainedEntityVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewCapacityRows:
                    resourceGantt.SetCapacityRowsShown(value);
                    resourceGantt.ApplyCapacityVisibilityAll();
                    break;
                // Population rows also reapply summary-layer visibility after their own.
                case DorvetecCommand.GanttViewPopulationRows:
                    resourceGantt.SetPopulationRowsShown(value);
                    resourceGantt.ApplyPopulationVisibilityAll();
                    resourceGantt.ApplySummaryLayerVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewSummaryRows:
                    resourceGantt.SetSummaryLayersShown(value);
                    resourceGantt.ApplySummaryLayerVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewTimeIndexedTableRows:
                    resourceGantt.SetTableRowsShown(value);
                    resourceGantt.ApplyTableRowVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewStateStatisticRows:
                    resourceGantt.SetStateRowsShown(value);
                    resourceGantt.ApplyStateRowVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewTaskResourceUsageRows:
                    resourceGantt.SetResourceUsageRowsShown(value);
                    resourceGantt.ApplyUsageVisibilityAll();
                    break;
                case DorvetecCommand.GanttViewTaskConstraintRows:
                    resourceGantt.SetTaskConstraintRowsShown(value);
                    resourceGantt.ApplyConstraintVisibilityAll();
                    break;
            }

            resourceGantt.IsEnabled().EndUpdate();
        }

        /// <summary>
        /// Mirrors the cases of ApplyViewCommand and returns the matching view flag. Any other
        /// command reports false.
        /// </summary>
        public bool GetViewCommandState(DorvetecCommand command)
        {
            switch (command)
            {
                case DorvetecCommand.GanttViewStateRows:
                    return resourceGantt.IsResourceStateRowsShown();
                case DorvetecCommand.GanttViewExceptionRows:
                    return resourceGantt.IsExceptionRowsShown();
                case DorvetecCommand.GanttViewTaskRows:
                    return resourceGantt.IsTaskRowsShown();
                case DorvetecCommand.GanttViewConstraintRows:
                    return resourceGantt.IsConstrainedEntityRowsShown();
                case DorvetecCommand.GanttViewCapacityRows:
                    return resourceGantt.IsCapacityRowsShown();
                case DorvetecCommand.GanttViewPopulationRows:
                    return resourceGantt.IsPopulationRowsShown();
                case DorvetecCommand.GanttViewSummaryRows:
                    return resourceGantt.IsSummaryLayersShown();
                case DorvetecCommand.GanttViewTimeIndexedTableRows:
                    return resourceGantt.IsTableRowsShown();
                case DorvetecCommand.GanttViewStateStatisticRows:
                    return resourceGantt.IsStateRowsShown();
                case DorvetecCommand.GanttViewTaskResourceUsageRows:
                    return resourceGantt.IsResourceUsageRowsShown();
                case DorvetecCommand.GanttViewTaskConstraintRows:
                    return resourceGantt.IsTaskConstraintRowsShown();
                default:
                    return false;
            }
        }

        /// <summary>
        /// A TableRow owned by an AttachedObjectType counts as owned when FindOrAddRow returns true
        /// for the owner's name. Otherwise, including when that call returns false, the base check
        /// decides.
        /// </summary>
        public override bool OwnsObject(object item)
        {
            if (item is TableRow row)
            {
                if (row.Owner is AttachedObjectType owner && resourceGantt.FindOrAddRow(owner.Name)) return true;
            }

            return base.OwnsObject(item);
        }

        /// <summary>
        /// Gives UpdateDisplayToViewState a private method that calls the base implementation, so
        /// it can be passed to the view as a delegate.
        /// </summary>
        private void BaseUpdateDisplayToViewState()
        {
            base.UpdateDisplayToViewState();
        }

        /// <summary>
        /// Adds row visibility and the transporter riders mode to the base Gantt view state. Every
        /// read and write goes straight to the live view's flags.
        /// </summary>
        private class ResourceGanttViewState : GanttViewState
        {
            private readonly ResourceGanttView view;

            public ResourceGanttViewState(ResourceGanttView view, string elementName, ExperimentRunner runner)
                : base(elementName, view, runner)
            {
                this.view = view;
            }

            /// <summary>
            /// True when the base state has data, when the riders mode is non-zero, or when any of
            /// the eleven row kinds is hidden. With every kind shown and mode 0, only the base
            /// state decides.
            /// </summary>
            public override bool HasData => base.HasData || view.TransporterRidersMode() != 0 || !view.IsResourceStateRowsShown() || !view.IsExceptionRowsShown() || !view.IsTaskRowsShown() ||
                !view.IsConstrainedEntityRowsShown() || !view.IsCapacityRowsShown() || !view.IsPopulationRowsShown() || !view.IsSummaryLayersShown() || !view.IsTableRowsShown() || !view.IsStateRowsShown() || !view.IsResourceUsageRowsShown() || !view.IsTaskConstraintRowsShown();

            protected override void WriteToXmlCore(XmlWriter writer)
            {
                base.WriteToXmlCore(writer);
                // The flag is passed by ref to every WriteRowVisibility call and then checked
                // here. The riders branch opens RowVisibility itself when the flag is still false.
                // The closing tag is written only when the flag ends true.
                var flag = false;
                WriteRowVisibility(writer, view.IsResourceStateRowsShown(), "ResourceStateRows", ref flag);
                WriteRowVisibility(writer, view.IsExceptionRowsShown(), "ExceptionRows", ref flag);
                WriteRowVisibility(writer, view.IsTaskRowsShown(), "TaskRows", ref flag);
                WriteRowVisibility(writer, view.IsConstrainedEntityRowsShown(), "ConstraintRows", ref flag);
                WriteRowVisibility(writer, view.IsCapacityRowsShown(), "CapacityRows", ref flag);
                WriteRowVisibility(writer, view.IsPopulationRowsShown(), "PopulationRows", ref flag);
                WriteRowVisibility(writer, view.IsSummaryLayersShown(), "SummaryRows", ref flag);
                WriteRowVisibility(writer, view.IsTableRowsShown(), "TimeIndexedTableRows", ref flag);
                WriteRowVisibility(writer, view.IsStateRowsShown(), "StateStatisticRows", ref flag);
                WriteRowVisibility(writer, view.IsResourceUsageRowsShown(), "TaskResourceUsageRows", ref flag);
                WriteRowVisibility(writer, view.IsTaskConstraintRowsShown(), "TaskConstraintRows", ref flag);
                // A riders mode of 0 writes nothing for riders.
                if (view.TransporterRidersMode() != 0)
                {
                    if (!flag)
                    {
                        // The wrapper element is opened here only when no row entry has already
                        // opened it, so at most one RowVisibility element is started in this
                        // method.
                        writer.WriteStartElement("RowVisibility");
                        flag = true;
                    }

                    XmlHelper.WriteValue(writer, "TransporterRiders", view.TransporterRidersMode());
                }

                if (flag) writer.WriteEndElement();
            }

            protected override bool ReadFromXmlCore(XmlReader reader)
            {
                // When the base read returns true, the RowVisibility container is not tried.
                // Otherwise the result is whether that container was read, with its children
                // handled by ReadRowVisibility.
                return base.ReadFromXmlCore(reader) ||
                    XmlHelper.ReadContainer(reader, "RowVisibility", ReadRowVisibility, null);
            }

            /// <summary>
            /// The element names must match those written by WriteToXmlCore, or saved settings are
            /// not restored. These setters change only flags; the Apply...VisibilityAll calls made
            /// by ApplyViewCommand are not made here.
            /// </summary>
            private void ReadRowVisibility(XmlReader reader)
            {
                XmlHelper.ReadValue(reader, "ResourceStateRows", SetResourceStateRows);
                XmlHelper.ReadValue(reader, "ExceptionRows", SetExceptionRows);
                XmlHelper.ReadValue(reader, "TaskRows", SetTaskRows);
                XmlHelper.ReadValue(reader, "ConstraintRows", SetConstraintRows);
                XmlHelper.ReadValue(reader, "CapacityRows", SetCapacityRows);
                XmlHelper.ReadValue(reader, "PopulationRows", SetPopulationRows);
                XmlHelper.ReadValue(reader, "SummaryRows", SetSummaryRows);
                XmlHelper.ReadValue(reader, "TimeIndexedTableRows", SetTimeIndexedTableRows);
                XmlHelper.ReadValue(reader, "StateStatisticRows", SetStateStatisticRows);
                XmlHelper.ReadValue(reader, "TaskResourceUsageRows", SetTaskResourceUsageRows);
                XmlHelper.ReadValue(reader, "TaskConstraintRows", SetTaskConstraintRows);
                // The riders value is read as a GanttViewTransporterRidersVisibility value and
                // passed to SetTransporterRiders.
                XmlHelper.ReadValue<ResourceGanttView.GanttViewTransporterRidersVisibility>(reader, "TransporterRiders", SetTransporterRiders);
            }

            /// <summary>
            /// Each setter passes one read value to the matching view flag. Some names differ:
            /// ConstraintRows sets constrained-entity rows, SummaryRows sets summary layers,
            /// TimeIndexedTableRows sets table rows and StateStatisticRows sets state rows.
            /// </summary>
            private void SetResourceStateRows(bool value)
            {
                view.SetResourceStateRowsShown(value);
            }

            private void SetExceptionRows(bool value)
            {
                view.SetExceptionRowsShown(value);
            }

            private void SetTaskRows(bool value)
            {
                view.SetTaskRowsShown(value);
            }

            private void SetConstraintRows(bool value)
            {
                view.SetConstrainedEntityRowsShown(value);
            }

            private void SetCapacityRows(bool value)
            {
                view.SetCapacityRowsShown(value);
            }

            private void SetPopulationRows(bool value)
            {
                view.SetPopulationRowsShown(value);
            }

            private void SetSummaryRows(bool value)
            {
                view.SetSummaryLayersShown(value);
            }

            private void SetTimeIndexedTableRows(bool value)
            {
                view.SetTableRowsShown(value);
            }

            private void SetStateStatisticRows(bool value)
            {
                view.SetStateRowsShown(value);
            }

            /// <summary>
            /// TaskResourceUsageRows maps to the view's resource-usage rows flag, the same flag
            /// that ApplyViewCommand sets for GanttViewTaskResourceUsageRows.
            /// </summary>
            private void SetTaskResourceUsageRows(bool value)
            {
                view.SetResourceUsageRowsShown(value);
            }

            private void SetTaskConstraintRows(bool value)
            {
                view.SetTaskConstraintRowsShown(value);
            }

            /// <summary>
            /// The enum value is passed to the view unchanged, with no range check in this class.
            /// </summary>
            private void SetTransporterRiders(ResourceGanttView.GanttViewTransporterRidersVisibility visibility)
            {
                view.SetTransporterRidersMode(visibility);
            }
        }
    }
}
