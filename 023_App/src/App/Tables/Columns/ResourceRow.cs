/*
 * Holds the chart data for one resource row. It turns incoming state, capacity, usage, constraint
 * and transporter records into bar items, keeps them in lists, and places each one on a chart
 * layer when that layer's handle is set. Callers set the layer handles and then feed records
 * through the Add methods, using the Find methods to look items up by record identity.
 * ClearAllLayers empties the layers, lists and running values before a reload. Dispose detaches
 * from the resource record and releases the exception data sources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalteZa;
using Annotations;
using Helpers;
using App.OwnerGantt;
using GanttHost = App.Interop.IModelResults;
using IResourceRecord = App.Interop.IScheduleObject;

namespace App.Tables.Columns
{
    /// <summary>
    /// A row built from a record follows that record's property changes until it is disposed. A row
    /// built from a name keeps the name and an optional static record, and it never subscribes.
    /// </summary>
    internal class ResourceRow : INotifyPropertyChanged, IDisposable, ISummaryTimeRangeSource
    {
        private readonly ResourceGanttView ganttView;
        private readonly string name;
        private readonly IResourceRecord resource;
        internal bool showAvailability;
        private bool? workScheduleFlag;
        internal bool showUtilization;
        private ResourceGanttView.GanttViewTransporterRidersVisibility ridersVisibility;
        private readonly GanttHost host;
        private ResourceGanttChart chart;
        internal bool hasResourceUsage;
        internal bool hasTransporterUsage;
        private bool isLoaded;

        /// <summary>
        /// Created by the host from the record's exception lists, and only in the record
        /// constructor. Named rows leave these null, and Dispose disposes them and sets them back
        /// to null.
        /// </summary>
        internal ExceptionsDataSource<object> workDayExceptions;
        internal ExceptionsDataSource<object> workPeriodExceptions;

        /// <summary>
        /// These are opaque handles returned by the chart. A null handle means that layer is not
        /// shown, so the Add methods still build items and may collect them, but they place
        /// nothing.
        /// </summary>
        internal object usageLayer;
        internal object resourceUsageLayer;
        internal object constraintLayer;
        internal object transporterLayer;
        internal object spareLayer1;
        internal object riderLayer;
        internal object spareLayer2;
        internal object stateLayer;
        internal object stateChangeLayer;
        internal object spareLayer3;
        internal object capacityLayer;
        internal object spareLayer4;
        internal object constraintBoundLayer;
        internal object spareLayer5;
        internal object spareLayer6;
        internal object spareLayer7;
        internal object spareLayer8;
        internal object spareLayer9;
        internal object ridersLayer;
        internal object timeWindowLayer;

        internal string displayCategory;
        internal string staticDisplayName;
        /// <summary>
        /// Largest CapacityScheduled seen since the last ClearAllLayers, which resets it to 0.
        /// CapacityBar.GetMaxCapacity reads this field live.
        /// </summary>
        internal double maxCapacity;
        internal TimelineBase.RowNode timeAxis;

        private bool disposed;

        /// <summary>
        /// Chains to the private constructor first, so host, chart and view are set before the host
        /// builds the exception data sources below.
        /// </summary>
        internal ResourceRow(IResourceRecord resource, GanttHost host, ResourceGanttChart chart, ResourceGanttView ganttView)
            : this(host, chart, ganttView)
        {
            this.resource = resource;
            var notifier = this.resource as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += OnResourcePropertyChanged;

            workDayExceptions = this.host.CreateWorkDayExceptionsDataSource(resource.WorkDayExceptions);
            workPeriodExceptions = this.host.CreateWorkPeriodExceptionsDataSource(resource.WorkPeriodExceptions);
            displayCategory = resource.DisplayCategory;
            staticDisplayName = resource.StaticDisplayName;
        }

        /// <summary>
        /// Named rows get no exception data sources and no change subscription.
        /// </summary>
        internal ResourceRow(string name, IResourceRecord staticInstance, GanttHost host, ResourceGanttChart chart,
                             ResourceGanttView ganttView)
            : this(host, chart, ganttView)
        {
            this.name = name;
            resource = staticInstance;
        }

        /// <summary>
        /// Utilization of the last capacity bar placed on the chart. It is NaN until the first
        /// placement, and ClearAllLayers resets it to NaN.
        /// </summary>
        private double lastUtilization = double.NaN;
        /// <summary>
        /// Covers resource and transporter usages only. State, capacity and constraint items never
        /// widen it.
        /// </summary>
        private TimeRange summaryTimeRange = TimeRange.Empty;

        public readonly List<ResourceUsageItem> resourceUsages = new List<ResourceUsageItem>();
        public readonly List<StateBar> stateChanges = new List<StateBar>();
        public readonly List<StateChangeBar> stateUsages = new List<StateChangeBar>();
        public readonly List<CapacityBar> capacityBars = new List<CapacityBar>();
        public readonly List<ConstraintView> constraintUsages = new List<ConstraintView>();
        public readonly List<TransporterUsageProxy> transporterUsages = new List<TransporterUsageProxy>();
        public readonly List<EntityTimeline> disposables = new List<EntityTimeline>();
        private readonly List<ResourceRow> childRows = new List<ResourceRow>();
        private readonly List<ChartRow> childRecords = new List<ChartRow>();

        private ResourceRow(GanttHost host, ResourceGanttChart chart, ResourceGanttView ganttView)
        {
            this.host = host;
            this.chart = chart;
            this.ganttView = ganttView;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal bool? GetWorkScheduleFlag()
        {
            return workScheduleFlag;
        }

        internal void SetWorkScheduleFlag(bool? value)
        {
            workScheduleFlag = value;
        }

        internal ResourceGanttView.GanttViewTransporterRidersVisibility GetRidersVisibility()
        {
            return ridersVisibility;
        }

        internal void SetRidersVisibility(ResourceGanttView.GanttViewTransporterRidersVisibility value)
        {
            ridersVisibility = value;
        }

        [DisplayName("Resource")]
        public string ResourceName
        {
            // Prefers the given name, whereas GetObjectName prefers the record's ObjectName. The
            // two results differ only for a named row that also has a record with a different
            // name.
            get { return name ?? resource?.ObjectName; }
        }

        public IResourceRecord GetResource()
        {
            return resource;
        }

        public string GetObjectName()
        {
            return resource?.ObjectName ?? name;
        }

        private void OnResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to "Name" is forwarded, and it is forwarded as a change to
            // ResourceName.
            if (StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, "Name"))
                RaisePropertyChanged(nameof(ResourceName));
        }

        /// <summary>
        /// Skipping null handles lets ClearAllLayers run on rows whose layers were never created.
        /// </summary>
        internal void ClearLayerOf(object layer)
        {
            if (layer != null)
                chart.ClearLayer(layer);
        }

        internal void ClearAllLayers()
        {
            ClearLayerOf(resourceUsageLayer);
            ClearLayerOf(stateLayer);
            ClearLayerOf(stateChangeLayer);
            ClearLayerOf(capacityLayer);
            // Resetting this means the first capacity bar of the next load gets NaN instead of a
            // value from before the clear.
            lastUtilization = double.NaN;
            ClearLayerOf(constraintBoundLayer);
            ClearLayerOf(transporterLayer);
            ClearLayerOf(riderLayer);

            // Each timeline is cleared here rather than disposed, and the Clear below then empties
            // the list. A later Dispose therefore finds none of these timelines.
            foreach (var timeline in disposables)
                timeline.ClearAll();

            summaryTimeRange = TimeRange.Empty;
            resourceUsages.Clear();
            hasResourceUsage = false;
            stateChanges.Clear();
            stateUsages.Clear();
            capacityBars.Clear();
            constraintUsages.Clear();
            hasTransporterUsage = false;
            transporterUsages.Clear();
            maxCapacity = 0d;
            disposables.Clear();
        }

        internal void AddStateChange(IResourceStateRecord record, bool addToCollection)
        {
            // StateBar items go to stateChanges and stateLayer. AddStateUsage, by contrast, puts
            // StateChangeBar items into stateUsages and stateChangeLayer.
            var item = new StateBar(record, host);
            if (addToCollection) stateChanges.Add(item);
            // When addToCollection is false and there is no layer, the item is built and then
            // simply dropped.
            if (stateLayer == null) return;

            // The handle the chart returns for the placed item is stored back on the item.
            item.SetUserReference(chart.AddTimeItemToLayer(stateLayer, item, item.StartTime, item.EndTime));
        }

        internal void AddStateUsage(IResourceStateRecord record, bool addToCollection)
        {
            var item = new StateChangeBar(record, host);
            if (addToCollection) stateUsages.Add(item);
            if (stateChangeLayer == null) return;

            item.SetUserReference(chart.AddTimeItemToLayer(stateChangeLayer, item, item.StartTime, item.EndTime));
        }

        internal void AddCapacity(IResourceCapacityRecord record, bool addToCollection)
        {
            // The maximum is tracked whether or not the layer exists. For example, scheduled
            // capacities of 2, 5 and 3 leave maxCapacity at 5.
            if (record.CapacityScheduled > maxCapacity)
                maxCapacity = record.CapacityScheduled;

            // The new bar receives the utilization of the previously placed bar. For example, if
            // the last placed bar had CapacityUtilized 0.8, this bar's GetItem returns 0.8.
            var item = new CapacityBar(record, this, host, lastUtilization);
            if (addToCollection) capacityBars.Add(item);
            if (capacityLayer == null) return;

            item.SetUserReference(chart.AddTimeItemToLayer(capacityLayer, item, item.StartTime, item.EndTime));
            // Updated only after a placement, so bars added while capacityLayer is null do not
            // move the chain forward.
            lastUtilization = item.GetUserReference().CapacityUtilized;
        }

        internal void AddResourceUsage(IResourceUsageRecord record, IEnumerable<TimeRange> timeRanges, bool addToCollection)
        {
            // Records whose owner and resource names match, ignoring case, produce no item, leave
            // the range unchanged and do not set hasResourceUsage.
            if (StringExtensions.EqualsIgnoreCaseOrdinal(record.OwnerName, record.ResourceName)) return;

            var item = new ResourceUsageItem(record, host, UsageViewKind.Resource, timeRanges);
            // Both endpoints are passed to Extend. The usage flag is set before the layer check,
            // so callers see usage even when no layer is shown.
            summaryTimeRange = summaryTimeRange.Extend(item.StartTime).Extend(item.EndTime);
            hasResourceUsage = true;

            if (addToCollection) resourceUsages.Add(item);
            if (resourceUsageLayer == null) return;

            item.SetUserReference(chart.AddTimeItemToLayer(resourceUsageLayer, item, item.StartTime, item.EndTime));
        }

        internal ResourceUsageItem FindResourceUsage(IResourceUsageRecord record)
        {
            // Matching is by reference identity against each item's user reference, not by value.
            // The first match is returned, or null if there is none.
            return resourceUsages.FirstOrDefault(item => ReferenceEquals(item.GetUserReference(), record));
        }

        internal void AddConstraint(IConstraintRecord record, bool addToCollection)
        {
            var item = new ConstraintView(record, host, RowLayerKind.ResourceConstraint, false);
            if (addToCollection) constraintUsages.Add(item);
            if (constraintBoundLayer == null) return;

            item.SetUserReference(chart.AddTimeItemToLayer(constraintBoundLayer, item, item.StartTime, item.EndTime));
        }

        internal ConstraintView FindConstraint(IConstraintRecord record)
        {
            return constraintUsages.FirstOrDefault(item => ReferenceEquals(item.GetItem(), record));
        }

        internal void AddTransporterUsage(ITransporterUsageRecord record, bool addToCollection)
        {
            var item = new TransporterUsageProxy(record, host, TransporterUsageKind.Resource);
            summaryTimeRange = summaryTimeRange.Extend(item.StartTime).Extend(item.EndTime);
            hasTransporterUsage = true;

            if (addToCollection) transporterUsages.Add(item);
            if (transporterLayer == null) return;

            // When the riders visibility has the enum's default value, the item goes to
            // transporterLayer. Any other value sends it to riderLayer.
            var layer = GetRidersVisibility() == default(ResourceGanttView.GanttViewTransporterRidersVisibility)
                            ? transporterLayer
                            : riderLayer;
            item.SetUserReference(chart.AddTimeItemToLayer(layer, item, item.StartTime, item.EndTime));
        }

        internal TransporterUsageProxy FindTransporterUsage(ITransporterUsageRecord record)
        {
            return transporterUsages.FirstOrDefault(item => ReferenceEquals(item.GetItem(), record));
        }

        internal void SetTimeWindow(DateTime? start, DateTime? end)
        {
            // Without a window layer, the call does nothing.
            if (timeWindowLayer == null) return;

            // The previous window is always removed, so passing a null start or end hides it and
            // adds nothing new.
            chart.ClearLayer(timeWindowLayer);
            if (start.HasValue && end.HasValue)
            {
                var entry = new TimedEntry(null) { StartTime = start.Value, EndTime = end.Value };
                chart.AddTimeItemToLayer(timeWindowLayer, entry, entry.StartTime, entry.EndTime);
            }
        }

        internal bool? GetIsWorkScheduleCapacity()
        {
            // Returns null when the row has no record.
            return resource?.CapacityTypeIsWorkSchedule;
        }

        internal bool GetIsLoaded()
        {
            return isLoaded;
        }

        internal void SetIsLoaded(bool value)
        {
            isLoaded = value;
        }

        internal bool HasRiders()
        {
            // Requires a riders layer. Record rows, which have no name, qualify immediately, while
            // named rows qualify only after SetIsLoaded(true).
            return (name == null || GetIsLoaded()) && ridersLayer != null;
        }

        public TimeRange GetSummaryTimeRange()
        {
            return summaryTimeRange;
        }

        internal List<ResourceRow> GetChildRows()
        {
            return childRows;
        }

        internal List<ChartRow> GetChildRecords()
        {
            return childRecords;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        ~ResourceRow()
        {
            // The finalizer path only sets the disposed flag; managed cleanup runs only through
            // Dispose().
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // After the first call, further calls do nothing.
            if (disposed) return;

            if (disposing)
            {
                // Unsubscribes first, so a later Name change on the record cannot raise events
                // from a disposed row.
                var notifier = resource as INotifyPropertyChanged;
                if (notifier != null)
                    notifier.PropertyChanged -= OnResourcePropertyChanged;

                resourceUsages.Clear();
                hasResourceUsage = false;
                stateChanges.Clear();
                stateUsages.Clear();
                capacityBars.Clear();
                constraintUsages.Clear();
                hasTransporterUsage = false;
                transporterUsages.Clear();

                // Each exception source is set to null after it is disposed, so it cannot be
                // released a second time through these fields.
                if (workPeriodExceptions != null)
                {
                    workPeriodExceptions.Dispose();
                    workPeriodExceptions = null;
                }

                if (workDayExceptions != null)
                {
                    workDayExceptions.Dispose();
                    workDayExceptions = null;
                }

                // Disposes only the timelines still in the list; ClearAllLayers empties that list.
                foreach (var timeline in disposables)
                    timeline.Dispose();
            }

            disposed = true;
        }
    }
}
