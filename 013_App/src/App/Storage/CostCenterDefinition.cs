namespace App.Storage;

using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using Dorvetec.DorvetecEnums;
using System;
using ValueProviders;

/// <summary>
/// Element definition class.
/// </summary>
internal class CostCenterDefinition : ElementDefinitionBase
{
	/// <summary>
	/// Element definition constructor.
	/// </summary>
	/// <param name="manager">Library manager associated with this element.</param>
	public CostCenterDefinition(ModelContext manager) : base("CostCenter", manager)
	{
			this.n(ResourceStrings.iQ());

			// Default groups are cleared, so only the two groups added below appear.
			this.Bw().A().Clear();

			var miscCategory = new PropertyGroup
			{
					Name = ResourceStrings.Db(),
					Description = ResourceStrings.Db(),
					InitiallyExpanded = true
			};

			var displayCategory = new PropertyGroup
			{
					Name = ResourceStrings.DR(),
					Description = ResourceStrings.DR(),
					InitiallyExpanded = false
			};

			this.Bw().A().Add(miscCategory);
			this.Bw().A().Add(displayCategory);

			// Define properties.
			var parentProperty = new ElementReferenceProperty(nameof(CostCenterElement.ParentCostCenter), typeof(CostCenterElement))
			{
					DisplayName = ResourceStrings.fK(),
					Description = ResourceStrings.fj(),
					DefaultString = string.Empty,
					CategoryName = ResourceStrings.Db(),
					RequiredValue = false
			};

			var cp1 = new ExpressionPropertyDefinition(nameof(CostCenterElement.InitialCost))
			{
					DisplayName = ResourceStrings.fI(),
					Description = ResourceStrings.fh(),
					DefaultString = "0.0",
					CategoryName = ResourceStrings.Db(),
			};
			cp1.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);

			var cp2 = new ExpressionPropertyDefinition(nameof(CostCenterElement.InitialCostRate))
			{
					DisplayName = ResourceStrings.fJ(),
					Description = ResourceStrings.fi(),
					DefaultString = "0.0",
					CategoryName = ResourceStrings.Db(),
			};
			cp2.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);

			var dotNetDataSourceProperty = new PropertyDefinition(nameof(CostCenterElement.DataSource))
			{
					DisplayName = ResourceStrings.fH(),
					Description = ResourceStrings.fg(),
					CategoryName = ResourceStrings.DR(),
					RequiredValue = false,
					DefaultString = string.Empty
			};

			// The literal name "Category" is used here; the element exposes this value as
			// Category2.
			var levelCategoryProperty = new PropertyDefinition("Category")
			{
					DisplayName = ResourceStrings.fE(),
					Description = ResourceStrings.fd(),
					CategoryName = ResourceStrings.DR(),
					RequiredValue = false,
					DefaultString = string.Empty
			};

			var requestCategoryProperty = new PropertyDefinition(nameof(CostCenterElement.DataItem))
			{
					DisplayName = ResourceStrings.fG(),
					Description = ResourceStrings.ff(),
					CategoryName = ResourceStrings.DR(),
					RequiredValue = false,
					DefaultString = string.Empty
			};

			this.Bw().Add(parentProperty);
			this.Bw().Add(cp1);
			this.Bw().Add(cp2);
			this.Bw().Add(dotNetDataSourceProperty);
			this.Bw().Add(levelCategoryProperty);
			this.Bw().Add(requestCategoryProperty);

			// Create a statistic.
			var costStat = new RateProperties("Cost", false, false)
			{
					Description = ResourceStrings.fF()
			};
			costStat.SetUnitType(UnitType.Currency);
			costStat.SetParameterName(0, ResourceStrings.fe());
			// The cost statistic resets whenever statistics are cleared.
			costStat.AutoResetWhenStatisticsCleared = true;

			this.GetStates().b(costStat);
	}

	/// <summary>
	/// Creates a definition instance.
	/// </summary>
	/// <param name="name">Definition name.</param>
	/// <returns>A definition instance.</returns>
	public override ObjectInstance CreateInstance(string name)
	{
		return new CostCenterElement(this, name, ElementScope.Private);
	}

	/// <summary>
	/// Creates a new instance of this element, with the given instance name.
	/// </summary>
	/// <param name="instanceName">Name.</param>
	/// <param name="hostManager">Manager this element is associated with.</param>
	/// <returns>A new instance of this element, with the given instance name.</returns>
	public static CostCenterElement Create(string instanceName, ModelContext hostManager)
	{
		// Uses the cached definition for this manager, so instances share one definition.
		return (CostCenterElement) ElementDefinitionBase.GetCachedDefinition(typeof(CostCenterDefinition), hostManager).CreateInstance(instanceName);
	}

	/// <summary>
	/// The type of element that this definition instantiates.
	/// </summary>
	public override Type ElementType { get { return typeof(CostCenterElement); } }

	/// <summary>
	/// The type of element that will be created from this definition.
	/// </summary>
	public override Type RunSpaceType { get { return typeof(TrackedCostCenter); } }

	/// <summary>
	/// Get a reference to the definition instance for this type.
	/// </summary>
	/// <param name="hostManager">Manager this element is associated with.</param>
	/// <returns>A reference to the definition instance for this type.</returns>
	public static CostCenterDefinition GetDefinition(ModelContext hostManager)
	{
		return ElementDefinitionBase.a<CostCenterDefinition>(hostManager);
	}
}
