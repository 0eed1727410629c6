/*
 * Gathers the material requirements of one allocation line and tries to allocate stock to them as
 * a group, either as one alternative or as cumulative items that together fill the need.
 * AddComponent subscribes to each item's events, so allocatedFraction, cumulativeFraction and
 * completedCount follow later changes without a rescan. TryAllocate walks the items in a chosen
 * order, asks each owner to allocate, and then writes each open item's availability and
 * can-complete flags. Instances are pooled: Acquire attaches a line, components are added,
 * allocation runs, and Release unsubscribes everything before the instance is reused.
 */
using App.FileTransport;
using App.Processing;
using Native.Interop;
using Dorvetec.Engine.Materials.Inventory;
using System.Collections.Generic;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using BillOfMaterialsGroupRunSpace = App.Inventory.BillOfMaterialsGroupRunSpace;

namespace Allocation
{
    /// <summary>
    /// Scratch container for component items and allocation-group-level state used during component allocation flow.
    /// </summary>
    internal sealed class AllocationGroup
    {
        /// <summary>
        /// Cached delegate instances, so the handlers added in AddComponent are the same ones
        /// removed in Reset.
        /// </summary>
        private readonly System.EventHandler<QuantityAllocatedEventArgs> quantityAllocatedHandler;
        private readonly System.EventHandler completedHandler;
        /// <summary>
        /// Items in insertion order; each item's ListIndex is its position here.
        /// </summary>
        private readonly List<IMaterialRequirement> components = [];
        /// <summary>
        /// Copy of components that is re-sorted on each TryAllocate; isSorted only records whether
        /// the copy still matches components.
        /// </summary>
        private readonly List<IMaterialRequirement> sortedComponents = [];
        private AllocationLine line;
        private bool isSorted;
        /// <summary>
        /// Sum of allocated/quantity over all items, kept current by OnQuantityAllocated;
        /// cumulativeFraction is the same sum over cumulative items only.
        /// </summary>
        private double allocatedFraction;
        private double cumulativeFraction;
        private int completedCount;

        /// <summary>
        /// Constructs a reusable allocation scratch container.
        /// </summary>
        public AllocationGroup()
        {
            quantityAllocatedHandler = this.OnQuantityAllocated;
            completedHandler = this.OnCompleted;
        }

        /// <summary>
        /// Initializes the scratch container for a new allocation operation.
        /// </summary>
        internal void Attach(AllocationLine allocationLine, string label)
        {
            line = allocationLine;
            this.SetLabel(label);
        }

        private string label = string.Empty;

        /// <summary>
        /// Returns the token of the current allocation line.
        /// </summary>
        public Token GetContext()
        {
            return line.GetSource();
        }

        /// <summary>
        /// Returns the object the current allocation line targets.
        /// </summary>
        public AssociatedObject GetLocation()
        {
            return line.GetTarget();
        }

        /// <summary>
        /// Returns the group run space of the current allocation line.
        /// </summary>
        public BillOfMaterialsGroupRunSpace GroupRunSpace => line.RunSpace;

        /// <summary>
        /// Returns the schedule of the current allocation line.
        /// </summary>
        public MaterialSchedule GetSite()
        {
            return line.GetSchedule();
        }

        /// <summary>
        /// Returns the label given when the container was attached.
        /// </summary>
        public string GetLabel()
        {
            return label;
        }

        private void SetLabel(string value)
        {
            label = value;
        }

        /// <summary>
        /// Returns the key of the current allocation line.
        /// </summary>
        public string GetParentLabel()
        {
            return line.GetKey();
        }

        /// <summary>
        /// Adds a component item to the allocation group.
        /// </summary>
        internal void AddComponent(IMaterialRequirement component)
        {
            components.Add(component);
            // The index is the tie-breaker in Compare, so equal-priority items keep their
            // insertion order even though List.Sort is not stable.
            component.set_ListIndex(components.Count - 1);
            component.add_QuantityAllocatedChanged(quantityAllocatedHandler);
            component.add_Completed(completedHandler);
            // Items that already hold an allocation when added count toward the fractions; for
            // example, 4 of 10 adds 0.4.
            var localQuantityAllocatedPercent = component.get_QuantityAllocated() / component.get_Quantity();
            allocatedFraction += localQuantityAllocatedPercent;
            if (component.get_BOMComponent()?.IsCumulative() ?? false)
            {
                cumulativeFraction += localQuantityAllocatedPercent;
            }
            if (component.get_IsCompleted())
            {
                ++completedCount;
            }
            // The sorted copy must be rebuilt to include the new item.
            isSorted = false;
        }

        /// <summary>
        /// Attempts to allocate the current group of component items.
        /// </summary>
        internal bool TryAllocate(AllocationRestrictionType restrictionType, AllowPartialAllocationType partialAllocation)
        {
            // An empty group is complete, since 0 equals 0, so it succeeds at once.
            if (this.IsComplete())
            {
                return true;
            }

            List<IMaterialRequirement> candidates;
            if (components.Count == 1)
            {
                candidates = components;
            }
            else if (line.CanAllocate())
            {
                if (!isSorted)
                {
                    sortedComponents.Clear();
                    sortedComponents.AddRange(components);
                    isSorted = true;
                }

                // Sorting runs on every call, not just after a rebuild, because reservation status
                // can change between calls while the items stay the same.
                sortedComponents.Sort(GetComparer());
                candidates = sortedComponents;
            }
            else
            {
                candidates = components;
            }

            var resultFlag = false;
            // Keeps the caller's restriction, because restrictionType is overwritten per item and
            // one item's restriction must not carry over to the next.
            AllocationRestrictionType localAllocationRestrictionType = restrictionType;
            double localQuantityAllocatedPercent = allocatedFraction;
            // Null until something is allocated; afterwards it records whether the last successful
            // item was cumulative.
            bool? localFlag = null;
            for (var i = 0; i < candidates.Count; i++)
            {
                IMaterialRequirement localFilterSettingItem = candidates[i];
                if (localFilterSettingItem.get_BOMComponent() != null
                    && !localFilterSettingItem.get_IsCompleted())
                {
                    var localFlagIsReservationForThisOperationSequence = localFilterSettingItem.StockReservationExists();
                    var flagMatchesAllocationCriteria = localFilterSettingItem.get_BOMComponent().CanAllocate(
                            this.GetContext(),
                            this.GetLocation(),
                            this.GetParentLabel(),
                            GroupRunSpace);
                    // An item is restricted to reserved stock if the caller asked for that, if it
                    // already has a reservation, or if its own range or condition check fails.
                    restrictionType = localAllocationRestrictionType == AllocationRestrictionType.RestrictedToReserved
                        || localFlagIsReservationForThisOperationSequence
                        || !flagMatchesAllocationCriteria
                        ? AllocationRestrictionType.RestrictedToReserved
                        : AllocationRestrictionType.ConsiderAll;

                    // Items that are restricted but hold no reservation skip allocation and fall
                    // through to have their allocation cleared.
                    if (localFlagIsReservationForThisOperationSequence
                        || restrictionType == AllocationRestrictionType.ConsiderAll)
                    {
                        double localQuantityRemainingToAllocate = this.GetQuantityToAllocate(localFilterSettingItem, localFlag, localQuantityAllocatedPercent, partialAllocation);
                        double num2 = localFilterSettingItem.Owner.Allocate(
                            restrictionType,
                            localFilterSettingItem.get_BOMComponent().IsCumulative() ? AllowPartialAllocationType.Conditional : partialAllocation,
                            localQuantityRemainingToAllocate);
                        // Nothing allocated: try the next candidate.
                        if (num2 <= 0)
                        {
                            continue;
                        }

                        resultFlag = true;
                        // A non-cumulative item succeeded after cumulative items had started
                        // filling the need, so their shares are discarded and the fraction drops
                        // back to the group's committed total.
                        if (!localFilterSettingItem.get_BOMComponent().IsCumulative()
                            && localFlag == true)
                        {
                            for (var j = 0; j < i; j++)
                            {
                                IMaterialRequirement localFilterSettingItem2 = candidates[j];
                                if (localFilterSettingItem2.get_BOMComponent() != null
                                    && !localFilterSettingItem2.get_IsCompleted()
                                    && localFilterSettingItem2.get_BOMComponent().IsCumulative())
                                {
                                    localFilterSettingItem2.Owner.SetAllocatedQuantity(0);
                                }
                            }

                            localQuantityAllocatedPercent = allocatedFraction;
                        }

                        // Example: 3 of quantity 10 adds 0.3 to the running fraction.
                        localQuantityAllocatedPercent += num2 / localFilterSettingItem.get_Quantity();
                        localFlag = localFilterSettingItem.get_BOMComponent().IsCumulative();
                        // Snaps float noise such as 0.9999999999999999 to exactly 1, so the
                        // equality tests below and in the CanComplete rule succeed.
                        if (FloatMath.AreClose(localQuantityAllocatedPercent, 1, 1E-14, 1E-12))
                        {
                            localQuantityAllocatedPercent = 1;
                        }

                        bool? localFlag2 = localFlag;
                        var flag = false;
                        // A successful non-cumulative item fills the need alone and ends the pass.
                        if (localFlag2.GetValueOrDefault() == flag
                            && localFlag2.HasValue)
                        {
                            break;
                        }

                        // Cumulative items keep accumulating until the running fraction reaches 1.
                        if (localQuantityAllocatedPercent != 1)
                        {
                            continue;
                        }

                        break;
                    }

                    localFilterSettingItem.Owner.SetAllocatedQuantity(0);
                }
            }

            // With partial allocation forbidden, a pass that fills less than the whole need is
            // rolled back: every open allocation is cleared and the result becomes false.
            if (resultFlag
                && localQuantityAllocatedPercent < 1
                && partialAllocation == AllowPartialAllocationType.Never)
            {
                this.ApplyStockResults(null, null);
                localQuantityAllocatedPercent = allocatedFraction;
                resultFlag = false;
            }

            foreach (IMaterialRequirement localFilterSettingItem2 in candidates)
            {
                if (localFilterSettingItem2.get_BOMComponent() != null
                    && !localFilterSettingItem2.get_IsCompleted())
                {
                    localFilterSettingItem2.set_StockAvailabilityCheckResult(resultFlag);
                    var localActualAllocated = localFilterSettingItem2.Owner.GetAllocatedQuantity();
                    // An item can complete when allocation succeeded and it either got its full
                    // remaining quantity, or it is cumulative in a pass that ended on a cumulative
                    // item and the group reached exactly 1, or otherwise it took nothing. For
                    // example, a non-cumulative item that got 5 of 8 remaining cannot complete.
                    localFilterSettingItem2.set_CanComplete(
                        resultFlag &&
                        (
                         localActualAllocated == localFilterSettingItem2.get_QuantityRemaining()
                         || (localFilterSettingItem2.get_BOMComponent().IsCumulative() && (localFlag ?? true) ? localQuantityAllocatedPercent == 1 : localActualAllocated == 0)));
                }
            }

            return resultFlag;
        }

        /// <summary>
        /// Clears the allocations of all open component items and, where given, sets their check results.
        /// </summary>
        internal void ApplyStockResults(bool? stockAvailable = default, bool? canComplete = default)
        {
            // Iterates over all items, not just candidates, and skips only completed ones; a null
            // argument keeps the item's current value.
            foreach (IMaterialRequirement localFilterSettingItem in components)
            {
                if (!localFilterSettingItem.get_IsCompleted())
                {
                    localFilterSettingItem.Owner.SetAllocatedQuantity(0);
                    localFilterSettingItem.set_StockAvailabilityCheckResult(stockAvailable ?? localFilterSettingItem.get_StockAvailabilityCheckResult());
                    localFilterSettingItem.set_CanComplete(canComplete ?? localFilterSettingItem.get_CanComplete());
                }
            }
        }

        /// <summary>
        /// Returns true when all component items in the group are complete.
        /// </summary>
        public bool IsComplete()
        {
            return completedCount == components.Count;
        }

        /// <summary>
        /// Clears the scratch container for reuse.
        /// </summary>
        internal void Reset()
        {
            // Unsubscribing is required: otherwise events from the old items would still change
            // the counters of this instance after it is reused from the pool. The label is not
            // cleared because Attach overwrites it.
            line = null;
            foreach (IMaterialRequirement localFilterSettingItem in components)
            {
                localFilterSettingItem.remove_QuantityAllocatedChanged(quantityAllocatedHandler);
                localFilterSettingItem.remove_Completed(completedHandler);
            }

            components.Clear();
            sortedComponents.Clear();
            isSorted = false;
            allocatedFraction = 0;
            cumulativeFraction = 0;
            completedCount = 0;
        }

        private double GetQuantityToAllocate(IMaterialRequirement component, bool? lastWasCumulative, double allocatedPercent, AllowPartialAllocationType partialAllocation)
        {
            // A non-cumulative item that follows a cumulative success asks for nothing when
            // partial allocation is allowed. Otherwise it asks for the share left by
            // allocatedFraction, ignoring what the cumulative items took in this pass.
            if (component.get_BOMComponent()?.IsCumulative() == false && lastWasCumulative.GetValueOrDefault())
            {
                if (partialAllocation != AllowPartialAllocationType.Never)
                {
                    return 0;
                }

                return System.Math.Round(1 - allocatedFraction, 15) * component.get_Quantity();
            }

            // Example: quantity 10 and 0.4 already allocated gives 6. Rounding to 15 digits
            // removes float residue from 1 minus the fraction.
            return System.Math.Round(1 - allocatedPercent, 15) * component.get_Quantity();
        }

        private void OnQuantityAllocated(object sender, QuantityAllocatedEventArgs e)
        {
            IMaterialRequirement localFilterSettingItem = (IMaterialRequirement)sender;
            // The change is converted to a fraction of the item's quantity, so a change from 2 to
            // 5 of 10 adds 0.3.
            double localQuantityAllocatedPercent = (e.GetNewQuantity() - e.GetOldQuantity()) / localFilterSettingItem.get_Quantity();
            allocatedFraction += localQuantityAllocatedPercent;
            if (localFilterSettingItem.get_BOMComponent()?.IsCumulative() ?? false)
            {
                cumulativeFraction += localQuantityAllocatedPercent;
                // Share of the need still open among cumulative items, which is used to rescale
                // each cumulative item's multiplier.
                double num = System.Math.Round(1 - cumulativeFraction, 15);
                for (var i = 0; i < components.Count; i++)
                {
                    if (components[i].get_BOMComponent()?.IsCumulative() ?? false)
                    {
                        double quantityRequired = double.IsInfinity(components[i].get_QuantityAllocated())
                            ? 0
                            : FloatMath.RoundToZero(components[i].get_Quantity() - components[i].get_QuantityAllocated(), 1E-08);
                        // Example: cumulative A (quantity 10) holds 4 and B (quantity 20) holds 0,
                        // so the open share is 0.6. A gets 10*0.6/6 = 1 and B gets 20*0.6/20 =
                        // 0.6. An item with nothing still required, or with an infinite
                        // allocation, gets 0.
                        components[i].set_QuantityRemainingMultiplier(quantityRequired == 0.0 ? 0.0 : components[i].get_Quantity() * num / quantityRequired);
                    }
                }
            }
        }

        private void OnCompleted(object sender, System.EventArgs e)
        {
            // Each Completed event counts once; the line is notified when the count reaches the
            // number of items.
            completedCount++;
            if (this.IsComplete())
            {
                line.CountSatisfied();
            }
        }

        /// <summary>
        /// Orders items that have a stock reservation first, then by ascending ListIndex.
        /// </summary>
        private static readonly System.Collections.Generic.Comparer<IMaterialRequirement> comparer = System.Collections.Generic.Comparer<IMaterialRequirement>.Create(Compare);

        private static System.Collections.Generic.Comparer<IMaterialRequirement> GetComparer()
        {
            return comparer;
        }

        private static int Compare(IMaterialRequirement left, IMaterialRequirement right)
        {
            // The operands are reversed so true sorts before false.
            int num = right.StockReservationExists().CompareTo(left.StockReservationExists());
            if (num == 0)
            {
                return left.get_ListIndex().CompareTo(right.get_ListIndex());
            }

            return num;
        }
    }

    /// <summary>
    /// Pool of reusable allocation-group scratch containers.
    /// </summary>
    internal sealed class AllocationGroupPool
    {
        /// <summary>
        /// Instances are pushed back only by Release, after Reset has detached them.
        /// </summary>
        private readonly System.Collections.Generic.Stack<AllocationGroup> pool = [];

        /// <summary>
        /// Rents a scratch container for the specified allocation line.
        /// </summary>
        internal AllocationGroup Acquire(AllocationLine allocationLine, string label)
        {
            AllocationGroup group;
            if (pool.Count == 0)
            {
                group = new AllocationGroup();
            }
            else
            {
                group = pool.Pop();
            }

            // Attach runs on both new and reused instances; a reused one has already been reset by
            // Release.
            group.Attach(allocationLine, label);
            return group;
        }

        /// <summary>
        /// Returns a scratch container to the pool.
        /// </summary>
        internal void Release(AllocationGroup group)
        {
            // Reset must come before Push, so a pooled instance never keeps event subscriptions or
            // counters from its last line.
            group.Reset();
            pool.Push(group);
        }
    }
}
