/*
 * Wraps one constraint element whose three top-level properties (a repeating constraint table, an
 * enum item and an object name) are bound by position from the property group. At run time it
 * creates a ConstraintLogicRunSpace2, and when loading older data it adjusts the last constraint
 * row.
 */
using Dorvetec.DorvetecEnums;
using App.Facility;
using App.Elements;
using App.Properties;
using App.Storage;
using AddInRegistry;
using AddInContexts;

namespace App.Inventory;

internal class ConstraintElement : Element
{
    /// <summary>
    /// Set only by BindPropertyInstanceReferences. Until binding has run, this field and the two
    /// below are null.
    /// </summary>
    private RepeatGroup _constraints;
    private EnumPropertyItem _capacity;
    private ObjectNameProperty _availability;

    public ConstraintElement(ConstraintLogicDefinition definition, string name, ElementScope scope)
        : base(definition, name, scope)
    {
    }

    public RepeatGroup Constraints()
    {
        return _constraints;
    }

    private void SetConstraints(RepeatGroup value)
    {
        _constraints = value;
    }

    public EnumPropertyItem Capacity()
    {
        return _capacity;
    }

    private void SetCapacity(EnumPropertyItem value)
    {
        _capacity = value;
    }

    public ObjectNameProperty Availability()
    {
        return _availability;
    }

    private void SetAvailability(ObjectNameProperty value)
    {
        _availability = value;
    }

    /// <summary>
    /// The casts must follow the property group's order right after the base class's entries. If
    /// the definition were reordered, these casts would throw InvalidCastException. The returned
    /// index is one past the last slot used, so a subclass can keep binding from there.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index)
    {
        index = base.BindPropertyInstanceReferences(index);
        this.SetConstraints((RepeatGroup)this.propertyGroup[index++]);
        this.SetCapacity((EnumPropertyItem)this.propertyGroup[index++]);
        this.SetAvailability((ObjectNameProperty)this.propertyGroup[index++]);
        return index;
    }

    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run)
    {
        return new ConstraintLogicRunSpace2(objectRunSpace, run, this);
    }

    public override int IconIndex => 23;

    public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
    {
        // This only runs when context.L() is below 218 and the table has rows. Only the last row
        // changes: its cell 20 gets the Global scope name. An empty table is left as it is, and
        // the base load still runs afterwards.
        if (context.L() < 218 && this.Constraints().fdk.Count > 0)
        {
            int lastIndex = this.Constraints().fdk.Count - 1;
            this.Constraints().fdk[lastIndex][20].HXJ = ConstraintScope.Global.ToString();
        }

        base.LoadOldDefaultValuesForLoadFrom(context);
    }
}
