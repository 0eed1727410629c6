/*
 * Builds the property definitions for a Produce step in the constructor. CreateInstance then gives
 * out the runtime object for each named step. Most definitions are conditional: each sets
 * PropertyType to a controlling property plus a switch condition or numeric switch value, so it
 * applies only when that controller holds a matching value. Some controllers are conditional
 * themselves, which forms chains. The Materials repeating list repeats the top-level production
 * settings as per-row children with a "Materials" name prefix and adds a skip condition. The
 * definitions belong to the step only once they are added to PropertyDefinitions at the end of the
 * constructor.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Storage;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using StepDefinitions;
using System;
using ValueProviders;

namespace ProcessSteps
{
	[StepCategory("Regular", typeof(ConsumeStep))]
	class ProduceStep : TypedStep<ProduceStep>
	{
		/// <summary>
		/// The definition is named "Produce" and passes null as the third base argument, whereas
		/// PlanVisitStep passes a named alternate exit there.
		/// </summary>
		public ProduceStep(ModelContext context) : base("Produce", context, null)
		{
			this.SetDescription(ResourceStrings.Produce_StepDescription);
			// OwnerType is the controller for OwnerObject below. Its default is stored as the name
			// string of the AssociatedObject member, not as a number.
			var OwnerTypeProperty = new EnumPropertyDefinition("OwnerType", typeof(OwnerType));
			{
				OwnerTypeProperty.DisplayName = ResourceStrings.Produce_OwnerTypeProperty;
				OwnerTypeProperty.Description = ResourceStrings.PropertyOf_Produce_OwnerTypeProperty;
				OwnerTypeProperty.CategoryName = ResourceStrings.Category_General;
				OwnerTypeProperty.DefaultString = OwnerType.AssociatedObject.ToString();
			}

			var OwnerObjectProperty = new ElementReferenceProperty("OwnerObject");
			{
				OwnerObjectProperty.DisplayName = ResourceStrings.Produce_OwnerObjectProperty;
				OwnerObjectProperty.Description = ResourceStrings.PropertyOf_Produce_OwnerObjectProperty;
				OwnerObjectProperty.CategoryName = ResourceStrings.Category_General;
				OwnerObjectProperty.DefaultString = String.Empty;
				OwnerObjectProperty.RequiredValue = false;
				// OwnerObject is optional with an empty default. It applies only when OwnerType's
				// numeric value equals 2, so for any other owner type it is left out.
				OwnerObjectProperty.PropertyType = OwnerTypeProperty;
				OwnerObjectProperty.SetSwitchNumericValue(2d);
			}

			// ProductionType is the main controller: MaterialName, the site type, BOMName,
			// BOMGroupName and Quantity all use it as their PropertyType. Its default is the
			// Material member.
			var ProductionTypeProperty = new EnumPropertyDefinition("ProductionType", typeof(BOMActionRules));
			{
				ProductionTypeProperty.DisplayName = ResourceStrings.Produce_ProductionType;
				ProductionTypeProperty.Description = ResourceStrings.PropertyOf_Produce_ProductionType;
				ProductionTypeProperty.CategoryName = ResourceStrings.Category_Behavior;
				ProductionTypeProperty.DefaultString = BOMActionRules.Material.ToString();
				ProductionTypeProperty.SetAllowDependenciesContext(new bool[] { true, true, false, true });
			}

			var MaterialNameProperty = new ElementReferenceProperty("MaterialName", typeof(InventoryElement3));
			{
				MaterialNameProperty.DisplayName = ResourceStrings.PartNamePropertyName;
				MaterialNameProperty.Description = ResourceStrings.Property_PartNamePropertyName;
				MaterialNameProperty.CategoryName = ResourceStrings.Category_Behavior;
				MaterialNameProperty.DefaultString = String.Empty;
				MaterialNameProperty.RequiredValue = false;
				// MaterialName switches on a string condition rather than a numeric value, so it
				// applies only while ProductionType equals Material.
				MaterialNameProperty.PropertyType = ProductionTypeProperty;
				MaterialNameProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
				MaterialNameProperty.SwitchConditions = BOMActionRules.Material.ToString();
			}

			var FromSiteType = new EnumPropertyDefinition("InventorySiteType", typeof(InventorySiteType));
			{
				FromSiteType.DisplayName = ResourceStrings.Transporter_Move_FromSiteTypeProperty;
				FromSiteType.Description = ResourceStrings.PropertyOf_Transporter_Move_FromSiteTypeProperty;
				FromSiteType.CategoryName = ResourceStrings.Category_Behavior;
				FromSiteType.DefaultString = InventorySiteType.Cell.ToString();
				// The site type is gated on ProductionType being Material, and it gates the site
				// object in turn. The site object therefore needs both links to hold:
				// ProductionType is Material and the site type's numeric value is 3.
				FromSiteType.PropertyType = ProductionTypeProperty;
				FromSiteType.SwitchNumericCondition = SwitchNumericConditions.Equal;
				FromSiteType.SwitchConditions = BOMActionRules.Material.ToString();
			}

			var FromSiteObject = new App.Properties.ObjectReferenceProperty("SiteObjectName")
			{
				DisplayName = ResourceStrings.Transporter_Move_FromSiteObjectProperty,
				Description = ResourceStrings.PropertyOf_Transporter_Move_FromSiteObjectProperty,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = FromSiteType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// The numeric value is set after the object initializer. Paired with the Equal
			// condition set inside the initializer, it makes the site object apply only when
			// InventorySiteType's numeric value is 3.
			FromSiteObject.SetSwitchNumericValue(3d);

			var BOMNameProperty = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement))
			{
				DisplayName = ResourceStrings.Produce_BOMName,
				Description = ResourceStrings.PropertyOf_Produce_BOMName,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = ProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// BOMName applies when ProductionType's numeric value is 1, and BOMGroupName below
			// uses 3. No single ProductionType value can enable both.
			BOMNameProperty.SetSwitchNumericValue(1d);

			var BOMGroupNameProperty = new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroup2))
			{
				DisplayName = ResourceStrings.Produce_BOMGroupName,
				Description = ResourceStrings.PropertyOf_Produce_BOMGroupName,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = ProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			BOMGroupNameProperty.SetSwitchNumericValue(3d);

			var QuantityProperty = new ExpressionPropertyDefinition("Quantity")
			{
				DisplayName = ResourceStrings.Produce_Quantity,
				Description = ResourceStrings.PropertyOf_Produce_Quantity,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = "1.0",
				PropertyType = ProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual
			};
			// Quantity uses NotEqual with 2, so it applies for every ProductionType value except
			// 2. For example, 1 or 3 brings Quantity in and 2 leaves it out. Its default
			// expression is "1.0".
			QuantityProperty.SetSwitchNumericValue(2d);

			// LotID has no controller, so it applies for every production type. It is optional
			// with an empty default.
			var LotIDProperty = new ExpressionPropertyDefinition("LotID")
			{
				DisplayName = ResourceStrings.Produce_LotID,
				Description = ResourceStrings.PropertyOf_Produce_LotID,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false
			};

			var ProductionDelayTime = new ExpressionPropertyDefinition("ProductionDelayTime")
			{
				DisplayName = ResourceStrings.Produce_ProductionDelayTime,
				Description = ResourceStrings.PropertyOf_Produce_ProductionDelayTime,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = "0.0"
			};
			// The delay is typed as a time value and its value list offers no infinity choice.
			// SetHidden keeps it out of view, but it stays a defined property with default "0.0".
			ProductionDelayTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
			ProductionDelayTime.SetInfinityInList(false);
			ProductionDelayTime.SetHidden(true);

			// The condition is an expression defaulting to "True", so it holds unless a user edits
			// it.
			var RecordAsOrderReceivedCondition = new ExpressionPropertyDefinition("RecordAsOrderReceivedCondition")
			{
				DisplayName = ResourceStrings.Produce_RecordAsOrderReceivedCondition,
				Description = ResourceStrings.PropertyOf_Produce_RecordAsOrderReceivedCondition,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = "True",
				RequiredValue = false
			};

			// The process reference is optional with an empty default, and
			// AllowProcessReturnValues is switched off for it.
			var OnProducedProcess = new ElementReferenceProperty("OnProducedProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.Produce_OnProducedProcess,
				Description = ResourceStrings.PropertyOf_Produce_OnProducedProcess,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = String.Empty,
				RequiredValue = false,
				AllowProcessReturnValues = false
			};

			// List per materials part
			var MaterialsList = new RepeatingPropertyDefinition("Materials", this)
			{
				DisplayName = ResourceStrings.Produce_MaterialsList,
				Description = ResourceStrings.PropertyOf_Produce_MaterialsList,
				CategoryName = ResourceStrings.Category_Behavior,
				RequiredValue = false
			};
			// Two groups are added to the list's children: Behavior, initially expanded, and
			// General, initially collapsed. The row definitions below set their CategoryName from
			// the same two resource strings.
			PropertyGroup MaterialsListAdvSettings = new PropertyGroup
			{
				Name = ResourceStrings.Category_Behavior,
				Description = ResourceStrings.Category_Behavior,
				InitiallyExpanded = true
			};
			PropertyGroup MaterialsListGenSettings = new PropertyGroup
			{
				Name = ResourceStrings.Category_General,
				Description = ResourceStrings.Category_General,
				InitiallyExpanded = false
			};
			MaterialsList.ChildDefinitions.AddGroup(MaterialsListAdvSettings);
			MaterialsList.ChildDefinitions.AddGroup(MaterialsListGenSettings);

			// List properties for Materials List
			var MaterialsListProductionTypeProperty = new EnumPropertyDefinition("MaterialsProductionType", typeof(BOMActionRules));
			{
				// Each row has its own production type controller with the same default and
				// dependency flags as the top-level one. Row children reference this controller,
				// not the top-level ProductionType, so each row switches independently.
				MaterialsListProductionTypeProperty.DisplayName = ResourceStrings.Produce_ProductionType;
				MaterialsListProductionTypeProperty.Description = ResourceStrings.PropertyOf_Produce_ProductionType;
				MaterialsListProductionTypeProperty.CategoryName = ResourceStrings.Category_Behavior;
				MaterialsListProductionTypeProperty.DefaultString = BOMActionRules.Material.ToString();
				MaterialsListProductionTypeProperty.SetAllowDependenciesContext(new bool[] { true, true, false, true });
			}

			var MaterialsListMaterialNameProperty = new ElementReferenceProperty("MaterialsMaterialName", typeof(InventoryElement3));
			{
				MaterialsListMaterialNameProperty.DisplayName = ResourceStrings.PartNamePropertyName;
				MaterialsListMaterialNameProperty.Description = ResourceStrings.Property_PartNamePropertyName;
				MaterialsListMaterialNameProperty.CategoryName = ResourceStrings.Category_Behavior;
				MaterialsListMaterialNameProperty.DefaultString = String.Empty;
				MaterialsListMaterialNameProperty.RequiredValue = false;
				// The row material name depends on the row's own production type being Material,
				// the same as MaterialName does at the top level.
				MaterialsListMaterialNameProperty.PropertyType = MaterialsListProductionTypeProperty;
				MaterialsListMaterialNameProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
				MaterialsListMaterialNameProperty.SwitchConditions = BOMActionRules.Material.ToString();
			}

			var MaterialsListFromSiteType = new EnumPropertyDefinition("MaterialsInventorySiteType", typeof(InventorySiteType));
			{
				MaterialsListFromSiteType.DisplayName = ResourceStrings.Transporter_Move_FromSiteTypeProperty;
				MaterialsListFromSiteType.Description = ResourceStrings.PropertyOf_Transporter_Move_FromSiteTypeProperty;
				MaterialsListFromSiteType.CategoryName = ResourceStrings.Category_Behavior;
				MaterialsListFromSiteType.DefaultString = InventorySiteType.Cell.ToString();
				MaterialsListFromSiteType.PropertyType = MaterialsListProductionTypeProperty;
				MaterialsListFromSiteType.SwitchNumericCondition = SwitchNumericConditions.Equal;
				// As at the top level, the row site type applies only for Material. The row site
				// object depends on it with numeric value 3.
				MaterialsListFromSiteType.SwitchConditions = BOMActionRules.Material.ToString();
			}

			var MaterialsListFromSiteObject = new App.Properties.ObjectReferenceProperty("MaterialsSiteObjectName")
			{
				DisplayName = ResourceStrings.Transporter_Move_FromSiteObjectProperty,
				Description = ResourceStrings.PropertyOf_Transporter_Move_FromSiteObjectProperty,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = MaterialsListFromSiteType,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			MaterialsListFromSiteObject.SetSwitchNumericValue(3d);

			var MaterialsListBOMNameProperty = new ElementReferenceProperty("MaterialsBOMName", typeof(BillOfMaterialsElement))
			{
				DisplayName = ResourceStrings.Produce_BOMName,
				Description = ResourceStrings.PropertyOf_Produce_BOMName,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = MaterialsListProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			// Row switch values repeat the top-level ones: BOM name at 1, BOM group at 3, site
			// object at site type 3, and quantity for any value but 2.
			MaterialsListBOMNameProperty.SetSwitchNumericValue(1d);

			var MaterialsListBOMGroupNameProperty = new ElementReferenceProperty("MaterialsBOMGroupName", typeof(BillOfMaterialsGroup2))
			{
				DisplayName = ResourceStrings.Produce_BOMGroupName,
				Description = ResourceStrings.PropertyOf_Produce_BOMGroupName,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false,
				PropertyType = MaterialsListProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.Equal
			};
			MaterialsListBOMGroupNameProperty.SetSwitchNumericValue(3d);

			var MaterialsListQuantityProperty = new ExpressionPropertyDefinition("MaterialsQuantity")
			{
				DisplayName = ResourceStrings.Produce_Quantity,
				Description = ResourceStrings.PropertyOf_Produce_Quantity,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = "1.0",
				PropertyType = MaterialsListProductionTypeProperty,
				SwitchNumericCondition = SwitchNumericConditions.NotEqual
			};
			MaterialsListQuantityProperty.SetSwitchNumericValue(2d);

			var MaterialsListLotIDProperty = new ExpressionPropertyDefinition("MaterialsLotID")
			{
				DisplayName = ResourceStrings.Produce_LotID,
				Description = ResourceStrings.PropertyOf_Produce_LotID,
				CategoryName = ResourceStrings.Category_Behavior,
				DefaultString = String.Empty,
				RequiredValue = false
			};

			var MaterialsListProductionDelayTime = new ExpressionPropertyDefinition("MaterialsProductionDelayTime")
			{
				DisplayName = ResourceStrings.Produce_ProductionDelayTime,
				Description = ResourceStrings.PropertyOf_Produce_ProductionDelayTime,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = "0.0"
			};
			MaterialsListProductionDelayTime.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
			MaterialsListProductionDelayTime.SetInfinityInList(false);
			// The row delay is hidden with default "0.0", the same as the top-level delay.
			MaterialsListProductionDelayTime.SetHidden(true);

			// Unlike most row properties, this row condition has its own description resource
			// string, and so does the row OnProducedProcess below.
			var MaterialsListRecordAsOrderReceivedCondition = new ExpressionPropertyDefinition("MaterialsRecordAsOrderReceivedCondition")
			{
				DisplayName = ResourceStrings.Produce_RecordAsOrderReceivedCondition,
				Description = ResourceStrings.PropertyOf_Produce_MaterialsRecordAsOrderReceivedCondition,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = "True",
				RequiredValue = false
			};

			var MaterialsListOnProducedProcess = new ElementReferenceProperty("MaterialsOnProducedProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.Produce_OnProducedProcess,
				Description = ResourceStrings.PropertyOf_Produce_MaterialsOnProducedProcess,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = String.Empty,
				RequiredValue = false,
				AllowProcessReturnValues = false
			};

			// The skip condition exists only per row. It has an empty default, is not required and
			// has no controller.
			var MaterialsListSkipProductionCondition = new ExpressionPropertyDefinition("MaterialsSkipProductionCondition")
			{
				DisplayName = ResourceStrings.Produce_SkipProductionCondition,
				Description = ResourceStrings.PropertyOf_Produce_SkipProductionCondition,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = String.Empty,
				RequiredValue = false
			};

			// Row children are added in the same order as their top-level counterparts, with the
			// skip condition last. The two groups were added to ChildDefinitions before them.
			MaterialsList.ChildDefinitions.Add(MaterialsListProductionTypeProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListMaterialNameProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListFromSiteType);
			MaterialsList.ChildDefinitions.Add(MaterialsListFromSiteObject);
			MaterialsList.ChildDefinitions.Add(MaterialsListBOMNameProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListBOMGroupNameProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListQuantityProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListLotIDProperty);
			MaterialsList.ChildDefinitions.Add(MaterialsListProductionDelayTime);
			MaterialsList.ChildDefinitions.Add(MaterialsListRecordAsOrderReceivedCondition);
			MaterialsList.ChildDefinitions.Add(MaterialsListOnProducedProcess);
			MaterialsList.ChildDefinitions.Add(MaterialsListSkipProductionCondition);

			// ImmediatelyTryAllocate is a plain boolean with default "True" and no controller.
			var ImmediatelyTryAllocate = new BooleanPropertyDefinition("ImmediatelyTryAllocate")
			{
				DisplayName = ResourceStrings.Produce_ImmediatelyTryAllocate,
				Description = ResourceStrings.PropertyOf_Produce_ImmediatelyTryAllocate,
				CategoryName = ResourceStrings.Category_General,
				DefaultString = "True"
			};

			// This is an enum over BooleanType rather than a BooleanPropertyDefinition. It
			// defaults to "False" and uses the CategoryNode_Behaviour string, not
			// Category_Behavior.
			var ProduceOperationMaterials = new EnumPropertyDefinition("ProduceOperationMaterials", typeof(BooleanType))
			{
				DisplayName = ResourceStrings.Produce_ProduceOperationMaterialsProperty,
				Description = ResourceStrings.PropertyOf_Produce_ProduceOperationMaterialsProperty,
				CategoryName = ResourceStrings.CategoryNode_Behaviour,
				DefaultString = "False"
			};
			// Hidden like the delay properties, but still added to the step below.
			ProduceOperationMaterials.SetHidden(true);

			// Row definitions are not added here. They belong to the step only through
			// MaterialsList, which is added as one entry.
			this.PropertyDefinitions.Add(OwnerTypeProperty);
			this.PropertyDefinitions.Add(OwnerObjectProperty);
			this.PropertyDefinitions.Add(ProductionTypeProperty);
			this.PropertyDefinitions.Add(MaterialNameProperty);
			this.PropertyDefinitions.Add(FromSiteType);
			this.PropertyDefinitions.Add(FromSiteObject);
			this.PropertyDefinitions.Add(BOMNameProperty);
			this.PropertyDefinitions.Add(BOMGroupNameProperty);
			this.PropertyDefinitions.Add(QuantityProperty);
			this.PropertyDefinitions.Add(LotIDProperty);
			this.PropertyDefinitions.Add(ProductionDelayTime);
			this.PropertyDefinitions.Add(RecordAsOrderReceivedCondition);
			this.PropertyDefinitions.Add(OnProducedProcess);
			this.PropertyDefinitions.Add(MaterialsList);
			this.PropertyDefinitions.Add(ImmediatelyTryAllocate);
			this.PropertyDefinitions.Add(ProduceOperationMaterials);
		}

		/// <summary>
		/// Each call builds a new ProduceStep2 with the given name and this definition's Context.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new ProduceStep2(name, this.Context);
		}
	}
}
