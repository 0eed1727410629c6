/*
 * Maintains a tree of chart rows built from backslash-separated paths, each row carrying a summary
 * layer. It derives the chart's overall time span from the model's result logs. A subclass
 * attaches a chart with SetChart before creating nodes, because node creation and removal call
 * straight into that chart. RebuildLayers then recomputes each row's summary bar bottom-up from
 * its children and its own range-providing objects, while ClearLayers and DetachChart discard that
 * state. Display queries such as colors, text and tooltips are delegated to ModelItem records.
 * Non-ModelItem records get fixed fallbacks instead.
 */
using GanttRowTree = App.Interop.IGanttControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.OwnerGantt;
using GalteZa;
using GanttHost = App.Interop.IModelResults;

namespace Annotations
{
    /// <summary>
    /// An immutable start/end pair used to accumulate the span of summary bars.
    /// </summary>
    internal struct TimeRange
    {
        private readonly DateTime start;
        private readonly DateTime end;

        public TimeRange(DateTime start, DateTime end)
        {
            this.start = start;
            this.end = end;
        }

        public DateTime Start()
        {
            return start;
        }

        public DateTime End()
        {
            return this.end;
        }

        /// <summary>
        /// Takes the earlier start and the later end, so the union of (08:00, 10:00) and (09:00,
        /// 12:00) is (08:00, 12:00).
        /// </summary>
        public TimeRange Union(TimeRange other)
        {
            return new TimeRange(other.Start() < this.Start() ? other.Start() : this.Start(), other.End() > this.End() ? other.End() : this.End());
        }

        /// <summary>
        /// Widens the range just enough to include the given time.
        /// </summary>
        public TimeRange Extend(DateTime time)
        {
            return new TimeRange(time < this.Start() ? time : this.Start(), time > this.End() ? time : this.End());
        }

        public bool HasDuration()
        {
            // A zero-length range such as (t, t) counts as having no duration, and so does the
            // inverted Empty range.
            return this.Start() < this.End();
        }

        /// <summary>
        /// Start is MaxValue and End is MinValue, so the first Extend or Union adopts the other
        /// value outright. Empty.Extend(t) gives (t, t), and Empty.Union(Empty) stays Empty.
        /// </summary>
        public static readonly TimeRange Empty = new TimeRange(DateTime.MaxValue, DateTime.MinValue);
    }

    internal abstract class TimelineBase
    {
        internal readonly GanttHost Model;
        private GanttRowTree chart;
        /// <summary>
        /// Top-level rows keyed by name. Each segment name is unique among its siblings.
        /// </summary>
        private Dictionary<string, RowNode> roots = new Dictionary<string, RowNode>();

        #region Initialization

        protected TimelineBase(GanttHost model)
        {
            this.Model = model;
        }

        #endregion

        #region Construction

        public bool GetVisible()
        {
            return this.visible;
        }

        public void SetVisible(bool value)
        {
            this.visible = value;
        }

        private bool visible;

        protected void SetChart(GanttRowTree value)
        {
            // The field is set before the range call, and every later node operation relies on
            // this chart. A null chart skips the time-range update.
            this.chart = value;
            if (chart != null)
            {
                DateTime timelineStart;
                DateTime timelineEnd;
                this.GetTimeBounds(out timelineStart, out timelineEnd);
                chart.SetTimeRange(timelineStart, timelineEnd);
            }
        }

        public void GetTimeBounds(out DateTime start, out DateTime end)
        {
            // The start always comes from the model. The end is the latest EndTime found across
            // the seven logs below.
            start = this.Model.ModelStartTime;
            end = DateTime.MinValue;
            foreach (IResourceUsageRecord resourceUsageRecord in this.Model.ResourceUsageLog)
            {
                // EndTime of MaxValue marks a record that is still open and is skipped, so
                // unfinished records cannot stretch the span to the end of time.
                if (end < resourceUsageRecord.EndTime && resourceUsageRecord.EndTime != DateTime.MaxValue)
                {
                    end = resourceUsageRecord.EndTime;
                }
            }
            foreach (IResourceStateRecord resourceStateRecord in this.Model.ResourceStateLog)
            {
                if (end < resourceStateRecord.EndTime && resourceStateRecord.EndTime != DateTime.MaxValue)
                {
                    end = resourceStateRecord.EndTime;
                }
            }
            foreach (IResourceCapacityRecord resourceCapacityRecord in this.Model.ResourceCapacityLog)
            {
                if (end < resourceCapacityRecord.EndTime && resourceCapacityRecord.EndTime != DateTime.MaxValue)
                {
                    end = resourceCapacityRecord.EndTime;
                }
            }
            foreach (IConstraintRecord constraintRecord in this.Model.ConstraintLog)
            {
                if (end < constraintRecord.EndTime && constraintRecord.EndTime != DateTime.MaxValue)
                {
                    end = constraintRecord.EndTime;
                }
            }
            foreach (ITransporterUsageRecord transporterUsageRecord in this.Model.TransporterUsageLog)
            {
                if (end < transporterUsageRecord.EndTime && transporterUsageRecord.EndTime != DateTime.MaxValue)
                {
                    end = transporterUsageRecord.EndTime;
                }
            }
            foreach (ITaskRecord taskRecord in this.Model.TaskLog)
            {
                if (end < taskRecord.EndTime && taskRecord.EndTime != DateTime.MaxValue)
                {
                    end = taskRecord.EndTime;
                }
            }
            foreach (ITaskStateRecord taskStateRecord in this.Model.TaskStateLog)
            {
                if (end < taskStateRecord.EndTime && taskStateRecord.EndTime != DateTime.MaxValue)
                {
                    end = taskStateRecord.EndTime;
                }
            }
            // No closed record was found, so a finite run falls back to the model's end time and
            // an infinite run shows one day from the start.
            if (end == DateTime.MinValue)
            {
                if (!this.Model.ModelRunInfinite)
                {
                    end = this.Model.ModelEndTime;
                    return;
                }
                end = start + TimeSpan.FromDays(1.0);
            }
        }

        #endregion

        #region Display

        public DateTime GetFreezeTime()
        {
            // A zero or negative freeze time yields MinValue, which means no freeze time.
            if (this.Model.ModelFreezeTime > TimeSpan.Zero)
            {
                return this.Model.ModelStartTime + this.Model.ModelFreezeTime;
            }
            return DateTime.MinValue;
        }

        public void SetUserReference(object record, object reference)
        {
            // Records that are not ModelItems are silently ignored.
            if (record is ModelItem)
                (record as ModelItem).SetUserReference(reference);
        }

        /// <summary>
        /// Provides the color for a given record.
        /// </summary>
        public virtual Color ColorFor(object record)
        {
            if (record is ModelItem)
                return (record as ModelItem).Color;
            return System.Drawing.Color.Empty;
        }

        public virtual Color BorderColorFor(object record)
        {
            if (record is ModelItem)
                return (record as ModelItem).BorderColor;
            return System.Drawing.Color.Empty;
        }

        /// <summary>
        /// Provides the label for a given record.
        /// </summary>
        public virtual string TextFor(object record)
        {
            if (record is ModelItem)
                return (record as ModelItem).Text;
            return null;
        }

        /// <summary>
        /// Tells whether a given record is complete; i.e. EndTime is known.
        /// </summary>
        public virtual bool IsCompletedFor(object record)
        {
            // Non-ModelItem records are reported complete, matching ModelItem's default.
            if (!(record is ModelItem))
            {
                return true;
            }
            return (record as ModelItem).IsCompleted;
        }

        /// <summary>
        /// Provides information to display in a tooltip for a given record.
        /// </summary>
        public virtual LogEntryBuilder GetTooltipInfoFor(object record)
        {
            if (record is ModelItem)
            {
                return (record as ModelItem).GetTooltipInfo();
            }
            return null;
        }

        public virtual bool CanBeginCreating(object record)
        {
            return false;
        }

        public virtual void BeginCreatingCompleted(object record, DateTime start, DateTime end)
        {
        }

        protected RowNode GetOrCreateNode(string path)
        {
            // Null, empty or whitespace-only paths create no row and return null.
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            RowNode parent = null;
            RowNode node = null;
            // Blank segments are skipped, so "A\\B" and "A\B" resolve to the same two-level node.
            // A path made only of separators returns null.
            foreach (string text in path.Split(new char[]
            {
                '\\'
            }))
            {
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // The first non-blank segment is looked up among the roots, and each later one
                    // among the previous node's children. For example, "Plant\Line1" finds or
                    // creates root "Plant", then its child "Line1", and returns "Line1".
                    if (parent == null)
                    {
                        if (!this.roots.TryGetValue(text, out node))
                        {
                            node = new RowNode(text);
                            // Each new row immediately gets a summary layer, which Rebuild and
                            // SetNodeVisibility later use through layerHandle.
                            node.rowHandle = chart.AddRootRow(text, node, true);
                            node.layerHandle = chart.DefineLayerOn(node.rowHandle, LayerKind.Summary);
                            this.roots.Add(text, node);
                        }
                    }
                    else if (!parent.children.TryGetValue(text, out node))
                    {
                        node = new RowNode(text);
                        node.rowHandle = chart.AddSubRowTo(parent.rowHandle, text, node, true);
                        node.layerHandle = chart.DefineLayerOn(node.rowHandle, LayerKind.Summary);
                        parent.children.Add(text, node);
                        node.parent = parent;
                    }
                    parent = node;
                }
            }
            return node;
        }

        protected void RemoveNodeIfEmpty(RowNode node)
        {
            // A node is kept while it still holds user objects or child rows.
            if (node.userObjects.Count == 0 && node.children.Count == 0)
            {
                chart.RemoveRow(node.rowHandle);
                if (node.parent == null)
                {
                    // Root nodes are dropped from the root map by name, and there is no parent to
                    // check.
                    this.roots.Remove(node.GetName());
                    return;
                }
                node.parent.children.Remove(node.GetName());
                // Removing this child may leave the parent empty, so the check walks upward and
                // can remove a whole chain of ancestors.
                this.RemoveNodeIfEmpty(node.parent);
                node.parent = null;
            }
        }

        protected void DetachChart(GanttRowTree target)
        {
            // Layers are cleared while the roots are still known. Clearing the map afterwards
            // means later paths build fresh rows.
            this.ClearLayers(target);
            this.roots.Clear();
        }

        protected void ClearLayers(GanttRowTree target)
        {
            // A null target still resets every node's summary list and only skips clearing the
            // chart layers.
            foreach (RowNode node in this.roots.Values)
            {
                node.ClearNodeLayer(target);
            }
        }

        protected void RebuildLayers(GanttRowTree target)
        {
            // Each root recursively recomputes its subtree's summary bars.
            foreach (RowNode node in this.roots.Values)
            {
                node.Rebuild(target);
            }
        }

        private void SetNodeVisibility(RowNode node, bool isVisible)
        {
            // Visibility is applied to each summary layer in the subtree, not to the individual
            // time items.
            chart.SetLayerVisibility(node.layerHandle, isVisible);
            foreach (RowNode child in node.children.Values)
            {
                this.SetNodeVisibility(child, isVisible);
            }
        }

        protected void SetVisibility(bool isVisible)
        {
            foreach (RowNode node in this.roots.Values)
            {
                this.SetNodeVisibility(node, isVisible);
            }
        }

        public virtual void Populate(IEnumerable<object> records)
        {
        }

        public virtual object GetUserReferenceForObject(object record, ModelItem item)
        {
            return record;
        }

        protected void UpdateItemVisibility<TRecord, TProxy, TContainer>(IEnumerable<TRecord> visibleRecords, IEnumerable<TContainer> containers, Func<TContainer, IEnumerable<IEnumerable<TProxy>>> proxyGroups, Func<TProxy, TRecord> recordOf) where TProxy : ModelItem
        {
            // The visible records go into a set, so each proxy's membership test is a hash lookup
            // and duplicates collapse. Record equality therefore decides visibility.
            HashSet<TRecord> value = new HashSet<TRecord>(visibleRecords);
            foreach (TContainer arg in containers)
            {
                foreach (IEnumerable<TProxy> source in proxyGroups(arg))
                {
                    foreach (TProxy timelineProxy in source)
                    {
                        // The proxy's user reference is the chart handle stored when the item was
                        // added. The item is shown exactly when the proxy's record is in the
                        // visible set.
                        chart.SetTimeItemVisibility(timelineProxy.GetUserReference(), value.Contains(recordOf(timelineProxy)));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// A row in the tree that holds the chart's row and layer handles, its children by name,
        /// the user objects that keep it alive, and the summary bar built by Rebuild.
        /// </summary>
        public class RowNode
        {
            private string name;
            public object rowHandle;
            public object layerHandle;
            public RowNode parent;
            private readonly List<TimedEntry> summaryItems = new List<TimedEntry>();
            public readonly Dictionary<string, RowNode> children = new Dictionary<string, RowNode>();
            public readonly HashSet<object> userObjects = new HashSet<object>();

            public RowNode(string name)
            {
                this.SetName(name);
            }

            public string GetName()
            {
                return name;
            }

            private void SetName(string value)
            {
                name = value;
            }

            internal TimeRange GetTimeRange()
            {
                // The result covers every stored summary entry. Rebuild keeps at most one entry,
                // and with none the result is Empty.
                TimeRange range = TimeRange.Empty;
                foreach (TimedEntry entry in summaryItems)
                {
                    range = range.Extend(entry.StartTime).Extend(entry.EndTime);
                }
                return range;
            }

            internal void Rebuild(GanttRowTree chart)
            {
                TimeRange timeRange = TimeRange.Empty;
                foreach (RowNode child in children.Values)
                {
                    // Children are rebuilt first, so their GetTimeRange already reflects the new
                    // summary when it is merged here.
                    child.Rebuild(chart);
                    timeRange = timeRange.Union(child.GetTimeRange());
                }
                foreach (object item in userObjects)
                {
                    // Only user objects that provide a range contribute. Other objects only keep
                    // the node from being removed.
                    IRangeProvider rangeProvider = item as IRangeProvider;
                    if (rangeProvider != null)
                    {
                        timeRange = timeRange.Union(rangeProvider.GetSummaryTimeRange());
                    }
                }
                // The old summary is discarded from both the list and the chart layer before the
                // new one is added.
                summaryItems.Clear();
                if (chart != null)
                {
                    chart.ClearLayer(layerHandle);
                }
                // An Empty or zero-length span adds no bar, so a parent whose subtree has no timed
                // content shows nothing.
                if (timeRange.HasDuration())
                {
                    TimedEntry item2 = new TimedEntry(null)
                    {
                        StartTime = timeRange.Start(),
                        EndTime = timeRange.End()
                    };
                    summaryItems.Add(item2);
                    // Without a chart the entry is still recorded with a null reference, so
                    // GetTimeRange keeps working for parent rows.
                    item2.SetUserReference((chart == null) ? null : chart.AddTimeItemToLayer(layerHandle, item2, item2.StartTime, item2.EndTime));
                }
            }

            internal void ClearNodeLayer(GanttRowTree chart)
            {
                foreach (RowNode child in children.Values)
                {
                    // Clearing recurses through the whole subtree, child before parent.
                    child.ClearNodeLayer(chart);
                }
                summaryItems.Clear();
                if (chart != null)
                {
                    chart.ClearLayer(layerHandle);
                }
            }
        }

    }
}
