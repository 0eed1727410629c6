/*
 * Builds and maintains a resource-oriented Gantt chart with one row tree per resource, holding
 * population members, transporter riders, state, capacity, exception, task and constraint
 * sub-rows, plus rows for time-indexed table columns and for model-level state observations. A
 * full load runs as an iterator (LoadSteps, then SetVisibility) that yields progress counts. It
 * first scans the logs for population sizes, transporter ids, capacities and display categories,
 * then creates rows and feeds log records into their layers. The dictionaries keyed by resource
 * id, table column and observation key are shared by the incremental event handlers and the bulk
 * reload, so rows must be registered and unregistered through the same paths. The visibility of
 * each kind of sub-row is set by Apply...Visibility methods driven by toggle properties, most of
 * which read as off when advanced logs are unavailable.
 */
using GanttRowTree = App.Interop.IGanttControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Annotations;
using App.Services;
using App.Tables.Columns;
using Helpers;
using GalteZa;
using GanttHost = App.Interop.IModelResults;
using IResourceRecord = App.Interop.IScheduleObject;
using UnitConverter = Csv.UnitConverter;

namespace App.OwnerGantt
{
    /// <summary>
    /// Relies on TimelineBase for category nodes (GetOrCreateNode, RemoveNodeIfEmpty), chart
    /// attachment, layer rebuilding and item visibility syncing.
    /// </summary>
    internal class ResourceGanttView : TimelineBase
    {
        /// <summary>
        /// Null until LoadSteps receives a grid. Nearly every method uses it without a null check,
        /// so they are meant to run only after a load has set it.
        /// </summary>
        private GanttGrid grid;
        public const string ResourceTaskRowNameKey = "ResourceGanttTaskRowName";
        public const string ResourceTaskCategoryNameKey = "ResourceGanttTaskCategoryName";
        private const string TasksRowName = "Tasks";
        private const string ResourceUsageRowName = "Resource Usage";
        private const string ConstraintsRowName = "Constraints";
        /// <summary>
        /// Raised by SetVisibility and ClearAll. A running load compares the value it captured
        /// against this one through ProgressFor and reports -1 once another load or a clear has
        /// started.
        /// </summary>
        private int generation;
        /// <summary>
        /// When non-null, only ids in this set, built by UpdateResourceFilter from the resource
        /// info log, get rows. Null means every resource gets a row.
        /// </summary>
        private HashSet<string> resourceFilter;
        public const string DowntimeExceptionsRowName = "Downtimes & Other Exceptions";
        public const string DayExceptionsRowName = "Day Exceptions";
        public const string TableCategoryRowName = "Time Indexed Table Property";
        public const string WorkDayExceptionsEndDateName = "WorkDayExceptionsEndDate";
        /// <summary>
        /// Stored setting. The TransporterRidersVisibility property reports MainRow instead
        /// whenever advanced logs are unavailable, but some methods read this field directly.
        /// </summary>
        private GanttViewTransporterRidersVisibility ridersVisibility;
        /// <summary>
        /// Every resource and population-member row, keyed by id; members use bracketed ids such as
        /// "Pool[2]". Both the incremental handlers and the reload add and remove rows through this
        /// map.
        /// </summary>
        private readonly Dictionary<string, ResourceRow> resourceRows = new Dictionary<string, ResourceRow>();
        /// <summary>
        /// One row per visible time-indexed table column. A column that is already present is never
        /// added a second time.
        /// </summary>
        private readonly Dictionary<ITableColumn, TableColumnRow> tableColumnRows = new Dictionary<ITableColumn, TableColumnRow>();
        /// <summary>
        /// Highest member index seen per population name, filled by RecordPopulationMember. A size
        /// of exactly 1 makes the single member fold onto its parent's rows (showAvailability).
        /// </summary>
        private readonly Dictionary<string, int> populationSizes = new Dictionary<string, int>();
        /// <summary>
        /// Holds the ids seen in the transporter usage log plus the population prefix of bracketed
        /// ids, so both "Cart[1]" and "Cart" count as transporters.
        /// </summary>
        private readonly HashSet<string> transporterNames = new HashSet<string>();
        /// <summary>
        /// State-observation rows keyed by (object type, object name, data source).
        /// </summary>
        private readonly Dictionary<Tuple<string, string, string>, ChartRow> stateRows = new Dictionary<Tuple<string, string, string>, ChartRow>();
        /// <summary>
        /// Every task row made by LoadRecords, including rows under category nodes that no resource
        /// row lists. Used for bulk visibility and removal.
        /// </summary>
        private readonly HashSet<EntityTimeline> taskRows = new HashSet<EntityTimeline>();
        /// <summary>
        /// Maps task ids to their task row, so that usage and constraint records can be attached to
        /// the task they belong to.
        /// </summary>
        private readonly ItemIndex taskIndex = new ItemIndex();
        /// <summary>
        /// LoadRecords opens a scope on this counter around its later log passes. GetResourceRow
        /// checks IsActive and refuses to create new top-level rows from those passes.
        /// </summary>
        private readonly NestingCounter loadNesting = new NestingCounter(null);
        /// <summary>
        /// The model result versions that were last loaded. SetVisibility skips its work when all
        /// three still match, and ResetRows sets them to -1 to force the next load.
        /// </summary>
        private int interactiveVersion = -1;
        private int planVersion = -1;
        private int riskVersion = -1;
        /// <summary>
        /// Stores the first scheduled capacity seen per resource. A later, different value moves
        /// the id into variableCapacityIds, which then decides exception-row visibility for rows
        /// that have no work-schedule setting of their own.
        /// </summary>
        private readonly Dictionary<string, double> capacityValues = new Dictionary<string, double>();
        private readonly HashSet<string> variableCapacityIds = new HashSet<string>();
        /// <summary>
        /// Category per resource id taken from the logs, preferred over the record's own
        /// DisplayCategory. Rebuilt by each LoadCategories.
        /// </summary>
        private Dictionary<string, string> displayCategories = new Dictionary<string, string>();
        /// <summary>
        /// Expressions shown as extra grid columns. The expression at position i occupies grid
        /// column 1 + i.
        /// </summary>
        private List<ILogExpressionInfo> usageExpressions = new List<ILogExpressionInfo>();
        /// <summary>
        /// Lazy cache of the last usage record per resource id. Cleared at the start of each
        /// SetVisibility.
        /// </summary>
        private readonly Dictionary<string, IResourceUsageRecord> lastUsageByResource = new Dictionary<string, IResourceUsageRecord>();
        /// <summary>
        /// Raw toggles behind the Show... properties. The getters combine each one with
        /// Model.CanUseAdvancedLogs.
        /// </summary>
        private bool showResourceStateRows = true;
        private bool showExceptionRows = true;
        private bool showTaskRows = true;
        private bool showConstrainedRows = true;
        private bool showCapacityRows = true;
        private bool showPopulationRows = true;
        private bool showResourceLayers = true;
        private bool showTableRows = true;
        private bool showMemberRows = true;
        private bool showUsageTaskRows = true;
        private bool showConstraintTaskRows = true;

        /// <summary>
        /// Passed as createdAction so that any row created while loading logs starts with empty
        /// layers.
        /// </summary>
        private static readonly Action<ResourceRow> resetResourceAction = row => row.ClearAllLayers();
        /// <summary>
        /// Selects suspended and constrained task states. For each usage record, LoadRecords
        /// collects the overlapping intervals of these states and passes them to AddResourceUsage.
        /// </summary>
        private static readonly Func<ITaskStateRecord, bool> workingStateFilter =
            record => record.StateName == TaskStateNames.SuspendedName || record.StateName == TaskStateNames.ConstrainedName;
        /// <summary>
        /// Splitting "Pool[3]" on these characters gives "Pool", "3" and an empty trailing part.
        /// SplitMemberId uses only the first two.
        /// </summary>
        private static char[] memberIdSeparators = new char[] { '[', ']' };
        /// <summary>
        /// Matches ids that end in a dot followed by digits: "Worker.12" captures "Worker". The
        /// two-second timeout bounds how long a single match can take.
        /// </summary>
        private static readonly Regex resourceIdPattern = new Regex("^(.+)\\.\\d+$", RegexOptions.Compiled, TimeSpan.FromSeconds(2d));

        public ResourceGanttView(GanttHost host) : base(host)
        {
        }

        /// <summary>
        /// The same grid, seen through the row-tree interface that is used for adding rows and
        /// defining layers.
        /// </summary>
        private GanttRowTree RowTree => grid;

        /// <summary>
        /// Returns null before any load, or after a load that was given a null grid.
        /// </summary>
        public GanttGrid GetVisible()
        {
            return grid;
        }

        /// <summary>
        /// Drains LoadSteps synchronously and discards the progress values. LoadSteps is an
        /// iterator, so none of its work happens unless something enumerates it.
        /// </summary>
        public void LoadAll(GanttGrid newGrid, Action afterCleared, Action<ITable> clearTable, Action afterAssociated,
            Action<ITable> associateTable)
        {
            foreach (int progress in LoadSteps(newGrid, afterCleared, clearTable, afterAssociated, associateTable))
            {
            }
        }

        /// <summary>
        /// Switches the view to newGrid and fills it. Resource names must be scanned before any
        /// rows are built, because BuildResourceRows reads population sizes and transporter ids.
        /// Rows for existing resource objects are created without a reload, so SetVisibility can
        /// then load every log once for all rows together.
        /// </summary>
        public IEnumerable<int> LoadSteps(GanttGrid newGrid, Action afterCleared, Action<ITable> clearTable,
            Action afterAssociated, Action<ITable> associateTable)
        {
            // The row maps still point at rows of the previous grid, so each table's column rows
            // are taken out before the switch.
            if (grid != null)
            {
                foreach (ITable table in Model.ExistingTables)
                {
                    clearTable?.Invoke(table);
                    ShowTableColumns(table);
                }

                afterCleared?.Invoke();
            }

            // A null newGrid detaches the view, and the load ends right after SetChart.
            SetChart(newGrid);
            grid = newGrid;
            if (grid == null)
                yield break;

            // Column 0 holds resource names and is the sort key for every later grid.Sort(0).
            // Usage expression columns start at index 1.
            grid.DefineColumn(0, "Resource", 150, Comparer<string>.Default);

            foreach (ITable table in Model.ExistingTables)
            {
                AddTableRows(table);
                associateTable?.Invoke(table);
            }

            afterAssociated?.Invoke();

            // Each scan restarts its numbering at 0, so the values yielded by LoadResourceNames
            // and LoadCategories are not cumulative.
            foreach (int progress in LoadResourceNames(0))
                yield return progress;

            foreach (int progress in LoadCategories(0))
                yield return progress;

            // Must run before rows are created below, since GetOrCreateResourceRow rejects ids
            // that are outside the filter.
            UpdateResourceFilter();

            // reload is false here, so no records are loaded per row; SetVisibility loads them for
            // all rows together.
            foreach (IResourceRecord resource in Model.ExistingResourceObjects)
                GetOrCreateResourceRow(resource, false);

            // Returns without loading when the model's three result versions equal the stored ones
            // and reloadAll is false.
            foreach (int progress in SetVisibility(false))
                yield return progress;

            foreach (ILogExpressionInfo expression in Model.UsageLogExpressionsResource)
                AddUsageColumn(expression);

            grid.Sort(0);
        }

        /// <summary>
        /// Returns true only when a row is already registered under resourceId. Nothing is created.
        /// </summary>
        public bool GetOrCreateNode(string resourceId)
        {
            return resourceRows.ContainsKey(resourceId);
        }

        /// <summary>
        /// TryAddResource returns false for known, filtered-out or non-resource records, so the
        /// grid is sorted only when a row was actually added.
        /// </summary>
        public void OnResourceAdded(object sender, IResourceRecord resource)
        {
            if (TryAddResource(resource))
                grid.Sort(0);
        }

        public void OnResourceRemoved(object sender, IResourceRecord resource)
        {
            RemoveResource(resource.ObjectName);
        }

        /// <summary>
        /// A record that is no longer a resource loses its rows. Otherwise the row is added if it
        /// is new, exception visibility is reapplied, and an existing row's name and category are
        /// refreshed. The grid is re-sorted only when something changed.
        /// </summary>
        public void OnResourceChanged(object sender, IResourceRecord resource)
        {
            if (resource.IsResource)
            {
                bool changed = false;
                bool added = TryAddResource(resource);
                if (added)
                    changed = true;

                ResourceRow row;
                // Exception visibility is reapplied whether or not the row was just created.
                if (resourceRows.TryGetValue(resource.ObjectName, out row))
                    ApplyExceptionVisibility(row);

                if (!added && row != null)
                {
                    if (UpdateDisplayName(row))
                        changed = true;
                    if (UpdateCategory(row))
                        changed = true;
                }

                if (changed)
                    grid.Sort(0);
            }
            else
            {
                RemoveResource(resource.ObjectName);
            }
        }

        /// <summary>
        /// Moves the map entry from oldName to newName without rebuilding any rows. Unknown names
        /// and non-resources are ignored.
        /// </summary>
        public void OnResourceRenamed(object sender, IResourceRecord resource, string oldName, string newName)
        {
            ResourceRow row;
            if (resource.IsResource && resourceRows.TryGetValue(oldName, out row))
            {
                resourceRows.Remove(oldName);
                resourceRows[newName] = row;
                UpdateDisplayName(row);
            }
        }

        /// <summary>
        /// Copies the record's StaticDisplayName into the row and its name cell. Returns false when
        /// the record, or its name, is null or unchanged; callers use the result to decide whether
        /// to re-sort.
        /// </summary>
        private bool UpdateDisplayName(ResourceRow row)
        {
            string displayName = row.GetResource()?.StaticDisplayName;
            if (displayName != null && displayName != row.staticDisplayName)
            {
                row.staticDisplayName = displayName;
                grid.SetCellValue(row.usageLayer, 0, displayName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets only the name cell and leaves staticDisplayName alone. Used when a log record names
        /// a row that is already known.
        /// </summary>
        private void SetDisplayName(ResourceRow row, string newDisplayName)
        {
            if (newDisplayName == null)
                return;

            grid.SetCellValue(row.usageLayer, 0, newDisplayName);
        }

        /// <summary>
        /// Takes the category from displayCategories and falls back to the record's DisplayCategory
        /// when the log entry is blank. When it differs from the stored category, the row is taken
        /// out of the grid, detached from its old node (which is deleted if left empty), and
        /// re-added under the new node. A null category leaves the row where it is.
        /// </summary>
        private bool UpdateCategory(ResourceRow row)
        {
            string category = null;
            displayCategories.TryGetValue(row.ResourceName, out category);
            if (string.IsNullOrWhiteSpace(category))
                category = row.GetResource()?.DisplayCategory;

            if (category != null && category != row.displayCategory)
            {
                // The same handle is inserted again below, so it has to leave the grid first.
                grid.RemoveRow(row.usageLayer);
                if (row.timeAxis != null)
                {
                    row.timeAxis.userObjects.Remove(row);
                    RemoveNodeIfEmpty(row.timeAxis);
                    row.timeAxis = null;
                }

                RowNode node = base.GetOrCreateNode(category);
                if (node == null)
                {
                    // Reached when the base class returns no node for the category; the row goes
                    // to the root.
                    RowTree.AddRootRow(row.usageLayer);
                }
                else
                {
                    RowTree.AddSubRowTo(node.rowHandle, row.usageLayer);
                    node.userObjects.Add(row);
                    row.timeAxis = node;
                }
                row.displayCategory = category;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only time-indexed tables contribute rows, one per column flagged VisibleInGanttViews. A
        /// single sort follows if any row was new.
        /// </summary>
        public void AddTableRows(ITable table)
        {
            bool added = false;
            if (table.IsTimeIndexed)
            {
                foreach (ITableColumn column in table.Columns)
                {
                    if ((column.PlanningSettings?.VisibleInGanttViews ?? false) && TryAddColumnRow(table, column))
                        added = true;
                }
            }

            if (added)
                grid.Sort(0);
        }

        /// <summary>
        /// Removes the row of each flagged column of the table. LoadSteps and OnTableChanged call
        /// it to take a table's rows out of the grid.
        /// </summary>
        public void ShowTableColumns(ITable table)
        {
            foreach (ITableColumn column in table.Columns)
            {
                if (column.PlanningSettings?.VisibleInGanttViews ?? false)
                    RemoveColumnRow(table, column);
            }
        }

        /// <summary>
        /// Rewrites cell 0 of each registered column row whose column belongs to table, using the
        /// text that the column row's A() returns.
        /// </summary>
        public void RefreshTableCells(ITable table, string propertyName)
        {
            foreach (KeyValuePair<ITableColumn, TableColumnRow> pair in tableColumnRows)
            {
                if (Enumerable.Contains(table.Columns, pair.Key))
                {
                    TableColumnRow columnRow = pair.Value;
                    grid.SetCellValue(columnRow.Bg, 0, columnRow.A());
                }
            }
        }

        public void OnColumnAdded(ITableColumn column, ITable table, int index)
        {
            if (TryAddColumnRow(table, column))
                grid.Sort(0);
        }

        public void OnColumnRemoved(ITableColumn column, ITable table)
        {
            RemoveColumnRow(table, column);
        }

        /// <summary>
        /// Ignored for tables that are not time-indexed and for columns that have no row.
        /// </summary>
        public void RefreshColumnCell(ITableColumn column, ITable table, string propertyName)
        {
            TableColumnRow columnRow;
            if (table.IsTimeIndexed && tableColumnRows.TryGetValue(column, out columnRow))
                grid.SetCellValue(columnRow.Bg, 0, columnRow.A());
        }

        /// <summary>
        /// A time-indexed table gains any rows it is missing. Any other table has the rows of its
        /// flagged columns removed.
        /// </summary>
        public void OnTableChanged(ITable table)
        {
            if (table == null)
                return;

            if (table.IsTimeIndexed)
            {
                AddTableRows(table);
                return;
            }
            ShowTableColumns(table);
        }

        /// <summary>
        /// Becoming visible adds a row, although CreateColumnRow still rechecks the column's flag.
        /// Becoming hidden removes the row.
        /// </summary>
        public void OnColumnVisibilityChanged(ITable table, ITableColumn column, bool wasVisible, bool isVisible)
        {
            if (isVisible)
            {
                if (TryAddColumnRow(table, column))
                    grid.Sort(0);
            }
            else
            {
                RemoveColumnRow(table, column);
            }
        }

        /// <summary>
        /// Re-parents a column row when its category changes, using the same detach and reattach
        /// steps as UpdateCategory. The comparison is case-sensitive, so "Costs" to "costs" still
        /// moves the row. Unknown or null columns are ignored.
        /// </summary>
        public void MoveColumnRow(ITableColumn column, string oldCategory, string newCategory)
        {
            TableColumnRow columnRow;
            if (column == null || !tableColumnRows.TryGetValue(column, out columnRow) ||
                string.Compare(columnRow.BH, newCategory, false) == 0)
                return;

            grid.RemoveRow(columnRow.Bg);
            if (columnRow.Bh != null)
            {
                columnRow.Bh.userObjects.Remove(columnRow);
                RemoveNodeIfEmpty(columnRow.Bh);
                columnRow.Bh = null;
            }

            RowNode node = base.GetOrCreateNode(newCategory);
            if (node == null)
            {
                RowTree.AddRootRow(columnRow.Bg);
            }
            else
            {
                RowTree.AddSubRowTo(node.rowHandle, columnRow.Bg);
                node.userObjects.Add(columnRow);
                columnRow.Bh = node;
            }
            // Stores the new category, so a repeated call with the same name returns early.
            columnRow.BH = newCategory;
            grid.Sort(0);
        }

        /// <summary>
        /// The three overloads differ only in which row collection they hand to the base
        /// UpdateItemVisibility. C# picks the overload from the parameter type of proxiesOf.
        /// </summary>
        public void SyncResourceRecords<TRecord, TProxy>(IEnumerable<TRecord> records,
            Func<ResourceRow, IEnumerable<IEnumerable<TProxy>>> proxiesOf, Func<TProxy, TRecord> recordOf)
            where TProxy : ModelItem
        {
            UpdateItemVisibility<TRecord, TProxy, ResourceRow>(records, resourceRows.Values, proxiesOf, recordOf);
        }

        public void SyncResourceRecords<TRecord, TProxy>(IEnumerable<TRecord> records,
            Func<ChartRow, IEnumerable<IEnumerable<TProxy>>> proxiesOf, Func<TProxy, TRecord> recordOf)
            where TProxy : ModelItem
        {
            UpdateItemVisibility<TRecord, TProxy, ChartRow>(records, stateRows.Values, proxiesOf, recordOf);
        }

        public void SyncResourceRecords<TRecord, TProxy>(IEnumerable<TRecord> records,
            Func<EntityTimeline, IEnumerable<IEnumerable<TProxy>>> proxiesOf, Func<TProxy, TRecord> recordOf)
            where TProxy : ModelItem
        {
            UpdateItemVisibility<TRecord, TProxy, EntityTimeline>(records, taskRows, proxiesOf, recordOf);
        }

        /// <summary>
        /// Returns true only when a new row was built. The row is built with reload set, so its log
        /// records load immediately.
        /// </summary>
        private bool TryAddResource(IResourceRecord resource)
        {
            ResourceRow row = null;
            if (resourceRows.TryGetValue(resource.ObjectName, out row))
                return false;

            return GetOrCreateResourceRow(resource, true) != null;
        }

        /// <summary>
        /// Empties every layer of the row, then drains LoadRecords with onlyRow set so that only
        /// this row's records are loaded again.
        /// </summary>
        private void ReloadResource(ResourceRow row)
        {
            row.ClearAllLayers();
            foreach (int progress in LoadRecords(0, row))
            {
            }
        }

        /// <summary>
        /// Returns null for non-resources and for ids outside the filter, and returns the existing
        /// row if there is one. A new row is registered before BuildResourceRows runs. An agent, or
        /// any id with a recorded population, has members; it shows its own state rows unless it is
        /// an agent with members. For example, agent "Crew" with size 4 gets members and no own
        /// state rows.
        /// </summary>
        private ResourceRow GetOrCreateResourceRow(IResourceRecord resource, bool reload = true)
        {
            if (!resource.IsResource)
                return null;

            if (resourceFilter?.Contains(resource.ObjectName) == false)
                return null;

            ResourceRow row;
            if (resourceRows.TryGetValue(resource.ObjectName, out row))
                return row;

            row = new ResourceRow(resource, Model, grid, this);
            resourceRows.Add(resource.ObjectName, row);
            BuildResourceRows(row, resource.ObjectName, resource.DisplayCategory, reload,
                resource.IsTransporter || IsTransporter(resource.ObjectName),
                resource.IsAgent || GetPopulationSize(resource.ObjectName) > 0,
                !resource.IsAgent || GetPopulationSize(resource.ObjectName) == 0);
            return row;
        }

        /// <summary>
        /// Lays out one resource's sub-row tree: the main row (under its category node or at the
        /// root), transporter riders, state, capacity and exception rows when advanced logs exist,
        /// the Tasks row with its children, Constrained Entities and Population Members. Visibility
        /// is applied to each row as it is made, so later toggles only need the Apply...All
        /// methods.
        /// </summary>
        private void BuildResourceRows(ResourceRow row, string name, string displayCategory, bool reload,
            bool isTransporter, bool hasMembers, bool showOwnState)
        {
            string category = null;
            displayCategories.TryGetValue(name, out category);
            if (string.IsNullOrWhiteSpace(category))
                category = displayCategory;

            if (!string.IsNullOrWhiteSpace(category))
            {
                RowNode node = base.GetOrCreateNode(category);
                row.timeAxis = node;
                node.userObjects.Add(row);
                // Uses staticDisplayName as it is, which can be null. The root branch below falls
                // back to ResourceName.
                row.usageLayer = RowTree.AddSubRowTo(row.timeAxis.rowHandle, row.staticDisplayName, row, false);
            }

            // Reached when no category was found, so the row is placed at the root.
            if (row.usageLayer == null)
                row.usageLayer = RowTree.AddRootRow(row.staticDisplayName ?? row.ResourceName, row, false);

            row.resourceUsageLayer = RowTree.DefineLayerOn(row.usageLayer, 3);
            row.timeWindowLayer = RowTree.DefineLayerOn(row.usageLayer, 17);

            if (isTransporter)
            {
                // Transporters draw their constraints on the main row itself. The Riders sub-row
                // carries rider items when the mode is SubRow.
                row.SetWorkScheduleFlag(true);
                row.constraintLayer = row.usageLayer;
                row.transporterLayer = RowTree.DefineLayerOn(row.usageLayer, 4);
                row.spareLayer1 = RowTree.AddSubRowTo(row.usageLayer, "Riders", null, false);
                row.riderLayer = RowTree.DefineLayerOn(row.spareLayer1, 4);
                ApplyRidersVisibility(row);
            }

            if (Model.CanUseAdvancedLogs)
            {
                // A population with exactly one member folds that member onto this row. For
                // example, populationSizes["Crane"] == 1 turns showAvailability on for "Crane".
                if (hasMembers && GetPopulationSize(name) == 1)
                    row.showAvailability = true;

                row.spareLayer2 = RowTree.AddSubRowTo(row.usageLayer, "Resource State", null, false);
                ApplyResourceStateVisibility(row);

                // Agents with members skip their own state and capacity rows.
                if (showOwnState)
                {
                    row.stateLayer = RowTree.DefineLayerOn(row.spareLayer2, 0);
                    row.stateChangeLayer = RowTree.DefineLayerOn(row.spareLayer2, 1);
                    row.spareLayer3 = RowTree.AddSubRowTo(row.usageLayer, "Capacity", null, false);
                    row.capacityLayer = RowTree.DefineLayerOn(row.spareLayer3, 2);
                    ApplyCapacityVisibility(row);
                }

                AddExceptionRows(row);
                ApplyExceptionVisibility(row);
            }

            // The Tasks row is always created, even without advanced logs; in that case
            // ShowTaskRows forces it to show.
            row.spareLayer5 = RowTree.AddSubRowTo(row.usageLayer, TasksRowName, null, false);
            ApplyTaskVisibility(row);

            if (Model.CanUseAdvancedLogs)
            {
                row.spareLayer6 = RowTree.AddSubRowTo(row.spareLayer5, ResourceUsageRowName, null, false);
                ApplyUsageRowVisibility(row);
                row.spareLayer7 = RowTree.AddSubRowTo(row.spareLayer5, ConstraintsRowName, null, false);
                ApplyConstraintRowVisibility(row);
                row.spareLayer4 = RowTree.AddSubRowTo(row.usageLayer, "Constrained Entities", null, false);
                row.constraintBoundLayer = RowTree.DefineLayerOn(row.spareLayer4, 7);
                ApplyConstrainedVisibility(row);
            }

            if (hasMembers)
            {
                row.ridersLayer = RowTree.AddSubRowTo(row.usageLayer, "Population Members", null, false);
                ApplyPopulationVisibility(row);
            }

            // Records are reloaded only after every sub-row exists, because loading writes into
            // these layers.
            if (reload)
                ReloadResource(row);

            // The time window and layer visibility depend on loaded data, so they are computed
            // last.
            UpdateTimeWindow(row);
            ApplyLayerVisibility(row);
        }

        /// <summary>
        /// Overload that discards the parent row.
        /// </summary>
        private ResourceRow GetResourceRow(string resourceId, string resourceDisplayName,
            Action<ResourceRow> createdAction, bool isLoaded = false)
        {
            ResourceRow parent;
            return GetResourceRow(resourceId, resourceDisplayName, createdAction, out parent, isLoaded);
        }

        /// <summary>
        /// Finds or creates the row for an id read from a log record. For a known id, only the name
        /// cell is refreshed. A bracketed id such as "Pool[2]" needs its parent "Pool" first, and
        /// the member is built under the parent's members row using the parent's record. An unknown
        /// plain id gets a row without a record, unless loadNesting is active, in which case null
        /// is returned. createdAction runs only for rows created here.
        /// </summary>
        private ResourceRow GetResourceRow(string resourceId, string resourceDisplayName,
            Action<ResourceRow> createdAction, out ResourceRow parent, bool isLoaded = false)
        {
            parent = null;
            if (resourceFilter?.Contains(resourceId) == false)
                return null;

            ResourceRow row = null;
            if (resourceRows.TryGetValue(resourceId, out row))
            {
                SetDisplayName(row, resourceDisplayName);
                return row;
            }

            int bracket = resourceId.IndexOf('[');
            if (bracket != -1)
            {
                string parentName = resourceId.Substring(0, bracket);
                parent = GetResourceRow(parentName, parentName, null, true);
                if (parent == null)
                    return null;

                // The parent's population-row and layer visibility are reapplied only when its
                // loaded flag actually changes.
                if (isLoaded)
                {
                    if (parent.GetIsLoaded() != isLoaded)
                    {
                        ApplyPopulationVisibility(parent);
                        ApplyLayerVisibility(parent);
                    }
                    parent.SetIsLoaded(isLoaded);
                }

                IResourceRecord resource = parent.GetResource();
                row = new ResourceRow(resourceId, resource, Model, grid, this);
                resourceRows.Add(resourceId, row);
                BuildMemberRows(row, resourceDisplayName, parent, parentName, resource);
            }
            else
            {
                // The later log passes in LoadRecords run inside a loadNesting scope, so records
                // there that name unknown plain ids are skipped instead of creating rows.
                if (loadNesting.IsActive)
                    return null;

                row = new ResourceRow(resourceId, null, Model, grid, this);
                if (isLoaded)
                    row.SetIsLoaded(isLoaded);

                resourceRows.Add(resourceId, row);
                // There is no resource record, so transporter and population facts come only from
                // the log scans.
                BuildResourceRows(row, resourceId, null, false, IsTransporter(resourceId),
                    GetPopulationSize(resourceId) > 0, GetPopulationSize(resourceId) == 0);
            }

            createdAction?.Invoke(row);
            return row;
        }

        /// <summary>
        /// Builds a population member's rows under the parent's Population Members row. When the
        /// population has exactly one member (showAvailability), the usage, transporter, rider,
        /// state and constrained-entity layers are defined on the parent's rows with their own
        /// layer kinds, and the member gets no Tasks, state or Constrained Entities row of its own.
        /// In every case it gets its own Capacity row.
        /// </summary>
        private void BuildMemberRows(ResourceRow row, string displayName, ResourceRow parent, string parentName,
            IResourceRecord resource)
        {
            row.usageLayer = RowTree.AddSubRowTo(parent.ridersLayer, displayName, row, false);
            parent.GetChildRows().Add(row);
            row.showAvailability = GetPopulationSize(parentName) == 1;

            object usageRow = row.showAvailability ? parent.usageLayer : row.usageLayer;
            int usageLayerKind = row.showAvailability ? 11 : 3;
            row.resourceUsageLayer = RowTree.DefineLayerOn(usageRow, usageLayerKind);
            row.timeWindowLayer = RowTree.DefineLayerOn(row.usageLayer, 17);

            // A member inherits transporter status from the parent's work-schedule flag, which
            // BuildResourceRows sets for transporters.
            if (resource != null && resource.IsTransporter || parent != null && parent.GetWorkScheduleFlag().GetValueOrDefault())
            {
                row.constraintLayer = usageRow;
                int transporterLayerKind = row.showAvailability ? 12 : 4;
                row.transporterLayer = RowTree.DefineLayerOn(usageRow, transporterLayerKind);
                row.spareLayer1 = RowTree.AddSubRowTo(row.usageLayer, "Riders", null, false);
                // A folded member's riders are drawn on the parent's Riders row, although the
                // member's own Riders row is still created above.
                object ridersRow = (row.showAvailability ? parent : row).spareLayer1;
                row.riderLayer = RowTree.DefineLayerOn(ridersRow, transporterLayerKind);
                ApplyRidersVisibility(row);
            }

            if (Model.CanUseAdvancedLogs)
            {
                ApplyPopulationVisibility(parent);
                // The members row is expanded only when members keep rows of their own.
                if (!row.showAvailability)
                    grid.SetRowExpanded(parent.ridersLayer, true);

                if (row.showAvailability)
                {
                    row.stateLayer = RowTree.DefineLayerOn(parent.spareLayer2, 9);
                    row.stateChangeLayer = RowTree.DefineLayerOn(parent.spareLayer2, 10);
                    ApplyResourceStateVisibility(parent);
                }
                else
                {
                    row.spareLayer2 = RowTree.AddSubRowTo(row.usageLayer, "Resource State", null, false);
                    row.stateLayer = RowTree.DefineLayerOn(row.spareLayer2, 0);
                    row.stateChangeLayer = RowTree.DefineLayerOn(row.spareLayer2, 1);
                    ApplyResourceStateVisibility(row);
                }

                row.spareLayer3 = RowTree.AddSubRowTo(row.usageLayer, "Capacity", null, false);
                row.capacityLayer = RowTree.DefineLayerOn(row.spareLayer3, 2);
                ApplyCapacityVisibility(row);
            }

            // Folded members rely on the parent's Tasks row; GetTaskResourceRow redirects their
            // tasks to the parent.
            if (!row.showAvailability)
            {
                row.spareLayer5 = RowTree.AddSubRowTo(row.usageLayer, TasksRowName, null, false);
                ApplyTaskVisibility(row);
                if (Model.CanUseAdvancedLogs)
                {
                    row.spareLayer6 = RowTree.AddSubRowTo(row.spareLayer5, ResourceUsageRowName, null, false);
                    ApplyUsageRowVisibility(row);
                    row.spareLayer7 = RowTree.AddSubRowTo(row.spareLayer5, ConstraintsRowName, null, false);
                    ApplyConstraintRowVisibility(row);
                }
            }

            if (Model.CanUseAdvancedLogs)
            {
                if (row.showAvailability)
                {
                    row.constraintBoundLayer = RowTree.DefineLayerOn(parent.spareLayer4, 13);
                }
                else
                {
                    row.spareLayer4 = RowTree.AddSubRowTo(row.usageLayer, "Constrained Entities", null, false);
                    row.constraintBoundLayer = RowTree.DefineLayerOn(row.spareLayer4, 7);
                    ApplyConstrainedVisibility(row);
                }
            }

            UpdateTimeWindow(row);
        }

        /// <summary>
        /// Removes a row and everything hung under it: exception rows, sub-rows, the rows of its
        /// task rows, its members (via RemoveMembers, recursively), attached state rows, then the
        /// main row. The category node is released after the map entry is gone, and the row is
        /// disposed last. Unknown ids are ignored.
        /// </summary>
        private void RemoveResource(string resourceId)
        {
            ResourceRow row = null;
            if (!resourceRows.TryGetValue(resourceId, out row))
                return;

            RemoveExceptionRows(row);
            if (row.spareLayer1 != null)
                grid.RemoveRow(row.spareLayer1);
            if (row.spareLayer2 != null)
                grid.RemoveRow(row.spareLayer2);
            if (row.spareLayer3 != null)
                grid.RemoveRow(row.spareLayer3);
            if (row.spareLayer4 != null)
                grid.RemoveRow(row.spareLayer4);

            // Task rows registered on this resource lose their grid rows.
            foreach (EntityTimeline taskRow in row.disposables)
            {
                if (taskRow.GetItemLayer() != null)
                    grid.RemoveRow(taskRow.GetItemLayer());
            }

            if (row.ridersLayer != null)
            {
                RemoveMembers(row);
                grid.RemoveRow(row.ridersLayer);
                row.ridersLayer = null;
            }

            DetachStateRows(row);
            grid.RemoveRow(row.usageLayer);
            resourceRows.Remove(resourceId);

            if (row.timeAxis != null)
            {
                row.timeAxis.userObjects.Remove(row);
                RemoveNodeIfEmpty(row.timeAxis);
                row.timeAxis = null;
            }
            row.Dispose();
        }

        /// <summary>
        /// Returns false for a null or already registered column, and when CreateColumnRow refuses
        /// the column.
        /// </summary>
        private bool TryAddColumnRow(ITable table, ITableColumn column)
        {
            if (column == null)
                return false;

            TableColumnRow columnRow = null;
            if (tableColumnRows.TryGetValue(column, out columnRow))
                return false;

            return CreateColumnRow(table, column) != null;
        }

        /// <summary>
        /// Registers nothing and returns null unless the table is time-indexed and the column is
        /// flagged visible. Otherwise the column is registered, its row is placed under its
        /// planning category node or at the root, the name cell is written, and a layer is defined
        /// over the column row's BG data, using TimeSlot.StartTime and EndTime as bar bounds.
        /// </summary>
        private TableColumnRow CreateColumnRow(ITable table, ITableColumn column)
        {
            if (!table.IsTimeIndexed || column.PlanningSettings == null || !column.PlanningSettings.VisibleInGanttViews)
                return null;

            var columnRow = new TableColumnRow(table, column, column.PlanningSettings.CategoryNameInGanttViews, Model);
            tableColumnRows.Add(column, columnRow);

            string category = column.PlanningSettings.CategoryNameInGanttViews;
            if (!string.IsNullOrWhiteSpace(category))
            {
                RowNode node = base.GetOrCreateNode(category);
                columnRow.Bh = node;
                node.userObjects.Add(columnRow);
                columnRow.Bg = RowTree.AddSubRowTo(columnRow.Bh.rowHandle, TableCategoryRowName, columnRow, false);
            }

            if (columnRow.Bg == null)
                columnRow.Bg = RowTree.AddRootRow(TableCategoryRowName, columnRow, false);

            grid.SetCellValue(columnRow.Bg, 0, columnRow.A());
            RowTree.DefineLayerOn(columnRow.Bg, 0, columnRow.BG,
                ExpressionBuilder<TimeSlot>.A(p => p.StartTime),
                ExpressionBuilder<TimeSlot>.A(p => p.EndTime), null);
            ApplyTableRowVisibility(columnRow);
            return columnRow;
        }

        /// <summary>
        /// Unregisters the column, removes its grid row, releases its category node if that is now
        /// empty, and disposes the row. Unknown columns are ignored.
        /// </summary>
        private void RemoveColumnRow(ITable table, ITableColumn column)
        {
            TableColumnRow columnRow = null;
            if (!tableColumnRows.TryGetValue(column, out columnRow))
                return;

            grid.RemoveRow(columnRow.Bg);
            tableColumnRows.Remove(column);
            if (columnRow.Bh != null)
            {
                columnRow.Bh.userObjects.Remove(columnRow);
                RemoveNodeIfEmpty(columnRow.Bh);
                columnRow.Bh = null;
            }
            columnRow.Dispose();
        }

        /// <summary>
        /// Feeds each state observation into its row, and does nothing without advanced logs. Items
        /// within a row are chained: the first item a row gets in this pass has NaN as its stacked
        /// base, and each later item gets the previous item's value. For example, values 5 and then
        /// 8 give bases NaN and 5. Observations that have no row are skipped without a progress
        /// step.
        /// </summary>
        private IEnumerable<int> LoadStateObservations(int progress)
        {
            if (!Model.CanUseAdvancedLogs)
                yield break;

            foreach (ChartRow row in stateRows.Values)
                row.ResetExtents();

            var stackedBases = new Dictionary<ChartRow, double>();
            foreach (IStateObservationRecord record in Model.StateObservationLog)
            {
                ChartRow row = GetOrCreateStateRow(record, Model);
                if (row == null)
                    continue;

                double stackedBase;
                if (!stackedBases.TryGetValue(row, out stackedBase))
                {
                    row.ResetExtents();
                    stackedBase = double.NaN;
                }

                var item = new StateItem(record, row, Model);
                item.SetStackedBase(stackedBase);
                row.AddItem(item, Model.UseCachedRecords);
                stackedBases[row] = item.GetItem().Value;
                yield return ++progress;
            }

            // Items are refreshed once, after all observations have been added.
            foreach (ChartRow row in stateRows.Values)
                row.RefreshItems();

            ApplyStateRowVisibilityAll();
        }

        /// <summary>
        /// Observations whose object type and name both equal the model name, ignoring case, get
        /// standalone rows under their statistic category path or at the root. Other observations
        /// become sub-rows of the owning resource row, and a folded member's go to its parent's
        /// row. Returns null when the owner has no row, which drops the observation. The first
        /// record for a key fixes the layer kind: 16 for string values, 15 otherwise.
        /// </summary>
        private ChartRow GetOrCreateStateRow(IStateObservationRecord record, GanttHost host)
        {
            bool isString = record.StringValue != null;
            string objectType = record.ObjectType;
            string objectName = record.ObjectName;
            string dataSource = record.DataSource;
            Tuple<string, string, string> key = Tuple.Create(objectType, objectName, dataSource);

            ChartRow row;
            if (!stateRows.TryGetValue(key, out row))
            {
                if (StringExtensions.EqualsIgnoreCaseOrdinal(objectName, host.ModelName) &&
                    StringExtensions.EqualsIgnoreCaseOrdinal(objectType, host.ModelName))
                {
                    row = new ChartRow(dataSource, objectName, grid);
                    string categoryPath = host.GetStateStatisticCategoryPath(dataSource, record);
                    if (!string.IsNullOrWhiteSpace(categoryPath))
                    {
                        RowNode node = base.GetOrCreateNode(categoryPath);
                        row.settings = node;
                        node.userObjects.Add(row);
                        row.SetRowTag(RowTree.AddSubRowTo(row.settings.rowHandle, row.GetRowName(), row, false));
                    }
                    else
                    {
                        row.SetRowTag(RowTree.AddRootRow(row.GetRowName(), row, false));
                    }
                    grid.SetCellColor(row.GetRowTag(), 0, Color.Transparent);
                }
                else
                {
                    ResourceRow owner = null;
                    if (!resourceRows.TryGetValue(objectName, out owner))
                        return null;

                    if (owner.showAvailability)
                    {
                        ResourceRow parentRow = null;
                        IResourceRecord resource = owner.GetResource();
                        // Member rows are created with the parent's record in GetResourceRow, so
                        // this finds the parent's row, or builds and reloads it if it is missing.
                        if (resource != null)
                            parentRow = GetOrCreateResourceRow(resource, true);
                        if (parentRow == null)
                            return null;
                        owner = parentRow;
                    }

                    row = new ChartRow(dataSource, objectName, grid);
                    row.SetRowTag(RowTree.AddSubRowTo(owner.usageLayer, dataSource, row, false));
                    owner.GetChildRecords().Add(row);
                }

                row.SetLayerKey(RowTree.DefineLayerOn(row.GetRowTag(), isString ? 16 : 15));
                stateRows[key] = row;
            }
            return row;
        }

        /// <summary>
        /// Keys are copied first because RemoveStateRow changes the dictionary.
        /// </summary>
        private void RemoveAllStateRows()
        {
            foreach (Tuple<string, string, string> key in stateRows.Keys.ToList())
                RemoveStateRow(key.Item1, key.Item2, key.Item3);
        }

        /// <summary>
        /// Drops the map entry and the category-node link, then disposes the row. DetachStateRows
        /// takes resource-owned state rows out of the grid separately.
        /// </summary>
        private void RemoveStateRow(string objectType, string objectName, string dataSource)
        {
            ChartRow row = null;
            var key = new Tuple<string, string, string>(objectType, objectName, dataSource);
            if (!stateRows.TryGetValue(key, out row))
                return;

            stateRows.Remove(key);
            if (row.settings != null)
            {
                row.settings.userObjects.Remove(row);
                RemoveNodeIfEmpty(row.settings);
                row.settings = null;
            }
            row.Dispose();
        }

        /// <summary>
        /// A task row under a category node is removed from the grid and its node is released. A
        /// task row owned by a resource loses its grid row only when that row is its own; when it
        /// reuses the resource's Tasks row (spareLayer5), that row is kept.
        /// </summary>
        private void RemoveTaskRow(EntityTimeline taskRow)
        {
            RowNode node = taskRow.GetSpareLayerThree() as RowNode;
            if (node != null)
            {
                node.userObjects.Remove(taskRow);
                RemoveNodeIfEmpty(node);
                taskRow.SetSpareLayerThree(null);
                grid.RemoveRow(taskRow.GetItemLayer());
            }
            else
            {
                ResourceRow owner = taskRow.GetSpareLayerThree() as ResourceRow;
                if (owner != null && taskRow.GetItemLayer() != owner.spareLayer5)
                    grid.RemoveRow(taskRow.GetItemLayer());
            }
            taskRow.Dispose();
        }

        /// <summary>
        /// Finds the row for the task's facility location, using its id and falling back to its
        /// name. When that row is a folded member, the parent row is returned instead, looked up by
        /// the prefix before '[' if GetResourceRow did not supply it. For example, "Bay[1]" with
        /// population size 1 gives row "Bay". With onlyRow set, any other result yields null.
        /// </summary>
        private ResourceRow GetTaskResourceRow(ITaskRecord task, bool reload, Action<ResourceRow> createdAction,
            ResourceRow onlyRow)
        {
            string locationId = task.FacilityLocationId ?? task.FacilityLocationName;
            ResourceRow parent;
            ResourceRow row = GetResourceRow(locationId, task.FacilityLocationName, createdAction, out parent, false);
            if (row == null)
                return null;

            if (row.showAvailability && parent == null)
            {
                int bracket = locationId.IndexOf('[');
                if (bracket != -1)
                    resourceRows.TryGetValue(locationId.Substring(0, bracket), out parent);
            }

            if (row.showAvailability && parent != null)
            {
                if (onlyRow != null && onlyRow != parent)
                    return null;

                return parent;
            }

            if (onlyRow != null && onlyRow != row)
                return null;

            return row;
        }

        /// <summary>
        /// Decides where a task is drawn. The row name comes from the active row-name expression
        /// ("[None]" when the value is blank) or is "Tasks". A non-blank category value puts the
        /// row under that category node; otherwise it goes under the task's resource, and a
        /// same-named row already in that place is reused. Without either expression, the task row
        /// reuses the resource's own Tasks, Resource Usage and Constraints rows.
        /// </summary>
        private EntityTimeline GetOrCreateTaskRow(ITaskRecord task, bool reload, Action<ResourceRow> createdAction,
            ResourceRow onlyRow)
        {
            string rowName = null;
            bool hasRowExpression = false;
            string rowExpression = Model.ActiveTaskLogExpressionFor(ResourceTaskRowNameKey);

            if (!string.IsNullOrWhiteSpace(rowExpression))
            {
                hasRowExpression = true;
                string value = task.GetLogExpressionValue(rowExpression)?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                    rowName = value;
                else
                    rowName = "[None]";
            }
            else
            {
                rowName = TasksRowName;
            }

            RowNode categoryNode = null;
            string categoryExpression = Model.ActiveTaskLogExpressionFor(ResourceTaskCategoryNameKey);
            if (!string.IsNullOrWhiteSpace(categoryExpression))
            {
                string category = task.GetLogExpressionValue(categoryExpression)?.ToString();
                if (!string.IsNullOrWhiteSpace(category))
                    categoryNode = base.GetOrCreateNode(category);
            }

            // Single-resource reloads skip tasks that are drawn under category nodes.
            if (onlyRow != null && categoryNode != null)
                return null;

            ResourceRow resourceRow = null;
            if (categoryNode == null)
            {
                resourceRow = GetTaskResourceRow(task, reload, createdAction, onlyRow);
                if (resourceRow == null)
                    return null;

                foreach (EntityTimeline existing in resourceRow.disposables)
                {
                    if (existing.GetName() == rowName)
                        return existing;
                }
            }
            else
            {
                foreach (EntityTimeline existing in categoryNode.userObjects.OfType<EntityTimeline>())
                {
                    if (existing.GetName() == rowName)
                        return existing;
                }
            }

            var taskRow = new EntityTimeline(rowName, Model, grid);
            // Only newly made rows are cleared; rows returned above keep their items.
            if (reload)
                taskRow.ClearAll();

            if (!hasRowExpression && categoryNode == null)
            {
                taskRow.SetItemLayer(resourceRow.spareLayer5);
                taskRow.SetSpareLayerOne(resourceRow.spareLayer6);
                taskRow.SetSpareLayerTwo(resourceRow.spareLayer7);
                taskRow.SetSpareLayerThree(resourceRow);
            }
            else
            {
                object parentRow = categoryNode != null ? categoryNode.rowHandle : null;
                if (parentRow == null)
                    parentRow = resourceRow.spareLayer5;

                taskRow.SetItemLayer(RowTree.AddSubRowTo(parentRow, rowName, null, false));
                taskRow.SetSpareLayerOne(RowTree.AddSubRowTo(taskRow.GetItemLayer(), ResourceUsageRowName, null, false));
                taskRow.SetSpareLayerTwo(RowTree.AddSubRowTo(taskRow.GetItemLayer(), ConstraintsRowName, null, false));

                object owner = categoryNode;
                if (categoryNode == null)
                    owner = resourceRow;
                taskRow.SetSpareLayerThree(owner);
            }

            // Layers are defined on whichever three rows were chosen above, whether they are
            // shared or new.
            taskRow.SetTaskLayer(RowTree.DefineLayerOn(taskRow.GetItemLayer(), 8));
            taskRow.SetResourceLayer(RowTree.DefineLayerOn(taskRow.GetSpareLayerOne(), 3));
            taskRow.SetConstraintLayer(RowTree.DefineLayerOn(taskRow.GetSpareLayerTwo(), 7));

            // Registering the row with its resource, its category node, or both is what lets the
            // searches above find and reuse it.
            if (resourceRow != null)
                resourceRow.disposables.Add(taskRow);
            if (categoryNode != null)
                categoryNode.userObjects.Add(taskRow);

            ApplyTaskVisibility(taskRow);
            ApplyUsageRowVisibility(taskRow);
            ApplyConstraintRowVisibility(taskRow);

            return taskRow;
        }

        public override Color ColorFor(object userObject)
        {
            return base.ColorFor(userObject);
        }

        /// <summary>
        /// Exception items are told apart by their property count. Three properties are treated as
        /// a day exception, labeled with its day pattern. Six are treated as a period exception,
        /// labeled with its description when the type is Down and with its value otherwise.
        /// Anything else, or a missing property, falls back to the base text.
        /// </summary>
        public override string TextFor(object userObject)
        {
            IProperties properties = userObject as IProperties;
            if (properties != null)
            {
                if (properties.Count == 3)
                {
                    IProperty patternProperty = properties["WorkDayExceptionsDayPattern"];
                    if (patternProperty != null)
                        return patternProperty.Value;
                }
                else if (properties.Count == 6)
                {
                    IProperty property = properties["WorkPeriodExceptionsExceptionType"];
                    if (property != null)
                    {
                        string labelName =
                            property.Value == Dorvetec.DorvetecEnums.WorkPeriodExceptionType.Down.ToString()
                                ? "WorkPeriodExceptionsDescription"
                                : "WorkPeriodExceptionsValue";
                        property = properties[labelName];
                        if (property != null)
                            return property.Value;
                    }
                }
            }
            return base.TextFor(userObject);
        }

        /// <summary>
        /// Any property-set object, such as an exception item, gets a tooltip built from its
        /// properties.
        /// </summary>
        public override LogEntryBuilder GetTooltipInfoFor(object userObject)
        {
            IProperties properties = userObject as IProperties;
            if (properties != null)
                return new LogEntryBuilder(properties);

            return base.GetTooltipInfoFor(userObject);
        }

        /// <summary>
        /// Runs the reload as an iterative grid operation so that progress is reported. reloadAll
        /// forces a reload even when the result versions are unchanged.
        /// </summary>
        public void SetVisible(bool reloadAll = false)
        {
            grid.DoIterativeLoadOperation(() => ReloadAndReveal(reloadAll));
        }

        /// <summary>
        /// EnsureSomethingIsVisible runs only after the whole load has been enumerated.
        /// </summary>
        private IEnumerable<int> ReloadAndReveal(bool reloadAll)
        {
            foreach (int progress in SetVisibility(reloadAll))
                yield return progress;

            grid.EnsureSomethingIsVisible();
        }

        /// <summary>
        /// Acts only when every log is empty. Raising generation makes any running load report -1
        /// from then on, and the rows are reset before the grid is notified.
        /// </summary>
        public void ClearAll()
        {
            if (AllLogsEmpty())
            {
                generation++;
                ResetRows();
                grid.NotifyGanttCleared();
            }
        }

        private bool AllLogsEmpty()
        {
            return !Model.ConstraintLog.Any() && !Model.TaskLog.Any() && !Model.StateObservationLog.Any() &&
                   !Model.TransporterUsageLog.Any() && !Model.ResourceStateLog.Any() &&
                   !Model.ResourceCapacityLog.Any() && !Model.ResourceUsageLog.Any();
        }

        /// <summary>
        /// Returns the view to its pre-load state while keeping the rows of resources that have a
        /// record. Layers and time windows are cleared, every task row and population member is
        /// removed, and rows created from log ids alone are dropped. The population, transporter
        /// and state-row caches are cleared, and the versions go to -1 so that the next
        /// SetVisibility reloads. EndUpdate runs even if a step throws.
        /// </summary>
        private void ResetRows()
        {
            try
            {
                grid.BeginUpdate();

                foreach (ResourceRow row in resourceRows.Values)
                {
                    row.ClearAllLayers();
                    row.SetTimeWindow(default(DateTime?), default(DateTime?));
                }

                foreach (EntityTimeline taskRow in taskRows)
                    RemoveTaskRow(taskRow);

                taskRows.Clear();
                taskIndex.Clear();

                ClearLayers(grid);
                RefreshUsageCells();

                // Ids are copied with ToArray because RemoveMembers deletes entries from
                // resourceRows during the loop.
                foreach (string id in resourceRows.Values.Where(row => row.HasRiders()).Select(row => row.ResourceName).ToArray())
                {
                    ResourceRow row;
                    if (resourceRows.TryGetValue(id, out row))
                        RemoveMembers(row);
                }

                // Rows without a record come only from log ids, so they are rebuilt by the next
                // load if the logs still name them.
                foreach (string id in resourceRows.Values.Where(row => row.GetResource() == null).Select(row => row.ResourceName).ToArray())
                    RemoveResource(id);

                populationSizes.Clear();
                transporterNames.Clear();
                RemoveAllStateRows();
            }
            finally
            {
                grid.EndUpdate();
            }

            interactiveVersion = -1;
            planVersion = -1;
            riskVersion = -1;
        }

        private static Func<ITaskStateRecord, bool> WorkingStateFilter => workingStateFilter;

        /// <summary>
        /// Feeds log records into rows in a fixed order: tasks come first, so taskIndex can route
        /// usage and constraint records to task rows; then usage, states, capacities, constraints
        /// and transporter usage follow. With onlyRow set, only that row's records apply, and
        /// routing uses a fresh local index, so records attach only to task rows found in this
        /// pass. Usage records for other rows yield no progress.
        /// </summary>
        private IEnumerable<int> LoadRecords(int progress, ResourceRow onlyRow = null)
        {
            ItemIndex lookup = taskIndex;
            ItemIndex localIndex = null;
            if (onlyRow != null)
            {
                localIndex = new ItemIndex();
                lookup = localIndex;
            }

            foreach (ITaskRecord task in Model.TaskLog)
            {
                EntityTimeline taskRow = GetOrCreateTaskRow(task, true, resetResourceAction, onlyRow);
                if (taskRow != null)
                {
                    taskRow.AddTask(task, Model.UseCachedRecords);
                    taskRows.Add(taskRow);
                    // The shared index is updated even on single-row reloads, so
                    // GetUserReferenceForObject can find the task row later.
                    taskIndex.SetItem(task.TaskId, taskRow);
                    localIndex?.SetItem(task.TaskId, taskRow);
                }
                yield return ++progress;
            }

            // The usage pass is timed and traced. The state window supplies, for each usage
            // record, the overlapping suspended or constrained task-state intervals.
            DateTime usageStart = DateTime.Now;
            var stateWindow = new TaskStateWindow(Model.TaskStateLog, WorkingStateFilter);

            foreach (IResourceUsageRecord usage in Model.ResourceUsageLog)
            {
                // With onlyRow set, records for other ids are skipped without a lookup, so no rows
                // are created for them.
                ResourceRow row = onlyRow != null && onlyRow.GetObjectName() != usage.ResourceId
                    ? null
                    : GetResourceRow(usage.ResourceId, usage.ResourceName, resetResourceAction, false);

                if (row != null && (onlyRow == null || row == onlyRow))
                {
                    var ranges = new List<TimeRange>();
                    stateWindow.ForEachOverlapping(usage, state => ranges.Add(new TimeRange(state.StartTime, state.EndTime)));
                    row.AddResourceUsage(usage, ranges.ToArray(), Model.UseCachedRecords);
                    yield return ++progress;
                }

                // Every usage record is also offered to its task's row, whether or not a resource
                // row matched.
                lookup.GetItem(usage.TaskId)?.AddResourceUsage(usage, Model.UseCachedRecords);
            }

            Trace.WriteLine(string.Format("Resource Gantt Resource Usage Log load time: {0}", DateTime.Now - usageStart));
            Trace.WriteLine(string.Format("Resource Gantt Task state log window stats: {0}, {1}, {2}",
                stateWindow.Version, stateWindow.ChangeCount, stateWindow.PruneCount));

            // From here on GetResourceRow creates no plain (unbracketed) rows, but members of
            // known populations can still be created.
            using (loadNesting.CreateScope())
            {
                foreach (IResourceStateRecord state in Model.ResourceStateLog)
                {
                    ResourceRow row = onlyRow != null && onlyRow.GetObjectName() != state.ResourceId
                        ? null
                        : GetResourceRow(state.ResourceId, state.ResourceName, resetResourceAction, false);

                    if (row != null && (onlyRow == null || row == onlyRow))
                    {
                        row.AddStateChange(state, Model.UseCachedRecords);
                        row.AddStateUsage(state, Model.UseCachedRecords);
                    }
                    yield return ++progress;
                }

                foreach (IResourceCapacityRecord capacity in Model.ResourceCapacityLog)
                {
                    ResourceRow row = onlyRow != null && onlyRow.GetObjectName() != capacity.ResourceId
                        ? null
                        : GetResourceRow(capacity.ResourceId, capacity.ResourceName, resetResourceAction, false);

                    if (row != null && (onlyRow == null || row == onlyRow))
                        row.AddCapacity(capacity, Model.UseCachedRecords);

                    yield return ++progress;
                }

                foreach (IConstraintRecord constraint in Model.ConstraintLog)
                {
                    // Only arrival, availability and pickup constraints draw on resource rows;
                    // every constraint still goes to its task row.
                    if (StringExtensions.EqualsIgnoreCase(constraint.ConstraintTypeId, "Resource Arrival") ||
                        StringExtensions.EqualsIgnoreCase(constraint.ConstraintTypeId, "Resource Availability") ||
                        StringExtensions.EqualsIgnoreCase(constraint.ConstraintTypeId, "Transporter Pickup"))
                    {
                        ResourceRow row = onlyRow != null && onlyRow.GetObjectName() != constraint.ConstraintItemId
                            ? null
                            : GetResourceRow(constraint.ConstraintItemId, constraint.ConstraintItem, resetResourceAction, false);

                        if (row != null && (onlyRow == null || row == onlyRow))
                            row.AddConstraint(constraint, Model.UseCachedRecords);
                    }

                    lookup.GetItem(constraint.TaskId)?.AddConstraint(constraint, RowLayerKind.e, Model.UseCachedRecords);
                    yield return ++progress;
                }

                foreach (ITransporterUsageRecord transporterUsage in Model.TransporterUsageLog)
                {
                    ResourceRow row = onlyRow != null && onlyRow.GetObjectName() != transporterUsage.TransporterId
                        ? null
                        : GetResourceRow(transporterUsage.TransporterId, transporterUsage.TransporterName, resetResourceAction, false);

                    if (row != null && (onlyRow == null || row == onlyRow))
                        row.AddTransporterUsage(transporterUsage, Model.UseCachedRecords);

                    yield return ++progress;
                }
            }
        }

        /// <summary>
        /// For example, a load that captured generation 5 keeps yielding its counts while
        /// generation is 5, and yields -1 once ClearAll or a newer SetVisibility raises it to 6.
        /// </summary>
        private int ProgressFor(int loadGeneration, int progress)
        {
            if (loadGeneration == generation)
                return progress;

            return -1;
        }

        /// <summary>
        /// Full reload of all log data, as an iterator that yields progress. It returns at once
        /// when all three result versions match the last load and reloadAll is false. Otherwise it
        /// resets rows; rescans names, categories and the filter; recomputes each row's category
        /// and showAvailability; loads records and state observations; applies riders, time windows
        /// and layers; and finally stores the versions.
        /// </summary>
        public IEnumerable<int> SetVisibility(bool reloadAll = false)
        {
            if (Model.InteractiveResultsVersion == interactiveVersion && Model.PlanResultsVersion == planVersion &&
                Model.RiskResultsVersion == riskVersion && !reloadAll)
                yield break;

            DateTime startTime = DateTime.Now;
            lastUsageByResource.Clear();
            int progress = 0;
            // Captured so that the yields below turn into -1 if another load or ClearAll starts
            // while this one is being enumerated.
            int currentGeneration = ++generation;

            // The NestingCounter scopes hold the timing trace and the grid.EndUpdate that pairs
            // with the BeginUpdate below. The model's reload waiter is held for the whole load.
            using (new NestingCounter(() => Trace.WriteLine(string.Format("Resource gantt generation took: {0}", DateTime.Now - startTime))).CreateScope())
            using (Model.CreateReloadWaiter())
            using (new NestingCounter(() => grid.EndUpdate()).CreateScope())
            {
                grid.BeginUpdate();
                // ResetRows has its own BeginUpdate and EndUpdate pair, nested inside this one.
                ResetRows();
                yield return ProgressFor(currentGeneration, ++progress);

                try
                {
                    foreach (ResourceRow row in resourceRows.Values)
                    {
                        row.ClearAllLayers();
                        yield return ProgressFor(currentGeneration, ++progress);
                    }

                    foreach (int step in LoadResourceNames(progress))
                    {
                        progress = step;
                        yield return ProgressFor(currentGeneration, progress);
                    }

                    foreach (int step in LoadCategories(progress))
                    {
                        progress = step;
                        yield return ProgressFor(currentGeneration, progress);
                    }

                    UpdateResourceFilter();
                    yield return ProgressFor(currentGeneration, ++progress);

                    foreach (ResourceRow row in resourceRows.Values)
                    {
                        UpdateCategory(row);
                        yield return ProgressFor(currentGeneration, ++progress);
                    }

                    foreach (ResourceRow row in resourceRows.Values)
                    {
                        // Recomputed for every row because population sizes were just rescanned. A
                        // row whose name has a population size of exactly 1 is folded.
                        row.showAvailability = GetPopulationSize(row.GetObjectName()) == 1;
                        yield return ProgressFor(currentGeneration, ++progress);
                    }

                    foreach (int step in LoadRecords(progress, null))
                    {
                        progress = step;
                        yield return ProgressFor(currentGeneration, progress);
                    }

                    RefreshUsageCells();
                    ApplyCapacityVisibilityAll();

                    foreach (int step in LoadStateObservations(progress))
                    {
                        progress = step;
                        yield return ProgressFor(currentGeneration, progress);
                    }
                }
                finally
                {
                    // Riders placement is applied even if enumeration stops early or a step
                    // throws.
                    ApplyRidersVisibilityAll();
                }

                // Time windows and layer visibility depend on the records loaded above, so they
                // follow the loading steps.
                UpdateTimeWindows(GetVisible());
                ApplyLayerVisibilityAll();
                // The versions are stored only after a complete pass, so an abandoned load is
                // repeated the next time.
                interactiveVersion = Model.InteractiveResultsVersion;
                planVersion = Model.PlanResultsVersion;
                riskVersion = Model.RiskResultsVersion;
            }
        }

        /// <summary>
        /// A pre-scan that runs before any rows are built. Every log that names resources feeds the
        /// population sizes. Capacity records also feed the variable-capacity check, and
        /// transporter usage records register transporter ids. Only arrival and availability
        /// constraints are counted here.
        /// </summary>
        private IEnumerable<int> LoadResourceNames(int progress)
        {
            foreach (IResourceStateRecord record in Model.ResourceStateLog)
            {
                RecordPopulationMember(record.ResourceName);
                yield return ++progress;
            }

            foreach (IResourceCapacityRecord record in Model.ResourceCapacityLog)
            {
                RecordPopulationMember(record.ResourceName);
                RecordCapacity(record.ResourceId, record.CapacityScheduled);
                yield return ++progress;
            }

            foreach (IResourceUsageRecord record in Model.ResourceUsageLog)
            {
                RecordPopulationMember(record.ResourceName);
                yield return ++progress;
            }

            foreach (IConstraintRecord record in Model.ConstraintLog)
            {
                if (!StringExtensions.EqualsIgnoreCase(record.ConstraintTypeId, "Resource Arrival") &&
                    !StringExtensions.EqualsIgnoreCase(record.ConstraintTypeId, "Resource Availability"))
                    continue;

                RecordPopulationMember(record.ConstraintItem);
                yield return ++progress;
            }

            foreach (ITransporterUsageRecord record in Model.TransporterUsageLog)
            {
                RecordPopulationMember(record.TransporterName);
                AddTransporter(record.TransporterId);
                yield return ++progress;
            }
        }

        /// <summary>
        /// Returns (prefix, index text) for ids that contain '[' or ']', so "Pool[12]" gives
        /// ("Pool", "12"). "Pool[" gives ("Pool", ""), and ids without brackets give null.
        /// </summary>
        private Tuple<string, string> SplitMemberId(string resourceId)
        {
            bool hasBracket = false;
            foreach (char character in resourceId)
            {
                if (character == '[' || character == ']')
                {
                    hasBracket = true;
                    break;
                }
            }

            if (!hasBracket)
                return null;

            string[] parts = resourceId.Split(memberIdSeparators);
            if (parts.Length > 1)
                return Tuple.Create(parts[0], parts[1]);

            return null;
        }

        /// <summary>
        /// Keeps the largest member index seen per population, so "Pool[2]" then "Pool[5]" leave 5.
        /// Ids whose bracket part is not an integer, or that have no bracket, are ignored. A
        /// population whose only member is "Pool[0]" records 0, which the rest of the code treats
        /// as having no members.
        /// </summary>
        private void RecordPopulationMember(string resourceId)
        {
            Tuple<string, string> parts = SplitMemberId(resourceId);
            int index;
            if (parts != null && int.TryParse(parts.Item2, out index))
            {
                int known;
                if (!populationSizes.TryGetValue(parts.Item1, out known) || index > known)
                    populationSizes[parts.Item1] = index;
            }
        }

        /// <summary>
        /// Unknown names report 0.
        /// </summary>
        private int GetPopulationSize(string resourceName)
        {
            int size = 0;
            populationSizes.TryGetValue(resourceName, out size);
            return size;
        }

        /// <summary>
        /// Registers both the full id and, for members, the population prefix.
        /// </summary>
        private void AddTransporter(string transporterId)
        {
            transporterNames.Add(transporterId);
            Tuple<string, string> parts = SplitMemberId(transporterId);
            if (parts != null)
                transporterNames.Add(parts.Item1);
        }

        private bool IsTransporter(string resourceId)
        {
            return transporterNames.Contains(resourceId);
        }

        /// <summary>
        /// For example, capacities 2, 2 and 3 for "Crane" store 2, leave it unchanged, and then
        /// mark the id variable; values after that are ignored. The doubles are compared exactly.
        /// </summary>
        private void RecordCapacity(string resourceId, double capacity)
        {
            if (variableCapacityIds.Contains(resourceId))
                return;

            double known;
            if (capacityValues.TryGetValue(resourceId, out known))
            {
                if (known != capacity)
                    variableCapacityIds.Add(resourceId);
            }
            else
            {
                capacityValues[resourceId] = capacity;
            }
        }

        private bool HasVariableCapacity(string resourceId)
        {
            return variableCapacityIds.Contains(resourceId);
        }

        /// <summary>
        /// Rebuilds displayCategories so that the first non-blank value wins, taking sources in
        /// order: the resource info log, then state-record categories, then the model's category
        /// for usage records. The usage pass stores the model's value even when it is blank.
        /// UpdateCategory and BuildResourceRows then fall back to the record's category.
        /// </summary>
        private IEnumerable<int> LoadCategories(int progress)
        {
            displayCategories.Clear();

            foreach (IResourceInfoRecord record in Model.ResourceInfoLog)
            {
                if (!displayCategories.ContainsKey(record.ResourceId) && !string.IsNullOrWhiteSpace(record.DisplayCategory))
                    displayCategories[record.ResourceId] = record.DisplayCategory;

                yield return ++progress;
            }

            foreach (IResourceStateRecord record in Model.ResourceStateLog)
            {
                if (!displayCategories.ContainsKey(record.ResourceId) && !string.IsNullOrWhiteSpace(record.ResourceCategory))
                    displayCategories[record.ResourceId] = record.ResourceCategory;

                yield return ++progress;
            }

            foreach (IResourceUsageRecord record in Model.ResourceUsageLog)
            {
                if (!displayCategories.ContainsKey(record.ResourceId))
                    displayCategories[record.ResourceId] = Model.GetDisplayCategoryFor(record);

                yield return ++progress;
            }
        }

        /// <summary>
        /// Filtering is on only when the model asks for it and a resource info log exists. The set
        /// then holds each info record's id plus the names derived by GetResourceIdSegments, so
        /// both populations and their members pass.
        /// </summary>
        private void UpdateResourceFilter()
        {
            if (!Model.FilterResourceGanttToResourceInfoLog || Model.ResourceInfoLog == null)
            {
                resourceFilter = null;
                return;
            }

            resourceFilter = new HashSet<string>(Model.ResourceInfoLog?.SelectMany(record => GetResourceIdSegments(record)));
        }

        public static Regex ResourceIdPattern => resourceIdPattern;

        /// <summary>
        /// "Pool[2]" yields "Pool[2]" and "Pool", and "Worker.12" yields "Worker.12" and "Worker".
        /// A bracketed id ending in ']' never matches the pattern.
        /// </summary>
        private IEnumerable<string> GetResourceIdSegments(IResourceInfoRecord record)
        {
            yield return record.ResourceId;

            int bracket = record.ResourceId.IndexOf('[');
            if (bracket != -1)
                yield return record.ResourceId.Substring(0, bracket);

            Match match = ResourceIdPattern.Match(record.ResourceId);
            if (match == null || !match.Success || match.Groups.Count < 2)
                yield break;

            yield return match.Groups[1].Value;
        }

        /// <summary>
        /// Reapplies every visibility toggle in one batched grid update and runs afterRefresh
        /// inside the same batch. No data is reloaded.
        /// </summary>
        public void RefreshAll(Action afterRefresh = null)
        {
            try
            {
                GetVisible()?.BeginUpdate();
                ApplyResourceStateVisibilityAll();
                ApplyExceptionVisibilityAll();
                ApplyConstrainedVisibilityAll();
                ApplyCapacityVisibilityAll();
                ApplyPopulationVisibilityAll();
                ApplyTableRowVisibilityAll();
                ApplyStateRowVisibilityAll();
                ApplyRidersVisibilityAll();
                ApplyLayerVisibilityAll();
                ApplyTaskVisibilityAll();
                ApplyUsageRowVisibilityAll();
                ApplyConstraintRowVisibilityAll();
                afterRefresh?.Invoke();
            }
            finally
            {
                GetVisible()?.EndUpdate();
            }
        }

        /// <summary>
        /// Finds the expression's slot by key, or appends it, then defines grid column 1 + slot;
        /// with two expressions registered, a new third one goes to column 3. A new expression gets
        /// width 50, and re-adding a known key passes -1. The sort comparer follows the data format
        /// and defaults to an object comparer. All usage cells are then rewritten.
        /// </summary>
        public void AddUsageColumn(ILogExpressionInfo expression)
        {
            int width = -1;
            int index = EnumerableIndexer.A(usageExpressions, existing => existing.Key == expression.Key);
            if (index < 0)
            {
                index = usageExpressions.Count;
                usageExpressions.Add(expression);
                width = 50;
            }

            IComparer comparer = Comparer<object>.Default;
            switch (expression.DataFormat)
            {
                case ExpressionDataFormat.Real:
                    comparer = Comparer<double>.Default;
                    break;
                case ExpressionDataFormat.Integer:
                    comparer = Comparer<int>.Default;
                    break;
                case ExpressionDataFormat.Boolean:
                    comparer = Comparer<bool>.Default;
                    break;
                case ExpressionDataFormat.DateTime:
                    comparer = Comparer<DateTime>.Default;
                    break;
                case ExpressionDataFormat.TimeSpan:
                    comparer = Comparer<TimeSpan>.Default;
                    break;
                case ExpressionDataFormat.String:
                    comparer = Comparer<string>.Default;
                    break;
            }

            string title = expression.Name;
            if (expression.UnitType != DorvetecUnitType.None)
            {
                // When the expression has a unit, the title gains the display unit name in
                // parentheses, and 0 is used as the display units when there is no model.
                var unitType = (Dorvetec.DorvetecEnums.UnitType)expression.UnitType;
                title = string.Concat(expression.Name, " (",
                    UnitConverter.GetUnitName(unitType, Model?.GetDisplayUnitsForType(expression.UnitType) ?? 0), ")");
            }

            grid.DefineColumn(1 + index, title, width, comparer);
            RefreshUsageCells();
        }

        /// <summary>
        /// Removes grid column 1 + slot and every registered expression with that key. The slots of
        /// later expressions in usageExpressions shift down by one.
        /// </summary>
        public void RemoveUsageColumn(ILogExpressionInfo expression)
        {
            if (!usageExpressions.Any(existing => existing.Key == expression.Key))
                return;

            int index = EnumerableIndexer.A(usageExpressions, existing => existing.Key == expression.Key);
            if (index < 0)
                return;

            grid.RemoveColumn(1 + index);
            usageExpressions.RemoveAll(existing => existing.Key == expression.Key);
        }

        /// <summary>
        /// Refreshes top-level rows and, for populations, each member.
        /// </summary>
        private void RefreshUsageCells()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                RefreshUsageCells(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        RefreshUsageCells(member);
                }
            }
        }

        /// <summary>
        /// On first use in a load, walks the whole usage log so that the last record per resource
        /// id wins. With an empty log the cache stays empty and null is returned.
        /// </summary>
        private IResourceUsageRecord GetLastUsageRecord(string resourceId)
        {
            if (lastUsageByResource.Count == 0 && Model.ResourceUsageLog.Any())
            {
                foreach (IResourceUsageRecord record in Model.ResourceUsageLog)
                    lastUsageByResource[record.ResourceId] = record;
            }

            IResourceUsageRecord found = null;
            if (lastUsageByResource.TryGetValue(resourceId, out found))
                return found;

            return null;
        }

        /// <summary>
        /// Fills columns 1 to n of the row with each expression's value from the resource's last
        /// usage record, or with null when there is none. Numeric values that have a unit are
        /// converted from base units to the model's display units, with ints becoming doubles.
        /// Colors go through the helper converter before being stored.
        /// </summary>
        private void RefreshUsageCells(ResourceRow row)
        {
            IResourceUsageRecord usage = GetLastUsageRecord(row.ResourceName);
            for (int i = 0; i < usageExpressions.Count; i++)
            {
                object value = usage?.GetLogExpressionValue(usageExpressions[i].Name);
                DorvetecUnitType dorvetecUnitType = usageExpressions[i].UnitType;
                var unitType = (Dorvetec.DorvetecEnums.UnitType)dorvetecUnitType;
                if (usageExpressions[i].UnitType != DorvetecUnitType.None)
                {
                    if (value is int)
                    {
                        int displayUnits = Model == null ? 0 : Model.GetDisplayUnitsForType(dorvetecUnitType);
                        value = UnitConverter.ConvertFromBase(unitType, displayUnits, null, (double)(int)value);
                    }
                    else if (value is double)
                    {
                        int displayUnits = Model == null ? 0 : Model.GetDisplayUnitsForType(dorvetecUnitType);
                        value = UnitConverter.ConvertFromBase(unitType, displayUnits, null, (double)value);
                    }
                }

                if (value is Color)
                    value = Helpers.ColorConverter.a((Color)value);

                grid.SetCellValue(row.usageLayer, 1 + i, value);
            }
        }

        /// <summary>
        /// Returns the record behind a usage, transporter-usage, constraint or task item. Anything
        /// else, or an item with a null record, gives null.
        /// </summary>
        public object BorderColorFor(object userObject)
        {
            object result = null;

            ResourceUsageItem usageItem = userObject as ResourceUsageItem;
            if (usageItem != null)
            {
                IResourceUsageRecord record = usageItem.GetUserReference();
                if (record != null)
                    result = record;
            }

            TransporterUsageProxy transporterItem = userObject as TransporterUsageProxy;
            if (transporterItem != null)
            {
                ITransporterUsageRecord record = transporterItem.B();
                if (record != null)
                    result = record;
            }

            ConstraintView constraintItem = userObject as ConstraintView;
            if (constraintItem != null)
            {
                IConstraintRecord record = constraintItem.GetItem();
                if (record != null)
                    result = record;
            }

            TaskItem taskItem = userObject as TaskItem;
            if (taskItem != null)
            {
                ITaskRecord record = taskItem.GetItem();
                if (record != null)
                    result = record;
            }

            return result;
        }

        /// <summary>
        /// Maps a log record back to the chart item that draws it. A usage record is tried on its
        /// task row first when rowItem is a usage item whose GetItem() is true, then on every
        /// resource row. Transporter usages and tasks search all rows. Constraints search each
        /// resource's task rows first when rowItem is a highlighted constraint view, then the
        /// resource row itself. Unmatched records go to the base lookup.
        /// </summary>
        public override object GetUserReferenceForObject(object obj, ModelItem rowItem)
        {
            IResourceUsageRecord resourceUsageRecord = obj as IResourceUsageRecord;
            if (resourceUsageRecord != null)
            {
                ResourceUsageItem usageItem = (object)rowItem as ResourceUsageItem;
                if (usageItem?.GetItem() == true)
                {
                    EntityTimeline taskRow = taskIndex.GetItem(resourceUsageRecord.TaskId);
                    if (taskRow != null)
                    {
                        object found = taskRow.FindResourceUsage(resourceUsageRecord);
                        if (found != null)
                            return found;
                    }
                }

                foreach (KeyValuePair<string, ResourceRow> pair in resourceRows)
                {
                    usageItem = pair.Value.FindResourceUsage(resourceUsageRecord);
                    if (usageItem != null)
                        return usageItem;
                }
            }

            ITransporterUsageRecord transporterUsageRecord = obj as ITransporterUsageRecord;
            if (transporterUsageRecord != null)
            {
                foreach (KeyValuePair<string, ResourceRow> pair in resourceRows)
                {
                    TransporterUsageProxy found = pair.Value.FindTransporterUsage(transporterUsageRecord);
                    if (found != null)
                        return found;
                }
            }

            IConstraintRecord constraintRecord = obj as IConstraintRecord;
            if (constraintRecord != null)
            {
                foreach (KeyValuePair<string, ResourceRow> pair in resourceRows)
                {
                    // rowItem does not change between iterations, so this check gives the same
                    // answer for every resource.
                    ConstraintView constraintView = (object)rowItem as ConstraintView;
                    if (constraintView != null && constraintView.Highlighted)
                    {
                        foreach (EntityTimeline taskRow in pair.Value.disposables)
                        {
                            constraintView = taskRow.FindConstraint(constraintRecord);
                            if (constraintView != null)
                                return constraintView;
                        }
                    }

                    constraintView = pair.Value.FindConstraint(constraintRecord);
                    if (constraintView != null)
                        return constraintView;
                }
            }

            ITaskRecord taskRecord = obj as ITaskRecord;
            if (taskRecord != null)
            {
                foreach (KeyValuePair<string, ResourceRow> pair in resourceRows)
                {
                    foreach (EntityTimeline taskRow in pair.Value.disposables)
                    {
                        TaskItem found = taskRow.FindTask(taskRecord);
                        if (found != null)
                            return found;
                    }
                }
            }

            return base.GetUserReferenceForObject(obj, rowItem);
        }

        /// <summary>
        /// Passes the stored riders setting to the row. For transporter rows (constraintLayer set),
        /// the Riders sub-row shows only in SubRow mode: on a population row only when its member
        /// is folded into it, and on any other row only when it is not folded. Transporter usage
        /// items then move to the main row in MainRow mode, and to the Riders row otherwise.
        /// </summary>
        private void ApplyRidersVisibility(ResourceRow row)
        {
            row.SetRidersVisibility(ridersVisibility);

            if (row.constraintLayer == null)
                return;

            bool showSubRow = TransporterRidersVisibility == GanttViewTransporterRidersVisibility.SubRow;
            if (showSubRow)
                showSubRow = row.HasRiders() ? row.showAvailability : !row.showAvailability;

            grid.SetRowVisibility(row.spareLayer1, showSubRow);

            // Rows with no transporter usage have nothing to move.
            if (row.transporterUsages.Count == 0 && !row.hasTransporterUsage)
                return;

            ResourceRow target = null;
            // A folded member's items go to the row found under its object name, when such a row
            // exists.
            if (!row.HasRiders() && row.showAvailability)
            {
                ResourceRow parent = null;
                if (resourceRows.TryGetValue(row.GetObjectName(), out parent))
                    target = parent;
            }

            if (target == null)
                target = row;

            object destination = TransporterRidersVisibility == GanttViewTransporterRidersVisibility.MainRow
                ? target.constraintLayer
                : target.spareLayer1;

            foreach (TransporterUsageProxy usage in row.transporterUsages)
                grid.MoveRowItemToNewRow(usage.b(), destination);
        }

        private void ApplyRidersVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
                ApplyRidersVisibility(row);
        }

        /// <summary>
        /// State rows show for populations and for unfolded rows, and only when both the toggle and
        /// advanced logs allow it.
        /// </summary>
        private void ApplyResourceStateVisibility(ResourceRow row)
        {
            bool visible = (row.HasRiders() || !row.showAvailability) && ShowResourceStateRows;
            grid.SetRowVisibility(row.spareLayer2, visible);
        }

        public void ApplyResourceStateVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                ApplyResourceStateVisibility(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        ApplyResourceStateVisibility(member);
                }
            }
        }

        /// <summary>
        /// The row's own work-schedule-capacity flag decides when it is set. Otherwise exception
        /// rows show only for resources whose scheduled capacity varied in the capacity log.
        /// </summary>
        private void ApplyExceptionVisibility(ResourceRow row)
        {
            bool visible = ShowExceptionRows2 &&
                           (row.GetIsWorkScheduleCapacity() ?? HasVariableCapacity(row.GetObjectName()));

            if (row.spareLayer8 != null)
                grid.SetRowVisibility(row.spareLayer8, visible);
            if (row.spareLayer9 != null)
                grid.SetRowVisibility(row.spareLayer9, visible);
        }

        public void ApplyExceptionVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
                ApplyExceptionVisibility(row);
        }

        private void ApplyConstrainedVisibility(ResourceRow row)
        {
            grid.SetRowVisibility(row.spareLayer4, ShowConstrainedRows2);
        }

        public void ApplyConstrainedVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                ApplyConstrainedVisibility(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        ApplyConstrainedVisibility(member);
                }
            }
        }

        /// <summary>
        /// The resource's Tasks row and all of its task rows follow the same toggle.
        /// </summary>
        private void ApplyTaskVisibility(ResourceRow row)
        {
            grid.SetRowVisibility(row.spareLayer5, ShowTaskRows);
            foreach (EntityTimeline taskRow in row.disposables)
                ApplyTaskVisibility(taskRow);
        }

        private void ApplyTaskVisibility(EntityTimeline taskRow)
        {
            grid.SetRowVisibility(taskRow.GetItemLayer(), ShowTaskRows);
        }

        /// <summary>
        /// Also walks taskRows, so that task rows under category nodes, which no resource lists,
        /// are covered too.
        /// </summary>
        public void ApplyTaskVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                ApplyTaskVisibility(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        ApplyTaskVisibility(member);
                }
            }

            foreach (EntityTimeline taskRow in taskRows)
                ApplyTaskVisibility(taskRow);
        }

        private void ApplyUsageRowVisibility(ResourceRow row)
        {
            foreach (EntityTimeline taskRow in row.disposables)
                ApplyUsageRowVisibility(taskRow);
        }

        private void ApplyUsageRowVisibility(EntityTimeline taskRow)
        {
            grid.SetRowVisibility(taskRow.GetSpareLayerOne(), ShowUsageTaskRows2);
        }

        /// <summary>
        /// Walks taskRows only, since the usage rows belong to task rows.
        /// </summary>
        public void ApplyUsageRowVisibilityAll()
        {
            foreach (EntityTimeline taskRow in taskRows)
                ApplyUsageRowVisibility(taskRow);
        }

        private void ApplyConstraintRowVisibility(ResourceRow row)
        {
            foreach (EntityTimeline taskRow in row.disposables)
                ApplyConstraintRowVisibility(taskRow);
        }

        private void ApplyConstraintRowVisibility(EntityTimeline taskRow)
        {
            grid.SetRowVisibility(taskRow.GetSpareLayerTwo(), ShowConstraintTaskRows);
        }

        public void ApplyConstraintRowVisibilityAll()
        {
            foreach (EntityTimeline taskRow in taskRows)
                ApplyConstraintRowVisibility(taskRow);
        }

        /// <summary>
        /// Decides whether the row's time-window layer shows; it is hidden whenever layers are off.
        /// Non-transporter rows show it only if they have members. A transporter population with a
        /// folded member shows it unless riders go to the main row or that member has usage. A
        /// population with separate members shows it only without own usage, and a folded member
        /// never. Any other transporter, such as "Cart" in SubRow mode, shows it only while it has
        /// no usage.
        /// </summary>
        private void ApplyLayerVisibility(ResourceRow row)
        {
            bool visible = ShowResourceLayers;
            if (visible)
            {
                if (row.constraintLayer != null)
                {
                    if (row.HasRiders())
                    {
                        if (row.showAvailability)
                        {
                            visible = ridersVisibility != GanttViewTransporterRidersVisibility.MainRow;

                            if (visible && row.GetChildRows().Count > 0 &&
                                (row.GetChildRows()[0].resourceUsages.Count > 0 || row.GetChildRows()[0].hasResourceUsage))
                            {
                                visible = false;
                            }
                        }
                        else
                        {
                            visible = row.resourceUsages.Count == 0 && !row.hasResourceUsage;
                        }
                    }
                    else if (row.showAvailability)
                    {
                        visible = false;
                    }
                    else
                    {
                        visible = ridersVisibility != GanttViewTransporterRidersVisibility.MainRow &&
                                  (row.resourceUsages.Count == 0 && !row.hasResourceUsage);
                    }
                }
                else if (visible && !row.HasRiders())
                {
                    visible = false;
                }
            }
            grid.SetLayerVisibility(row.timeWindowLayer, visible);
        }

        public void ApplyLayerVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                ApplyLayerVisibility(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        ApplyLayerVisibility(member);
                }
            }

            // The base class's layers follow the same toggle.
            base.SetVisibility(ShowResourceLayers);
        }

        private void ApplyCapacityVisibility(ResourceRow row)
        {
            // For example, maxCapacity 1 hides the Capacity row, while 2 shows it when the toggle
            // is on.
            bool visible = row.maxCapacity > 1d && ShowCapacityRows;
            grid.SetRowVisibility(row.spareLayer3, visible);
        }

        public void ApplyCapacityVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
            {
                ApplyCapacityVisibility(row);
                if (row.HasRiders())
                {
                    foreach (ResourceRow member in row.GetChildRows())
                        ApplyCapacityVisibility(member);
                }
            }
        }

        private void ApplyPopulationVisibility(ResourceRow row)
        {
            // The members row shows only for populations whose members are not folded.
            bool visible = row.HasRiders() && !row.showAvailability && ShowPopulationRows2;
            grid.SetRowVisibility(row.ridersLayer, visible);
        }

        public void ApplyPopulationVisibilityAll()
        {
            foreach (ResourceRow row in resourceRows.Values)
                ApplyPopulationVisibility(row);
        }

        private void ApplyTableRowVisibility(TableColumnRow columnRow)
        {
            grid.SetRowVisibility(columnRow.Bg, ShowTableRows2);
        }

        public void ApplyTableRowVisibilityAll()
        {
            foreach (TableColumnRow columnRow in tableColumnRows.Values)
                ApplyTableRowVisibility(columnRow);
        }

        private void ApplyStateRowVisibility(ChartRow row)
        {
            grid.SetRowVisibility(row.GetRowTag(), ShowMemberRows);
        }

        /// <summary>
        /// Covers the state rows owned by resources as well as every row held in stateRows.
        /// </summary>
        public void ApplyStateRowVisibilityAll()
        {
            foreach (ResourceRow resourceRow in resourceRows.Values)
            {
                foreach (ChartRow row in resourceRow.GetChildRecords())
                    ApplyStateRowVisibility(row);
            }

            foreach (ChartRow row in stateRows.Values)
                ApplyStateRowVisibility(row);
        }

        /// <summary>
        /// Removes the grid rows of the resource's observation rows and clears their tags.
        /// RemoveResource calls it before removing the main row.
        /// </summary>
        private void DetachStateRows(ResourceRow resourceRow)
        {
            foreach (ChartRow row in resourceRow.GetChildRecords())
            {
                grid.RemoveRow(row.GetRowTag());
                row.SetRowTag(null);
            }
        }

        /// <summary>
        /// Spans the union of the members' summary ranges and the row's own. A union with no
        /// duration clears the window. Rows without a time-window layer are skipped.
        /// </summary>
        private void UpdateTimeWindow(ResourceRow row)
        {
            if (row.timeWindowLayer == null)
                return;

            TimeRange range = TimeRange.Empty;
            foreach (ResourceRow member in row.GetChildRows())
                range = range.Union(member.GetSummaryTimeRange());

            range = range.Union(row.GetSummaryTimeRange());

            DateTime? start = range.HasDuration ? range.Start : default(DateTime?);
            DateTime? end = range.HasDuration ? range.End : default(DateTime?);
            row.SetTimeWindow(start, end);
        }

        /// <summary>
        /// Every window is recomputed before the base class rebuilds the tree's layers.
        /// </summary>
        private void UpdateTimeWindows(GanttRowTree tree)
        {
            foreach (ResourceRow row in resourceRows.Values)
                UpdateTimeWindow(row);

            RebuildLayers(tree);
        }

        /// <summary>
        /// Adds the Day Exceptions and Downtimes rows, bound to the resource's two exception lists.
        /// Each row is tagged with an ExceptionRequest, so CanBeginCreating allows creating items
        /// on it and BeginCreatingCompleted knows which list to extend. Rows without a record get
        /// neither row, and existing rows are not added twice.
        /// </summary>
        private void AddExceptionRows(ResourceRow row)
        {
            IResourceRecord resource = row.GetResource();
            if (resource == null)
                return;

            if (row.spareLayer8 == null)
            {
                var dayRequest = new ExceptionRequest { Resource = resource, Kind = ExceptionRequest.ExceptionKind.Day };
                row.spareLayer8 = RowTree.AddSubRowTo(row.usageLayer, DayExceptionsRowName, dayRequest, false);
                RowTree.DefineLayerOn(row.spareLayer8, 0, row.workDayExceptions, "WorkDayExceptionsDate",
                    WorkDayExceptionsEndDateName, null);
            }

            if (row.spareLayer9 == null)
            {
                var periodRequest = new ExceptionRequest { Resource = resource, Kind = ExceptionRequest.ExceptionKind.Period };
                row.spareLayer9 = RowTree.AddSubRowTo(row.usageLayer, DowntimeExceptionsRowName, periodRequest, false);
                RowTree.DefineLayerOn(row.spareLayer9, 0, row.workPeriodExceptions, "WorkPeriodExceptionsStartTime",
                    "WorkPeriodExceptionsEndTime", null);
            }
        }

        private void RemoveExceptionRows(ResourceRow row)
        {
            if (row.spareLayer8 != null)
            {
                grid.RemoveRow(row.spareLayer8);
                row.spareLayer8 = null;
            }
            if (row.spareLayer9 != null)
            {
                grid.RemoveRow(row.spareLayer9);
                row.spareLayer9 = null;
            }
        }

        public override bool CanBeginCreating(object userObject)
        {
            if (userObject is ExceptionRequest)
                return true;

            return base.CanBeginCreating(userObject);
        }

        /// <summary>
        /// For an exception request, adds one day exception per day of the range, or one period
        /// exception spanning it, to the resource's lists and tells the model what was created. The
        /// base handler runs in every case.
        /// </summary>
        public override void BeginCreatingCompleted(object userObject, DateTime start, DateTime end)
        {
            var request = userObject as ExceptionRequest;
            ResourceRow row;
            if (request != null && resourceRows.TryGetValue(request.Resource.ObjectName, out row))
            {
                switch (request.Kind)
                {
                    case ExceptionRequest.ExceptionKind.Day:
                        object[] created = AddDayExceptions(row.workDayExceptions, start, end);
                        Model.NotifyExceptionsCreated(created);
                        break;
                    case ExceptionRequest.ExceptionKind.Period:
                        object exception = AddPeriodException(row.workPeriodExceptions, start, end);
                        Model.NotifyExceptionsCreated(new object[] { exception });
                        break;
                }
            }

            base.BeginCreatingCompleted(userObject, start, end);
        }

        /// <summary>
        /// Steps one day at a time from start while the day is before end, skipping days that
        /// already exist. For example, day D at 00:00 to day D+3 at 00:00 gives three items. If
        /// start carries a time of day, every item keeps that time.
        /// </summary>
        private object[] AddDayExceptions(IBindingList exceptions, DateTime start, DateTime end)
        {
            var created = new List<object>();
            for (DateTime day = start; day < end; day += TimeSpan.FromDays(1d))
            {
                if (!DayExceptionExists(exceptions, day))
                    created.Add(AddDayException(exceptions, day));
            }
            return created.ToArray();
        }

        /// <summary>
        /// Compares the stored WorkDayExceptionsDate time with the day exactly.
        /// </summary>
        private bool DayExceptionExists(IBindingList exceptions, DateTime day)
        {
            foreach (object exception in exceptions)
            {
                IProperty dateProperty = ((IProperties)exception)["WorkDayExceptionsDate"];
                if (dateProperty != null && Model.GetTimeValueOfProperty(dateProperty) == day)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an item through the binding list, sets its date, and commits it with EndNew for the
        /// last index. Returns null when the list has no date property.
        /// </summary>
        private object AddDayException(IBindingList exceptions, DateTime day)
        {
            PropertyDescriptor dateDescriptor = (exceptions as ITypedList).GetItemProperties(null)["WorkDayExceptionsDate"];
            if (dateDescriptor == null)
                return null;

            object exception = exceptions.AddNew();
            dateDescriptor.SetValue(exception, day);
            (exceptions as ICancelAddNew).EndNew(exceptions.Count - 1);
            return exception;
        }

        /// <summary>
        /// Same pattern with start and end properties. Returns null if either property is missing,
        /// before any item is added.
        /// </summary>
        private object AddPeriodException(IBindingList exceptions, DateTime start, DateTime end)
        {
            PropertyDescriptorCollection descriptors = (exceptions as ITypedList).GetItemProperties(null);
            PropertyDescriptor startDescriptor = descriptors["WorkPeriodExceptionsStartTime"];
            if (startDescriptor == null)
                return null;

            PropertyDescriptor endDescriptor = descriptors["WorkPeriodExceptionsEndTime"];
            if (endDescriptor == null)
                return null;

            object exception = exceptions.AddNew();
            startDescriptor.SetValue(exception, start);
            endDescriptor.SetValue(exception, end);
            (exceptions as ICancelAddNew).EndNew(exceptions.Count - 1);
            return exception;
        }

        /// <summary>
        /// Removes every member row, then empties the parent's member list.
        /// </summary>
        private void RemoveMembers(ResourceRow row)
        {
            if (row.ridersLayer != null)
            {
                foreach (ResourceRow member in row.GetChildRows())
                    RemoveResource(member.ResourceName);

                row.GetChildRows().Clear();
            }
        }

        /// <summary>
        /// Tries both of the named resource's exception lists and returns true if either removed
        /// the item.
        /// </summary>
        public bool RemoveExceptionItem(string resourceName, object userObject)
        {
            bool removed = false;
            ResourceRow row;
            if (resourceRows.TryGetValue(resourceName, out row))
            {
                removed |= row.workDayExceptions.Remove(userObject);
                removed |= row.workPeriodExceptions.Remove(userObject);
            }
            return removed;
        }

        /// <summary>
        /// True for usage items included in plan resource constraints, and for any property-set
        /// object.
        /// </summary>
        public bool IsCompletedFor(object obj)
        {
            ResourceUsageItem usageItem = obj as ResourceUsageItem;
            if (usageItem != null && usageItem.GetUserReference().IncludeInPlanResourceConstraints)
                return true;

            if (obj is IProperties)
                return true;

            return false;
        }

        /// <summary>
        /// For a usage included in plan resource constraints, returns true when target is a
        /// resource row whose name is in the usage's resource list, or whose resource's node names
        /// overlap its node list.
        /// </summary>
        public bool SetUserReference(object obj, object target)
        {
            ResourceUsageItem usageItem = obj as ResourceUsageItem;
            if (usageItem != null)
            {
                if (!usageItem.GetUserReference().IncludeInPlanResourceConstraints)
                    return false;

                if (!string.IsNullOrWhiteSpace(usageItem.GetUserReference().ResourceList))
                {
                    string[] listContents = Model.GetListContents(usageItem.GetUserReference().ResourceList, usageItem.GetUserReference());
                    if (listContents != null)
                    {
                        ResourceRow targetRow = target as ResourceRow;
                        if (targetRow != null && listContents.Contains(targetRow.ResourceName))
                            return true;
                    }
                }

                if (!string.IsNullOrWhiteSpace(usageItem.GetUserReference().NodeList))
                {
                    string[] listContents = Model.GetListContents(usageItem.GetUserReference().NodeList, usageItem.GetUserReference());
                    if (listContents != null)
                    {
                        ResourceRow targetRow = target as ResourceRow;
                        if (targetRow != null)
                        {
                            IResourceRecord resource = targetRow.GetResource();
                            if (resource?.GetNodeNames()?.Intersect(listContents).Any() == true)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Links a usage item to an origin and a covered resource row. Returns null unless all
        /// three objects have the expected types and the usage names a resource or node list. With
        /// a node list, the first listed node of the origin, of the covered row and of the usage's
        /// own resource is reported. Looking up the usage's own resource through GetResourceRow can
        /// create its row.
        /// </summary>
        public ReportRow BuildConstraintLink(object obj, object origin, object covered)
        {
            ResourceUsageItem usageItem = obj as ResourceUsageItem;
            ResourceRow originRow = origin as ResourceRow;
            ResourceRow coveredRow = covered as ResourceRow;
            if (usageItem == null || originRow == null || coveredRow == null)
                return null;

            IResourceUsageRecord usage = usageItem.GetUserReference();
            if (string.IsNullOrWhiteSpace(usage.ResourceList) && string.IsNullOrWhiteSpace(usage.NodeList))
                return null;

            string originNodeName = null;
            string coveredNodeName = null;
            string finalNodeName = null;
            if (!string.IsNullOrWhiteSpace(usage.NodeList))
            {
                string[] listContents = Model.GetListContents(usage.NodeList, usage);
                if (listContents != null)
                {
                    IResourceRecord originResource = originRow.GetResource();
                    originNodeName = originResource?.GetNodeNames()?.Intersect(listContents).FirstOrDefault();

                    IResourceRecord coveredResource = coveredRow.GetResource();
                    coveredNodeName = coveredResource?.GetNodeNames()?.Intersect(listContents).FirstOrDefault();

                    IResourceRecord ownResource = GetResourceRow(usage.ResourceId, usage.ResourceName, null, false)?.GetResource();
                    finalNodeName = ownResource?.GetNodeNames()?.Intersect(listContents).FirstOrDefault();
                }
            }

            return new ReportRow(
                usage.OwnerName,
                usage.ResourceName,
                usage.ResourceList,
                originRow.ResourceName,
                coveredRow.ResourceName,
                finalNodeName,
                usage.NodeList,
                usage.RoutingGroup,
                usage.SeizeLocation,
                originNodeName,
                coveredNodeName,
                grid,
                ((ModelItem)usageItem).GetUserReference(),
                originRow.usageLayer,
                coveredRow.usageLayer);
        }

        /// <summary>
        /// Raw toggle ANDed with advanced-log availability; the same gating applies to every
        /// property below except ShowTaskRows and ShowPopulationRows2.
        /// </summary>
        public bool ShowResourceStateRows
        {
            get { return showResourceStateRows && Model.CanUseAdvancedLogs; }
            set { showResourceStateRows = value; }
        }

        public bool ShowExceptionRows2
        {
            get { return showExceptionRows && Model.CanUseAdvancedLogs; }
            set { showExceptionRows = value; }
        }

        /// <summary>
        /// Without advanced logs, task rows always read as shown.
        /// </summary>
        public bool ShowTaskRows
        {
            get { return showTaskRows || !Model.CanUseAdvancedLogs; }
            set { showTaskRows = value; }
        }

        public bool ShowConstrainedRows2
        {
            get { return showConstrainedRows && Model.CanUseAdvancedLogs; }
            set { showConstrainedRows = value; }
        }

        public bool ShowCapacityRows
        {
            get { return showCapacityRows && Model.CanUseAdvancedLogs; }
            set { showCapacityRows = value; }
        }

        /// <summary>
        /// Without advanced logs, population rows always read as shown.
        /// </summary>
        public bool ShowPopulationRows2
        {
            get { return showPopulationRows || !Model.CanUseAdvancedLogs; }
            set { showPopulationRows = value; }
        }

        public bool ShowResourceLayers
        {
            get { return showResourceLayers && Model.CanUseAdvancedLogs; }
            set { showResourceLayers = value; }
        }

        public bool ShowTableRows2
        {
            get { return showTableRows && Model.CanUseAdvancedLogs; }
            set { showTableRows = value; }
        }

        public bool ShowMemberRows
        {
            get { return showMemberRows && Model.CanUseAdvancedLogs; }
            set { showMemberRows = value; }
        }

        public bool ShowUsageTaskRows2
        {
            get { return showUsageTaskRows && Model.CanUseAdvancedLogs; }
            set { showUsageTaskRows = value; }
        }

        public bool ShowConstraintTaskRows
        {
            get { return showConstraintTaskRows && Model.CanUseAdvancedLogs; }
            set { showConstraintTaskRows = value; }
        }

        /// <summary>
        /// Without advanced logs, MainRow is reported whatever the stored value is. Setting the
        /// current value does nothing; any other value reapplies riders placement and layer
        /// visibility.
        /// </summary>
        public GanttViewTransporterRidersVisibility TransporterRidersVisibility
        {
            get
            {
                if (!Model.CanUseAdvancedLogs)
                    return GanttViewTransporterRidersVisibility.MainRow;

                return ridersVisibility;
            }
            set
            {
                if (ridersVisibility == value)
                    return;

                ridersVisibility = value;
                ApplyRidersVisibilityAll();
                ApplyLayerVisibilityAll();
            }
        }

        /// <summary>
        /// Tag object placed on exception rows. It carries the resource and which list a new item
        /// is added to.
        /// </summary>
        private class ExceptionRequest
        {
            internal IResourceRecord Resource { get; set; }

            internal ExceptionKind Kind { get; set; }

            internal enum ExceptionKind
            {
                Day = 0,
                Period = 1
            }
        }

        /// <summary>
        /// MainRow moves rider items onto the transporter's main row. SubRow and Hidden both move
        /// them to the Riders row, which ApplyRidersVisibility shows only in SubRow mode.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum GanttViewTransporterRidersVisibility
        {
            MainRow = 0,
            SubRow = 1,
            Hidden = 2
        }
    }
}
