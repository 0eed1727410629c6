/*
 * Applies a three-zone buffer check. Each call evaluates the red, yellow and green zone sizes and
 * the qualified spike demand, writes them onto the context and traces them with the net flow
 * position. It then orders enough to lift net flow to the top of the green zone when net flow is
 * at or below the top of the yellow zone.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace DorvetecReplenishmentPolicies
{
    public class DemandDrivenMrpPolicy : IReplenishmentPolicy
    {
        private readonly IPropertyReader _redZoneSizeProperty;
        private readonly IPropertyReader _yellowZoneSizeProperty;
        private readonly IPropertyReader _greenZoneSizeProperty;
        private readonly IPropertyReader _qualifiedSpikeDemandProperty;

        public DemandDrivenMrpPolicy(IPropertyReaders properties)
        {
            _redZoneSizeProperty = properties.GetProperty("RedZoneSize");
            _yellowZoneSizeProperty = properties.GetProperty("YellowZoneSize");
            _greenZoneSizeProperty = properties.GetProperty("GreenZoneSize");
            _qualifiedSpikeDemandProperty = properties.GetProperty("QualifiedSpikeDemand");
        }

        public bool CheckPolicy(IReplenishmentPolicyContext context, out double orderQuantity)
        {
            // The evaluated sizes are written to the context rather than to locals, so whoever
            // holds the context can read them after the call; spike demand is stored and traced
            // but takes no part in the order calculation.
            context.CurrentRedZoneSize = _redZoneSizeProperty.GetDoubleValue(context);

            context.CurrentYellowZoneSize = _yellowZoneSizeProperty.GetDoubleValue(context);
            
            context.CurrentGreenZoneSize = _greenZoneSizeProperty.GetDoubleValue(context);

            context.CurrentQualifiedSpikeDemand = _qualifiedSpikeDemandProperty.GetDoubleValue(context);

            context.ExecutionInformation.TraceInformation(string.Format(
                Properties.Resources.Trace_DemandDrivenMrpPolicy_ReplenishmentPolicyParameters,
                context.CurrentNetFlowPosition, context.CurrentRedZoneSize, context.CurrentYellowZoneSize,
                context.CurrentGreenZoneSize, context.CurrentQualifiedSpikeDemand));

            // Example: red 10, yellow 20 and green 30 give a yellow top of 30 and a green top of
            // 60, so net flow 25 orders 35 and net flow 31 orders nothing.
            var topOfYellowZone = context.CurrentRedZoneSize + context.CurrentYellowZoneSize;

            var topOfGreenZone = topOfYellowZone + context.CurrentGreenZoneSize;

            if (context.CurrentNetFlowPosition <= topOfYellowZone)
            {
                // The clamp stops negative zone sizes that put the green top below net flow from
                // producing a negative order.
                orderQuantity = Math.Max(topOfGreenZone - context.CurrentNetFlowPosition, 0);
                return orderQuantity > 0;
            }

            orderQuantity = 0;
            return false;
        }
    }
}
