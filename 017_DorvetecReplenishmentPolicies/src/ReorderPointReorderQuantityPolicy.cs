/*
 * Applies an (s, nQ) rule on each check. It evaluates the reorder point and a lot size clamped to
 * zero or more, then traces both with the inventory position. When the position is at or below the
 * reorder point, it orders the fewest whole lots that lift the position above that point.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class ReorderPointReorderQuantityPolicy : IReplenishmentPolicy
    {
        private readonly IPropertyReader _reorderPointProperty;
        private readonly IPropertyReader _reorderQuantityProperty;

        public ReorderPointReorderQuantityPolicy(IPropertyReaders properties)
        {
            _reorderPointProperty = properties.GetProperty("ReorderPoint");
            _reorderQuantityProperty = properties.GetProperty("ReorderQuantity");
        }

        public bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity)
        {
            var reorderPoint = _reorderPointProperty.GetDoubleValue(context);

            orderQuantity = Math.Max(_reorderQuantityProperty.GetDoubleValue(context), 0);

            context.ExecutionInformation.TraceInformation(string.Format(
                Properties.Resources.Trace_ReorderPointReorderQuantityPolicy_ReplenishmentPolicyParameters,
                context.CurrentInventoryPosition, reorderPoint, orderQuantity));

            if (context.CurrentInventoryPosition <= reorderPoint)
            {
                if (orderQuantity > 0)
                {
                    // Example: reorder point 20 and lot 30 at position 5 give floor(15/30)+1 = 1
                    // lot of 30, while position -50 gives floor(70/30)+1 = 3 lots, or 90, which
                    // reaches 40 and so exceeds 20.
                    var multiplier =
                        (int) Math.Floor((reorderPoint - context.CurrentInventoryPosition) / orderQuantity) + 1;

                    orderQuantity = multiplier * orderQuantity;
                }

                // A zero lot skips the multiplier, which avoids dividing by zero, and then returns
                // false.
                return orderQuantity > 0;
            }

            orderQuantity = 0;
            return false;
        }
    }
}
