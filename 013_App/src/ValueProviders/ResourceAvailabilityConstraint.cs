/*
 * Decides whether the owner object can seize enough resources for one seize requirement, and
 * records what it picks. Initialize stores the requirement, collects its allocations and attaches
 * state, route-cost and queue-departure handlers to each allocated resource; Clear walks the same
 * allocations to detach them. CheckConstraintCore tests every allocation, keeps the ones that pass
 * and sorts them unless the selection goal says otherwise. It succeeds when at least the required
 * number pass and then records scope counts for the chosen ones. ReserveConstraintCore reuses the
 * candidate list from the last check, so it must follow a check. The handlers raise a status
 * change on the host with a flag worked out from the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Storage;
using Constraints;
using Containers;
using Dorvetec.Engine.Resources;
using Dorvetec.DorvetecEnums;


namespace ValueProviders
{
    internal sealed class ResourceAvailabilityConstraint : ConstraintBase
    {
        /// <summary>
        /// Candidates that passed the most recent check, in selection order. ReserveConstraintCore
        /// takes its first entries from here.
        /// </summary>
        private readonly List<ConstraintCandidate> candidates = new List<ConstraintCandidate>();
        /// <summary>
        /// Units already claimed per resource by earlier candidates during the current check. For
        /// example, take a resource with capacity 3 that appears in two allocations needing 2 units
        /// each. The first passes (3 − 0 ≥ 2) and records 2 here. The second then sees 3 − 2 = 1
        /// and fails.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, int> pendingUnits = new Dictionary<ObjectRunSpace, int>();
        private SeizeResourceRequirement requirement;
        /// <summary>
        /// Filled through the ref argument of CollectAllocations in Initialize and emptied by
        /// Clear.
        /// </summary>
        private List<ConstraintCandidate> allocations = new List<ConstraintCandidate>();

        /// <summary>
        /// The three handler delegates are created once here and reused for subscribing in
        /// Initialize and unsubscribing in Clear.
        /// </summary>
        public ResourceAvailabilityConstraint(ConstraintManager manager) : base(manager, ConstraintType.ResourceAvailability) { resourceStateChangedHandler = this.OnResourceStateChanged; routeCostChangedHandler = this.OnRouteCostChanged; departureHandler = this.OnDeparture; }

        private readonly EventHandler<ResourceStateChangeArgs> resourceStateChangedHandler;
        private readonly EventHandler<RouteCostEventArgs> routeCostChangedHandler;
        private readonly EventHandler<DepartureEventArgs> departureHandler;

        internal void Initialize(ConstraintLogicRunSpace2 runSpace, ObjectRunSpace ownerObject, SeizeResourceRequirement resourceRequirement, ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance, ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance, ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance, ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance, ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance, int index)
        {
            base.Initialize(runSpace, ownerObject, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, index);
            // The requirement must be stored before any ConstraintHost() call below, since
            // ConstraintHost() just returns it.
            this.SetRequirement(resourceRequirement);
            this.SetScopeText(resourceRequirement.GetHierarchicalName());
            this.SetTypeDefaultText("Resource Availability");
            this.SetItemDefaultText(resourceRequirement.GetPopulationName());
            this.SetDescriptionDefaultText(resourceRequirement.GetDisplayName());
            ConstraintHost().CollectAllocations(ref allocations);
            foreach (ConstraintCandidate candidate in allocations)
            {
                candidate.Resource().GetResourceState().A(resourceStateChangedHandler);
                candidate.Resource().GetResourceState().A(routeCostChangedHandler);
                candidate.Resource().IsRoot().QueueItemRemoved += departureHandler;
            }
        }

        /// <summary>
        /// Returns the stored seize requirement, which is null after Clear. This is a different
        /// member from base.ConstraintHost(), which is used for scope counts and status events.
        /// </summary>
        public SeizeResourceRequirement ConstraintHost()
        {
            return requirement;
        }

        private void SetRequirement(SeizeResourceRequirement value)
        {
            requirement = value;
        }

        protected override bool CheckConstraintCore()
        {
            ConstraintHost().ResetCache();
            int num = ConstraintHost().GetResourceCount();
            bool flag;
            if (base.TokenRunSpace.TraceFlag)
            {
                string format = ResourceStrings.aqx();
                string message = string.Format(format, base.OwnerObjectRunSpace.HierarchicalName, num, ConstraintHost().SeizeType(), ConstraintHost().ResourceLabel());
                base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message);
            }
            // A required count of zero or less passes at once and leaves candidates untouched.
            // ReserveConstraintCore then takes zero items, so the old entries are never used.
            if (num <= 0)
            {
                return true;
            }
            candidates.Clear();
            pendingUnits.Clear();
            foreach (ConstraintCandidate candidate in allocations)
            {
                if (IsResourceAvailable(candidate.Resource(), candidate.Filter(), out var units))
                {
                    double selectionValue = double.NaN;
                    bool hasTravelRequest = false;
                    bool isHeadingToTarget = false;
                    // With a single allocation there is nothing to rank, so the selection value
                    // stays NaN and both travel flags stay false.
                    if (allocations.Count > 1)
                    {
                        selectionValue = ConstraintHost().GetSelectionValue(candidate.Resource(), candidate.Filter());
                        hasTravelRequest = candidate.Resource().GetResourceState().TryGetReservation(base.OwnerObjectRunSpace, out var travelRequest);
                        // Heading-to-target needs an existing reservation for the owner,
                        // ResourceList().c() being false, and a reservation move mode equal to
                        // ResourceList().
                        isHeadingToTarget = hasTravelRequest && !ConstraintHost().ResourceList().c() && travelRequest.MoveMode.Equals(ConstraintHost().ResourceList());
                    }
                    candidates.Add(new ConstraintCandidate(candidate.Resource(), candidate.Filter(), selectionValue, hasTravelRequest, isHeadingToTarget, candidate.Index(), units));
                    AddPendingUnits(candidate.Resource(), units);
                }
            }
            // Compares a count of candidate resources, not units. For example, a required count of
            // 2 with three passing candidates succeeds.
            flag = candidates.Count >= num;
            if (base.TokenRunSpace.TraceFlag)
            {
                string format2 = ResourceStrings.aqz();
                string message2 = string.Format(format2, base.OwnerObjectRunSpace.HierarchicalName, candidates.Count, ConstraintHost().SeizeType(), ConstraintHost().ResourceLabel());
                base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message2);
                if (!flag)
                {
                    message2 = string.Format(ResourceStrings.aRB(), num, ConstraintHost().SeizeType(), ConstraintHost().ResourceLabel());
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message2);
                }
            }
            if (flag)
            {
                // With SelectSeizedThenTransfer the candidates keep allocation order; every other
                // goal sorts them with ConstraintCandidate's comparer.
                if (ConstraintHost().SelectionGoal() != SeizeSelectionGoal.SelectSeizedThenTransfer)
                {
                    candidates.Sort(ConstraintCandidate.GetComparer());
                }
                using (IEnumerator<ConstraintCandidate> enumerator2 = candidates.Take(num).GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        ConstraintCandidate current2 = enumerator2.Current;
                        // Only the first num candidates are counted under the current scope. Later
                        // availability tests and ReserveConstraintCore read these counts back.
                        base.ConstraintHost().AddScopeCount(base.ConstraintScope, current2.Resource(), current2.Units());
                    }
                }
            }
            return flag;
        }

        protected override void ReserveConstraintCore()
        {
            // Works on the candidates left by the last CheckConstraintCore, taking the same
            // leading count.
            int num = ConstraintHost().GetResourceCount();
            using IEnumerator<ConstraintCandidate> enumerator = candidates.Take(num).GetEnumerator();
            while (enumerator.MoveNext())
            {
                ConstraintCandidate candidate = enumerator.Current;
                int num2 = base.ConstraintHost().GetScopeCount(base.ConstraintScope, candidate.Resource());
                // In RequestedItem scope, counts held under Request scope are added too, matching
                // the sum used in IsResourceAvailable.
                if (base.ConstraintScope == ConstraintScope.RequestedItem)
                {
                    num2 += base.ConstraintHost().GetScopeCount(ConstraintScope.Request, candidate.Resource());
                }
                // Reserves only the shortfall beyond what is already reserved for the owner,
                // floored at zero. For example, 2 units with a scope count of 2 and 1 already
                // reserved gives 3. The same 2 units with a scope count of 1 and 3 already
                // reserved gives max(0, 0) = 0, so nothing new is reserved.
                double num3 = Math.Max(candidate.Units() + num2 - candidate.Resource().GetResourceState().GetReservedAmount(base.OwnerObjectRunSpace), 0.0);
                if (num3 > 0.0)
                {
                    candidate.Resource().GetResourceState().A(num3, double.PositiveInfinity, base.OwnerObjectRunSpace, base.TokenRunSpace, ConstraintHost().ResourceList());
                }
                base.ConstraintHost().AddScopeCount(base.ConstraintScope, candidate.Resource(), candidate.Units());
            }
        }

        protected override void CancelConstraintCore()
        {
        }

        protected override void NotifyWaitingForConstraintCore()
        {
        }

        internal override void Clear()
        {
            // The requirement is dropped first, so ConstraintHost() returns null from here on. The
            // loop below uses only the stored allocations.
            this.SetRequirement(null);
            foreach (ConstraintCandidate candidate in allocations)
            {
                candidate.Resource().GetResourceState().RemoveAvailableCapacityChangedHandler(resourceStateChangedHandler);
                candidate.Resource().GetResourceState().RemoveAvailableCapacityChangedHandler(routeCostChangedHandler);
                candidate.Resource().IsRoot().QueueItemRemoved -= departureHandler;
            }
            allocations.Clear();
            candidates.Clear();
            pendingUnits.Clear();
            base.Clear();
        }

        /// <summary>
        /// Gets the units this resource must supply, then compares them with its capacity less
        /// units already counted. Those are the scope count (plus the Request scope count in
        /// RequestedItem scope) and the pending units of this check. The checks run in order and
        /// the first failure returns false: capacity, selection condition, changeover seize, node
        /// changeover release, and the resource's own availability check.
        /// </summary>
        private bool IsResourceAvailable(ObjectRunSpace resource, ConstraintFilter filter, out int units)
        {
            units = ConstraintHost().GetUnitsPerResource(resource, filter);
            if (base.TokenRunSpace.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aqY(), base.OwnerObjectRunSpace.HierarchicalName, units, resource.HierarchicalName);
                base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message);
            }
            int num = base.ConstraintHost().GetScopeCount(base.ConstraintScope, resource);
            if (base.ConstraintScope == ConstraintScope.RequestedItem)
            {
                num += base.ConstraintHost().GetScopeCount(ConstraintScope.Request, resource);
            }
            num += GetPendingUnits(resource);
            bool num2 = ConstraintHost().PassesSelectionCondition(resource, filter);
            // When the resource is the owner object itself, a pass of the l() test plus the
            // selection condition is enough, and every later check is skipped.
            if (ReferenceEquals(resource, base.OwnerObjectRunSpace) && resource.GetResourceState().l() - num >= units && num2)
            {
                return true;
            }
            // For example, capacity 5 for the owner, 3 already counted and 2 units needed gives 2,
            // which is enough. Needing 3 units would fail.
            double num3 = resource.GetResourceState().GetAvailableCapacityFor(base.OwnerObjectRunSpace) - num;
            if (num3 < units)
            {
                if (base.TokenRunSpace.TraceFlag)
                {
                    string message2 = string.Format(ResourceStrings.aRa(), base.OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message2);
                }
                return false;
            }
            if (base.TokenRunSpace.TraceFlag)
            {
                string message3 = string.Format(ResourceStrings.aRA(), base.OwnerObjectRunSpace.HierarchicalName, num3.ToString(), resource.HierarchicalName);
                base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message3);
            }
            if (!num2)
            {
                if (base.TokenRunSpace.TraceFlag)
                {
                    string message4 = string.Format(ResourceStrings.aRD(), base.OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message4);
                }
                return false;
            }
            // Checked only when a changeover context exists. The target passed is the resource's
            // display name when ResourceList().c() is true, and ResourceList().b() otherwise. A
            // missing location parent is passed as an empty string.
            if (base.ConstraintHost().Context.HasChangeoverContext() && !base.ConstraintHost().Context.CanSeize(((ElementRunSpace)base.OwnerObjectRunSpace).GetHierarchicalDisplayName(), (ConstraintHost().ResourceList().c() ? ((ElementRunSpace)resource).GetHierarchicalDisplayName() : ConstraintHost().ResourceList().b()), base.OwnerObjectRunSpace.CurrentLocationParent?.HierarchicalName ?? string.Empty))
            {
                if (base.TokenRunSpace.TraceFlag)
                {
                    string message5 = string.Format(ResourceStrings.aRd(), base.OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message5);
                }
                return false;
            }
            // The node changeover release check applies only when a node changeover context exists
            // and ResourceList().c() is false.
            if (base.ConstraintHost().Context.HasNodeChangeoverContext() && !ConstraintHost().ResourceList().c() && !base.ConstraintHost().Context.CanRelease(((ElementRunSpace)base.OwnerObjectRunSpace).GetHierarchicalDisplayName(), ConstraintHost().ResourceList().b(), ((ElementRunSpace)resource).GetHierarchicalDisplayName(), base.OwnerObjectRunSpace.CurrentLocationParent?.HierarchicalName ?? string.Empty))
            {
                if (base.TokenRunSpace.TraceFlag)
                {
                    string message6 = string.Format(ResourceStrings.aRE(), base.OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message6);
                }
                return false;
            }
            // The resource's own CanSeize is consulted only when it has an availability check.
            if (resource.GetResourceState().HasAvailabilityCheck())
            {
                if (base.TokenRunSpace.TraceFlag)
                {
                    string message7 = string.Format(ResourceStrings.aqZ(), base.OwnerObjectRunSpace.HierarchicalName, resource.HierarchicalName);
                    base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message7);
                }
                if (!resource.GetResourceState().CanSeize(base.OwnerObjectRunSpace, filter))
                {
                    if (base.TokenRunSpace.TraceFlag)
                    {
                        string message8 = string.Format(ResourceStrings.aRc(), base.OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                        base.TokenRunSpace.traceMethod(base.TokenRunSpace, ExperimentPhase.Member0, message8);
                    }
                    return false;
                }
            }
            return true;
        }

        private void AddPendingUnits(ObjectRunSpace resource, int units)
        {
            if (pendingUnits.TryGetValue(resource, out var current))
            {
                pendingUnits[resource] = current + units;
            }
            else
            {
                pendingUnits.Add(resource, units);
            }
        }

        private int GetPendingUnits(ObjectRunSpace resource)
        {
            // A resource not yet seen in this check yields 0 through TryGetValue's default.
            pendingUnits.TryGetValue(resource, out var units);
            return units;
        }

        private void OnResourceStateChanged(object sender, ResourceStateChangeArgs e)
        {
            // Ignored once the constraint is completed.
            if (base.IsCompleted)
            {
                return;
            }
            // True only when leaving OffShift or Failed for any state other than those two. For
            // example, Failed to OffShift gives false.
            bool flag = (e.PreviousState() == ResourceAutoState.OffShift || e.PreviousState() == ResourceAutoState.Failed) && (e.CurrentState() != ResourceAutoState.OffShift && e.CurrentState() != ResourceAutoState.Failed);
            base.ConstraintHost().RaiseStatusChanged(this, flag);
        }

        private void OnRouteCostChanged(object sender, RouteCostEventArgs e)
        {
            if (!base.IsCompleted)
            {
                // The flag is true when the secondary cost exceeds the primary cost.
                bool improved = e.SecondaryCost() > e.PrimaryCost();
                base.ConstraintHost().RaiseStatusChanged(this, improved);
            }
        }

        private void OnDeparture(object sender, DepartureEventArgs e)
        {
            if (!base.IsCompleted)
            {
                ObjectRunSpace entity = (ObjectRunSpace)e.Entity().GetRunSpace();
                QueueItem<ResourceAvailabilityChecker> item = (QueueItem<ResourceAvailabilityChecker>)e.Station();
                // True when the departing checker was cancelled, or when it finished having
                // consumed nothing for this entity. The casts throw if the event carries other
                // types.
                bool released = item.E().IsCancelled() || (item.E().IsFinished() && item.E().GetConsumedAmount(entity) == 0);
                base.ConstraintHost().RaiseStatusChanged(this, released);
            }
        }
    }
}
