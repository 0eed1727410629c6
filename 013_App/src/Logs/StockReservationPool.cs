using AddInRegistry;
using App.Facility;
using App.Inventory;
using App.Tokens;
using System.Collections.Generic;

namespace Logs
{
	/// <summary>
	/// A pool that provides and manages instances of type <see cref="StockReservation"/>.
	/// </summary>
	internal sealed class StockReservationPool
	{
		/// <summary>
		/// The simulation run.
		/// </summary>
		private readonly SimulationRun run;

		/// <summary>
		/// Holds all available instances of type <see cref="StockReservation"/> kept in this pool.
		/// </summary>
		private readonly Stack<StockReservation> available;

		public StockReservationPool(SimulationRun run)
		{
			this.run = run;
			available = new Stack<StockReservation>();
		}

		/// <summary>
		/// Provides a new instance.
		/// </summary>
		internal StockReservation Rent(StockBuffer stockBuffer, TokenRunSpace tokenRunSpace, ObjectRunSpace target, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string reference, string note, double quantity, double timeout)
		{
			StockReservation reservation;

			// Only creates a reservation when none is pooled, so the pool grows to the largest
			// number of reservations alive at once.
			if (available.Count == 0)
				reservation = new StockReservation(run);
			else
				reservation = available.Pop();

			// Start runs on every rented instance, which assigns a new ID, registers it with the
			// buffer and may schedule a timeout.
			reservation.Start(stockBuffer, tokenRunSpace, target, billOfMaterialsGroupRunSpace, billOfMaterialsRunSpace, reference, note, quantity, timeout);

			return reservation;
		}

		internal StockReservation AllocateStock(StockBuffer stockBuffer, TokenRunSpace tokenRunSpace, ObjectRunSpace target, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string reference, string note, double quantity, double timeout) => Rent(stockBuffer, tokenRunSpace, target, billOfMaterialsGroupRunSpace, billOfMaterialsRunSpace, reference, note, quantity, timeout);

		/// <summary>
		/// Returns the given instance to this pool.
		/// </summary>
		internal void Return(StockReservation reservation)
		{
			// Dispose runs before Push so the timeout and the target subscription are gone before
			// the instance can be reused; returning the same instance twice would let two renters
			// share it.
			reservation.Dispose();
			available.Push(reservation);
		}
	}
}
