/*
 * Declares the contract for one material requirement used in allocation, along with shared display
 * text constants and a generic date-range contract. The requirement interface exposes its owner,
 * scope, stock key and bill-of-materials links, and reports requested, allocated and remaining
 * quantities. It declares an event for changes to the allocated amount and another for completion.
 * Several flags have setters, so callers can record checks and outcomes on the requirement itself.
 */
using System;
using Curves;
using ElementModel;
using MaterialRuns;
using ReplenishmentPolicies;
using Shapes;
using TokenRunSpace = App.Tokens.TokenRunSpace;
using Destination = App.Facility.ObjectRunSpace;

namespace Allocation
{
    internal interface IMaterialRequirement
    {
        TokenRunSpace OwningDefinition { get; }
        Destination OwningObject { get; }
        Dorvetec.DorvetecEnums.ConstraintScope ConstraintScope { get; }
        MaterialRunSpace MaterialRunSpace { get; }
        SiteRunSpace SiteObjectRunSpace { get; }
        RunSpace BillOfMaterialsGroupRunSpace { get; }
        AllocationPolicy BillOfMaterialsRunSpace { get; }
        string ItemName { get; }
        string ItemCode { get; }
        Demand AlternativeBOM { get; }
        BomComponent BOMComponent { get; }
        StockKey StockKey { get; }
        bool StockReservationExists();
        double Quantity { get; }
        double QuantityAllocated { get; }
        event EventHandler<QuantityAllocatedEventArgs> QuantityAllocatedChanged;
        double QuantityRemaining { get; }
        /// <summary>
        /// Unlike QuantityRemaining, this value has a setter, but the interface does not say how
        /// the two are combined.
        /// </summary>
        double QuantityRemainingMultiplier { get; set; }
        bool NotifiedNewDemandOrder { get; set; }
        bool CheckedAllowBackorderPolicy { get; set; }
        bool IsBackordered { get; set; }
        double QuantityBackordered { get; set; }
        StockAllocation ReservationStatus { get; }
        /// <summary>
        /// The nullable bool lets a "not checked yet" state be told apart from a true or false
        /// result.
        /// </summary>
        bool? StockAvailabilityCheckResult { get; set; }
        bool CanComplete { get; set; }
        bool IsCompleted { get; }
        event EventHandler Completed;
        int RepeatGroupRowIndex { get; }
        int ListIndex { get; set; }
    }

    /// <summary>
    /// The five None constants all hold the same text, and the two Unspecified constants match each
    /// other, so changing one constant changes only the callers that use that name.
    /// </summary>
    internal static class DisplayConstants
    {
        public const int MaxNameLength = 15;
        public const string NoneLabel = "<none>";
        public const string NoneText = "<none>";
        public const string NoneDisplay = "<none>";
        public const string NoneCaption = "<none>";
        public const string NoneHint = "<none>";
        public const string UnspecifiedLabel = "<unspecified>";
        public const string UnspecifiedText = "<unspecified>";
    }

    internal interface IDateRange<T>
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        /// <summary>
        /// This returns a T rather than changing the instance, so an implementation can hand back a
        /// new value with the given bounds.
        /// </summary>
        T WithStartEndTime(DateTime startTime, DateTime endTime);
    }
}
