/*
 * Holds the settings of an inventory element as typed property instances and produces the run-time
 * object that uses them. The base element owns one shared `propertyGroup`.
 * `BindPropertyInstanceReferences` takes seventeen consecutive entries from it, after the base
 * class's own entries, and stores each in a field. The public getters hand those stored instances
 * to the run space. `CreateElementRunSpace` builds that run space, an `InventoryElementRunSpace2`,
 * and passes this element as its definition. At run time it casts the definition back to
 * `InventoryElement` to read the settings.
 */
namespace App.Inventory;
using System.Runtime.CompilerServices;
using AddInRegistry;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using Dorvetec.DorvetecEnums;
/// <summary>
/// Every field below starts as null and is only assigned during property binding. Code that reads a
/// getter before binding has run gets null back.
/// </summary>
internal
    class InventoryElement : Element
{
    /// <summary>
    /// Each field holds a property instance object, not an evaluated value. The run space evaluates
    /// some of them itself and passes the others on unevaluated.
    /// </summary>
    private ObjectReferenceProperty stockSource;
    private ObjectNameProperty replenishmentSource;
    private ExpressionProperty orderSize;
    private EnumPropertyItem reviewPeriod;
    private ObjectReferenceProperty reviewInterval;
    /// <summary>
    /// This is the only field typed as `ReplenishmentPolicyInstance`. The run space hands it to
    /// `PolicyBinding.Create` when the review period is anything other than None.
    /// </summary>
    private ReplenishmentPolicyInstance reviewSchedule;
    private BooleanProperty reorderPoint;
    private ObjectReferenceProperty reorderSource;
    private EnumPropertyItem queueRanking;
    private ExpressionProperty minimumOrder;
    private ExpressionProperty maximumOrder;
    private ExpressionProperty unitCost;
    private EnumPropertyItem backorderPolicy;
    private ExpressionProperty backorderQuantity;
    private ObjectReferenceProperty backorderSource;
    private ExpressionProperty shipmentSize;
    private ObjectReferenceProperty shipmentSource;
    /// <summary>
    /// The constructor only forwards to the base class. The property fields are filled later by
    /// `BindPropertyInstanceReferences`, not here.
    /// </summary>
    public InventoryElement(InventoryElement2 definition, string name, ElementScope scope) : base(definition, name, scope)
    {
    }
    /// <summary>
    /// The getters return whatever binding stored, with no null check and no evaluation.
    /// </summary>
    [SpecialName]
    public ObjectReferenceProperty StockSource()
    {
        return this.stockSource;
    }
    /// <summary>
    /// The setters are private, and binding is their only caller in this class. After binding, the
    /// fields change only if binding runs again.
    /// </summary>
    [SpecialName]
    private void SetStockSource( ObjectReferenceProperty value)
    {
        this.stockSource = value;
    }
    [SpecialName]
    public ObjectNameProperty ReplenishmentSource()
    {
        return this.replenishmentSource;
    }
    [SpecialName]
    private void SetReplenishmentSource( ObjectNameProperty value)
    {
        this.replenishmentSource = value;
    }
    [SpecialName]
    public ExpressionProperty OrderSize()
    {
        return this.orderSize;
    }
    [SpecialName]
    private void SetOrderSize( ExpressionProperty value)
    {
        this.orderSize = value;
    }
    [SpecialName]
    public EnumPropertyItem ReviewPeriod()
    {
        return this.reviewPeriod;
    }
    [SpecialName]
    private void SetReviewPeriod( EnumPropertyItem value)
    {
        this.reviewPeriod = value;
    }
    [SpecialName]
    public ObjectReferenceProperty ReviewInterval()
    {
        return this.reviewInterval;
    }
    [SpecialName]
    private void SetReviewInterval( ObjectReferenceProperty value)
    {
        this.reviewInterval = value;
    }
    [SpecialName]
    public ReplenishmentPolicyInstance ReviewSchedule()
    {
        return this.reviewSchedule;
    }
    [SpecialName]
    private void SetReviewSchedule( ReplenishmentPolicyInstance value)
    {
        this.reviewSchedule = value;
    }
    [SpecialName]
    public BooleanProperty ReorderPoint()
    {
        return this.reorderPoint;
    }
    [SpecialName]
    private void SetReorderPoint( BooleanProperty value)
    {
        this.reorderPoint = value;
    }
    [SpecialName]
    public ObjectReferenceProperty ReorderSource()
    {
        return this.reorderSource;
    }
    [SpecialName]
    private void SetReorderSource( ObjectReferenceProperty value)
    {
        this.reorderSource = value;
    }
    [SpecialName]
    public EnumPropertyItem QueueRanking()
    {
        return this.queueRanking;
    }
    [SpecialName]
    private void SetQueueRanking( EnumPropertyItem value)
    {
        this.queueRanking = value;
    }
    [SpecialName]
    public ExpressionProperty MinimumOrder()
    {
        return this.minimumOrder;
    }
    [SpecialName]
    private void SetMinimumOrder( ExpressionProperty value)
    {
        this.minimumOrder = value;
    }
    [SpecialName]
    public ExpressionProperty MaximumOrder()
    {
        return this.maximumOrder;
    }
    [SpecialName]
    private void SetMaximumOrder( ExpressionProperty value)
    {
        this.maximumOrder = value;
    }
    [SpecialName]
    public ExpressionProperty UnitCost()
    {
        return this.unitCost;
    }
    [SpecialName]
    private void SetUnitCost( ExpressionProperty value)
    {
        this.unitCost = value;
    }
    [SpecialName]
    public EnumPropertyItem BackorderPolicy()
    {
        return this.backorderPolicy;
    }
    [SpecialName]
    private void SetBackorderPolicy( EnumPropertyItem value)
    {
        this.backorderPolicy = value;
    }
    [SpecialName]
    public ExpressionProperty BackorderQuantity()
    {
        return this.backorderQuantity;
    }
    [SpecialName]
    private void SetBackorderQuantity( ExpressionProperty value)
    {
        this.backorderQuantity = value;
    }
    [SpecialName]
    public ObjectReferenceProperty BackorderSource()
    {
        return this.backorderSource;
    }
    [SpecialName]
    private void SetBackorderSource( ObjectReferenceProperty value)
    {
        this.backorderSource = value;
    }
    [SpecialName]
    public ExpressionProperty ShipmentSize()
    {
        return this.shipmentSize;
    }
    [SpecialName]
    private void SetShipmentSize( ExpressionProperty value)
    {
        this.shipmentSize = value;
    }
    [SpecialName]
    public ObjectReferenceProperty ShipmentSource()
    {
        return this.shipmentSource;
    }
    [SpecialName]
    private void SetShipmentSource( ObjectReferenceProperty value)
    {
        this.shipmentSource = value;
    }
    /// <summary>
    /// Binding works by position. The base class first consumes its own entries of `propertyGroup`
    /// and returns the next free index. This override then takes the next seventeen entries in a
    /// fixed order and returns the index after them, so a subclass can continue from there. For
    /// example, if the base returns 5, the entries 5 through 21 are bound here and 22 is returned.
    /// The order of the calls below must match the order in which the definition lays out its
    /// properties.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index)
    {
        index = base.BindPropertyInstanceReferences(index);
        // Each explicit cast throws if the entry at that position has a different type. Reordering
        // or inserting a property in the definition without changing this sequence therefore fails
        // here at binding time.
        this.SetStockSource(( ObjectReferenceProperty)this.propertyGroup[index++]);
        this.SetReplenishmentSource(( ObjectNameProperty)this.propertyGroup[index++]);
        this.SetOrderSize(( ExpressionProperty)this.propertyGroup[index++]);
        this.SetReviewPeriod(( EnumPropertyItem)this.propertyGroup[index++]);
        this.SetReviewInterval(( ObjectReferenceProperty)this.propertyGroup[index++]);
        // This slot is cast to the policy type rather than a general property type. It must hold a
        // `ReplenishmentPolicyInstance` or the cast throws.
        this.SetReviewSchedule(( ReplenishmentPolicyInstance)this.propertyGroup[index++]);
        this.SetReorderPoint(( BooleanProperty)this.propertyGroup[index++]);
        this.SetReorderSource(( ObjectReferenceProperty)this.propertyGroup[index++]);
        this.SetQueueRanking(( EnumPropertyItem)this.propertyGroup[index++]);
        this.SetMinimumOrder(( ExpressionProperty)this.propertyGroup[index++]);
        this.SetMaximumOrder(( ExpressionProperty)this.propertyGroup[index++]);
        this.SetUnitCost(( ExpressionProperty)this.propertyGroup[index++]);
        this.SetBackorderPolicy(( EnumPropertyItem)this.propertyGroup[index++]);
        this.SetBackorderQuantity(( ExpressionProperty)this.propertyGroup[index++]);
        this.SetBackorderSource(( ObjectReferenceProperty)this.propertyGroup[index++]);
        this.SetShipmentSize(( ExpressionProperty)this.propertyGroup[index++]);
        // Returning the post-increment index is what lets a derived binding start right after the
        // last inventory entry.
        this.SetShipmentSource(( ObjectReferenceProperty)this.propertyGroup[index++]);
        return index;
    }
    /// <summary>
    /// A new run space is created for every call, one per parent object run space and simulation
    /// run. This element is passed as the definition that the run space reads its settings from.
    /// </summary>
    public override ElementRunSpace CreateElementRunSpace( ObjectRunSpace parent,  SimulationRun run)
    {
        return new InventoryElementRunSpace2(parent, run, this);
    }
    /// <summary>
    /// The icon index is a constant and does not depend on any property value.
    /// </summary>
    public override int IconIndex
    {
        get
        {
            return 22;
        }
    }
}
