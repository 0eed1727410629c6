/*
 * Runs a tabbed view over the facility model's table collection. It keeps per-table event
 * subscriptions and a snapshot list in step with that collection, and passes table additions,
 * changes and removals to an attached ITableViewHost. It tracks one selection at a time (a table,
 * a property, a state variable, a column target or a raw object array) and raises a callback each
 * time that selection changes. It imports and exports tables in groups ordered by model
 * inheritance, records finished imports as commands, filters visible tabs by category, saves and
 * restores the view layout as XML, and rewrites reference-column bindings when tables or
 * properties are renamed or removed. Most view work needs SetTableView to have attached a host
 * first; without one these calls return null or do nothing, and a layout read from XML waits in
 * pendingViewState until a host arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Adapters;
using App.Commands;
using App.Definitions;
using App.Edits;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Model;
using App.ModelHelper;
using App.Properties;
using App.Support2;
using App.Tables;
using App.ViewStates;
using Commands;
using Parsing;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using StepDefinitions;
using Targets;
using ValueProviders;
using XmlHelper = Parsing.XmlHelper;

namespace App.Commands.Tables;

internal abstract class TableSelectionControllerBase : ListViewBase<Table2>, IViewPersistable
{
    /// <summary>
    /// Fixed table names that the auto-import pairs look up with FindTable; each pair acts only
    /// when a table of that exact name exists in the collection.
    /// </summary>
    private static readonly string AverageDailyUsageTableName = "AverageDailyUsage";

    private static readonly string DecoupledLeadTimesTableName = "DecoupledLeadTimes";

    private static readonly string BufferZoneSizesTableName = "BufferZoneSizes";

    private static readonly string QualifiedSpikeDemandTableName = "QualifiedSpikeDemand";

    /// <summary>
    /// The runner passed to the constructor; its facility model supplies the table collection, the
    /// selection context and the bulk-update scope, and its state-changed event triggers a refresh
    /// of all views.
    /// </summary>
    private readonly ExperimentRunner model;
    private readonly TableCollection tables;

    /// <summary>
    /// Mirrors the table collection in the same order while a host is attached. ItemDeleted events
    /// report only an index, and by then the table is gone from the collection, so the removed
    /// table can be found only in this copy. It is empty while no host is attached.
    /// </summary>
    private readonly List<Table2> tablesSnapshot = new List<Table2>();

    private ITableViewHost viewHost;

    /// <summary>
    /// At most one of these three fields and resolvedSelection is non-null after any Select method
    /// or SetSelection runs, because each of those methods sets one field and nulls the other
    /// three.
    /// </summary>
    private PropertyDefinition selectedProperty;
    private StateVariable2 selectedDataItem;
    private TableTarget selectedTarget;
    private object[] resolvedSelection;
    /// <summary>
    /// The array most recently passed to ApplySelection; SelectedObjects exposes it, or an empty
    /// sequence before the first selection.
    /// </summary>
    private object[] currentSelection;
    private Action<object[]> selectionChanged;
    private string category;
    /// <summary>
    /// Layout read from XML and not yet applied. It holds the layout until a host is attached, and
    /// RestorePendingViewState clears it once applied; while it is set, the SelectedCategory getter
    /// reports its category.
    /// </summary>
    private LayoutDocument pendingViewState;

    /// <summary>
    /// Picks the value source used for each row binding list CreateRowBindingList builds, and
    /// chooses the branch GetCellValue takes.
    /// </summary>
    public abstract Table2.ValueSource TableViewType { get; }

    public abstract string EmptyNotification { get; }

    #region Context Help ID

    /// <summary>
    /// Passed as the context id to every ImportFromProvider call this controller starts, whether
    /// through ImportTables or ImportSelectedTable.
    /// </summary>
    protected abstract LogLevel2 ImportReasonContext { get; }

    #endregion

    /// <summary>
    /// Name of the XML element that wraps the layout on write; ReadFromXml expects the same name,
    /// so derived classes must return a stable value.
    /// </summary>
    public abstract string ViewStateXmlElementName { get; }

    #region Constructors and Finalizers
    /// <summary>
    /// Subscribes the rename, attribute-changed and record-added handlers on every table that
    /// exists at construction; tables added later are subscribed in OnTablesListChanged, and
    /// Dispose removes the handlers from the tables present at that time.
    /// </summary>
    protected TableSelectionControllerBase(ProjectController app, ExperimentRunner model) : base(app)
    {
        this.model = model;

        tables = this.model.GetFacilityModel().GetTables();
        foreach (Table2 table in tables)
        {
            table.AddRenamed(OnTableNameChanged);
            table.AddAttributeChanged(OnPropertyRenamed);
            table.AddRecordAdded(OnPropertyRemoved);
        }
    }
    #endregion

    protected List<Table2> GetTablesSnapshot() => tablesSnapshot;

    protected ExperimentRunner GetModel() => model;

    public TableCollection GetTables() => tables;

    public Table2 GetSelectedTable() => GetSelectedItem();

    /// <summary>
    /// The base list view binds directly to the live table collection, so collection events drive
    /// both the base list and OnTablesListChanged.
    /// </summary>
    protected override IBindingList ListViewItemsCore => GetTables();

    #region Data Binding

    /// <summary>
    /// Validator for the go-to-row prompt: returns null for a 1-based row number inside the row
    /// count of ad(), else an error text. With 5 rows, 1 through 5 pass, while 0 and 6 give the
    /// out-of-range message.
    /// </summary>
    internal string GetRowValidationError(int line)
    {
        if (line <= ad().Rows.Count && line > 0)
        {
            return null;
        }
        return LocalizedStrings.Error_GoToTableRow_IndexOutOfRange();
    }

    /// <summary>
    /// The prompt calls GetRowValidationError while the user types, and the result is checked again
    /// here. The upper bound is the count from currentTable.GetNameStore().d(), while the row
    /// itself is read from ad().Rows. The selection reaches the host only when one is attached.
    /// </summary>
    public void PromptForRowSelection(System.Drawing.Point point)
    {
        int? selectedLine = eIB.GetHostWindow().PromptForInteger(LocalizedStrings.GoToRow_TitleText(), LocalizedStrings.GoToRow_Prompt(), point, null, GetRowValidationError);
        if (selectedLine.HasValue && selectedLine > 0)
        {
            Table2 currentTable = ad();
            if (selectedLine <= currentTable.GetNameStore().d().Count)
            {
                // selectedLine minus 1 because the selectedLine is 1-based.
                TableRow selectedRow = ad().Rows[selectedLine.Value - 1] as TableRow;
                if (currentTable != null && selectedRow != null)
                {
                    TableViewHost?.SelectRow(currentTable, selectedRow);
                }
            }
        }
    }
    #endregion

    #region Handlers

    /// <summary>
    /// Snapshot is filled before subscribing, so the first ListChanged event finds indexes that
    /// line up with the collection.
    /// </summary>
    private void AttachListHandlers()
    {
        tablesSnapshot.Clear();
        tablesSnapshot.AddRange(tables);

        tables.ListChanged += OnTablesListChanged;
    }

    /// <summary>
    /// Clears the snapshot together with unsubscribing, which keeps the snapshot empty for as long
    /// as no host is attached.
    /// </summary>
    private void DetachListHandlers()
    {
        tablesSnapshot.Clear();

        tables.ListChanged -= OnTablesListChanged;
    }

    /// <summary>
    /// Chooses the kind a host receives with a table. cmG when the engine check on eIB reports
    /// false, cmf for a table not owned by SelectionContext, otherwise cmF. A null eIB makes the
    /// first test compare null with false, which fails, so ownership alone decides.
    /// </summary>
    private TableKind GetTableKind(Table2 table)
    {
        if (eIB?.GetEngine().O() == false)
        {
            return TableKind.cmG;
        }

        if (!table.IsOwnedBy(SelectionContext))
        {
            return TableKind.cmf;
        }

        return TableKind.cmF;
    }

    /// <summary>
    /// Keeps host, subscriptions and snapshot in step with the collection. Added and deleted tables
    /// gain or lose their three handlers here, and the snapshot is edited at the same index the
    /// event reports.
    /// </summary>
    private void OnTablesListChanged(object sender, ListChangedEventArgs e)
    {
        switch (e.ListChangedType)
        {
            case ListChangedType.ItemAdded:
                Table2 tblAdded = tables[e.NewIndex];
                if (viewHost != null) viewHost.TableAdded(tblAdded, GetTableKind(tblAdded), TableChangeKind.cmH);
                tblAdded.AddRenamed(OnTableNameChanged);
                tblAdded.AddAttributeChanged(OnPropertyRenamed);
                tblAdded.AddRecordAdded(OnPropertyRemoved);
                tablesSnapshot.Insert(e.NewIndex, tblAdded);
                break;
            case ListChangedType.ItemChanged:
                Table2 tblChanged = tables[e.NewIndex];
                if (viewHost != null) viewHost.TableChanged(tblChanged);
                // Only a change to the property named "Category" re-evaluates tab visibility and
                // the current selection; other item changes just refresh the host.
                if (e.PropertyDescriptor?.Name == "Category") OnTableCategoryChanged(tblChanged);
                break;
            case ListChangedType.ItemMoved:
                // Moves are not handled, since the snapshot and host tab order would need
                // reordering; a collection that raises ItemMoved stops here with an exception.
                throw new NotSupportedException();

            case ListChangedType.ItemDeleted:
                // Read from the snapshot rather than the collection, because the deleted table is
                // no longer at this index in the collection.
                Table2 tblDel = tablesSnapshot[e.NewIndex];
                if (viewHost != null) viewHost.TableRemoved(tblDel);
                tblDel.RemoveRenamed(OnTableNameChanged);
                tblDel.RemoveAttributeChanged(OnPropertyRenamed);
                tblDel.RemoveRecordAdded(OnPropertyRemoved);
                tablesSnapshot.RemoveAt(e.NewIndex);
                break;
            // A reset rebuilds the snapshot from the collection and sends TableChanged for every
            // table. Hosts get no TableAdded or TableRemoved here, and per-table handlers are not
            // changed.
            case ListChangedType.Reset:

                tablesSnapshot.Clear();
                tablesSnapshot.AddRange(tables);

                foreach (Table2 table in tablesSnapshot)
                {
                    viewHost?.TableChanged(table);
                }
                break;
        }
    }

    /// <summary>
    /// Handles three transitions. Non-null to null unsubscribes and empties the snapshot. Null to
    /// non-null subscribes and fills it. Non-null to another non-null swaps the host without
    /// resubscribing. Whenever the new host is non-null, every table is announced to it with cmg
    /// and any pending layout is then applied, so that layout can refer to tabs the host already
    /// has.
    /// </summary>
    public virtual void SetTableView(ITableViewHost viewManager)
    {
        if (viewManager == null && viewHost != null)
        {
            DetachListHandlers();
            model?.RemoveStateChanged3(OnModelRefreshed);
        }

        bool shouldSetLocationListHandler = viewManager != null && viewHost == null;

        viewHost = viewManager;

        if (shouldSetLocationListHandler)
        {
            AttachListHandlers();
        }

        if (viewHost != null)
        {
            foreach (Table2 table in tables)
            {
                viewHost.TableAdded(table, GetTableKind(table), TableChangeKind.cmg);
            }
            RestorePendingViewState();
        }

        // The refresh handler is added on each attach and removed on detach and on dispose, so
        // repeated attach and detach cycles keep a single subscription.
        if (shouldSetLocationListHandler && model != null)
        {
            model.AddStateChanged3(OnModelRefreshed);
        }
    }

    protected ITableViewHost TableViewHost => viewHost;
    protected ITableViewHost TableView => TableViewHost;

    /// <summary>
    /// When a derived class returns false, the Select methods skip the eIB.A call but still store
    /// the selection and raise selectionChanged.
    /// </summary>
    protected virtual bool DoAppUISelectionOfDefinitionalObjects => true;

    /// <summary>
    /// Selection callbacks run inside ApplySelection, before the other selection fields are nulled,
    /// so a handler that reads SelectedDataItem or SelectedTarget still sees the earlier values.
    /// </summary>
    public void SelectProperty(PropertyDefinition definition)
    {
        selectedProperty = definition;

        if (DoAppUISelectionOfDefinitionalObjects && ad() != null)
        {
            // Check if UI selection of definition is enabled and then set the selection.
            eIB.A(ad().GetPropertyWrapper(selectedProperty), ad()?.GetScopeContext().GetTableDefinition(), ad()?.IsOwnedBy(GetModel().GetFacilityModel()) == false);
        }

        PropertyDefinition[] hold = [selectedProperty];
        ApplySelection(hold);

        selectedDataItem = null;
        selectedTarget = null;
        resolvedSelection = null;
    }

    /// <summary>
    /// Same order as SelectProperty: the state variable is stored, passed through eIB.A when
    /// enabled and ad() is non-null, raised as a one-element array, and only then are the other
    /// selections cleared.
    /// </summary>
    public void SelectDataItem(StateVariable2 dataDefinition)
    {
        selectedDataItem = dataDefinition;

        if (DoAppUISelectionOfDefinitionalObjects && ad() != null)
        {
            // Check if UI selection of definition is enabled and then set the selection.
            eIB.A(ad().GetStateWrapper(selectedDataItem), (PropertyGridContext)ad()?.GetScopeContext().GetStateDefinition(), ad()?.IsOwnedBy(GetModel().GetFacilityModel()) == false);
        }

        StateVariable2[] hold = [selectedDataItem];
        ApplySelection(hold);

        selectedProperty = null;
        selectedTarget = null;
        resolvedSelection = null;
    }

    /// <summary>
    /// Unlike SelectProperty and SelectDataItem, the eIB.A call here depends only on
    /// DoAppUISelectionOfDefinitionalObjects and not on ad() being non-null.
    /// </summary>
    public void SelectObject2(TableTarget bul)
    {
        selectedTarget = bul;

        if (DoAppUISelectionOfDefinitionalObjects)
        {
            eIB.A(ad().GetColumnWrapper(selectedTarget), ad()?.GetScopeContext().GetTableDefinition(), ad()?.IsOwnedBy(GetModel().GetFacilityModel()) == false);
        }

        TableTarget[] hold = [selectedTarget];
        ApplySelection(hold);

        selectedProperty = null;
        selectedDataItem = null;
        resolvedSelection = null;
    }

    /// <summary>
    /// With the default true, the call is ignored while a property, state variable or target is
    /// selected, so a raw object selection cannot replace a definition selection. Passing false
    /// forces the replacement. For example, after SelectProperty(p), SetSelection(objs) changes
    /// nothing, while SetSelection(objs, false) selects objs and nulls p.
    /// </summary>
    public void SetSelection(object[] selObjects, bool clearPreviousResolvedDefinition = true)
    {
        if (clearPreviousResolvedDefinition)
        {
            if (selectedProperty != null || selectedDataItem != null || selectedTarget != null)
            {
                return;
            }
        }

        resolvedSelection = selObjects;

        eIB.A(resolvedSelection, ad() is not null ? ad().GetScopeContext().GetTableDefinition() : null);
        ApplySelection(resolvedSelection); // passing the selected object to the event

        selectedProperty = null;
        selectedDataItem = null;
        selectedTarget = null;
    }

    /// <summary>
    /// A non-null definition selection means the base already holds the table, so resetting to null
    /// first gives the base a real change. ApplySelection then raises [definition] even when
    /// definition is null, which sends a one-element array containing null.
    /// </summary>
    public override void SelectItem(Table2 definition)
    {
        // always fire the selection event, even if definition is unchanged
        if (selectedProperty != null || selectedDataItem != null || selectedTarget != null)
        {
            base.SelectItem(null);
        }

        base.SelectItem(definition);
        Table2[] hold = [definition];
        ApplySelection(hold);

        selectedProperty = null;
        selectedDataItem = null;
        selectedTarget = null;
        resolvedSelection = null;
    }

    protected override PropertyGridContext ObjectSelectionContext => model.GetFacilityModel();

    internal Table2 SelectedItem => GetSelectedItem();
    internal PropertyDefinition SelectedProperty => selectedProperty;
    internal StateVariable2 SelectedDataItem => selectedDataItem;
    internal StateVariable2 SelectedState => selectedDataItem;
    internal TableTarget SelectedTarget => selectedTarget;
    internal object[] ResolvedSelection => resolvedSelection;

    /// <summary>
    /// Never null for callers: before any selection it yields an empty sequence.
    /// </summary>
    public override IEnumerable<object> SelectedObjects => currentSelection ?? Enumerable.Empty<object>();

    protected void ApplySelection(object[] selObjects)
    {
        currentSelection = selObjects;
        RaiseSelectionChanged(currentSelection);
    }

    /// <summary>
    /// Lock-free subscription: reads the delegate, builds the combined one, and installs it only if
    /// the field still holds what was read. When another thread changed it in between,
    /// CompareExchange returns a different value and the loop retries with the new one.
    /// </summary>
    public void AddSelectionChangedHandler(Action<object[]> value)
    {
        Action<object[]> action;
        Action<object[]> value2;
        do
        {
            action = selectionChanged;
            value2 = (Action<object[]>)Delegate.Combine(action, value);
        }
        while (System.Threading.Interlocked.CompareExchange(ref selectionChanged, value2, action) != action);
    }

    /// <summary>
    /// Same compare-and-retry loop as AddSelectionChangedHandler, with Delegate.Remove; removing a
    /// handler that is not subscribed leaves the delegate as it was.
    /// </summary>
    public void RemoveSelectionChangedHandler(Action<object[]> value)
    {
        Action<object[]> action;
        Action<object[]> value2;
        do
        {
            action = selectionChanged;
            value2 = (Action<object[]>)Delegate.Remove(action, value);
        }
        while (System.Threading.Interlocked.CompareExchange(ref selectionChanged, value2, action) != action);
    }

    private void RaiseSelectionChanged(object[] objs)
    {
        if (selectionChanged != null)
        {
            selectionChanged(objs);
        }
    }
    #endregion

    #region Table public methods
    #region Remove Rows
    /// <summary>
    /// True only when the table is given, owned by SelectionContext, a host is attached and the
    /// host agrees that rows can be removed; with no host it is always false.
    /// </summary>
    internal bool CanRemoveTable(Table2 gridTableSource)
    {
        return gridTableSource != null
            && gridTableSource.IsOwnedBy(SelectionContext)
            && viewHost != null
            && viewHost.CanRemoveRows(gridTableSource);
    }

    internal void RemoveSelectedRows(Table2 gridTableSource)
    {
        if (viewHost != null)
        {
            viewHost.RemoveSelectedRows(gridTableSource);
        }
    }
    #endregion

    internal bool CanInsertRow(Table2 gridTableSource)
    {
        return gridTableSource != null
            && gridTableSource.IsOwnedBy(SelectionContext)
            && viewHost != null
            && viewHost.CanInsertRow(gridTableSource);
    }

    /// <summary>
    /// The host insert runs inside a refresh batch from eIB; with no host, the batch is opened and
    /// closed with no insert.
    /// </summary>
    internal void InsertRow(Table2 gridTableSource)
    {
        using (eIB.BeginRefreshBatch())
        {
            if (viewHost != null)
            {
                viewHost.InsertRow(gridTableSource);
            }
        }
    }

    /// <summary>
    /// Wraps the table's binding list for the current TableViewType, so literal and computed views
    /// of the same table get different row sources.
    /// </summary>
    public IBindingList CreateRowBindingList(Table2 sT_)
    {
        return new EditableBindingList(sT_.CreateBindingList(TableViewType), eIB, null);
    }

    public IDisposable BeginTableImport(Table2 table) => BeginBulkDataLoad(table);

    /// <summary>The bulk load scope of a table (BeginBulkDataLoad), as the clear-rows command holds it round each table it empties.</summary>
    public IDisposable D(Table2 table) => BeginBulkDataLoad(table);

    /// <summary>
    /// Returns null when no host is attached. Callers put the result in a using statement, which in
    /// C# simply skips disposal of a null value, so no check is needed.
    /// </summary>
    public IDisposable BeginBulkDataLoad(Table2 table)
    {
        if (viewHost != null)
        {
            return viewHost.BulkDataLoaderFor(table);
        }

        return null;
    }

    /// <summary>
    /// Both filter queries return null without a host, rather than an empty filter or an empty row
    /// set.
    /// </summary>
    public string GetFilterText(Table2 table)
    {
        return viewHost is null ? null : viewHost.GetFilterOf(table);
    }

    public IEnumerable GetFilteredRows(Table2 table)
    {
        return viewHost is null ? null : viewHost.GetFilteredRowsOf(table);
    }

    /// <summary>
    /// Round-trips the host layout: captures it, turns off filtering on every table layout, clears
    /// filter text as well when showAll is true, and restores it. Any layout still pending from XML
    /// is applied afterwards and takes precedence.
    /// </summary>
    public void RefreshViewState(bool showAll = false)
    {
        if (viewHost is null) return;
        LayoutDocument tableView = new();
        viewHost.GetViewState(tableView);

        foreach (TableLayout tableData in tableView.Tables)
        {
            tableData.SetFilterEnabled(false);
            if (showAll) tableData.SetFilter(string.Empty);
        }

        viewHost.RestoreViewState(tableView);
        RestorePendingViewState();
    }
    #endregion

    #region Operations

    /// <summary>
    /// Orders tables by the given sequence, groups them by parent model, and sorts the groups so
    /// that a model whose CompareInheritance against another reports Simulation comes after it. For
    /// example, when A.CompareInheritance(B) is Simulation, the comparer returns 1 and the group
    /// for A follows the group for B. Models with the same guid or no such relation compare as 0,
    /// and LINQ OrderBy is stable, so those groups keep their first-appearance order.
    /// </summary>
    private static IOrderedEnumerable<IGrouping<FacilityModel, Table2>> GroupTablesByModel
        (ProjectController app, IEnumerable<Table2> tables, IEnumerable<string>? tableImportExportSequence = null)
    {
        return TableCollection.OrderTablesBySequence(tables, tableImportExportSequence)
            .GroupBy(table => table.Parent)
            .OrderBy(group => group.Key, Comparer<FacilityModel>.Create((FacilityModel model1, FacilityModel model2) =>
            {
                // compare parents of two models
                if (model1.HasSameGuid(model2)) return 0;
                var dependency1 = model1.CompareInheritance(model2);
                var dependency2 = model2.CompareInheritance(model1);

                if (dependency1 == FacilityModel.FacilityRelation.Simulation) return 1;
                if (dependency2 == FacilityModel.FacilityRelation.Simulation) return -1;
                return 0;
            }));
    }

    /// <summary>
    /// A table can be imported only when it is owned by the context, has an import binding and
    /// belongs to an input scope.
    /// </summary>
    private static bool CanImportTable(Table2 atble_, PropertyGridContext uiSelectionContext_)
    {
        return atble_.IsOwnedBy(uiSelectionContext_)
            && atble_.HasImportBinding()
            && atble_.GetScopeContext().IsInput();
    }

    private static bool CanExportTable(Table2 atble_, PropertyGridContext uiSelectionContext_)
    {
        return atble_.IsOwnedBy(uiSelectionContext_) && atble_.HasExportBinding();
    }

    /// <summary>
    /// Returns null when the project is not loaded, when the active run's model is read-only, when
    /// a table import is incomplete (after reporting it) and on success. It returns a message only
    /// when an import scope reports IsCompleted, and that return comes before any command is
    /// recorded, so commands gathered for earlier groups are dropped.
    /// </summary>
    internal static string? ImportTables(
        bool shouldAskForFullImport
            , IEnumerable<Table2> atbles
            , ProjectController app
            , PropertyGridContext uiSelectionContext_
            , Func<Table2, IDisposable?>? bulkDataLoaderFunc
            , IEnumerable<string>? tableImportExportSequence
            , LogLevel2 contextId
        )
    {
        if (app.GetProjectContext().A() is null)
        {
            return null; // Model is not loaded
        }

        if (app.ActiveRun != null && ReadOnlyGuard.IsReadOnly(app.ActiveRun.GetFacilityModel()))
        {
            return null; // Table are not enabled for the primary data source.
        }

        List<GroupMembershipCommand> atCollections = [];
        bool hasIncompleteImport = false;

        using (app.GetHostWindow()?.NotifyInLongOperation())
        {
            using (app.BeginRefreshBatch())
            {
                // Groups run in inheritance order, so a model's tables are imported only after the
                // groups that sort before it.
                foreach (IGrouping<FacilityModel, Table2> element in GroupTablesByModel(app, atbles, tableImportExportSequence))
                {
                    var model = element.First().Parent;

                    // The import scope receives every importable table in atbles, not only this
                    // group's; the loop below then imports just this group's tables.
                    using (ModelHelperAddInManager.TableImportScope resultOfImportFlow =
                        model.GetProjectSaver()
                        .BeginTablesImport(app.GetProjectContext().A(), model, [.. atbles.Where(table => CanImportTable(table, uiSelectionContext_))], TableImportReason.UI, null))
                    {
                        if (resultOfImportFlow.IsCompleted())
                        {
                            return resultOfImportFlow.FailureMessage; // finish with interruption
                        }

                        using (model.BeginBulkUpdate())
                        {
                            using (model.Runtime?.GetValidationErrors()?.b())
                            {
                                using (model.BeginBatch())
                                {
                                    // One cache is shared by all tables of this group and disposed
                                    // once the group ends; each group gets a new one.
                                    using (DataCache addInDataCache_ = new())
                                    {
                                        foreach (var table in element)
                                        {
                                            if (!CanImportTable(table, uiSelectionContext_)) continue;

                                            // The row list is copied before the import so the
                                            // recorded command can keep the rows as they were;
                                            // without full-import recording no copy is made.
                                            List<TableRow>? previousRows = shouldAskForFullImport ? [.. table.GetNameStore().d()] : null;
                                            bool hasErrors = table.GetScopeContext().GetPropertyDefinitionCount() > 0;

                                            Table2.ImportAttemptResult importState = default;
                                            // bulkDataLoaderFunc may be null or may return null,
                                            // and either way the import runs without a bulk-load
                                            // scope.
                                            using (bulkDataLoaderFunc is not null ? bulkDataLoaderFunc(table) : null)
                                            {
                                                importState = table.ImportFromProvider(TableImportReason.UI, contextId, addInDataCache_, null);
                                            }

                                            if (!importState.Complete) // A table import was incomplete
                                            {
                                                // report error if client doesn't abort
                                                if (app.GetHostWindow() is not null)
                                                {
                                                    // show message, if there is no message then show a default message.
                                                    if (string.IsNullOrWhiteSpace(importState.Message)) app.GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataImportFailed(), table.Name), false);
                                                    else app.GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataImportFailedWithReason(), table.Name, importState.Message), false);
                                                }

                                                hasIncompleteImport = true;
                                                // An incomplete table ends the whole import: this
                                                // break leaves the table loop and the check below
                                                // leaves the group loop. Commands already gathered
                                                // are still recorded, and the method returns null.
                                                break; // Breaks the foreach loop for tables.
                                            }

                                            // Cancelled imports are left out of the recorded
                                            // commands, so only tables whose data actually changed
                                            // get one.
                                            if (!importState.Cancelled && shouldAskForFullImport)
                                            {
                                                atCollections.Add(new GroupMembershipCommand(app, table, previousRows ?? [], hasErrors));
                                            }
                                        }

                                        if (hasIncompleteImport) break;  // Breaks the foreach loop for elements.
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // One command is recorded as it is. Several are wrapped in a CompositeCommand whose text
        // carries the summed counts and the joined names. For example, counts 10 and 5 for tables
        // "A" and "B" give 15 and "A, B".
        if (atCollections.Count == 1) app.GetProjectContext().HUX.Record(atCollections[0], null, null);
        else if (atCollections.Count > 1)
        {
            long allDetailsCount = atCollections.Sum(command => command.GetCount());
            string[] names = atCollections.Select(command => command.GetName()).ToArray();
            string namesList = string.Join(", ", names);
            app.GetProjectContext().HUX.Record(new CompositeCommand([.. atCollections], string.Format(LocalizedStrings.ImportGridDataMultiple(), allDetailsCount, namesList), null), null, null);
        }

        return null; // SUCCESS
    }

    /// <summary>
    /// Imports every table in this controller's collection with bulk-load scopes from the host. The
    /// import status is cleared only on success, while an error message is shown through the host
    /// window.
    /// </summary>
    public void ImportAllTables(bool shouldAskForFullImport)
    {
        ShowImportStatus(LocalizedStrings.jC());

        string? importErrorMsg = ImportTables(shouldAskForFullImport, GetTables()
            , aD(), SelectionContext, CreateBulkLoader, GetTables().GetImportSequence(), ImportReasonContext);

        if (importErrorMsg != null)
        {
            aD().GetHostWindow().NotifyError(importErrorMsg, false);
        }
        else
        {
            SetImportStatus(string.Empty, ScriptLanguage.CSharp);
        }
    }

    /// <summary>
    /// Only tables whose import binding uses the same add-in as fileBinding take part; import order
    /// still follows the collection's import sequence.
    /// </summary>
    public void ImportTablesForBinding(bool shouldAskForFullImport, NamedDataBinding fileBinding)
    {
        ShowImportStatus(string.Format(LocalizedStrings.jD(), fileBinding.Name));

        IEnumerable<Table2> binaryDependentTables =
            GetTables().Where<Table2>(aAfk => aAfk.ImportBinding?.AddIn == fileBinding.AddIn);

        string? importErrorMsg =
            ImportTables(shouldAskForFullImport, binaryDependentTables
            , aD(), SelectionContext, table => BeginBulkDataLoad(table), GetTables().GetImportSequence(), ImportReasonContext)
            ;

        if (importErrorMsg != null)
        {
            aD().GetHostWindow().NotifyError(importErrorMsg, false);
        }
        else
        {
            SetImportStatus(string.Empty, ScriptLanguage.CSharp);
        }
    }

    /// <summary>
    /// Status text goes through GetModel().A; showing a message uses ScriptLanguage.Default, while
    /// clearing passes an empty string with ScriptLanguage.CSharp.
    /// </summary>
    private void SetImportStatus(string msg, ScriptLanguage type)
    {
        GetModel().A(msg, type);
    }
    private void ShowImportStatus(string msg)
    {
        SetImportStatus(msg, ScriptLanguage.Default);
    }

    /// <summary>
    /// Export status counterpart of SetImportStatus, sent through GetModel().a with the same
    /// Default and CSharp convention.
    /// </summary>
    private void SetExportStatus(string msg, ScriptLanguage type)
    {
        GetModel().a(msg, type);
    }
    private void ShowExportStatus(string msg)
    {
        SetExportStatus(msg, ScriptLanguage.Default);
    }
    #endregion

    #region Export
    public void ExportTables(bool shouldAskForFullExport)
    {
        ExportAllTables(TableExportReason.UI);
    }

    /// <summary>
    /// Exports all tables of the runner's facility model, with that facility model itself as the
    /// ownership context.
    /// </summary>
    public static string[] ExportTablesForModel(ProjectController app, ExperimentRunner astNode, bool CallInDiarectionOfNode = true)
    {
        return RunTableExport(TableExportReason.UI, app,
            astNode.GetFacilityModel().GetTables(), astNode.GetFacilityModel(), astNode.GetFacilityModel()?.GetTables()?.GetExportSequence(), CallInDiarectionOfNode);
    }

    /// <summary>
    /// Same as ExportTablesForModel, limited to tables whose active export binding uses the same
    /// add-in as fileBinding.
    /// </summary>
    public static string[] ExportTablesForBinding(ProjectController app, ExperimentRunner astNode, NamedDataBinding fileBinding, bool CallInDiarectionOfNode = true)
    {
        Func<Table2, bool> exportFilter =
            it => it.ActiveExportBinding?.AddIn == fileBinding.AddIn;

        return RunTableExport(TableExportReason.UI, app,
            astNode.GetFacilityModel().GetTables().Where(exportFilter), astNode.GetFacilityModel(), astNode.GetFacilityModel()?.GetTables()?.GetExportSequence(), CallInDiarectionOfNode);
    }

    public void SaveTables()
    {
        ExportAllTables(TableExportReason.UI_CsvWithData);
    }

    /// <summary>
    /// Same table set as ExportTablesForModel, but exported with UI_CsvWithData as the reason.
    /// </summary>
    public static string[] SaveTablesForModel(ProjectController app, ExperimentRunner astNode, bool CallInDiarectionOfNode = true)
    {
        return RunTableExport(TableExportReason.UI_CsvWithData, app,
            astNode.GetFacilityModel().GetTables(), astNode.GetFacilityModel(), astNode.GetFacilityModel()?.GetTables()?.GetExportSequence(), CallInDiarectionOfNode);
    }

    public static string[] SaveTablesForBinding(ProjectController app, ExperimentRunner astNode, NamedDataBinding fileBinding, bool CallInDiarectionOfNode = true)
    {
        Func<Table2, bool> exportFilter =
            it => it.ActiveExportBinding?.AddIn == fileBinding.AddIn;

        return RunTableExport(TableExportReason.UI_CsvWithData, app,
            astNode.GetFacilityModel().GetTables().Where(exportFilter), astNode.GetFacilityModel(), astNode.GetFacilityModel()?.GetTables()?.GetExportSequence(), CallInDiarectionOfNode);
    }

    /// <summary>
    /// Exports group by group in inheritance order through one cache shared by every group.
    /// Complete tables with no message are collected by name. When CallInDiarectionOfNode is true,
    /// each group's names go to its model's A call and the list is then cleared, so the result
    /// holds only names from a group cut short by an error. When it is false, names from all groups
    /// accumulate and are returned.
    /// </summary>
    internal static string[] RunTableExport
        (TableExportReason seriesType, ProjectController app, IEnumerable<Table2> tables, PropertyGridContext uiSelectionContext_, IEnumerable<string>? exportSequence, bool CallInDiarectionOfNode = true)
    {
        bool error = false;

        List<string> exportList = new();
        using (app.GetHostWindow()?.NotifyInLongOperation())
        {
            using (app.BeginRefreshBatch())
            {
                var srt_tables_collections_ = GroupTablesByModel(app, tables, exportSequence);

                using (DataCache addInDataCache_ = new())
                {
                    foreach (IGrouping<FacilityModel, Table2> alltables in srt_tables_collections_)
                    {
                        ExportRunContext? contextHelpResponse_ = null;

                        try
                        {
                            // With debugging on and at least one export script, an interactive run
                            // context is set up for the first export script and passed on to the
                            // group's A call; the finally block disposes it.
                            if (alltables.Key.IsDebuggingEnabled() && alltables.Key.GetExportScripts().Count > 0)
                            {
                                contextHelpResponse_ = new(ExperimentRunner.RunMode.InteractiveMode, alltables.Key);
                                contextHelpResponse_.GetRunState(alltables.Key.GetExportScripts()[0]);
                                alltables.Key.Runtime.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
                            }

                            var model = alltables.First().Parent;

                            foreach (var table in alltables)
                            {
                                if (!CanExportTable(table, uiSelectionContext_)) continue;
                                try
                                {
                                    ExportResult resultLW = table.ExportToCache(seriesType, addInDataCache_);
                                    if (!resultLW.Complete)
                                    {
                                        // report error if client doesn't abort
                                        if (app.GetHostWindow() is not null)
                                        {
                                            // An incomplete export reports the failure, sets error
                                            // and stops this group's loop; the check after the
                                            // loop then stops all later groups.
                                            if (string.IsNullOrWhiteSpace(resultLW.Message)) app.GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataExportFailed(), table.Name), false);
                                            else app.GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataExportFailedWithReason(), table.Name, resultLW.Message), false);
                                        }

                                        error = true; // export was interrupted
                                        break;
                                    }

                                    // A complete result with a message is shown as information,
                                    // and that table's name is not collected, so it is left out of
                                    // the A call.
                                    if (resultLW.Complete)
                                    {
                                        if (app.GetHostWindow() is not null && string.IsNullOrWhiteSpace(resultLW.Message) == false)
                                        {
                                            app.GetHostWindow().NotifyInformation(string.Format(LocalizedStrings.GridDataExportWarning(), table.Name, resultLW.Message), false);
                                        }

                                        if (resultLW.Complete && string.IsNullOrEmpty(resultLW.Message))
                                        {
                                            exportList.Add(table.Name);
                                        }
                                    }
                                }
                                catch (GalteZa.DorvetecRuntimeException se)
                                {
                                    app.GetHostWindow()?.NotifyError(se.Message, false);
                                }
                                catch (GalteZa.DorvetecGridDataExporterDataNotReadyException ge)
                                {
                                    app.GetHostWindow()?.NotifyError(ge.Message, false);
                                }
                            }

                            if (error) break;

                            if (CallInDiarectionOfNode && exportList.Count > 0)
                            {
                                string s = model.A(seriesType, [.. exportList], null, contextHelpResponse_);
                                if (!string.IsNullOrEmpty(s))
                                {
                                    app.GetHostWindow()?.NotifyError(s, false);
                                }
                                exportList.Clear();
                            }
                        }
                        finally
                        {
                            contextHelpResponse_?.Dispose();
                        }
                    }
                }
            }
        }

        return [.. exportList];
    }

    /// <summary>
    /// Runs the export over this controller's tables and discards the returned names; the status is
    /// cleared whether or not the export failed.
    /// </summary>
    private void ExportAllTables(TableExportReason exportType)
    {
        ShowExportStatus(LocalizedStrings.Jz());
        RunTableExport(exportType, aD(), GetTables(), SelectionContext, GetTables().GetExportSequence());
        SetExportStatus(string.Empty, ScriptLanguage.CSharp);
    }

    #endregion

    #region Binding operations
    /// <summary>
    /// The active import binding changes only for a table from ad() that is owned by
    /// SelectionContext and belongs to an input scope; a null binding is ignored.
    /// </summary>
    public void SetActiveBinding(NamedDataBinding file)
    {
        if (ad() != null
            && ad().IsOwnedBy(SelectionContext)
            && ad().GetScopeContext().IsInput())
        {
            Table2 sT_ = ad();
            if (file != null)
            {
                SetActiveBindingOf(sT_, file);
            }
        }
    }

    /// <summary>
    /// The change goes through ChangeValue with the label, old binding, new binding and a setter,
    /// so the binding is set by that call and not assigned here.
    /// </summary>
    protected void SetActiveBindingOf(Table2 node, NamedDataBinding fileBinding)
    {
        eIB.GetProjectContext().HUX.ChangeValue(node, "active binding", node.ImportBinding, fileBinding, (Table2 atble_, NamedDataBinding tbi) => atble_.SetImportBinding(tbi));
    }

    /// <summary>
    /// Unlike SetActiveBinding, there is no input-scope check, so export bindings can be set on
    /// non-input tables owned by the context.
    /// </summary>
    public void SetActiveExportBinding(NamedDataBinding file)
    {
        if (ad() != null
            && ad().IsOwnedBy(SelectionContext))
        {
            Table2 sT_ = ad();
            if (file != null)
            {
                SetExportBinding(eIB, sT_, file);
            }
        }
    }

    internal static void SetExportBinding(ProjectController app, Table2 sT_, NamedDataBinding file)
    {
        app.GetProjectContext().HUX.ChangeValue(sT_, "active export binding", sT_.ActiveExportBinding, file, (Table2 atble_, NamedDataBinding tbi) => atble_.SetActiveExportBinding(tbi));
    }
    #endregion

    #region UI

    /// <summary>
    /// exportWith decides whether the import is recorded as a command. The run context is created
    /// before the read-only check, so the using statement disposes it even on that early return.
    /// Tables without an import binding pass through the refresh batch and nothing is imported.
    /// </summary>
    public void ImportSelectedTable(Table2 t, bool exportWith)
    {
        if (aD().GetProjectContext().A() is null)
        {
            return; // Model is not loaded
        }

        using (ExportRunContext cc = new ExportRunContext(ExperimentRunner.RunMode.InteractiveMode, t.Parent))
        {
            if (ReadOnlyGuard.IsReadOnly(GetModel().GetFacilityModel()))
            {
                return; // Table are not enabled for the primary data source.
            }

            if (t.Parent.IsDebuggingEnabled())
            {
                // Uses the first script entry whose frequency is not Never; if every entry is
                // Never, no entry is attached and the runtime mode is left unchanged.
                ImportScriptItem jY = t.Parent.GetImportScripts().FirstOrDefault<ImportScriptItem>(it => it.GetRunFrequency() != RunFrequency.Never);
                if (jY != null)
                {
                    cc.GetRunState(jY);
                    t.Parent.Runtime.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
                }
            }

            using (eIB.BeginRefreshBatch())
            {
                if (t.HasImportBinding())
                {
                    ShowImportStatus(string.Format(LocalizedStrings.jc(), t.Name));

                    // Rows are copied before the import only when a command will be recorded, so
                    // that the command holds the earlier contents.
                    var previousRows = exportWith ? new List<TableRow>(t.GetNameStore().d()) : null;
                    var hasErrors = t.GetScopeContext().GetPropertyDefinitionCount() > 0;

                    var model = t.Parent;

                    Table2.ImportAttemptResult importState = default;

                    using (aD().GetHostWindow()?.NotifyInLongOperation())
                    {
                        using (ModelHelperAddInManager.TableImportScope resultOfImportFlow =
                            model.GetProjectSaver()
                            .BeginTablesImport(aD().GetProjectContext().A(), model, new Table2[] { t }, TableImportReason.UI, cc))
                        {
                            // When the import scope reports IsCompleted, its non-empty failure
                            // message is shown and the method returns before any import, leaving
                            // the import status as it was.
                            if (resultOfImportFlow.IsCompleted())
                            {
                                if (string.IsNullOrEmpty(resultOfImportFlow.FailureMessage) == false)
                                {
                                    aD().GetHostWindow()?.NotifyError(resultOfImportFlow.FailureMessage, false);
                                }
                                return;
                            }

                            using (BeginBulkDataLoad(t))
                            {
                                // No shared cache is passed here, unlike ImportTables, and the
                                // bulk-load scope is null when no host is attached.
                                importState = t.ImportFromProvider(TableImportReason.UI
                                    , ImportReasonContext, null, cc);
                            }
                        }
                    }

                    if (!importState.Complete) // A table import was incomplete
                    {
                        // report error if client doesn't abort
                        if (aD().GetHostWindow() is not null)
                        {
                            // show message, if there is no message then show a default message,
                            if (string.IsNullOrWhiteSpace(importState.Message)) aD().GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataImportFailed(), t.Name), false);
                            else aD().GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataImportFailedWithReason(), t.Name, importState.Message), false);
                        }
                    }
                    else if (!importState.Cancelled)
                    {
                        if (exportWith)
                        {
                            aD().GetProjectContext().HUX.Record(new GroupMembershipCommand(aD(), t, previousRows ?? [], hasErrors), null, null);
                        }

                        SetImportStatus(string.Empty, ScriptLanguage.CSharp);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Exports in two stages. ExportToCache runs first with no shared cache. Then, only for a
    /// complete result with no message, the parent model's A call runs with this one table name. An
    /// exception in the first stage leaves s null, which skips the second stage. A complete result
    /// with a message shows nothing here, unlike RunTableExport.
    /// </summary>
    public void ExportSelectedTable(Table2 t, bool exportWith)
    {
        if (t.HasExportBinding())
        {
            TableExportReason exportType = exportWith ? TableExportReason.UI_CsvWithData : TableExportReason.UI;
            ExportResult s = null;
            try
            {
                ShowExportStatus(string.Format(LocalizedStrings.jB(), t.Name));
                s = t.ExportToCache(exportType, null);
                if (!s.Complete)
                {
                    if (aD().GetHostWindow() is not null) // report error if client doesn't abort
                    {
                        // show message, if there is no message then show a default message,
                        if (string.IsNullOrWhiteSpace(s.Message)) aD().GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataExportFailed(), t.Name), false);
                        else aD().GetHostWindow().NotifyError(string.Format(LocalizedStrings.GridDataExportFailedWithReason(), t.Name, s.Message), false);
                    }
                }
            }
            catch (GalteZa.DorvetecRuntimeException se)
            {
                aD().GetHostWindow()?.NotifyError(se.Message, false);
            }
            catch (GalteZa.DorvetecGridDataExporterDataNotReadyException ge)
            {
                aD().GetHostWindow()?.NotifyError(ge.Message, false);
            }
            if (s != null && s.Complete && string.IsNullOrEmpty(s.Message))
            {
                ExportRunContext? cc = null;
                try
                {
                    // Same debug setup as RunTableExport: the first export script gets an
                    // interactive run context, which the finally block disposes.
                    if (t.Parent.IsDebuggingEnabled() && t.Parent.GetExportScripts().Count > 0)
                    {
                        cc = new ExportRunContext(ExperimentRunner.RunMode.InteractiveMode, t.Parent);
                        cc.GetRunState(t.Parent.GetExportScripts()[0]);
                        t.Parent.Runtime.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
                    }
                    string err = t.Parent.A(exportType, [t.Name], null, cc);

                    if (!string.IsNullOrEmpty(err))
                        aD().GetHostWindow()?.NotifyError(err, false);
                }
                finally { cc?.Dispose(); }
            }
            SetExportStatus(string.Empty, ScriptLanguage.CSharp);
        }
    }
    #endregion

    #region Category
    /// <summary>
    /// Null or whitespace-only categories count as untagged, so a collection of untagged tables has
    /// no categories.
    /// </summary>
    internal bool HasCategories()
    {
        foreach (Table2 table in GetTables())
        {
            if (!string.IsNullOrWhiteSpace(table.Category))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Categories are trimmed and null becomes empty, and the set removes duplicates. For example,
    /// tables tagged " A", "A" and null give {"A", ""}, so the empty entry appears whenever any
    /// table is untagged.
    /// </summary>
    internal IEnumerable<string> GetCategories()
    {
        var categories = new HashSet<string>();

        foreach (Table2 t in GetTables())
        {
            categories.Add(t.Category?.Trim() ?? "");
        }

        return [.. categories];
    }

    /// <summary>
    /// Null => show All
    /// 
    /// An empty value => Show untagged (where Category == null or empty)! 
    /// </summary>
    public string SelectedCategory
    {
        get => pendingViewState?.SelectedTableCategory ?? category;
        // An unchanged value is ignored, as is a non-null value not found by GetCategories. Null
        // is always accepted and shows every table; any accepted change refilters tabs and may
        // change the selected table.
        set
        {
            if (category == value) return;
            if (value is not null && !GetCategories().Contains(value)) return;
            category = value;
            ApplyCategoryFilter();
        }
    }

    /// <summary>
    /// Null matches every table. The empty string matches tables whose category is null or
    /// whitespace. Any other value needs an exact, case-sensitive match with the untrimmed table
    /// category.
    /// </summary>
    private bool IsInSelectedCategory(Table2 table)
    {
        if (category is null) return true;
        if (category == string.Empty && string.IsNullOrWhiteSpace(table.Category)) return true;
        return table.Category == category;
    }

    /// <summary>
    /// Hides or shows the changed table's tab, and moves the selection to the first table still in
    /// the category when ad() falls outside it. When no table matches, SelectItem(null) runs and
    /// SelectedCategory is reset to null. Through the setter, ApplyCategoryFilter then runs for the
    /// null category, under which every table matches.
    /// </summary>
    private void OnTableCategoryChanged(Table2 table)
    {
        var show = IsInSelectedCategory(table);

        var primarySelected = ad(); // current or underlying data source

        if (primarySelected != null && !IsInSelectedCategory(primarySelected))
        {
            primarySelected = null; // to force reselection!
            foreach (Table2 anotherTable in GetTables())
            {
                if (IsInSelectedCategory(anotherTable))
                {
                    primarySelected = anotherTable;

                    break;
                }
            }
        }

        viewHost?.SetTableTabVisibility(table, show);

        if (primarySelected != ad())
        {
            SelectItem(primarySelected);
        }

        if (primarySelected == null)
        {
            SelectedCategory = null;
        }
    }

    /// <summary>
    /// Unlike OnTableCategoryChanged, this also picks a table when ad() is null, and sets the tab
    /// visibility of every table, not just one.
    /// </summary>
    private void ApplyCategoryFilter()
    {
        var primarySelected = ad(); // current or underlying data source
        if (primarySelected is null || !IsInSelectedCategory(primarySelected))
        {
            primarySelected = null; // to force reselection!
            foreach (Table2 anotherTable in GetTables())
            {
                if (IsInSelectedCategory(anotherTable))
                {
                    primarySelected = anotherTable;

                    break;
                }
            }
        }

        foreach (Table2 table in GetTables())
        {
            viewHost?.SetTableTabVisibility(table, IsInSelectedCategory(table));
        }

        if (primarySelected != ad())
        {
            SelectItem(primarySelected);
        }
    }

    #endregion

    #region Properties editor operations
    /// <summary>
    /// Works only when a property of the table from ad() is selected and a factory is given. A new
    /// property of the same type is dropped, while a different type takes the old name, replaces
    /// the old property through a ReplaceLinkCommand and becomes the selection.
    /// </summary>
    public void CreateAndAddProperty(IPropertyFactory typeSelector_)
    {
        Table2 t_ = ad();
        PropertyDefinition definition = SelectedProperty;

        if (t_ != null && definition != null && t_.GetScopeContext().HasProperty(definition) && typeSelector_ != null)
        {
            PropertyDefinition newProperty = typeSelector_.Create(t_.GetScopeContext());
            newProperty.F(true);
            if (!newProperty.IsSamePropertyType(definition)) // ignore replacement of property with the same type
            {
                newProperty.Name = definition.Name;
                aD().GetProjectContext().HUX.Execute(new ReplaceLinkCommand(aD(), t_, definition, newProperty));
                SelectProperty(newProperty);
            }
        }
    }

    /// <summary>
    /// Swaps the selected property for a ForeignKeyProperty with the same name. The exact-type
    /// comparison means a subclass of ForeignKeyProperty still counts as different and is replaced.
    /// </summary>
    public void ReplaceSelectedPropertyType()
    {
        Table2 t_ = ad();
        PropertyDefinition definition = SelectedProperty;

        if (t_ != null && definition != null && t_.GetScopeContext().HasProperty(definition))
        {
            PropertyDefinition propertyWithoutType = new ForeignKeyProperty(definition.Name);
            if (propertyWithoutType.GetType() != definition.GetType()) // ignore replacement of property with the same type
            {
                aD().GetProjectContext().HUX.Execute(new ReplaceLinkCommand(aD(), t_, definition, propertyWithoutType));
                SelectProperty(propertyWithoutType);
            }
        }
    }

    /// <summary>
    /// Same-type replacements are skipped. For ElementReferenceProperty2 the types of the two
    /// Definition() values decide, and for other types DataType decides. For example, two
    /// ElementReferenceProperty2 items whose definitions differ in type still go through
    /// ReplaceObjectCommand, and the new item becomes the selection.
    /// </summary>
    public void CreateAndAddDataItem(IDataItemFactory selector)
    {
        if (SelectedDataItem == null || !ad().GetScopeContext().HasState(SelectedDataItem))
        {
            return;
        }
        StateVariable2 newProperty = selector.Create(ad().GetScopeContext());

        // ignore if data definition types are the same
        if (newProperty.GetType() == SelectedDataItem.GetType())
        {
            if (SelectedDataItem is ElementReferenceProperty2 prKIFe)
            {
                if (prKIFe.Definition().GetType() == (newProperty as ElementReferenceProperty2)?.Definition().GetType())
                {
                    return;
                }
            }
            else if (SelectedDataItem.DataType == newProperty.DataType)
            {
                return;
            }
        }

        aD().GetProjectContext().HUX.Execute(new ReplaceObjectCommand(aD(), ad(), SelectedDataItem, newProperty));
        SelectDataItem(newProperty);
    }
    #endregion

    #region Table definition operations

    /// <summary>
    /// Literal views read cells through GetChildCollection().A, computed views through
    /// GetChildCollection().a, and any other TableViewType returns null.
    /// </summary>
    public object GetCellValue(Table2 table, int c_, StateVariable2 prop_)
    {
        switch (TableViewType)
        {
            case Table2.ValueSource.Literal:
                return table.GetChildCollection().A(c_, prop_);
            case Table2.ValueSource.Computed:
                return table.GetChildCollection().a(c_, prop_);
            default:
                return null;
        }
    }

    #endregion Table definition operations

    /// <summary>
    /// The bulk-update scope is added to the caller's list and not disposed here, so it stays open
    /// until whoever holds the list disposes it.
    /// </summary>
    public void AddBulkLoader(List<IDisposable> bulkSymLoaders)
    {
        bulkSymLoaders.Add(model.GetFacilityModel().BeginBulkUpdate());
    }

    #region Table View State

    /// <summary>
    /// Returns false when the table is missing, has no import binding, or its binding's add-in is
    /// not a DataImporter; otherwise ImportDefinitionHelper decides from the importer definition.
    /// The three other ShouldAutoImport methods follow the same steps with their own table name and
    /// helper check.
    /// </summary>
    public bool ShouldAutoImportAverageDailyUsage()
    {
        if ((GetTables().FindTable(AverageDailyUsageTableName)?.ImportBinding?.AddIn as DataImporter) is not DataImporter bindFile_)
        {
            return false;
        }
        IGridDataImporterDefinition definition = bindFile_.GetDefinition().Hta;
        return definition != null && ImportDefinitionHelper.IsAverageDailyUsageCalculator(definition);
    }

    public void AutoImportAverageDailyUsage()
    {
        if (ShouldAutoImportAverageDailyUsage())
        {
            // The second argument records an undo entry when no run is active, or when the active
            // run reports IsTableImportUndoEnabled().
            ImportSelectedTable(GetTables().FindTable(AverageDailyUsageTableName), aD()?.ActiveRun == null || aD().ActiveRun.GetFacilityModel().IsTableImportUndoEnabled());
        }
    }

    /// <summary>
    /// Same checks as ShouldAutoImportAverageDailyUsage, for the DecoupledLeadTimes table and its
    /// calculator test.
    /// </summary>
    public bool ShouldAutoImportDecoupledLeadTimes()
    {
        if ((GetTables().FindTable(DecoupledLeadTimesTableName)?.ImportBinding?.AddIn as DataImporter) is not DataImporter bindFile_)
        {
            return false;
        }
        IGridDataImporterDefinition definition = bindFile_.GetDefinition().Hta;
        return definition != null && ImportDefinitionHelper.IsDecoupledLeadTimesCalculator(definition);
    }

    /// <summary>
    /// Imports the table through ImportSelectedTable, with the same rule for recording a command as
    /// AutoImportAverageDailyUsage.
    /// </summary>
    public void AutoImportDecoupledLeadTimes()
    {
        if (ShouldAutoImportDecoupledLeadTimes())
        {
            ImportSelectedTable(GetTables().FindTable(DecoupledLeadTimesTableName), aD()?.ActiveRun == null || aD().ActiveRun.GetFacilityModel().IsTableImportUndoEnabled());
        }
    }

    /// <summary>
    /// Same checks as ShouldAutoImportAverageDailyUsage, for the BufferZoneSizes table and its
    /// calculator test.
    /// </summary>
    public bool ShouldAutoImportBufferZoneSizes()
    {
        if ((GetTables().FindTable(BufferZoneSizesTableName)?.ImportBinding?.AddIn as DataImporter) is not DataImporter bindFile_)
        {
            return false;
        }
        IGridDataImporterDefinition definition = bindFile_.GetDefinition().Hta;
        return definition != null && ImportDefinitionHelper.IsBufferZoneSizesCalculator(definition);
    }

    public void AutoImportBufferZoneSizes()
    {
        if (ShouldAutoImportBufferZoneSizes())
        {
            ImportSelectedTable(GetTables().FindTable(BufferZoneSizesTableName), aD()?.ActiveRun == null || aD().ActiveRun.GetFacilityModel().IsTableImportUndoEnabled());
        }
    }

    /// <summary>
    /// Same checks as ShouldAutoImportAverageDailyUsage, for the QualifiedSpikeDemand table and its
    /// calculator test.
    /// </summary>
    public bool ShouldAutoImportQualifiedSpikeDemand()
    {
        if ((GetTables().FindTable(QualifiedSpikeDemandTableName)?.ImportBinding?.AddIn as DataImporter) is not DataImporter bindFile_)
        {
            return false;
        }
        IGridDataImporterDefinition definition = bindFile_.GetDefinition().Hta;
        return definition != null && ImportDefinitionHelper.IsQualifiedSpikeDemandCalculator(definition);
    }

    public void AutoImportQualifiedSpikeDemand()
    {
        if (ShouldAutoImportQualifiedSpikeDemand())
        {
            ImportSelectedTable(GetTables().FindTable(QualifiedSpikeDemandTableName), aD()?.ActiveRun == null || aD().ActiveRun.GetFacilityModel().IsTableImportUndoEnabled());
        }
    }

    /// <summary>
    /// With a host and a non-empty snapshot, a fresh layout is built from the current table name,
    /// the category field and the host state. Otherwise a still-pending layout is written
    /// unchanged, so a layout loaded before any host was attached survives a save. With neither,
    /// nothing is written.
    /// </summary>
    public void WriteToXml(XmlWriter xmlWriter, XmlWriteContext activeLayoutFile)
    {
        if (viewHost != null && GetTablesSnapshot().Count > 0)
        {
            LayoutDocument all_tV_ = new();
            Table2 t_ = ad();
            if (t_ != null)
            {
                all_tV_.SelectedTable = t_.Name;
            }

            all_tV_.SelectedTableCategory = category;
            viewHost.GetViewState(all_tV_);

            WriteViewState(xmlWriter, activeLayoutFile, all_tV_);
        }
        else
        {
            if (pendingViewState != null)
                WriteViewState(xmlWriter, activeLayoutFile, pendingViewState);
        }
    }

    /// <summary>
    /// The element wrapper lets ReadFromXml find this controller's layout by
    /// ViewStateXmlElementName.
    /// </summary>
    private void WriteViewState(XmlWriter xmlWriter, XmlWriteContext activeLayoutFile, LayoutDocument viewManager)
    {
        xmlWriter.WriteStartElement(ViewStateXmlElementName);

        viewManager.WriteXml(xmlWriter, activeLayoutFile);

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// When XmlHelper.A reports success with the element name and a callback that fills viewState,
    /// the layout is kept as pending and applied at once if a host is attached; otherwise it waits
    /// for SetTableView.
    /// </summary>
    public bool ReadFromXml(XmlReader xmlReader, LoadContext projectFileData, object? activeConfiguration)
    {
        LayoutDocument viewState = new();
        if (XmlHelper.A(xmlReader, ViewStateXmlElementName, null, (reader) =>
        {
            return viewState.TryReadXml(xmlReader, projectFileData);
        }))
        {
            pendingViewState = viewState;
            RestorePendingViewState();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Restores the host layout first, then selects the named table. A name that no longer exists
    /// falls back to the first table, and with no tables at all SelectItem(null) runs. The category
    /// then goes through the setter, which ignores a category no longer present, and the pending
    /// layout is cleared last.
    /// </summary>
    private void RestorePendingViewState()
    {
        if (viewHost != null && pendingViewState != null)
        {
            viewHost.RestoreViewState(pendingViewState);
            Table2 t_ = GetTables().FindTable(pendingViewState.SelectedTable);
            if (t_ == null && GetTables().Count > 0)
            {
                t_ = GetTables()[0];
            }

            SelectItem(t_);
            SelectedCategory = pendingViewState.SelectedTableCategory;

            pendingViewState = null;
        }
    }
    #endregion

    #region Update data from primary
    /// <summary>
    /// On-demand import needs a table owned by the context, in an input scope, with the engine
    /// check reporting true. The table must also lack an import binding, use manual import mode,
    /// use UpdateAppend, or have automatic bound importing turned off in the active run. For
    /// example, a bound automatic table qualifies only when that run flag is false.
    /// </summary>
    private bool CanImportOnDemand(Table2 table)
    {
        return table != null
            && table.IsOwnedBy(SelectionContext)
            && (!table.HasImportBinding() || table.ImportMode == Table2.TableImportMode.Manual || table.ImportType == Table2.TableImportType.UpdateAppend
                || aD().ActiveRun?.GetFacilityModel().GetTables().EnableAutomaticBoundTableImporting == false)
            && table.GetScopeContext().IsInput()
            && aD().GetEngine().O();
    }

    public bool CanImportSelectedTable()
    {
        return CanImportOnDemand(ad());
    }

    /// <summary>
    /// The table is checked again right before the call, since the selection may have changed after
    /// CanImportSelectedTable ran.
    /// </summary>
    public void ImportSelectedTableNow()
    {
        Table2 table = ad();
        if (table == null) return;
        if (!CanImportOnDemand(ad()))
        {
            return;
        }
        RemoveObjectsCommand.RemoveAll(new List<Table2>(1) { table }, aD());
    }

    public bool HasImportableTables()
    {
        return GetTables().OfType<Table2>().Any(IsImportableTable);
    }

    /// <summary>
    /// An empty or null collection returns at once; otherwise every table passing CanImportOnDemand
    /// goes to RemoveObjectsCommand.RemoveAll in one list.
    /// </summary>
    public void ImportAllImportableTables()
    {
        var DataTables = GetTables();
        if (DataTables is null || DataTables.Count == 0)
        {
            return;
        }

        RemoveObjectsCommand.RemoveAll(DataTables.OfType<Table2>().Where(IsTableToImport).ToList(), aD());
    }
    #endregion Update data from primary

    #region Table Group
    /// <summary>
    /// Uses the category of the table from ad() with an exact match; a blank category yields no
    /// tables, even when other tables are untagged.
    /// </summary>
    private IEnumerable<Table2> GetTablesInSelectedCategory()
    {
        var sameGroup = ad()?.Category;

        return string.IsNullOrWhiteSpace(sameGroup) ? Enumerable.Empty<Table2>() : GetTables().OfType<Table2>().Where(table => table.Category == sameGroup && CanImportOnDemand(table));
    }

    public bool HasTablesInCategory()
    {
        return GetTablesInSelectedCategory().Any();
    }

    public void ImportTablesInCategory()
    {
        RemoveObjectsCommand.RemoveAll(GetTablesInSelectedCategory().ToList(), aD());
    }
    #endregion Table Group

    #region Table Data Binary

    /// <summary>
    /// Tables are matched by the add-in of ad()'s import binding and filtered by CanImportOnDemand;
    /// with no import binding the result is empty.
    /// </summary>
    private IEnumerable<Table2> GetTablesSharingBinding()
    {
        var selectedTable = ad()?.ImportBinding;
        if (selectedTable is null) return Enumerable.Empty<Table2>();

        return GetTables().OfType<Table2>().Where(table => table.ImportBinding?.AddIn == selectedTable.AddIn && CanImportOnDemand(table));
    }

    public bool HasTablesBoundToBinding()
    {
        return GetTablesSharingBinding().Any();
    }

    public void ImportTablesBoundToBinding()
    {
        RemoveObjectsCommand.RemoveAll(GetTablesSharingBinding().ToList(), aD());
    }
    #endregion Table Data Binary

    /// <summary>
    /// eventArg carries the previous name. The pattern matches it case-insensitively at the start
    /// of a binding value when it is followed by a dot or the end, and $1 puts that dot back. For
    /// example, renaming "Parts" to "Items" turns "parts.Id" into "Items.Id" and "Parts" into
    /// "Items", but leaves "PartsList.Id" as it is.
    /// </summary>
    protected virtual void OnTableNameChanged(object sender, NamedEventArgs eventArg)
    {
        if (sender is not Table2 tblSo_) return;

        string originaltableNamepart = @"^(?i)" + Regex.Escape(eventArg.Name()) + @"(\.|$)";
        string newtableNamepart = tblSo_.Name + @"$1";

        foreach (Table2 table in GetTables())
        {
            foreach (PropertyDefinition property in table.GetScopeContext().GetPropertyDefinitions())
            {
                if (property is ElementReferenceProperty tprop_)
                {
                    foreach (NameValueProperty column in tprop_.GetInitialPropertyValues())
                    {
                        string colBName = column.PropertyValue;
                        if (colBName != null && !string.IsNullOrWhiteSpace(colBName))
                        {
                            // Replaces the parts of the table names with parts of table name in table reference column binding
                            column.PropertyValue = Regex.Replace(colBName, originaltableNamepart, newtableNamepart, RegexOptions.None, TimeSpan.FromSeconds(2));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears any reference binding whose whole value is this table and property, compared
    /// case-insensitively. For example, removing Qty from Parts nulls "parts.qty", while
    /// "Parts.QtyMax" is kept because the pattern is anchored at both ends.
    /// </summary>
    private void OnPropertyRemoved(Table2 table, PropertyDefinition definition)
    {
        string propName = definition.Name;
        string nameReferenceParts = $@"^(?i){Regex.Escape(table.Name)}\.{Regex.Escape(propName)}$";

        foreach (Table2 anotherTable in GetTables())
        {
            foreach (PropertyDefinition property in anotherTable.GetScopeContext().GetPropertyDefinitions())
            {
                if (property is ElementReferenceProperty tprop_)
                {
                    foreach (NameValueProperty col in tprop_.GetInitialPropertyValues())
                    {
                        string colBName = col.PropertyValue;
                        if (colBName != null && !string.IsNullOrWhiteSpace(colBName) && Regex.IsMatch(colBName, nameReferenceParts, RegexOptions.None, TimeSpan.FromSeconds(2)))
                        {
                            col.PropertyValue = null;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rewrites a whole "table.oldName" binding value, matched case-insensitively, to the current
    /// table name and the new property name. For example, renaming Qty to Quantity on table Parts
    /// turns "parts.qty" into "Parts.Quantity"; a value that does not match is returned unchanged.
    /// </summary>
    private void OnPropertyRenamed(Table2 table, PropertyDefinition definition, string oldName)
    {
        if (table == null)
        {
            return;
        }

        string originalDefNamePart = $@"^(?i){Regex.Escape(table.Name)}\.{Regex.Escape(oldName)}$";
        string newDefNamePart = $"{table.Name}.{definition.Name}";

        foreach (Table2 anotherTable in GetTables())
        {
            foreach (PropertyDefinition property in anotherTable.GetScopeContext().GetPropertyDefinitions())
            {
                if (property is ElementReferenceProperty tprop_)
                {
                    foreach (NameValueProperty column in tprop_.GetInitialPropertyValues())
                    {
                        string column_b_name = column.PropertyValue;
                        if (column_b_name != null && !string.IsNullOrWhiteSpace(column_b_name))
                        {
                            column.PropertyValue = Regex.Replace(column_b_name, originalDefNamePart, newDefNamePart, RegexOptions.None, TimeSpan.FromSeconds(2));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the three per-table handlers from every table currently in the collection, and the
    /// refresh handler that SetTableView added, before the base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            foreach (Table2 table in GetTables())
            {
                table.RemoveRenamed(OnTableNameChanged);
                table.RemoveRecordAdded(OnPropertyRemoved);
                table.RemoveAttributeChanged(OnPropertyRenamed);
            }
            model?.RemoveStateChanged3(OnModelRefreshed);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Forces an update of all views.
    /// </summary>
    private void OnModelRefreshed(object? sender, EventArgs ed)
    {
        // Refresh events that arrive while no host is attached are dropped.
        if (viewHost != null)
        {
            viewHost.RefreshAllViews();
        }
    }

    #region UI Support for importing and exporting

    /// <summary>
    /// Method-group adapters: ImportAllTables passes CreateBulkLoader as the bulk-load function,
    /// and the list queries pass the two predicates, all of which defer to BeginBulkDataLoad or
    /// CanImportOnDemand.
    /// </summary>
    private IDisposable CreateBulkLoader(Table2 temp_)
    {
        return BeginBulkDataLoad(temp_);
    }

    private bool IsImportableTable(Table2 table)
    {
        return CanImportOnDemand(table);
    }

    private bool IsTableToImport(Table2 table)
    {
        return CanImportOnDemand(table);
    }

    #endregion UI Support for importing and exporting
}
