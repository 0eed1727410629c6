using AddInRegistry;
using App.Inventory;
using System.Collections.Generic;

namespace Logs
{
	/// <summary>
	/// A pool that provides and manages instances of type <see cref="LotAllocation"/>.
	/// </summary>
	internal sealed class LotAllocationPool
	{
		/// <summary>
		/// The simulation run.
		/// </summary>
		private readonly SimulationRun run;

		/// <summary>
		/// Holds all available instances of type <see cref="LotAllocation"/> kept in this pool.
		/// </summary>
		private readonly Stack<LotAllocation> available;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="run">The simulation run.</param>
		public LotAllocationPool(SimulationRun run)
		{
			this.run = run;
			available = new Stack<LotAllocation>();
		}

		/// <summary>
		/// Provides a new instance.
		/// </summary>
		internal LotAllocation Rent(InventoryElementRunSpace product, InventoryElementRunSpace2 source, InventoryElementRunSpace2 target, double quantity, string lotID)
		{
			LotAllocation allocation;

			// Instances are only created when the stack is empty, so the pool grows to the largest
			// number of allocations alive at once and never shrinks.
			if (available.Count == 0)
				allocation = new LotAllocation(run);
			else
				allocation = available.Pop();

			// Initialize runs on both new and reused instances, so the caller gets the same state
			// either way.
			allocation.Initialize(product, source, target, quantity, lotID);

			return allocation;
		}

		/// <summary>
		/// Returns the given instance to this pool.
		/// </summary>
		internal void Return(LotAllocation allocation)
		{
			// Reset runs before Push so a pooled instance never holds the entities of its last
			// use; returning the same instance twice would push it twice and hand it out to two
			// renters.
			allocation.Reset();
			available.Push(allocation);
		}
	}
}
