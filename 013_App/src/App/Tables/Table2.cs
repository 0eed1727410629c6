/*
 * Models a table whose columns live in an ElementCollection and whose name, description and row
 * descriptors live in a TableGridBinder, and keeps those in step with the owning FacilityModel, a
 * child collection and lists of import and export bindings. Column notifications (OnRecord* for
 * property columns, OnColumn* for state columns) each fan a single change out to the model when
 * one is set, to the row descriptors and to every import and export binding. Relations and links
 * are kept in lazily created lists, and each change to them rebuilds row descriptors and resets
 * row bindings. PrepareForRun and InitializeRun are a matched pair that detach and reattach
 * bindings around a run. Event handler fields are changed only through compare-exchange add/remove
 * methods and raised with null-conditional invokes.
 */
using AgentStatistics;
using App.Definitions;
using App.Expressions3;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Engine.Tables;
using GalteZa;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Targets;
using ValueProviders;

namespace App.Tables;

internal partial class Table2 : IAutoCompleteSource, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
{
    private const string ObjectTypeName = "Table";

    /// <summary>
    /// Column store returned by GetScopeContext; the name store is built over it in the
    /// constructor, so it must exist first.
    /// </summary>
    private readonly ElementCollection columns;

    /// <summary>
    /// Holds the instance name, description, owner instance and the Rows descriptor list that most
    /// column and relation changes rewrite.
    /// </summary>
    private readonly TableGridBinder nameStore;

    private readonly ChildCollection childCollection;

    private readonly TargetResultCache exportTracker;

    private readonly FacilityModel model;

    private EventHandler nameChanged;

    private EventHandler<NamedEventArgs> renamed;

    private Action<Table2, PropertyDefinition, string> attributeChanged;

    private Action<Table2, PropertyDefinition> recordAdded;

    private Action<Table2, string, string> columnChanged;

    private string category;

    private KeepValuesBetweenRunsOption keepValuesOption;

    /// <summary>
    /// The constructor sets this to -1, so it matches neither DefaultRunIndex nor NoRunIndex until
    /// SetRunIndex is called again.
    /// </summary>
    private int runIndex;

    /// <summary>
    /// Null until GetRelations first runs; always read through GetRelations rather than directly.
    /// </summary>
    private List<ForeignKeyProperty> relations;

    /// <summary>
    /// Null until GetLinks first runs; always read through GetLinks rather than directly.
    /// </summary>
    private List<TableKeyProperty> links;

    private EventHandler descriptionChanged;

    private EventHandler changedHandler;

    private EventHandler validatedChanged;

    private DateTime? lastImportTime;

    private NamedDataBinding lastImportedBinding;

    private NamedDataBinding activeExportBinding;

    private NamedDataBinding exportBinding;

    private byte[] contentHash;

    private Guid importProviderId;

    /// <summary>
    /// Each entry is told about every column insert, removal, detach and rename, and its AddIn is
    /// detached and reattached around runs.
    /// </summary>
    private readonly List<NamedDataBinding> importBindings = new List<NamedDataBinding>();

    private bool isImporting;

    private bool isHidden;

    private bool isDirty2;

    private bool isSorted;

    private bool isKeyed;

    private int intervalSize = 1;

    private TableImportType importType;

    private Action<PropertyDescriptor, TableImportType, TableImportType> importTypeChanged;

    private TableImportMode importMode;

    private Action<PropertyDescriptor, TableImportMode, TableImportMode> importModeChanged;

    /// <summary>
    /// Given the same column and run notifications as importBindings, in the same order, right
    /// after them.
    /// </summary>
    private readonly List<NamedDataBinding> exportBindings = new List<NamedDataBinding>();

    private bool importEnabled;

    private bool isExporting;

    private bool isDirty;

    private bool isCached;

    private bool isLocked;

    private int columnCount;

    /// <summary>
    /// Created on the first call to StopTableIndexesFromTriggeringReloadOfTable and reused
    /// afterwards.
    /// </summary>
    private global::App.ResourceLocations.UpdateLock indexReloadLock;

    /// <summary>
    /// While the returned handle is held, the table's indexes are kept from reloading the table on
    /// each edit; disposing it ends that.
    /// </summary>
    public IDisposable StopTableIndexesFromTriggeringReloadOfTable()
    {
        // Built only once, so every later call returns a handle from the same lock object.
        if (indexReloadLock == null)
            indexReloadLock = new global::App.ResourceLocations.UpdateLock(null);
        return (IDisposable)indexReloadLock.b();
    }

    private const int DefaultRunIndex = 1;

    private const int NoRunIndex = 0;

    private DateTime lastUpdate = DateTime.MinValue;

    private readonly ObjectBinder dataSource = new ObjectBinder();

    private readonly object cacheLock = new object();

    /// <summary>
    /// Keyed first by relation, then by an integer key, down to lists of row pairs.
    /// </summary>
    private readonly Dictionary<ForeignKeyProperty, Dictionary<int, List<TablePair>>> rowCacheByRelation = new Dictionary<ForeignKeyProperty, Dictionary<int, List<TablePair>>>();

    private PropertyChangedEventHandler propertyChanged;

    private object cacheLock2 = new object();

    private readonly UpdateLock notifier = new UpdateLock(null);

    private List<TablePair>[] rowBindings;

    private Func<ColumnFactory> jxdFactory;

    /// <summary>
    /// Entries are dropped in OnRecordRemoved when their property column goes away.
    /// </summary>
    private readonly Dictionary<PropertyDefinition, RecordEntry> columnBindings = new Dictionary<PropertyDefinition, RecordEntry>();

    /// <summary>
    /// Entries are dropped in OnColumnRemoved when their state column goes away.
    /// </summary>
    private readonly Dictionary<StateVariable2, ColumnEntry> columnEntries = new Dictionary<StateVariable2, ColumnEntry>();

    private readonly Dictionary<TableTarget, ColumnSetEntry> columnSetEntries = new Dictionary<TableTarget, ColumnSetEntry>();

    private readonly ConcurrentDictionary<int, Dictionary<string, TableRow>> rowCache = new ConcurrentDictionary<int, Dictionary<string, TableRow>>();

    public string Name
    {
        get
        {
            return nameStore.InstanceName;
        }
        set
        {
            // Null, empty or whitespace-only names are ignored without raising any event.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            // Raised before the store changes, so handlers still read the old name through Name.
            this.nameChanged?.Invoke(this, EventArgs.Empty);
            // The old name is kept for model.RenameLinkItem and for the NamedEventArgs of the
            // renamed event.
            string text = nameStore.InstanceName;
            nameStore.InstanceName = value;
            // The delegates are built on first use and cached in static fields, so later renames
            // reuse the same instances; one is typed for relations, one for links.
            GetScopeContext().A(CachedCallbacks.ReleaseObserverA ?? (CachedCallbacks.ReleaseObserverA = new Action<ForeignKeyProperty>(CachedCallbacks.Instance.ReleaseObserver)));
            GetScopeContext().A(CachedCallbacks.ReleaseObserverB ?? (CachedCallbacks.ReleaseObserverB = new Action<TableKeyProperty>(CachedCallbacks.Instance.ReleaseSecondObserver)));
            if (model != null)
            {
                model.RenameLinkItem(this, text);
            }

            // For each import binding that passes HasHtOwnerCheck, its owning importer is fetched
            // and AddImportBinding is called with this table.
            foreach (ImporterBase item in importBindings.Where(CachedCallbacks.HasHtOwnerFunc ?? (CachedCallbacks.HasHtOwnerFunc = new Func<NamedDataBinding, bool>(CachedCallbacks.Instance.HasHtOwnerCheck))).Select(CachedCallbacks.GetHtOwnerFunc ?? (CachedCallbacks.GetHtOwnerFunc = new Func<NamedDataBinding, ImporterBase>(CachedCallbacks.Instance.GetHtOwner))))
            {
                item.AddImportBinding(this);
            }

            // Same pass over export bindings, using the target checks and getters instead of the
            // owner ones.
            foreach (ImporterBase item2 in exportBindings.Where(CachedCallbacks.HasHtTargetFunc ?? (CachedCallbacks.HasHtTargetFunc = new Func<NamedDataBinding, bool>(CachedCallbacks.Instance.HasHtTargetCheck))).Select(CachedCallbacks.GetHtTargetFunc ?? (CachedCallbacks.GetHtTargetFunc = new Func<NamedDataBinding, ImporterBase>(CachedCallbacks.Instance.GetHtTarget))))
            {
                item2.AddImportBinding(this);
            }

            GetChildCollection().A(this);
            OnPropertyChanged("Name");
            // Raised last, after the store, model, importers and child collection are updated, and
            // carries the previous name.
            this.renamed?.Invoke(this, new NamedEventArgs(text));
        }
    }

    public string Description
    {
        get
        {
            return nameStore.Description;
        }
        set
        {
            nameStore.Description = value;
            OnPropertyChanged("Description");
        }
    }

    public string Category
    {
        get
        {
            return category;
        }
        set
        {
            category = value;
            OnPropertyChanged("Category");
        }
    }

    public void AddNameChanged(EventHandler handler)
    {
        // Lock-free add: combine onto the value just read and store it only if the field still
        // holds that value; if another thread changed it meanwhile, CompareExchange returns the
        // newer delegate and the loop retries from it.
        EventHandler observed = nameChanged;
        EventHandler expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref nameChanged, (EventHandler)Delegate.Combine(expected, handler), expected);
        }
        while (observed != expected);
    }

    public void RemoveNameChanged(EventHandler handler)
    {
        // Same retry loop using Delegate.Remove; removing a handler that isn't registered returns
        // the same delegate, so the exchange succeeds at once and nothing changes.
        EventHandler observed = nameChanged;
        EventHandler expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref nameChanged, (EventHandler)Delegate.Remove(expected, handler), expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// Same compare-exchange loop as AddNameChanged, for the renamed event.
    /// </summary>
    public void AddRenamed(EventHandler<NamedEventArgs> handler)
    {
        EventHandler<NamedEventArgs> observed = renamed;
        EventHandler<NamedEventArgs> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref renamed, (EventHandler<NamedEventArgs>)Delegate.Combine(expected, handler), expected);
        }
        while (observed != expected);
    }

    public void RemoveRenamed(EventHandler<NamedEventArgs> handler)
    {
        EventHandler<NamedEventArgs> observed = renamed;
        EventHandler<NamedEventArgs> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref renamed, (EventHandler<NamedEventArgs>)Delegate.Remove(expected, handler), expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// Same compare-exchange pattern for attributeChanged, raised from OnAttributeChanged with the
    /// property and its old name.
    /// </summary>
    public void AddAttributeChanged(Action<Table2, PropertyDefinition, string> handler)
    {
        Action<Table2, PropertyDefinition, string> observed = attributeChanged;
        Action<Table2, PropertyDefinition, string> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref attributeChanged, (Action<Table2, PropertyDefinition, string>)Delegate.Combine(expected, handler), expected);
        }
        while (observed != expected);
    }

    public void RemoveAttributeChanged(Action<Table2, PropertyDefinition, string> handler)
    {
        Action<Table2, PropertyDefinition, string> observed = attributeChanged;
        Action<Table2, PropertyDefinition, string> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref attributeChanged, (Action<Table2, PropertyDefinition, string>)Delegate.Remove(expected, handler), expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// Same compare-exchange pattern for recordAdded, raised from OnRecordUpdated.
    /// </summary>
    public void AddRecordAdded(Action<Table2, PropertyDefinition> handler)
    {
        Action<Table2, PropertyDefinition> observed = recordAdded;
        Action<Table2, PropertyDefinition> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref recordAdded, (Action<Table2, PropertyDefinition>)Delegate.Combine(expected, handler), expected);
        }
        while (observed != expected);
    }

    public void RemoveRecordAdded(Action<Table2, PropertyDefinition> handler)
    {
        Action<Table2, PropertyDefinition> observed = recordAdded;
        Action<Table2, PropertyDefinition> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref recordAdded, (Action<Table2, PropertyDefinition>)Delegate.Remove(expected, handler), expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// Same compare-exchange pattern for columnChanged, which receives old and new names from both
    /// property and state column renames.
    /// </summary>
    public void AddColumnChanged(Action<Table2, string, string> handler)
    {
        Action<Table2, string, string> observed = columnChanged;
        Action<Table2, string, string> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref columnChanged, (Action<Table2, string, string>)Delegate.Combine(expected, handler), expected);
        }
        while (observed != expected);
    }

    public void RemoveColumnChanged(Action<Table2, string, string> handler)
    {
        Action<Table2, string, string> observed = columnChanged;
        Action<Table2, string, string> expected;
        do
        {
            expected = observed;
            observed = Interlocked.CompareExchange(ref columnChanged, (Action<Table2, string, string>)Delegate.Remove(expected, handler), expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// The ownsScope flag is handed only to the column collection. Order matters: columns is
    /// created and linked to this table before the name store is built over it, and the run index
    /// is set to -1 before GetXmlSchema is passed as a ColumnFactory delegate to
    /// ImportFromStreamFactory.
    /// </summary>
    public Table2(string name, FacilityModel owner, bool ownsScope = true)
    {
        model = owner;
        columns = new ElementCollection(ownsScope, this);
        columns.A(this);
        nameStore = new TableGridBinder(columns, name, model);
        childCollection = new ChildCollection(this);
        exportTracker = new TargetResultCache(this);
        dataSource.A(model);
        SetRunIndex(-1);
        ImportFromStreamFactory(new Func<ColumnFactory>(GetXmlSchema));
    }

    public ElementCollection GetScopeContext()
    {
        return columns;
    }

    public TableGridBinder GetNameStore()
    {
        return nameStore;
    }

    /// <summary>
    /// Alternate accessors that return the same name store and column collection as GetNameStore
    /// and GetScopeContext.
    /// </summary>
    public TableGridBinder bz() => GetNameStore();

    public TableGridBinder PropertyType() => GetNameStore();

    public ElementCollection bZ() => GetScopeContext();

    public ChildCollection GetChildCollection()
    {
        return childCollection;
    }

    public TargetResultCache GetExportTracker()
    {
        return exportTracker;
    }

    /// <summary>
    /// A table counts as top level exactly when its column collection reports it is not an input.
    /// </summary>
    public bool IsTopLevel()
    {
        return !GetScopeContext().IsInput();
    }

    public KeepValuesBetweenRunsOption GetKeepValuesOption()
    {
        return keepValuesOption;
    }

    public void SetKeepValuesOption(KeepValuesBetweenRunsOption option)
    {
        keepValuesOption = option;
    }

    /// <summary>
    /// Top-level tables use their own option: Always keeps values on every run, OnRunRestart only
    /// from run 2 on, so run 1 with OnRunRestart gives false and run 2 gives true. Other tables ask
    /// the column collection about each option with the same run-number rule.
    /// </summary>
    internal bool ShouldKeepValues(int runNumber)
    {
        if (IsTopLevel())
        {
            if (GetKeepValuesOption() == KeepValuesBetweenRunsOption.Always || (GetKeepValuesOption() == KeepValuesBetweenRunsOption.OnRunRestart && runNumber > 1))
            {
                return true;
            }
        }
        else if (GetScopeContext().A(KeepValuesBetweenRunsOption.Always) || (GetScopeContext().A(KeepValuesBetweenRunsOption.OnRunRestart) && runNumber > 1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike ShouldKeepValues, OnRunRestart is never enough here; only Always counts, taken from
    /// the table itself when top level or from any one state column otherwise. With no state
    /// columns a nested table returns false.
    /// </summary>
    public bool KeepsValuesBetweenRuns()
    {
        if (IsTopLevel() && GetKeepValuesOption() == KeepValuesBetweenRunsOption.Always)
        {
            return true;
        }

        if (!IsTopLevel())
        {
            foreach (StateVariable2 item in GetScopeContext().GetStateColumns())
            {
                if (GetScopeContext().GetKeepValuesOption(item) == KeepValuesBetweenRunsOption.Always)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the host from the model given to the constructor, not from Parent.
    /// </summary>
    public ModelContext GetModelHost()
    {
        return model.HXo;
    }

    public int GetRunIndex()
    {
        return runIndex;
    }

    public void SetRunIndex(int index)
    {
        runIndex = index;
    }

    public List<ForeignKeyProperty> GetRelations()
    {
        if (relations == null)
        {
            relations = new List<ForeignKeyProperty>();
        }

        return relations;
    }

    public List<TableKeyProperty> GetLinks()
    {
        if (links == null)
        {
            links = new List<TableKeyProperty>();
        }

        return links;
    }

    /// <summary>
    /// A duplicate relation is not added again, but row bindings are still reset and the detail
    /// table still notified. The new descriptor's flag is set when at least one listed relation
    /// already matched; with exactly one earlier match that relation's descriptor is replaced with
    /// the flag set, so both agree. With no match the flag stays false.
    /// </summary>
    internal void AddRelation(ForeignKeyProperty relation)
    {
        FirstKeyMatcher matcher = new FirstKeyMatcher();
        matcher.Key = relation;
        if (!GetRelations().Contains(matcher.Key))
        {
            // Matches are gathered before the new relation is added, so the count covers only
            // earlier entries.
            ForeignKeyProperty[] array = GetRelations().Where(matcher.MatchesFirstKey).ToArray();
            GetRelations().Add(matcher.Key);
            GetNameStore().Rows.AddDescriptor(new TableListDescriptor(matcher.Key, array.Length >= 1));
            if (array.Length == 1)
            {
                GetNameStore().Rows.ReplaceDescriptor(new TableListDescriptor(array[0], true));
            }
        }

        ResetRowBindings();
        if (matcher.Key.HXb != null)
        {
            NotifyCousinDetailTablesChanged(matcher.Key.HXb);
        }
    }

    /// <summary>
    /// Each link gets two descriptors, a primary and a plan one, and their flag is set only when
    /// two or more earlier links already matched.
    /// </summary>
    internal void AddLink(TableKeyProperty link)
    {
        FirstIdMatcher matcher = new FirstIdMatcher();
        matcher.Id = link;
        if (!GetLinks().Contains(matcher.Id))
        {
            TableKeyProperty[] array = GetLinks().Where(matcher.MatchesFirstId).ToArray();
            GetLinks().Add(matcher.Id);
            GetNameStore().Rows.AddDescriptor(new PrimaryListDescriptor(matcher.Id, array.Length >= 2));
            GetNameStore().Rows.AddDescriptor(new PlanListDescriptor(matcher.Id, array.Length >= 2));
            if (array.Length == 2)
            {
                GetNameStore().Rows.ReplaceDescriptor(new PrimaryListDescriptor(array[0], true));
                GetNameStore().Rows.ReplaceDescriptor(new PlanListDescriptor(array[1], true));
            }
        }

        // Runs whether or not the link was new, so a duplicate still resets row bindings.
        ResetRowBindings();
    }

    /// <summary>
    /// Matches are collected before removal. The descriptor is removed only when the relation was
    /// actually in the list.
    /// </summary>
    internal void RemoveRelation(ForeignKeyProperty relation)
    {
        RelationRemoveClosure locals = new RelationRemoveClosure();
        locals.Key = relation;
        ForeignKeyProperty[] array = GetRelations().Where(locals.MatchesSecondKey).ToArray();
        if (GetRelations().Remove(locals.Key))
        {
            GetNameStore().Rows.RemoveDescriptor(new TableListDescriptor(locals.Key, array.Length >= 1));
        }

        // When exactly two relations matched before removal, every entry other than the removed
        // one gets its descriptor replaced with the flag cleared.
        if (array.Length == 2)
        {
            ForeignKeyProperty[] array2 = array;
            foreach (ForeignKeyProperty other in array2)
            {
                if (other != locals.Key)
                {
                    GetNameStore().Rows.ReplaceDescriptor(new TableListDescriptor(other, false));
                }
            }
        }

        // Row bindings are reset and the detail table notified even when the relation was not
        // found.
        ResetRowBindings();
        if (locals.Key.HXb != null)
        {
            NotifyCousinDetailTablesChanged(locals.Key.HXb);
        }
    }

    internal void RemoveLink(TableKeyProperty link)
    {
        LinkRemoveClosure locals = new LinkRemoveClosure();
        locals.Id = link;
        // Matches are collected before the link leaves the list.
        TableKeyProperty[] array = GetLinks().Where(locals.MatchesSecondId).ToArray();
        // Both the primary and plan descriptors are removed only when the link was present.
        if (GetLinks().Remove(locals.Id))
        {
            GetNameStore().Rows.RemoveDescriptor(new PrimaryListDescriptor(locals.Id, array.Length >= 2));
            GetNameStore().Rows.RemoveDescriptor(new PlanListDescriptor(locals.Id, array.Length >= 2));
        }

        if (array.Length == 4)
        {
            TableKeyProperty[] array2 = array;
            foreach (TableKeyProperty other in array2)
            {
                if (other != locals.Id)
                {
                    GetNameStore().Rows.ReplaceDescriptor(new PrimaryListDescriptor(other, false));
                    GetNameStore().Rows.ReplaceDescriptor(new PlanListDescriptor(other, false));
                }
            }
        }

        // Row bindings are reset even when the link was not found.
        ResetRowBindings();
    }

    internal void ForEachRelation(Action<ForeignKeyProperty> action)
    {
        GetRelations().ForEach(action);
    }

    internal void ForEachLink(Action<TableKeyProperty> action)
    {
        GetLinks().ForEach(action);
    }

    /// <summary>
    /// Costs one call per row for each property column that accepts the notification: every row's
    /// cell for such a column is told that the detail table's rows changed. Columns that decline
    /// are skipped for all rows.
    /// </summary>
    internal void NotifyCousinDetailTablesChanged(Table2 detailTable)
    {
        using (List<PropertyDefinition>.Enumerator enumerator = GetScopeContext().GetPropertyColumns().a())
        {
            while (enumerator.MoveNext())
            {
                PropertyDefinition current = enumerator.Current;
                if (!current.InstanceTakesNotifyCousinDetailTableRowsChanged(detailTable))
                {
                    continue;
                }

                foreach (TableRow item in GetNameStore().Rows)
                {
                    item[current.dup].NotifyCousinDetailTableRowsChanged(detailTable);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the flag from the current list: with one matching relation the flag is true, with
    /// none false.
    /// </summary>
    private void UpdateRelationProperty(ForeignKeyProperty relation)
    {
        RelationCountClosure counter = new RelationCountClosure();
        counter.Key = relation;
        int num = GetRelations().Where(counter.MatchesThirdKey).Count();
        GetNameStore().Rows.ReplaceDescriptor(new TableListDescriptor(counter.Key, num >= 1));
    }

    /// <summary>
    /// Recomputes both link descriptors from the current list, setting the flag only when two or
    /// more links match.
    /// </summary>
    private void UpdateLinkProperties(TableKeyProperty link)
    {
        LinkCountClosure counter = new LinkCountClosure();
        counter.Id = link;
        int num = GetLinks().Where(counter.MatchesThirdId).Count();
        GetNameStore().Rows.ReplaceDescriptor(new PrimaryListDescriptor(counter.Id, num >= 2));
        GetNameStore().Rows.ReplaceDescriptor(new PlanListDescriptor(counter.Id, num >= 2));
    }

    public object GetOwnerObject()
    {
        return nameStore.Instance;
    }

    /// <summary>
    /// False when either the name store or the owner's parent is null.
    /// </summary>
    public bool HasParent()
    {
        return nameStore?.Instance.HXP != null;
    }

    public FacilityModel Parent
    {
        get
        {
            // Falls back to the model given at construction when the owner has no parent of its
            // own.
            return nameStore?.Instance.HXP ?? model;
        }
    }

    public void SetParentModel(FacilityModel parent)
    {
        nameStore.Instance.HXP = parent;
    }

    /// <summary>
    /// Undoes InitializeRun: clears the name store binding, sends removal notifications for
    /// property and state columns, detaches this table from every binding's add-in, and ends the
    /// child collection's run. Bindings with no AddIn are skipped.
    /// </summary>
    internal void PrepareForRun()
    {
        nameStore.ClearBinding();
        GetScopeContext().A(CachedCallbacks.NotifyPropertyRemovedAction ?? (CachedCallbacks.NotifyPropertyRemovedAction = new Action<PropertyDefinition>(CachedCallbacks.Instance.NotifyPropertyRemoved)));
        GetScopeContext().A(CachedCallbacks.NotifyStateRemovedAction ?? (CachedCallbacks.NotifyStateRemovedAction = new Action<StateVariable2>(CachedCallbacks.Instance.NotifyStateRemoved)));
        foreach (NamedDataBinding item in importBindings)
        {
            if (item.AddIn != null)
            {
                item.AddIn.RemoveImportBinding(this);
            }
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            if (item2.AddIn != null)
            {
                item2.AddIn.RemoveImportBinding(this);
            }
        }

        GetChildCollection().EndRun();
    }

    /// <summary>
    /// Mirror of PrepareForRun: binds the name store to the given parent, sends insert
    /// notifications, reattaches each add-in with the run number, and starts the child collection's
    /// run.
    /// </summary>
    public void InitializeRun(int runNumber, FacilityModel parent)
    {
        nameStore.SetBinding(parent);
        GetScopeContext().A(CachedCallbacks.NotifyPropertyInsertedAction ?? (CachedCallbacks.NotifyPropertyInsertedAction = new Action<PropertyDefinition>(CachedCallbacks.Instance.NotifyPropertyInserted)));
        GetScopeContext().A(CachedCallbacks.NotifyStateInsertedAction ?? (CachedCallbacks.NotifyStateInsertedAction = new Action<StateVariable2>(CachedCallbacks.Instance.NotifyStateInserted)));
        foreach (NamedDataBinding item in importBindings)
        {
            if (item.AddIn != null)
            {
                item.AddIn.InsertImportBinding(runNumber, this);
            }
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            if (item2.AddIn != null)
            {
                item2.AddIn.InsertImportBinding(runNumber, this);
            }
        }

        GetChildCollection().StartRun();
    }

    /// <summary>
    /// Drops the column's cached RecordEntry first, then informs the model (when set) and each
    /// import and export binding.
    /// </summary>
    internal void OnRecordRemoved(PropertyDefinition property)
    {
        columnBindings?.Remove(property);
        if (model != null)
        {
            model.AddElementToTable(property, this);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.RemoveColumn(this, property);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.RemoveColumn(this, property);
        }
    }

    /// <summary>
    /// The index is passed unchanged because property columns come first; state columns are offset
    /// past them in OnColumnAddedAt.
    /// </summary>
    internal void OnRecordAddedAt(PropertyDefinition property, int index)
    {
        if (model != null)
        {
            model.InsertElementIntoTable(property, this, index);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.InsertColumn(this, property, index);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.InsertColumn(this, property, index);
        }
    }

    /// <summary>
    /// Resets the column's row descriptor before detaching the column from every binding.
    /// </summary>
    internal void OnRecordInserted(PropertyDefinition property)
    {
        GetNameStore().Rows.ResetDescriptor(new ColumnPropertyDescriptor(property));
        foreach (NamedDataBinding item in importBindings)
        {
            item.DetachColumn(this, property);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.DetachColumn(this, property);
        }
    }

    /// <summary>
    /// The model and bindings are updated before either event fires; attributeChanged gets the
    /// property and old name, then columnChanged gets old and new names.
    /// </summary>
    internal void OnAttributeChanged(PropertyDefinition property, string oldName)
    {
        if (model != null)
        {
            model.OnTablePropertyRenamed(property, this, oldName);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.AttachColumn(this, property);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.AttachColumn(this, property);
        }

        this.attributeChanged?.Invoke(this, property, oldName);
        this.columnChanged?.Invoke(this, oldName, property.Name);
    }

    /// <summary>
    /// Raises descriptionChanged for any property column; the property itself is not passed to
    /// handlers.
    /// </summary>
    internal void OnRecordChanged(PropertyDefinition property)
    {
        this.descriptionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Same compare-exchange loop as the other add methods, for descriptionChanged.
    /// </summary>
    public void AddDescriptionChanged(EventHandler value)
    {
        EventHandler eventHandler = descriptionChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange(ref descriptionChanged, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public void RemoveDescriptionChanged(EventHandler value)
    {
        EventHandler eventHandler = descriptionChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange(ref descriptionChanged, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    /// <summary>
    /// Raises validatedChanged without passing on which property was validated.
    /// </summary>
    internal void OnRecordValidated(PropertyDefinition property)
    {
        this.validatedChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Compare-exchange add for validatedChanged; RemoveValidated below is its counterpart.
    /// </summary>
    public void AddValidated(EventHandler value)
    {
        EventHandler eventHandler = validatedChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange(ref validatedChanged, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    public void RemoveValidated(EventHandler value)
    {
        EventHandler eventHandler = validatedChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
            eventHandler = Interlocked.CompareExchange(ref validatedChanged, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    /// <summary>
    /// Only informs the model, and nothing happens when no model is set.
    /// </summary>
    internal void OnRecordCreating(PropertyDefinition property)
    {
        if (model != null)
        {
            model.RemoveElementFromTable(property, this);
        }
    }

    /// <summary>
    /// Nothing is done when a property column has been created.
    /// </summary>
    internal void OnRecordCreated(PropertyDefinition property)
    {
    }

    /// <summary>
    /// Cached rows for the property are dropped before recordAdded handlers run.
    /// </summary>
    internal void OnRecordUpdated(PropertyDefinition property)
    {
        RemoveCachedRows(property);
        this.recordAdded?.Invoke(this, property);
    }

    /// <summary>
    /// Binding positions count property columns first: with 3 property columns, a state column at
    /// index 0 goes to position 3 and one at index 2 to 5. Descriptors use Parent.Runtime, so
    /// Parent must resolve to a model.
    /// </summary>
    internal void OnColumnAddedAt(StateVariable2 state, int index)
    {
        GetChildCollection().A(state, index);
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.AddDescriptor));
        if (model != null)
        {
            model.RaiseModelObjectAdded(state, this, index);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.InsertColumn(this, state, GetScopeContext().GetPropertyColumns().Count + index);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.InsertColumn(this, state, GetScopeContext().GetPropertyColumns().Count + index);
        }
    }

    /// <summary>
    /// The state column's descriptors are reset and then replaced before it is detached from the
    /// bindings.
    /// </summary>
    internal void OnColumnInserted(StateVariable2 state)
    {
        GetChildCollection().a(state);
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.ResetDescriptor));
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.ReplaceDescriptor));
        foreach (NamedDataBinding item in importBindings)
        {
            item.DetachColumn(this, state);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.DetachColumn(this, state);
        }
    }

    /// <summary>
    /// Drops the column's ColumnEntry, its child entry and its row descriptors before telling the
    /// model and bindings.
    /// </summary>
    internal void OnColumnRemoved(StateVariable2 state)
    {
        columnEntries?.Remove(state);
        GetChildCollection().A(state);
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.RemoveDescriptor));
        if (model != null)
        {
            model.AddModelObject(state, this);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.RemoveColumn(this, state);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.RemoveColumn(this, state);
        }
    }

    /// <summary>
    /// Refreshes descriptors before the model is told; nothing is sent to the bindings here.
    /// </summary>
    internal void OnColumnUpdating(StateVariable2 state)
    {
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.ReplaceDescriptor));
        if (model != null)
        {
            model.RemoveModelObject(state, this);
        }
    }

    /// <summary>
    /// The child collection gets the old name after the bindings are reattached, and columnChanged
    /// fires last with old and new names.
    /// </summary>
    internal void OnColumnChanged(StateVariable2 state, string oldName)
    {
        ElementCollection.A(state, (IUnitContext)Parent.Runtime, new Action<PropertyDescriptor>(GetNameStore().Rows.ReplaceDescriptor));
        if (model != null)
        {
            model.OnTableStateRenamed(state, this, oldName);
        }

        foreach (NamedDataBinding item in importBindings)
        {
            item.AttachColumn(this, state);
        }

        foreach (NamedDataBinding item2 in exportBindings)
        {
            item2.AttachColumn(this, state);
        }

        GetChildCollection().A(state, oldName);
        this.columnChanged?.Invoke(this, oldName, state.Name);
    }

    /// <summary>
    /// Validation and deletion of a state column need no action here; removal work is done in
    /// OnColumnRemoved.
    /// </summary>
    internal void OnColumnValidated(StateVariable2 state)
    {
    }

    internal void OnColumnDeleted(StateVariable2 state)
    {
    }
}
