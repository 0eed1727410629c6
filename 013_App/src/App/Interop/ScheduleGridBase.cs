using TooltipBuilder = Annotations.LogEntryBuilder;
namespace App.Interop
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Drawing;
    using Timeline;

    /// <summary>
    /// Base data provider for a gantt chart. A gantt provider takes in raw gantt data and converts it into objects 
    /// that can be consumed by a gantt chart.
    /// </summary>
    internal abstract class ScheduleGridBase
    {
        /// <summary>
        /// The model results utilized for creation of gantt items, and querying the record sets.
        /// </summary>
        internal readonly IModelResults model;
        /// <summary>
        /// Null until SetTimeline runs; row creation, removal and visibility calls need it set.
        /// </summary>
        private IGanttControl ganttControl;

        private bool enabled;

        // Map of root rows
        private Dictionary<string, GridRowNode> rootRows = new Dictionary<string, GridRowNode>();

        /// <summary>
        /// Constructs a <see cref="ScheduleGridBase"/> instance.
        /// </summary>
        /// <param name="model">Model results</param>
        protected ScheduleGridBase(IModelResults model)
        {
            this.model = model;
        }

        public bool IsEnabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        /// <summary>The enabled flag, as the controller's gantt toggle (UpdateGanttEnabled/SetGanttToggle) reads and sets it.</summary>
        public bool IsFilterApplied() => IsEnabled;

        public void SetFilterApplied(bool value) => IsEnabled = value;

        /// <summary>
        /// Whether filtered-out items stay in the chart, shown inactive, rather than being taken
        /// out (the GanttViewShowFilteredOutItems toggle, which sets IsEnabled).
        /// </summary>
        public bool A() => IsEnabled;

        /// <summary>
        /// Assigns an underlying <see cref="IGanttControl"/> to read changes from and write changes to.
        /// </summary>
        /// <param name="control"></param>
        protected void SetTimeline(IGanttControl control)
        {
            this.ganttControl = control;

            if (this.ganttControl != null)
            {
                // The chart's visible range is set once when the control is attached.
                this.ComputeTimeRange(out DateTime start, out DateTime end);

                this.ganttControl.SetTimeRange(start, end);
            }
        }

        /// <summary>
        /// Gets the time range covered in the run.
        /// </summary>
        public void ComputeTimeRange(out DateTime start, out DateTime end)
        {
            // End starts at MinValue so any finished record raises it; records still open (EndTime
            // of MaxValue) are skipped so they cannot stretch the range to infinity.
            start = model.ModelStartTime;
            end = DateTime.MinValue;

            foreach (GalteZa.IResourceUsageRecord rUR in model.ResourceUsageLog)
            {
                if (end < rUR.EndTime && rUR.EndTime != DateTime.MaxValue)
                {
                    end = rUR.EndTime;
                }
            }

            foreach (GalteZa.IResourceStateRecord rSR in model.ResourceStateLog)
            {
                if (end < rSR.EndTime && rSR.EndTime != DateTime.MaxValue)
                {
                    end = rSR.EndTime;
                }
            }

            foreach (GalteZa.IResourceCapacityRecord rCR in model.ResourceCapacityLog)
            {
                if (end < rCR.EndTime && rCR.EndTime != DateTime.MaxValue)
                {
                    end = rCR.EndTime;
                }
            }

            foreach (GalteZa.IConstraintRecord cR in model.ConstraintLog)
            {
                if (end < cR.EndTime && cR.EndTime != DateTime.MaxValue)
                {
                    end = cR.EndTime;
                }
            }

            foreach (GalteZa.ITransporterUsageRecord iTUR in model.TransporterUsageLog)
            {
                if (end < iTUR.EndTime && iTUR.EndTime != DateTime.MaxValue)
                {
                    end = iTUR.EndTime;
                }
            }

            foreach (GalteZa.ITaskRecord tR in model.TaskLog)
            {
                if (end < tR.EndTime && tR.EndTime != DateTime.MaxValue)
                {
                    end = tR.EndTime;
                }
            }

            foreach (GalteZa.ITaskStateRecord tSR in model.TaskStateLog)
            {
                if (end < tSR.EndTime && tSR.EndTime != DateTime.MaxValue)
                {
                    end = tSR.EndTime;
                }
            }

            // No finished record in any log: fall back to one day for infinite runs, else the
            // configured model end.
            if (end == DateTime.MinValue)
            {
                if (model.ModelRunInfinite)
                    end = start + TimeSpan.FromDays(1);
                else
                    end = model.ModelEndTime;
            }
        }

        /// <summary>
        /// Gets the time that a frozen model was frozen.
        /// </summary>
        public DateTime GetFreezeTime()
        {
            // A freeze time of zero or less means not frozen, reported as MinValue.
            if (model.ModelFreezeTime > TimeSpan.Zero)
                return model.ModelStartTime + model.ModelFreezeTime;
            else
                return DateTime.MinValue;
        }

        public void SetUserReference(object obj, object value)
        {
            if (obj is ScheduleItemBase item)
                item.SetUserReference(value);
        }

        /// <summary>
        /// Returns the display <see cref="Color"/> for the provided gantt object.
        /// </summary>
        /// <param name="obj">Gantt object</param>
        public virtual Color ColorFor(object obj)
        {
            if (obj is ScheduleItemBase datumProxy)
                return datumProxy.Color;

            return Color.Empty;
        }

        /// <summary>
        /// Returns the display border <see cref="Color"/> for the provided gantt object.
        /// </summary>
        /// <param name="obj">Gantt object</param>
        public virtual Color BorderColorFor(object obj)
        {
            if (obj is ScheduleItemBase datumProxy)
                return datumProxy.BorderColor;

            return Color.Empty;
        }

        /// <summary>
        /// Returns the display text for the provided gantt object.
        /// </summary>
        /// <param name="obj">Gantt object</param>
        public virtual string TextFor(object obj)
        {
            if (obj is ScheduleItemBase datumProxy)
                return datumProxy.Text;

            return null;
        }

        /// <summary>
        /// Whether the object is considered completed (has an end time) or in progress (infinite end time)
        /// </summary>
        /// <param name="obj">Gantt object</param>
        public virtual bool IsCompletedFor(object obj)
        {
            if (obj is ScheduleItemBase datumProxy)
                return datumProxy.IsCompleted;

            return true;
        }

        /// <summary>
        /// Gets the tooltip info for the provided gantt object.
        /// </summary>
        /// <param name="obj">Gantt object</param>
        public virtual TooltipBuilder GetTooltipInfoFor(object obj)
        {
            if (obj is ScheduleItemBase datumProxy)
                return datumProxy.GetTooltipInfo();

            return null;
        }

        public virtual bool CanBeginCreating(object obj)
        {
            return false;
        }

        public virtual void BeginCreatingCompleted(object obj, DateTime startTime, DateTime endTime)
        {
        }

        /// <summary>
        /// Gets or adds the appropriate row object using the hierarchical path provided.
        /// </summary>
        /// <param name="path">The path of the row.</param>
        protected GridRowNode FindOrAddRow(string path)
        {
            // Null, empty or blank paths produce no row.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            GridRowNode rowObj = null;
            GridRowNode result = null;

            // Segments split on backslash; blank segments (from leading, trailing or doubled
            // separators) are skipped, so "A\\B\" resolves as A then B.
            string[] splits = path.Split('\\');

            // If every segment is blank the result stays null.
            for (int i = 0; i < splits.Length; ++i)
            {
                string str = splits[i];

                if (string.IsNullOrWhiteSpace(str))
                {
                    continue;
                }

                // If we're at the top of the chart
                if (rowObj == null)
                {
                    // if no row root found
                    if (!this.rootRows.TryGetValue(str, out result))
                    {
                        result = new GridRowNode(str);

                        // Root rows are keyed by segment name, so repeated paths reuse the same
                        // row rather than adding duplicates.
                        result.rowHandle = this.ganttControl.AddRootRow(str, result, true);

                        // Each row gets its own layer, used for its summary bar and for per-row
                        // visibility and clearing.
                        result.layerHandle = this.ganttControl.DefineLayerOn(result.rowHandle, 17);

                        this.rootRows.Add(str, result);
                    }
                }
                // Otherwise start creating the lower level of the tree structure
                else if (!rowObj.children.TryGetValue(str, out result))
                {
                    result = new GridRowNode(str);
                    result.rowHandle = this.ganttControl.AddSubRowTo(rowObj.rowHandle, str, result, true);
                    result.layerHandle = this.ganttControl.DefineLayerOn(result.rowHandle, 17);

                    rowObj.children.Add(str, result);
                    // Parent link lets RemoveRowIfEmpty walk upward.
                    result.parent = rowObj;
                }

                rowObj = result;
            }

            return result;
        }

        /// <summary>
        /// Removes a given row object. You may want to remove rows when the time item it represented has been updated, moved to a different row, or deleted.
        /// </summary>
        /// <param name="row">The row object</param>
        protected void RemoveRowIfEmpty(GridRowNode row)
        {
            // only rows without time items and child rows are removed
            if (row.attachedItems.Count == 0 && row.children.Count == 0)
            {
                this.ganttControl.RemoveRow(row.rowHandle);

                if (row.parent == null)
                {
                    this.rootRows.Remove(row.GetName());
                }
                else
                {
                    // Detach from the parent before checking it, otherwise the parent still counts
                    // this row as a child and is never removed.
                    row.parent.children.Remove(row.GetName());
                    RemoveRowIfEmpty(row.parent);
                    row.parent = null;
                }
            }
        }

        /// <summary>
        /// Clears all rows and child layers and forgets the root rows.
        /// </summary>
        protected void ClearTimeline(IGanttControl control)
        {
            RebindRows(control);
            // Layers are cleared before the map is forgotten; the chart rows themselves are not
            // removed here.
            this.rootRows.Clear();
        }

        /// <summary>
        /// Clears the time items of the root rows and all recursive child rows.
        /// </summary>
        /// <param name="control">The gantt chart to update with</param>
        protected void RebindRows(IGanttControl control)
        {
            foreach (GridRowNode row in this.rootRows.Values)
                row.ClearTimeItems(control);
        }

        /// <summary>
        /// Updates the content of the root rows and all recursive child rows.
        /// </summary>
        /// <param name="control">The gantt chart to update with</param>
        protected void RefreshRows(IGanttControl control)
        {
            foreach (GridRowNode row in this.rootRows.Values)
                row.Refresh(control);
        }

        /// <summary>
        /// Manages the visibilities of all rows and their child time items.
        /// </summary>
        /// <param name="row">Gantt row to set visibility on</param>
        /// <param name="visible">Whether the time item is visible</param>
        private void SetRowVisibility(GridRowNode row, bool visible)
        {
            this.ganttControl.SetLayerVisibility(row.layerHandle, visible);

            foreach (GridRowNode child in row.children.Values)
                SetRowVisibility(child, visible);
        }

        /// <summary>
        /// Sets the visibilities of all rows and their child time items.
        /// </summary>
        /// <param name="visible">Whether the time item is visible</param>
        protected void SetAllVisibility(bool visible)
        {
            foreach (GridRowNode row in this.rootRows.Values)
                SetRowVisibility(row, visible);
        }

        /// <summary>
        /// Called with the consolidated list of gantt records.
        /// </summary>
        /// <param name="items">The consolidated list of gantt records.</param>
        public virtual void OnItemsChanged(IEnumerable<object> items)
        {
        }

        /// <summary>
        /// Gets the user reference for a given object inside the gantt chart.
        /// </summary>
        /// <param name="obj">Object of which a user reference is being assessed</param>
        /// <param name="proxy">The proxy object.</param>
        public virtual object GetUserReferenceForObject(object obj, ScheduleItemBase proxy)
        {
            return obj;
        }

        /// <summary>
        /// Shows the time items whose records are active and hides all others.
        /// </summary>
        /// <param name="records">Collection of all records that should be considered active.</param>
        /// <param name="containers">Collection of containers to search through</param>
        /// <param name="getCollections">Returns the collection of gantt item collections belonging to a container</param>
        /// <param name="getRecord">Returns the original record from the gantt item</param>
        protected void SetTimeItemsVisibility<TRecord, TProxy, TContainer>(
            IEnumerable<TRecord> records,
            IEnumerable<TContainer> containers,
            Func<TContainer, IEnumerable<IEnumerable<TProxy>>> getCollections,
            Func<TProxy, TRecord> getRecord)
            where TProxy : ScheduleItemBase
        {
            // Records are put in a set so each proxy lookup is constant time; records are compared
            // by their own equality.
            HashSet<TRecord> hashSet = new HashSet<TRecord>(records);

            foreach (TContainer container in containers)
            {
                foreach (IEnumerable<TProxy> collection in getCollections(container))
                {
                    foreach (TProxy proxy in collection)
                    {
                        // Every proxy is either shown or hidden; one whose record is absent from
                        // records is hidden.
                        this.ganttControl.SetTimeItemVisibility(proxy.GetUserReference(), hashSet.Contains(getRecord(proxy)));
                    }
                }
            }
        }

        /// <summary>
        /// Tree structure for capturing hierarchical rows in gantt chart. Contains mapping of all child rows and all child time items
        /// </summary>
        public class GridRowNode
        {
            private string name;
            public object rowHandle;
            public object layerHandle;
            public GridRowNode parent;
            /// <summary>
            /// Holds at most one summary bar, rebuilt on each Refresh.
            /// </summary>
            private readonly List<TimeRangeReport> summaryItems = new List<TimeRangeReport>();
            public readonly Dictionary<string, GridRowNode> children = new Dictionary<string, GridRowNode>();
            /// <summary>
            /// Items placed on this row; any item here keeps the row from being removed as empty.
            /// </summary>
            public readonly HashSet<object> attachedItems = new HashSet<object>();

            public GridRowNode(string name)
            {
                this.SetName(name);
            }

            public string GetName()
            {
                return this.name;
            }
            private void SetName(string value)
            {
                this.name = value;
            }

            /// <summary>
            /// Gets the total time span covered by the summary items of this row.
            /// </summary>
            internal TimeRange GetSummaryRange()
            {
                // With no summary items this stays Empty, which is invalid and so adds nothing to
                // a parent's union.
                TimeRange hq = TimeRange.Empty;

                foreach (TimeRangeReport timeItemDatumProxy in this.summaryItems)
                {
                    hq = hq.Extend(timeItemDatumProxy.StartTime).Extend(timeItemDatumProxy.EndTime);
                }

                return hq;
            }

            internal void Refresh(IGanttControl control)
            {
                // The summary spans every child summary and every attached item that provides a
                // range.
                TimeRange hq = TimeRange.Empty;

                foreach (GridRowNode child in children.Values)
                {
                    child.Refresh(control);

                    hq = hq.Union(child.GetSummaryRange());
                }

                foreach (object o in attachedItems)
                {
                    if (o is ISummaryRangeProvider provider)
                        hq = hq.Union(provider.GetSummaryTimeRange());
                }

                summaryItems.Clear();

                // The old summary bar is cleared before a new one is added, so bars do not pile
                // up.
                if (control != null)
                    control.ClearLayer(layerHandle);

                // No bar is drawn when nothing contributed a span or the span has zero length.
                if (hq.IsValid())
                {
                    TimeRangeReport hySP = new TimeRangeReport(null)
                    {
                        StartTime = hq.GetStart(),
                        EndTime = hq.GetEnd()
                    };
                    summaryItems.Add(hySP);

                    // With no control the bar is still recorded but has no chart handle.
                    hySP.SetUserReference(control != null ? control.AddTimeItemToLayer(layerHandle, hySP, hySP.StartTime, hySP.EndTime) : null);
                }
            }

            /// <summary>
            /// Removes all child time items, recursively through the child rows
            /// </summary>
            internal void ClearTimeItems(IGanttControl control)
            {
                foreach (KeyValuePair<string, GridRowNode> kvp in children)
                    kvp.Value.ClearTimeItems(control);

                summaryItems.Clear();

                if (control != null)
                    control.ClearLayer(layerHandle);
            }
        }
    }
}
