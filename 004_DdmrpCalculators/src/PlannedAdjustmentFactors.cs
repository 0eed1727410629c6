/*
 * An immutable value holding a date range and five adjustment factors: demand, red zone, yellow
 * zone, green zone and lead time. The constructor copies each argument unchanged and checks
 * nothing, so, for example, an EndDate earlier than StartDate or a negative factor is stored as
 * given.
 */
namespace DdmrpCalculators
{
    using System;

    /// <summary>
    /// Represents planned adjustment factors for a period.
    /// </summary>
    public readonly struct PlannedAdjustmentFactors
    {
        public readonly DateTime StartDate;

        public readonly DateTime EndDate;

        public readonly double DemandAdjustmentFactor;

        public readonly double RedZoneAdjustmentFactor;

        public readonly double YellowZoneAdjustmentFactor;

        public readonly double GreenZoneAdjustmentFactor;

        public readonly double LeadTimeAdjustmentFactor;

        public PlannedAdjustmentFactors(DateTime startDate,
                                        DateTime endDate,
                                        double demandAdjustmentFactor,
                                        double redZoneAdjustmentFactor,
                                        double yellowZoneAdjustmentFactor,
                                        double greenZoneAdjustmentFactor,
                                        double leadTimeAdjustmentFactor)
        {
            // Every readonly field is assigned here, since the struct offers no other way to set
            // them.
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.DemandAdjustmentFactor = demandAdjustmentFactor;
            this.RedZoneAdjustmentFactor = redZoneAdjustmentFactor;
            this.YellowZoneAdjustmentFactor = yellowZoneAdjustmentFactor;
            this.GreenZoneAdjustmentFactor = greenZoneAdjustmentFactor;
            this.LeadTimeAdjustmentFactor = leadTimeAdjustmentFactor;
        }
    }
}
