/*
 * Holds the defaults used by material allocation and the contract for one material requirement.
 * MaterialDefaults fixes a backorder limit of 15 and placeholder strings. IMaterialRequirement
 * describes what is asked for and where. It also gives the quantities asked, allocated, remaining
 * and backordered, settable status flags, and events for allocation changes and completion.
 */
using System;
using App.Diagnostics;

namespace Allocation
{
    internal static class MaterialDefaults
    {
        public const int DefaultBackorderLimit = 15;
        public const string NoneMaterial = "<none>";
        public const string NoneComponent = "<none>";
        public const string NoneBillOfMaterials = "<none>";
        public const string NoneSite = "<none>";
        public const string NoneStock = "<none>";
        public const string UnspecifiedSource = "<unspecified>";
        public const string UnspecifiedOwner = "<unspecified>";
    }

    /// <summary>
    /// Read-only facts about the demand sit beside settable flags such as IsBackordered,
    /// CanComplete and QuantityBackordered, which callers may write through this interface.
    /// </summary>
    internal interface IMaterialRequirement
    {
        App.Tokens.TokenRunSpace Material { get; }

        global::App.Facility.ObjectRunSpace RunSpace { get; }

        Dorvetec.DorvetecEnums.ConstraintScope ConstraintScope { get; }

        Properties.OwnerObject MaterialRunSpace { get; }

        u.SiteObjectRunSpace SiteObjectRunSpace { get; }

        App.Inventory.BillOfMaterialsGroupRunSpace BillOfMaterialsGroupRunSpace { get; }

        App.FileTransport.MaterialSchedule BillOfMaterialsRunSpace { get; }

        string ComponentName { get; }

        string SourceName { get; }

        QuantityRangeRequirement AlternativeBOM { get; }

        ComponentRequirement BOMComponent { get; }

        fW StockKey { get; }

        bool StockReservationExists();

        double Quantity { get; }

        double QuantityAllocated { get; }

        event EventHandler<QuantityAllocatedEventArgs> QuantityAllocatedChanged;

        double QuantityRemaining { get; }

        double QuantityRemainingMultiplier { get; set; }

        bool NotifiedNewDemandOrder { get; set; }

        bool CheckedAllowBackorderPolicy { get; set; }

        bool IsBackordered { get; set; }

        double QuantityBackordered { get; set; }

        ReplicationResultEventArgs Owner { get; }

        /// <summary>
        /// Nullable, so besides true and false it can hold null for no recorded result.
        /// </summary>
        bool? StockAvailabilityCheckResult { get; set; }

        bool CanComplete { get; set; }

        bool IsCompleted { get; }

        event EventHandler Completed;

        int RepeatGroupRowIndex { get; }

        int ListIndex { get; set; }
    }
}
