/*
 * Holds a binding list that adds one computed column, two undoable Gantt edit actions, and two
 * abstract log presenters. RowMoveCommand and RowRescheduleCommand capture every value they need
 * when they are built. Do and Undo then replay the same Gantt move and data updates with old and
 * new values swapped, or with the rule scope flipped. ResourceInfoLogPresenter and
 * ResourceStateLogPresenter share one design over different record and expression types. Every
 * filter call resets all filter fields, sets one kind of filter, writes a bracketed filter string
 * to the log view and calls FilterChanged. OnNeedFilteredList then applies the same filter in
 * memory whenever the base supplies no filtered list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AddInRegistry;
using App.Bindings;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Interop;
using App.Model;
using App.Properties;
using App.ResourceLogs;
using App.Support2;
using App.ViewStates;
using Commands;
using Csv;
using PropertyGrid;

namespace App.Caching
{
    /// <summary>
    /// Editable binding list whose property descriptors also include the hidden, read-only
    /// WorkDayEndDateDescriptor.
    /// </summary>
    internal class ExtendedBindingList : EditableBindingList
    {
        internal ExtendedBindingList(IBindingList list, ProjectController controller, PropertyGridContext context = null) : base(list, controller, context)
        {
        }

        /// <summary>
        /// Runs the base first, so the extra descriptor is appended after every descriptor the base
        /// adds.
        /// </summary>
        protected override void AddMoreDescriptors(List<PropertyDescriptor> descriptors)
        {
            base.AddMoreDescriptors(descriptors);
            descriptors.Add(new WorkDayEndDateDescriptor());
        }
    }
}

namespace App.Caching
{
    /// <summary>
    /// Undoable move of a Gantt row item to another row, together with up to two value changes in
    /// runner data. The values come from a ServiceContext, and the first and second tables are each
    /// optional.
    /// </summary>
    internal class RowMoveCommand : IUndoableAction
    {
        /// <summary>
        /// All fields are readonly and set once in the constructor, so Do and Undo always replay
        /// the values captured at creation.
        /// </summary>
        private readonly ExperimentRunner runner;
        private readonly string itemName;
        private readonly string firstKey;
        private readonly string firstTable;
        private readonly string firstOldValue;
        private readonly string firstNewValue;
        private readonly string secondKey;
        private readonly string secondTable;
        private readonly string secondColumn;
        private readonly string firstColumn;
        private readonly string secondOldValue;
        private readonly string secondNewValue;
        private readonly IGanttControl ganttControl;
        private readonly object rowItem;
        private readonly object originalRow;
        private readonly object newRow;

        /// <summary>
        /// Slot order does not follow field order: secondColumn comes from Slot08 and firstColumn
        /// from Slot09. Changing the slot mapping means checking these pairs.
        /// </summary>
        public RowMoveCommand(ExperimentRunner runner, ServiceContext context)
        {
            this.runner = runner;
            itemName = context.Slot01();
            firstKey = context.Slot02();
            firstTable = context.Slot03();
            firstOldValue = context.Slot04();
            firstNewValue = context.Slot05();
            secondKey = context.Slot06();
            secondTable = context.Slot07();
            secondColumn = context.Slot08();
            firstColumn = context.Slot09();
            secondOldValue = context.Slot10();
            secondNewValue = context.Slot11();
            ganttControl = context.Slot12();
            rowItem = context.Slot13();
            originalRow = context.Slot14();
            newRow = context.Slot15();
        }

        /// <summary>
        /// Each data update runs only when its table name is non-null. The first goes through
        /// GetEntityLists().A and the second through GetReportViews().MovePlannedEntity, both with
        /// (old, new). The Gantt row move always runs last, whether or not any table is set.
        /// </summary>
        public void Do()
        {
            if (firstTable != null)
                runner.GetEntityLists().A(itemName, firstKey, firstOldValue, firstNewValue, firstTable, firstColumn);
            if (secondTable != null)
                runner.GetReportViews().MovePlannedEntity(itemName, secondKey, secondOldValue, secondNewValue, secondTable, secondColumn);
            ganttControl.MoveRowItemToNewRow(rowItem, newRow);
        }

        /// <summary>
        /// Same calls as Do with old and new swapped, and the row returned to originalRow. Example:
        /// with firstOldValue "R1" and firstNewValue "R2", Do passes ("R1", "R2") and Undo passes
        /// ("R2", "R1").
        /// </summary>
        public void Undo()
        {
            if (firstTable != null)
                runner.GetEntityLists().A(itemName, firstKey, firstNewValue, firstOldValue, firstTable, firstColumn);
            if (secondTable != null)
                runner.GetReportViews().MovePlannedEntity(itemName, secondKey, secondNewValue, secondOldValue, secondTable, secondColumn);
            ganttControl.MoveRowItemToNewRow(rowItem, originalRow);
        }

        /// <summary>
        /// The label uses only itemName and the first table's old and new values, as format
        /// arguments 0, 1 and 2. The second table's change does not appear in it.
        /// </summary>
        public override string ToString()
        {
            return string.Format(LocalizedStrings.MoveItemToNewRow(), itemName, firstOldValue, firstNewValue);
        }
    }

    /// <summary>
    /// Undoable move of a Gantt row item to a new start time. It then applies an ordering relative
    /// to related items to either a data table or the entity layers.
    /// </summary>
    internal class RowRescheduleCommand : IUndoableAction
    {
        private readonly IGanttControl ganttControl;
        private readonly object rowItem;
        private readonly DateTime newStart;
        private readonly DateTime originalStart;
        private readonly string itemName;
        private readonly IEnumerable<string> relatedItems;
        private readonly string tableName;
        private readonly string tableKey;
        private readonly string listName;
        private readonly string listKey;
        private readonly ExperimentRunner runner;
        private readonly RuleScope scope;

        /// <summary>
        /// A blank or whitespace-only tableName or tableKey is stored as null. Do and Undo then
        /// take the entity-layers path for "   " as well as for null. listName and listKey are
        /// stored unchanged.
        /// </summary>
        public RowRescheduleCommand(IGanttControl ganttControl, object rowItem, DateTime newStart, DateTime originalStart, string itemName, IEnumerable<string> relatedItems, string tableName, string tableKey, string listName, string listKey, ExperimentRunner runner, RuleScope scope)
        {
            this.ganttControl = ganttControl;
            this.rowItem = rowItem;
            this.newStart = newStart;
            this.originalStart = originalStart;
            this.itemName = itemName;
            this.relatedItems = relatedItems;
            this.tableName = string.IsNullOrWhiteSpace(tableName) ? null : tableName;
            this.tableKey = string.IsNullOrWhiteSpace(tableKey) ? null : tableKey;
            this.listName = listName;
            this.listKey = listKey;
            this.runner = runner;
            this.scope = scope;
        }

        /// <summary>
        /// The Gantt item moves first. Exactly one of the two data paths then runs, chosen only by
        /// whether tableName is null.
        /// </summary>
        public void Do()
        {
            ganttControl.MoveRowItemTo(rowItem, newStart);
            if (tableName != null)
            {
                runner.GetDataTables().ApplyRescheduledOrder(itemName, relatedItems, tableName, tableKey, scope);
            }
            else
            {
                runner.GetEntityLayers().ApplyDependencies(itemName, relatedItems, listName, listKey, scope);
            }
        }

        /// <summary>
        /// Restores originalStart and reapplies the same related items with the scope flipped. eeQ
        /// becomes Cov, and any other value becomes eeQ. Example: Do with Cov is undone with eeQ,
        /// and Do with eeQ is undone with Cov.
        /// </summary>
        public void Undo()
        {
            ganttControl.MoveRowItemTo(rowItem, originalStart);
            if (tableName != null)
            {
                runner.GetDataTables().ApplyRescheduledOrder(itemName, relatedItems, tableName, tableKey, scope == RuleScope.eeQ ? RuleScope.Cov : RuleScope.eeQ);
            }
            else
            {
                runner.GetEntityLayers().ApplyDependencies(itemName, relatedItems, listName, listKey, scope == RuleScope.eeQ ? RuleScope.Cov : RuleScope.eeQ);
            }
        }

        /// <summary>
        /// relatedItems is enumerated by both Any and Join, so it must be non-null. Example:
        /// itemName "A" with related items "B" and "C" under eeQ formats the before-text with "A"
        /// and "B, C". With related items but a scope other than eeQ or Cov, the method falls
        /// through to the empty string.
        /// </summary>
        public override string ToString()
        {
            if (relatedItems.Any())
            {
                switch (scope)
                {
                    case RuleScope.eeQ:
                        return string.Format(LocalizedStrings.MoveItemAroundOthersBefore(), itemName, string.Join(", ", relatedItems));

                    case RuleScope.Cov:
                        return string.Format(LocalizedStrings.MoveItemAroundOthersAfter(), itemName, string.Join(", ", relatedItems));
                }
            }
            else
            {
                return string.Format(LocalizedStrings.MoveItemAroundOthers(), itemName);
            }
            return string.Empty;
        }
    }
}

namespace App.ResourceLogs
{
    /// <summary>
    /// Abstract presenter for the resource info log over ResourceRecord2 rows. It manages
    /// InfoLogExpression columns, a single active filter, column selection and CSV export.
    /// </summary>
    internal abstract class ResourceInfoLogPresenter : LogViewBase<ResourceRecord2, ResourceRecordList2, InfoLogExpression>, IDisposable
    {
        /// <summary>
        /// filterString is the text handed to the log view. resourceNameFilter, or filterExpression
        /// with filterValue, drive the in-memory filter in OnNeedFilteredList. ResetFilter clears
        /// all four before any new filter is set.
        /// </summary>
        private string filterString;
        private string resourceNameFilter;
        private InfoLogExpression filterExpression;
        private string filterValue;

        /// <summary>
        /// Registers OnGridObjectChanged with GetAppUI().A. Dispose removes it again through
        /// ReleaseHandlers.
        /// </summary>
        public ResourceInfoLogPresenter(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
            GetAppUI().A(new Action<IGridObject>(OnGridObjectChanged));
        }

        public void Dispose()
        {
            ReleaseHandlers(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregisters only when disposing is true. A call with false leaves the handler
        /// registered.
        /// </summary>
        protected virtual void ReleaseHandlers(bool disposing)
        {
            if (disposing)
                GetAppUI().a(new Action<IGridObject>(OnGridObjectChanged));
        }

        /// <summary>
        /// Re-read from the current project on every access rather than cached.
        /// </summary>
        public override IBindingList Log => GetLogsFrom(GetProject()).h();

        public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetResourceInfoLog();

        public override LogExpressionCollection<InfoLogExpression> LogExpressions => GetProject().GetFacilityModel().GetInfoLogExpressions();

        /// <summary>
        /// The new expression is added by executing an AddItemCommand through
        /// GetProjectContext().HUX, not by changing the collection directly.
        /// </summary>
        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<InfoLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetInfoLogExpressions(), LocalizedStrings.AddResourceInfoLogExpression()));
        }

        /// <summary>
        /// Removal needs an active expression owned by SelectionContext. An expression selected
        /// from another context cannot be removed here.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        /// <summary>
        /// Clears activeExpression after executing, so a second call without a new selection
        /// removes nothing. When removal is not allowed the call does nothing.
        /// </summary>
        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<InfoLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetInfoLogExpressions(), activeExpression as InfoLogExpression, LocalizedStrings.RemoveResourceInfoLogExpression()));
                activeExpression = null;
            }
        }

        /// <summary>
        /// The active expression is cleared first, so a null name, a false GetEnvironment().P(), or
        /// no exact name match all leave it null. The first expression with an equal name wins. The
        /// result, even null, is passed to GetAppUI().A, and a column-selection request is raised
        /// only when a match was found.
        /// </summary>
        public override void ColumnSelected(string columnName)
        {
            activeExpression = null;
            if (columnName != null && GetEnvironment().P())
            {
                foreach (InfoLogExpression expression in GetProject().GetFacilityModel().GetInfoLogExpressions())
                {
                    if (expression.GetName() == columnName)
                    {
                        activeExpression = expression;
                        break;
                    }
                }
            }
            GetAppUI().A(activeExpression, SelectionContext);
            if (activeExpression != null)
                RaiseColumnNeedsSelected(activeExpression.GetName());
        }

        /// <summary>
        /// Reacts only to InfoLogExpression items, asking the view to select the column named after
        /// the expression.
        /// </summary>
        private void OnGridObjectChanged(IGridObject item)
        {
            if (item is InfoLogExpression expression)
                RaiseColumnNeedsSelected(expression.GetName());
        }

        /// <summary>
        /// A non-null base result always wins. Otherwise the rows from CurrentLog() are filtered
        /// with LINQ Where, which is deferred. The returned sequence therefore reads the filter
        /// fields each time it is enumerated, not when it is built.
        /// </summary>
        protected override IEnumerable<ResourceRecord2> OnNeedFilteredList()
        {
            IEnumerable<ResourceRecord2> filtered = base.OnNeedFilteredList();
            if (filtered != null)
                return filtered;
            IEnumerable<ResourceRecord2> rows = CurrentLog().AsEnumerable<ResourceRecord2>();
            if (!string.IsNullOrWhiteSpace(resourceNameFilter))
                rows = rows.Where(MatchesResourceName);
            if (filterExpression != null)
                rows = rows.Where(MatchesExpressionValue);
            return rows;
        }

        /// <summary>
        /// Does nothing without a host window or when the save dialog returns null. Example default
        /// name: project "Plant" with prefix "Run1" gives "Plant Run1 Resource Info Log.csv". Only
        /// the rows from OnNeedFilteredList are written, separated by the character from
        /// GetProjectContext().A().bB(). OpenLink runs after the stream is closed, even when no
        /// stream was created.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string fileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, $"{GetProject().Name} {LogNamePrefix} Resource Info Log.csv", FileFilterKind.Option0);
                if (fileName != null)
                {
                    using (Stream stream = GetAppUI().GetHostWindow().CreateWriteStream(fileName))
                    {
                        if (stream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().A().bB();
                            CsvExporter.A(CurrentLog(), OnNeedFilteredList(), stream, separator, CsvExporter.CsvOptions.etL, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(fileName);
                }
            }
        }

        /// <summary>
        /// Single quotes are doubled inside the quoted value. Example: "Line'2" gives
        /// [ResourceName] = 'Line''2'. A null name yields [ResourceName] = '' and leaves the
        /// in-memory name filter off, because IsNullOrWhiteSpace is true for null.
        /// </summary>
        internal void FilterByResourceName(string resourceName)
        {
            ResetFilter();
            resourceNameFilter = resourceName;
            filterString = $"[{"ResourceName"}] = '{resourceName?.Replace("'", "''")}'";
            if (GetLogView() != null)
                GetLogView().FilterString = filterString;
            FilterChanged();
        }

        /// <summary>
        /// expression must be non-null because its name is read for the column. The name is
        /// inserted between brackets unchanged, while the value is quoted and escaped. Example:
        /// expression "Zone" with value "A" gives [Zone] = 'A'.
        /// </summary>
        internal void FilterByExpression(InfoLogExpression expression, string value)
        {
            ResetFilter();
            filterExpression = expression;
            filterValue = value;
            filterString = $"[{expression.GetName()}] = '{value?.Replace("'", "''")}'";
            if (GetLogView() != null)
                GetLogView().FilterString = filterString;
            FilterChanged();
        }

        /// <summary>
        /// Clears the fields and the view's filter text, then calls FilterChanged so listeners
        /// refresh to the unfiltered rows.
        /// </summary>
        internal void ClearFilter()
        {
            ResetFilter();
            if (GetLogView() != null)
                GetLogView().FilterString = null;
            FilterChanged();
        }

        /// <summary>
        /// Clearing all four fields here is what keeps a name filter and an expression filter from
        /// ever being active together.
        /// </summary>
        private void ResetFilter()
        {
            filterString = null;
            resourceNameFilter = null;
            filterExpression = null;
            filterValue = null;
        }

        public override string GetFilterString()
        {
            return filterString;
        }

        /// <summary>
        /// When a log view exists, its FilterString decides, so a filter typed directly into the
        /// view also counts. Otherwise the stored filterString decides, and whitespace-only text
        /// counts as no filter.
        /// </summary>
        internal bool HasActiveFilter()
        {
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : filterString);
        }

        public override string Description => LocalizedStrings.kZ();

        /// <summary>
        /// Always a one-element array, which holds null when no expression is active.
        /// </summary>
        public override IEnumerable<object> SelectedObjects => new object[] { activeExpression };

        public override bool OwnsObject(object item)
        {
            return item is InfoLogExpression;
        }

        /// <summary>
        /// The context argument is not used. Only InfoLogExpression items are accepted, and
        /// accepting one also asks the view to select its column.
        /// </summary>
        public override bool SelectObject(object item, string context)
        {
            if (item is InfoLogExpression)
            {
                activeExpression = item as InfoLogExpression;
                RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }
            return false;
        }

        private bool MatchesResourceName(ResourceRecord2 row)
        {
            return NameComparer.a(row.ResourceName, resourceNameFilter);
        }

        /// <summary>
        /// A row whose expression value is null never matches. Other values are compared through
        /// their ToString text against filterValue.
        /// </summary>
        private bool MatchesExpressionValue(ResourceRecord2 row)
        {
            object value = row.GetExpressionValue(filterExpression, GetProject());
            if (value == null)
                return false;
            return NameComparer.a(value.ToString(), filterValue);
        }
    }
}

namespace App.ResourceLogs
{
    /// <summary>
    /// Abstract presenter for the resource state log over IResourceStateRecordImpl rows and
    /// ResourceStateLogExpression columns. Its filter fields, export, selection and disposal follow
    /// the same rules as ResourceInfoLogPresenter.
    /// </summary>
    internal abstract class ResourceStateLogPresenter : LogViewBase<IResourceStateRecordImpl, ResourceStateLog, ResourceStateLogExpression>, IDisposable
    {
        private string filterString;
        private string resourceNameFilter;
        private ResourceStateLogExpression filterExpression;
        private string filterValue;

        /// <summary>
        /// Registers OnGridObjectChanged with GetAppUI().A. ReleaseHandlers(true) removes it
        /// through GetAppUI().a.
        /// </summary>
        public ResourceStateLogPresenter(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
            GetAppUI().A(new Action<IGridObject>(OnGridObjectChanged));
        }

        public void Dispose()
        {
            ReleaseHandlers(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseHandlers(bool disposing)
        {
            if (disposing)
                GetAppUI().a(new Action<IGridObject>(OnGridObjectChanged));
        }

        /// <summary>
        /// Taken from GetLogsFrom(GetProject()).c() on every access, so it follows the current
        /// project.
        /// </summary>
        public override IBindingList Log => GetLogsFrom(GetProject()).c();

        public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetResourceStateLog();

        public override LogExpressionCollection<ResourceStateLogExpression> LogExpressions => GetProject().GetFacilityModel().GetResourceStateExpressions();

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<ResourceStateLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetResourceStateExpressions(), LocalizedStrings.AddResourceStateLogExpression()));
        }

        /// <summary>
        /// Same ownership rule as the info presenter: only an expression owned by SelectionContext
        /// can be removed.
        /// </summary>
        public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<ResourceStateLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetResourceStateExpressions(), activeExpression as ResourceStateLogExpression, LocalizedStrings.RemoveResourceStateLogExpression()));
                activeExpression = null;
            }
        }

        /// <summary>
        /// Clears the selection first. Only an exact name match under a true GetEnvironment().P()
        /// selects an expression, and the first match wins.
        /// </summary>
        public override void ColumnSelected(string columnName)
        {
            activeExpression = null;
            if (columnName != null && GetEnvironment().P())
            {
                foreach (ResourceStateLogExpression expression in GetProject().GetFacilityModel().GetResourceStateExpressions())
                {
                    if (expression.GetName() == columnName)
                    {
                        activeExpression = expression;
                        break;
                    }
                }
            }
            GetAppUI().A(activeExpression, SelectionContext);
            if (activeExpression != null)
                RaiseColumnNeedsSelected(activeExpression.GetName());
        }

        private void OnGridObjectChanged(IGridObject item)
        {
            if (item is ResourceStateLogExpression expression)
                RaiseColumnNeedsSelected(expression.GetName());
        }

        /// <summary>
        /// The base filtered list wins when non-null. Otherwise the deferred Where filters read the
        /// current field values each time the sequence is enumerated.
        /// </summary>
        protected override IEnumerable<IResourceStateRecordImpl> OnNeedFilteredList()
        {
            IEnumerable<IResourceStateRecordImpl> filtered = base.OnNeedFilteredList();
            if (filtered != null)
                return filtered;
            IEnumerable<IResourceStateRecordImpl> rows = CurrentLog().AsEnumerable<IResourceStateRecordImpl>();
            if (!string.IsNullOrWhiteSpace(resourceNameFilter))
                rows = rows.Where(MatchesResourceName);
            if (filterExpression != null)
                rows = rows.Where(MatchesExpressionValue);
            return rows;
        }

        /// <summary>
        /// Writes only the currently filtered rows. The default name ends in "Resource State
        /// Log.csv" after the project name and LogNamePrefix.
        /// </summary>
        internal void ExportLog()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                string fileName = GetAppUI().GetHostWindow().GetSaveFileName(FileDialogMode.Option5, $"{GetProject().Name} {LogNamePrefix} Resource State Log.csv", FileFilterKind.Option0);
                if (fileName != null)
                {
                    using (Stream stream = GetAppUI().GetHostWindow().CreateWriteStream(fileName))
                    {
                        if (stream != null)
                        {
                            char separator = GetAppUI().GetProjectContext().A().bB();
                            CsvExporter.A(CurrentLog(), OnNeedFilteredList(), stream, separator, CsvExporter.CsvOptions.etL, null);
                        }
                    }
                    GetAppUI().GetHostWindow().OpenLink(fileName);
                }
            }
        }

        /// <summary>
        /// ResourceName is written literally here. The resulting text matches the info presenter's
        /// format, for example [ResourceName] = 'Line''2'.
        /// </summary>
        internal void FilterByResourceName(string resourceName)
        {
            ResetFilter();
            resourceNameFilter = resourceName;
            filterString = $"[ResourceName] = '{resourceName?.Replace("'", "''")}'";
            if (GetLogView() != null)
                GetLogView().FilterString = filterString;
            FilterChanged();
        }

        /// <summary>
        /// expression must be non-null. Its name becomes the bracketed column, and the value's
        /// single quotes are doubled.
        /// </summary>
        internal void FilterByExpression(ResourceStateLogExpression expression, string value)
        {
            ResetFilter();
            filterExpression = expression;
            filterValue = value;
            filterString = $"[{expression.GetName()}] = '{value?.Replace("'", "''")}'";
            if (GetLogView() != null)
                GetLogView().FilterString = filterString;
            FilterChanged();
        }

        internal void ClearFilter()
        {
            ResetFilter();
            if (GetLogView() != null)
                GetLogView().FilterString = null;
            FilterChanged();
        }

        /// <summary>
        /// Clears every filter field, so at most one filter kind is active after any Filter call.
        /// </summary>
        private void ResetFilter()
        {
            filterString = null;
            resourceNameFilter = null;
            filterExpression = null;
            filterValue = null;
        }

        public override string GetFilterString()
        {
            return filterString;
        }

        /// <summary>
        /// Uses the view's filter text when a view exists, and the stored string otherwise.
        /// Whitespace-only text means no filter.
        /// </summary>
        internal bool HasActiveFilter()
        {
            return !string.IsNullOrWhiteSpace(GetLogView() != null ? GetLogView().FilterString : filterString);
        }

        public override string Description => LocalizedStrings.LB();

        public override IEnumerable<object> SelectedObjects => new object[] { activeExpression };

        public override bool OwnsObject(object item)
        {
            return item is ResourceStateLogExpression;
        }

        /// <summary>
        /// Ignores context and accepts only ResourceStateLogExpression, asking the view to select
        /// that expression's column.
        /// </summary>
        public override bool SelectObject(object item, string context)
        {
            if (item is ResourceStateLogExpression)
            {
                activeExpression = item as ResourceStateLogExpression;
                RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }
            return false;
        }

        private bool MatchesResourceName(IResourceStateRecordImpl row)
        {
            return NameComparer.a(row.ResourceName, resourceNameFilter);
        }

        /// <summary>
        /// A null expression value never matches. Other values are compared through ToString
        /// against filterValue.
        /// </summary>
        private bool MatchesExpressionValue(IResourceStateRecordImpl row)
        {
            object value = row.GetExpressionValue(filterExpression, GetProject());
            if (value == null)
                return false;
            return NameComparer.a(value.ToString(), filterValue);
        }
    }
}
