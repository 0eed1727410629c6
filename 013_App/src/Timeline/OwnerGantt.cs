/*
 * Builds and loads a Gantt grid that groups schedule results by owning entity. Each owner name
 * gets a ResourceTimeline row, placed under a grouping row when one applies, with child rows, a
 * Constraints row and task collection rows beneath it. SetAllVisibility rebuilds everything from
 * the model's task, resource usage, transporter and constraint logs as a sequence of steps that
 * run only while the caller enumerates them; each step reports its number, or -1 once a newer load
 * has bumped loadVersion. Columns are fixed as entity and count, then one per result expression,
 * then usage-target columns added on demand. Row and layer visibility combines local flags with
 * the model's CanUseAdvancedLogs and is pushed to the renderer by the Apply and Update methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using App.Interop;
using App.ResourceLocations;
using Csv;
using GalteZa;

namespace Timeline
{
    /// <summary>
    /// Column layout: 0 holds the owner name and 1 its creation number. Columns from 2 hold the
    /// expression values, one per expression, and the usage target columns follow from
    /// FirstUsageColumn onward.
    /// </summary>
    internal class OwnerGantt : ScheduleGridBase
    {
        /// <summary>
        /// Keys for the model's active expressions: the owner row key names child rows under an
        /// owner, the task row key names task collection rows, and the category key names shared
        /// category rows for tasks.
        /// </summary>
        public const string OwnerRowNameKey = "OwnerGanttOwnerRowName";
        public const string TaskRowNameKey = "OwnerGanttTaskRowName";
        public const string TaskCategoryNameKey = "OwnerGanttTaskCategoryName";
        private const int EntityColumn = 0;
        private const int CountColumn = 1;
        private const int FirstExpressionColumn = 2;

        /// <summary>
        /// Set by AttachToSteps and null while detached. Row handles stored on owners, children and
        /// task collections come from it, which is why AttachToSteps runs ResetRows before
        /// replacing it.
        /// </summary>
        private IGanttRenderer renderer;

        /// <summary>
        /// TasksRowName is also the default task collection name, so every task without a row
        /// expression value joins the collection called Tasks.
        /// </summary>
        private const string TasksRowName = "Tasks";
        private const string ConstraintsRowName = "Constraints";

        /// <summary>
        /// Load counter, incremented at the start of each load and by ClearIfEmpty. A load whose
        /// captured number no longer matches gets -1 from CheckVersion for its remaining steps.
        /// </summary>
        private int loadVersion;

        /// <summary>
        /// Keyed by display name, not id, so records with different ids but the same name share one
        /// row.
        /// </summary>
        private readonly Dictionary<string, ResourceTimeline> owners = new Dictionary<string, ResourceTimeline>();
        /// <summary>
        /// Maps a target's full path name to the column SetUsageCell created for it; the count
        /// tells ResetRows how many columns sit after the expression columns.
        /// </summary>
        private readonly Dictionary<string, int> usageColumns = new Dictionary<string, int>();

        /// <summary>
        /// A HashSet because GetOrCreateTaskCollection returns an existing collection for tasks
        /// sharing a row name, and the visibility loops must visit each collection once.
        /// </summary>
        private readonly HashSet<ItemCollection> taskCollections = new HashSet<ItemCollection>();
        /// <summary>
        /// Task collections by TaskId, used to attach usage and constraint records to their task's
        /// rows and to find items again in GetUserReferenceForObject.
        /// </summary>
        private readonly SparseLayerList taskLayers = new SparseLayerList();
        /// <summary>
        /// Lazy lookup caches filled on first use by the Find methods and cleared at the start of
        /// each load. Where several records share a key, the last one in the log wins.
        /// </summary>
        private readonly Dictionary<string, IResourceUsageRecord> usageByOwner = new Dictionary<string, IResourceUsageRecord>();
        private readonly Dictionary<string, ITransporterUsageRecord> transporterByRider = new Dictionary<string, ITransporterUsageRecord>();
        private readonly Dictionary<string, IConstraintRecord> constraintByEntity = new Dictionary<string, IConstraintRecord>();

        /// <summary>
        /// Results versions of the last completed load. -1 means nothing is loaded, so the next
        /// SetAllVisibility call loads even when force is false.
        /// </summary>
        private int interactiveVersion = -1;
        private int planVersion = -1;
        private int riskVersion = -1;

        /// <summary>
        /// List order is column order: the expression at index i sits in column
        /// FirstExpressionColumn plus i.
        /// </summary>
        private List<IResultExpression> expressions = new List<IResultExpression>();

        /// <summary>
        /// Requested settings only. The public getters combine them with model.CanUseAdvancedLogs,
        /// and a change reaches existing rows only when the matching Update method or RefreshAll
        /// runs.
        /// </summary>
        private bool ownerConstraintsVisible = true;
        private bool taskRowsVisible = true;
        private bool ganttOptionsEnabled = true;
        private bool ownerLayerVisible = true;
        private bool taskSubRowsVisible = true;
        private bool taskLayersVisible = true;

        /// <summary>
        /// Keeps task states whose name is the suspended or the constrained name; SetAllVisibility
        /// builds its state index from these.
        /// </summary>
        private static readonly Func<ITaskStateRecord, bool> taskStateFilter =
            state => state.StateName == Helpers.TaskStateNames.SuspendedName || state.StateName == Helpers.TaskStateNames.ConstrainedName;

        public OwnerGantt(IModelResults model) : base(model)
        {
        }

        /// <summary>
        /// With two expressions this returns 4, so the first usage column is 4 and the next 5.
        /// Because it follows the current expression count, adding or removing an expression moves
        /// where usage columns are computed.
        /// </summary>
        private int FirstUsageColumn()
        {
            return FirstExpressionColumn + expressions.Count;
        }

        /// <summary>
        /// Returns the attached renderer: null before any attach and after attaching null.
        /// </summary>
        public IGanttRenderer GetFreezeTime()
        {
            return renderer;
        }

        /// <summary>
        /// Runs every step of AttachToSteps at once and discards the step numbers, so detach,
        /// attach and the whole load finish before this returns.
        /// </summary>
        public void AttachTo(IGanttRenderer ganttRenderer, Action detachAction, Action attachAction)
        {
            foreach (int step in AttachToSteps(ganttRenderer, detachAction, attachAction))
            {
            }
        }

        /// <summary>
        /// The caller must enumerate the result for the load to happen, because only the returned
        /// steps do the work. The detach action runs only when a renderer was attached before, the
        /// rows built for that renderer are removed, and columns are defined again on each attach.
        /// </summary>
        public IEnumerable<int> AttachToSteps(IGanttRenderer ganttRenderer, Action detachAction, Action attachAction)
        {
            // The detach callback runs only when an existing renderer is replaced; the first
            // attach skips it.
            if (renderer != null && detachAction != null)
            {
                detachAction();
            }

            if (renderer != null)
            {
                // Rows are removed while renderer still refers to the old one; after the
                // assignment below the removals would go to the new renderer. This also resets the
                // versions to -1.
                ResetRows();
            }

            SetTimeline(ganttRenderer);

            renderer = ganttRenderer;

            if (renderer != null)
            {
                if (attachAction != null)
                {
                    attachAction();
                }

                // The fixed columns get typed comparers, so the entity column sorts as text and
                // the count column as numbers.
                renderer.DefineColumn(EntityColumn, "Entity", 150, Comparer<string>.Default);
                renderer.DefineColumn(CountColumn, "#", 50, Comparer<int>.Default);

                // Each model owner expression is passed on; an expression whose key is already in
                // the list keeps its column instead of being appended, so repeated attaches do not
                // duplicate columns.
                foreach (IResultExpression expression in model.UsageLogExpressionsOwner)
                {
                    this.AddExpressionColumn(expression);
                }

                // Passing false is enough: the versions start unset and are reset when a previous
                // renderer is detached, so every attach loads.
                return SetAllVisibility(false);
            }

            // With a null renderer nothing is defined and the returned sequence is empty.
            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Forwards to the base visibility mapping over every owner timeline. The overload is
        /// chosen by the proxyRetrieval parameter type; the next one covers the task collections
        /// instead.
        /// </summary>
        public void MapOwnerRecords<TRecord, TProxy>(IEnumerable<TRecord> records, Func<ResourceTimeline, IEnumerable<IEnumerable<TProxy>>> proxyRetrieval, Func<TProxy, TRecord> retrieveItem) where TProxy : ScheduleItemBase
        {
            base.SetTimeItemsVisibility<TRecord, TProxy, ResourceTimeline>(records, owners.Values, proxyRetrieval, retrieveItem);
        }

        public void MapOwnerRecords<TRecord, TProxy>(IEnumerable<TRecord> records, Func<ItemCollection, IEnumerable<IEnumerable<TProxy>>> proxyRetrieval, Func<TProxy, TRecord> retrieveItem) where TProxy : ScheduleItemBase
        {
            base.SetTimeItemsVisibility<TRecord, TProxy, ItemCollection>(records, taskCollections, proxyRetrieval, retrieveItem);
        }

        /// <summary>
        /// Builds usageByOwner on the first lookup after a clear. If the log has two records for
        /// owner A, the dictionary keeps the second. While the log is empty the cache stays empty
        /// and the check repeats on each call; unknown names return null.
        /// </summary>
        private IResourceUsageRecord FindUsageRecordByOwner(string ownerName)
        {
            if (usageByOwner.Count == 0 && model.ResourceUsageLog.Any())
            {
                foreach (IResourceUsageRecord record in model.ResourceUsageLog)
                {
                    usageByOwner[record.OwnerName] = record;
                }
            }

            IResourceUsageRecord found = null;
            if (usageByOwner.TryGetValue(ownerName, out found))
            {
                return found;
            }

            return null;
        }

        /// <summary>
        /// Same lazy pattern keyed by RiderName; TryGetValue leaves found null for unknown riders.
        /// </summary>
        private ITransporterUsageRecord FindTransporterRecordByRider(string riderName)
        {
            if (transporterByRider.Count == 0 && model.TransporterUsageLog.Any())
            {
                foreach (ITransporterUsageRecord record in model.TransporterUsageLog)
                {
                    transporterByRider[record.RiderName] = record;
                }
            }

            ITransporterUsageRecord found = null;
            transporterByRider.TryGetValue(riderName, out found);
            return found;
        }

        /// <summary>
        /// Records whose EndTime equals DateTime.MaxValue are skipped, so only records with a set
        /// end time can be returned. If every record has that value the cache stays empty and is
        /// scanned again on each call.
        /// </summary>
        private IConstraintRecord FindConstraintRecordByEntity(string entityName)
        {
            if (constraintByEntity.Count == 0 && model.ConstraintLog.Any())
            {
                foreach (IConstraintRecord record in model.ConstraintLog)
                {
                    if (record.EndTime != DateTime.MaxValue)
                    {
                        constraintByEntity[record.ConstrainedEntityName] = record;
                    }
                }
            }

            IConstraintRecord found = null;
            constraintByEntity.TryGetValue(entityName, out found);
            return found;
        }

        /// <summary>
        /// Looks an owner up by name; id is used only when a new owner is built. With create false
        /// it returns an existing owner or null. A new owner goes under a grouping row when the
        /// model has an active grouping expression and a record is found for the name, first in the
        /// usage log and then through fallbackLookup; otherwise it becomes a root row. Its cells,
        /// layers and sub rows are then set up.
        /// </summary>
        private ResourceTimeline GetOrCreateOwner(string id, string name, bool create = true, Func<string, IRuntimeLogRecord> fallbackLookup = null)
        {
            ResourceTimeline owner = null;
            if (!owners.TryGetValue(name, out owner) && create)
            {
                owner = new ResourceTimeline(id, name, model, renderer, this);
                owners.Add(name, owner);

                if (model.ActiveOwnerGanttGroupingExpression != null)
                {
                    IRuntimeLogRecord record = this.FindUsageRecordByOwner(name);
                    if (record == null && fallbackLookup != null)
                    {
                        record = fallbackLookup(name);
                    }

                    if (record != null)
                    {
                        // A null value leaves the owner ungrouped. Color values are named by their
                        // display string, and a blank name also leaves the owner ungrouped.
                        object groupValue = record.GetLogExpressionValue(model.ActiveOwnerGanttGroupingExpression);
                        if (groupValue != null)
                        {
                            string groupName = groupValue.ToString();

                            if (groupValue is Color)
                            {
                                groupName = Csv.ColorConverter.ToDisplayString((Color)groupValue);
                            }

                            if (!string.IsNullOrWhiteSpace(groupName))
                            {
                                // Owners with the same group value share this grouping row.
                                // Attaching the owner to it links the owner to that row.
                                GridRowNode groupRow = base.FindOrAddRow(groupName);
                                owner.ganttStyle = groupRow;
                                groupRow.attachedItems.Add(owner);

                                // Add it to the category grouping row
                                owner.riskLayer = renderer.AddSubRowTo(owner.ganttStyle.rowHandle, name, owner, false);
                            }
                        }
                    }
                }

                // Still null here means no grouping row was used, so the owner becomes a root row.
                if (owner.riskLayer == null)
                {
                    owner.riskLayer = renderer.AddRootRow(name, owner, false);
                }

                renderer.SetCellValue(owner.riskLayer, EntityColumn, name);
                // Gets the owner count after the add: the first owner shows 1 and the third shows
                // 3.
                renderer.SetCellValue(owner.riskLayer, CountColumn, owners.Count);

                owner.usageLayer = renderer.DefineLayerOn(owner.riskLayer, 3);
                // ApplyOwnerLayerVisibility toggles the primary and secondary layers together; the
                // usage layer defined above stays visible.
                owner.SetPrimaryLayer(renderer.DefineLayerOn(owner.riskLayer, 6));
                owner.SetSecondaryLayer(renderer.DefineLayerOn(owner.riskLayer, 5));

                this.ApplyOwnerLayerVisibility(owner);

                if (model.CanUseAdvancedLogs)
                {
                    // The Constraints sub row and its layer exist only with advanced logs.
                    // Visibility is applied at once, so a row created after the user hid
                    // constraints starts hidden.
                    owner.stateLayer = renderer.AddSubRowTo(owner.riskLayer, ConstraintsRowName, null, false);
                    owner.constraintLayer = renderer.DefineLayerOn(owner.stateLayer, 7);
                    this.ApplyOwnerConstraintRowVisibility(owner);
                }

                // Every owner gets the Tasks sub row. GetOrCreateTaskCollection either uses it as
                // a collection's own row or hangs further task rows under it.
                owner.transporterLayer = renderer.AddSubRowTo(owner.riskLayer, TasksRowName, null, false);
            }

            return owner;
        }

        /// <summary>
        /// Lookup only: never creates a row and returns null for unknown names.
        /// </summary>
        public ResourceTimeline GetOwner(string name)
        {
            return this.GetOrCreateOwner(null, name, false, null);
        }

        //Build the Entity rows in the gantt container
        private void AddOwnerUsage(IResourceUsageRecord usage, IEnumerable<TimeRange> ranges)
        {
            ResourceTimeline owner = this.GetOrCreateOwner(usage.OwnerId, usage.OwnerName, true, null);
            string childName = null;
            string expression = model.ActiveResourceUsageLogExpressionFor(OwnerRowNameKey);
            if (!string.IsNullOrWhiteSpace(expression))
            {
                childName = usage.GetLogExpressionValue(expression)?.ToString();
            }

            if (string.IsNullOrWhiteSpace(childName))
            {
                owner.AddUsage(usage, ranges, model.UseCachedRecords);
                return;
            }

            this.GetOrCreateChild(owner, childName).AddUsage(usage, ranges, model.UseCachedRecords);
        }

        /// <summary>
        /// Finds the child by name under the owner or creates it as a sub row of the owner row with
        /// its own usage layer, so records with the same child name share one row.
        /// </summary>
        private ChildTimeline GetOrCreateChild(ResourceTimeline owner, string name)
        {
            ChildTimeline child = owner.FindChildTimeline(name);

            if (child == null)
            {
                child = new ChildTimeline(name, model, renderer, owner);

                child.capacityLayer = renderer.AddSubRowTo(owner.riskLayer, name, child, true);

                child.usageLayer = renderer.DefineLayerOn(child.capacityLayer, 3);

                owner.AddChildTimeline(name, child);
            }

            return child;
        }

        //Build the Complete constraint logs
        private void AddOwnerConstraint(IConstraintRecord constraint)
        {
            // FindConstraintRecordByEntity is the fallback, so grouping can use a constraint
            // record when the entity has no usage record.
            ResourceTimeline owner = this.GetOrCreateOwner(constraint.ConstrainedEntityId, constraint.ConstrainedEntityName, true, this.FindConstraintRecordByEntity);
            string childName = null;
            string expression = model.ActiveResourceUsageLogExpressionFor(OwnerRowNameKey);
            if (!string.IsNullOrWhiteSpace(expression))
            {
                childName = constraint.GetLogExpressionValue(expression)?.ToString();
            }

            // With a child name, the constraint goes to the child's own Constraints row, created
            // on first need; when advanced logs are off, this path adds the constraint nowhere.
            // Without a child name it goes to the owner.
            if (!string.IsNullOrWhiteSpace(childName))
            {
                ChildTimeline child = this.GetOrCreateChild(owner, childName);
                if (child.capacityLayer != null && model.CanUseAdvancedLogs)
                {
                    if (child.transporterLayer == null)
                    {
                        child.transporterLayer = renderer.AddSubRowTo(child.capacityLayer, ConstraintsRowName, null, false);
                        child.constraintLayer = renderer.DefineLayerOn(child.transporterLayer, 7);
                    }

                    child.AddConstraint(constraint, model.UseCachedRecords);
                    this.ApplyChildConstraintRowVisibility(child);
                }
            }
            else
            {
                owner.AddConstraint(constraint, model.UseCachedRecords);
            }
        }

        //Build the Complete transportation logs
        private void AddOwnerTransporterUsage(ITransporterUsageRecord transport)
        {
            // The owner is keyed by rider name, with the rider lookup as grouping fallback. On the
            // child path the transport is added only when advanced logs are allowed.
            ResourceTimeline owner = this.GetOrCreateOwner(transport.RiderId, transport.RiderName, true, this.FindTransporterRecordByRider);
            string childName = null;
            string expression = model.ActiveResourceUsageLogExpressionFor(OwnerRowNameKey);
            if (!string.IsNullOrWhiteSpace(expression))
            {
                childName = transport.GetLogExpressionValue(expression)?.ToString();
            }

            if (!string.IsNullOrWhiteSpace(childName))
            {
                ChildTimeline child = this.GetOrCreateChild(owner, childName);
                if (child.capacityLayer != null && model.CanUseAdvancedLogs)
                {
                    child.AddTransporter(transport, model.UseCachedRecords);
                }
            }
            else
            {
                owner.AddTransporterUsage(transport, model.UseCachedRecords);
            }
        }

        /// <summary>
        /// Returns a child only when the owner row expression gives a non blank value for the task,
        /// creating owner and child if needed. Otherwise it returns null and creates nothing.
        /// </summary>
        private ChildTimeline FindChildForTask(ITaskRecord task)
        {
            string expression = model.ActiveResourceUsageLogExpressionFor(OwnerRowNameKey);
            if (!string.IsNullOrWhiteSpace(expression))
            {
                string childName = task.GetLogExpressionValue(expression)?.ToString();
                if (!string.IsNullOrWhiteSpace(childName))
                {
                    ResourceTimeline owner = this.GetOrCreateOwner(task.EntityId, task.EntityName, true, null);
                    if (owner != null)
                    {
                        return this.GetOrCreateChild(owner, childName);
                    }
                }
            }

            return null;
        }

        //Get or create the task container for a given task record
        private ItemCollection GetOrCreateTaskCollection(ITaskRecord task, bool clear)
        {
            string name = null;
            bool hasTaskRowExpression = false;
            // A missing expression and a blank value both give TasksRowName.
            string taskRowExpression = model.ActiveTaskLogExpressionFor(TaskRowNameKey);

            if (!string.IsNullOrWhiteSpace(taskRowExpression))
            {
                hasTaskRowExpression = true;
                string rowName = task.GetLogExpressionValue(taskRowExpression)?.ToString();
                if (!string.IsNullOrWhiteSpace(rowName))
                {
                    name = rowName;
                }
                else
                {
                    //Default category is the tasks row
                    name = TasksRowName;
                }
            }
            else
            {
                //Default category is the tasks row
                name = TasksRowName;
            }

            GridRowNode category = null;
            string categoryExpression = model.ActiveTaskLogExpressionFor(TaskCategoryNameKey);

            // Category rows come from FindOrAddRow and are shared across owners, so tasks of
            // different owners with the same category and row name end up in one collection.
            if (!string.IsNullOrWhiteSpace(categoryExpression))
            {
                string categoryName = task.GetLogExpressionValue(categoryExpression)?.ToString();
                if (!string.IsNullOrWhiteSpace(categoryName))
                {
                    category = base.FindOrAddRow(categoryName);
                }
            }

            ResourceTimeline owner = null;
            ChildTimeline child = null;
            if (category == null)
            {
                // Entity grouping applies only without a task row expression. With one, tasks stay
                // under the owner even when the owner row expression names a child.
                if (!hasTaskRowExpression)
                {
                    // Use entity grouping
                    child = this.FindChildForTask(task);
                    if (child != null)
                    {
                        //Find a category row matching the name
                        foreach (ItemCollection existing in child.disposables)
                        {
                            if (existing.GetName() == name)
                            {
                                return existing;
                            }
                        }
                    }
                }

                if (child == null)
                {
                    owner = this.GetOrCreateOwner(task.EntityId, task.EntityName, true, null);
                    //Find a category row matching the name
                    foreach (ItemCollection existing in owner.disposables)
                    {
                        if (existing.GetName() == name)
                        {
                            return existing;
                        }
                    }
                }
            }
            else
            {
                foreach (ItemCollection existing in category.attachedItems.OfType<ItemCollection>())
                {
                    if (existing.GetName() == name)
                    {
                        return existing;
                    }
                }
            }

            ItemCollection taskCollection = new ItemCollection(name, model, renderer);

            // SetAllVisibility passes true here, so each new collection gets ClearAll before its
            // rows are set.
            if (clear)
            {
                taskCollection.ClearAll();
            }

            // In the plain case, with no row expression, category or child, the collection uses
            // the owner's Tasks row as its own row. Otherwise it gets a sub row named after it
            // under the child row, else the category row, else the owner's Tasks row. Example: a
            // row expression yielding Drilling with no category adds a Drilling row under the
            // owner's Tasks row.
            if (!hasTaskRowExpression && category == null && child == null)
            {
                taskCollection.SetLayerSlotA(owner.transporterLayer);
            }
            else
            {
                object parentRow = child != null ? child.capacityLayer : null;
                if (parentRow == null)
                {
                    parentRow = category != null ? category.rowHandle : null;
                    if (parentRow == null)
                    {
                        parentRow = owner.transporterLayer;
                    }
                }

                taskCollection.SetLayerSlotA(renderer.AddSubRowTo(parentRow, name, null, false));
            }

            // The task layer is defined on the collection's own row, whichever of the cases above
            // supplied it.
            taskCollection.SetTaskLayer(renderer.DefineLayerOn(taskCollection.GetLayerSlotA(), 8));

            // The Resource Usage and Constraints sub rows exist only with advanced logs, and each
            // gets its visibility as soon as it is created.
            if (model.CanUseAdvancedLogs)
            {
                taskCollection.SetLayerSlotC(renderer.AddSubRowTo(taskCollection.GetLayerSlotA(), "Resource Usage", null, false));
                taskCollection.SetResourceLayer(renderer.DefineLayerOn(taskCollection.GetLayerSlotC(), 3));
                this.ApplyTaskSubRowVisibility(taskCollection);

                taskCollection.SetLayerSlotE(renderer.AddSubRowTo(taskCollection.GetLayerSlotA(), ConstraintsRowName, null, false));
                taskCollection.SetConstraintLayer(renderer.DefineLayerOn(taskCollection.GetLayerSlotE(), 7));
                this.ApplyTaskLayerVisibility(taskCollection);
            }

            // Exactly one of owner, child and category is set here: a category leaves both others
            // null, a found child leaves owner null, and otherwise the owner was fetched.
            // Registering in that one place lets the searches above find the collection again.
            if (owner != null)
            {
                owner.disposables.Add(taskCollection);
            }

            if (child != null)
            {
                child.disposables.Add(taskCollection);
            }

            if (category != null)
            {
                category.attachedItems.Add(taskCollection);
            }

            // Visibility of the collection's own row is applied last, after its sub rows exist.
            this.ApplyTaskRowVisibility(taskCollection);

            return taskCollection;
        }

        /// <summary>
        /// Forces the information in the gantt to be reloaded.
        /// </summary>
        /// <param name="force">If true, this will force the gantt to update the information, even if the results versions have not changed.</param>
        public void IsEnabled(bool force = false)
        {
            // EnsureSomethingIsVisible runs only after every load step has been enumerated, so it
            // is skipped if enumeration stops early.
            IEnumerable<int> LoadSteps(bool reload)
            {
                foreach (int step in SetAllVisibility(reload))
                {
                    yield return step;
                }

                renderer.EnsureSomethingIsVisible();
            }

            // Each call of the lambda creates a fresh step sequence that captures force.
            renderer.DoIterativeLoadOperation(() => LoadSteps(force));
        }

        /// <summary>
        /// Clears the Gantt view when all logs are empty
        /// </summary>
        public void ClearIfEmpty()
        {
            // Bumping loadVersion before the reset makes any load still in progress report -1 for
            // its remaining steps.
            if (this.AllLogsEmpty())
            {
                loadVersion++;
                this.ResetRows();
                renderer.NotifyGanttCleared();
            }
        }

        private bool AllLogsEmpty()
        {
            // True only when all six logs are empty; the task state log and the target results are
            // not checked.
            return !model.ConstraintLog.Any() &&
            !model.TaskLog.Any() &&
            !model.TransporterUsageLog.Any() &&
            !model.ResourceStateLog.Any() &&
            !model.ResourceCapacityLog.Any() &&
            !model.ResourceUsageLog.Any();
        }

        //Clears the cached values on these objects, completing the removal of all cached variables
        private void ResetRows()
        {
            // Renderer rows go first, then the owners are disposed and forgotten along with the
            // task collections and the base timeline state.
            renderer.RemoveAllRows();

            foreach (KeyValuePair<string, ResourceTimeline> kv in owners)
            {
                kv.Value.Dispose();
            }

            owners.Clear();

            taskCollections.Clear();

            taskLayers.Clear();

            base.ClearTimeline(renderer);

            this.UpdateExpressionCells();
            // RemoveColumn is called at index FirstUsageColumn once per recorded usage column;
            // with usage columns at 4 and 5 it is called at 4 twice.
            for (var i = 0; i < usageColumns.Count; i++)
            {
                renderer.RemoveColumn(this.FirstUsageColumn());
            }

            usageColumns.Clear();

            // With the versions at -1, the next SetAllVisibility call loads even without force.
            interactiveVersion = -1;
            planVersion = -1;
            riskVersion = -1;
        }

        /// <summary>
        /// Passes the step number through while this load is still the latest. Example: a load that
        /// captured 7 yields -1 for its later steps once ClearIfEmpty has moved loadVersion to 8.
        /// </summary>
        private int CheckVersion(int version, int step)
        {
            if (version == loadVersion)
            {
                return step;
            }

            return -1;
        }

        private static Func<ITaskStateRecord, bool> TaskStateFilter
        {
            get { return taskStateFilter; }
        }

        // Propagates Data from Records into the visual containers
        public IEnumerable<int> SetAllVisibility(bool force = false)
        {
            // Skips everything when all three results versions match the last completed load,
            // unless force is set.
            if (model.InteractiveResultsVersion == interactiveVersion
                && model.PlanResultsVersion == planVersion
                && model.RiskResultsVersion == riskVersion
                && !force)
            {
                yield break;
            }

            DateTime loadStart = DateTime.Now;

            // The Find methods fill lazily from the current logs, so records from the previous
            // results must not stay in them.
            usageByOwner.Clear();
            transporterByRider.Clear();
            constraintByEntity.Clear();

            int step = 0;

            // Save this because we asynchronously process the logs below
            // Allows us to abort out of the operation early if we got replaced by something more recent.
            int currentVersion = ++loadVersion;

            // Using blocks dispose innermost first, so the object built around Sort and EndUpdate
            // is disposed before the reload waiter and the timing object. They are also disposed
            // when the caller stops enumerating early, because disposing an iterator runs its
            // pending using blocks.
            using (new UpdateLock(() => Trace.WriteLine($"Owner gantt generation took: {DateTime.Now - loadStart}")).b())
            using (model.CreateReloadWaiter())
            using (new UpdateLock(() =>
            {
                renderer.Sort(EntityColumn);
                renderer.EndUpdate();
            }).b())
            {
                // Paired with the EndUpdate in the innermost using lambda.
                renderer.BeginUpdate();
                ResetRows();
                yield return CheckVersion(currentVersion, ++step);

                var resourceUsageLookup = new Dictionary<string, IResourceUsageRecord>();
                var transportUsageLookup = new Dictionary<string, ITransporterUsageRecord>();

                //Create the new list of tasks
                foreach (ITaskRecord taskRecord in model.TaskLog)
                {
                    // A task with ShowEntityInGantt false gets no collection, so its usage and
                    // constraint records find nothing in taskLayers and appear only on owner or
                    // child rows.
                    if (!taskRecord.ShowEntityInGantt)
                    {
                        continue;
                    }

                    ItemCollection newTask = GetOrCreateTaskCollection(taskRecord, true);
                    newTask.AddTaskItem(taskRecord, model.UseCachedRecords);
                    taskCollections.Add(newTask);
                    // Registered by TaskId so the usage and constraint loops below can find this
                    // collection.
                    taskLayers.SetAt(taskRecord.TaskId, newTask);
                    yield return CheckVersion(currentVersion, ++step);
                }

                DateTime resourceUsageFetchStart = DateTime.Now;
                // Built once per load from the task state log, keeping only suspended and
                // constrained states.
                var stateIndex = new TaskStateIndex(model.TaskStateLog, TaskStateFilter);

                foreach (IResourceUsageRecord usageRecord in model.ResourceUsageLog)
                {
                    if (!usageRecord.ShowOwnerInGantt)
                    {
                        continue;
                    }

                    var ownerEntries = new List<TimeRange>();
                    // The ranges of the task states the index reports for this usage record go to
                    // the owner or child row together with the usage.
                    stateIndex.ForEachOverlapping(usageRecord, state => ownerEntries.Add(new TimeRange(state.StartTime, state.EndTime)));
                    AddOwnerUsage(usageRecord, ownerEntries);
                    // Keyed by OwnerId; a later record for the same owner replaces an earlier one.
                    // One record per owner is enough here, because this dictionary only maps
                    // owners to target results.
                    resourceUsageLookup[usageRecord.OwnerId] = usageRecord;

                    // The same usage also goes into its task's Resource Usage layer when the task
                    // has a collection.
                    ItemCollection taskToAttachTo = taskLayers.GetAt(usageRecord.TaskId);
                    if (taskToAttachTo != null)
                    {
                        taskToAttachTo.AddResourceItem(usageRecord, model.UseCachedRecords);
                    }

                    yield return CheckVersion(currentVersion, ++step);
                }

                Trace.WriteLine($"Owner Gantt Resource Usage Log load time: {DateTime.Now - resourceUsageFetchStart}");
                Trace.WriteLine($"Owner Gantt Task state log window stats: {stateIndex.GetCallCount()}, {stateIndex.GetAddCount()}, {stateIndex.GetRemoveCount()}");

                foreach (ITransporterUsageRecord transportUsageRecord in model.TransporterUsageLog)
                {
                    if (!transportUsageRecord.ShowRiderInGantt)
                    {
                        continue;
                    }

                    AddOwnerTransporterUsage(transportUsageRecord);

                    // Keyed by RiderId, one record per rider, for matching transporter target
                    // results below.
                    transportUsageLookup[transportUsageRecord.RiderId] = transportUsageRecord;

                    yield return CheckVersion(currentVersion, ++step);
                }

                foreach (IConstraintRecord constraintRecord in model.ConstraintLog)
                {
                    if (!constraintRecord.ShowEntityInGantt)
                    {
                        continue;
                    }

                    AddOwnerConstraint(constraintRecord);

                    ItemCollection taskToAttachTo = taskLayers.GetAt(constraintRecord.TaskId);
                    if (taskToAttachTo != null)
                    {
                        // Constraints also go into their task's Constraints layer, in
                        // GanttRangeMode.On.
                        taskToAttachTo.AddConstraintItem(constraintRecord, GanttRangeMode.On, model.UseCachedRecords);
                    }

                    yield return CheckVersion(currentVersion, ++step);
                }

                // Owner rows exist now, so expression cells can be filled. Step numbering
                // continues from the current count, with one step per owner.
                foreach (int expressionStep in FillExpressionColumns(step))
                {
                    step = expressionStep;
                    yield return CheckVersion(currentVersion, step);
                }

                var targetsByOwner = new Dictionary<ResourceTimeline, IResultTarget[]>();

                // Targets are grouped by their Owner value and matched against OwnerId, so only
                // targets whose Owner equals an owner id apply.
                Dictionary<string, IResultTarget[]> usageTargets = model.ResourceUsageLogTargetResults
                    .GroupBy(target => target.Owner)
                    .ToDictionary(group => group.Key, group => group.ToArray());
                yield return CheckVersion(currentVersion, ++step);

                foreach (var kv in resourceUsageLookup)
                {
                    IResourceUsageRecord usageRecord = kv.Value;
                    IResultTarget[] resourceUsageTargets;
                    if (usageTargets.TryGetValue(usageRecord.OwnerId, out resourceUsageTargets))
                    {
                        // The owner already exists under this name from AddOwnerUsage, so this
                        // lookup returns it rather than creating one.
                        targetsByOwner[GetOrCreateOwner(usageRecord.OwnerId, usageRecord.OwnerName, true, null)] = resourceUsageTargets;
                    }
                }

                Dictionary<string, IResultTarget[]> transportTargets = model.TransporterUsageLogTargetResults
                    .GroupBy(target => target.Owner)
                    .ToDictionary(group => group.Key, group => group.ToArray());
                yield return CheckVersion(currentVersion, ++step);

                foreach (var kv in transportUsageLookup)
                {
                    ITransporterUsageRecord transportRecord = kv.Value;
                    IResultTarget[] transportUsageTargets;
                    if (transportTargets.TryGetValue(transportRecord.RiderId, out transportUsageTargets))
                    {
                        // The same owner name gives the same timeline key, so when an owner has
                        // both usage and transporter targets, the transporter array replaces the
                        // usage array.
                        targetsByOwner[GetOrCreateOwner(transportRecord.RiderId, transportRecord.RiderName, true, null)] = transportUsageTargets;
                    }
                }

                foreach (var kv in targetsByOwner)
                {
                    kv.Key.SetGoals(kv.Value);
                }

                yield return CheckVersion(currentVersion, ++step);

                // Row refresh and options run after goals, so they see the fully built owner rows.
                this.RefreshTimelineRows(renderer);
                yield return CheckVersion(currentVersion, ++step);

                this.ApplyGanttOptions();
                yield return CheckVersion(currentVersion, ++step);

                // Recorded only after every step has run.
                this.interactiveVersion = model.InteractiveResultsVersion;
                this.planVersion = model.PlanResultsVersion;
                this.riskVersion = model.RiskResultsVersion;
            }
        }

        /// <summary>
        /// Pushes all current visibility settings to existing rows inside one BeginUpdate and
        /// EndUpdate pair, without reloading data. The finally block runs EndUpdate even when an
        /// update throws.
        /// </summary>
        public void RefreshAll()
        {
            try
            {
                renderer?.BeginUpdate();
                this.UpdateAllOwnerRows();
                this.UpdateTaskRowVisibilities();
                this.ApplyGanttOptions();
                this.UpdateOwnerLayerVisibilities();
                this.UpdateTaskSubRowVisibilities();
                this.UpdateTaskLayerVisibilities();
            }
            finally
            {
                renderer?.EndUpdate();
            }
        }

        /// <summary>
        /// When index comes back negative, the expression is appended at the end and its column
        /// defined with width 50. Otherwise index is used as returned, and the column is defined
        /// again with width -1. All owner expression cells are refilled afterwards.
        /// </summary>
        public void AddExpressionColumn(IResultExpression expression)
        {
            int width = -1;
            int index = SequenceHelper.A(expressions, existing => existing.Key == expression.Key);

            if (index < 0)
            {
                index = expressions.Count;
                expressions.Add(expression);
                width = 50;
            }

            IComparer comparer = Comparer<object>.Default;
            // The comparer follows the data format so the column sorts by value, not by text;
            // Color and unknown formats keep the object comparer.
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
                case ExpressionDataFormat.Color:
                    break;
            }

            // A non default UnitType adds the unit name in brackets, so an expression named Cost
            // shows Cost followed by its unit. When model is null, 0 is passed as the display
            // unit.
            string header = expression.Name;
            if (expression.UnitType != default(DorvetecUnitType))
            {
                header = expression.Name + " (" + UnitConverter.GetUnitName(expression.UnitType, model?.GetDisplayUnitsForType(expression.UnitType) ?? 0) + ")";
            }

            // The third expression, at index 2, goes to column 4.
            renderer.DefineColumn(FirstExpressionColumn + index, header, width, comparer);

            this.UpdateExpressionCells();
        }

        /// <summary>
        /// Unknown keys are ignored. The column is removed at the expression's current index, then
        /// every expression with that key leaves the list, so later expressions move down by one
        /// index.
        /// </summary>
        public void RemoveExpressionColumn(IResultExpression expression)
        {
            if (!expressions.Any(existing => existing.Key == expression.Key))
            {
                return;
            }

            int index = SequenceHelper.A(expressions, existing => existing.Key == expression.Key);

            if (index < 0)
            {
                return;
            }

            renderer.RemoveColumn(FirstExpressionColumn + index);

            expressions.RemoveAll(existing => existing.Key == expression.Key);
        }

        /// <summary>
        /// Runs FillExpressionColumns to the end at once and ignores the step numbers.
        /// </summary>
        private void UpdateExpressionCells()
        {
            foreach (int step in this.FillExpressionColumns(0))
            {
            }
        }

        /// <summary>
        /// For each owner, reads every expression's value from the owner's usage record, found by
        /// resource name, and writes it to that expression's column. It yields once per owner with
        /// a counter starting after startRow: with startRow 10 and three owners it yields 11, 12
        /// and 13. An owner without a usage record gets null in every expression cell.
        /// </summary>
        private IEnumerable<int> FillExpressionColumns(int startRow)
        {
            int row = startRow;
            foreach (ResourceTimeline owner in owners.Values)
            {
                IResourceUsageRecord usageRecord = this.FindUsageRecordByOwner(owner.GetResourceName());

                for (int index = 0; index < expressions.Count; index++)
                {
                    object value = usageRecord?.GetLogExpressionValue(expressions[index].Name);
                    var unitType = expressions[index].UnitType;
                    // Only int and double values are converted from base to display units, and an
                    // int is converted through double, so its cell then holds a double. Other
                    // value types pass through unchanged.
                    if (expressions[index].UnitType != default(DorvetecUnitType))
                    {
                        if (value is int intValue)
                        {
                            value = UnitConverter.ConvertFromBase(unitType, model?.GetDisplayUnitsForType(unitType) ?? 0, null, (double)intValue);
                        }
                        else if (value is double doubleValue)
                        {
                            value = UnitConverter.ConvertFromBase(unitType, model?.GetDisplayUnitsForType(unitType) ?? 0, null, doubleValue);
                        }
                    }

                    // Colors become their display string, the same text used for grouping row
                    // names.
                    if (value is Color)
                    {
                        value = Csv.ColorConverter.ToDisplayString((Color)value);
                    }

                    renderer.SetCellValue(owner.riskLayer, FirstExpressionColumn + index, value);
                }

                yield return ++row;
            }
        }

        /// <summary>
        /// Returns the log record behind a usage, transporter, constraint or task item, checked in
        /// that order. A later match with a non null record replaces an earlier one; other items
        /// give null.
        /// </summary>
        public object BorderColorFor(object item)
        {
            object record = null;

            UsageItem usageItem = item as UsageItem;
            if (usageItem != null)
            {
                IResourceUsageRecord usageRecord = usageItem.GetUserReference();
                if (usageRecord != null)
                {
                    record = usageRecord;
                }
            }

            TransporterUsageItem transporterItem = item as TransporterUsageItem;
            if (transporterItem != null)
            {
                ITransporterUsageRecord transporterRecord = transporterItem.GetRecord();
                if (transporterRecord != null)
                {
                    record = transporterRecord;
                }
            }

            ConstraintItem constraintItem = item as ConstraintItem;
            if (constraintItem != null)
            {
                IConstraintRecord constraintRecord = constraintItem.GetRecord();
                if (constraintRecord != null)
                {
                    record = constraintRecord;
                }
            }

            TaskItem taskItem = item as TaskItem;
            if (taskItem != null)
            {
                ITaskRecord taskRecord = taskItem.GetRecord();
                if (taskRecord != null)
                {
                    record = taskRecord;
                }
            }

            return record;
        }

        /// <summary>
        /// Maps a log record to the grid item that shows it and returns the first item found. Usage
        /// records are looked up on task rows, then owner and child rows; transporters on owner
        /// rows; constraints on task or owner rows; tasks in taskLayers. Anything not found falls
        /// back to the base.
        /// </summary>
        public override object GetUserReferenceForObject(object record, ScheduleItemBase item)
        {
            if (record is IResourceUsageRecord usageRecord)
            {
                // The task's Resource Usage item is tried first only when item is a UsageItem and
                // its GetRecord returns true. Otherwise, or when the task search finds nothing,
                // the owner row and then each child row are searched.
                if ((item is UsageItem usageItem) && usageItem.GetRecord())
                {
                    ItemCollection task = this.taskLayers.GetAt(usageRecord.TaskId);

                    if (task != null)
                    {
                        object result = task.FindResourceItem(usageRecord);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }

                {
                    // create is false, so these lookups never add rows.
                    ResourceTimeline owner = this.GetOrCreateOwner(usageRecord.OwnerId, usageRecord.OwnerName, false, null);

                    if (owner != null)
                    {
                        object result = owner.FindUsage(usageRecord);

                        if (result != null)
                        {
                            return result;
                        }

                        foreach (ChildTimeline child in owner.childTimelines)
                        {
                            result = child.FindUsage(usageRecord);
                            if (result != null)
                            {
                                return result;
                            }
                        }
                    }
                }
            }

            if (record is ITransporterUsageRecord transporterRecord)
            {
                // Transporter items are searched only on owner rows, not on child rows.
                ResourceTimeline owner = this.GetOrCreateOwner(transporterRecord.RiderId, transporterRecord.RiderName, false, this.FindTransporterRecordByRider);

                if (owner != null)
                {
                    object result = owner.FindTransporterUsage(transporterRecord);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            if (record is IConstraintRecord constraintRecord)
            {
                // Constraint items in location mode are searched only in their task collection,
                // and all others only on the owner row; neither branch falls back to the other.
                if ((item is ConstraintItem constraintItem) && constraintItem.isLocationMode)
                {
                    ItemCollection task = this.taskLayers.GetAt(constraintRecord.TaskId);

                    if (task != null)
                    {
                        object result = task.FindConstraintItem(constraintRecord);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
                else
                {
                    ResourceTimeline owner = this.GetOrCreateOwner(constraintRecord.ConstrainedEntityId, constraintRecord.ConstrainedEntityName, false, this.FindConstraintRecordByEntity);

                    if (owner != null)
                    {
                        object result = owner.FindConstraint(constraintRecord);

                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            if (record is ITaskRecord taskRecord)
            {
                // The null-conditional call covers tasks that got no collection.
                TaskItem taskItem = this.taskLayers.GetAt(taskRecord.TaskId)?.FindTaskItem(taskRecord);

                if (taskItem != null)
                {
                    return taskItem;
                }
            }

            return base.GetUserReferenceForObject(record, item);
        }

        private void ApplyOwnerConstraintRowVisibility(ResourceTimeline owner)
        {
            // OwnerConstraintsVisible is false whenever advanced logs are off, so these rows are
            // then hidden.
            renderer.SetRowVisibility(owner.stateLayer, this.OwnerConstraintsVisible());
        }

        private void ApplyChildConstraintRowVisibility(ChildTimeline child)
        {
            // A child's transporterLayer field holds its Constraints row, created in
            // AddOwnerConstraint.
            renderer.SetRowVisibility(child.transporterLayer, this.OwnerConstraintsVisible());
        }

        /// <summary>
        /// Reapplies constraint row visibility to every owner and to each of its child rows.
        /// </summary>
        public void UpdateAllOwnerRows()
        {
            foreach (ResourceTimeline owner in owners.Values)
            {
                this.ApplyOwnerConstraintRowVisibility(owner);
                foreach (ChildTimeline child in owner.childTimelines)
                {
                    this.ApplyChildConstraintRowVisibility(child);
                }
            }
        }

        private void ApplyTaskRowVisibility(ItemCollection taskCollection)
        {
            // Slot A is the collection's own row, which in the plain case is the owner's Tasks row
            // itself, so hiding task rows hides that row.
            renderer.SetRowVisibility(taskCollection.GetLayerSlotA(), this.TaskRowsVisible());
        }

        public void UpdateTaskRowVisibilities()
        {
            foreach (ItemCollection taskCollection in taskCollections)
            {
                this.ApplyTaskRowVisibility(taskCollection);
            }
        }

        private void ApplyTaskSubRowVisibility(ItemCollection taskCollection)
        {
            // Slot C is the collection's Resource Usage sub row, created only with advanced logs.
            renderer.SetRowVisibility(taskCollection.GetLayerSlotC(), this.TaskSubRowsVisible());
        }

        public void UpdateTaskSubRowVisibilities()
        {
            foreach (ItemCollection taskCollection in taskCollections)
            {
                this.ApplyTaskSubRowVisibility(taskCollection);
            }
        }

        private void ApplyTaskLayerVisibility(ItemCollection taskCollection)
        {
            // Slot E is the collection's Constraints sub row, controlled by TaskLayersVisible.
            renderer.SetRowVisibility(taskCollection.GetLayerSlotE(), this.TaskLayersVisible());
        }

        public void UpdateTaskLayerVisibilities()
        {
            foreach (ItemCollection taskCollection in taskCollections)
            {
                this.ApplyTaskLayerVisibility(taskCollection);
            }
        }

        public void ApplyGanttOptions()
        {
            // Calls the base overload that takes a bool, not this class's load iterator, passing
            // the combined options flag.
            base.SetAllVisibility(this.GanttOptionsEnabled());
        }

        private void RefreshTimelineRows(IGanttControl control)
        {
            base.RefreshRows(control);
        }

        private void ApplyOwnerLayerVisibility(ResourceTimeline owner)
        {
            // Both layers follow one flag; the owner's usage layer is left as it is.
            renderer.SetLayerVisibility(owner.GetPrimaryLayer(), this.OwnerLayerVisible());
            renderer.SetLayerVisibility(owner.GetSecondaryLayer(), this.OwnerLayerVisible());
        }

        public void UpdateOwnerLayerVisibilities()
        {
            foreach (ResourceTimeline owner in owners.Values)
            {
                this.ApplyOwnerLayerVisibility(owner);
            }
        }

        /// <summary>
        /// Creates a column the first time a TargetFullPathName is seen. With two expressions and
        /// no usage columns yet, the first target gets column 4 and the next 5. The header prefers
        /// the display name, and the value is wrapped in UsagePercent so the column sorts by number
        /// but shows percent text.
        /// </summary>
        internal void SetUsageCell(object row, IResultTarget target, double percent, Color color)
        {
            int column;
            if (!usageColumns.TryGetValue(target.TargetFullPathName, out column))
            {
                //Add a new column to the grid
                column = this.FirstUsageColumn() + usageColumns.Count;

                string header = target.TargetDisplayName ?? target.TargetName;
                renderer.DefineColumn(column, header, 100, Comparer<UsagePercent>.Default);
                usageColumns[target.TargetFullPathName] = column;
            }

            renderer.SetCellValue(row, column, new UsagePercent(percent));
            renderer.SetCellColor(row, column, color);
        }

        public void RefreshOwnerCharts()
        {
            foreach (KeyValuePair<string, ResourceTimeline> kv in owners)
            {
                // Refreshes layers through each owner; child rows are not visited here.
                kv.Value.RefreshLayers();
            }
        }

        public bool OwnerConstraintsVisible()
        {
            // Like most getters here, this requires advanced logs as well as the stored setting.
            return ownerConstraintsVisible && model.CanUseAdvancedLogs;
        }

        public void SetOwnerConstraintsVisible(bool visible)
        {
            // Only stores the setting; UpdateAllOwnerRows or RefreshAll applies it to existing
            // rows.
            ownerConstraintsVisible = visible;
        }

        public bool TaskRowsVisible()
        {
            // Uses OR rather than AND, so without advanced logs task rows stay shown whatever the
            // setting is.
            return taskRowsVisible || !model.CanUseAdvancedLogs;
        }

        public void SetTaskRowsVisible(bool visible)
        {
            taskRowsVisible = visible;
        }

        public bool GanttOptionsEnabled()
        {
            return ganttOptionsEnabled && model.CanUseAdvancedLogs;
        }

        public void SetGanttOptionsEnabled(bool enabled)
        {
            ganttOptionsEnabled = enabled;
        }

        public bool OwnerLayerVisible()
        {
            return ownerLayerVisible && model.CanUseAdvancedLogs;
        }

        public void SetOwnerLayerVisible(bool visible)
        {
            ownerLayerVisible = visible;
        }

        public bool TaskSubRowsVisible()
        {
            return taskSubRowsVisible && model.CanUseAdvancedLogs;
        }

        public void SetTaskSubRowsVisible(bool visible)
        {
            taskSubRowsVisible = visible;
        }

        public bool TaskLayersVisible()
        {
            return taskLayersVisible && model.CanUseAdvancedLogs;
        }

        public void SetTaskLayersVisible(bool visible)
        {
            taskLayersVisible = visible;
        }

        /// <summary>
        /// Holds a fraction. The p format multiplies by 100, so 0.25 shows as 25.00 with the
        /// culture's percent sign, while CompareTo orders by the raw double.
        /// </summary>
        private class UsagePercent : IComparable<UsagePercent>
        {
            private readonly double value;

            internal UsagePercent(double value) { this.value = value; }
            public override string ToString() { return value.ToString("p"); }
            public int CompareTo(UsagePercent other) { return value.CompareTo(other.value); }
        }
    }
}
