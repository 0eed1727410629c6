using Agents;
using App.FileTransport;
using App.Processing;
using App.Utilities;
using Extensibility;
using Native.Interop;
using Q;
using ReplicationResolution;
using Rules;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
using IEventToken = AgentStatistics.ScheduledItem;
using BillOfMaterialsGroupRunSpace = App.Inventory.BillOfMaterialsGroupRunSpace;

namespace Allocation
{
    /// <summary>
    /// Requirement that is met only while the current time lies between a minimum and a maximum value
    /// and, optionally, while a validity condition holds.
    /// </summary>
    public sealed class QuantityRangeRequirement
    {
        private readonly BillOfMaterialsGroupRunSpace groupRunSpace;

        /// <summary>
        /// Returns the bill of materials group run space this requirement belongs to, if any.
        /// </summary>
        public BillOfMaterialsGroupRunSpace GetGroupRunSpace()
        {
            return groupRunSpace;
        }

        private readonly MaterialSchedule site;
        public MaterialSchedule Site { get { return site; } }

        private readonly double minimumQuantity;

        /// <summary>
        /// Returns the lower bound of the range.
        /// </summary>
        public double GetMinimumQuantity()
        {
            return minimumQuantity;
        }

        private System.EventHandler minimumBreached;

        /// <summary>
        /// Adds a handler that is called when the lower bound is reached.
        /// </summary>
        public void AddMinimumBreached(System.EventHandler value)
        {
            // Lock-free add: the combined delegate is only stored if the field still holds the
            // value it was built from, otherwise the loop retries with the newer value, so
            // concurrent adds never lose a handler.
            System.EventHandler originalHandler = minimumBreached;
            System.EventHandler comparand;
            do
            {
                comparand = originalHandler;
                System.EventHandler newHandler = (System.EventHandler)System.Delegate.Combine(comparand, value);
                originalHandler = System.Threading.Interlocked.CompareExchange(ref minimumBreached, newHandler, comparand);
            } while (originalHandler != comparand);
        }

        /// <summary>
        /// Removes a handler that is called when the lower bound is reached.
        /// </summary>
        public void RemoveMinimumBreached(System.EventHandler value)
        {
            // Same compare-and-swap retry as the add; removing a handler that was never added
            // leaves the invocation list unchanged.
            System.EventHandler originalHandler = minimumBreached;
            System.EventHandler comparand;
            do
            {
                comparand = originalHandler;
                System.EventHandler newHandler = (System.EventHandler)System.Delegate.Remove(comparand, value);
                originalHandler = System.Threading.Interlocked.CompareExchange(ref minimumBreached, newHandler, comparand);
            } while (originalHandler != comparand);
        }

        private readonly double maximumQuantity;

        /// <summary>
        /// Returns the upper bound of the range.
        /// </summary>
        public double GetMaximumQuantity()
        {
            return maximumQuantity;
        }

        private System.EventHandler maximumBreached;

        /// <summary>
        /// Adds a handler that is called when the upper bound is reached.
        /// </summary>
        public void AddMaximumBreached(System.EventHandler value)
        {
            // Compare-and-swap retry as for the lower bound, so concurrent subscribers to the
            // upper bound are not lost.
            System.EventHandler originalHandler = maximumBreached;
            System.EventHandler comparand;
            do
            {
                comparand = originalHandler;
                System.EventHandler newHandler = (System.EventHandler)System.Delegate.Combine(comparand, value);
                originalHandler = System.Threading.Interlocked.CompareExchange(ref maximumBreached, newHandler, comparand);
            } while (originalHandler != comparand);
        }

        /// <summary>
        /// Removes a handler that is called when the upper bound is reached.
        /// </summary>
        public void RemoveMaximumBreached(System.EventHandler value)
        {
            // Retries until the removal is applied to the current invocation list rather than a
            // stale copy.
            System.EventHandler originalHandler = maximumBreached;
            System.EventHandler comparand;
            do
            {
                comparand = originalHandler;
                System.EventHandler newHandler = (System.EventHandler)System.Delegate.Remove(comparand, value);
                originalHandler = System.Threading.Interlocked.CompareExchange(ref maximumBreached, newHandler, comparand);
            } while (originalHandler != comparand);
        }

        private readonly bool hasRange;
        private readonly bool checksCondition;
        private readonly global::App.Bindings.ResolvedSlot<ExpressionElementProperty> validityCondition;
        private readonly int conditionIndex;

        /// <summary>
        /// Constructs a range requirement.
        /// </summary>
        public QuantityRangeRequirement(BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, MaterialSchedule site, double minimumQuantity, double maximumQuantity, bool checksCondition, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> validityConditionPropertyInstance, int conditionIndex)
        {
            groupRunSpace = billOfMaterialsGroupRunSpace;
            this.site = site;
            this.minimumQuantity = minimumQuantity;
            this.maximumQuantity = maximumQuantity;

            // Schedule the events raised when the bounds are reached.
            EventCalendar q = site.GetCalendar();
            double currentTime = q.GetCurrentTime();
            // A bound at or before the current time raises no event, since that point has already
            // passed; an infinite bound is never reached and is not scheduled either.
            if (minimumQuantity > currentTime
                && !double.IsPositiveInfinity(minimumQuantity))
            {
                IEventToken latestEvent = q.GetEventFactory().Create();
                latestEvent.SetTime(minimumQuantity);
                latestEvent.SetHandler(new RowChangedHandler(MinimumProperty_EventHandling));
                q.Schedule(latestEvent);
            }
            // Scheduled independently of the lower bound, so a requirement with both bounds in the
            // future gets two calendar events.
            if (maximumQuantity > currentTime
                && !double.IsPositiveInfinity(maximumQuantity))
            {
                IEventToken latestEvent = q.GetEventFactory().Create();
                latestEvent.SetTime(maximumQuantity);
                latestEvent.SetHandler(new RowChangedHandler(MaximumProperty_EventHandling));
                q.Schedule(latestEvent);
            }

            // The range check is skipped only when both bounds are infinite, e.g. minimum -∞ and
            // maximum +∞; a single finite bound is enough to enable it.
            hasRange = !double.IsNegativeInfinity(GetMinimumQuantity())
                || !double.IsPositiveInfinity(GetMaximumQuantity());
            
            this.checksCondition = checksCondition;
            validityCondition = validityConditionPropertyInstance;
            this.conditionIndex = conditionIndex;
        }

        /// <summary>
        /// Returns a bool that indicates whether the object currently meets the range and, if set,
        /// the validity condition of this requirement.
        /// </summary>
        internal bool CanAllocate(Token token, AssociatedObject associatedObject)
        {
            if (hasRange)
            {
                // Trace text is built only while tracing is on, keeping the common path free of
                // string formatting.
                if (token.get_TraceFlag())
                {
                    string traceMessageText = string.Format(StringResources.RangeCheckStarted(), associatedObject.get_HierarchicalName(), this.Site.get_HierarchicalName(), this.GetGroupRunSpace()?.get_HierarchicalName() ?? "<none>");
                    token.traceMethod(token, ReportKind.Item0, traceMessageText);
                }
                double currentTime = token.GetCalendar().GetCurrentTime();
                // The range is tested before the condition, so a condition is never evaluated
                // while the time lies outside the bounds.
                if (!IsInRange(currentTime))
                {
                    if (token.get_TraceFlag())
                    {
                        string traceMessageText = string.Format(StringResources.RangeCheckFailed(), associatedObject.get_HierarchicalName(), this.Site.get_HierarchicalName(), this.GetGroupRunSpace()?.get_HierarchicalName() ?? "<none>");
                        token.traceMethod(token, ReportKind.Item0, traceMessageText);
                    }
                    return false;
                }
            }
            if (checksCondition)
            {
                if (token.get_TraceFlag())
                {
                    string traceMessageText = string.Format(StringResources.ConditionCheckStarted(), associatedObject.get_HierarchicalName(), this.Site.get_HierarchicalName(), this.GetGroupRunSpace()?.get_HierarchicalName() ?? "<none>");
                    token.traceMethod(token, ReportKind.Item0, traceMessageText);
                }
                // Evaluation runs in the group's run context when this requirement belongs to a
                // group and falls back to the site's run context otherwise.
                EvaluationContext context = ((ElementRunSpaceBase)token).GetModel().GetContextFactory().Create(associatedObject, (ElementRunSpaceBase)associatedObject.get_CurrentLocationParent(), this.GetGroupRunSpace()?.RunContext ?? Site.RunContext, token.GetTableRowReferences());
                // A result of zero or below counts as false; any positive value lets allocation
                // proceed.
                if (validityCondition.Evaluate((IObjectRunContext)context, context.Scope, conditionIndex) <= 0)
                {
                    if (token.get_TraceFlag())
                    {
                        string traceMessageText = string.Format(StringResources.ConditionCheckFailed(), associatedObject.get_HierarchicalName(), this.Site.get_HierarchicalName(), this.GetGroupRunSpace()?.get_HierarchicalName() ?? "<none>");
                        token.traceMethod(token, ReportKind.Item0, traceMessageText);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a bool that indicates whether the value is equal to or between the
        /// minimum and maximum of this instance.
        /// </summary>
        private bool IsInRange(double value)
        {
            // Both bounds are inclusive within a tolerance, so a time that differs from a bound
            // only by rounding, e.g. 10.0000000001 against a maximum of 10, still counts as in
            // range.
            return (value > this.GetMinimumQuantity() || FloatMath.AreClose(value, this.GetMinimumQuantity(), 1e-09, 1e-12))
                && (value < this.GetMaximumQuantity() || FloatMath.AreClose(value, this.GetMaximumQuantity(), 1e-09, 1e-12));
        }

        /// <summary>
        /// Raises the minimum-breached handlers when the scheduled event for the lower bound occurs.
        /// </summary>
        private void MinimumProperty_EventHandling(IEventToken eventInstance)
        {
            // Null-conditional invoke: with no subscribers the scheduled event does nothing.
            minimumBreached?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises the maximum-breached handlers when the scheduled event for the upper bound occurs.
        /// </summary>
        private void MaximumProperty_EventHandling(IEventToken eventInstance)
        {
            maximumBreached?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
