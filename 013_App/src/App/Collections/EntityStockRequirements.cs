using System.Collections.Generic;

using App.Containers;
using App.Inventory;
using App.Storage;
using Dorvetec.Engine.Materials.Storage;

namespace App.Collections;

/// <summary>
/// The stock requirements an entity carries, in the order they were added: the entity's
/// StockRequirements functions read their quantities, and storage reservations are made for them.
/// </summary>
internal class EntityStockRequirements
{
	private readonly TravelingEntity entity;
	private readonly List<StockRequirement> requirements = new();

	internal EntityStockRequirements(TravelingEntity entity)
	{
		this.entity = entity;
	}

	/// <summary>
	/// The entity the requirements belong to.
	/// </summary>
	public TravelingEntity GetEntity()
	{
		return entity;
	}

	/// <summary>
	/// The requirements, in the order they were added.
	/// </summary>
	public List<StockRequirement> GetRequirements()
	{
		return requirements;
	}

	/// <summary>
	/// The total required quantity of all requirements.
	/// </summary>
	public double GetTotalQuantity()
	{
		double total = 0d;
		foreach (StockRequirement requirement in requirements)
			total += requirement.GetQuantity();
		return total;
	}

	/// <summary>
	/// The total unreserved quantity of all requirements.
	/// </summary>
	public double GetTotalUnreservedQuantity()
	{
		double total = 0d;
		foreach (StockRequirement requirement in requirements)
			total += requirement.GetUnreservedQuantity();
		return total;
	}

	/// <summary>
	/// Whether the requirements are reserved: no requirement has an unreserved quantity left (the
	/// StockRequirements.Reserved function gives it as 1 or 0).
	/// </summary>
	public bool IsReserved()
	{
		foreach (StockRequirement requirement in requirements)
		{
			if (requirement.GetUnreservedQuantity() > 0d)
				return false;
		}
		return true;
	}

	/// <summary>
	/// The hit count of all requirements on a storage area: how many reservations of the type
	/// made for them the area holds (the entity's StockRequirements.HitCount function).
	/// </summary>
	public double GetHitCount(StockReservationType reservationType, StorageGroup area)
	{
		double hits = 0d;
		foreach (StockRequirement requirement in requirements)
			hits += requirement.GetHitCount(reservationType, area);
		return hits;
	}

	/// <summary>
	/// The hit count of all requirements on a single storage.
	/// </summary>
	public double GetHitCount(StockReservationType reservationType, StorageRunSpaceBase bin)
	{
		double hits = 0d;
		foreach (StockRequirement requirement in requirements)
			hits += requirement.GetHitCount(reservationType, bin);
		return hits;
	}

	/// <summary>
	/// Adds a requirement for a quantity of a material under an ID number.
	/// </summary>
	internal void AddRequirement(int id, InventoryElementRunSpace material, double quantity)
	{
		requirements.Add(new StockRequirement(this, id, material, quantity));
	}
}
