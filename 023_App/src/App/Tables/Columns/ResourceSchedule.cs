/*
 * Collects the main-row data for a resource on the owner Gantt chart. This includes summary-kind
 * usage, transporter and constraint items, per-request summaries, and target markers. Items are
 * placed through the owner chart on whichever layers have handles, and the builder fills in a risk
 * cell for each target. SetTargets rebuilds the target markers and remembers the targets;
 * RefreshAll later redraws those markers and risk cells without rebuilding the markers. The
 * summary time range combines this row's usages with the range of every registered summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using Annotations;
using Helpers;
using App.OwnerGantt;
using GanttHost = App.Interop.IModelResults;
using ITargetRiskRecord = App.Interop.IResultTarget;

namespace App.Tables.Columns
{
    //This class represents data that is collected for the main section of the Resource row in the Gantt chart
    internal class ResourceSchedule : IDisposable, ISummaryTimeRangeSource
    {
        /// <summary>
        /// The identifier and category are passed unchanged to every RiskItem built here.
        /// </summary>
        private readonly string exprId;
        private readonly string categoryName;
        private readonly GanttHost ctx;
        /// <summary>
        /// The owner chart used for every layer add and clear in this class.
        /// </summary>
        private readonly OwnerGanttChart exprResultsQuery;
        private readonly OwnerGanttBuilder ganttBuilder;
        /// <summary>
        /// Targets from the last SetTargets call, kept exactly as given, so RefreshAll enumerates
        /// the same sequence again.
        /// </summary>
        private IEnumerable<ITargetRiskRecord> _resourceKPIs;

        internal ResourceSchedule(string exprId, string categoryName, GanttHost ctx,
                                  OwnerGanttChart exprResultsQuery, OwnerGanttBuilder ganttBuilder)
        {
            this.exprId = exprId;
            this.categoryName = categoryName;
            this.ctx = ctx;
            this.exprResultsQuery = exprResultsQuery;
            this.ganttBuilder = ganttBuilder;
        }

        //allocations of this resource
        public List<ResourceUsageItem> resourceUsages = new List<ResourceUsageItem>();
        public List<TransporterUsageProxy> transporterUsages = new List<TransporterUsageProxy>();
        public List<ConstraintView> constraintUsages = new List<ConstraintView>();

        /// <summary>
        /// Markers placed on targetDateDetailLayer: the requirement line and the bound lines.
        /// </summary>
        private readonly List<RiskItem> lowerBoundPlotPts = new List<RiskItem>();
        /// <summary>
        /// Risk strips placed on detailTargetBoundsLayer.
        /// </summary>
        private readonly List<RiskItem> upperBoundPlotPts = new List<RiskItem>();

        //summaries
        private Dictionary<string, ResourceSummary> AllocationRequestRecords = new Dictionary<string, ResourceSummary>();
        /// <summary>
        /// Every summary passed to AddSummary, in order, including ones whose request id repeats.
        /// The dictionary keeps only the latest summary for each id.
        /// </summary>
        public readonly List<ResourceSummary> summaries = new List<ResourceSummary>();
        public readonly List<EntityTimeline> disposables = new List<EntityTimeline>();

        /// <summary>
        /// This handle is passed to the builder's SetUtilizationCell for each target's risk value.
        /// </summary>
        internal object riskLayer;
        /// <summary>
        /// Receives both resource usages and transporter usages.
        /// </summary>
        internal object usageLayer;
        internal object resourceUsageLayer;
        internal object constraintLayer;
        internal object transporterLayer;
        private object targetDateDetailLayer;
        private object detailTargetBoundsLayer;
        internal TimelineBase.RowNode timeAxis;

        private bool disposed;
        /// <summary>
        /// Widened by usage and transporter items only; constraints never extend it.
        /// </summary>
        private TimeRange summaryTimeRange = TimeRange.Empty;

        public string GetExprId()
        {
            return exprId;
        }

        public string GetCategoryName()
        {
            return categoryName;
        }

        internal void AddResourceUsage(IResourceUsageRecord rueInstance, IEnumerable<TimeRange> tu,
                                       bool                 addToCollection)
        {
            // Self-owned usage, where the owner and resource names match ignoring case, is skipped
            // entirely.
            if (StringExtensions.EqualsIgnoreCaseOrdinal(rueInstance.OwnerName, rueInstance.ResourceName)) return;

            // Built with the Summary kind, whereas resource rows build their items with the
            // Resource kind.
            var riViewModel = new ResourceUsageItem(rueInstance, ctx, UsageViewKind.Summary, tu);
            summaryTimeRange = summaryTimeRange.Extend(riViewModel.StartTime).Extend(riViewModel.EndTime);

            if (addToCollection) resourceUsages.Add(riViewModel);
            // Without a usage layer, the item is only collected (when asked) and is not drawn.
            if (usageLayer != null)
                riViewModel.SetUserReference(exprResultsQuery.AddTimeItemToLayer(usageLayer, riViewModel,
                                                                                 riViewModel.StartTime, riViewModel.EndTime));
        }
        internal ResourceUsageItem FindResourceUsage(IResourceUsageRecord rue)
        {
            // Matches by identity against each item's user reference, and returns null when
            // nothing matches.
            return resourceUsages.FirstOrDefault(ri => ReferenceEquals(ri.GetUserReference(), rue));
        }
        internal ResourceSummary GetSummary(string reqId)
        {
            ResourceSummary retVal;
            // TryGetValue leaves retVal null when reqId is unknown, so callers get null rather
            // than an exception.
            AllocationRequestRecords.TryGetValue(reqId, out retVal);
            return retVal;
        }
        internal void AddSummary(string reqId, ResourceSummary reqViewModel)
        {
            // The list grows on every call, while the map entry for reqId is overwritten. A
            // repeated id therefore leaves both summaries in the list.
            summaries.Add(reqViewModel);
            AllocationRequestRecords[reqId] = reqViewModel;
        }
        #region transporter records
        internal void AddTransporterUsage(ITransporterUsageRecord tue, bool addToCollection)
        {
            var usageRecordVM = new TransporterUsageProxy(tue, ctx, TransporterUsageKind.Summary);
            summaryTimeRange = summaryTimeRange.Extend(usageRecordVM.StartTime).Extend(usageRecordVM.EndTime);

            if (addToCollection) transporterUsages.Add(usageRecordVM);
            if (usageLayer != null)
                usageRecordVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(usageLayer,
                                                                                   usageRecordVM, usageRecordVM.StartTime,
                                                                                   usageRecordVM.EndTime));
        }
        internal TransporterUsageProxy FindTransporterUsage(ITransporterUsageRecord tue)
        {
            return transporterUsages.FirstOrDefault(irr => ReferenceEquals(irr.GetItem(), tue));
        }
        #endregion
        #region constraint summary records
        internal void AddConstraint(IConstraintRecord crInstance, bool addToCollection)
        {
            var irViewModel = new ConstraintView(crInstance, ctx, RowLayerKind.SummaryConstraint,
                                                 false);
            if (addToCollection) constraintUsages.Add(irViewModel);
            if (constraintLayer != null)
                irViewModel.SetUserReference(exprResultsQuery.AddTimeItemToLayer(constraintLayer, irViewModel,
                                                                    irViewModel.StartTime, irViewModel.EndTime));
        }

        internal ConstraintView FindConstraint(IConstraintRecord cr)
        {
            return constraintUsages.FirstOrDefault(ci => ReferenceEquals(ci.GetItem(), cr));
        }
        #endregion

        #region target bounds records
        private void ClearLowerBoundTargets()
        {
            // With no layer handle, there is nothing to redraw.
            if (targetDateDetailLayer == null) return;

            // The layer is cleared and every stored marker is placed again, which also refreshes
            // each marker's user reference to the new chart item.
            exprResultsQuery.ClearLayer(targetDateDetailLayer);
            foreach (var kpi in lowerBoundPlotPts)
                kpi.SetUserReference(exprResultsQuery.AddTimeItemToLayer(targetDateDetailLayer, kpi, kpi.StartTime, kpi.EndTime));
        }

        private void ClearUpperBoundTargets()
        {
            if (detailTargetBoundsLayer == null) return;

            // Same redraw as above, applied to the risk strips and their layer.
            exprResultsQuery.ClearLayer(detailTargetBoundsLayer);
            foreach (var kpi in upperBoundPlotPts)
                kpi.SetUserReference(exprResultsQuery.AddTimeItemToLayer(detailTargetBoundsLayer, kpi, kpi.StartTime, kpi.EndTime));
        }
        public TimeRange GetSummaryTimeRange()
        {
            // Computed on every call by unioning this row's own range with each summary's range.
            // Summaries added later are therefore included without extra bookkeeping.
            var retVal = summaryTimeRange;
            foreach (var usageRec in summaries)
                retVal = retVal.Union(usageRec.GetSummaryTimeRange());
            return retVal;
        }

        internal void SetTargets(IEnumerable<ITargetRiskRecord> kpis)
        {
            // Old markers are removed from both lists and both layers before the new targets are
            // added.
            lowerBoundPlotPts.Clear();
            exprResultsQuery.ClearLayer(targetDateDetailLayer);
            upperBoundPlotPts.Clear();
            exprResultsQuery.ClearLayer(detailTargetBoundsLayer);

            // Each date-time target can add up to three markers to the first list and two strips
            // to the second.
            foreach (var kpi in kpis) AddResourceKPI(kpi);

            _resourceKPIs = kpis;
        }
        private void AddResourceKPI(ITargetRiskRecord kpi)
        {
            // Targets that are not OK, or that have no plan value, add nothing at all, not even a
            // risk cell.
            if (!kpi.IsOk)
                return;

            if (double.IsNaN(kpi.PlanValue))
                return;

            // Only date-time targets get markers; other targets go straight to the risk cell
            // below.
            if (kpi.IsDateTimeTarget)
            {
                //LOWER BOUND
                var lowerReqKpiVM = new RiskItem(kpi, KpiLineStyles.LowerRequirement,
                                                 exprId, categoryName, ctx);
                lowerBoundPlotPts.Add(lowerReqKpiVM);
                if(targetDateDetailLayer != null)
                    lowerReqKpiVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(targetDateDetailLayer, lowerReqKpiVM,
                                                                 lowerReqKpiVM.StartTime, lowerReqKpiVM.EndTime));

                // A bound that is NaN or infinite gets neither its line nor its risk strip. For
                // example, a finite LowerBound with a NaN UpperBound yields the requirement and
                // lower-bound lines plus one strip.
                if (!double.IsNaN(kpi.LowerBound) && !double.IsInfinity(kpi.LowerBound))
                {
                    var lowerBoundKpiVM = new RiskItem(kpi, KpiLineStyles.LowerBound,
                                                       exprId, categoryName, ctx);
                    lowerBoundPlotPts.Add(lowerBoundKpiVM);
                    if(targetDateDetailLayer != null)
                        lowerBoundKpiVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(targetDateDetailLayer,
                                                                                       lowerBoundKpiVM,
                                                                                       lowerBoundKpiVM.StartTime,
                                                                                       lowerBoundKpiVM.EndTime));

                    //risk line strip
                    var lowerBoundRiskKpiVM = new RiskItem(kpi, KpiLineStyles.LowerBoundRisk,
                                                           exprId, categoryName, ctx);
                    upperBoundPlotPts.Add(lowerBoundRiskKpiVM);
                    if(detailTargetBoundsLayer != null)
                        lowerBoundRiskKpiVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(detailTargetBoundsLayer,
                                                                                       lowerBoundRiskKpiVM,
                                                                                       lowerBoundRiskKpiVM.StartTime,
                                                                                       lowerBoundRiskKpiVM.EndTime));
                }

                //UPPER BOUND
                if (!double.IsNaN(kpi.UpperBound) && !double.IsInfinity(kpi.UpperBound))
                {
                    var upperBoundKpiVM = new RiskItem(kpi, KpiLineStyles.UpperBound,
                                                       exprId, categoryName, ctx);
                    lowerBoundPlotPts.Add(upperBoundKpiVM);
                    if(targetDateDetailLayer != null)
                        upperBoundKpiVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(targetDateDetailLayer, upperBoundKpiVM,
                                                                                       upperBoundKpiVM.StartTime, upperBoundKpiVM.EndTime));

                    //risk line strip
                    var upperBoundRiskKpiVM = new RiskItem(kpi, KpiLineStyles.UpperBoundRisk,
                                                           exprId, categoryName, ctx);
                    upperBoundPlotPts.Add(upperBoundRiskKpiVM);
                    if(detailTargetBoundsLayer != null)
                        upperBoundRiskKpiVM.SetUserReference(exprResultsQuery.AddTimeItemToLayer(detailTargetBoundsLayer,
                                                                                       upperBoundRiskKpiVM,
                                                                                       upperBoundRiskKpiVM.StartTime,
                                                                                       upperBoundRiskKpiVM.EndTime));
                }
            }

            //show the risk metric
            AddResourceRiskMetric(kpi);
        }
        private void AddResourceRiskMetric(ITargetRiskRecord kpi)
        {
            // A NaN probability means no cell is set for this target.
            var riskVal = kpi.RiskWithinBoundsProbability;
            if (double.IsNaN(riskVal))
                return;

            var riskColor = kpi.RiskWithinBoundsProbabilityColor;
            ganttBuilder.SetUtilizationCell(riskLayer, kpi, riskVal, riskColor);
        }
        #endregion

        internal void RefreshAll()
        {
            // Redraws the markers kept from the last SetTargets call; the stored targets are not
            // turned into markers again.
            ClearLowerBoundTargets();
            ClearUpperBoundTargets();

            // There is nothing more to do before the first SetTargets call.
            if (_resourceKPIs == null) return;
            foreach (var kpi in _resourceKPIs)
            {
                // Only the risk cells are reapplied here, because the markers were restored above.
                AddResourceRiskMetric(kpi);
            }
        }

        #region Properties
        internal object GetTargetLayer()
        {
            return targetDateDetailLayer;
        }

        internal void SetTargetLayer(object value)
        {
            // The handles are compared by reference. Only a different handle triggers a redraw,
            // which places every stored marker on the new layer.
            var changed = targetDateDetailLayer != value;
            targetDateDetailLayer = value;
            if (changed) ClearLowerBoundTargets();
        }

        internal object GetBoundLayer()
        {
            return detailTargetBoundsLayer;
        }

        internal void SetBoundLayer(object value)
        {
            // Same rule for the risk-strip layer: only a different handle triggers a redraw.
            var changed = detailTargetBoundsLayer != value;
            detailTargetBoundsLayer = value;
            if (changed) ClearUpperBoundTargets();
        }
        #endregion
        #region disposeable pattern

        ~ResourceSchedule()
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
            // After the first call, further calls do nothing, and the finalizer path only sets the
            // flag.
            if (disposed) return;

            if (disposing)
            {
                // Each layer is cleared and its handle set to null, so later Add calls on this
                // object collect items but place nothing.
                exprResultsQuery.ClearLayer(usageLayer);
                usageLayer = null;

                exprResultsQuery.ClearLayer(constraintLayer);
                constraintLayer = null;

                resourceUsages.Clear();
                transporterUsages.Clear();
                constraintUsages.Clear();
                AllocationRequestRecords.Clear();

                // Summaries are disposed but remain in the list.
                foreach (var summary in summaries)
                    summary.Dispose();

                foreach (var timeline in disposables)
                    timeline.Dispose();
            }

            disposed = true;
        }

        #endregion
    }
}
