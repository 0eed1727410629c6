/*
 * One material demand of a token. It links to the owning token and object run space, the material
 * and site run spaces, and bill-of-materials data. It also tracks required, allocated and
 * remaining quantities, along with backorder and stock-reservation state. Allocation changes are
 * announced through QuantityAllocatedChanged, and completion through Completed.
 */
using Dorvetec.DorvetecEnums;

using App.Tokens;
using App.Facility;
using App.Inventory;
using AgentModel;

using System;

namespace Logs
{
	interface IMaterialRequirement
	{
		TokenRunSpace ParentToken { get; }
		ObjectRunSpace ParentObjectDef { get; }

		ConstraintScope ConstraintScope { get; }

		InventoryElementRunSpace MaterialRunSpace { get; }
		BreakpointRunSpace SiteObjectRunSpace { get; }

		BillOfMaterialsGroupRunSpace BillOfMaterialsGroupRunSpace { get; }
		BillOfMaterialsRunSpace BillOfMaterialsRunSpace { get; }

		string MaterialName { get; }
		string MaterialDisplayName { get; }

		QuantityRangeRequirement AlternativeBOM { get; }
		ComponentRequirement BOMComponent { get; }
		ReservationRequest StockKey { get; }

		bool StockReservationExists();

		double Quantity { get; }
		double QuantityAllocated { get; }

		event EventHandler<QuantityChangedEventArgs> QuantityAllocatedChanged;

		double QuantityRemaining { get; }

		/// <summary>
		/// Settable, unlike Quantity and QuantityRemaining, which are read-only here.
		/// </summary>
		double QuantityRemainingMultiplier { get; set; }
		bool NotifiedNewDemandOrder { get; set; }
		bool CheckedAllowBackorderPolicy { get; set; }
		bool IsBackordered { get; set; }
		double QuantityBackordered { get; set; }
		StockAllocator PendingStockReservation { get; }

		/// <summary>
		/// Nullable, so it has three states: true, false and no value.
		/// </summary>
		bool? StockAvailabilityCheckResult { get; set; }
		bool CanComplete { get; set; }
		/// <summary>
		/// IsCompleted is read-only while CanComplete is settable; Completed is the event that lets
		/// callers observe completion.
		/// </summary>
		bool IsCompleted { get; }
		event EventHandler Completed;

		int RepeatGroupRowIndex { get; }

		int ListIndex { get; set; }
	}
}
