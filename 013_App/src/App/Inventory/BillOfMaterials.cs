/*
 * Defines a bill of materials element whose only property is a repeating list of components. Each
 * component row names a material element, a site type with an optional site object, a real
 * quantity with its quantity type, and a mixing flag. Validity settings (from and to dates and a
 * condition) sit in a separate collapsed group. The element binds that single repeat group by
 * index after the base properties, and each run creates a BillOfMaterialsRunSpace for it.
 */
using System;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using ValueProviders;

namespace App.Inventory
{
    sealed class BillOfMaterialsDefinition : ElementDefinitionBase
    {
        public BillOfMaterialsDefinition(ModelContext context) : base("BillOfMaterials", context)
        {
            SetCategory(ResourceStrings.StockInventory());

            RepeatingPropertyDefinition componentsDef = new RepeatingPropertyDefinition("Components", this) { DisplayName = ResourceStrings.ComponentRepeatGroup(), Description = ResourceStrings.ComponentRepeatGroup_Description(), CategoryName = ResourceStrings.Options(), RequiredValue = false };
            // Two groups split every row: basic fields start expanded, validity fields start
            // collapsed; each field joins a group through its CategoryName.
            PropertyGroup optionsSubordinateCategoryDef = new PropertyGroup() { Name = ResourceStrings.BasicProperties(), Description = ResourceStrings.BasicProperties(), InitiallyExpanded = true };
            componentsDef.ChildDefinitions.AddGroup(optionsSubordinateCategoryDef);
            PropertyGroup scheduleSubordinateCategoryDef = new PropertyGroup() { Name = ResourceStrings.WhenComponentIsValid(), Description = ResourceStrings.WhenComponentIsValid(), InitiallyExpanded = false };
            componentsDef.ChildDefinitions.AddGroup(scheduleSubordinateCategoryDef);

            PropertyDefinition componentIDDef = new PropertyDefinition("ComponentID") { DisplayName = ResourceStrings.ComponentID(), Description = ResourceStrings.ComponentID_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };
            // The material reference is limited to InventoryElement3 elements; like the component
            // ID, it is optional with an empty default.
            ElementReferenceProperty materialNameDef = new ElementReferenceProperty("MaterialName", typeof(InventoryElement3)) { DisplayName = ResourceStrings.MaterialName(), Description = ResourceStrings.MaterialName_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };
            EnumPropertyDefinition siteTypeDef = new EnumPropertyDefinition("InventorySiteType", typeof(InventorySiteType)) { DisplayName = ResourceStrings.InventorySiteType(), Description = ResourceStrings.InventorySiteType_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = default(InventorySiteType).ToString() };
            ObjectReferenceProperty siteObjectNameDef = new ObjectReferenceProperty("SiteObjectName") { DisplayName = ResourceStrings.SiteObjectName(), Description = ResourceStrings.SiteObjectName_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };
            // The site object name is switched on only when the site type's numeric value equals
            // 3; the site type defaults to the enum's zero value.
            siteObjectNameDef.SwitchNumericProperty = siteTypeDef;
            siteObjectNameDef.SwitchNumericCondition = SwitchNumericConditions.Equal;
            siteObjectNameDef.SetSwitchNumericValue(3.0);
            // Quantity is a real number defaulting to 1.0; its quantity type and the mixing flag
            // default to the enum's zero value and False.
            NumericPropertyDefinition quantityDef = new NumericPropertyDefinition("Quantity", NumericDataType.Real, "1.0") { DisplayName = ResourceStrings.Quantity(), Description = ResourceStrings.Quantity_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = "1.0" };
            EnumPropertyDefinition quantityTypeDef = new EnumPropertyDefinition("QuantityType", typeof(ComponentQuantityType)) { DisplayName = ResourceStrings.ComponentQuantityType(), Description = ResourceStrings.ComponentQuantityType_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = default(ComponentQuantityType).ToString() };
            BooleanPropertyDefinition allowMixingDef = new BooleanPropertyDefinition("AllowMixing") { DisplayName = ResourceStrings.AllowMixing(), Description = ResourceStrings.AllowMixing_Description(), CategoryName = optionsSubordinateCategoryDef.Name, DefaultString = "False" };
            // Both validity dates and the validity condition are optional and default to empty.
            DateTimePropertyDefinition validFromDateDef = new DateTimePropertyDefinition("ValidFromDate") { DisplayName = ResourceStrings.ComponentValidFromDate(), Description = ResourceStrings.ComponentValidFromDate_Description(), CategoryName = scheduleSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };
            DateTimePropertyDefinition validToDateDef = new DateTimePropertyDefinition("ValidToDate") { DisplayName = ResourceStrings.ComponentValidToDate(), Description = ResourceStrings.ComponentValidToDate_Description(), CategoryName = scheduleSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };
            ExpressionPropertyDefinition validityConditionDef = new ExpressionPropertyDefinition("ValidityCondition") { DisplayName = ResourceStrings.ComponentValidityCondition(), Description = ResourceStrings.ComponentValidityCondition_Description(), CategoryName = scheduleSubordinateCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false };

            componentsDef.ChildDefinitions.Add(componentIDDef);
            componentsDef.ChildDefinitions.Add(materialNameDef);
            componentsDef.ChildDefinitions.Add(siteTypeDef);
            componentsDef.ChildDefinitions.Add(siteObjectNameDef);
            componentsDef.ChildDefinitions.Add(quantityDef);
            componentsDef.ChildDefinitions.Add(quantityTypeDef);
            componentsDef.ChildDefinitions.Add(allowMixingDef);
            componentsDef.ChildDefinitions.Add(validFromDateDef);
            componentsDef.ChildDefinitions.Add(validToDateDef);
            componentsDef.ChildDefinitions.Add(validityConditionDef);

            // Only the repeat group is registered at top level, so BindPropertyInstanceReferences
            // reads exactly one entry after the base ones.
            GetPropertyDefinitions().Add(componentsDef);
        }

        public static BillOfMaterialsElement CreateElement(string name, ModelContext context)
        {
            // Uses the cached definition lookup by type and casts the instance made by this
            // class's CreateInstance.
            return (BillOfMaterialsElement)ElementDefinitionBase.GetCachedDefinition(typeof(BillOfMaterialsDefinition), context).CreateInstance(name);
        }

        public override Type ElementType
        {
            get { return typeof(BillOfMaterialsElement); }
        }
        public override Type RunSpaceType
        {
            get { return typeof(BillOfMaterialsRunSpace); }
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new BillOfMaterialsElement(this, name, ElementScope.Private);
        }
    }

    sealed class BillOfMaterialsElement : Element
    {
        RepeatGroup componentsInstance;

        public BillOfMaterialsElement(BillOfMaterialsDefinition aElementDefinition, string name, ElementScope scope) : base(aElementDefinition, name, scope)
        {
        }

        public RepeatGroup Components
        {
            get
            {
                return this.componentsInstance;
            }
            private set
            {
                componentsInstance = value;
            }
        }

        /// <summary>
        /// Example: if the base returns 4, Components comes from index 4 and 5 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int firstIndex)
        {
            firstIndex = base.BindPropertyInstanceReferences(firstIndex);
            Components = (RepeatGroup)propertyGroup[firstIndex++];
            return firstIndex;
        }

        /// <summary>
        /// Each run gets a separate run space bound to this element.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run)
        {
            return new BillOfMaterialsRunSpace(objectRunSpace, run, this);
        }

        public override int IconIndex
        {
            get
            {
                return 30;
            }
        }
    }
}
