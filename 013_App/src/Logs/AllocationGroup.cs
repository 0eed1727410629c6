/*
 * Tracks a set of material requirements that together can satisfy one allocation request, and
 * tries to reserve stock across them. AddAllocation registers each requirement, subscribes to its
 * allocation-change and completion events, and folds its already allocated fraction into running
 * totals. Those handlers then keep the totals and the completed count current. Allocate walks the
 * unfinished requirements and asks each pending reservation for at most the quantity still needed
 * to reach a whole (fraction 1.0). It then records on every requirement whether stock is available
 * and whether it can complete. Begin must run before use, and Release afterward detaches every
 * handler so the instance can be reused.
 */
using System;
using System.Collections.Generic;
using App.Facility;
using App.Inventory;
using App.Support2;
using App.Tokens;
using Dorvetec.Engine.Materials.Inventory;
using AllocationRequest = Allocation.AllocationLine;

namespace Logs;

/// <summary>
/// Container for all items being used to select components for an entity.
/// </summary>
internal sealed class AllocationGroup
{
    /// <summary>
    /// Cached once so that every Allocate sort reuses the same comparer instance instead of
    /// building a new one.
    /// </summary>
    private static readonly Comparer<IMaterialRequirement> s_requirementComparer = Comparer<IMaterialRequirement>.Create(CompareRequirements);

    /// <summary>
    /// Set by Begin and cleared by Release; every accessor below dereferences it, so they only work
    /// between those two calls.
    /// </summary>
    private AllocationRequest _request;
    private string _label = string.Empty;
    /// <summary>
    /// Requirements in insertion order; each one's ListIndex is its position here, which the
    /// comparer uses as a tie-breaker.
    /// </summary>
    private readonly List<IMaterialRequirement> _componentQuantities = new List<IMaterialRequirement>();
    /// <summary>
    /// Working copy that Allocate sorts; _isSorted only records that it holds the same members as
    /// _componentQuantities, not that its order is current.
    /// </summary>
    private readonly List<IMaterialRequirement> _componentQuantitiesSorted = new List<IMaterialRequirement>();
    private bool _isSorted;
    /// <summary>
    /// Sum over all requirements of QuantityAllocated / Quantity, e.g. 4 of 10 plus 5 of 20 gives
    /// 0.65; Allocate uses it as the starting fraction before any new pending allocation.
    /// </summary>
    private double _reservedOrNonFixedAmount;
    /// <summary>
    /// The same sum restricted to requirements whose BOMComponent allows partial allocation; it
    /// drives QuantityRemainingMultiplier.
    /// </summary>
    private double _nonFixedAmount;
    /// <summary>
    /// Counts requirements that were completed when added or have since raised Completed;
    /// IsComplete compares it with the list count.
    /// </summary>
    private int _completedComponentsCount;

    /// <summary>
    /// Delegates are created once in the constructor, so the same instances are attached in
    /// AddAllocation and detached in Release.
    /// </summary>
    private readonly EventHandler<QuantityChangedEventArgs> _componentQuantityQuantityAllocatedChangedHandler;
    private readonly EventHandler _componentQuantityCompletedHandler;

    public AllocationGroup()
    {
        _componentQuantityQuantityAllocatedChangedHandler = ComponentQuantity_QuantityAllocatedChanged;
        _componentQuantityCompletedHandler = ComponentQuantity_Completed;
    }

    /// <summary>
    /// Called by the pool on each acquire; the request must be set before any accessor or Allocate
    /// runs.
    /// </summary>
    internal void Begin(AllocationRequest request, string label)
    {
        this._request = request;
        this.SetLabel(label);
    }

    public TokenRunSpace GetSession()
    {
        return this._request.GetSource();
    }

    public ObjectRunSpace GetItem()
    {
        return this._request.GetTarget();
    }

    public BillOfMaterialsGroupRunSpace RunSpace
    {
        get { return this._request.RunSpace; }
    }

    public BillOfMaterialsRunSpace GetComponent()
    {
        return this._request.GetSchedule();
    }

    public string GetLabel()
    {
        return this._label;
    }

    private void SetLabel(string label)
    {
        this._label = label;
    }

    public string GetRequestName()
    {
        return this._request.GetKey();
    }

    internal void AddAllocation(IMaterialRequirement componentQuantity)
    {
        _componentQuantities.Add(componentQuantity);
        // ListIndex must be set before any sort, because CompareRequirements falls back to it to
        // keep insertion order among ties.
        componentQuantity.ListIndex = _componentQuantities.Count - 1;
        componentQuantity.QuantityAllocatedChanged += this._componentQuantityQuantityAllocatedChangedHandler;
        componentQuantity.Completed += this._componentQuantityCompletedHandler;
        // A requirement that is already partly allocated contributes its share now, because the
        // change handler only sees later deltas; e.g. 3 allocated of 12 adds 0.25.
        double fractionAllocated = componentQuantity.QuantityAllocated / componentQuantity.Quantity;
        _reservedOrNonFixedAmount += fractionAllocated;
        if (componentQuantity.BOMComponent?.AllowsPartial() ?? false)
        {
            _nonFixedAmount += fractionAllocated;
        }
        if (componentQuantity.IsCompleted)
        {
            _completedComponentsCount++;
        }
        // Membership changed, so the sorted copy must be rebuilt on the next Allocate.
        this._isSorted = false;
    }

    internal bool Allocate(AllocationRestrictionType restrictionType, AllowPartialAllocationType partialAllocationType)
    {
        // An empty group counts as complete (0 == 0), so it returns true without touching any
        // requirement.
        if (this.IsComplete())
        {
            return true;
        }

        List<IMaterialRequirement> componentQuantityToIterateOver;
        // With one requirement the order cannot matter, so the sort is skipped.
        if (_componentQuantities.Count == 1)
        {
            componentQuantityToIterateOver = _componentQuantities;
        }
        else if (_request.CanAllocate())
        {
            // The copy is rebuilt only when membership changed, but it is re-sorted on every call
            // because whether a stock reservation exists can change between calls.
            if (!_isSorted)
            {
                _componentQuantitiesSorted.Clear();
                _componentQuantitiesSorted.AddRange(_componentQuantities);
                _isSorted = true;
            }
            _componentQuantitiesSorted.Sort(RequirementComparer);
            componentQuantityToIterateOver = _componentQuantitiesSorted;
        }
        else
        {
            componentQuantityToIterateOver = _componentQuantities;
        }
        bool areAllocationsPossible = false;
        AllocationRestrictionType actualRestrictionType = restrictionType;
        // Starts from what is already allocated; each successful pending allocation below adds its
        // fraction until the total reaches 1.0.
        double currentFractionAllocated = _reservedOrNonFixedAmount;
        // Null until the first successful allocation; after that it holds whether the last
        // component that received stock allows partial allocation.
        bool? currentComponentAllowsPartial = null;
        for (int i = 0; i < componentQuantityToIterateOver.Count; i++)
        {
            IMaterialRequirement componentQuantity = componentQuantityToIterateOver[i];
            if (componentQuantity.BOMComponent != null && !componentQuantity.IsCompleted)
            {
                bool hasStockReservation = componentQuantity.StockReservationExists();
                bool canAllocate = componentQuantity.BOMComponent.CanAllocate(this.GetSession(), this.GetItem(), this.GetRequestName(), RunSpace);

                // Allocation is forced to reserved stock when the requirement already has a
                // reservation, when the caller asked for reserved only, or when the component's
                // range or validity check fails now.
                actualRestrictionType = (hasStockReservation || restrictionType == AllocationRestrictionType.RestrictedToReserved || !canAllocate) ? AllocationRestrictionType.RestrictedToReserved : AllocationRestrictionType.Unrestricted;
                // A component that failed its check and has no reservation ends up restricted
                // without a reservation, so it falls through to the reset below and gets nothing.
                if (hasStockReservation || actualRestrictionType == AllocationRestrictionType.Unrestricted)
                {
                    double maxQuantityToAllocate = GetMaximumQuantityToAllocate(componentQuantity, currentComponentAllowsPartial, currentFractionAllocated, partialAllocationType);
                    // Components that allow partial always allocate with Conditional, while others
                    // use the caller's partial policy. The cap keeps the running total from
                    // passing 1.0.
                    double quantityAllocated = componentQuantity.PendingStockReservation.Allocate(actualRestrictionType, componentQuantity.BOMComponent.AllowsPartial() ? AllowPartialAllocationType.Conditional : partialAllocationType, maxQuantityToAllocate);
                    // Nothing was allocated, so the loop moves on; the continue skips the reset at
                    // the end of the body because there is nothing to clear.
                    if (!(quantityAllocated > 0))
                    {
                        continue;
                    }

                    areAllocationsPossible = true;
                    // A whole-only component received stock after earlier partial ones did, so
                    // those earlier pending amounts are zeroed and the fraction restarts from the
                    // committed baseline. GetMaximumQuantityToAllocate caps this case at 0 unless
                    // the policy is Never.
                    if (!componentQuantity.BOMComponent.AllowsPartial() && currentComponentAllowsPartial == true)
                    {
                        for (int m = 0; m < i; m++)
                        {
                            IMaterialRequirement previousComponentQuantity = componentQuantityToIterateOver[m];
                            if (previousComponentQuantity.BOMComponent != null && !previousComponentQuantity.IsCompleted && previousComponentQuantity.BOMComponent.AllowsPartial())
                            {
                                previousComponentQuantity.PendingStockReservation.SetAllocatedQuantity(0);
                            }
                        }

                        currentFractionAllocated = _reservedOrNonFixedAmount;
                    }

                    // E.g. with Quantity 10 and a running total of 0.4, allocating 6 gives 0.4 +
                    // 0.6 = 1.0.
                    currentFractionAllocated += quantityAllocated / componentQuantity.Quantity;
                    currentComponentAllowsPartial = componentQuantity.BOMComponent.AllowsPartial();

                    // Snaps rounding residue such as 0.9999999999999999 to exactly 1.0, so that
                    // the exact comparisons below and in the final pass succeed.
                    if (FloatComparer.AreEqual(currentFractionAllocated, 1.0, 1e-14, 1e-12))
                    {
                        currentFractionAllocated = 1.0;
                    }

                    // After a whole-only component receives stock, no further components are
                    // tried.
                    if (currentComponentAllowsPartial == false)
                    {
                        break;
                    }

                    // Partial components keep accumulating until the total reaches exactly 1.0.
                    if (currentFractionAllocated != 1)
                    {
                        continue;
                    }

                    break;
                }

                // Reached when the requirement was not eligible to allocate; any stale pending
                // amount from an earlier call is cleared.
                componentQuantity.PendingStockReservation.SetAllocatedQuantity(0);
            }
        }

        // Under the Never policy a partial result is discarded: pending amounts are cleared, the
        // flags are left as they were, and the outcome becomes not possible.
        if (areAllocationsPossible && currentFractionAllocated < 1 && partialAllocationType == AllowPartialAllocationType.Never)
        {
            SetCheckResults(null, null);
            currentFractionAllocated = _reservedOrNonFixedAmount;
            areAllocationsPossible = false;
        }

        // Every unfinished requirement gets the same availability result.
        foreach (IMaterialRequirement componentQuantity in componentQuantityToIterateOver)
        {
            if (componentQuantity.BOMComponent != null && !componentQuantity.IsCompleted)
            {
                componentQuantity.StockAvailabilityCheckResult = areAllocationsPossible;
                double quantityAllocated = componentQuantity.PendingStockReservation.GetAllocatedQuantity();
                // CanComplete holds when stock was found and this requirement's pending amount
                // equals what it still needs. It also holds for a partial component, when the last
                // allocating component was partial or there was none, if the group total reached
                // 1.0. Otherwise it holds only if this requirement received nothing.
                componentQuantity.CanComplete = areAllocationsPossible && (quantityAllocated == componentQuantity.QuantityRemaining || ((componentQuantity.BOMComponent.AllowsPartial() && (currentComponentAllowsPartial ?? true)) ? currentFractionAllocated == 1 : quantityAllocated == 0));
            }
        }

        return areAllocationsPossible;
    }

    /// <summary>
    /// Zeroes the pending allocation of every unfinished requirement and overwrites its two flags
    /// only where a non-null value is given; completed requirements are left untouched.
    /// </summary>
    internal void SetCheckResults(bool? stockAvailabilityCheck = null, bool? canComplete = null)
    {
        foreach (IMaterialRequirement componentQuantity in _componentQuantities)
        {
            if (!componentQuantity.IsCompleted)
            {
                componentQuantity.PendingStockReservation.SetAllocatedQuantity(0);
                componentQuantity.StockAvailabilityCheckResult = stockAvailabilityCheck ?? componentQuantity.StockAvailabilityCheckResult;
                componentQuantity.CanComplete = canComplete ?? componentQuantity.CanComplete;
            }
        }
    }

    public bool IsComplete()
    {
        return this._completedComponentsCount == this._componentQuantities.Count;
    }

    /// <summary>
    /// Returns the instance to a blank state for reuse. Handlers are removed before the list is
    /// cleared; otherwise the old requirements would keep calling into a recycled group.
    /// </summary>
    internal void Release()
    {
        this._request = null;

        // Remove event handlers
        foreach (IMaterialRequirement quantity in this._componentQuantities)
        {
            quantity.QuantityAllocatedChanged -= this._componentQuantityQuantityAllocatedChangedHandler;
            quantity.Completed -= this._componentQuantityCompletedHandler;
        }

        // Clear fields
        this._componentQuantities.Clear();
        this._componentQuantitiesSorted.Clear();
        this._isSorted = false;
        this._reservedOrNonFixedAmount = 0;
        this._nonFixedAmount = 0;
        this._completedComponentsCount = 0;
    }

    private double GetMaximumQuantityToAllocate(
        IMaterialRequirement quantity,
        bool? currentComponentAllowsPartial, double currentFractionAllocated,
        AllowPartialAllocationType partialAllocationType)
    {
        // This is a whole-only component after partial ones. Under any policy other than Never it
        // gets nothing; under Never it may take the share still missing from the committed
        // baseline alone, e.g. baseline 0.2 and Quantity 5 give 0.8 * 5 = 4.
        if (quantity.BOMComponent?.AllowsPartial() == false && currentComponentAllowsPartial == true)
        {
            if (partialAllocationType != AllowPartialAllocationType.Never)
            {
                return 0;
            }

            return (Math.Round(1.0 - _reservedOrNonFixedAmount, 15) * quantity.Quantity);
        }
        // Otherwise the cap is what is still missing from the running total, rounded to 15
        // decimals to drop floating residue; e.g. a total of 0.65 and Quantity 20 give 0.35 * 20 =
        // 7.
        return (Math.Round(1.0 - currentFractionAllocated, 15) * quantity.Quantity);
    }

    private void ComponentQuantity_QuantityAllocatedChanged(object sender, QuantityChangedEventArgs e)
    {
        IMaterialRequirement componentQuantity = (IMaterialRequirement)sender;
        // Only the delta is applied, because AddAllocation already counted the amount present when
        // the requirement joined.
        double changeInReservationFraction = (e.NewQuantity() - e.PreviousQuantity()) / componentQuantity.Quantity;
        this._reservedOrNonFixedAmount += changeInReservationFraction;

        if (componentQuantity.BOMComponent?.AllowsPartial() ?? false)
        {
            this._nonFixedAmount += changeInReservationFraction;
            // Each partial requirement's multiplier is Quantity * (1 - partial total) / (Quantity
            // - QuantityAllocated). E.g. A (10, 4 allocated) and B (20, 0 allocated) give a
            // partial total of 0.4, so A gets 10*0.6/6 = 1 and B gets 20*0.6/20 = 0.6. A
            // requirement with nothing left, or with an infinite allocation, gets 0.
            double quantityToIgnore = Math.Round(1.0 - this._nonFixedAmount, 15);
            for (int i = 0; i < _componentQuantities.Count; i++)
            {
                IMaterialRequirement quantity = _componentQuantities[i];
                if (quantity.BOMComponent?.AllowsPartial() ?? false)
                {
                    double maximumAllocatableQuantity = double.IsInfinity(quantity.QuantityAllocated) ? 0 : FloatComparer.Round(quantity.Quantity - quantity.QuantityAllocated, 1e-08);
                    quantity.QuantityRemainingMultiplier = maximumAllocatableQuantity == 0 ? 0 : quantity.Quantity * quantityToIgnore / maximumAllocatableQuantity;
                }
            }
        }
    }

    private void ComponentQuantity_Completed(object sender, EventArgs e)
    {
        // Requirements that were already completed when added were counted in AddAllocation, so
        // only later completions arrive here.
        _completedComponentsCount += 1;
        if (this.IsComplete())
        {
            // Notifies the request once the count reaches the number of requirements.
            this._request.CountSatisfied();
        }
    }

    private static Comparer<IMaterialRequirement> RequirementComparer
    {
        get { return s_requirementComparer; }
    }

    /// <summary>
    /// Requirements with an existing stock reservation sort first, because the operands are swapped
    /// so true orders before false. Ties fall back to ListIndex, which keeps insertion order and
    /// makes the unstable List.Sort deterministic.
    /// </summary>
    private static int CompareRequirements(IMaterialRequirement first, IMaterialRequirement second)
    {
        int result = second.StockReservationExists().CompareTo(first.StockReservationExists());
        if (result == 0)
        {
            return first.ListIndex.CompareTo(second.ListIndex);
        }
        return result;
    }
}
