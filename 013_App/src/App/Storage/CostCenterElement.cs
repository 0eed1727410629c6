namespace App.Storage;

using AddInRegistry;
using App.Elements;
using App.Facility;
using App.Model;
using Dorvetec.DorvetecEnums;

/// <summary>
/// Cost center element class.
/// </summary>
internal class CostCenterElement : Element
{
	private ObjectReferenceProperty parentCostCenter;
	private ExpressionProperty initialCost;
	private ExpressionProperty initialCostRate;
	private PropertyInstance dataSource;
	private PropertyInstance category;
	private PropertyInstance dataItem;

	/// <summary>
	/// Element level element reference property.
	/// </summary>
	public ObjectReferenceProperty ParentCostCenter() { return this.parentCostCenter; }

	/// <summary>
	/// Element level expression property.
	/// </summary>
	public ExpressionProperty InitialCost() { return this.initialCost; }

	/// <summary>
	/// Element level expression property.
	/// </summary>
	public ExpressionProperty InitialCostRate() { return this.initialCostRate; }

	/// <summary>
	/// Element level string property.
	/// </summary>
	public PropertyInstance DataSource() { return this.dataSource; }

	/// <summary>
	/// Element level string property.
	/// </summary>
	public PropertyInstance Category2() { return this.category; }

	/// <summary>
	/// Element level string property.
	/// </summary>
	public PropertyInstance DataItem() { return this.dataItem; }

	/// <summary>
	/// Instance constructor.
	/// </summary>
	/// <param name="definition">Definition.</param>
	/// <param name="name">Instance name.</param>
	/// <param name="scope">Element scope.</param>
	public CostCenterElement(CostCenterDefinition definition, string name, ElementScope scope) : base(definition, name, scope) { }

	/// <summary>
	/// Binds property references to name strings.  Always calls the base class.
	/// </summary>
	/// <param name="i">Starting index.</param>
	/// <returns>Next index.</returns>
	protected override int BindPropertyInstanceReferences(int i)
	{
		// The base binds first and returns the next free index; the six reads below must match the
		// order in which CostCenterDefinition adds its properties.
		i = base.BindPropertyInstanceReferences(i);

		this.parentCostCenter = (ObjectReferenceProperty) propertyGroup[i++];
		this.initialCost = (ExpressionProperty) propertyGroup[i++];
		this.initialCostRate = (ExpressionProperty) propertyGroup[i++];
		this.dataSource = propertyGroup[i++];
		this.category = propertyGroup[i++];
		this.dataItem = propertyGroup[i++];

		return i;
	}

	/// <summary>
	/// Creates a runspace.
	/// </summary>
	/// <param name="entity">Entity for the element.</param>
	/// <param name="runner">Simulation engine.</param>
	/// <returns>Created element for model simulation.</returns>
	public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace entity, SimulationRun runner)
	{
		return new TrackedCostCenter(entity, runner, this);
	}

	/// <summary>
	/// Gets the icon index for this element.
	/// </summary>
	public override int IconIndex
	{
		get { return 17; }
	}
}
