/*
 * Holds one request's summary items beneath a resource schedule: summary-kind usage, transporter
 * and constraint items. Each item is drawn on the owner chart when the matching layer handle is
 * set. Its time range grows with every item added, and ResourceSchedule unions that range into its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using Annotations;
using Helpers;
using App.OwnerGantt;
using GanttHost = App.Interop.IModelResults;

namespace App.Tables.Columns
{
    internal class ResourceSummary : IDisposable, ISummaryTimeRangeSource, ISummaryRow
    {
        private readonly string summaryId;
        private readonly GanttHost host;
        private readonly OwnerGanttChart chart;
        private readonly ResourceSchedule schedule;

        internal object resourceLayer;
        internal object usageLayer;
        internal object auxiliaryLayer;
        internal object constraintLayer;

        private bool disposed;

        public readonly List<ResourceUsageItem> resourceUsages = new List<ResourceUsageItem>();
        public readonly List<ConstraintView> constraintUsages = new List<ConstraintView>();
        public readonly List<EntityTimeline> disposables = new List<EntityTimeline>();
        public readonly List<TransporterUsageProxy> transporterUsages = new List<TransporterUsageProxy>();

        /// <summary>
        /// Starts empty and is widened by every usage, transporter and constraint item added,
        /// whether or not the item is drawn.
        /// </summary>
        private TimeRange summaryTimeRange = TimeRange.Empty;

        internal ResourceSummary(string summaryId, GanttHost host, OwnerGanttChart chart, ResourceSchedule schedule)
        {
            this.summaryId = summaryId;
            this.host = host;
            this.chart = chart;
            this.schedule = schedule;
        }

        internal void AddResourceUsage(IResourceUsageRecord record, IEnumerable<TimeRange> timeRanges, bool addToCollection)
        {
            // Usage whose owner and resource names match, ignoring case, is skipped and leaves the
            // range unchanged.
            if (StringExtensions.EqualsIgnoreCaseOrdinal(record.OwnerName, record.ResourceName)) return;

            var item = new ResourceUsageItem(record, host, UsageViewKind.Summary, timeRanges);
            summaryTimeRange = summaryTimeRange.Extend(item.StartTime).Extend(item.EndTime);

            if (addToCollection) resourceUsages.Add(item);
            if (usageLayer != null)
                item.SetUserReference(chart.AddTimeItemToLayer(usageLayer, item, item.StartTime, item.EndTime));
        }

        internal ResourceUsageItem FindResourceUsage(IResourceUsageRecord record)
        {
            return resourceUsages.FirstOrDefault(item => ReferenceEquals(item.GetUserReference(), record));
        }

        internal void AddConstraint(IConstraintRecord record, bool addToCollection)
        {
            var item = new ConstraintView(record, host, RowLayerKind.SummaryConstraint, false);
            // Unlike in ResourceSchedule and ResourceRow, constraints here widen the summary range
            // too.
            summaryTimeRange = summaryTimeRange.Extend(item.StartTime).Extend(item.EndTime);

            if (addToCollection) constraintUsages.Add(item);
            if (constraintLayer != null)
                item.SetUserReference(chart.AddTimeItemToLayer(constraintLayer, item, item.StartTime, item.EndTime));
        }

        internal void AddTransporterUsage(ITransporterUsageRecord record, bool addToCollection)
        {
            var item = new TransporterUsageProxy(record, host, TransporterUsageKind.Summary);
            summaryTimeRange = summaryTimeRange.Extend(item.StartTime).Extend(item.EndTime);

            if (addToCollection) transporterUsages.Add(item);
            // Transporter items share usageLayer with resource usages.
            if (usageLayer != null)
                item.SetUserReference(chart.AddTimeItemToLayer(usageLayer, item, item.StartTime, item.EndTime));
        }

        public TimeRange GetSummaryTimeRange()
        {
            return summaryTimeRange;
        }

        ~ResourceSummary()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls do nothing, and the finalizer path does no cleanup.
            if (disposed) return;

            if (disposing)
            {
                // Each layer handle is cleared and then set to null, so later Add calls only
                // collect items.
                chart.ClearLayer(usageLayer);
                usageLayer = null;

                chart.ClearLayer(constraintLayer);
                constraintLayer = null;

                resourceUsages.Clear();
            }

            disposed = true;
        }
    }
}
