/*
 * Describes the custom-condition policy to the host with a fixed identifier, a name, a
 * description, the two expression properties it reads and a factory that builds
 * CustomReorderConditionPolicy. The property names added in DefineSchema must match the names the
 * policy's constructor passes to GetProperty.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class CustomReorderConditionPolicyDefinition : IReplenishmentPolicyDefinition
    {
        private static readonly Guid Guid = new Guid("{560d0af7-8b30-4cb0-a747-b019a4ddfa01}");

        public string Name => "Custom Reorder Condition";
        public string Description => "If custom reorder condition is true, then a fixed size replenishment order is required.";
        public Guid UniqueID => Guid;

        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // This property is optional with an empty default, and the policy treats its evaluated
            // value as true only when it is above zero.
            var reorderConditionProperty = propertyDefinitions.AddExpressionProperty("ReorderCondition", string.Empty);
            reorderConditionProperty.DisplayName = "Reorder Condition";
            reorderConditionProperty.Description =
                "The condition that, if true, signals the need to place a replenishment order.";
            reorderConditionProperty.Required = false;

            // At the default of 0.0 the policy never orders, because a zero quantity returns false
            // even when the condition holds.
            var reorderQuantityProperty = propertyDefinitions.AddExpressionProperty("ReorderQuantity", "0.0");
            reorderQuantityProperty.DisplayName = "Reorder Quantity";
            reorderQuantityProperty.Description = "The fixed reorder quantity when placing a replenishment order.";
        }

        public IReplenishmentPolicy CreatePolicy(IPropertyReaders properties) =>
            new CustomReorderConditionPolicy(properties);
    }
}
