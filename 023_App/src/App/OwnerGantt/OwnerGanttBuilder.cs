/*
 * Builds an owner-centred Gantt chart from the model's task, resource usage, transporter usage and
 * constraint logs, and keeps its columns, rows and row visibility in step with the model.
 * SetVisibility is the loader: it clears the chart, then walks each log in a fixed order, creating
 * one ResourceSchedule row per owner name, optional ResourceSummary subrows and grouping nodes,
 * and EntityTimeline rows for tasks, before filling usage cells and utilization target columns.
 * The loader is an iterator that yields progress numbers so a caller can drive it step by step,
 * while AttachGanttControl and RefreshUsageCells drain their sequences at once. Lookup caches,
 * result versions and a load generation counter are shared between the loader and the lookup,
 * column and visibility methods.
 */
using GanttRowTree = App.Interop.IGanttControl;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Helpers;
using App.Tables.Columns;
using GalteZa;
using Annotations;
using System.Collections;
using Dorvetec.DorvetecEnums;
using GanttHost = App.Interop.IModelResults;
using ITargetRiskRecord = App.Interop.IResultTarget;
using UnitConverter = Csv.UnitConverter;

namespace App.OwnerGantt
{
    /// <summary>
    /// Holds the state for one attached GanttControl; most members use ganttControl directly, so
    /// they need a control to have been attached first.
    /// </summary>
    internal class OwnerGanttBuilder : TimelineBase
    {
        /// <summary>
        /// Keys passed to the model's Active...LogExpressionFor lookups: the owner row key selects
        /// the expression whose value splits an owner into summary subrows, the task row key names
        /// task timelines, and the category key groups timelines under shared nodes.
        /// </summary>
        public const string OwnerGanttOwnerRowName = "OwnerGanttOwnerRowName";
        public const string OwnerGanttTaskRowName = "OwnerGanttTaskRowName";
        public const string OwnerGanttTaskCategoryName = "OwnerGanttTaskCategoryName";
        private const string TasksRowName = "Tasks";
        private const string ConstraintsRowName = "Constraints";

        private GanttControl ganttControl;

        /// <summary>
        /// Owner rows are keyed by owner name, not id, so records with different ids but the same
        /// name share one row.
        /// </summary>
        private readonly Dictionary<string, ResourceSchedule> schedules = new Dictionary<string, ResourceSchedule>();
        /// <summary>
        /// Maps a target's full path name to the column index given to it on first use by
        /// SetUtilizationCell.
        /// </summary>
        private readonly Dictionary<string, int> targetColumns = new Dictionary<string, int>();
        private readonly HashSet<EntityTimeline> timelines = new HashSet<EntityTimeline>();
        /// <summary>
        /// Finds the timeline that received a task, by TaskId, so later usage and constraint
        /// records for that task land on the same timeline.
        /// </summary>
        private readonly ItemIndex timelinesByTask = new ItemIndex();
        /// <summary>
        /// Lazy caches filled on first lookup by the Find...Record methods and emptied at the start
        /// of each load, so they reflect the current logs.
        /// </summary>
        private readonly Dictionary<string, IResourceUsageRecord> resourceUsageByOwner = new Dictionary<string, IResourceUsageRecord>();
        private readonly Dictionary<string, ITransporterUsageRecord> transporterUsageByRider = new Dictionary<string, ITransporterUsageRecord>();
        private readonly Dictionary<string, IConstraintRecord> constraintsByEntity = new Dictionary<string, IConstraintRecord>();
        /// <summary>
        /// Model result versions seen at the end of the last completed load; they are set to -1
        /// whenever the chart is cleared.
        /// </summary>
        private int interactiveResultsVersion = -1;
        private int planResultsVersion = -1;
        private int riskResultsVersion = -1;
        /// <summary>
        /// Bumped at each load start and by ClearIfEmpty; a running load compares its own copy
        /// against it to know whether it has been superseded.
        /// </summary>
        private int loadGeneration;
        /// <summary>
        /// Usage expressions in column order; the expression at position p owns column 2 + p.
        /// </summary>
        private List<ILogExpressionInfo> usageExpressions = new List<ILogExpressionInfo>();

        /// <summary>
        /// Display toggles; the setters only store the flag, and the matching Apply method must be
        /// called to update the chart.
        /// </summary>
        private bool taskRowsShown = true;
        private bool ownerConstraintRowsShown = true;
        private bool ownerLayersShown = true;
        private bool resourceBarsShown = true;
        private bool taskConstraintLayersShown = true;
        private bool taskSubRowsShown = true;

        public OwnerGanttBuilder(GanttHost k) : base(k)
        {
        }

        /// <summary>
        /// Target columns follow the entity, count and usage columns; with three usage expressions
        /// the first target column is 5.
        /// </summary>
        private int FirstTargetColumn()
        {
            return 2 + this.usageExpressions.Count;
        }

        /// <summary>
        /// Fixed column positions matching the literal indexes used below: entity name, owner
        /// sequence number, then the first usage expression.
        /// </summary>
        private const int EntityColumn = 0;
        private const int CountColumn = 1;
        private const int FirstUsageColumn = 2;


        /// <summary>
        /// Returns the attached control, or null before attachment.
        /// </summary>
        public GanttControl GetFreezeTime()
        {
            return ganttControl;
        }

        /// <summary>
        /// Drains AttachGanttSteps in one go, so the whole load runs synchronously on this call.
        /// </summary>
        public void AttachGanttControl(GanttControl k, Action l, Action m)
        {
            foreach (var n in AttachGanttSteps(k, l, m))
            {
            }
        }

        /// <summary>
        /// The body has no yield, so the detach, attach and column setup run as soon as this is
        /// called; only the load returned by SetVisibility(true) waits until the caller enumerates
        /// it. The detach callback runs only when a control was already attached, and the attach
        /// callback only when the new control is not null. Passing null leaves the builder detached
        /// and returns an empty sequence.
        /// </summary>
        public IEnumerable<int> AttachGanttSteps(GanttControl k, Action detachAction, Action attachAction)
        {
            if (ganttControl != null && detachAction != null)
                detachAction();

            SetChart(k);
            ganttControl = k;

            if (ganttControl != null)
            {
                if (attachAction != null)
                    attachAction();

                // Columns 0 and 1 hold the owner name and its sequence number; usage expression
                // columns are appended after them in model order.
                ganttControl.DefineColumn(0, "Entity", 150, Comparer<string>.Default);
                ganttControl.DefineColumn(1, "#", 50, Comparer<int>.Default);
                foreach (var l in Model.get_UsageLogExpressionsOwner())
                    this.AddUsageColumn(l);
                return SetVisibility(true);
            }

            return Enumerable.Empty<int>();
        }

        /// <summary>
        /// Both overloads hand the records and a selector to the base class's UpdateItemVisibility,
        /// over owner rows here and over task timelines in the second overload.
        /// </summary>
        public void ApplyOwnerRecords<TRecord, TProxy>(IEnumerable<TRecord> k, Func<ResourceSchedule, IEnumerable<IEnumerable<TProxy>>> l, Func<TProxy, TRecord> m) where TProxy : ModelItem
        {
            this.UpdateItemVisibility<TRecord, TProxy, ResourceSchedule>(k, schedules.Values, l, m);
        }

        public void ApplyOwnerRecords<TRecord, TProxy>(IEnumerable<TRecord> k, Func<EntityTimeline, IEnumerable<IEnumerable<TProxy>>> l, Func<TProxy, TRecord> m) where TProxy : ModelItem
        {
            this.UpdateItemVisibility<TRecord, TProxy, EntityTimeline>(k, timelines, l, m);
        }

        /// <summary>
        /// On the first call after the cache is emptied, indexes the whole resource usage log by
        /// owner name; when several records share a name the last one wins. An empty log leaves the
        /// cache empty, so the log is checked again on every call and null is returned.
        /// </summary>
        private IResourceUsageRecord FindResourceUsageRecord(string k)
        {
            if (resourceUsageByOwner.Count == 0 && Model.get_ResourceUsageLog().Any())
                foreach (var l in Model.get_ResourceUsageLog())
                    resourceUsageByOwner[l.OwnerName] = l;
            IResourceUsageRecord m = null;
            if (resourceUsageByOwner.TryGetValue(k, out m))
                return m;
            return null;
        }

        /// <summary>
        /// Same lazy index as FindResourceUsageRecord, keyed by rider name over the transporter
        /// usage log; returns null for unknown names.
        /// </summary>
        private ITransporterUsageRecord FindTransporterUsageRecord(string k)
        {
            if (transporterUsageByRider.Count == 0 && Model.get_TransporterUsageLog().Any())
                foreach (var l in Model.get_TransporterUsageLog())
                    transporterUsageByRider[l.RiderName] = l;
            transporterUsageByRider.TryGetValue(k, out var l1);
            return l1;
        }

        private IConstraintRecord FindConstraintRecord(string k)
        {
            // Records whose end time is DateTime.MaxValue are left out of the index, so an entity
            // whose only constraints have that end time is not found.
            if (constraintsByEntity.Count == 0 && Model.get_ConstraintLog().Any())
                foreach (var l in Model.get_ConstraintLog())
                    if (l.EndTime != DateTime.MaxValue)
                        constraintsByEntity[l.ConstrainedEntityName] = l;
            constraintsByEntity.TryGetValue(k, out var l1);

            return l1;
        }

        /// <summary>
        /// Returns the owner row for name l, creating it only when m is true; with m false an
        /// unknown name gives null. The non-short-circuit &amp; keeps TryGetValue running in every
        /// case so o is assigned. n is a fallback record finder consulted only during creation,
        /// when the grouping expression needs a record and no resource usage record exists for the
        /// name.
        /// </summary>
        private ResourceSchedule GetOrCreateSchedule(string k, string l, bool m = true, Func<string, IRuntimeLogRecord> n = null)
        {
            if (!schedules.TryGetValue(l, out var o) & m)
            {
                o = new ResourceSchedule(k, l, Model, ganttControl, this);

                schedules.Add(l, o);

                // With a grouping expression, the owner row is placed under a shared node named by
                // the expression's value; a Color value is turned into its formatted text first.
                if (Model.get_ActiveOwnerGanttGroupingExpression() != null)
                {
                    IRuntimeLogRecord p = FindResourceUsageRecord(l);
                    if (p == null && n != null)
                        p = n(l);

                    if (p != null)
                    {
                        var q = p.GetLogExpressionValue(Model.get_ActiveOwnerGanttGroupingExpression());
                        if (q != null)
                        {
                            string r = q.ToString();
                            if (q is Color)
                                r = global::Helpers.ColorConverter.FormatColor((Color) q);

                            if (!string.IsNullOrWhiteSpace(r))
                            {
                                RowNode s = GetOrCreateNode(r);
                                o.timeAxis = s;
                                s.userObjects.Add(o);
                                o.riskLayer = ganttControl.AddSubRowTo(o.timeAxis.rowHandle, l, o, false);
                            }
                        }
                    }
                }

                // No grouping expression, no record, or a blank value leaves the owner as a root
                // row.
                if (o.riskLayer == null)
                    o.riskLayer = ganttControl.AddRootRow(l, o, false);

                ganttControl.SetCellValue(o.riskLayer, 0, l);
                // The sequence number is the count after adding, so the first owner created shows
                // 1 and the third shows 3.
                ganttControl.SetCellValue(o.riskLayer, 1, schedules.Count);

                // Layers for usage bars, targets and bounds sit on the owner row itself; target
                // and bound visibility follow the owner layers toggle straight away.
                o.usageLayer = ganttControl.DefineLayerOn(o.riskLayer, 3);
                o.SetTargetLayer(ganttControl.DefineLayerOn(o.riskLayer, 6));
                o.SetBoundLayer(ganttControl.DefineLayerOn(o.riskLayer, 5));

                ApplyOwnerLayerVisibility(o);

                // The Constraints subrow exists only when advanced logs are available at creation
                // time; the Tasks subrow is always added and hosts task timelines that have no row
                // of their own.
                if (Model.get_CanUseAdvancedLogs())
                {
                    o.resourceUsageLayer = ganttControl.AddSubRowTo(o.riskLayer, ConstraintsRowName, null, false);
                    o.constraintLayer = ganttControl.DefineLayerOn(o.resourceUsageLayer, 7);
                    ApplyOwnerConstraintRowVisibility(o);
                }

                o.transporterLayer = ganttControl.AddSubRowTo(o.riskLayer, TasksRowName, null, false);
            }

            return o;
        }

        /// <summary>
        /// Lookup without creation; returns null if no row has this owner name.
        /// </summary>
        public ResourceSchedule GetOwnerRow(string k)
        {
            return GetOrCreateSchedule(null, k, false);
        }

        /// <summary>
        /// Creates the owner row if needed, then places the usage on a summary subrow named by the
        /// owner row expression's value, or on the owner row itself when the expression is unset or
        /// its value is blank. l carries the tracked task state ranges that overlap this usage.
        /// </summary>
        private void AddResourceUsage(IResourceUsageRecord k, IEnumerable<TimeRange> l)
        {
            ResourceSchedule n = GetOrCreateSchedule(k.OwnerId, k.OwnerName, true);

            string m = null;
            var q = Model.ActiveResourceUsageLogExpressionFor(OwnerGanttOwnerRowName);
            if (!string.IsNullOrWhiteSpace(q))
                m = k.GetLogExpressionValue(q)?.ToString();

            if (string.IsNullOrWhiteSpace(m))
                n.AddResourceUsage(k, l, Model.get_UseCachedRecords());
            else
                GetOrCreateSummary(n, m).AddResourceUsage(k, l, Model.get_UseCachedRecords());
        }

        /// <summary>
        /// Summaries are keyed per owner row by expression value and created once, as a subrow of
        /// the owner row with its own usage layer.
        /// </summary>
        private ResourceSummary GetOrCreateSummary(ResourceSchedule k, string l)
        {
            var n = k.GetSummary(l);
            if (n == null)
            {
                n = new ResourceSummary(l, Model, ganttControl, k);
                n.resourceLayer = ganttControl.AddSubRowTo(k.riskLayer, l, n, true);
                n.usageLayer = ganttControl.DefineLayerOn(n.resourceLayer, 3);
                k.AddSummary(l, n);
            }

            return n;
        }

        /// <summary>
        /// Passing FindConstraintRecord lets a new owner row be grouped using a constraint record
        /// when there is no resource usage record for that entity name.
        /// </summary>
        private void AddConstraint(IConstraintRecord k)
        {
            ResourceSchedule m = GetOrCreateSchedule(k.ConstrainedEntityId, k.ConstrainedEntityName, true, FindConstraintRecord);

            string l = null;
            var o = Model.ActiveResourceUsageLogExpressionFor(OwnerGanttOwnerRowName);
            if (!string.IsNullOrWhiteSpace(o))
                l = k.GetLogExpressionValue(o)?.ToString();


            // When the owner row expression yields a value, the constraint goes to that summary
            // only if advanced logs are available; otherwise it is not added anywhere. The
            // summary's Constraints subrow is created on first need.
            if (!string.IsNullOrWhiteSpace(l))
            {
                var n = GetOrCreateSummary(m, l);
                if (n.resourceLayer != null && Model.get_CanUseAdvancedLogs())
                {
                    if (n.auxiliaryLayer == null)
                    {
                        n.auxiliaryLayer = ganttControl.AddSubRowTo(n.resourceLayer, ConstraintsRowName, null, false);
                        n.constraintLayer = ganttControl.DefineLayerOn(n.auxiliaryLayer, 7);
                    }


                    n.AddConstraint(k, Model.get_UseCachedRecords());
                    ApplyOwnerConstraintRowVisibility(n);
                }
            }
            else
            {
                m.AddConstraint(k, Model.get_UseCachedRecords());
            }
        }

        /// <summary>
        /// Follows the same path as AddConstraint for transporter usage, keyed by rider; with a
        /// nonblank summary value and no advanced logs the record is not added.
        /// </summary>
        private void AddTransporterUsage(ITransporterUsageRecord k)
        {
            ResourceSchedule m = GetOrCreateSchedule(k.RiderId, k.RiderName, true, FindTransporterUsageRecord);
            string l = null;
            var o = Model.ActiveResourceUsageLogExpressionFor(OwnerGanttOwnerRowName);
            if (!string.IsNullOrWhiteSpace(o))
                l = k.GetLogExpressionValue(o)?.ToString();


            if (!string.IsNullOrWhiteSpace(l))
            {
                var n = GetOrCreateSummary(m, l);
                if (n.resourceLayer != null && Model.get_CanUseAdvancedLogs())
                    n.AddTransporterUsage(k, Model.get_UseCachedRecords());
            }
            else
            {
                m.AddTransporterUsage(k, Model.get_UseCachedRecords());
            }
        }

        /// <summary>
        /// Returns the summary a task belongs to, or null when the owner row expression is unset or
        /// its value for the task is blank; creates the owner row and summary as a side effect.
        /// </summary>
        private ResourceSummary FindSummaryForTask(ITaskRecord k)
        {
            string m = Model.ActiveResourceUsageLogExpressionFor(OwnerGanttOwnerRowName);
            if (!string.IsNullOrWhiteSpace(m))
            {
                var l = k.GetLogExpressionValue(m)?.ToString();
                if (!string.IsNullOrWhiteSpace(l))
                {
                    ResourceSchedule n = GetOrCreateSchedule(k.EntityId, k.EntityName, true);
                    if (n != null)
                        return GetOrCreateSummary(n, l);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds or creates the timeline row for a task; l clears a newly created timeline. The row
        /// name is the task row expression's value, falling back to "Tasks" when the expression is
        /// unset or its value is blank.
        /// </summary>
        private EntityTimeline GetOrCreateTimeline(ITaskRecord k, bool l)
        {
            string m = null;

            bool n = false;
            var o = Model.ActiveTaskLogExpressionFor(OwnerGanttTaskRowName);
            if (!string.IsNullOrWhiteSpace(o))
            {
                n = true;
                var p = k.GetLogExpressionValue(o);
                var q = p?.ToString();

                if (!string.IsNullOrWhiteSpace(q))
                    m = q;
                else
                    m = TasksRowName;
            }
            else
            {
                m = TasksRowName;
            }

            // A nonblank category value puts the timeline under a shared node, searched by name
            // before any owner row is considered.
            RowNode r = null;
            var s = Model.ActiveTaskLogExpressionFor(OwnerGanttTaskCategoryName);
            if (!string.IsNullOrWhiteSpace(s))
            {
                var t = k.GetLogExpressionValue(s);
                var u = t?.ToString();
                if (!string.IsNullOrWhiteSpace(u))
                    r = GetOrCreateNode(u);
            }

            ResourceSchedule v = null;
            ResourceSummary w = null;
            if (r == null)
            {
                // A summary is tried only without a task row expression; with one, tasks fall
                // through to the owner row even if a summary value exists.
                if (!n)
                {
                    w = FindSummaryForTask(k);
                    if (w != null)
                        foreach (var x in w.disposables)
                            if (x.GetName() == m)
                                return x;
                }


                // Example: with no expressions set, every task of owner A is named "Tasks" and
                // reuses the one timeline found in A's list, which sits directly on A's Tasks
                // subrow.
                if (w == null)
                {
                    v = GetOrCreateSchedule(k.EntityId, k.EntityName, true);
                    foreach (var x in v.disposables)
                        if (x.GetName() == m)
                            return x;
                }
            }
            else
            {
                foreach (var x in r.userObjects.OfType<EntityTimeline>())
                    if (x.GetName() == m)
                        return x;
            }

            var y = new EntityTimeline(m, Model, ganttControl);

            if (l)
                y.ClearAll();

            // Parent precedence for a new subrow is summary, then category node, then the owner's
            // Tasks subrow; only the plain owner case with no expressions uses the Tasks subrow
            // itself instead of adding one.
            if (n || r != null || w != null)
                y.SetItemLayer(ganttControl.AddSubRowTo(w?.resourceLayer ?? r?.rowHandle ?? v.transporterLayer, m, null, false));
            else
                y.SetItemLayer(v.transporterLayer);

            y.SetTaskLayer(ganttControl.DefineLayerOn(y.GetItemLayer(), 8));

            // With advanced logs, each timeline gets "Resource Usage" and Constraints subrows
            // whose visibility follows the task sub row and task constraint toggles.
            if (Model.get_CanUseAdvancedLogs())
            {
                y.SetSpareLayerOne(ganttControl.AddSubRowTo(y.GetItemLayer(), "Resource Usage", null, false));
                y.SetResourceLayer(ganttControl.DefineLayerOn(y.GetSpareLayerOne(), 3));
                ApplyTaskSubRowVisibility(y);

                y.SetSpareLayerTwo(ganttControl.AddSubRowTo(y.GetItemLayer(), ConstraintsRowName, null, false));
                y.SetConstraintLayer(ganttControl.DefineLayerOn(y.GetSpareLayerTwo(), 7));
                ApplyTaskConstraintRowVisibility(y);
            }

            // Registering in each parent's list is what lets later tasks with the same name find
            // and reuse this timeline.
            v?.disposables.Add(y);
            w?.disposables.Add(y);
            r?.userObjects.Add(y);

            ApplyTaskRowVisibility(y);

            return y;
        }

        /// <summary>
        /// The control enumerates the steps; EnsureSomethingIsVisible runs after the last load
        /// step, also when the load is skipped because the versions are unchanged.
        /// </summary>
        public void SetVisible(bool k = false)
        {
            IEnumerable<int> CreateSteps(bool force)
            {
                foreach (var step in SetVisibility(force))
                    yield return step;

                ganttControl.EnsureSomethingIsVisible();
            }

            ganttControl.DoIterativeLoadOperation(() => CreateSteps(k));
        }

        /// <summary>
        /// Bumping the generation makes any load still being enumerated report -1 for its remaining
        /// steps.
        /// </summary>
        public void ClearIfEmpty()
        {
            if (AllLogsEmpty())
            {
                loadGeneration++;
                ClearGantt();
                ganttControl.NotifyGanttCleared();
            }
        }

        private bool AllLogsEmpty()
        {
            return !Model.get_ConstraintLog().Any() &&
                   !Model.get_TaskLog().Any() &&
                   !Model.get_TransporterUsageLog().Any() &&
                   !Model.get_ResourceStateLog().Any() &&
                   !Model.get_ResourceCapacityLog().Any() &&
                   !Model.get_ResourceUsageLog().Any();
        }

        /// <summary>
        /// Removes every row, disposes each owner row and resets the versions so the next
        /// SetVisibility call rebuilds.
        /// </summary>
        private void ClearGantt()
        {
            ganttControl.RemoveAllRows();

            foreach (var k in schedules)
                k.Value.Dispose();

            schedules.Clear();
            timelines.Clear();
            timelinesByTask.Clear();

            DetachChart(GetFreezeTime());
            RefreshUsageCells();

            // Removes the column at the first target index once per recorded target column, then
            // forgets the mapping so SetUtilizationCell creates target columns again from that
            // index.
            for (var k = 0; k < targetColumns.Count; k++)
                ganttControl.RemoveColumn(FirstTargetColumn());

            targetColumns.Clear();
            interactiveResultsVersion = -1;
            planResultsVersion = -1;
            riskResultsVersion = -1;
        }

        /// <summary>
        /// Progress for step l of load k, or -1 once another load or a clear has bumped the
        /// generation. Example: a load started as generation 4 reports 1, 2, 3 and so on; if
        /// ClearIfEmpty moves the generation to 5, its further steps report -1.
        /// </summary>
        private int ProgressFor(int k, int l)
        {
            return k == loadGeneration ? l : -1;
        }

        /// <summary>
        /// Only suspended and constrained task states are tracked; their time ranges are attached
        /// to the resource usage bars they overlap.
        /// </summary>
        private static readonly Func<ITaskStateRecord, bool> trackedTaskStateFilter = tr => tr.StateName == TaskStateNames.SuspendedName() || tr.StateName == TaskStateNames.ConstrainedName();

        private static Func<ITaskStateRecord, bool> GetTrackedTaskStateFilter()
        {
            return trackedTaskStateFilter;
        }

        /// <summary>
        /// Skips all work when none of the three result versions changed since the last completed
        /// load and k is false. Each yield returns the running step count, so a caller can spread
        /// the load over several iterations; versions are stored only at the end, so an abandoned
        /// load leaves them at -1 from ClearGantt.
        /// </summary>
        public IEnumerable<int> SetVisibility(bool k = false)
        {
            if (Model.get_InteractiveResultsVersion() == interactiveResultsVersion &&
                Model.get_PlanResultsVersion() == planResultsVersion &&
                Model.get_RiskResultsVersion() == riskResultsVersion &&
                !k)
                yield break;

            var time = DateTime.Now;

            // Caches are emptied so the Find...Record lookups rebuild from the current logs.
            resourceUsageByOwner.Clear();
            transporterUsageByRider.Clear();
            constraintsByEntity.Clear();

            var l = 0;

            // n keeps this load's generation for ProgressFor.
            var m = loadGeneration + 1;
            loadGeneration = m;

            var n = m;
            // The using scopes are disposed in reverse order, also if the enumerator is disposed
            // partway: the sort and EndUpdate scope first, then the reload waiter, then the timing
            // scope.
            using (new NestingCounter(() => { Trace.WriteLine(String.Format("Owner gantt generation took: {0}", DateTime.Now - time)); }).CreateScope())
            using (Model.CreateReloadWaiter())
            using (new NestingCounter(() =>
            {
                ganttControl.Sort(0);
                ganttControl.EndUpdate();
            }).CreateScope())
            {
                // BeginUpdate is paired with the EndUpdate in the innermost scope's callback.
                ganttControl.BeginUpdate();
                ClearGantt();
                yield return ProgressFor(n, ++l);

                // Last usage record per owner id and per rider id, used after loading to match
                // target results to owner rows.
                var o = new Dictionary<string, IResourceUsageRecord>();
                var p = new Dictionary<string, ITransporterUsageRecord>();
                // Tasks are loaded first so that later usage and constraint records can find their
                // timelines through timelinesByTask.
                foreach (var q in Model.get_TaskLog())
                {
                    if (!q.ShowEntityInGantt)
                        continue;

                    var r = GetOrCreateTimeline(q, true);
                    r.AddTask(q, Model.get_UseCachedRecords());

                    timelines.Add(r);
                    timelinesByTask.SetItem(q.TaskId, r);

                    yield return ProgressFor(n, ++l);
                }

                var usageTime = DateTime.Now;
                // The window holds task state records passing the tracked filter; for each usage,
                // every overlapping state becomes a TimeRange handed to the owner row.
                var s = new TaskStateWindow(Model.get_TaskStateLog(), GetTrackedTaskStateFilter());

                foreach (var usage in Model.get_ResourceUsageLog())
                {
                    if (!usage.ShowOwnerInGantt)
                        continue;

                    var t = new List<TimeRange>();
                    s.ForEachOverlapping(usage, tr => { t.Add(new TimeRange(tr.StartTime, tr.EndTime)); });

                    AddResourceUsage(usage, t);

                    o[usage.OwnerId] = usage;

                    // The usage also appears on its task's timeline when that task was loaded;
                    // tasks not shown in the gantt have no timeline.
                    var v = timelinesByTask.GetItem(usage.TaskId);
                    v?.AddResourceUsage(usage, Model.get_UseCachedRecords());

                    yield return ProgressFor(n, ++l);
                }

                Trace.WriteLine(String.Format("Owner Gantt Resource Usage Log load time: {0}", DateTime.Now - usageTime));
                Trace.WriteLine(String.Format("Owner Gantt Task state log window stats: {0}, {1}, {2}", s.Version(), s.ChangeCount(), s.PruneCount()));

                foreach (var x in Model.get_TransporterUsageLog())
                {
                    if (!x.ShowRiderInGantt) continue;
                    AddTransporterUsage(x);
                    p[x.RiderId] = x;
                    yield return ProgressFor(n, ++l);
                }

                foreach (var z in Model.get_ConstraintLog())
                {
                    if (!z.ShowEntityInGantt) continue;
                    AddConstraint(z);
                    var o1 = timelinesByTask.GetItem(z.TaskId);
                    o1?.AddConstraint(z, RowLayerKind.Constraint, Model.get_UseCachedRecords());

                    yield return ProgressFor(n, ++l);
                }

                // Usage cell steps continue the count from the log steps, so progress keeps
                // increasing.
                foreach (var aa in FillUsageCells(l))
                {
                    l = aa;
                    yield return ProgressFor(n, l);
                }

                // Target results are grouped by owner id and attached only to owners and riders
                // that had shown usage records in this load.
                var z1 = new Dictionary<ResourceSchedule, ITargetRiskRecord[]>();
                var aa1 = Model.get_ResourceUsageLogTargetResults()
                               .GroupBy(target => target.get_Owner())
                               .ToDictionary(group => group.Key, group => group.ToArray());
                yield return ProgressFor(n, ++l);

                foreach (var entry in o)
                {
                    var ab = entry.Value;
                    if (aa1.TryGetValue(ab.OwnerId, out var ac))
                        z1[GetOrCreateSchedule(ab.OwnerId, ab.OwnerName)] = ac;
                }

                var ad = Model.get_TransporterUsageLogTargetResults()
                              .GroupBy(target => target.get_Owner())
                              .ToDictionary(group => group.Key, group => group.ToArray());
                yield return ProgressFor(n, ++l);

                // A rider whose row is the same as an owner's, by name, replaces the targets set
                // for that owner, because transporter entries are written into z1 after resource
                // ones.
                foreach (var kvp in p)
                {
                    var ae = kvp.Value;
                    if (ad.TryGetValue(ae.RiderId, out var af))
                        z1[GetOrCreateSchedule(ae.RiderId, ae.RiderName)] = af;
                }

                foreach (var kvp in z1)
                    kvp.Key.SetTargets(kvp.Value);

                yield return ProgressFor(n, ++l);

                // Layers are rebuilt only after every record has been added.
                RebuildRowLayers(GetFreezeTime());
                yield return ProgressFor(n, ++l);

                ApplyResourceUsageVisibility();
                yield return ProgressFor(n, ++l);

                // Recorded last, so only a load that ran to completion suppresses the next
                // unforced reload.
                interactiveResultsVersion = Model.get_InteractiveResultsVersion();
                planResultsVersion = Model.get_PlanResultsVersion();
                riskResultsVersion = Model.get_RiskResultsVersion();
            }
        }

        /// <summary>
        /// Applies every toggle in one update batch; the finally block ends the batch even if an
        /// apply step throws.
        /// </summary>
        public void RefreshVisibility()
        {
            try
            {
                GetFreezeTime()?.BeginUpdate();
                ApplyOwnerRowsVisibility();
                ApplyTaskRowsVisibility();
                ApplyResourceUsageVisibility();
                ApplyOwnerLayersVisibility();
                ApplyTaskLayersVisibility();
                ApplyTaskConstraintsVisibility();
            }
            finally
            {
                GetFreezeTime()?.EndUpdate();
            }
        }

        /// <summary>
        /// An expression already listed keeps its position and is redefined there with width -1
        /// instead of 50; a new one is appended. The column comparer follows the data format so
        /// sorting is numeric, boolean, by time or textual; colors and other formats keep the
        /// object comparer.
        /// </summary>
        public void AddUsageColumn(ILogExpressionInfo k)
        {
            var l = EnumerableIndexer.IndexOf(usageExpressions, r => r.get_Key() == k.get_Key());

            var m = -1;
            if (l < 0)
            {
                l = usageExpressions.Count;
                usageExpressions.Add(k);
                m = 50;
            }

            IComparer n = Comparer<object>.Default;
            switch (k.get_DataFormat())
            {
                case ExpressionDataFormat.Number:
                    n = Comparer<double>.Default;
                    break;

                case ExpressionDataFormat.Integer:
                    n = Comparer<int>.Default;
                    break;

                case ExpressionDataFormat.Boolean:
                    n = Comparer<bool>.Default;
                    break;

                case ExpressionDataFormat.DateTime:
                    n = Comparer<DateTime>.Default;
                    break;

                case ExpressionDataFormat.TimeSpan:
                    n = Comparer<TimeSpan>.Default;
                    break;

                case ExpressionDataFormat.String:
                    n = Comparer<string>.Default;
                    break;

                case ExpressionDataFormat.Color:
                    break;
            }


            var o = k.get_Name();
            // When a unit type is set, the header gains the display unit name in parentheses,
            // taken from the model's display units for that type, or 0 without a model.
            if (k.get_UnitType() != DorvetecUnitType.Undefined)
            {
                var p = k.get_UnitType();
                o = $"{k.get_Name()} ({UnitConverter.GetUnitName((UnitType) p, Model?.GetDisplayUnitsForType(k.get_UnitType()) ?? 0)})";
            }
            ganttControl.DefineColumn(2 + l, o, m, n);

            // Refilling every owner row writes the values for the new column.
            RefreshUsageCells();
        }

        /// <summary>
        /// Does nothing when no expression with this key is listed; otherwise drops its column at 2
        /// + index and removes every listed expression with that key.
        /// </summary>
        public void RemoveUsageColumn(ILogExpressionInfo k)
        {
            if (!usageExpressions.Any(r => r.get_Key() == k.get_Key()))
                return;

            var l = EnumerableIndexer.IndexOf(usageExpressions, r => r.get_Key() == k.get_Key());
            if (l < 0)
                return;

            ganttControl.RemoveColumn(2 + l);
            usageExpressions.RemoveAll(r => r.get_Key() == k.get_Key());
        }

        private void RefreshUsageCells()
        {
            foreach (var k in FillUsageCells(0))
            {

            }
        }

        /// <summary>
        /// Yields one step per owner row, counting on from k. Each row's cells come from the
        /// resource usage record found by the row's category name; with no record every usage cell
        /// is set to null.
        /// </summary>
        private IEnumerable<int> FillUsageCells(int k)
        {
            var l = k;
            {
                foreach (var m in schedules.Values)
                {
                    var n = FindResourceUsageRecord(m.GetCategoryName());

                    for (var p = 0; p < usageExpressions.Count; p++)
                    {
                        var q = n?.GetLogExpressionValue(usageExpressions[p].get_Name());
                        var r = usageExpressions[p].get_UnitType();

                        // Int and double values are converted from base units into the model's
                        // display units; other types are written as they are.
                        if (usageExpressions[p].get_UnitType() != DorvetecUnitType.Undefined)
                        {
                            if (q is int)
                                q = UnitConverter.ConvertFromBase((UnitType) r, Model?.GetDisplayUnitsForType(r) ?? 0, null, Convert.ToDouble(q));
                            else if (q is double)
                                q = UnitConverter.ConvertFromBase((UnitType) r, Model?.GetDisplayUnitsForType(r) ?? 0, null, (double) q);
                        }


                        // Colors are shown as their formatted text.
                        if (q is Color)
                            q = global::Helpers.ColorConverter.FormatColor((Color) q);
                        ganttControl.SetCellValue(m.riskLayer, 2 + p, q);
                    }

                    yield return ++l;
                }
            }
        }

        /// <summary>
        /// Checks each known item type in turn and returns what it holds; a later match replaces an
        /// earlier one, and an object of none of these types gives null.
        /// </summary>
        public object BorderColorFor(object k)
        {
            object l = null;

            if (k is ResourceUsageItem m)
            {
                var q = m.GetUserReference();
                if (q != null)
                    l = q;
            }

            if (k is TransporterUsageProxy n)
            {
                var r = n.GetItem();
                if (r != null)
                    l = r;
            }

            if (k is ConstraintView o)
            {
                var s = o.GetItem();
                if (s != null)
                    l = s;
            }

            if (k is TaskItem p)
            {
                var t = p.GetItem();
                if (t != null)
                    l = t;
            }

            return l;
        }

        /// <summary>
        /// Maps a log record to the chart object that draws it, searching without creating rows.
        /// Resource usage prefers the task timeline's item when the given ResourceUsageItem's
        /// GetItem is true, then the owner row, then its summaries. Constraints go to the task
        /// timeline when the given view is highlighted and to the owner row otherwise. Anything not
        /// found falls back to the base class.
        /// </summary>
        public override object GetUserReferenceForObject(object k, ModelItem l)
        {
            if (k is IResourceUsageRecord k1)
            {
                if ((l as ResourceUsageItem)?.GetItem() ?? false)
                {
                    var l1 = timelinesByTask.GetItem(k1.TaskId);

                    if (l1 != null)
                    {
                        var m1 = l1.FindResourceUsage(k1);

                        if (m1 != null)
                            return m1;
                    }
                }

                var n1 = GetOrCreateSchedule(k1.OwnerId, k1.OwnerName, false);
                if (n1 != null)
                {
                    var o1 = n1.FindResourceUsage(k1);
                    if (o1 != null)
                        return o1;

                    foreach (var p1 in n1.summaries)
                    {
                        o1 = p1.FindResourceUsage(k1);
                        if (o1 != null)
                            return o1;
                    }
                }
            }

            if (k is ITransporterUsageRecord k2)
            {
                var l1 = GetOrCreateSchedule(k2.RiderId, k2.RiderName, false, FindTransporterUsageRecord);
                if (l1 != null)
                {
                    var m1 = l1.FindTransporterUsage(k2);
                    if (m1 != null)
                        return m1;
                }
            }

            if (k is IConstraintRecord k3)
            {
                if ((l as ConstraintView)?.Highlighted ?? false)
                {
                    var l1 = timelinesByTask.GetItem(k3.TaskId);

                    if (l1 != null)
                    {
                        var m1 = l1.FindConstraint(k3);

                        if (m1 != null)
                            return m1;
                    }
                }
                else
                {
                    var l1 = GetOrCreateSchedule(k3.ConstrainedEntityId, k3.ConstrainedEntityName, false, FindConstraintRecord);

                    if (l1 != null)
                    {
                        var m1 = l1.FindConstraint(k3);

                        if (m1 != null)
                            return m1;
                    }
                }
            }

            if (k is ITaskRecord k4)
            {
                var l1 = timelinesByTask.GetItem(k4.TaskId)?.FindTask(k4);
                if (l1 != null)
                    return l1;
            }

            return base.GetUserReferenceForObject(k, l);
        }

        /// <summary>
        /// Owner constraint rows, resource bars, owner layers, task sub rows and task constraint
        /// layers are shown only when their toggle is on and advanced logs are available.
        /// </summary>
        public bool GetOwnerConstraintRowsShown()
        {
            return ownerConstraintRowsShown && Model.get_CanUseAdvancedLogs();
        }

        public void SetOwnerConstraintRowsShown(bool k)
        {
            ownerConstraintRowsShown = k;
        }

        private void ApplyOwnerConstraintRowVisibility(ResourceSchedule k)
        {
            ganttControl.SetRowVisibility(k.resourceUsageLayer, GetOwnerConstraintRowsShown());
        }

        private void ApplyOwnerConstraintRowVisibility(ResourceSummary k)
        {
            ganttControl.SetRowVisibility(k.auxiliaryLayer, GetOwnerConstraintRowsShown());
        }

        public void ApplyOwnerRowsVisibility()
        {
            foreach (var k in schedules.Values)
            {
                ApplyOwnerConstraintRowVisibility(k);

                foreach (var l in k.summaries)
                    ApplyOwnerConstraintRowVisibility(l);
            }
        }

        /// <summary>
        /// Task rows are forced visible without advanced logs, so this toggle can hide them only
        /// when advanced logs are available.
        /// </summary>
        public bool GetTaskRowsShown()
        {
            return taskRowsShown || !Model.get_CanUseAdvancedLogs();
        }

        public void SetTaskRowsShown(bool k)
        {
            taskRowsShown = k;
        }

        private void ApplyTaskRowVisibility(EntityTimeline k)
        {
            ganttControl.SetRowVisibility(k.GetItemLayer(), GetTaskRowsShown());
        }

        public void ApplyTaskRowsVisibility()
        {
            foreach (var k in timelines)
                ApplyTaskRowVisibility(k);
        }

        public bool GetResourceBarsShown()
        {
            return resourceBarsShown && Model.get_CanUseAdvancedLogs();
        }

        public void SetResourceBarsShown(bool k)
        {
            resourceBarsShown = k;
        }

        private void ApplyTaskSubRowVisibility(EntityTimeline k)
        {
            ganttControl.SetRowVisibility(k.GetSpareLayerOne(), GetTaskSubRowsShown());
        }

        public void ApplyTaskLayersVisibility()
        {
            foreach (var k in timelines)
                ApplyTaskSubRowVisibility(k);
        }

        public bool GetOwnerLayersShown()
        {
            return ownerLayersShown && Model.get_CanUseAdvancedLogs();
        }

        public void SetOwnerLayersShown(bool k)
        {
            ownerLayersShown = k;
        }

        private void ApplyTaskConstraintRowVisibility(EntityTimeline k)
        {
            ganttControl.SetRowVisibility(k.GetSpareLayerTwo(), GetTaskConstraintLayersShown());
        }

        public void ApplyTaskConstraintsVisibility()
        {
            foreach (var k in timelines)
                ApplyTaskConstraintRowVisibility(k);
        }

        public bool GetTaskSubRowsShown()
        {
            return taskSubRowsShown && Model.get_CanUseAdvancedLogs();
        }

        public void SetTaskSubRowsShown(bool k)
        {
            taskSubRowsShown = k;
        }

        public bool GetTaskConstraintLayersShown()
        {
            return taskConstraintLayersShown && Model.get_CanUseAdvancedLogs();
        }

        public void SetTaskConstraintLayersShown(bool k)
        {
            taskConstraintLayersShown = k;
        }

        /// <summary>
        /// The resource bars toggle drives the base class's visibility.
        /// </summary>
        public void ApplyResourceUsageVisibility()
        {
            base.SetVisibility(GetResourceBarsShown());
        }

        private void RebuildRowLayers(GanttRowTree k)
        {
            RebuildLayers(k);
        }

        /// <summary>
        /// Target and bound layers share the owner layers toggle; the usage layer is not affected.
        /// </summary>
        private void ApplyOwnerLayerVisibility(ResourceSchedule k)
        {
            ganttControl.SetLayerVisibility(k.GetTargetLayer(), GetOwnerLayersShown());
            ganttControl.SetLayerVisibility(k.GetBoundLayer(), GetOwnerLayersShown());
        }

        public void ApplyOwnerLayersVisibility()
        {
            foreach (var k in schedules.Values)
                ApplyOwnerLayerVisibility(k);
        }

        /// <summary>
        /// Wraps a utilization fraction so the cell sorts by number while displaying as a
        /// percentage; 0.25 shows as 25 percent with two decimals, formatted by the current
        /// culture.
        /// </summary>
        private class UtilizationValue : IComparable<UtilizationValue>
        {
            private readonly double value;

            internal UtilizationValue(double k)
            {
                value = k;
            }

            public override string ToString()
            {
                return value.ToString("p");
            }

            public int CompareTo(UtilizationValue k)
            {
                return value.CompareTo(k.value);
            }
        }

        /// <summary>
        /// Gives each distinct target, keyed by full path name, its own column the first time it is
        /// seen, after the existing target columns; with two usage expressions the first target
        /// goes to column 4 and the next new one to 5. The header prefers the display name, and the
        /// cell gets the value and color n.
        /// </summary>
        internal void SetUtilizationCell(object k, ITargetRiskRecord l, double m, Color n)
        {
            if (!targetColumns.TryGetValue(l.get_TargetFullPathName(), out var o))
            {
                o = FirstTargetColumn() + targetColumns.Count;

                var p = l.get_TargetDisplayName() ?? l.get_TargetName();
                ganttControl.DefineColumn(o, p, 100, Comparer<UtilizationValue>.Default);

                targetColumns[l.get_TargetFullPathName()] = o;
            }

            ganttControl.SetCellValue(k, o, new UtilizationValue(m));
            ganttControl.SetCellColor(k, o, n);
        }

        /// <summary>
        /// Asks every owner row to refresh its items.
        /// </summary>
        public void RefreshOwnerRows()
        {
            foreach (var k in schedules)
                k.Value.RefreshAll();
        }
    }
}
