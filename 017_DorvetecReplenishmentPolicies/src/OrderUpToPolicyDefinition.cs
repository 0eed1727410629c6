/*
 * Registers the base-stock policy with the host under a fixed identifier, with its name, a
 * description, one expression property and a factory that builds OrderUpToPolicy. The property
 * name OrderUpToLevel must match the one the policy's constructor looks up.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class OrderUpToPolicyDefinition : IReplenishmentPolicyDefinition
    {
        private static readonly Guid Guid = new Guid("{593ecbcc-b7a3-4821-a971-5fc07698ff5b}");

        public string Name => "Order-Up-To";

        public string Description =>
            "Sometimes referred to as the base-stock policy or 'one-for-one' policy. When the inventory position decreases below the order-up-to level, S, then replenishment is required so as to bring the inventory position back to the order-up-to level. In other words, if the inventory position is y, and y<S, then a replenishment order of size S-y is required.";

        public Guid UniqueID => Guid;

        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // At the default level of 0.0, only a negative inventory position produces an order,
            // and that order is sized to bring the position back to zero.
            var orderUpToLevelProperty = propertyDefinitions.AddExpressionProperty("OrderUpToLevel", "0.0");
            orderUpToLevelProperty.DisplayName = "Order-Up-To-Level";
            orderUpToLevelProperty.Description = "The target level to return the inventory position to if below that level.";
        }

        public IReplenishmentPolicy CreatePolicy(IPropertyReaders properties) => new OrderUpToPolicy(properties);
    }
}
