using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using App.Interop;
using App.ResourceLocations;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace Timeline
{
    /// <summary>
    /// Category rows come from the base class through base.FindOrAddRow; this class keeps each
    /// created category row's attachedItems list in step, so RemoveRowIfEmpty can drop a category
    /// row once its last member leaves.
    /// </summary>
    internal class ResourceGanttView : ScheduleGridBase
    {
        /// <summary>
        /// Visibility setting for the transporter riders row
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum GanttViewTransporterRidersVisibility
        {
            /// <summary>
            /// Rider items are moved onto the transporter's own row (its resourceLayer). This is
            /// also the value TransporterRidersMode reports whenever advanced logs are unavailable.
            /// </summary>
            MainRow,

            /// <summary>
            /// Rider items are moved onto the transporter's "Riders" sub-row, and that sub-row is
            /// shown.
            /// </summary>
            SubRow,

            /// <summary>
            /// Rider items still go to the "Riders" sub-row, because only MainRow picks the main
            /// row as the target, but that sub-row is kept hidden.
            /// </summary>
            Hidden
        }

        /// <summary>
        /// The task log expression key for the task row name
        /// </summary>
        public const string TaskRowNameExpression = "ResourceGanttTaskRowName";

        /// <summary>
        /// The task log expression key for the task category name
        /// </summary>
        public const string TaskCategoryNameExpression = "ResourceGanttTaskCategoryName";

        /// <summary>
        /// Label of the sub-row that shows work period exceptions. AddExceptionRows tags this row
        /// with a PeriodException creation request.
        /// </summary>
        public const string DowntimesRowLabel = "Downtimes & Other Exceptions";

        /// <summary>
        /// Label of the sub-row that shows work day exceptions. AddExceptionRows tags this row with
        /// a DayException creation request.
        /// </summary>
        public const string DayExceptionsRowLabel = "Day Exceptions";

        /// <summary>
        /// Text given to every time-indexed table row when it is created; AddColumn then overwrites
        /// cell 0 with the binding's display name.
        /// </summary>
        public const string TimeIndexedTableRowLabel = "Time Indexed Table Property";

        /// <summary>
        /// End-date property name passed to the day-exception layer; the start field there is
        /// "WorkDayExceptionsDate".
        /// </summary>
        public const string WorkDayExceptionsEndDateField = "WorkDayExceptionsEndDate";

        /// <summary>
        /// Passed as createdAction while records load, so a row created on demand for a log record
        /// starts with empty layers.
        /// </summary>
        private static readonly Action<ResourceRow> ResourceCreatedAction =
            createdRow => createdRow.ClearAllLayers();

        /// <summary>
        /// Predicate handed to the TaskStateIndex in LoadResourceRecords. It matches task state
        /// records whose state name is the suspended or the constrained name.
        /// </summary>
        private static readonly Func<GalteZa.ITaskStateRecord, bool> SkippedTaskStateFilter =
            taskState => taskState.StateName == Helpers.TaskStateNames.SuspendedName || taskState.StateName == Helpers.TaskStateNames.ConstrainedName;

        /// <summary>
        /// Separators for SplitIndexedName. For example, "Pool[3]" splits into "Pool", "3" and a
        /// trailing empty string.
        /// </summary>
        private static char[] IndexBrackets = new char[] { '[', ']' };

        /// <summary>
        /// Captures everything before a final dot followed by digits. For example, "Worker.12"
        /// captures "Worker", and, because the group is greedy, "A.1.2" captures "A.1". The
        /// two-second timeout makes a slow match throw RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex instanceSuffixPattern =
            new Regex(@"^(.+)\.\d+$", RegexOptions.Compiled,
                TimeSpan.FromSeconds(2));

        /// <summary>
        /// Tag object placed on the day- and period-exception rows. CanBeginCreating accepts it,
        /// and BeginCreatingCompleted reads its resource object and kind to decide which kind of
        /// exception to add to which resource.
        /// </summary>
        private class CreationRequest
        {
            /// <summary>
            /// Selects which exception list a drag-created range is written into.
            /// </summary>
            internal enum ExceptionKind
            {
                /// <summary>
                /// For work day exceptions
                /// </summary>
                DayException,

                /// <summary>
                /// For work period exceptions
                /// </summary>
                PeriodException
            }

            internal IScheduleObject ResourceObject()
            {
                return resourceObject;
            }

            internal void SetResourceObject(IScheduleObject value)
            {
                resourceObject = value;
            }

            internal ExceptionKind Kind()
            {
                return kind;
            }

            internal void SetKind(ExceptionKind value)
            {
                kind = value;
            }

            private ExceptionKind kind;
            private IScheduleObject resourceObject;
        }

        /// <summary>
        /// Grid that receives all rows, layers and cell values. It stays null until AttachGrid is
        /// given one, and most methods use it without a null check, so they may only run while a
        /// grid is attached.
        /// </summary>
        private IResourceGanttView grid;

        /// <summary>
        /// The general category row's name
        /// </summary>
        private const string TasksRowLabel = "Tasks";

        /// <summary>
        /// The resource usage category row's name
        /// </summary>
        private const string ResourceUsageRowLabel = "Resource Usage";

        /// <summary>
        /// The constraints category row's name
        /// </summary>
        private const string ConstraintsRowLabel = "Constraints";

        /// <summary>
        /// Incremented by every SetAllVisibility run and by ClearGantt. StepFor compares a run's
        /// captured number with this value, so a superseded run reports -1 for its remaining steps.
        /// </summary>
        private int activeLoadingNumber;

        /// <summary>
        /// null unless the displayed resources are filtered by the resource info log
        /// </summary>
        private HashSet<string> displayedResources;

        /// <summary>
        /// Starts as MainRow, the first enum value. It is changed only through
        /// SetTransporterRidersMode.
        /// </summary>
        private GanttViewTransporterRidersVisibility ridersVisibility;

        /// <summary>
        /// Rows keyed by object name or resource ID. The map holds top-level rows and also indexed
        /// child rows such as "Pool[2]", which are keyed by their full bracketed name.
        /// </summary>
        private readonly Dictionary<string, ResourceRow> resources =
            new Dictionary<string, ResourceRow>();

        /// <summary>
        /// One binding per gantt-visible column of a time-indexed table. Each binding owns a single
        /// grid row.
        /// </summary>
        private readonly Dictionary<GalteZa.ITableColumn, TimeIndexedColumnBinding> timeIndexedColumns =
            new Dictionary<GalteZa.ITableColumn, TimeIndexedColumnBinding>();

        /// <summary>
        /// Highest bracket index seen in the logs for each base name. For example, "Pool[1]" and
        /// "Pool[3]" give Pool → 3. A value of 1 means a single member, which switches the row into
        /// expanded mode; 0, the default for unknown names, means no indexed members.
        /// </summary>
        private readonly Dictionary<string, int> highestIndexes =
            new Dictionary<string, int>();

        /// <summary>
        /// Holds each transporter ID from the transporter usage log together with its bare name
        /// when the ID is indexed, so both "Cart[2]" and "Cart" count as transporters.
        /// </summary>
        private readonly HashSet<string> transporterNames =
            new HashSet<string>();

        /// <summary>
        /// State observation rows keyed by (ObjectType, ObjectName, DataSource), so each data
        /// source of each object gets its own row.
        /// </summary>
        private readonly Dictionary<Tuple<string, string, string>, TimelineRow> stateObservationRows =
            new Dictionary<Tuple<string, string, string>, TimelineRow>();

        /// <summary>
        /// Every task row collection filled by the last load. ResetAll removes them all from the
        /// grid.
        /// </summary>
        private readonly HashSet<ItemCollection> taskItems =
            new HashSet<ItemCollection>();

        /// <summary>
        /// TaskId → task row collection. Usage and constraint records use it to find the task row
        /// that also receives them.
        /// </summary>
        private readonly SparseLayerList taskIndex = new SparseLayerList();

        /// <summary>
        /// Its b() scope wraps the state, capacity, constraint and transporter passes in
        /// LoadResourceRecords. GetOrCreateResourceByName checks A() before it builds a row for an
        /// unbracketed name.
        /// </summary>
        private readonly UpdateLock updateLock =
            new UpdateLock(null);

        /// <summary>
        /// Keeps track of the interactive results version to determine if
        /// it's necessary to reload.
        /// </summary>
        private int interactiveResultsVersion = -1;

        /// <summary>
        /// Keeps track of the plan results version to determine if
        /// it's necessary to reload.
        /// </summary>
        private int planResultsVersion = -1;
        /// <summary>
        /// Like the two versions above: -1 never matches a real run, so SetAllVisibility reloads
        /// after ResetAll.
        /// </summary>
        private int riskResultsVersion = -1;

        /// <summary>
        /// First CapacityScheduled value seen for each resource ID in the capacity log.
        /// </summary>
        private readonly Dictionary<string, double> scheduledCapacities =
            new Dictionary<string, double>();

        /// <summary>
        /// Resource IDs whose scheduled capacity differed between capacity records.
        /// ApplyExceptionVisibility falls back to this set when a row's GetIsWorkSchedule() returns
        /// null.
        /// </summary>
        private readonly HashSet<string> varyingCapacityResources =
            new HashSet<string>();

        /// <summary>
        /// The display category for the resource with the exact ID, if any.
        /// </summary>
        private Dictionary<string, string> resourceCategories =
            new Dictionary<string, string>();

        /// <summary>
        /// Expression i is shown in grid column i + 1; column 0 holds the resource name.
        /// </summary>
        private List<IResultExpression> usageExpressions =
            new List<IResultExpression>();

        /// <summary>
        /// Resource Id -> latest resource usage record
        /// </summary>
        private readonly Dictionary<string, GalteZa.IResourceUsageRecord> latestUsageRecords =
            new Dictionary<string, GalteZa.IResourceUsageRecord>();

        /// <summary>
        /// These flags are only the user's choices. The Is...Shown getters combine each one with
        /// model.CanUseAdvancedLogs: without advanced logs, task and population rows are forced
        /// visible and all other kinds are forced hidden.
        /// </summary>
        private bool resourceStateRowsShown = true;
        private bool exceptionRowsShown = true;
        private bool taskRowsShown = true;
        private bool constrainedEntityRowsShown = true;
        private bool capacityRowsShown = true;
        private bool populationRowsShown = true;
        private bool summaryLayersShown = true;
        private bool tableRowsShown = true;
        private bool stateRowsShown = true;
        private bool resourceUsageRowsShown = true;
        private bool taskConstraintRowsShown = true;

        /// <summary>
        /// No rows are built here; everything waits until a grid is supplied through AttachGrid.
        /// </summary>
        public ResourceGanttView(IModelResults results) : base(results)
        {
        }

        /// <summary>
        /// Returns the attached grid, or null. RefreshAll and SetAllVisibility call it to reach the
        /// grid.
        /// </summary>
        public IResourceGanttView IsEnabled()
        {
            return grid;
        }

        /// <summary>
        /// Drives AttachGridSteps to completion synchronously and discards the step numbers.
        /// </summary>
        public void AttachGrid(IResourceGanttView newGrid, Action afterCleared, Action<GalteZa.ITable> clearTable, Action afterAssociated, Action<GalteZa.ITable> associateTable)
        {
            foreach (var loadingStep in AttachGridSteps(newGrid, afterCleared, clearTable, afterAssociated, associateTable))
            {
            }
        }

        /// <summary>
        /// Callers that want progress enumerate this directly; AttachGrid simply drains it. The
        /// teardown and setup run lazily, so nothing happens until enumeration starts.
        /// </summary>
        public IEnumerable<int> AttachGridSteps(IResourceGanttView newGrid, Action afterCleared, Action<GalteZa.ITable> clearTable, Action afterAssociated, Action<GalteZa.ITable> associateTable)
        {
            // Detaching the previous grid: each table is cleared through the callback and loses
            // its column rows, then all rows are reset and every resource row is removed.
            if (grid != null)
            {
                foreach (var table in model.ExistingTables)
                {
                    clearTable?.Invoke(table);
                    RemoveVisibleColumns(table);
                }

                ResetAll();
                // Keys are copied first because RemoveResource deletes entries from resources
                // while this loop runs.
                foreach (var label in resources.Keys.ToArray())
                {
                    RemoveResource(label);
                }

                afterCleared?.Invoke();
            }

            // The timeline is switched before grid is reassigned. Passing null therefore detaches
            // completely and yields no steps.
            SetTimeline(newGrid);
            grid = newGrid;
            if (grid == null)
            {
                yield break;
            }

            // Column 0 holds resource names, 150 wide. Usage expression columns are added later,
            // starting at index 1.
            grid.DefineColumn(0, "Resource", 150, Comparer<string>.Default);

            foreach (var table in model.ExistingTables)
            {
                AddTimeIndexedColumns(table);
                associateTable?.Invoke(table);
            }

            afterAssociated?.Invoke();

            // Must run before any row is created: GetOrCreateResource reads highestIndexes and
            // transporterNames to choose between the transporter, population and plain layouts.
            foreach (int loadingStep in CollectResourceNames(0))
            {
                yield return loadingStep;
            }

            // Loaded before rows are built, so BuildResourceRows places each row under its log
            // category straight away.
            foreach (int loadingStep in LoadResourceCategories(0))
            {
                yield return loadingStep;
            }

            // Set before the creation loop, so resources outside the resource info log get no row.
            LoadDisplayedResources();

            foreach (var resourceObject in model.ExistingResourceObjects)
            {
                // loadRecords is false here; the records are loaded once for every row by
                // SetAllVisibility below, instead of once per row.
                GetOrCreateResource(resourceObject, false);
            }

            // Performs the full reset-and-load pass and passes its step numbers through to the
            // caller.
            foreach (int loadingStep in SetAllVisibility(false))
            {
                yield return loadingStep;
            }

            foreach (var expression in model.UsageLogExpressionsResource)
            {
                AddUsageExpressionColumn(expression);
            }

            // Sorted once, after every row and column exists.
            grid.Sort(0);
        }

        /// <summary>
        /// Returns true if the specified name is a resource on the gantt model.
        /// </summary>
        public bool FindOrAddRow(string name)
        {
            return resources.ContainsKey(name);
        }

        public void HandleResourceAdded(object sender, IScheduleObject scheduleObject)
        {
            // Sorts only when a new row was actually created; non-resource, filtered-out or
            // already-known objects change nothing.
            if (TryAddResource(scheduleObject))
            {
                grid.Sort(0);
            }
        }

        public void HandleResourceRemoved(object sender, IScheduleObject scheduleObject)
        {
            // Does nothing when no row is registered under the name.
            RemoveResource(scheduleObject.ObjectName);
        }

        public void HandleResourceUpdated(object sender, IScheduleObject scheduleObject)
        {
            // An object that is no longer a resource loses its row through the else branch below.
            if (scheduleObject.IsResource)
            {
                var shouldResort = false;
                // A newly built row already uses the current display name and category, so the
                // update calls below run only for rows that existed before.
                var newResource = TryAddResource(scheduleObject);

                if (newResource)
                {
                    shouldResort = true;
                }

                if (resources.TryGetValue(scheduleObject.ObjectName, out var resourceModel))
                {
                    // Exception rows can depend on changed work-schedule data, so their visibility
                    // is reapplied for new and existing rows alike.
                    ApplyExceptionVisibility(resourceModel);
                }

                if (!newResource && resourceModel != null)
                {
                    if (UpdateDisplayName(resourceModel))
                    {
                        shouldResort = true;
                    }

                    if (UpdateCategory(resourceModel))
                    {
                        shouldResort = true;
                    }
                }

                if (shouldResort)
                {
                    grid.Sort(0);
                }
            }
            else
            {
                RemoveResource(scheduleObject.ObjectName);
            }
        }

        public void HandleResourceRenamed(object sender, IScheduleObject scheduleObject, string oldName, string newName)
        {
            // Only the dictionary key changes; the row object and its grid rows are kept, and the
            // display name is refreshed from the object.
            if (scheduleObject.IsResource && resources.TryGetValue(oldName, out var resourceModel))
            {
                resources.Remove(oldName);
                resources[newName] = resourceModel;
                UpdateDisplayName(resourceModel);
            }
        }

        /// <summary>
        /// Reads StaticDisplayName from the row's resource object. It returns true only when a
        /// non-null name differs from the stored one, in which case it updates the stored name and
        /// the column-0 cell.
        /// </summary>
        private bool UpdateDisplayName(ResourceRow row)
        {
            var newDisplayName = row.GetResource()?.StaticDisplayName;
            if (newDisplayName != null && newDisplayName != row.displayName)
            {
                row.displayName = newDisplayName;
                grid.SetCellValue(row.workDayLayer, 0, newDisplayName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the cell without touching row.displayName. A null name leaves the cell as it is.
        /// </summary>
        private void SetDisplayName(ResourceRow row, string newDisplayName)
        {
            if (newDisplayName == null)
            {
                return;
            }

            grid.SetCellValue(row.workDayLayer, 0, newDisplayName);
        }

        /// <summary>
        /// Moves a row to a new category and returns true when it moved. For example, a log
        /// category "Cranes" wins over an object category "Equipment". When both are missing, the
        /// row stays where it is.
        /// </summary>
        private bool UpdateCategory(ResourceRow row)
        {
            // Check Gantt Category first, otherwise use Display Category.
            string nextCategoryName = null;
            resourceCategories.TryGetValue(row.Label, out nextCategoryName);
            if (String.IsNullOrWhiteSpace(nextCategoryName))
            {
                nextCategoryName = row.GetResource()?.DisplayCategory;
            }

            if (nextCategoryName != null)
            {
                if (nextCategoryName != row.displayCategory)
                {
                    // The row is taken out of the grid before it is re-added under its new parent.
                    // Its old category loses the row and is dropped when it becomes empty.
                    grid.RemoveRow(row.workDayLayer);

                    if (row.ganttStyle != null)
                    {
                        row.ganttStyle.attachedItems.Remove(row);
                        RemoveRowIfEmpty(row.ganttStyle);
                        row.ganttStyle = null;
                    }

                    var youngestCategory = base.FindOrAddRow(nextCategoryName);
                    // A null category row puts the row back at the root.
                    if (youngestCategory != null)
                    {
                        grid.AddSubRowTo(youngestCategory.rowHandle, row.workDayLayer);
                        youngestCategory.attachedItems.Add(row);
                        row.ganttStyle = youngestCategory;
                    }
                    else
                    {
                        grid.AddRootRow(row.workDayLayer);
                    }

                    row.displayCategory = nextCategoryName;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Columns that already have a binding are skipped by TryAddColumn, so calling this again
        /// for the same table adds only missing columns.
        /// </summary>
        public void AddTimeIndexedColumns(GalteZa.ITable table)
        {
            bool shouldResort = false;

            if (table.IsTimeIndexed)
            {
                foreach (var column in table.Columns)
                {
                    if (column.PlanningSettings?.VisibleInGanttViews == true)
                    {
                        if (TryAddColumn(table, column))
                        {
                            shouldResort = true;
                        }
                    }
                }
            }

            if (shouldResort)
            {
                grid.Sort(0);
            }
        }

        /// <summary>
        /// Only columns currently flagged visible are removed; RemoveColumn ignores columns that
        /// have no binding.
        /// </summary>
        public void RemoveVisibleColumns(GalteZa.ITable table)
        {
            foreach (var column in table.Columns)
            {
                if (column.PlanningSettings?.VisibleInGanttViews == true)
                {
                    RemoveColumn(table, column);
                }
            }
        }

        /// <summary>
        /// Refreshes the column-0 text of every binding whose column belongs to this table.
        /// </summary>
        public void RefreshTableValues(GalteZa.ITable table, string propertyName)
        {
            foreach (var entry in timeIndexedColumns)
            {
                if (table.Columns.Contains(entry.Key))
                {
                    var binding = entry.Value;
                    grid.SetCellValue(binding.cellValue, 0, binding.GetDisplayName());
                }
            }
        }

        public void HandleColumnAdded(GalteZa.ITableColumn column, GalteZa.ITable table, int index)
        {
            if (TryAddColumn(table, column))
            {
                grid.Sort(0);
            }
        }

        public void HandleColumnRemoved(GalteZa.ITableColumn column, GalteZa.ITable table)
        {
            RemoveColumn(table, column);
        }

        public void HandleColumnValueChanged(GalteZa.ITableColumn column, GalteZa.ITable table, string propertyName)
        {
            // Ignored for tables that are not time-indexed and for columns without a binding.
            if (table.IsTimeIndexed && timeIndexedColumns.TryGetValue(column, out var binding))
            {
                grid.SetCellValue(binding.cellValue, 0, binding.GetDisplayName());
            }
        }

        /// <summary>
        /// A table that is no longer time-indexed loses the rows of its visible columns. A
        /// time-indexed one gains rows for any visible columns that are missing.
        /// </summary>
        public void RebuildTable(GalteZa.ITable table)
        {
            if (table == null)
            {
                return;
            }

            if (table.IsTimeIndexed)
            {
                AddTimeIndexedColumns(table);
            }
            else
            {
                RemoveVisibleColumns(table);
            }
        }

        public void HandleColumnVisibilityChanged(GalteZa.ITable table, GalteZa.ITableColumn column, bool wasVisible, bool isVisible)
        {
            // Showing still goes through AddColumn's own checks, so a column whose
            // VisibleInGanttViews setting is off gets no row even when isVisible is true.
            if (isVisible)
            {
                if (TryAddColumn(table, column))
                {
                    grid.Sort(0);
                }
            }
            else
            {
                RemoveColumn(table, column);
            }
        }

        /// <summary>
        /// Moves a time-indexed row to the category named newName. The name comparison is
        /// case-sensitive (ignoreCase is false), so a change in letter case alone also moves the
        /// row.
        /// </summary>
        public void HandleColumnCategoryRenamed(GalteZa.ITableColumn column, string oldName, string newName)
        {
            if (column != null)
            {
                if (timeIndexedColumns.TryGetValue(column, out var binding))
                {
                    if (String.Compare(binding.name, newName, false) != 0)
                    {
                        // Same move sequence as UpdateCategory: take the row out, detach it from
                        // the old category and drop that category if empty, then re-add it under
                        // the new category or at the root.
                        grid.RemoveRow(binding.cellValue);

                        if (binding.displayStyle != null)
                        {
                            binding.displayStyle.attachedItems.Remove(binding);
                            RemoveRowIfEmpty(binding.displayStyle);
                            binding.displayStyle = null;
                        }

                        var youngestCategory = base.FindOrAddRow(newName);
                        if (youngestCategory != null)
                        {
                            grid.AddSubRowTo(youngestCategory.rowHandle, binding.cellValue);
                            youngestCategory.attachedItems.Add(binding);
                            binding.displayStyle = youngestCategory;
                        }
                        else
                        {
                            grid.AddRootRow(binding.cellValue);
                        }

                        binding.name = newName;

                        grid.Sort(0);
                    }
                }
            }
        }

        /// <summary>
        /// Three overloads hand the same filtering to the base SetTimeItemsVisibility, over
        /// resource rows, state observation rows or task collections. The parameter type of
        /// proxiesFor selects the overload.
        /// </summary>
        public void ApplyToResources<TRecord, TProxy>(IEnumerable<TRecord> records, Func<ResourceRow, IEnumerable<IEnumerable<TProxy>>> proxiesFor, Func<TProxy, TRecord> recordFor)
            where TProxy : ScheduleItemBase
        {
            SetTimeItemsVisibility<TRecord, TProxy, ResourceRow>(records, resources.Values, proxiesFor, recordFor);
        }

        public void ApplyToResources<TRecord, TProxy>(IEnumerable<TRecord> records, Func<TimelineRow, IEnumerable<IEnumerable<TProxy>>> proxiesFor, Func<TProxy, TRecord> recordFor)
            where TProxy : ScheduleItemBase
        {
            SetTimeItemsVisibility<TRecord, TProxy, TimelineRow>(records, stateObservationRows.Values, proxiesFor, recordFor);
        }

        public void ApplyToResources<TRecord, TProxy>(IEnumerable<TRecord> records, Func<ItemCollection, IEnumerable<IEnumerable<TProxy>>> proxiesFor, Func<TProxy, TRecord> recordFor)
            where TProxy : ScheduleItemBase
        {
            SetTimeItemsVisibility<TRecord, TProxy, ItemCollection>(records, taskItems, proxiesFor, recordFor);
        }

        /// <summary>
        /// Returns true if a new resource row was created
        /// </summary>
        private bool TryAddResource(IScheduleObject scheduleObject)
        {
            // If the resource is already here, then return
            if (resources.TryGetValue(scheduleObject.ObjectName, out var existingResource))
            {
                return false;
            }

            // Records are loaded immediately for this single new row.
            return GetOrCreateResource(scheduleObject, true) != null;
        }

        /// <summary>
        /// Reloads one row: LoadResourceRecords with this row as filter adds only the records that
        /// belong to it.
        /// </summary>
        private void ReloadResource(ResourceRow row)
        {
            row.ClearAllLayers();
            foreach (var loadingStep in LoadResourceRecords(0, row))
            {
            }
        }

        /// <summary>
        /// Returns the Resource Gantt object created for this object.
        /// </summary>
        private ResourceRow GetOrCreateResource(IScheduleObject scheduleObject, bool loadRecords = true)
        {
            if (!scheduleObject.IsResource)
            {
                return null;
            }

            // If displayedResources is null, then no filtering will occur against the ResourceInfo log.
            if (displayedResources?.Contains(scheduleObject.ObjectName) == false)
            {
                return null;
            }

            if (resources.TryGetValue(scheduleObject.ObjectName, out var existingResource))
            {
                return existingResource;
            }

            // The row is registered before its grid rows are built, so lookups made while building
            // already find it.
            var resource = new ResourceRow(scheduleObject, model, grid, this);
            resources.Add(scheduleObject.ObjectName, resource);

            BuildResourceRows(
                resource,
                scheduleObject.ObjectName,
                scheduleObject.DisplayCategory,
                loadRecords,
                scheduleObject.IsTransporter || IsTransporterName(scheduleObject.ObjectName),
                scheduleObject.IsAgent || GetHighestIndex(scheduleObject.ObjectName) > 0,
                !scheduleObject.IsAgent || GetHighestIndex(scheduleObject.ObjectName) == 0);

            return resource;
        }

        /// <summary>
        /// Builds every grid row and layer for a top-level resource row. The order matters: the
        /// main row must exist before sub-rows and layers are attached to it, and records are
        /// loaded only after all layers exist.
        /// </summary>
        private void BuildResourceRows(
            ResourceRow row,
            string objectName,
            string displayCategory,
            bool loadRecords,
            bool isTransporter,
            bool isPopulation,
            bool hasStateRows)
        {
            // Log categories from resourceCategories take precedence over the category passed in.
            string nextCategoryName = null;
            resourceCategories.TryGetValue(objectName, out nextCategoryName);
            if (String.IsNullOrWhiteSpace(nextCategoryName))
            {
                nextCategoryName = displayCategory;
            }

            if (!String.IsNullOrWhiteSpace(nextCategoryName))
            {
                // The category row records this row in attachedItems, so RemoveRowIfEmpty can
                // remove the category once it is empty.
                var youngestCategory = base.FindOrAddRow(nextCategoryName);
                row.ganttStyle = youngestCategory;
                youngestCategory.attachedItems.Add(row);
                row.workDayLayer = grid.AddSubRowTo(row.ganttStyle.rowHandle, row.displayName, row, false);
            }

            // Without a category, the row goes at the root, falling back to Label when there is no
            // display name.
            if (row.workDayLayer == null)
            {
                row.workDayLayer = grid.AddRootRow(row.displayName ?? row.Label, row, false);
            }

            row.usageLayer = grid.DefineLayerOn(row.workDayLayer, (int)GanttCellKind.ResourceUsage);
            row.rangeLayer = grid.DefineLayerOn(row.workDayLayer, (int)GanttCellKind.SummaryRange);

            // For a transporter, the main row also serves as resourceLayer, and riders get their
            // own sub-row. ApplyRidersVisibility then decides whether that sub-row shows and where
            // the rider items sit.
            if (isTransporter)
            {
                row.SetWorkScheduleFlag(true);
                row.resourceLayer = row.workDayLayer;
                row.transporterLayer = grid.DefineLayerOn(row.workDayLayer, (int)GanttCellKind.TransporterUsage);

                row.riderLayer = grid.AddSubRowTo(row.workDayLayer, "Riders", null, false);
                row.transporterRidersLayer = grid.DefineLayerOn(row.riderLayer, (int)GanttCellKind.TransporterUsage);

                ApplyRidersVisibility(row);
            }

            if (model.CanUseAdvancedLogs)
            {
                if (isPopulation)
                {
                    // A highest index of 1 means exactly one indexed member. That member's layers
                    // are then drawn on this row instead of under Population Members.
                    if (GetHighestIndex(objectName) == 1)
                    {
                        row.isExpanded = true;
                    }
                }

                row.workPeriodLayer = grid.AddSubRowTo(row.workDayLayer, "Resource State", null, false);
                ApplyResourceStateVisibility(row);

                // Resource State and Capacity layers are created only when hasStateRows is true.
                // For an agent with indexed members, the children supply the state layers instead.
                if (hasStateRows)
                {
                    row.stateLayer = grid.DefineLayerOn(row.workPeriodLayer, (int)GanttCellKind.ResourceState);
                    row.namedStateLayer = grid.DefineLayerOn(row.workPeriodLayer, (int)GanttCellKind.ResourceNamedState);

                    row.scheduleLayer = grid.AddSubRowTo(row.workDayLayer, "Capacity", null, false);
                    row.capacityLayer = grid.DefineLayerOn(row.scheduleLayer, (int)GanttCellKind.Capacity);

                    ApplyCapacityVisibility(row);
                }

                // AddExceptionRows does nothing when the row has no resource object.
                AddExceptionRows(row);
                ApplyExceptionVisibility(row);
            }

            row.utilizationLayer = grid.AddSubRowTo(row.workDayLayer, TasksRowLabel, null, false);
            ApplyTaskRowVisibility(row);

            if (model.CanUseAdvancedLogs)
            {
                // These Resource Usage and Constraints rows sit under the Tasks row. Task
                // collections that use the default "Tasks" name reuse all three rows.
                row.goalLayer = grid.AddSubRowTo(row.utilizationLayer, ResourceUsageRowLabel, null, false);
                ApplyUsageVisibility(row);

                row.summaryLayer = grid.AddSubRowTo(row.utilizationLayer, ConstraintsRowLabel, null, false);
                ApplyConstraintVisibility(row);

                row.calendarLayer = grid.AddSubRowTo(row.workDayLayer, "Constrained Entities", null, false);
                row.constraintLayer = grid.DefineLayerOn(row.calendarLayer, (int)GanttCellKind.Constraint);
                ApplyConstrainedEntityVisibility(row);
            }

            // Parent row for indexed child rows; BuildIndexedResourceRows places each child under
            // it.
            if (isPopulation)
            {
                row.riskLayer = grid.AddSubRowTo(row.workDayLayer, "Population Members", null, false);
                ApplyPopulationVisibility(row);
            }

            // Skipped during bulk attach, where SetAllVisibility loads all records afterwards.
            if (loadRecords)
            {
                ReloadResource(row);
            }

            RefreshSummaryRange(row);
            ApplySummaryLayerVisibility(row);
        }

        private ResourceRow GetOrCreateResourceByName(string name, string resourceDisplayName, Action<ResourceRow> createdAction, bool highlight = false)
        {
            return GetOrCreateResourceByName(name, resourceDisplayName, createdAction, out var existingIndexedParent, highlight);
        }

        /// <summary>
        /// Finds or creates the row for a log name; indexedParent is set only when this call
        /// creates a new bracketed child. For example, "Pool[2]" yields a child row under the row
        /// for "Pool", which is created first if needed. An existing row just has its display cell
        /// refreshed.
        /// </summary>
        private ResourceRow GetOrCreateResourceByName(string name, string resourceDisplayName, Action<ResourceRow> createdAction, out ResourceRow indexedParent, bool highlight = false)
        {
            indexedParent = null;

            // If displayedResources is null, then no filtering will occur against the ResourceInfo log.
            if (displayedResources?.Contains(name) == false)
            {
                return null;
            }

            ResourceRow resource = null;

            if (resources.TryGetValue(name, out resource))
            {
                SetDisplayName(resource, resourceDisplayName);
                return resource;
            }

            // Only the text before the first '[' names the parent; the rest of the name is not
            // parsed here.
            var bracketIndex = name.IndexOf('[');
            if (bracketIndex != -1)
            {
                var normalizedName = name.Substring(0, bracketIndex);
                // The parent is requested with highlight true and no createdAction, so a freshly
                // created parent is flagged highlighted and its layers are not cleared.
                indexedParent = GetOrCreateResourceByName(normalizedName, normalizedName, null, true);
                if (indexedParent is null)
                {
                    return null;
                }

                if (highlight)
                {
                    // When the parent's highlight flag is about to change, its population and
                    // summary-range visibility are reapplied as well.
                    if (indexedParent.GetIsHighlighted() != highlight)
                    {
                        ApplyPopulationVisibility(indexedParent);
                        ApplySummaryLayerVisibility(indexedParent);
                    }

                    indexedParent.SetIsHighlighted(highlight);
                }

                var existingResourceObject = indexedParent.GetResource();
                // The child shares its parent's resource object, which may be null.
                resource = new ResourceRow(name, existingResourceObject, model, grid, this);
                resources.Add(name, resource);
                BuildIndexedResourceRows(resource, resourceDisplayName, indexedParent, normalizedName, existingResourceObject);
            }
            else
            {
                // Don't create row for single resource type if it doesn't exist on the log
                if (updateLock.A())
                {
                    return null;
                }

                // A row created only from a log name has no resource object, so ResetAll removes
                // it and the next load rebuilds it.
                resource = new ResourceRow(name, null, model, grid, this);
                if (highlight)
                {
                    resource.SetIsHighlighted(highlight);
                }
                resources.Add(name, resource);
                // Passes a null display category, so only log categories can place this row; the
                // transporter and population choices come from the log scans.
                BuildResourceRows(resource, name, null, false, IsTransporterName(name), GetHighestIndex(name) > 0, GetHighestIndex(name) == 0);
            }

            // Runs only for rows created by this call, never for rows that were found.
            createdAction?.Invoke(resource);

            return resource;
        }

        /// <summary>
        /// Builds a child row under its parent's Population Members row. When the parent's highest
        /// index is 1, the child is "expanded": its usage, transporter, state and constraint layers
        /// are drawn on the parent's rows, and it gets no Tasks rows of its own. For example,
        /// "Pool[1]" alone is expanded, while "Pool[1]" and "Pool[2]" each get full sub-rows.
        /// </summary>
        private void BuildIndexedResourceRows(
            ResourceRow row,
            string displayName,
            ResourceRow parent,
            string parentName,
            IScheduleObject resourceObject)
        {
            row.workDayLayer = grid.AddSubRowTo(parent.riskLayer, displayName, row, false);
            parent.GetChildRows().Add(row);

            row.isExpanded = GetHighestIndex(parentName) == 1;
            var parentRowForLayer = row.isExpanded ? parent.workDayLayer : row.workDayLayer;

            // The Indexed... cell kinds are used when the layer lives on the parent row.
            GanttCellKind rowTopLayer = row.isExpanded ? GanttCellKind.IndexedResourceUsage : GanttCellKind.ResourceUsage;
            row.usageLayer = grid.DefineLayerOn(parentRowForLayer, (int)rowTopLayer);

            // The summary range layer always stays on the child's own row.
            row.rangeLayer = grid.DefineLayerOn(row.workDayLayer, (int)GanttCellKind.SummaryRange);

            // The parent's work-schedule flag is set for transporter parents in BuildResourceRows,
            // so children of a transporter are treated as transporters even without a resource
            // object of their own.
            if ((resourceObject != null && resourceObject.IsTransporter) || (parent?.GetWorkScheduleFlag() == true))
            {
                row.resourceLayer = parentRowForLayer;
                rowTopLayer = row.isExpanded ? GanttCellKind.IndexedTransporterUsage : GanttCellKind.TransporterUsage;
                row.transporterLayer = grid.DefineLayerOn(parentRowForLayer, (int)rowTopLayer);

                row.riderLayer = grid.AddSubRowTo(row.workDayLayer, "Riders", null, false);
                var ridersParentRow = row.isExpanded ? parent : row;
                row.transporterRidersLayer = grid.DefineLayerOn(ridersParentRow.riderLayer, (int)rowTopLayer);

                ApplyRidersVisibility(row);
            }

            if (model.CanUseAdvancedLogs)
            {
                ApplyPopulationVisibility(parent);

                if (!row.isExpanded)
                {
                    // A non-expanded child needs the parent's Population Members row expanded in
                    // the grid to be visible.
                    grid.SetRowExpanded(parent.riskLayer, true);
                }

                if (row.isExpanded)
                {
                    row.stateLayer = grid.DefineLayerOn(parent.workPeriodLayer, (int)GanttCellKind.IndexedResourceState);
                    row.namedStateLayer = grid.DefineLayerOn(parent.workPeriodLayer, (int)GanttCellKind.IndexedResourceNamedState);
                    ApplyResourceStateVisibility(parent);
                }
                else
                {
                    row.workPeriodLayer = grid.AddSubRowTo(row.workDayLayer, "Resource State", null, false);
                    row.stateLayer = grid.DefineLayerOn(row.workPeriodLayer, (int)GanttCellKind.ResourceState);
                    row.namedStateLayer = grid.DefineLayerOn(row.workPeriodLayer, (int)GanttCellKind.ResourceNamedState);
                    ApplyResourceStateVisibility(row);
                }

                row.scheduleLayer = grid.AddSubRowTo(row.workDayLayer, "Capacity", null, false);
                row.capacityLayer = grid.DefineLayerOn(row.scheduleLayer, (int)GanttCellKind.Capacity);
                ApplyCapacityVisibility(row);
            }

            // An expanded child's tasks go to the parent through FindTaskResource, so it needs no
            // task rows of its own.
            if (!row.isExpanded)
            {
                row.utilizationLayer = grid.AddSubRowTo(row.workDayLayer, TasksRowLabel, null, false);
                ApplyTaskRowVisibility(row);

                if (model.CanUseAdvancedLogs)
                {
                    row.goalLayer = grid.AddSubRowTo(row.utilizationLayer, ResourceUsageRowLabel, null, false);
                    ApplyUsageVisibility(row);

                    row.summaryLayer = grid.AddSubRowTo(row.utilizationLayer, ConstraintsRowLabel, null, false);
                    ApplyConstraintVisibility(row);
                }
            }

            if (model.CanUseAdvancedLogs)
            {
                if (row.isExpanded)
                {
                    row.constraintLayer = grid.DefineLayerOn(parent.calendarLayer, (int)GanttCellKind.IndexedConstraint);
                }
                else
                {
                    row.calendarLayer = grid.AddSubRowTo(row.workDayLayer, "Constrained Entities", null, false);
                    row.constraintLayer = grid.DefineLayerOn(row.calendarLayer, (int)GanttCellKind.Constraint);
                    ApplyConstrainedEntityVisibility(row);
                }
            }

            RefreshSummaryRange(row);
        }

        /// <summary>
        /// Tears down a row: exception rows, sub-rows, task rows, indexed children, linked state
        /// rows, then the main row. It then unregisters the row, detaches it from its category,
        /// dropping the category if empty, and disposes it. Unknown names are ignored.
        /// </summary>
        private void RemoveResource(string name)
        {
            if (!resources.TryGetValue(name, out var resourceModel))
            {
                return;
            }

            RemoveExceptionRows(resourceModel);

            if (resourceModel.riderLayer != null)
            {
                grid.RemoveRow(resourceModel.riderLayer);
            }

            if (resourceModel.workPeriodLayer != null)
            {
                grid.RemoveRow(resourceModel.workPeriodLayer);
            }

            if (resourceModel.scheduleLayer != null)
            {
                grid.RemoveRow(resourceModel.scheduleLayer);
            }

            if (resourceModel.calendarLayer != null)
            {
                grid.RemoveRow(resourceModel.calendarLayer);
            }

            foreach (var taskItem in resourceModel.disposables)
            {
                if (taskItem.GetLayerSlotA() != null)
                {
                    grid.RemoveRow(taskItem.GetLayerSlotA());
                }
            }

            if (resourceModel.riskLayer != null)
            {
                // Children are removed recursively, through RemoveResource, before their
                // Population Members container is removed.
                RemoveChildRows(resourceModel);
                grid.RemoveRow(resourceModel.riskLayer);
                resourceModel.riskLayer = null;
            }

            RemoveStateRows(resourceModel);
            grid.RemoveRow(resourceModel.workDayLayer);

            resources.Remove(name);

            if (resourceModel.ganttStyle != null)
            {
                resourceModel.ganttStyle.attachedItems.Remove(resourceModel);
                RemoveRowIfEmpty(resourceModel.ganttStyle);
                resourceModel.ganttStyle = null;
            }

            resourceModel.Dispose();
        }

        /// <summary>
        /// Returns false for a null column and for a column that already has a binding. Otherwise
        /// it returns true only when AddColumn created a row.
        /// </summary>
        private bool TryAddColumn(GalteZa.ITable table, GalteZa.ITableColumn column)
        {
            if (column is null)
            {
                return false;
            }

            TimeIndexedColumnBinding existing = null;
            if (timeIndexedColumns.TryGetValue(column, out existing))
            {
                return false;
            }

            return AddColumn(table, column) != null;
        }

        /// <summary>
        /// Creates a binding only for visible columns of time-indexed tables, otherwise returns
        /// null. The binding is registered before its row exists, and the row is placed under the
        /// column's gantt category or at the root.
        /// </summary>
        private TimeIndexedColumnBinding AddColumn(GalteZa.ITable table, GalteZa.ITableColumn column)
        {
            if (!table.IsTimeIndexed ||
                column.PlanningSettings == null ||
                !column.PlanningSettings.VisibleInGanttViews)
            {
                return null;
            }

            TimeIndexedColumnBinding binding = new TimeIndexedColumnBinding(table, column, column.PlanningSettings.CategoryNameInGanttViews, model);

            timeIndexedColumns.Add(column, binding);

            var nextCategoryName = column.PlanningSettings.CategoryNameInGanttViews;
            if (!String.IsNullOrWhiteSpace(nextCategoryName))
            {
                var youngestInstance = base.FindOrAddRow(nextCategoryName);
                binding.displayStyle = youngestInstance;
                youngestInstance.attachedItems.Add(binding);
                binding.cellValue = grid.AddSubRowTo(binding.displayStyle.rowHandle, TimeIndexedTableRowLabel, binding, false);
            }

            if (binding.cellValue == null)
            {
                binding.cellValue = grid.AddRootRow(TimeIndexedTableRowLabel, binding, false);
            }
            grid.SetCellValue(binding.cellValue, 0, binding.GetDisplayName());
            // The row's layer is bound to binding.rows, and each item is placed by its StartTime
            // and EndTime properties.
            grid.DefineLayerOn(binding.cellValue, 0, binding.rows, Resources.PropertyNameResolver<TimeIndexedRowItem>.A(p => p.StartTime), Resources.PropertyNameResolver<TimeIndexedRowItem>.A(p => p.EndTime), null);

            ApplyTableRowVisibility(binding);

            return binding;
        }

        /// <summary>
        /// Removes the grid row, unregisters the binding, drops an emptied category row and
        /// disposes the binding. Unknown columns are ignored.
        /// </summary>
        private void RemoveColumn(GalteZa.ITable table, GalteZa.ITableColumn column)
        {
            TimeIndexedColumnBinding binding = null;
            if (!timeIndexedColumns.TryGetValue(column, out binding))
            {
                return;
            }

            grid.RemoveRow(binding.cellValue);
            timeIndexedColumns.Remove(column);

            if (binding.displayStyle != null)
            {
                binding.displayStyle.attachedItems.Remove(binding);
                RemoveRowIfEmpty(binding.displayStyle);
                binding.displayStyle = null;
            }

            binding.Dispose();
        }

        /// <summary>
        /// Rebuilds every state observation row from the state observation log when advanced logs
        /// are available. Each ValueItem is given, through SetOffset, the previous value on the
        /// same row, and NaN for the first. For example, values 5, 7 and 3 on one row get NaN, 5
        /// and 7.
        /// </summary>
        private IEnumerable<int> LoadStateObservations(int step)
        {
            if (!model.CanUseAdvancedLogs)
            {
                yield break;
            }

            foreach (var stateRow in stateObservationRows.Values)
            {
                stateRow.ResetLayer();
            }

            var lastValues = new Dictionary<TimelineRow, double>();

            foreach (var observation in model.StateObservationLog)
            {
                var stateRow = GetOrCreateStateRow(observation, model);
                // Observations that find no row, such as those for unknown resources, are skipped
                // without yielding a step.
                if (stateRow == null)
                {
                    continue;
                }

                double lastValue;
                if (!lastValues.TryGetValue(stateRow, out lastValue))
                {
                    stateRow.ResetLayer();
                    lastValue = double.NaN;
                }

                var valueItem = new ValueItem(observation, stateRow, model);
                valueItem.SetOffset(lastValue);
                stateRow.AddItem(valueItem, model.UseCachedRecords);
                lastValues[stateRow] = valueItem.GetRecord().Value;

                yield return ++step;
            }

            // Items are refreshed once, after all observations have been added.
            foreach (var stateRow in stateObservationRows.Values)
            {
                stateRow.RefreshItems();
            }

            ApplyStateRowVisibilityAll();
        }

        /// <summary>
        /// The first observation for a key creates its row. If both Csv.NameComparer.a checks
        /// against results.ModelName pass, the row is standalone, under the statistic's category
        /// path or at the root. Otherwise it hangs under the resource's main row, and observations
        /// for unknown resources return null.
        /// </summary>
        private TimelineRow GetOrCreateStateRow(GalteZa.IStateObservationRecord observation, IModelResults results)
        {
            var hasStringValue = observation.StringValue != null;
            var objectType = observation.ObjectType;
            var objectName = observation.ObjectName;
            var dataSource = observation.DataSource;
            var stateRecordKey = Tuple.Create(objectType, objectName, dataSource);

            TimelineRow stateRecord;
            if (!stateObservationRows.TryGetValue(stateRecordKey, out stateRecord))
            {
                if (Csv.NameComparer.a(objectName, results.ModelName) &&
                    Csv.NameComparer.a(objectType, results.ModelName))
                {
                    // Model/Local object.

                    stateRecord = new TimelineRow(dataSource, objectName, grid);

                    string categoryPath = results.GetStateStatisticCategoryPath(dataSource, observation);

                    if (!String.IsNullOrWhiteSpace(categoryPath))
                    {
                        var youngestInstance = base.FindOrAddRow(categoryPath);
                        stateRecord.graphic = youngestInstance;
                        youngestInstance.attachedItems.Add(stateRecord);
                        stateRecord.SetTag(grid.AddSubRowTo(stateRecord.graphic.rowHandle, stateRecord.GetRowName(), stateRecord, false));
                    }
                    else
                    {
                        stateRecord.SetTag(grid.AddRootRow(stateRecord.GetRowName(), stateRecord, false));
                    }

                    grid.SetCellColor(stateRecord.GetTag(), 0, Color.Transparent);
                }
                else
                {
                    // Resource Object.

                    if (resources.TryGetValue(objectName, out var resourceGanttModel))
                    {
                        // An expanded child draws on its parent's rows. GetOrCreateResource on the
                        // shared resource object returns the parent row, which then receives the
                        // observation row.
                        if (resourceGanttModel.isExpanded)
                        {
                            ResourceRow mainResource = null;
                            var resourceObject = resourceGanttModel.GetResource();
                            if (resourceObject != null)
                            {
                                mainResource = GetOrCreateResource(resourceObject, true);
                            }

                            if (mainResource == null)
                            {
                                return null;
                            }

                            resourceGanttModel = mainResource;
                        }

                        stateRecord = new TimelineRow(dataSource, objectName, grid);
                        stateRecord.SetTag(grid.AddSubRowTo(resourceGanttModel.workDayLayer, dataSource, stateRecord, false));

                        resourceGanttModel.GetRowLinks().Add(stateRecord);
                    }
                    else
                    {
                        return null;
                    }
                }

                // The layer kind is fixed by the first observation: text when it had a
                // StringValue, numeric otherwise.
                stateRecord.SetLayerKey(grid.DefineLayerOn(stateRecord.GetTag(), hasStringValue ? (int)GanttCellKind.TextObservation : (int)GanttCellKind.NumericObservation));

                stateObservationRows[stateRecordKey] = stateRecord;
            }

            return stateRecord;
        }

        private void RemoveAllStateRows()
        {
            // Keys are copied because RemoveStateRow removes entries from the dictionary during
            // the loop.
            foreach (var key in stateObservationRows.Keys.ToList())
            {
                RemoveStateRow(key.Item1, key.Item2, key.Item3);
            }
        }

        private void RemoveStateRow(string objectType, string objectName, string dataSource)
        {
            TimelineRow stateRecord = null;
            var stateRecordKey = new Tuple<string, string, string>(objectType, objectName, dataSource);
            if (!stateObservationRows.TryGetValue(stateRecordKey, out stateRecord))
            {
                return;
            }

            stateObservationRows.Remove(stateRecordKey);

            if (stateRecord.graphic != null)
            {
                stateRecord.graphic.attachedItems.Remove(stateRecord);
                RemoveRowIfEmpty(stateRecord.graphic);
                stateRecord.graphic = null;
            }

            stateRecord.Dispose();
        }

        /// <summary>
        /// A collection owned by a category row leaves that category, dropping it if empty, and
        /// loses its row. A resource-owned collection loses its row only when that row was created
        /// for it, not when it reused the resource's own Tasks row, which stays with the resource.
        /// </summary>
        private void RemoveTaskItem(ItemCollection taskItem)
        {
            if (taskItem.GetLayerSlotG() is GridRowNode youngestInstance)
            {
                youngestInstance.attachedItems.Remove(taskItem);
                RemoveRowIfEmpty(youngestInstance);
                taskItem.SetLayerSlotG(null);
                grid.RemoveRow(taskItem.GetLayerSlotA());
            }
            else if (taskItem.GetLayerSlotG() is ResourceRow resourceRow &&
                     taskItem.GetLayerSlotA() != resourceRow.utilizationLayer)
            {
                grid.RemoveRow(taskItem.GetLayerSlotA());
            }

            taskItem.Dispose();
        }

        /// <summary>
        /// Finds the row that should show a task: the facility ID is preferred over its name, and
        /// an expanded child redirects to its parent. With a filter, any other resulting row gives
        /// null.
        /// </summary>
        private ResourceRow FindTaskResource(GalteZa.ITaskRecord task, bool clear, Action<ResourceRow> createdAction, ResourceRow filter)
        {
            var facName = task.FacilityLocationId ?? task.FacilityLocationName;

            var parentResourceGanttModel = GetOrCreateResourceByName(facName, task.FacilityLocationName, createdAction, out ResourceRow indexedParent, false);
            if (parentResourceGanttModel == null)
            {
                return null;
            }

            // indexedParent is only set when the child was just created, so for an existing
            // expanded child the parent is looked up by the text before '['.
            if (parentResourceGanttModel.isExpanded && indexedParent == null)
            {
                var bracketIndex = facName.IndexOf('[');
                if (bracketIndex != -1)
                {
                    resources.TryGetValue(facName.Substring(0, bracketIndex), out indexedParent);
                }
            }

            if (parentResourceGanttModel.isExpanded &&
                indexedParent != null)
            {
                if (filter != null && filter != indexedParent)
                {
                    return null;
                }

                return indexedParent;
            }
            else
            {
                if (filter != null && filter != parentResourceGanttModel)
                {
                    return null;
                }

                return parentResourceGanttModel;
            }
        }

        /// <summary>
        /// Returns null if the task item can't be found or created
        /// </summary>
        private ItemCollection GetOrCreateTaskItem(GalteZa.ITaskRecord task, bool clear, Action<ResourceRow> createdAction, ResourceRow filter)
        {
            string taskType = null;
            var usedCategoryExpression = false;

            var rowNameLogExpression = model.ActiveTaskLogExpressionFor(TaskRowNameExpression);
            if (!String.IsNullOrWhiteSpace(rowNameLogExpression))
            {
                usedCategoryExpression = true;

                var userDefinedTaskTypeString = task.GetLogExpressionValue(rowNameLogExpression)?.ToString();
                if (!String.IsNullOrWhiteSpace(userDefinedTaskTypeString))
                {
                    taskType = userDefinedTaskTypeString;
                }
                else
                {
                    taskType = "[None]";
                }
            }
            else
            {
                taskType = TasksRowLabel;
            }

            GridRowNode resourceGroupCategory = null;
            var youngestCategoryLogExpression = model.ActiveTaskLogExpressionFor(TaskCategoryNameExpression);
            if (!String.IsNullOrWhiteSpace(youngestCategoryLogExpression))
            {
                var categoryName = task.GetLogExpressionValue(youngestCategoryLogExpression)?.ToString();
                if (!String.IsNullOrWhiteSpace(categoryName))
                {
                    resourceGroupCategory = base.FindOrAddRow(categoryName);
                }
            }

            // Filtered single-resource reloads skip tasks that belong under a category row, since
            // those rows are not tied to the resource.
            if (filter != null && resourceGroupCategory != null)
            {
                return null;
            }

            ResourceRow resourceGantt = null;
            if (resourceGroupCategory == null)
            {
                // Find the Resource, otherwise return null.

                resourceGantt = FindTaskResource(task, clear, createdAction, filter);
                if (resourceGantt == null)
                {
                    return null; // Can't create because the Resource Gantt doesn't exist (or wasn't able to be created).
                }

                foreach (var existingTask in resourceGantt.disposables)
                {
                    if (existingTask.GetName() == taskType)
                    {
                        return existingTask;
                    }
                }
            }
            else
            {
                foreach (var existingTask in resourceGroupCategory.attachedItems.OfType<ItemCollection>())
                {
                    if (existingTask.GetName() == taskType)
                    {
                        return existingTask;
                    }
                }
            }

            var render = new ItemCollection(taskType, model, grid);

            if (clear)
            {
                // clear applies only to collections created here; reused ones keep their items.
                render.ClearAll();
            }

            // With neither expression in use, the collection reuses the resource's own Tasks,
            // Resource Usage and Constraints rows. Otherwise it creates three new rows of its own.
            if (!usedCategoryExpression && resourceGroupCategory == null)
            {
                render.SetLayerSlotA(resourceGantt.utilizationLayer);
                render.SetLayerSlotC(resourceGantt.goalLayer);
                render.SetLayerSlotE(resourceGantt.summaryLayer);
                render.SetLayerSlotG(resourceGantt);
            }
            else
            {
                render.SetLayerSlotA(grid.AddSubRowTo(resourceGroupCategory?.rowHandle ?? resourceGantt.utilizationLayer, taskType, null, false));
                render.SetLayerSlotC(grid.AddSubRowTo(render.GetLayerSlotA(), ResourceUsageRowLabel, null, false));
                render.SetLayerSlotE(grid.AddSubRowTo(render.GetLayerSlotA(), ConstraintsRowLabel, null, false));
                // Slot G records the owner, a category row or a resource row; RemoveTaskItem uses
                // its type to decide how to tear down.
                render.SetLayerSlotG(resourceGroupCategory ?? (object)resourceGantt);
            }

            render.SetTaskLayer(grid.DefineLayerOn(render.GetLayerSlotA(), (int)GanttCellKind.Task));
            render.SetResourceLayer(grid.DefineLayerOn(render.GetLayerSlotC(), (int)GanttCellKind.ResourceUsage));
            render.SetConstraintLayer(grid.DefineLayerOn(render.GetLayerSlotE(), (int)GanttCellKind.Constraint));

            resourceGantt?.disposables.Add(render);
            resourceGroupCategory?.attachedItems.Add(render);

            ApplyTaskRowVisibility(render);
            ApplyUsageVisibility(render);
            ApplyConstraintVisibility(render);

            return render;
        }

        public override Color ColorFor(object item)
        {
            return base.ColorFor(item);
        }

        /// <summary>
        /// Exception property bags are told apart by their entry count: 3 entries are day
        /// exceptions and show the day pattern; 6 entries are period exceptions, which show the
        /// description for off-shift exceptions and the value for all other types. Anything else,
        /// including a bag whose property is missing, uses the base text.
        /// </summary>
        public override string TextFor(object item)
        {
            if (item is GalteZa.IProperties rowObject)
            {
                if (rowObject.Count == 3)
                {
                    var dayPattern = rowObject["WorkDayExceptionsDayPattern"];
                    if (dayPattern != null)
                    {
                        return dayPattern.Value;
                    }
                }
                else if (rowObject.Count == 6)
                {
                    var exceptionType = rowObject["WorkPeriodExceptionsExceptionType"];
                    if (exceptionType != null)
                    {
                        var propName = exceptionType.Value == Dorvetec.DorvetecEnums.WorkPeriodExceptionType.OffShift.ToString() ? "WorkPeriodExceptionsDescription" : "WorkPeriodExceptionsValue";
                        var propValue = rowObject[propName];
                        if (propValue != null)
                        {
                            return propValue.Value;
                        }
                    }
                }
            }

            return base.TextFor(item);
        }

        public override TooltipBuilder GetTooltipInfoFor(object item)
        {
            // Every property bag item, such as an exception row entry, gets a tooltip built from
            // its own properties.
            if (item is GalteZa.IProperties exceptionProperties)
            {
                return new TooltipBuilder(exceptionProperties);
            }

            return base.GetTooltipInfoFor(item);
        }

        /// <summary>
        /// Runs the reload as the grid's iterative load operation. includeAll forces a reload even
        /// when the result versions have not changed.
        /// </summary>
        public void IsEnabled(bool includeAll = false)
        {
            grid.DoIterativeLoadOperation(() => RunReload(includeAll));
        }

        private IEnumerable<int> RunReload(bool includeAll)
        {
            foreach (int loadingStep in SetAllVisibility(includeAll))
            {
                yield return loadingStep;
            }

            // Runs only after every load step has been taken.
            grid.EnsureSomethingIsVisible();
        }

        /// <summary>
        /// Does nothing unless AreLogsEmpty reports that every checked log is empty.
        /// </summary>
        public void ClearGantt()
        {
            // Only clear when the logs hold nothing to show
            if (!AreLogsEmpty())
            {
                return;
            }

            // Ensure next interactive load operation will trigger a full load
            activeLoadingNumber++;

            // ResetAll also sets the stored versions back to -1, so the next SetAllVisibility does
            // not skip.
            ResetAll();

            grid.NotifyGanttCleared();
        }

        /// <summary>
        /// Returns true if there is nothing in the task/usage logs to cause changes in the gantt.
        /// </summary>
        private bool AreLogsEmpty()
        {
            return
                !model.ConstraintLog.Any() &&
                !model.TaskLog.Any() &&
                !model.StateObservationLog.Any() &&
                !model.TransporterUsageLog.Any() &&
                !model.ResourceStateLog.Any() &&
                !model.ResourceCapacityLog.Any() &&
                !model.ResourceUsageLog.Any();
        }

        /// <summary>
        /// Returns the view to its pre-load state inside one grid update. Rows for real resource
        /// objects survive with empty layers, while task collections, indexed children, log-only
        /// rows and state rows are removed. The scan maps are cleared, and the stored versions are
        /// set to -1 so the next SetAllVisibility loads again.
        /// </summary>
        private void ResetAll()
        {
            try
            {
                grid.BeginUpdate();

                foreach (var resource in resources.Values)
                {
                    resource.ClearAllLayers();
                    resource.RefreshRangeLayer(null, null);
                }

                foreach (var taskItem in taskItems)
                {
                    RemoveTaskItem(taskItem);
                }

                taskItems.Clear();
                taskIndex.Clear();

                // Base-class rebinding of the rows to the grid, done after the task rows are gone.
                RebindRows(grid);

                RefreshExpressionValues();

                // Labels are snapshotted, and each row is looked up again, because RemoveChildRows
                // removes entries from resources.
                foreach (var label in resources.Values.Where(x => x.ShowsRisk()).Select(x => x.Label).ToArray())
                {
                    if (resources.TryGetValue(label, out var resourceModel))
                    {
                        RemoveChildRows(resourceModel);
                    }
                }

                // Rows without a resource object came from log names alone and are rebuilt by the
                // next load.
                foreach (var label in resources.Values.Where(x => x.GetResource() == null).Select(x => x.Label).ToArray())
                {
                    RemoveResource(label);
                }

                highestIndexes.Clear();
                transporterNames.Clear();

                RemoveAllStateRows();
            }
            finally
            {
                grid.EndUpdate();
            }

            interactiveResultsVersion = -1;
            planResultsVersion = -1;
            riskResultsVersion = -1;
        }

        /// <summary>
        /// Adds log records to rows in a fixed order: tasks first, so taskIndex is filled before
        /// usage and constraint records attach to their tasks, then usage, state, capacity,
        /// constraints and transporter usage. With a filter, records for other resources are
        /// skipped before any lookup, and tasks go into a private index as well as the shared one.
        /// </summary>
        private IEnumerable<int> LoadResourceRecords(int step, ResourceRow filter = null)
        {
            var taskLookup = taskIndex;
            SparseLayerList filteredTasks = null;
            if (filter != null)
            {
                filteredTasks = new SparseLayerList();
                taskLookup = filteredTasks;
            }

            foreach (var taskLog in model.TaskLog)
            {
                // Every call passes clear as true, so each newly created task collection starts
                // empty.
                var resourceTaskModel = GetOrCreateTaskItem(taskLog, true, ResourceCreatedAction, filter);

                if (resourceTaskModel != null)
                {
                    resourceTaskModel.AddTaskItem(taskLog, model.UseCachedRecords);
                    taskItems.Add(resourceTaskModel);
                    // taskIndex is updated even during filtered loads, so it keeps pointing at the
                    // newest collection for each task.
                    taskIndex.SetAt(taskLog.TaskId, resourceTaskModel);
                    filteredTasks?.SetAt(taskLog.TaskId, resourceTaskModel);
                }

                yield return ++step;
            }

            var usageLoadStartTime = DateTime.Now;
            var taskStates = new TaskStateIndex(model.TaskStateLog, SkippedTaskStateFilter);

            foreach (var usage in model.ResourceUsageLog)
            {
                // The filter compares IDs with ordinary string equality before any row can be
                // created.
                var resourceModel = filter != null && filter.GetObjectName() != usage.ResourceId
                    ? null
                    : GetOrCreateResourceByName(usage.ResourceId, usage.ResourceName, ResourceCreatedAction, false);

                if (resourceModel != null && (filter == null || resourceModel == filter))
                {
                    var windows = new List<TimeRange>();
                    // Each task state record overlapping this usage becomes a time window passed
                    // along with the usage.
                    taskStates.ForEachOverlapping(usage, taskStateRecord => { windows.Add(new TimeRange(taskStateRecord.StartTime, taskStateRecord.EndTime)); });
                    resourceModel.AddUsage(usage, windows.ToArray(), model.UseCachedRecords);

                    // Unlike the other passes, this one yields a step only for usage records that
                    // were applied.
                    yield return ++step;
                }

                // The usage is also attached to its task collection, even when no resource row was
                // found for it.
                taskLookup.GetAt(usage.TaskId)?.AddResourceItem(usage, model.UseCachedRecords);
            }

            Trace.WriteLine($"Resource Gantt Resource Usage Log load time: {DateTime.Now - usageLoadStartTime}");
            Trace.WriteLine($"Resource Gantt Task state log window stats: {taskStates.GetCallCount()}, {taskStates.GetAddCount()}, {taskStates.GetRemoveCount()}");

            using (updateLock.b())
            {
                foreach (var stateRecord in model.ResourceStateLog)
                {
                    var resourceModel = filter != null && filter.GetObjectName() != stateRecord.ResourceId
                        ? null
                        : GetOrCreateResourceByName(stateRecord.ResourceId, stateRecord.ResourceName, ResourceCreatedAction, false);

                    if (resourceModel != null && (filter == null || resourceModel == filter))
                    {
                        resourceModel.AddStateBlock(stateRecord, model.UseCachedRecords);
                        resourceModel.AddNamedStateBlock(stateRecord, model.UseCachedRecords);
                    }

                    yield return ++step;
                }

                foreach (var capacityRecord in model.ResourceCapacityLog)
                {
                    var resourceModel = filter != null && filter.GetObjectName() != capacityRecord.ResourceId
                        ? null
                        : GetOrCreateResourceByName(capacityRecord.ResourceId, capacityRecord.ResourceName, ResourceCreatedAction, false);

                    if (resourceModel != null && (filter == null || resourceModel == filter))
                    {
                        resourceModel.AddCapacityBlock(capacityRecord, model.UseCachedRecords);
                    }

                    yield return ++step;
                }

                // Only these three constraint types are drawn on resource rows. Every constraint
                // still attaches to its task collection with range mode off.
                foreach (var constraintRecord in model.ConstraintLog)
                {
                    if (Csv.NameComparer.A(constraintRecord.ConstraintTypeId, "Resource Arrival") ||
                        Csv.NameComparer.A(constraintRecord.ConstraintTypeId, "Resource Availability") ||
                        Csv.NameComparer.A(constraintRecord.ConstraintTypeId, "Transporter Pickup"))
                    {
                        var resourceModel = filter != null && filter.GetObjectName() != constraintRecord.ConstraintItemId
                            ? null
                            : GetOrCreateResourceByName(constraintRecord.ConstraintItemId, constraintRecord.ConstraintItem, ResourceCreatedAction, false);

                        if (resourceModel != null && (filter == null || resourceModel == filter))
                        {
                            resourceModel.AddConstraint(constraintRecord, model.UseCachedRecords);
                        }
                    }

                    taskLookup.GetAt(constraintRecord.TaskId)?.AddConstraintItem(constraintRecord, GanttRangeMode.Off, model.UseCachedRecords);

                    yield return ++step;
                }

                foreach (var transporterUsageRecord in model.TransporterUsageLog)
                {
                    var transporterModel = filter != null && filter.GetObjectName() != transporterUsageRecord.TransporterId
                        ? null
                        : GetOrCreateResourceByName(transporterUsageRecord.TransporterId, transporterUsageRecord.TransporterName, ResourceCreatedAction, false);

                    if (transporterModel != null && (filter == null || transporterModel == filter))
                    {
                        transporterModel.AddTransporter(transporterUsageRecord, model.UseCachedRecords);
                    }

                    yield return ++step;
                }
            }
        }

        /// <summary>
        /// Keeps step numbers only for the current run. For example, if run 3 is in progress and
        /// ClearGantt raises activeLoadingNumber to 4, run 3 yields -1 from then on.
        /// </summary>
        private int StepFor(int loadingNumber, int step)
        {
            if (loadingNumber == activeLoadingNumber)
            {
                return step;
            }

            return -1;
        }

        /// <summary>
        /// Full reload as a sequence of progress steps. It returns immediately when all three
        /// result versions match and includeAll is false.
        /// </summary>
        public IEnumerable<int> SetAllVisibility(bool includeAll = false)
        {
            if (model.InteractiveResultsVersion == interactiveResultsVersion &&
                model.PlanResultsVersion == planResultsVersion &&
                model.RiskResultsVersion == riskResultsVersion &&
                !includeAll)
            {
                yield break;
            }

            var startTime = DateTime.Now;
            // Cleared so GetLatestUsageRecord rebuilds its map from the current usage log.
            latestUsageRecords.Clear();
            int step = 0;
            // The run's number is captured, so StepFor can tell when a later run or ClearGantt has
            // superseded this one.
            int loadingNumber = ++activeLoadingNumber;

            using (new UpdateLock(() => Trace.WriteLine($"Resource gantt generation took: {DateTime.Now - startTime}")).b())
            using (model.CreateReloadWaiter())
            using (new UpdateLock(() => grid.EndUpdate()).b())
            {
                grid.BeginUpdate();
                // The stored versions stay at -1 until this run reaches its end, so a run that is
                // abandoned part-way is repeated by the next call.
                ResetAll();

                yield return StepFor(loadingNumber, ++step);

                try
                {
                    foreach (var resource in resources.Values)
                    {
                        resource.ClearAllLayers();
                        yield return StepFor(loadingNumber, ++step);
                    }

                    foreach (int loadingStep in CollectResourceNames(step))
                    {
                        step = loadingStep;
                        yield return StepFor(loadingNumber, step);
                    }

                    foreach (int loadingStep in LoadResourceCategories(step))
                    {
                        step = loadingStep;
                        yield return StepFor(loadingNumber, step);
                    }

                    LoadDisplayedResources();

                    yield return StepFor(loadingNumber, ++step);

                    // Categories are recomputed for surviving rows after the new category scan.
                    foreach (var resource in resources.Values)
                    {
                        UpdateCategory(resource);
                        yield return StepFor(loadingNumber, ++step);
                    }

                    foreach (var resource in resources.Values)
                    {
                        // Recomputed from the new index scan: a row is expanded only when its
                        // highest index is exactly 1.
                        resource.isExpanded = GetHighestIndex(resource.GetObjectName()) == 1;
                        yield return StepFor(loadingNumber, ++step);
                    }

                    foreach (int loadingStep in LoadResourceRecords(step, null))
                    {
                        step = loadingStep;
                        yield return StepFor(loadingNumber, step);
                    }

                    // Both depend on the records just loaded: the latest usage records and each
                    // row's capacity.
                    RefreshExpressionValues();
                    ApplyCapacityVisibilityAll();

                    foreach (int loadingStep in LoadStateObservations(step))
                    {
                        step = loadingStep;
                        yield return StepFor(loadingNumber, step);
                    }
                }
                finally
                {
                    // Runs even when the caller stops enumerating early, because disposing an
                    // iterator executes its finally blocks.
                    ApplyRidersVisibilityAll();
                }

                RefreshSummaryRanges(IsEnabled());
                ApplySummaryLayerVisibilityAll();

                // Recorded only after a complete pass, so the next call with unchanged results can
                // skip.
                interactiveResultsVersion = model.InteractiveResultsVersion;
                planResultsVersion = model.PlanResultsVersion;
                riskResultsVersion = model.RiskResultsVersion;
            }
        }

        /// <summary>
        /// First pass over the logs: it records the highest bracket index per base name, scheduled
        /// capacities and transporter names, yielding one step per record examined. Constraint
        /// records count only for the arrival and availability types.
        /// </summary>
        private IEnumerable<int> CollectResourceNames(int step)
        {
            foreach (GalteZa.IResourceStateRecord resourceStateRecord in model.ResourceStateLog)
            {
                RecordIndexedName(resourceStateRecord.ResourceName);
                yield return ++step;
            }

            foreach (GalteZa.IResourceCapacityRecord capacityRecord in model.ResourceCapacityLog)
            {
                RecordIndexedName(capacityRecord.ResourceName);
                RecordScheduledCapacity(capacityRecord.ResourceId, capacityRecord.CapacityScheduled);
                yield return ++step;
            }

            foreach (GalteZa.IResourceUsageRecord resourceUsageRecord in model.ResourceUsageLog)
            {
                RecordIndexedName(resourceUsageRecord.ResourceName);
                yield return ++step;
            }

            foreach (var constraintRecord in model.ConstraintLog)
            {
                if (Csv.NameComparer.A(constraintRecord.ConstraintTypeId, "Resource Arrival")
                    || Csv.NameComparer.A(constraintRecord.ConstraintTypeId, "Resource Availability"))
                {
                    RecordIndexedName(constraintRecord.ConstraintItem);
                    yield return ++step;
                }
            }

            foreach (var transporterUsageRecord in model.TransporterUsageLog)
            {
                RecordIndexedName(transporterUsageRecord.TransporterName);
                RecordTransporterName(transporterUsageRecord.TransporterId);
                yield return ++step;
            }
        }

        /// <summary>
        /// Returns null when the name has no bracket. For example, "Pool[3]" gives ("Pool", "3"),
        /// "Pool]" gives ("Pool", "") and "[2]" gives ("", "2").
        /// </summary>
        private Tuple<string, string> SplitIndexedName(string name)
        {
            var containsBraces = false;
            foreach (char character in name)
            {
                if (character == '[' || character == ']')
                {
                    containsBraces = true;
                    break;
                }
            }

            if (!containsBraces)
            {
                return null;
            }

            var parts = name.Split(IndexBrackets);
            if (parts.Length > 1)
            {
                return Tuple.Create(parts[0], parts[1]);
            }

            return null;
        }

        /// <summary>
        /// Keeps the highest integer index per base name. For example, "Pool[2]", "Pool[5]" and
        /// "Pool[x]" leave Pool at 5, because a non-numeric index is ignored.
        /// </summary>
        private void RecordIndexedName(string name)
        {
            var splitName = SplitIndexedName(name);
            if (splitName != null)
            {
                if (Int32.TryParse(splitName.Item2, out var index))
                {
                    int existingHighestIndex;
                    if (!highestIndexes.TryGetValue(splitName.Item1, out existingHighestIndex) ||
                        index > existingHighestIndex)
                    {
                        highestIndexes[splitName.Item1] = index;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for names that had no numeric index in the logs.
        /// </summary>
        private int GetHighestIndex(string name)
        {
            int highestIndex = 0;
            highestIndexes.TryGetValue(name, out highestIndex);
            return highestIndex;
        }

        private void RecordTransporterName(string name)
        {
            transporterNames.Add(name);

            var splitName = SplitIndexedName(name);
            if (splitName != null)
            {
                transporterNames.Add(splitName.Item1);
            }
        }

        private bool IsTransporterName(string name)
        {
            return transporterNames.Contains(name);
        }

        /// <summary>
        /// The first capacity value seen for a resource is stored; a later different value marks
        /// the resource as varying for good. For example, 2, 2, 3 marks it at the third record.
        /// </summary>
        private void RecordScheduledCapacity(string resourceId, double capacity)
        {
            if (varyingCapacityResources.Contains(resourceId))
            {
                return;
            }

            double knownCapacity;
            if (scheduledCapacities.TryGetValue(resourceId, out knownCapacity))
            {
                if (knownCapacity != capacity)
                {
                    varyingCapacityResources.Add(resourceId);
                    return;
                }
            }
            else
            {
                scheduledCapacities[resourceId] = capacity;
            }
        }

        private bool HasVaryingCapacity(string resourceId)
        {
            return varyingCapacityResources.Contains(resourceId);
        }

        /// <summary>
        /// Fills resourceCategories, where the first source to supply a category wins: the resource
        /// info log, then the resource state log, then the usage log. Non-blank values are required
        /// from the first two, but the usage log stores whatever GetDisplayCategoryFor returns;
        /// blank values there are treated as absent later by the IsNullOrWhiteSpace checks.
        /// </summary>
        private IEnumerable<int> LoadResourceCategories(int step)
        {
            resourceCategories.Clear();

            foreach (GalteZa.IResourceInfoRecord resourceInfo in model.ResourceInfoLog ?? Enumerable.Empty<GalteZa.IResourceInfoRecord>())
            {
                if (!resourceCategories.Keys.Contains(resourceInfo.ResourceId) && !String.IsNullOrWhiteSpace(resourceInfo.DisplayCategory))
                {
                    resourceCategories[resourceInfo.ResourceId] = resourceInfo.DisplayCategory;
                }
                yield return ++step;
            }

            foreach (GalteZa.IResourceStateRecord resourceStateRecord in model.ResourceStateLog)
            {
                if (!resourceCategories.Keys.Contains(resourceStateRecord.ResourceId) && !String.IsNullOrWhiteSpace(resourceStateRecord.ResourceCategory))
                {
                    resourceCategories[resourceStateRecord.ResourceId] = resourceStateRecord.ResourceCategory;
                }
                yield return ++step;
            }

            foreach (GalteZa.IResourceUsageRecord resourceUsageRecord in model.ResourceUsageLog)
            {
                if (!resourceCategories.Keys.Contains(resourceUsageRecord.ResourceId))
                {
                    resourceCategories[resourceUsageRecord.ResourceId] = model.GetDisplayCategoryFor(resourceUsageRecord);
                }
                yield return ++step;
            }
        }

        /// <summary>
        /// A null set turns filtering off, which happens when the setting is off or there is no
        /// resource info log.
        /// </summary>
        private void LoadDisplayedResources()
        {
            if (!model.FilterResourceGanttToResourceInfoLog || model.ResourceInfoLog == null)
            {
                displayedResources = null;
                return;
            }

            displayedResources = new HashSet<string>(model.ResourceInfoLog.SelectMany(resourceInfo => GetResourceNames(resourceInfo)));
        }

        public static Regex InstanceSuffixPattern()
        {
            return instanceSuffixPattern;
        }

        /// <summary>
        /// Yields the ID and the base names it implies. For example, "Pool[2]" yields "Pool[2]" and
        /// "Pool", and "Worker.3" yields "Worker.3" and "Worker", so parent rows pass the
        /// displayed-resources filter.
        /// </summary>
        private IEnumerable<string> GetResourceNames(GalteZa.IResourceInfoRecord resourceInfo)
        {
            yield return resourceInfo.ResourceId;

            // If the resource is indexed, make sure the main object is available.
            var bracketIndex = resourceInfo.ResourceId.IndexOf('[');
            if (bracketIndex != -1)
            {
                yield return resourceInfo.ResourceId.Substring(0, bracketIndex);
            }

            var matches = InstanceSuffixPattern().Match(resourceInfo.ResourceId);
            if (matches != null)
            {
                if (matches.Success && matches.Groups.Count >= 2)
                {
                    yield return matches.Groups[1].Value;
                }
            }
        }

        /// <summary>
        /// Reapplies every visibility rule from the current flags inside one grid update, without
        /// reloading any records. afterRefresh runs inside the same update.
        /// </summary>
        public void RefreshAll(Action afterRefresh = null)
        {
            try
            {
                IsEnabled()?.BeginUpdate();

                ApplyResourceStateVisibilityAll();
                ApplyExceptionVisibilityAll();

                ApplyConstrainedEntityVisibilityAll();
                ApplyCapacityVisibilityAll();

                ApplyPopulationVisibilityAll();
                ApplyTableRowVisibilityAll();

                ApplyStateRowVisibilityAll();
                ApplyRidersVisibilityAll();

                ApplySummaryLayerVisibilityAll();
                ApplyTaskRowVisibilityAll();

                ApplyUsageVisibilityAll();
                ApplyConstraintVisibilityAll();

                afterRefresh?.Invoke();
            }
            finally
            {
                IsEnabled()?.EndUpdate();
            }
        }

        /// <summary>
        /// A new expression is appended and given width 50. An existing key keeps its index and
        /// passes width -1 when its column is redefined. The sorter follows the data format, with
        /// Color keeping the object comparer. Units are shown as "Name (unit)", using the model's
        /// display units, or 0 when there is no model.
        /// </summary>
        public void AddUsageExpressionColumn(IResultExpression expression)
        {
            int columnWidth = -1;

            int index = Csv.SequenceHelper.A(usageExpressions, existing => existing.Key == expression.Key);
            // If the index is < 0, then add the expression and its column
            if (index < 0)
            {
                index = usageExpressions.Count;
                usageExpressions.Add(expression);

                // Initial column width = 50
                columnWidth = 50;
            }
            IComparer sorter = Comparer<object>.Default;
            switch (expression.DataFormat)
            {
                case GalteZa.ExpressionDataFormat.Real:
                    sorter = Comparer<double>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.Integer:
                    sorter = Comparer<Int32>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.Boolean:
                    sorter = Comparer<Boolean>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.DateTime:
                    sorter = Comparer<DateTime>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.TimeSpan:
                    sorter = Comparer<TimeSpan>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.String:
                    sorter = Comparer<String>.Default;
                    break;
                case GalteZa.ExpressionDataFormat.Color:
                    break;
            }

            string columnName = expression.Name;
            if (expression.UnitType != GalteZa.DorvetecUnitType.Unspecified)
            {
                var unitType = expression.UnitType;
                columnName = expression.Name + " (" + Csv.UnitConverter.GetUnitName(unitType, model?.GetDisplayUnitsForType(expression.UnitType) ?? 0) + ")";
            }

            grid.DefineColumn(1 + index, columnName, columnWidth, sorter);
            RefreshExpressionValues();
        }

        /// <summary>
        /// Removes grid column 1 + index and every stored expression with the same key. Keys that
        /// were never added are ignored.
        /// </summary>
        public void RemoveUsageExpressionColumn(IResultExpression expression)
        {
            if (!usageExpressions.Any(existing => existing.Key == expression.Key))
            {
                return;
            }

            int index = Csv.SequenceHelper.A(usageExpressions, existing => existing.Key == expression.Key);

            if (index < 0)
            {
                return;
            }

            grid.RemoveColumn(1 + index);

            usageExpressions.RemoveAll(existing => existing.Key == expression.Key);
        }

        /// <summary>
        /// Population rows also refresh the expression cells of their child rows.
        /// </summary>
        private void RefreshExpressionValues()
        {
            foreach (var resourceModel in resources.Values)
            {
                RefreshExpressionValues(resourceModel);
                if (resourceModel.ShowsRisk())
                {
                    foreach (var childRow in resourceModel.GetChildRows())
                    {
                        RefreshExpressionValues(childRow);
                    }
                }
            }
        }

        /// <summary>
        /// Builds its map lazily from the whole usage log, with the last record for each resource
        /// in log order winning. With an empty log the map stays empty and every call rescans it.
        /// </summary>
        private GalteZa.IResourceUsageRecord GetLatestUsageRecord(string resourceId)
        {
            if (latestUsageRecords.Count == 0)
            {
                if (model.ResourceUsageLog.Any())
                {
                    foreach (var usageRecord in model.ResourceUsageLog)
                    {
                        latestUsageRecords[usageRecord.ResourceId] = usageRecord;
                    }
                }
            }

            GalteZa.IResourceUsageRecord latestRecord = null;
            if (latestUsageRecords.TryGetValue(resourceId, out latestRecord))
            {
                return latestRecord;
            }

            return null;
        }

        /// <summary>
        /// Writes expression values from the row's latest usage record into columns 1 and up, or
        /// null when there is no record. Int and double values with a unit are converted from base
        /// units to display units, and colors become display strings so the column sorts as text.
        /// </summary>
        private void RefreshExpressionValues(ResourceRow row)
        {
            var latestUsageRecord = GetLatestUsageRecord(row.Label);
            for (int index = 0; index < usageExpressions.Count; index++)
            {
                var value = latestUsageRecord?.GetLogExpressionValue(usageExpressions[index].Name);

                var unitType = usageExpressions[index].UnitType;
                var typeToDisplay = unitType;
                if (usageExpressions[index].UnitType != GalteZa.DorvetecUnitType.Unspecified)
                {
                    if (value is int)
                    {
                        value = Csv.UnitConverter.ConvertFromBase(typeToDisplay, model?.GetDisplayUnitsForType(unitType) ?? 0, null, (int)value);
                    }
                    else if (value is double)
                    {
                        value = Csv.UnitConverter.ConvertFromBase(typeToDisplay, model?.GetDisplayUnitsForType(unitType) ?? 0, null, (double)value);
                    }
                }

                // For sorting
                // Will be set back to necessary display equivalent when displaying the cell
                if (value is Color colorValue)
                {
                    value = Csv.ColorConverter.ToDisplayString(colorValue);
                }

                grid.SetCellValue(row.workDayLayer, 1 + index, value);
            }
        }

        /// <summary>
        /// Returns the underlying record of a usage, transporter, constraint or task item, or null
        /// for anything else. When an item matches more than one type, the last matching check
        /// wins.
        /// </summary>
        public object BorderColorFor(object item)
        {
            object record = null;

            if (item is UsageItem usageItem)
            {
                var usageRecord = usageItem.GetUserReference();
                if (usageRecord != null)
                {
                    record = usageRecord;
                }
            }

            if (item is TransporterUsageItem transporterItem)
            {
                var transporterRecord = transporterItem.GetRecord();
                if (transporterRecord != null)
                {
                    record = transporterRecord;
                }
            }

            if (item is ConstraintItem constraintItem)
            {
                var constraintRecord = constraintItem.GetRecord();
                if (constraintRecord != null)
                {
                    record = constraintRecord;
                }
            }

            if (item is TaskItem taskItem)
            {
                var taskRecord = taskItem.GetRecord();
                if (taskRecord != null)
                {
                    record = taskRecord;
                }
            }

            return record;
        }

        /// <summary>
        /// Finds the displayed item for a record. Usage records first try their task's collection,
        /// when the item is a UsageItem whose GetRecord() returns true, and then every resource
        /// row. Constraints shown in location mode first search the task collections owned by
        /// resources. Task records search the resource-owned task collections. Everything else
        /// falls back to the base.
        /// </summary>
        public override object GetUserReferenceForObject(object record, ScheduleItemBase item)
        {
            if (record is GalteZa.IResourceUsageRecord usageRecord)
            {
                var usageItem = item as UsageItem;
                if (usageItem?.GetRecord() == true)
                {
                    var taskItem = taskIndex.GetAt(usageRecord.TaskId);
                    if (taskItem != null)
                    {
                        var foundRecord = taskItem.FindResourceItem(usageRecord);

                        if (foundRecord != null)
                        {
                            return foundRecord;
                        }
                    }
                }

                foreach (var resourceEntry in resources)
                {
                    var foundUsage = resourceEntry.Value.FindUsage(usageRecord);
                    if (foundUsage != null)
                    {
                        return foundUsage;
                    }
                }
            }

            if (record is GalteZa.ITransporterUsageRecord transporterRecord)
            {
                foreach (var resourceEntry in resources)
                {
                    var foundRecord = resourceEntry.Value.FindTransporter(transporterRecord);
                    if (foundRecord != null)
                    {
                        return foundRecord;
                    }
                }
            }

            if (record is GalteZa.IConstraintRecord constraintRecord)
            {
                foreach (var resourceEntry in resources)
                {
                    if (item is ConstraintItem constraintObtainedGanttRow)
                    {
                        if (constraintObtainedGanttRow.isLocationMode)
                        {
                            foreach (var taskItem in resourceEntry.Value.disposables)
                            {
                                var foundConstraint = taskItem.FindConstraintItem(constraintRecord);

                                if (foundConstraint != null)
                                {
                                    return foundConstraint;
                                }
                            }
                        }
                    }

                    var foundRecord = resourceEntry.Value.FindConstraint(constraintRecord);
                    if (foundRecord != null)
                    {
                        return foundRecord;
                    }
                }
            }

            if (record is GalteZa.ITaskRecord taskRecord)
            {
                foreach (var resourceEntry in resources)
                {
                    foreach (var taskItem in resourceEntry.Value.disposables)
                    {
                        var foundRecord = taskItem.FindTaskItem(taskRecord);

                        if (foundRecord != null)
                        {
                            return foundRecord;
                        }
                    }
                }
            }

            return base.GetUserReferenceForObject(record, item);
        }

        /// <summary>
        /// Rows without a resourceLayer, which are the non-transporters, only store the mode. For
        /// transporters, the Riders sub-row shows only in SubRow mode: for population rows when
        /// they are expanded, and for other rows when they are not. Rider items then move to the
        /// main row in MainRow mode and to the Riders row otherwise.
        /// </summary>
        private void ApplyRidersVisibility(ResourceRow row)
        {
            row.SetRidersVisibility(ridersVisibility);
            if (row.resourceLayer == null)
            {
                return;
            }

            var ridersRowVisible = TransporterRidersMode() == GanttViewTransporterRidersVisibility.SubRow;
            if (ridersRowVisible)
            {
                if (row.ShowsRisk())
                {
                    ridersRowVisible = row.isExpanded;
                }
                else
                {
                    ridersRowVisible = !row.isExpanded;
                }
            }

            grid.SetRowVisibility(row.riderLayer, ridersRowVisible);

            if (row.transporters.Count == 0 && !row.hasTransporterUsages)
            {
                return;
            }

            ResourceRow lastIndexedParentModel = null;
            // For a non-population expanded row, the row registered under its GetObjectName()
            // becomes the target for rider items when one exists.
            if (!row.ShowsRisk() && row.isExpanded)
            {
                ResourceRow existingIndexedParent = null;
                if (resources.TryGetValue(row.GetObjectName(), out existingIndexedParent))
                {
                    lastIndexedParentModel = existingIndexedParent;
                }
            }

            if (lastIndexedParentModel == null)
            {
                lastIndexedParentModel = row;
            }

            // If rider display model is main or sub, make sure the riders are placed appropriately.
            var destLayer = TransporterRidersMode() == GanttViewTransporterRidersVisibility.MainRow ? lastIndexedParentModel.resourceLayer : lastIndexedParentModel.riderLayer;
            foreach (var rider in row.transporters)
            {
                grid.MoveRowItemToNewRow(rider.GetUserReference(), destLayer);
            }
        }

        private void ApplyRidersVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyRidersVisibility(row);
            }
        }

        private void ApplyResourceStateVisibility(ResourceRow row)
        {
            // Hidden for expanded rows unless the row is itself a population row.
            var shouldShow = (row.ShowsRisk() || !row.isExpanded) && IsResourceStateRowsShown();
            grid.SetRowVisibility(row.workPeriodLayer, shouldShow);
        }

        public void ApplyResourceStateVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyResourceStateVisibility(row);
                if (row.ShowsRisk())
                {
                    foreach (var childRow in row.GetChildRows())
                    {
                        ApplyResourceStateVisibility(childRow);
                    }
                }
            }
        }

        private void ApplyExceptionVisibility(ResourceRow row)
        {
            // A row's own work-schedule answer decides when it has one. Otherwise exception rows
            // show only for resources whose scheduled capacity varied.
            bool shouldShow =
                IsExceptionRowsShown() &&
                (row.GetIsWorkSchedule() ?? HasVaryingCapacity(row.GetObjectName()));

            if (row.detailLayer != null)
            {
                grid.SetRowVisibility(row.detailLayer, shouldShow);
            }

            if (row.timeRangeLayer != null)
            {
                grid.SetRowVisibility(row.timeRangeLayer, shouldShow);
            }
        }

        public void ApplyExceptionVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyExceptionVisibility(row);
            }
        }

        private void ApplyConstrainedEntityVisibility(ResourceRow row)
        {
            grid.SetRowVisibility(row.calendarLayer, IsConstrainedEntityRowsShown());
        }

        public void ApplyConstrainedEntityVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyConstrainedEntityVisibility(row);
                if (row.ShowsRisk())
                {
                    foreach (var childRow in row.GetChildRows())
                    {
                        ApplyConstrainedEntityVisibility(childRow);
                    }
                }
            }
        }

        /// <summary>
        /// The resource's Tasks row and each of its task collections' rows all follow the same
        /// flag.
        /// </summary>
        private void ApplyTaskRowVisibility(ResourceRow row)
        {
            grid.SetRowVisibility(row.utilizationLayer, IsTaskRowsShown());
            foreach (var taskItem in row.disposables)
            {
                ApplyTaskRowVisibility(taskItem);
            }
        }

        private void ApplyTaskRowVisibility(ItemCollection taskItem)
        {
            grid.SetRowVisibility(taskItem.GetLayerSlotA(), IsTaskRowsShown());
        }

        public void ApplyTaskRowVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyTaskRowVisibility(row);
                if (row.ShowsRisk())
                {
                    foreach (var childRow in row.GetChildRows())
                    {
                        ApplyTaskRowVisibility(childRow);
                    }
                }
            }

            foreach (var taskItem in taskItems)
            {
                ApplyTaskRowVisibility(taskItem);
            }
        }

        private void ApplyUsageVisibility(ResourceRow row)
        {
            foreach (var taskItem in row.disposables)
            {
                ApplyUsageVisibility(taskItem);
            }
        }

        private void ApplyUsageVisibility(ItemCollection taskItem)
        {
            grid.SetRowVisibility(taskItem.GetLayerSlotC(), IsResourceUsageRowsShown());
        }

        public void ApplyUsageVisibilityAll()
        {
            foreach (var taskItem in taskItems)
            {
                ApplyUsageVisibility(taskItem);
            }
        }

        private void ApplyConstraintVisibility(ResourceRow row)
        {
            foreach (var taskItem in row.disposables)
            {
                ApplyConstraintVisibility(taskItem);
            }
        }

        private void ApplyConstraintVisibility(ItemCollection taskItem)
        {
            grid.SetRowVisibility(taskItem.GetLayerSlotE(), IsTaskConstraintRowsShown());
        }

        public void ApplyConstraintVisibilityAll()
        {
            foreach (var taskItem in taskItems)
            {
                ApplyConstraintVisibility(taskItem);
            }
        }

        /// <summary>
        /// With summary layers on, transporter rows follow this table: an expanded population row
        /// shows unless riders use the main row or its first child has usages; any other population
        /// row shows only without usages; an expanded non-population row hides; any other row shows
        /// only when riders are not on the main row and it has no usages. Non-transporter rows show
        /// the layer only if they are population rows.
        /// </summary>
        private void ApplySummaryLayerVisibility(ResourceRow row)
        {
            bool shouldShow = IsSummaryLayersShown();
            if (shouldShow)
            {
                if (row.resourceLayer != null)
                {
                    if (row.ShowsRisk())
                    {
                        if (row.isExpanded)
                        {
                            shouldShow = ridersVisibility != GanttViewTransporterRidersVisibility.MainRow;
                            if (shouldShow &&
                                row.GetChildRows().Count > 0 &&
                                (row.GetChildRows()[0].usages.Count > 0 || row.GetChildRows()[0].hasUsages))
                            {
                                shouldShow = false;
                            }
                        }
                        else
                        {
                            shouldShow = !(row.usages.Count > 0 || row.hasUsages);
                        }
                    }
                    else
                    {
                        if (row.isExpanded)
                        {
                            shouldShow = false;
                        }
                        else
                        {
                            shouldShow = ridersVisibility != GanttViewTransporterRidersVisibility.MainRow &&
                                         !(row.usages.Count > 0 || row.hasUsages);
                        }
                    }
                }
                else if (shouldShow)
                {
                    if (!row.ShowsRisk())
                    {
                        shouldShow = false;
                    }
                }
            }

            grid.SetLayerVisibility(row.rangeLayer, shouldShow);
        }

        public void ApplySummaryLayerVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplySummaryLayerVisibility(row);
                if (row.ShowsRisk())
                {
                    foreach (var childRow in row.GetChildRows())
                    {
                        ApplySummaryLayerVisibility(childRow);
                    }
                }
            }

            // The same flag is also passed to the base class.
            base.SetAllVisibility(IsSummaryLayersShown());
        }

        private void ApplyCapacityVisibility(ResourceRow row)
        {
            // Single-capacity resources never show the Capacity row. For example, a maxCapacity of
            // 1 hides it and 2 shows it when the flag allows.
            bool shouldShow = row.maxCapacity > 1 && IsCapacityRowsShown();
            grid.SetRowVisibility(row.scheduleLayer, shouldShow);
        }

        public void ApplyCapacityVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyCapacityVisibility(row);
                if (row.ShowsRisk())
                {
                    foreach (var childRow in row.GetChildRows())
                    {
                        ApplyCapacityVisibility(childRow);
                    }
                }
            }
        }

        private void ApplyPopulationVisibility(ResourceRow row)
        {
            // Shown only for population rows that are not expanded, since an expanded row's single
            // member is drawn on the row itself.
            bool shouldShow = row.ShowsRisk() && !row.isExpanded && IsPopulationRowsShown();
            grid.SetRowVisibility(row.riskLayer, shouldShow);
        }

        public void ApplyPopulationVisibilityAll()
        {
            foreach (var row in resources.Values)
            {
                ApplyPopulationVisibility(row);
            }
        }

        private void ApplyTableRowVisibility(TimeIndexedColumnBinding binding)
        {
            grid.SetRowVisibility(binding.cellValue, IsTableRowsShown());
        }

        public void ApplyTableRowVisibilityAll()
        {
            foreach (var binding in timeIndexedColumns.Values)
            {
                ApplyTableRowVisibility(binding);
            }
        }

        private void ApplyStateRowVisibility(TimelineRow stateRow)
        {
            grid.SetRowVisibility(stateRow.GetTag(), IsStateRowsShown());
        }

        /// <summary>
        /// Covers rows linked to resources as well as every registered state observation row.
        /// </summary>
        public void ApplyStateRowVisibilityAll()
        {
            foreach (var resourceModel in resources.Values)
            {
                foreach (var stateRecordPartial in resourceModel.GetRowLinks())
                {
                    ApplyStateRowVisibility(stateRecordPartial);
                }
            }

            foreach (var stateRecordPartial in stateObservationRows.Values)
            {
                ApplyStateRowVisibility(stateRecordPartial);
            }
        }

        /// <summary>
        /// The rows are removed from the grid and their tags cleared, but they remain in
        /// stateObservationRows.
        /// </summary>
        private void RemoveStateRows(ResourceRow row)
        {
            foreach (var stateRecordPartial in row.GetRowLinks())
            {
                grid.RemoveRow(stateRecordPartial.GetTag());
                stateRecordPartial.SetTag(null);
            }
        }

        /// <summary>
        /// The range is the union of the row's own summary range and its children's. An invalid
        /// result, such as an empty one, clears the range by passing null start and end.
        /// </summary>
        private void RefreshSummaryRange(ResourceRow row)
        {
            if (row.rangeLayer == null)
            {
                return;
            }

            TimeRange range = TimeRange.Empty;

            foreach (var childRow in row.GetChildRows())
            {
                range = range.Union(childRow.GetSummaryTimeRange());
            }

            range = range.Union(row.GetSummaryTimeRange());

            row.RefreshRangeLayer(
                range.IsValid() ? range.GetStart() : new DateTime?(),
                range.IsValid() ? range.GetEnd() : new DateTime?());
        }

        private void RefreshSummaryRanges(IGanttControl control)
        {
            foreach (var row in resources.Values)
            {
                RefreshSummaryRange(row);
            }
            RefreshRows(control);
        }

        /// <summary>
        /// Needs a resource object. Each exception row is created only once, and its
        /// CreationRequest tag is what lets a range drawn on that row become new exceptions. The
        /// layers are bound to the row's exception lists through the named date fields.
        /// </summary>
        private void AddExceptionRows(ResourceRow row)
        {
            IScheduleObject existingResourceObject = row.GetResource();
            if (existingResourceObject is null)
            {
                return;
            }

            if (row.detailLayer == null)
            {
                var dayRequest = new CreationRequest();
                dayRequest.SetResourceObject(existingResourceObject);
                dayRequest.SetKind(CreationRequest.ExceptionKind.DayException);
                row.detailLayer = grid.AddSubRowTo(row.workDayLayer, DayExceptionsRowLabel, dayRequest, false);
                grid.DefineLayerOn(row.detailLayer, 0, row.workDayExceptions, "WorkDayExceptionsDate", WorkDayExceptionsEndDateField, null);
            }

            if (row.timeRangeLayer == null)
            {
                var periodRequest = new CreationRequest();
                periodRequest.SetResourceObject(existingResourceObject);
                periodRequest.SetKind(CreationRequest.ExceptionKind.PeriodException);
                row.timeRangeLayer = grid.AddSubRowTo(row.workDayLayer, DowntimesRowLabel, periodRequest, false);
                grid.DefineLayerOn(row.timeRangeLayer, 0, row.workPeriodExceptions, "WorkPeriodExceptionsStartTime", "WorkPeriodExceptionsEndTime", null);
            }
        }

        private void RemoveExceptionRows(ResourceRow row)
        {
            if (row.detailLayer != null)
            {
                grid.RemoveRow(row.detailLayer);
                row.detailLayer = null;
            }
            if (row.timeRangeLayer != null)
            {
                grid.RemoveRow(row.timeRangeLayer);
                row.timeRangeLayer = null;
            }
        }

        public override bool CanBeginCreating(object item)
        {
            if (item is CreationRequest)
            {
                return true;
            }

            return base.CanBeginCreating(item);
        }

        /// <summary>
        /// Drag-created ranges on exception rows become one day exception per day, or one period
        /// exception, and the model is notified. The base handler runs in every case.
        /// </summary>
        public override void BeginCreatingCompleted(object item, DateTime start, DateTime end)
        {
            if (item is CreationRequest request && resources.TryGetValue(request.ResourceObject().ObjectName, out var resourceRow))
            {
                switch (request.Kind())
                {
                    case CreationRequest.ExceptionKind.DayException:
                        var createdWorkDays = AddDayExceptions(resourceRow.workDayExceptions, start, end);
                        model.NotifyExceptionsCreated(createdWorkDays);
                        break;
                    case CreationRequest.ExceptionKind.PeriodException:
                        var createdWorkPeriod = AddPeriodException(resourceRow.workPeriodExceptions, start, end);
                        model.NotifyExceptionsCreated(new object[] { createdWorkPeriod });
                        break;
                }
            }

            base.BeginCreatingCompleted(item, start, end);
        }

        /// <summary>
        /// Adds a day exception for each day step from start up to but excluding end, skipping days
        /// that already have one. For example, Monday 00:00 to Wednesday 00:00 adds Monday and
        /// Tuesday. start is not truncated, so a 10:00 start produces 10:00 entries.
        /// </summary>
        private object[] AddDayExceptions(IBindingList exceptions, DateTime start, DateTime end)
        {
            var addedResourceData = new List<object>();

            while (start < end)
            {
                if (!HasDayException(exceptions, start))
                {
                    addedResourceData.Add(AddDayException(exceptions, start));
                }

                start = start.AddDays(1);
            }

            return addedResourceData.ToArray();
        }

        /// <summary>
        /// Compares the stored date with the day exactly, including the time of day.
        /// </summary>
        private bool HasDayException(IBindingList exceptions, DateTime day)
        {
            foreach (var exception in exceptions)
            {
                var properties = (GalteZa.IProperties)exception;
                var dateProperty = properties["WorkDayExceptionsDate"];

                if (dateProperty != null)
                {
                    var date = model.GetTimeValueOfProperty(dateProperty);
                    if (date == day)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the list has no date property. Otherwise AddNew creates the entry, and
        /// EndNew on the last index commits the entry that AddNew appended.
        /// </summary>
        private object AddDayException(IBindingList exceptions, DateTime day)
        {
            var dateDescriptor = (exceptions as ITypedList).GetItemProperties(null)["WorkDayExceptionsDate"];

            if (dateDescriptor == null)
            {
                return null;
            }

            var newException = exceptions.AddNew();
            dateDescriptor.SetValue(newException, day);

            (exceptions as ICancelAddNew).EndNew(exceptions.Count - 1);

            return newException;
        }

        /// <summary>
        /// Both time properties must exist before anything is added; otherwise it returns null and
        /// leaves the list unchanged.
        /// </summary>
        private object AddPeriodException(IBindingList exceptions, DateTime start, DateTime end)
        {
            var descriptors = (exceptions as ITypedList).GetItemProperties(null);

            var startDescriptor = descriptors["WorkPeriodExceptionsStartTime"];

            if (startDescriptor == null)
            {
                return null;
            }

            var endDescriptor = descriptors["WorkPeriodExceptionsEndTime"];

            if (endDescriptor == null)
            {
                return null;
            }

            var newException = exceptions.AddNew();
            startDescriptor.SetValue(newException, start);
            endDescriptor.SetValue(newException, end);

            (exceptions as ICancelAddNew).EndNew(exceptions.Count - 1);

            return newException;
        }

        /// <summary>
        /// Removes each child row completely before clearing the list. Rows without a Population
        /// Members row are left as they are.
        /// </summary>
        private void RemoveChildRows(ResourceRow row)
        {
            if (row.riskLayer != null)
            {
                foreach (var childRow in row.GetChildRows())
                {
                    RemoveResource(childRow.Label);
                }
                row.GetChildRows().Clear();
            }
        }

        /// <summary>
        /// Returns true if the exception was listed for the resource
        /// </summary>
        public bool RemoveResourceItem(string resourceName, object exception)
        {
            // The |= operator does not short-circuit, so both lists are always tried.
            var removed = false;

            ResourceRow resourceModel;
            if (resources.TryGetValue(resourceName, out resourceModel))
            {
                removed |= resourceModel.workDayExceptions.Remove(exception);
                removed |= resourceModel.workPeriodExceptions.Remove(exception);
            }

            return removed;
        }

        /// <summary>
        /// Usage items counted in plan resource constraints, and every exception property bag,
        /// count as completed.
        /// </summary>
        public bool IsCompletedFor(object item)
        {
            if (item is UsageItem usageItem && usageItem.GetUserReference().IncludeInPlanResourceConstraints)
            {
                return true;
            }

            if (item is GalteZa.IProperties)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the target row is allowed for a usage item counted in plan
        /// constraints: either the row's label is in the usage's resource list, or its resource's
        /// node names overlap the node list. Both lists are resolved through model.GetListContents.
        /// </summary>
        public bool SetUserReference(object item, object target)
        {
            if (item is UsageItem usageItem && usageItem.GetUserReference().IncludeInPlanResourceConstraints)
            {
                if (!String.IsNullOrWhiteSpace(usageItem.GetUserReference().ResourceList))
                {
                    var listValues = model.GetListContents(usageItem.GetUserReference().ResourceList, usageItem.GetUserReference());

                    if (listValues != null)
                    {
                        if (target is ResourceRow resourceRow && listValues.Contains(resourceRow.Label))
                        {
                            return true;
                        }
                    }
                }

                if (!String.IsNullOrWhiteSpace(usageItem.GetUserReference().NodeList))
                {
                    var listValues = model.GetListContents(usageItem.GetUserReference().NodeList, usageItem.GetUserReference());

                    if (listValues != null)
                    {
                        if (target is ResourceRow resourceRow && resourceRow.GetResource()?.GetNodeNames()?.Intersect(listValues).Any() == true)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Needs a usage item, a source row, a destination row and at least one of the usage's two
        /// lists. Each node is the first node of the corresponding resource that appears in the
        /// node list. Looking up the generic node can create a row for the usage's requested
        /// resource.
        /// </summary>
        public ServiceContext CreateRoutingInfo(object item, object source, object destination)
        {
            var usageItem = item as UsageItem;
            var sourceRow = source as ResourceRow;
            var destinationRow = destination as ResourceRow;

            if (usageItem == null || sourceRow == null || destinationRow == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(usageItem.GetUserReference().ResourceList) &&
                string.IsNullOrWhiteSpace(usageItem.GetUserReference().NodeList))
            {
                return null;
            }

            string sourceNode = null;
            string destinationNode = null;
            string genericNode = null;
            if (!string.IsNullOrWhiteSpace(usageItem.GetUserReference().NodeList))
            {
                var listValues = model.GetListContents(usageItem.GetUserReference().NodeList, usageItem.GetUserReference());

                if (listValues != null)
                {
                    sourceNode = sourceRow.GetResource()?.GetNodeNames()?.Intersect(listValues).FirstOrDefault();
                    destinationNode = destinationRow.GetResource()?.GetNodeNames()?.Intersect(listValues).FirstOrDefault();
                    genericNode = GetOrCreateResourceByName(usageItem.GetUserReference().ResourceId, usageItem.GetUserReference().ResourceName, null, false)
                        ?.GetResource()?.GetNodeNames()?.Intersect(listValues).FirstOrDefault();
                }
            }

            return new ServiceContext(usageItem.GetUserReference().OwnerName, usageItem.GetUserReference().ResourceName, usageItem.GetUserReference().ResourceList,
                sourceRow.Label, destinationRow.Label, genericNode, usageItem.GetUserReference().NodeList, usageItem.GetUserReference().RoutingGroup, usageItem.GetUserReference().SeizeLocation,
                sourceNode, destinationNode, grid, ((ScheduleItemBase)usageItem).GetUserReference(), sourceRow.workDayLayer, destinationRow.workDayLayer);
        }

        /// <summary>
        /// The user flag counts only when advanced logs are available; the same rule applies to
        /// every getter below except the task and population getters.
        /// </summary>
        public bool IsResourceStateRowsShown()
        {
            return resourceStateRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetResourceStateRowsShown(bool value)
        {
            resourceStateRowsShown = value;
        }

        public bool IsExceptionRowsShown()
        {
            return exceptionRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetExceptionRowsShown(bool value)
        {
            exceptionRowsShown = value;
        }

        public bool IsTaskRowsShown()
        {
            // Task rows are forced visible when advanced logs are unavailable.
            return taskRowsShown || !model.CanUseAdvancedLogs;
        }

        public void SetTaskRowsShown(bool value)
        {
            taskRowsShown = value;
        }

        public bool IsConstrainedEntityRowsShown()
        {
            return constrainedEntityRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetConstrainedEntityRowsShown(bool value)
        {
            constrainedEntityRowsShown = value;
        }

        public bool IsCapacityRowsShown()
        {
            return capacityRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetCapacityRowsShown(bool value)
        {
            capacityRowsShown = value;
        }

        public bool IsPopulationRowsShown()
        {
            // Population rows are forced visible when advanced logs are unavailable.
            return populationRowsShown || !model.CanUseAdvancedLogs;
        }

        public void SetPopulationRowsShown(bool value)
        {
            populationRowsShown = value;
        }

        public bool IsSummaryLayersShown()
        {
            return summaryLayersShown && model.CanUseAdvancedLogs;
        }

        public void SetSummaryLayersShown(bool value)
        {
            summaryLayersShown = value;
        }

        public bool IsTableRowsShown()
        {
            return tableRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetTableRowsShown(bool value)
        {
            tableRowsShown = value;
        }

        public bool IsStateRowsShown()
        {
            return stateRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetStateRowsShown(bool value)
        {
            stateRowsShown = value;
        }

        public bool IsResourceUsageRowsShown()
        {
            return resourceUsageRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetResourceUsageRowsShown(bool value)
        {
            resourceUsageRowsShown = value;
        }

        public bool IsTaskConstraintRowsShown()
        {
            return taskConstraintRowsShown && model.CanUseAdvancedLogs;
        }

        public void SetTaskConstraintRowsShown(bool value)
        {
            taskConstraintRowsShown = value;
        }

        public GanttViewTransporterRidersVisibility TransporterRidersMode()
        {
            if (!model.CanUseAdvancedLogs)
            {
                return GanttViewTransporterRidersVisibility.MainRow;
            }

            return ridersVisibility;
        }

        /// <summary>
        /// Setting the current value again does nothing. Summary layers are reapplied after riders
        /// because their visibility depends on the riders mode.
        /// </summary>
        public void SetTransporterRidersMode(GanttViewTransporterRidersVisibility value)
        {
            if (ridersVisibility == value)
            {
                return;
            }

            ridersVisibility = value;

            ApplyRidersVisibilityAll();
            ApplySummaryLayerVisibilityAll();
        }
    }
}
