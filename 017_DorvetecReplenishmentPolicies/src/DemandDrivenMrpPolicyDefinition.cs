/*
 * Registers the demand-driven buffer policy with the host under a fixed identifier, with a display
 * name, a description, four expression properties that each default to 0.0 and a factory that
 * creates DemandDrivenMrpPolicy. The names RedZoneSize, YellowZoneSize, GreenZoneSize and
 * QualifiedSpikeDemand must match the names the policy's constructor passes to GetProperty.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class DemandDrivenMrpPolicyDefinition : IReplenishmentPolicyDefinition
    {
        private static readonly Guid Guid = new Guid("{73e38a58-d71c-4084-935b-e8e87733b313}");

        public string Name => "Demand-Driven MRP";

        public string Description =>
            "Replenishment policy based on the principles of demand-driven material requirements planning (DDMRP), which uses a dynamic buffer comprised of three color-coded zones (from bottom to top: red, yellow, and green) and a calculated ‘net flow’ position. When the net flow position falls to or below the top of the buffer yellow zone, then replenishment is required to bring the net flow position to the top of the buffer green zone.";

        public Guid UniqueID => Guid;

        public void DefineSchema(IPropertyDefinitions propertyDefinitions)
        {
            // With every zone left at zero, both zone tops are zero, so an order arises only when
            // net flow is negative, and it is sized to bring net flow back to zero.
            var redZoneSizeProperty = propertyDefinitions.AddExpressionProperty("RedZoneSize", "0.0");
            redZoneSizeProperty.DisplayName = "Red Zone Size";
            redZoneSizeProperty.Description =
                "The expression used to calculate and update the buffer red zone size.\n\nThe red zone is the safety embedded in the buffer.";

            var yellowZoneSizeProperty = propertyDefinitions.AddExpressionProperty("YellowZoneSize", "0.0");
            yellowZoneSizeProperty.DisplayName = "Yellow Zone Size";
            yellowZoneSizeProperty.Description =
                "The expression used to calculate and update the buffer yellow zone size.\n\nThe top of the yellow zone is the minimum threshold for the net flow position that signals the need to place a replenishment order.";

            var greenZoneSizeProperty = propertyDefinitions.AddExpressionProperty("GreenZoneSize", "0.0");
            greenZoneSizeProperty.DisplayName = "Green Zone Size";
            greenZoneSizeProperty.Description =
                "The expression used to calculate and update the buffer green zone size.\n\nThe top of the green zone is the target level to return the net flow position to if at or below the top of the yellow zone.";

            // The policy only stores this value on the context and traces it, and its order
            // calculation does not use it.
            var qualifiedSpikeDemandProperty =
                propertyDefinitions.AddExpressionProperty("QualifiedSpikeDemand", "0.0");
            qualifiedSpikeDemandProperty.DisplayName = "Qualified Spike Demand";
            qualifiedSpikeDemandProperty.Description =
                "The expression used to calculate and update the qualified spike demand value for calculating the net flow position.";
        }

        /// <summary>
        /// Each call builds a new policy that caches readers for the properties declared above.
        /// </summary>
        public IReplenishmentPolicy CreatePolicy(IPropertyReaders properties) => new DemandDrivenMrpPolicy(properties);
    }
}
