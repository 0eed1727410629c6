/*
 * Applies an (s, S) rule on each check. It evaluates the reorder point and the order-up-to level
 * against the context and traces them with the inventory position. When the position is at or
 * below the reorder point, it orders the gap up to the order-up-to level.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class MinMaxPolicy : IReplenishmentPolicy
    {
        private readonly IPropertyReader _reorderPointProperty;
        private readonly IPropertyReader _orderUpToLevelProperty;

        public MinMaxPolicy(IPropertyReaders properties)
        {
            _reorderPointProperty = properties.GetProperty("ReorderPoint");
            _orderUpToLevelProperty = properties.GetProperty("OrderUpToLevel");
        }

        public bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity)
        {
            var reorderPoint = _reorderPointProperty.GetDoubleValue(context);

            var orderUpToLevel = _orderUpToLevelProperty.GetDoubleValue(context);

            context.ExecutionInformation.TraceInformation(string.Format(Properties.Resources
                .Trace_MinMaxPolicy_ReplenishmentPolicyParameters, context.CurrentInventoryPosition, reorderPoint,
                orderUpToLevel));

            // Example: with reorder point 20 and level 100, position 15 orders 85 and position 20
            // also triggers; if the level were 10, the gap clamps to 0 and no order is placed.
            if (context.CurrentInventoryPosition <= reorderPoint)
            {
                orderQuantity = Math.Max(orderUpToLevel - context.CurrentInventoryPosition, 0);
                return orderQuantity > 0;
            }

            orderQuantity = 0;
            return false;
        }
    }
}
