/*
 * Registers the min/max policy with the host under a fixed identifier, with a name, a description
 * of the (s, S) rule, two expression properties and a factory for MinMaxPolicy. DefineSchema
 * declares ReorderPoint and OrderUpToLevel, the same names the policy reads through GetProperty.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class MinMaxPolicyDefinition : IReplenishmentPolicyDefinition
    {
        private static readonly Guid Guid = new Guid("{fab0b7b7-b3fb-413b-9390-2566351caec9}");

        public string Name => "Min/Max";

        public string Description =>
            "Sometimes referred to as the (s, S) policy where s is the reorder point, the ‘Min’, and S is the order-up-to level, the ‘Max’. When the inventory position falls to or below the reorder point, s, then replenishment is required so as to bring the inventory position to the order-up-to level, S. In other words, if the inventory position is y, and y≤s, then a replenishment order of size S-y is required.";

        public Guid UniqueID => Guid;

        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // With both defaults at 0.0, a position at or below zero triggers the check, but only
            // a negative position yields a positive order.
            var reorderPointProperty = propertyDefinitions.AddExpressionProperty("ReorderPoint", "0.0");
            reorderPointProperty.DisplayName = "Reorder Point";
            reorderPointProperty.Description =
                "The minimum threshold for the inventory position that signals the need to place a replenishment order.";

            var orderUpToLevelProperty = propertyDefinitions.AddExpressionProperty("OrderUpToLevel", "0.0");
            orderUpToLevelProperty.DisplayName = "Order-Up-To-Level";
            orderUpToLevelProperty.Description =
                "The target level to return the inventory position to if at or below the reorder point.";
        }

        /// <summary>
        /// A new policy is created on each call, holding readers for the properties declared above.
        /// </summary>
        public IReplenishmentPolicy CreatePolicy(IPropertyReaders properties) => new MinMaxPolicy(properties);
    }
}
