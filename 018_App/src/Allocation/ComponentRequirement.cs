using Agents;
using App.FileTransport;
using App.Processing;
using App.Utilities;
using Extensibility;
using Native.Interop;
using Properties;
using Q;
using ReplicationResolution;
using Rules;
using Dorvetec.DorvetecEnums;
using System;
using u;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
using IEventToken = AgentStatistics.ScheduledItem;
using BillOfMaterialsGroupRunSpace = App.Inventory.BillOfMaterialsGroupRunSpace;

namespace Allocation
{
    /// <summary>
    /// Requirement for a component that is met only while the current time lies between a minimum and a maximum
    /// value and, optionally, while a validity condition holds.
    /// </summary>
    public sealed class ComponentRequirement
    {
        private readonly MaterialSchedule site;

        /// <summary>
        /// Returns the schedule this requirement belongs to.
        /// </summary>
        public MaterialSchedule GetSite()
        {
            return site;
        }

        private readonly string label;

        /// <summary>
        /// Returns the label of this requirement. May be empty.
        /// </summary>
        public string GetLabel()
        {
            return label;
        }

        private readonly OwnerObject owner;

        /// <summary>
        /// Returns the owning object.
        /// </summary>
        public OwnerObject GetOwner()
        {
            return owner;
        }

        private readonly SiteObjectRunSpace siteObject;
        public SiteObjectRunSpace SiteObject { get { return siteObject; } }
        
        private readonly double requestedQuantity;

        /// <summary>
        /// Returns the requested quantity.
        /// </summary>
        public double GetRequestedQuantity()
        {
            return requestedQuantity;
        }

        private readonly ComponentQuantityType quantityType;

        /// <summary>
        /// Returns how the allocated quantity is determined.
        /// </summary>
        public ComponentQuantityType GetQuantityType()
        {
            return quantityType;
        }

        private readonly bool isCumulative;

        /// <summary>
        /// Returns true if this requirement adds up with other cumulative requirements of its group.
        /// </summary>
        public bool IsCumulative()
        {
            return isCumulative;
        }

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
            // Lock-free add: the combined delegate is stored only if the field is unchanged since
            // it was read, otherwise the loop retries, so concurrent adds are not lost.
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
            // Same retry pattern as the add; removing a handler that is not subscribed leaves the
            // list as it is.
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
            // Compare-and-swap retry so concurrent subscribers to the upper-bound event are not
            // lost.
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
            // Retries until the removal is applied to the current invocation list.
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
        /// Constructs a component requirement.
        /// </summary>
        public ComponentRequirement(MaterialSchedule site, string label, OwnerObject owner, SiteObjectRunSpace siteObjectRunSpace, double requestedQuantity, ComponentQuantityType quantityType, bool isCumulative, double minimumQuantity, double maximumQuantity, bool checksCondition, global::App.Bindings.ResolvedSlot<ExpressionElementProperty> validityConditionPropertyInstance, int conditionIndex)
        {
            this.site = site;
            this.label = label;
            this.owner = owner;
            siteObject = siteObjectRunSpace;
            this.requestedQuantity = requestedQuantity;
            this.quantityType = quantityType;
            this.isCumulative = isCumulative;
            this.minimumQuantity = minimumQuantity;
            this.maximumQuantity = maximumQuantity;

            // Schedule the events raised when the bounds are reached.
            EventCalendar q = this.GetSite().GetCalendar();
            double currentTime = q.GetCurrentTime();
            // Only bounds still in the future and finite get a calendar event; a bound at or
            // before the current time is treated as already passed.
            if (minimumQuantity > currentTime
                && !double.IsPositiveInfinity(minimumQuantity))
            {
                IEventToken latestEvent = q.GetEventFactory().Create();
                latestEvent.SetTime(minimumQuantity);
                latestEvent.SetHandler(new RowChangedHandler(MinimumProperty_EventHandling));
                q.Schedule(latestEvent);
            }
            // Independent of the lower bound; both events can be pending at once.
            if (maximumQuantity > currentTime
                && !double.IsPositiveInfinity(maximumQuantity))
            {
                IEventToken latestEvent = q.GetEventFactory().Create();
                latestEvent.SetTime(maximumQuantity);
                latestEvent.SetHandler(new RowChangedHandler(MaximumProperty_EventHandling));
                q.Schedule(latestEvent);
            }

            // The range check is disabled only when the minimum is -∞ and the maximum is +∞
            // together.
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
        internal bool CanAllocate(Token token, AssociatedObject associatedObject, string x, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = null)
        {
            if (hasRange)
            {
                if (token.get_TraceFlag())
                {
                    // Empty or null names are traced as placeholders so the format arguments
                    // always line up.
                    string traceMessageText = string.Format(StringResources.ComponentRangeCheckStarted(), 
                        associatedObject.get_HierarchicalName(), 
                        this.GetOwner()?.get_HierarchicalName() ?? "<none>", 
                        !string.IsNullOrEmpty(x) ? x : "<unspecified>",
                        this.SiteObject?.get_HierarchicalName() ?? "<none>",
                        !string.IsNullOrEmpty(this.GetLabel()) ? this.GetLabel() : "<unspecified>",
                        this.GetSite().get_HierarchicalName(),
                        billOfMaterialsGroupRunSpace?.get_HierarchicalName() ?? "<none>");
                    token.traceMethod(token, ReportKind.Item0, traceMessageText);
                }
                double currentTime = token.GetCalendar().GetCurrentTime();
                // A requirement outside its bounds fails before its condition is evaluated.
                if (!IsInRange(currentTime))
                {
                    if (token.get_TraceFlag())
                    {
                        string traceMessageText = string.Format(StringResources.ComponentRangeCheckFailed(), 
                        associatedObject.get_HierarchicalName(), 
                        this.GetOwner()?.get_HierarchicalName() ?? "<none>", 
                        !string.IsNullOrEmpty(x) ? x : "<unspecified>",
                        this.SiteObject?.get_HierarchicalName() ?? "<none>",
                        !string.IsNullOrEmpty(this.GetLabel()) ? this.GetLabel() : "<unspecified>",
                        this.GetSite().get_HierarchicalName(),
                        billOfMaterialsGroupRunSpace?.get_HierarchicalName() ?? "<none>");
                        token.traceMethod(token, ReportKind.Item0, traceMessageText);
                    }
                    return false;
                }
            }
            if (checksCondition)
            {
                if (token.get_TraceFlag())
                {
                    string traceMessageText = string.Format(StringResources.ComponentConditionCheckStarted(), 
                        associatedObject.get_HierarchicalName(), 
                        this.GetOwner()?.get_HierarchicalName() ?? "<none>", 
                        !string.IsNullOrEmpty(x) ? x : "<unspecified>",
                        this.SiteObject?.get_HierarchicalName() ?? "<none>",
                        !string.IsNullOrEmpty(this.GetLabel()) ? this.GetLabel() : "<unspecified>",
                        this.GetSite().get_HierarchicalName(),
                        billOfMaterialsGroupRunSpace?.get_HierarchicalName() ?? "<none>");
                    token.traceMethod(token, ReportKind.Item0, traceMessageText);
                }
                // Unlike the group-level requirement, the condition is always evaluated in the
                // site's run context, even when a group run space is passed in.
                EvaluationContext x2 = ((ElementRunSpaceBase)token).GetModel().GetContextFactory().Create(associatedObject, (ElementRunSpaceBase)associatedObject.get_CurrentLocationParent(), GetSite().RunContext, token.GetTableRowReferences());
                // A result of zero or below counts as false.
                if (validityCondition.Evaluate((IObjectRunContext)x2, x2.Scope, conditionIndex) <= 0)
                {
                    if (token.get_TraceFlag())
                    {
                        string traceMessageText = string.Format(StringResources.ComponentConditionCheckFailed(), 
                            associatedObject.get_HierarchicalName(), 
                            this.GetOwner()?.get_HierarchicalName() ?? "<none>", 
                            !string.IsNullOrEmpty(x) ? x : "<unspecified>",
                            this.SiteObject?.get_HierarchicalName() ?? "<none>",
                            !string.IsNullOrEmpty(this.GetLabel()) ? this.GetLabel() : "<unspecified>",
                            this.GetSite().get_HierarchicalName(),
                            billOfMaterialsGroupRunSpace?.get_HierarchicalName() ?? "<none>");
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
            // Inclusive at both ends within a tolerance, so values that miss a bound only by
            // floating-point error are accepted.
            return (value > this.GetMinimumQuantity() || FloatMath.AreClose(value, this.GetMinimumQuantity(), 1e-09, 1e-12))
                && (value < this.GetMaximumQuantity() || FloatMath.AreClose(value, this.GetMaximumQuantity(), 1e-09, 1e-12));
        }

        /// <summary>
        /// Raises the minimum-breached handlers when the scheduled event for the lower bound occurs.
        /// </summary>
        private void MinimumProperty_EventHandling(IEventToken eventInstance)
        {
            // Raises nothing when no handler is subscribed.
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
