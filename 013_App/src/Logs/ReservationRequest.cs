using System;
using App.Facility;
using App.Inventory;

namespace Logs;

/// <summary>
/// The key under which a stock buffer books stock for one demand: the owning object, the buffer,
/// the bill-of-materials group and bill of materials, the component (or reference) name and the
/// lot (or note). Two requests built from the same values are the same key; the default value is
/// the empty key.
/// </summary>
internal readonly struct ReservationRequest : IEquatable<ReservationRequest>
{
    private readonly ObjectRunSpace owner;

    private readonly StockBuffer buffer;

    public readonly BillOfMaterialsGroupRunSpace HTb;

    public readonly BillOfMaterialsRunSpace HTB;

    private readonly string componentId;

    private readonly string lotId;

    public ReservationRequest(ObjectRunSpace owner, StockBuffer buffer, BillOfMaterialsGroupRunSpace billOfMaterialsGroup, BillOfMaterialsRunSpace billOfMaterials, string componentId, string lotId)
    {
        this.owner = owner;
        this.buffer = buffer;
        HTb = billOfMaterialsGroup;
        HTB = billOfMaterials;
        this.componentId = componentId;
        this.lotId = lotId;
    }

    /// <summary>
    /// The object that owns the demand.
    /// </summary>
    public ObjectRunSpace GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// The stock buffer that books the stock.
    /// </summary>
    public StockBuffer GetStockBuffer()
    {
        return buffer;
    }

    /// <summary>
    /// The material the buffer holds.
    /// </summary>
    public InventoryElementRunSpace GetMaterial()
    {
        return buffer.MaterialRunSpace;
    }

    /// <summary>
    /// The component name; the buffer also books stock by this name.
    /// </summary>
    public string GetComponentId()
    {
        return componentId;
    }

    /// <summary>
    /// The lot name.
    /// </summary>
    public string GetLotId()
    {
        return lotId;
    }

    public bool Equals(ReservationRequest other)
    {
        return ReferenceEquals(owner, other.owner)
            && ReferenceEquals(buffer, other.buffer)
            && ReferenceEquals(HTb, other.HTb)
            && ReferenceEquals(HTB, other.HTB)
            && string.Equals(componentId, other.componentId, StringComparison.Ordinal)
            && string.Equals(lotId, other.lotId, StringComparison.Ordinal);
    }

    public override bool Equals(object obj)
    {
        return obj is ReservationRequest other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hash = owner?.GetHashCode() ?? 0;
            hash = hash * 31 + (buffer?.GetHashCode() ?? 0);
            hash = hash * 31 + (HTb?.GetHashCode() ?? 0);
            hash = hash * 31 + (HTB?.GetHashCode() ?? 0);
            hash = hash * 31 + (componentId?.GetHashCode() ?? 0);
            hash = hash * 31 + (lotId?.GetHashCode() ?? 0);
            return hash;
        }
    }
}
