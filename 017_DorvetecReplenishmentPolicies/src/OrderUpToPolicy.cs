/*
 * Applies a base-stock rule on each check. It evaluates the order-up-to level, traces it with the
 * inventory position, and orders exactly the shortfall whenever the position is strictly below
 * that level.
 */
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class OrderUpToPolicy : IReplenishmentPolicy
    {
        private readonly IPropertyReader _orderUpToLevelProperty;

        public OrderUpToPolicy(IPropertyReaders properties)
        {
            _orderUpToLevelProperty = properties.GetProperty("OrderUpToLevel");
        }

        public bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity)
        {
            var orderUpToLevel = _orderUpToLevelProperty.GetDoubleValue(context);

            context.ExecutionInformation.TraceInformation(string.Format(Properties.Resources
                .Trace_OrderUpToPolicy_ReplenishmentPolicyParameters, context.CurrentInventoryPosition,
                orderUpToLevel));

            // The strict comparison means a position equal to the level orders nothing, and no
            // clamp is needed because the difference is positive inside this branch; for example,
            // level 50 and position 42 order 8.
            if (context.CurrentInventoryPosition < orderUpToLevel)
            {
                orderQuantity = orderUpToLevel - context.CurrentInventoryPosition;
                return true;
            }

            orderQuantity = 0;
            return false;
        }
    }
}
