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
	private TokenRunSpace entity;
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
	internal void Start(TokenRunSpace entity, StockReservationType reservationType, double quantity, StockRequirement requirement, StockQuant2 stockQuant)
	{
		id = run.GetStateIdSequence().Next();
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
	public int GetId()
	{
		return id;
	}

	/// <summary>
	/// Whether the reservation puts stock away, removes it or delivers it.
	/// </summary>
	public StockReservationType GetReservationType()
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
	public StockRequirement GetRequirement()
	{
		return requirement;
	}

	/// <summary>
	/// The label a watch shows for the reservation.
	/// </summary>
	public string GetLabel()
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
		return string.Format("{0} ({1} {2} at {3} for {4})", GetLabel(), reservationType, quantity, stockQuant?.ToString() ?? "<none>", entity?.HierarchicalName ?? "<none>");
	}
}

/// <summary>
/// How a state holds storage reservations: by reference, read from and written to expression
/// values as storage reservation references; an empty one shows as "[None]" and a state starts
/// with none.
/// </summary>
internal class MarkerValueComparer : App.Expressions3.IValueComparer<Marker>, System.Collections.Generic.IEqualityComparer<Marker>
{
	public Marker FromExpressionResult(Marker current, Engine.ExpressionValue value, int index, App.Model.StateRunSpace state)
	{
		return value.GetStorageReservation();
	}

	public Engine.ExpressionValue ToExpressionResult(Marker value, int index, App.Model.StateRunSpace state)
	{
		return new Engine.ExpressionValue(value);
	}

	public string FormattedValue(App.Expressions3.IUnitContext context, Marker value, int index, App.Model.StateRunSpace state)
	{
		return value == null ? "[None]" : value.GetLabel();
	}

	public Marker GetInitialValue(App.Model.StateRunSpace state, ObjectRunSpace runSpace)
	{
		return null;
	}

	public bool Equals(Marker first, Marker second)
	{
		return ReferenceEquals(first, second);
	}

	public int GetHashCode(Marker value)
	{
		return value?.GetHashCode() ?? 0;
	}
}

/// <summary>
/// A state that holds one storage reservation at run time (the state of a stock reservation
/// reference without dependencies).
/// </summary>
internal class ReferenceItem : App.Tables.ExpressionResultConverter<Marker, MarkerValueComparer>
{
	public ReferenceItem(App.Model.StateValueProperty property, App.Elements.ElementRunSpace runSpace) : base(property, runSpace)
	{
	}

	/// <summary>The reservation the state holds; null for none.</summary>
	public Marker I() => Value;

	public override object TableValue(App.Expressions3.IUnitContext context)
	{
		return Value == null ? "[None]" : Value.GetLabel();
	}

	/// <summary>A reservation is made at run time only, never typed into a table.</summary>
	public override void SetTableValue(object value, App.Expressions3.IUnitContext context)
	{
	}

	public override Dorvetec.ExpressionResultType ExpressionType => Dorvetec.ExpressionResultType.StorageStockReservationReference;
}

/// <summary>
/// A state that holds a storage reservation per index (the state of a stock reservation
/// reference with dependencies); every index starts with none, since no table or repeat group
/// value can name a reservation.
/// </summary>
internal class DependentStateRunSpace : App.Tables.ArrayInitializationBase<Marker, MarkerValueComparer>
{
	public DependentStateRunSpace(App.Model.StateValueProperty property, App.Elements.ElementRunSpace runSpace) : base(property, runSpace)
	{
	}

	protected override Engine.ExpressionValue GetTableValueForArrayInitialization(App.Model.PropertyInstance value, ObjectRunSpace runSpace)
	{
		return new Engine.ExpressionValue((Marker)null);
	}

	protected override Engine.ExpressionValue GetRepeatGroupValueForArrayInitialization(App.Bindings.ResolvedSlot<App.Model.PropertyInstance> prop, int repeatGroup, ObjectRunSpace runSpace)
	{
		return new Engine.ExpressionValue((Marker)null);
	}

	public override Dorvetec.ExpressionResultType ExpressionType => Dorvetec.ExpressionResultType.StorageStockReservationReference;
}
