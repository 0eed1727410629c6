/*
 * Holds the configured property items of one counter and hands them to its CounterRunSpace. The
 * items are bound by slot position after the base class's slots, in the order CounterElement's
 * constructor registers them.
 */
using AddInRegistry;
using App.Elements;
using App.Facility;
using App.Storage;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
  internal class CounterInstance : Element
  {
    private EnumPropertyItem unitTypeExpression;
    private EnumPropertyItem counterTypeExpression;
    private StateReference queueStateName;
    private NodeNameProperty nodeName;
    private ExpressionProperty keyExpression;
    private ExpressionProperty valueExpression;

    public CounterInstance(CounterElement definition, string name, ElementScope scope) : base((ElementDefinitionBase) definition, name, scope)
    {
    }

    /// <summary>
    /// Consumes six consecutive slots starting at the index the base class returns. It returns the
    /// index after the last one so that further overrides can continue from there. A mismatch with
    /// CounterElement's registration order fails on the casts.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index)
    {
      int next = base.BindPropertyInstanceReferences(index);
      this.SetUnitTypeExpression((EnumPropertyItem) this.propertyGroup[next++]);
      this.SetCounterTypeExpression((EnumPropertyItem) this.propertyGroup[next++]);
      this.SetQueueStateName((StateReference) this.propertyGroup[next++]);
      this.SetNodeName((NodeNameProperty) this.propertyGroup[next++]);
      this.SetKeyExpression((ExpressionProperty) this.propertyGroup[next++]);
      this.SetValueExpression((ExpressionProperty) this.propertyGroup[next++]);
      return next;
    }

    public EnumPropertyItem UnitTypeExpression() => this.unitTypeExpression;

    private void SetUnitTypeExpression(EnumPropertyItem value) => this.unitTypeExpression = value;

    public EnumPropertyItem CounterTypeExpression() => this.counterTypeExpression;

    private void SetCounterTypeExpression(EnumPropertyItem value) => this.counterTypeExpression = value;

    public StateReference QueueStateName() => this.queueStateName;

    private void SetQueueStateName(StateReference value) => this.queueStateName = value;

    public NodeNameProperty NodeName() => this.nodeName;

    private void SetNodeName(NodeNameProperty value) => this.nodeName = value;

    public ExpressionProperty KeyExpression() => this.keyExpression;

    private void SetKeyExpression(ExpressionProperty value) => this.keyExpression = value;

    public ExpressionProperty ValueExpression() => this.valueExpression;

    private void SetValueExpression(ExpressionProperty value) => this.valueExpression = value;

    /// <summary>
    /// A new CounterRunSpace is created per run space. It reads the property items through the
    /// public getters above.
    /// </summary>
    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run) => (ElementRunSpace) new CounterRunSpace(parent, run, (Element) this);

    public override int IconIndex => 27;
  }
}
