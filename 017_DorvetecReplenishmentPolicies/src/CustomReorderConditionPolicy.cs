/*
 * Decides whether a fixed-size replenishment order is needed by evaluating two expression
 * properties on each check: a condition that counts as true only when it evaluates above zero, and
 * a quantity clamped to zero or more. The constructor caches both property readers once, and each
 * CheckPolicy call evaluates them against the supplied context and traces them before deciding.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class CustomReorderConditionPolicy : IReplenishmentPolicy
    {
        private readonly IPropertyReader _reorderConditionProperty;
        private readonly IPropertyReader _reorderQuantityProperty;

        public CustomReorderConditionPolicy(IPropertyReaders properties)
        {
            _reorderConditionProperty = properties.GetProperty("ReorderCondition");
            _reorderQuantityProperty = properties.GetProperty("ReorderQuantity");
        }

        public bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity)
        {
            var reorderCondition = _reorderConditionProperty.GetDoubleValue(context) > 0;

            orderQuantity = Math.Max(_reorderQuantityProperty.GetDoubleValue(context), 0);

            context.ExecutionInformation.TraceInformation(string.Format(
                Properties.Resources.Trace_CustomReorderConditionPolicy_ReplenishmentPolicyParameters,
                context.CurrentInventoryPosition, reorderCondition, orderQuantity));

            if (reorderCondition)
            {
                // A true condition with a zero quantity still returns false; for example,
                // condition 1 with quantity -5 clamps to 0 and places no order.
                return orderQuantity > 0;
            }

            orderQuantity = 0;
            return false;
        }
    }
}
