using System.Collections.Generic;

using App.Inventory;
using App.Storage;
using Dorvetec.Engine.Materials.Storage;

namespace App.Collections;

/// <summary>
/// One stock requirement of an entity: a quantity of a material, under an ID number, that the
/// entity's storage reservations are made for. The part of the quantity that no reservation
/// covers yet is its unreserved quantity.
/// </summary>
internal class StockRequirement
{
	private readonly EntityStockRequirements holder;
	private readonly int id;
	private readonly InventoryElementRunSpace material;
	private readonly double quantity;
	private double unreservedQuantity;

	internal StockRequirement(EntityStockRequirements holder, int id, InventoryElementRunSpace material, double quantity)
	{
		this.holder = holder;
		this.id = id;
		this.material = material;
		this.quantity = quantity;
		unreservedQuantity = quantity;
	}

	/// <summary>
	/// The stock requirements of the entity this requirement belongs to.
	/// </summary>
	public EntityStockRequirements GetEntityRequirements()
	{
		return holder;
	}

	/// <summary>
	/// The requirement's ID number.
	/// </summary>
	public int GetId()
	{
		return id;
	}

	/// <summary>
	/// The name an expression shows for a reference to the requirement: its ID number, keyed as
	/// a stock reservation keys its own.
	/// </summary>
	public string Name()
	{
		return $"StockRequirement.{id}";
	}

	public string B() => Name();

	/// <summary>
	/// The required material.
	/// </summary>
	public InventoryElementRunSpace GetMaterial()
	{
		return material;
	}

	/// <summary>
	/// The required quantity.
	/// </summary>
	public double GetQuantity()
	{
		return quantity;
	}

	/// <summary>
	/// The part of the required quantity that is not reserved.
	/// </summary>
	public double GetUnreservedQuantity()
	{
		return unreservedQuantity;
	}

	/// <summary>
	/// The requirement's hit count on a storage area: how many reservations of the type made for
	/// it the area holds (the StockRequirement.HitCount function's value).
	/// </summary>
	public double GetHitCount(StockReservationType reservationType, StorageGroup area)
	{
		return CountHits(area.Markers(), reservationType);
	}

	/// <summary>
	/// The requirement's hit count on a single storage: how many reservations of the type made
	/// for it the storage holds.
	/// </summary>
	public double GetHitCount(StockReservationType reservationType, StorageRunSpaceBase bin)
	{
		return CountHits(bin.Allocations, reservationType);
	}

	private double CountHits(IEnumerable<Marker> reservations, StockReservationType reservationType)
	{
		int hits = 0;
		foreach (Marker reservation in reservations)
		{
			if (ReferenceEquals(reservation.GetRequirement(), this) && reservation.GetReservationType() == reservationType)
				hits++;
		}
		return hits;
	}
}
