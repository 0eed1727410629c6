/*
 * Registers the reorder point/reorder quantity policy with the host under a fixed identifier, with
 * a name, a description of the (s, nQ) rule, two expression properties and a factory for
 * ReorderPointReorderQuantityPolicy. The names ReorderPoint and ReorderQuantity declared in
 * DefineSchema must match the names the policy reads through GetProperty.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class ReorderPointReorderQuantityPolicyDefinition : IReplenishmentPolicyDefinition
    {
        private static readonly Guid Guid = new Guid("{19598d23-9256-4082-a9bf-f082bfcbb9f0}");

        public string Name => "Reorder Point/Reorder Qty";

        public string Description =>
            "Sometimes referred to as the (s, nQ) policy where s is the reorder point and Q is a fixed reorder quantity (a fixed lot size). When the inventory position falls to or below the reorder point, s, then replenishment is required so as to bring the inventory position just above s. The size of the replenishment order is a multiple of the reorder quantity, Q. In other words, if the inventory position is y, and y≤s, then a replenishment order of size nQ is required, where n is the smallest integer such that y+nQ>s.";

        public Guid UniqueID => Guid;

        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            var reorderPointProperty = propertyDefinitions.AddExpressionProperty("ReorderPoint", "0.0");
            reorderPointProperty.DisplayName = "Reorder Point";
            reorderPointProperty.Description =
                "The minimum threshold for the inventory position that signals the need to place a replenishment order.";

            // With the default lot of 0.0 the policy never orders until this expression evaluates
            // above zero, because a zero or negative quantity is clamped to zero and returns
            // false.
            var reorderQuantityProperty = propertyDefinitions.AddExpressionProperty("ReorderQuantity", "0.0");
            reorderQuantityProperty.DisplayName = "Reorder Quantity";
            reorderQuantityProperty.Description = "The fixed reorder quantity when placing a replenishment order.";
        }

        /// <summary>
        /// Each call returns a fresh policy holding readers for the properties declared above.
        /// </summary>
        public IReplenishmentPolicy CreatePolicy(IPropertyReaders properties) =>
            new ReorderPointReorderQuantityPolicy(properties);
    }
}
