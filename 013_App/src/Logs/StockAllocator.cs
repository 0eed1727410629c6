using System;
using System.Linq;

using AddInContexts;
using App.Diagnostics;
using App.Support2;
using App.Tokens;
using Dorvetec.Engine.Materials.Inventory;
using Dorvetec.DorvetecEnums;

namespace Logs
{
    /// <summary>
    /// Manages the projected stock allocation for an individual MaterialRequirement.
    /// This represents an allocation of part of a StockEntry to a MaterialRequirement that
    /// has not been executed yet.
    /// This class is not thread-safe.
    /// </summary>
    internal sealed class StockAllocator
    {
        /// <summary>
        /// The MaterialRequirement that owns this ProjectedStockAllocation.
        /// </summary>
        private readonly IMaterialRequirement requirement;

        /// <summary>
        /// The allocation that this class manages.
        /// </summary>
        private double allocation;

        /// <summary>
        /// Creates a new instance of the ProjectedStockAllocation.
        /// </summary>
        /// <param name="materialRequirement">The MaterialRequirement that owns this ProjectedStockAllocation.</param>
        public StockAllocator(IMaterialRequirement materialRequirement)
        {
            requirement = materialRequirement;
        }

        /// <summary>
        /// Allocates stock of a StockEntry to a projected MaterialRequirement.
        /// </summary>
        internal double Allocate(AllocationRestrictionType restrictionType, AllowPartialAllocationType partialType, double quantity)
        {
            // Allocate recomputes the target from scratch on each call and then applies only the
            // difference against the previous allocation. Calling it again with the same inputs
            // therefore leaves the tracked constraint where it was.
            TokenRunSpace token = requirement.ParentToken;
            var trace = token.TraceFlag;
            var stockKey = requirement.StockKey;
            var stockBuffer = stockKey.GetStockBuffer();
            var remaining = requirement.QuantityRemaining;

            string? ownerName = null;
            string? materialRunSpaceName = null;
            string? materialDisplayName = null;
            string? siteName = null;
            string? materialName = null;
            string? bomName = null;
            string? bomGroupName = null;
            // The names are gathered only when tracing, so an untraced run does not pay for the
            // string lookups. With trace off they stay null and are never read.
            if (trace)
            {
                ownerName = requirement.ParentObjectDef.HierarchicalName;
                materialRunSpaceName = requirement.MaterialRunSpace?.HierarchicalName ?? "<none>";
                materialDisplayName = !string.IsNullOrEmpty(requirement.MaterialDisplayName) ? requirement.MaterialDisplayName : "<unspecified>";
                siteName = requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>";
                materialName = !string.IsNullOrEmpty(requirement.MaterialName) ? requirement.MaterialName : "<unspecified>";
                bomName = requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>";
                bomGroupName = requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>";
                string format = ResourceStrings.ProjectedAllocationRequestTrace(); object[] args = { ownerName, remaining, materialRunSpaceName, materialDisplayName, siteName, materialName, bomName, bomGroupName, restrictionType, partialType, quantity }; string message = string.Format(format, args);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // Start with the allocation possible from the StockEntry based on what is available for the
            // provided AllocationRestrictionType.
            var available = this.GetRestrictedAvailability(restrictionType);
            if (trace)
            {
                string format = ResourceStrings.ProjectedAllocationAvailableTrace(); object[] args = { ownerName, available, materialRunSpaceName, materialDisplayName, siteName, materialName, bomName, bomGroupName }; string message = string.Format(format, args);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // Next, further limit the allocation based on the minimum between what remains of the MR
            // and the Quantity provided as a parameter.
            var allocated = Math.Min(Math.Min(available, remaining), quantity);
            if (trace)
            {
                string format = ResourceStrings.ProjectedAllocationLimitedTrace(); object[] args = { allocated, ownerName, remaining, materialRunSpaceName, materialDisplayName, siteName, materialName, bomName, bomGroupName }; string message = string.Format(format, args);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // If there's a partial allocation and the caller doesn't allow a partial allocation
            // then set the allocation to zero.
            // Partial allocation is allowed if the caller allows it (Allow), or if the caller allows it
            // on a conditional basis and the stock accepts the demand of the requirement's owner.
            if (allocated > 0 && allocated < remaining &&
                (
                    partialType == AllowPartialAllocationType.Never ||
                    (
                        partialType == AllowPartialAllocationType.Conditional &&
                        stockBuffer.AcceptsDemandFor(token, requirement.ParentObjectDef) == false
                    )
                )
               )
            {
                if (trace)
                {
                    string format = ResourceStrings.ProjectedAllocationPartialRejectedTrace(); object[] args = { ownerName, allocated, materialRunSpaceName, materialDisplayName, siteName, materialName, bomName, bomGroupName }; string message = string.Format(format, args);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                allocated = 0;
                if (trace)
                {
                    string format = ResourceStrings.ProjectedAllocationSetTrace(); object[] args = { allocated, ownerName, remaining, materialRunSpaceName, materialDisplayName, siteName, materialName, bomName, bomGroupName }; string message = string.Format(format, args);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
            }

            // Track the constraint based on the remaining change in the ProjectedStockAllocation.

            var delta = allocated - allocation;
            // A near-zero delta is skipped, so rounding noise does not produce a constraint
            // update. The stored allocation then keeps its previous value, and that value is what
            // gets returned.
            if (!FloatComparer.AreEqual(delta, 0.0))
            {
                stockBuffer.SetConstraint(requirement.ConstraintScope, stockKey, delta);
                // The constraint scope does not change between calls to this method,
                // so there's no need to adjust (move) the tracked constraint from any other scope.

                allocation = allocated;
            }

            return allocation;
        }

        /// <summary>
        /// Allocates an absolute quantity of stock to an MR, possibly releasing the reservation of
        /// some or all of the stock.
        /// </summary>
        internal void SetAllocatedQuantity(double quantity)
        {
            // This is an exact comparison, unlike the tolerance used in Allocate, so any tiny
            // difference still posts a constraint delta.
            if (quantity != allocation)
            {
                // Example: with a stored allocation of 5, setting 3 gives a delta of -2, which
                // releases 2 from the constraint scope.
                var delta = quantity - allocation;
                allocation = quantity;
                // Track the stock for projected constraint reporting.

                var token = requirement.ParentToken;
                var trace = token.TraceFlag;
                var stockKey = requirement.StockKey;
                var stockBuffer = stockKey.GetStockBuffer();

                if (trace)
                {
                    string format = ResourceStrings.ProjectedAllocationSetTrace(); object[] args = { allocation, requirement.ParentObjectDef.HierarchicalName, requirement.QuantityRemaining, requirement.MaterialRunSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(requirement.MaterialDisplayName) ? requirement.MaterialDisplayName : "<unspecified>", requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(requirement.MaterialName) ? requirement.MaterialName : "<unspecified>", requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>", requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>" }; string message = string.Format(format, args);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }

                stockBuffer.SetConstraint(requirement.ConstraintScope, stockKey, delta);
            }
        }

        /// <summary>
        /// The current projected allocation.
        /// </summary>
        internal double GetAllocatedQuantity()
        {
            return allocation;
        }

        /// <summary>
        /// Resets the projected allocation to 0.
        /// </summary>
        internal void Reset()
        {
            // Only the stored value is zeroed and no constraint delta is posted. Callers must
            // clear the buffer constraints separately, as AllocationBatch.ResetChecks does.
            allocation = 0;
        }

        /// <summary>
        /// Calculates how much stock of a StockEntry is really available to this MR for the allocation
        /// restriction provided.
        /// </summary>
        private double GetRestrictedAvailability(AllocationRestrictionType restrictionType)
        {
            var token = requirement.ParentToken;
            var stockKey = requirement.StockKey;
            var stockBuffer = stockKey.GetStockBuffer();
            var remaining = requirement.QuantityRemaining;

            // Request-scope constraints always count against availability. RequestedItem-scope
            // constraints count only when the requirement itself works in the RequestedItem scope.
            var constrained = stockBuffer.GetConstraint(ConstraintScope.Request, stockKey);
            if (requirement.ConstraintScope == ConstraintScope.RequestedItem)
            {
                constrained += stockBuffer.GetConstraint(ConstraintScope.RequestedItem, stockKey);
            }

            // Determine how much stock is available for the MR based on the restriction mode.
            double available;
            switch (restrictionType)
            {
                case AllocationRestrictionType.Unrestricted:
                    {
                        var promised = stockBuffer.AvailableToPromise(token, stockKey);
                        // The result is clamped at zero so that over-constrained stock never
                        // yields a negative availability, which would otherwise flow through
                        // Math.Min in Allocate.
                        available = Math.Max(promised - constrained, 0);
                    }
                    break;

                case AllocationRestrictionType.RestrictedToReserved:
                    available = Math.Max(stockBuffer.OnHandByComponent(stockKey) - constrained, 0);
                    break;

                default:
                    // An unrecognised restriction type makes no stock available at all.
                    available = 0;
                    break;
            }

            // If the modified StockAvailability is approximately equal to the MR QuantityRemaining,
            // then we want to allow the full MR allocation.  It will generally be equal, but subtle rounding differences
            // can occur depending on the sequence of arithmetic used to compute the value.
            if (FloatComparer.AreEqual(available, remaining)) // Default relative and absolute precision.
            {
                // The value is snapped to exactly remaining so that Allocate's strict "allocated <
                // remaining" test does not treat a full allocation as partial and reject it.
                available = remaining;
            }

            return available;
        }
    }
}
