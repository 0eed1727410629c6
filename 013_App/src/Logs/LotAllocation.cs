using AddInContexts;
using AddInRegistry;
using App.Inventory;
using App.ModelHelper;

namespace Logs
{
	/// <summary>
	/// Represents the reservation of a specific lot of consumable material,
	/// which is part of the stock of consumable material of a transferor entity.
	/// </summary>
	internal sealed class LotAllocation
	{
		/// <summary>
		/// The transferor entity whose stock of consumable material is reserved.
		/// </summary>
		private InventoryElementRunSpace product;

		/// <summary>
		/// The entity that requested append material.
		/// </summary>
		private InventoryElementRunSpace2 source;

		/// <summary>
		/// The entity which shall receive the append material, e.g. the active entity of a path transfer.
		/// </summary>
		private InventoryElementRunSpace2 target;

		/// <summary>
		/// The current amount that is reserved.
		/// </summary>
		private double quantity;

		/// <summary>
		/// The ID of what is being transferred.
		/// </summary>
		private string lotId;

		/// <summary>
		/// The simulation run.
		/// </summary>
		private readonly SimulationRun run;

		/// <summary>
		/// The number of times that state StartEnd has been entered but not yet exited.
		/// </summary>
		private int usageCount;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="run">The simulation run.</param>
		public LotAllocation(SimulationRun run)
		{
			// Starts empty rather than null so ToString and callers that test LotId with
			// string.IsNullOrEmpty see the same value as after Reset.
			LotId = string.Empty;
			this.run = run;
		}

		/// <summary>
		/// Sets the fields and properties to the given state.
		/// </summary>
		internal void Initialize(InventoryElementRunSpace product, InventoryElementRunSpace2 source, InventoryElementRunSpace2 target, double quantity, string lotID)
		{
			// Every field is overwritten here, so an instance popped from the pool keeps nothing
			// from its previous use as long as Reset ran before it was pooled.
			SetProduct(product);
			SetSource(source);
			SetTarget(target);
			SetQuantity(quantity);
			LotId = lotID;
		}

		#region Properties

		/// <summary>
		/// <see cref="product"/>
		/// </summary>
		public InventoryElementRunSpace GetProduct()
		{
			return product;
		}

		/// <summary>
		/// <see cref="product"/>
		/// </summary>
		private void SetProduct(InventoryElementRunSpace value)
		{
			product = value;
		}

		/// <summary>
		/// <see cref="source"/>
		/// </summary>
		public InventoryElementRunSpace2 GetSource()
		{
			return source;
		}

		/// <summary>
		/// <see cref="source"/>
		/// </summary>
		private void SetSource(InventoryElementRunSpace2 value)
		{
			source = value;
		}

		/// <summary>
		/// <see cref="target"/>
		/// </summary>
		public InventoryElementRunSpace2 GetTarget()
		{
			return target;
		}

		/// <summary>
		/// <see cref="target"/>
		/// </summary>
		private void SetTarget(InventoryElementRunSpace2 value)
		{
			target = value;
		}

		/// <summary>
		/// <see cref="quantity"/>
		/// </summary>
		public double GetQuantity()
		{
			return quantity;
		}

		/// <summary>
		/// <see cref="quantity"/>
		/// </summary>
		private void SetQuantity(double value)
		{
			quantity = value;
		}

		/// <summary>
		/// <see cref="lotId"/>
		/// </summary>
		public string LotId
		{
			get { return lotId; }
			private set { lotId = value; }
		}

		public string HTC => LotId;

		#endregion

		#region Methods

		/// <summary>
		/// Called when state StartEnd was entered.
		/// </summary>
		internal void Acquire()
		{
			// Each Acquire must be matched by exactly one Release; the instance goes back to the
			// pool only when the count falls back to zero.
			++usageCount;
		}

		/// <summary>
		/// Called when state StartEnd was exited. When this instance is no longer used,
		/// it is returned to the pool.
		/// </summary>
		internal void Release()
		{
			// Only the transition to exactly zero returns the instance, so an extra Release drives
			// the count negative and the instance is never pooled again, while an early one pools
			// it while still in use.
			--usageCount;
			if (usageCount == 0)
				run.GetLotAllocationPool().Return(this);
		}

		/// <summary>
		/// Resets the fields and properties.
		/// </summary>
		internal void Reset()
		{
			// Clearing the references lets the pooled instance stop holding the entities of its
			// last use; usageCount is not touched here and is already zero when Return calls this.
			SetProduct(null);
			SetSource(null);
			SetTarget(null);
			SetQuantity(0.0);
			LotId = string.Empty;
		}

		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString()
		{
			return string.Format(ResourceStrings.sT(), GetProduct()?.HierarchicalName ?? "<none>", GetSource()?.InventoryLogic().StockRunSpace?.HierarchicalName ?? "<none>", GetTarget()?.InventoryLogic().StockRunSpace?.HierarchicalName ?? "<none>", (!string.IsNullOrEmpty(LotId)) ? LotId : "<unspecified>", GetQuantity());
		}

		#endregion
	}
}
