/*
 * Declares two step definitions whose constructors build each property definition the step
 * exposes, register it through Bw().Add and create runtime objects in CreateInstance. The UnPark
 * definition has an entity type, an entity reference tied to that type and a token wait action,
 * all in the cP() category. The UnReserve definition has an owner type, an owner reference and one
 * inline set of reservation fields. It also has a repeating Reservations property whose child
 * definitions mirror that set under names prefixed with Reservations. Dependent properties receive
 * a controlling definition through HXa, and some also set HXB and a SwitchNumericCondition, so
 * each controller must be built before anything that points at it.
 */
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Storage;
using AddInContexts;
using AgentStatistics;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
namespace Steps
{
	/// <summary>
	/// This step is registered under the Entity category, and the step name passed to the base is
	/// UnPark.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Entity")]
	internal class UnParkStep : TypedStep<UnParkStep>
	{
		/// <summary>
		/// The three properties are fully configured first and added to Bw() at the end, in the
		/// order type, reference, wait action.
		/// </summary>
		public UnParkStep(ModelContext context) : base("UnPark", context, null)
		{
			this.n(ResourceStrings.alP());
			// The default is stored as text: ((ParkUnParkType)1).ToString() yields the name of the
			// enum member with value 1, or "1" if no member has that value, so renaming that
			// member changes the stored default.
			EnumPropertyDefinition entityType = new EnumPropertyDefinition("EntityType", typeof(ParkUnParkType));
			entityType.DisplayName = ResourceStrings.aXz();
			entityType.Description = ResourceStrings.aXZ();
			entityType.DefaultString = ((ParkUnParkType)1).ToString();
			entityType.CategoryName = ResourceStrings.cP();
			entityType.RequiredValue = true;
			// The reference is optional with an empty default, and entityType is placed in its
			// HXa, so entityType has to exist before this point.
			ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject");
			entityObject.DisplayName = ResourceStrings.aXy();
			entityObject.Description = ResourceStrings.aXY();
			entityObject.DefaultString = string.Empty;
			entityObject.RequiredValue = false;
			entityObject.CategoryName = ResourceStrings.cP();
			entityObject.HXa = entityType;
			entityObject.d(2.0);
			// The wait action defaults to the name of the TransferTokenWaitAction value 2, while
			// UnParkInstance writes the value 1 name for content whose context.L() is below 28.
			EnumPropertyDefinition tokenWaitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(TransferTokenWaitAction));
			tokenWaitAction.DisplayName = ResourceStrings.axa();
			tokenWaitAction.Description = ResourceStrings.axA();
			tokenWaitAction.DefaultString = ((TransferTokenWaitAction)2).ToString();
			tokenWaitAction.A(new bool[]
			{
				false,
				true,
				true
			});
			tokenWaitAction.CategoryName = ResourceStrings.cP();
			this.Bw().Add(entityType);
			this.Bw().Add(entityObject);
			this.Bw().Add(tokenWaitAction);
		}
		/// <summary>
		/// Each UnParkInstance receives the given name and this definition's HXo.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new UnParkInstance(name, this.HXo);
		}
	}
	/// <summary>
	/// This step is registered under the Regular category; its instances are ReserveUnReserveTable
	/// objects, not a class named after the step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	internal class UnReserveStep : TypedStep<UnReserveStep>
	{
		public UnReserveStep(ModelContext context) : base("UnReserve", context, null)
		{
			this.n(ResourceStrings.alp());
			// One local variable is reused for several definitions, so each finished definition is
			// copied into its own named local (ownerType here) before the variable is pointed at a
			// new object. The later Add calls and HXa links use those named locals.
			EnumPropertyDefinition enumProperty = new EnumPropertyDefinition("OwnerType", typeof(OwnerType));
			enumProperty.DisplayName = ResourceStrings.axl();
			enumProperty.Description = ResourceStrings.axL();
			enumProperty.CategoryName = ResourceStrings.cP();
			enumProperty.DefaultString = ((OwnerType)1).ToString();
			EnumPropertyDefinition ownerType = enumProperty;
			// The owner reference depends on the owner type through HXa and is optional with an
			// empty default, like the UnPark entity reference.
			ElementReferenceProperty elementProperty = new ElementReferenceProperty("OwnerObject");
			elementProperty.DisplayName = ResourceStrings.axk();
			elementProperty.Description = ResourceStrings.axK();
			elementProperty.CategoryName = ResourceStrings.cP();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = enumProperty;
			elementProperty.d(2.0);
			ElementReferenceProperty ownerObject = elementProperty;
			// The reservation type and all fields after it use the cs() category, which is also
			// the name of the expanded group given to the repeating property below.
			enumProperty = new EnumPropertyDefinition("ReservationType", typeof(ReserveUnReserveReservationType));
			enumProperty.DisplayName = ResourceStrings.axn();
			enumProperty.Description = ResourceStrings.axN();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((ReserveUnReserveReservationType)0).ToString();
			enumProperty.A(new bool[]
			{
				true,
				true,
				false
			});
			EnumPropertyDefinition reservationType = enumProperty;
			// FilterToResources is set on both resource-name properties, the top-level one and the
			// row one, and each points HXa at the reservation type of its own set.
			ObjectReferenceProperty objectProperty = new ObjectReferenceProperty("ResourceName");
			objectProperty.DisplayName = ResourceStrings.axo();
			objectProperty.Description = ResourceStrings.axO();
			objectProperty.CategoryName = ResourceStrings.cs();
			objectProperty.DefaultString = string.Empty;
			objectProperty.RequiredValue = false;
			objectProperty.FilterToResources = true;
			objectProperty.HXa = reservationType;
			objectProperty.d(0.0);
			ObjectReferenceProperty resourceName = objectProperty;
			// The default capacity is the expression text "1", and like the resource name it
			// depends on reservationType.
			ExpressionPropertyDefinition expressionProperty = new ExpressionPropertyDefinition("NumberCapacityUnits");
			expressionProperty.DisplayName = ResourceStrings.axj();
			expressionProperty.Description = ResourceStrings.axJ();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = "1";
			expressionProperty.HXa = reservationType;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition numberCapacityUnits = expressionProperty;
			// Material consumption defaults to the name of the BOMActionRules value 0 and depends
			// on reservationType with an Equal condition; several material properties below point
			// at this definition in turn.
			enumProperty = new EnumPropertyDefinition("MaterialConsumptionType", typeof(BOMActionRules));
			enumProperty.DisplayName = ResourceStrings.axf();
			enumProperty.Description = ResourceStrings.axF();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((BOMActionRules)0).ToString();
			enumProperty.A(new bool[]
			{
				true,
				true,
				false,
				true
			});
			enumProperty.HXa = reservationType;
			enumProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)enumProperty).d(1.0);
			EnumPropertyDefinition materialConsumptionType = enumProperty;
			// Material names are limited to InventoryElement3 elements and carry the
			// BOMActionRules value 0 name in HXB with an Equal condition, the same HXB text that
			// InventorySiteType gets.
			elementProperty = new ElementReferenceProperty("MaterialName", typeof(InventoryElement3));
			elementProperty.DisplayName = ResourceStrings.axh();
			elementProperty.Description = ResourceStrings.axH();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = materialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.HXB = ((BOMActionRules)0).ToString();
			ElementReferenceProperty materialName = elementProperty;
			enumProperty = new EnumPropertyDefinition("InventorySiteType", typeof(InventorySiteType));
			enumProperty.DisplayName = ResourceStrings.axe();
			enumProperty.Description = ResourceStrings.axE();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((InventorySiteType)0).ToString();
			enumProperty.HXa = materialConsumptionType;
			enumProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			enumProperty.HXB = ((BOMActionRules)0).ToString();
			EnumPropertyDefinition inventorySiteType = enumProperty;
			// The site object name points at inventorySiteType rather than at the consumption
			// type, giving a chain from reservationType through materialConsumptionType and
			// inventorySiteType to this property.
			objectProperty = new ObjectReferenceProperty("InventorySiteObjectName");
			objectProperty.DisplayName = ResourceStrings.axd();
			objectProperty.Description = ResourceStrings.axD();
			objectProperty.CategoryName = ResourceStrings.cs();
			objectProperty.DefaultString = string.Empty;
			objectProperty.RequiredValue = false;
			objectProperty.HXa = inventorySiteType;
			objectProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			objectProperty.d(3.0);
			ObjectReferenceProperty inventorySiteObjectName = objectProperty;
			// BOMName and BOMGroupName both point at materialConsumptionType with Equal conditions
			// but set no HXB; they pass 1.0 and 3.0 to d respectively.
			elementProperty = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement));
			elementProperty.DisplayName = ResourceStrings.axc();
			elementProperty.Description = ResourceStrings.axC();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = materialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.d(1.0);
			ElementReferenceProperty bomName = elementProperty;
			elementProperty = new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroup2));
			elementProperty.DisplayName = ResourceStrings.axb();
			elementProperty.Description = ResourceStrings.axB();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = materialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.d(3.0);
			ElementReferenceProperty bomGroupName = elementProperty;
			// Quantity and lot ID bypass the consumption chain and point straight at
			// reservationType with a NotEqual condition; the quantity default is the text "1.0"
			// and the lot ID default is empty.
			expressionProperty = new ExpressionPropertyDefinition("MaterialQuantity");
			expressionProperty.DisplayName = ResourceStrings.axi();
			expressionProperty.Description = ResourceStrings.axI();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = "1.0";
			expressionProperty.HXa = reservationType;
			expressionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition materialQuantity = expressionProperty;
			expressionProperty = new ExpressionPropertyDefinition("MaterialLotID");
			expressionProperty.DisplayName = ResourceStrings.axg();
			expressionProperty.Description = ResourceStrings.axG();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = string.Empty;
			expressionProperty.RequiredValue = false;
			expressionProperty.HXa = reservationType;
			expressionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition materialLotId = expressionProperty;
			// The repeating property is built with this step as its owner; its child definitions
			// receive two groups and then eleven row properties.
			RepeatingPropertyDefinition reservations = new RepeatingPropertyDefinition("Reservations", this);
			reservations.DisplayName = ResourceStrings.axm();
			reservations.Description = ResourceStrings.axM();
			reservations.CategoryName = ResourceStrings.cs();
			reservations.RequiredValue = false;
			// Both groups are built through one variable: the cs() group starts expanded and the
			// cP() group starts collapsed. Both go to ChildDefinitions.A before any row property
			// is added.
			PropertyGroup group = new PropertyGroup();
			group.Name = ResourceStrings.cs();
			group.Description = ResourceStrings.cs();
			group.InitiallyExpanded = true;
			PropertyGroup expandedGroup = group;
			group = new PropertyGroup();
			group.Name = ResourceStrings.cP();
			group.Description = ResourceStrings.cP();
			group.InitiallyExpanded = false;
			PropertyGroup collapsedGroup = group;
			reservations.ChildDefinitions.A(expandedGroup);
			reservations.ChildDefinitions.A(collapsedGroup);
			// The row definitions repeat the top-level ones with a Reservations prefix and the
			// same display strings, defaults and flags. Their HXa links point only at row
			// controllers (rowReservationType, rowMaterialConsumptionType, rowInventorySiteType)
			// and never at top-level ones, so a change to one set needs the matching change in the
			// other to keep the two sets alike.
			enumProperty = new EnumPropertyDefinition("ReservationsReservationType", typeof(ReserveUnReserveReservationType));
			enumProperty.DisplayName = ResourceStrings.axn();
			enumProperty.Description = ResourceStrings.axN();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((ReserveUnReserveReservationType)0).ToString();
			enumProperty.A(new bool[]
			{
				true,
				true,
				false
			});
			EnumPropertyDefinition rowReservationType = enumProperty;
			objectProperty = new ObjectReferenceProperty("ReservationsResourceName");
			objectProperty.DisplayName = ResourceStrings.axo();
			objectProperty.Description = ResourceStrings.axO();
			objectProperty.CategoryName = ResourceStrings.cs();
			objectProperty.DefaultString = string.Empty;
			objectProperty.RequiredValue = false;
			objectProperty.FilterToResources = true;
			objectProperty.HXa = rowReservationType;
			objectProperty.d(0.0);
			ObjectReferenceProperty rowResourceName = objectProperty;
			expressionProperty = new ExpressionPropertyDefinition("ReservationsNumberCapacityUnits");
			expressionProperty.DisplayName = ResourceStrings.axj();
			expressionProperty.Description = ResourceStrings.axJ();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = "1";
			expressionProperty.HXa = rowReservationType;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition rowNumberCapacityUnits = expressionProperty;
			enumProperty = new EnumPropertyDefinition("ReservationsMaterialConsumptionType", typeof(BOMActionRules));
			enumProperty.DisplayName = ResourceStrings.axf();
			enumProperty.Description = ResourceStrings.axF();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((BOMActionRules)0).ToString();
			enumProperty.A(new bool[]
			{
				true,
				true,
				false,
				true
			});
			enumProperty.HXa = rowReservationType;
			enumProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)enumProperty).d(1.0);
			EnumPropertyDefinition rowMaterialConsumptionType = enumProperty;
			// As at top level, the row material name and the row inventory site type carry the
			// BOMActionRules value 0 name in HXB.
			elementProperty = new ElementReferenceProperty("ReservationsMaterialName", typeof(InventoryElement3));
			elementProperty.DisplayName = ResourceStrings.axh();
			elementProperty.Description = ResourceStrings.axH();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = rowMaterialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.HXB = ((BOMActionRules)0).ToString();
			ElementReferenceProperty rowMaterialName = elementProperty;
			enumProperty = new EnumPropertyDefinition("ReservationsInventorySiteType", typeof(InventorySiteType));
			enumProperty.DisplayName = ResourceStrings.axe();
			enumProperty.Description = ResourceStrings.axE();
			enumProperty.CategoryName = ResourceStrings.cs();
			enumProperty.DefaultString = ((InventorySiteType)0).ToString();
			enumProperty.HXa = rowMaterialConsumptionType;
			enumProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			enumProperty.HXB = ((BOMActionRules)0).ToString();
			EnumPropertyDefinition rowInventorySiteType = enumProperty;
			objectProperty = new ObjectReferenceProperty("ReservationsInventorySiteObjectName");
			objectProperty.DisplayName = ResourceStrings.axd();
			objectProperty.Description = ResourceStrings.axD();
			objectProperty.CategoryName = ResourceStrings.cs();
			objectProperty.DefaultString = string.Empty;
			objectProperty.RequiredValue = false;
			objectProperty.HXa = rowInventorySiteType;
			objectProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			objectProperty.d(3.0);
			ObjectReferenceProperty rowInventorySiteObjectName = objectProperty;
			elementProperty = new ElementReferenceProperty("ReservationsBOMName", typeof(BillOfMaterialsElement));
			elementProperty.DisplayName = ResourceStrings.axc();
			elementProperty.Description = ResourceStrings.axC();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = rowMaterialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.d(1.0);
			ElementReferenceProperty rowBomName = elementProperty;
			elementProperty = new ElementReferenceProperty("ReservationsBOMGroupName", typeof(BillOfMaterialsGroup2));
			elementProperty.DisplayName = ResourceStrings.axb();
			elementProperty.Description = ResourceStrings.axB();
			elementProperty.CategoryName = ResourceStrings.cs();
			elementProperty.DefaultString = string.Empty;
			elementProperty.RequiredValue = false;
			elementProperty.HXa = rowMaterialConsumptionType;
			elementProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			elementProperty.d(3.0);
			ElementReferenceProperty rowBomGroupName = elementProperty;
			expressionProperty = new ExpressionPropertyDefinition("ReservationsMaterialQuantity");
			expressionProperty.DisplayName = ResourceStrings.axi();
			expressionProperty.Description = ResourceStrings.axI();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = "1.0";
			expressionProperty.HXa = rowReservationType;
			expressionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition rowMaterialQuantity = expressionProperty;
			expressionProperty = new ExpressionPropertyDefinition("ReservationsMaterialLotID");
			expressionProperty.DisplayName = ResourceStrings.axg();
			expressionProperty.Description = ResourceStrings.axG();
			expressionProperty.CategoryName = ResourceStrings.cs();
			expressionProperty.DefaultString = string.Empty;
			expressionProperty.RequiredValue = false;
			expressionProperty.HXa = rowReservationType;
			expressionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			((PropertyDefinition)expressionProperty).d(0.0);
			ExpressionPropertyDefinition rowMaterialLotId = expressionProperty;
			// Every row property uses the cs() category, and they are added in the same order as
			// the top-level reservation fields.
			reservations.ChildDefinitions.Add(rowReservationType);
			reservations.ChildDefinitions.Add(rowResourceName);
			reservations.ChildDefinitions.Add(rowNumberCapacityUnits);
			reservations.ChildDefinitions.Add(rowMaterialConsumptionType);
			reservations.ChildDefinitions.Add(rowMaterialName);
			reservations.ChildDefinitions.Add(rowInventorySiteType);
			reservations.ChildDefinitions.Add(rowInventorySiteObjectName);
			reservations.ChildDefinitions.Add(rowBomName);
			reservations.ChildDefinitions.Add(rowBomGroupName);
			reservations.ChildDefinitions.Add(rowMaterialQuantity);
			reservations.ChildDefinitions.Add(rowMaterialLotId);
			// Fourteen definitions are added: owner type and owner object, the eleven
			// single-reservation fields in row order, and the repeating Reservations property
			// last.
			this.Bw().Add(ownerType);
			this.Bw().Add(ownerObject);
			this.Bw().Add(reservationType);
			this.Bw().Add(resourceName);
			this.Bw().Add(numberCapacityUnits);
			this.Bw().Add(materialConsumptionType);
			this.Bw().Add(materialName);
			this.Bw().Add(inventorySiteType);
			this.Bw().Add(inventorySiteObjectName);
			this.Bw().Add(bomName);
			this.Bw().Add(bomGroupName);
			this.Bw().Add(materialQuantity);
			this.Bw().Add(materialLotId);
			this.Bw().Add(reservations);
		}
		/// <summary>
		/// The table instance receives the given name and this definition's HXo.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new Containers.ReserveUnReserveTable(name, this.HXo);
		}
	}
}
