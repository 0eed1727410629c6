using AddInRegistry;
using App.Inventory;
using App.Facility;
using App.FunctionBases;
using App.Storage;
using App.Tokens;
using Dorvetec.Engine.Materials.Storage;

namespace App.Collections;

/// <summary>
/// A storage reservation: a quantity reserved at one stock quant of a storage for a put-away, a
/// removal or a delivery, on behalf of a stock requirement. While it stands it is listed in the
/// allocations of the storage that holds the quant; consuming or returning it detaches it.
/// </summary>
internal class Marker
{
	private readonly SimulationRun run;
	private int id;
	private ObjectRunSpace entity;
	private StockReservationType reservationType;
	private double quantity;
	private StockRequirement requirement;
	private StockQuant2 stockQuant;

	internal Marker(SimulationRun run)
	{
		this.run = run;
	}

	/// <summary>
	/// Sets the reservation up and lists it in the allocations of the storage that holds the quant.
	/// </summary>
	internal void Start(ObjectRunSpace entity, StockReservationType reservationType, double quantity, StockRequirement requirement, StockQuant2 stockQuant)
	{
		id = run.GetStateIdSequence().A();
		this.entity = entity;
		this.reservationType = reservationType;
		this.quantity = quantity;
		this.requirement = requirement;
		this.stockQuant = stockQuant;
		stockQuant.aB().AddAllocation(this);
	}

	/// <summary>
	/// The unique ID of this reservation.
	/// </summary>
	public int A()
	{
		return id;
	}

	/// <summary>
	/// Whether the reservation puts stock away, removes it or delivers it.
	/// </summary>
	public StockReservationType B()
	{
		return reservationType;
	}

	/// <summary>
	/// The reserved quantity.
	/// </summary>
	public double b()
	{
		return quantity;
	}

	public double GetQuantity()
	{
		return quantity;
	}

	/// <summary>
	/// The stock quant the quantity is reserved at.
	/// </summary>
	public StockQuant2 c()
	{
		return stockQuant;
	}

	public StockQuant2 GetStockQuant()
	{
		return stockQuant;
	}

	/// <summary>
	/// The stock requirement the reservation was made for.
	/// </summary>
	public StockRequirement C()
	{
		return requirement;
	}

	/// <summary>
	/// The label a watch shows for the reservation.
	/// </summary>
	public string a()
	{
		return $"StorageReservation.{id}";
	}

	/// <summary>
	/// Takes the reservation out of its storage's allocations, once it is consumed or returned.
	/// </summary>
	internal void Detach(TokenRunSpace tokenRunSpace)
	{
		stockQuant?.aB().RemoveAllocation(this);
		entity = null;
		requirement = null;
		stockQuant = null;
	}

	public override string ToString()
	{
		return string.Format("{0} ({1} {2} at {3} for {4})", a(), reservationType, quantity, stockQuant?.ToString() ?? "<none>", entity?.HierarchicalName ?? "<none>");
	}
}
