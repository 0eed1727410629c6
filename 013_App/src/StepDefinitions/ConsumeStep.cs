/*
 * Declares the "Consume" step type and the editable properties it offers. The constructor builds
 * every property definition, links dependent properties to a controlling one, and nests a second
 * copy of the material settings inside a repeating "Materials" list. It then hands all top-level
 * definitions to Add on the result of Bw() in a fixed order. CreateInstance produces a
 * ConsumeMaterials object for each named use of the step and passes along HXo from this
 * definition. The single-material properties and the repeating columns use the same resource
 * strings, defaults and link pattern.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace StepDefinitions
{
    #region Element Factory

    /// <summary>
    /// The StepCategory attribute tags the class with the "Regular" category string.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class ConsumeStep : TypedStep<ConsumeStep>
    {
        /// <summary>
        /// Passes the fixed name "Consume" and the model context to the base. The third argument is
        /// null, because default of a nullable value type is null.
        /// </summary>
        public ConsumeStep(ModelContext modelContext)
      : base("Consume", modelContext, default(ValueTuple<string, string, string>?))
        {
            // Calls n with a resource string before any property definition is built.
            this.n(ResourceStrings.aLm());
            // Owner type is an enum property over OwnerType. Its default is set from the enum
            // member's name through ToString, so renaming that member also changes the default
            // text.
            EnumPropertyDefinition ownerType = new EnumPropertyDefinition("OwnerType", typeof(OwnerType))
            {
                DisplayName = ResourceStrings.Fm(),
                Description = ResourceStrings.FM(),
                CategoryName = ResourceStrings.cP()
            };
            ownerType.DefaultString = OwnerType.AssociatedObject.ToString();
            // The owner object reference is optional and empty by default. It is linked to
            // ownerType through HXa and then given the number 2.0 through d, but it sets no
            // SwitchNumericCondition, unlike the later linked properties.
            ElementReferenceProperty ownerObject = new ElementReferenceProperty("OwnerObject")
            {
                DisplayName = ResourceStrings.Fl(),
                Description = ResourceStrings.FL(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) ownerObject).HXa = (NumericPropertyDefinition) ownerType;
            ownerObject.d(2.0);
            // Consumption type picks among BOMActionRules values and defaults to Material. The
            // material, site type, BOM, BOM group and quantity properties all point at this
            // definition through HXa, so it has to exist before any of them.
            EnumPropertyDefinition consumptionType = new EnumPropertyDefinition("ConsumptionType", typeof(BOMActionRules))
            {
                DisplayName = ResourceStrings.Fc(),
                Description = ResourceStrings.FC(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = BOMActionRules.Material.ToString()
            };
            // A receives a four-entry flag array whose third entry is false. The column copy in
            // the Materials list gets an identical array, so keep the two in step when editing
            // either.
            consumptionType.A(new bool[] { true, true, false, true });
            // Material name accepts only InventoryElement3 elements and is optional. It is linked
            // to consumptionType with an Equal condition and HXB set to the text "Material". The
            // BOM properties pass a number to d instead of setting HXB.
            ElementReferenceProperty materialName = new ElementReferenceProperty("MaterialName", typeof (InventoryElement3))
            {
                DisplayName = ResourceStrings.Fg(),
                Description = ResourceStrings.FG(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) materialName).HXa = (NumericPropertyDefinition) consumptionType;
            materialName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            materialName.HXB = BOMActionRules.Material.ToString();
            // Inventory site type defaults to Node. It uses the same Equal condition with HXB
            // "Material" against consumptionType as materialName.
            EnumPropertyDefinition inventorySiteType = new EnumPropertyDefinition("InventorySiteType", typeof(InventorySiteType))
            {
                DisplayName = ResourceStrings.Fe(),
                Description = ResourceStrings.FE(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = InventorySiteType.Node.ToString()
            };
            ((PropertyDefinition) inventorySiteType).HXa = (NumericPropertyDefinition) consumptionType;
            inventorySiteType.SwitchNumericCondition = SwitchNumericConditions.Equal;
            inventorySiteType.HXB = BOMActionRules.Material.ToString();
            // Site object name is linked to inventorySiteType, not to consumptionType. This makes
            // a two-step chain from consumption type to site type to site object. It then receives
            // 3.0 through d.
            ObjectReferenceProperty siteObjectName = new ObjectReferenceProperty("SiteObjectName")
            {
                DisplayName = ResourceStrings.Fp(),
                Description = ResourceStrings.FP(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) siteObjectName).HXa = (NumericPropertyDefinition) inventorySiteType;
            siteObjectName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            siteObjectName.d(3.0);
            // BOM name accepts BillOfMaterialsElement only. Like the BOM group below, it is linked
            // to consumptionType with an Equal condition. The two differ in the number passed to
            // d: 1.0 here and 3.0 for the group.
            ElementReferenceProperty bomName = new ElementReferenceProperty("BOMName", typeof (BillOfMaterialsElement))
            {
                DisplayName = ResourceStrings.Fa(),
                Description = ResourceStrings.FA(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) bomName).HXa = (NumericPropertyDefinition) consumptionType;
            bomName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            bomName.d(1.0);
            ElementReferenceProperty bomGroupName = new ElementReferenceProperty("BOMGroupName", typeof (BillOfMaterialsGroup2))
            {
                DisplayName = ResourceStrings.ez(),
                Description = ResourceStrings.eZ(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) bomGroupName).HXa = (NumericPropertyDefinition) consumptionType;
            bomGroupName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            bomGroupName.d(3.0);
            // Quantity is an expression definition whose default is the text "1.0", not a numeric
            // value.
            ExpressionPropertyDefinition quantity = new ExpressionPropertyDefinition("Quantity")
            {
                DisplayName = ResourceStrings.Fn(),
                Description = ResourceStrings.FN(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = "1.0"
            };
            ((PropertyDefinition) quantity).HXa = (NumericPropertyDefinition) consumptionType;
            // Among the top-level properties, quantity is the only one that uses NotEqual, paired
            // with d(2.0). Every other property here that sets a condition uses Equal, and the
            // column copy repeats this difference.
            quantity.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((PropertyDefinition) quantity).d(2.0);
            // LotID, RecordMaterialCost and OnConsumedProcess carry no HXa link to another
            // property, unlike the material, site and BOM settings.
            ExpressionPropertyDefinition lotId = new ExpressionPropertyDefinition("LotID")
            {
                DisplayName = ResourceStrings.Ff(),
                Description = ResourceStrings.FF(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // RecordMaterialCost is an enum over BooleanType with default text "True". It differs
            // from the later BooleanPropertyDefinition flags, though both kinds take their
            // defaults as strings.
            EnumPropertyDefinition recordMaterialCost = new EnumPropertyDefinition("RecordMaterialCost", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.Fo(),
                Description = ResourceStrings.FO(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = "True"
            };
            // The on-consumed process reference accepts ProcessElement only, is optional, and sets
            // AllowProcessReturnValues to false.
            ElementReferenceProperty onConsumedProcess = new ElementReferenceProperty("OnConsumedProcess", typeof (ProcessElement))
            {
                DisplayName = ResourceStrings.Fk(),
                Description = ResourceStrings.FK(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = string.Empty,
                RequiredValue = false,
                AllowProcessReturnValues = false
            };
            // Materials is a repeating property that receives this step as its owner. Its
            // ChildDefinitions gather two property groups and one column per material setting.
            // Each row can therefore hold its own consumption type, material, site, BOM, quantity,
            // lot, cost flag, process and skip condition.
            RepeatingPropertyDefinition materials = new RepeatingPropertyDefinition("Materials", this)
            {
                DisplayName = ResourceStrings.Fh(),
                Description = ResourceStrings.FH(),
                CategoryName = ResourceStrings.cs(),
                RequiredValue = false
            };
            // The main group uses the cs resource string for both name and description and starts
            // expanded. Properties whose CategoryName is cs share that same string.
            PropertyGroup mainGroup = new PropertyGroup();
            mainGroup.Name = ResourceStrings.cs();
            mainGroup.Description = ResourceStrings.cs();
            mainGroup.InitiallyExpanded = true;
            // The advanced group uses the cP string and starts collapsed. It matches the
            // CategoryName of properties such as the cost flag, process and skip-condition
            // columns.
            PropertyGroup advancedGroup = new PropertyGroup();
            advancedGroup.Name = ResourceStrings.cP();
            advancedGroup.Description = ResourceStrings.cP();
            advancedGroup.InitiallyExpanded = false;
            // The two groups go in through A, and both are added before any column definition. The
            // columns go in later through Add.
            materials.ChildDefinitions.A(mainGroup);
            materials.ChildDefinitions.A(advancedGroup);
            // Each column definition repeats its top-level counterpart, with a "Materials" prefix
            // on the name and the same resource strings and defaults. Its HXa links point at other
            // column definitions, so the columns form their own chain, apart from the top-level
            // one.
            EnumPropertyDefinition columnConsumptionType = new EnumPropertyDefinition("MaterialsConsumptionType", typeof(BOMActionRules))
            {
                DisplayName = ResourceStrings.Fc(),
                Description = ResourceStrings.FC(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = BOMActionRules.Material.ToString()
            };
            // The same four-entry flag array as the top-level consumption type, so both
            // consumption-type properties receive matching flags.
            columnConsumptionType.A(new bool[] { true, true, false, true });
            // The column material name mirrors the top-level one: linked to the column consumption
            // type with Equal and HXB set to "Material".
            ElementReferenceProperty columnMaterialName = new ElementReferenceProperty("MaterialsMaterialName", typeof (InventoryElement3))
            {
                DisplayName = ResourceStrings.Fg(),
                Description = ResourceStrings.FG(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) columnMaterialName).HXa = (NumericPropertyDefinition) columnConsumptionType;
            columnMaterialName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            columnMaterialName.HXB = BOMActionRules.Material.ToString();
            EnumPropertyDefinition columnInventorySiteType = new EnumPropertyDefinition("MaterialsInventorySiteType", typeof(InventorySiteType))
            {
                DisplayName = ResourceStrings.Fe(),
                Description = ResourceStrings.FE(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = InventorySiteType.Node.ToString()
            };
            ((PropertyDefinition) columnInventorySiteType).HXa = (NumericPropertyDefinition) columnConsumptionType;
            columnInventorySiteType.SwitchNumericCondition = SwitchNumericConditions.Equal;
            columnInventorySiteType.HXB = BOMActionRules.Material.ToString();
            // As at the top level, the column site object name is linked to the column site type,
            // not directly to the column consumption type, and receives 3.0 through d.
            ObjectReferenceProperty columnSiteObjectName = new ObjectReferenceProperty("MaterialsSiteObjectName")
            {
                DisplayName = ResourceStrings.Fp(),
                Description = ResourceStrings.FP(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) columnSiteObjectName).HXa = (NumericPropertyDefinition) columnInventorySiteType;
            columnSiteObjectName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            columnSiteObjectName.d(3.0);
            ElementReferenceProperty columnBomName = new ElementReferenceProperty("MaterialsBOMName", typeof (BillOfMaterialsElement))
            {
                DisplayName = ResourceStrings.Fa(),
                Description = ResourceStrings.FA(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) columnBomName).HXa = (NumericPropertyDefinition) columnConsumptionType;
            columnBomName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            columnBomName.d(1.0);
            ElementReferenceProperty columnBomGroupName = new ElementReferenceProperty("MaterialsBOMGroupName", typeof (BillOfMaterialsGroup2))
            {
                DisplayName = ResourceStrings.ez(),
                Description = ResourceStrings.eZ(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) columnBomGroupName).HXa = (NumericPropertyDefinition) columnConsumptionType;
            columnBomGroupName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            columnBomGroupName.d(3.0);
            ExpressionPropertyDefinition columnQuantity = new ExpressionPropertyDefinition("MaterialsQuantity")
            {
                DisplayName = ResourceStrings.Fn(),
                Description = ResourceStrings.FN(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = "1.0"
            };
            ((PropertyDefinition) columnQuantity).HXa = (NumericPropertyDefinition) columnConsumptionType;
            columnQuantity.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ((PropertyDefinition) columnQuantity).d(2.0);
            // Column lot ID, cost flag and process again have no HXa link.
            ExpressionPropertyDefinition columnLotId = new ExpressionPropertyDefinition("MaterialsLotID")
            {
                DisplayName = ResourceStrings.Ff(),
                Description = ResourceStrings.FF(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The cost flag and process columns keep their top-level display names. Their
            // descriptions come from Fi and FI rather than FO and FK.
            EnumPropertyDefinition columnRecordMaterialCost = new EnumPropertyDefinition("MaterialsRecordMaterialCost", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.Fo(),
                Description = ResourceStrings.Fi(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = "True"
            };
            ElementReferenceProperty columnOnConsumedProcess = new ElementReferenceProperty("MaterialsOnConsumedProcess", typeof (ProcessElement))
            {
                DisplayName = ResourceStrings.Fk(),
                Description = ResourceStrings.FI(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = string.Empty,
                RequiredValue = false,
                AllowProcessReturnValues = false
            };
            // The skip condition is an optional expression that exists only as a column. No
            // top-level property has the same role.
            ExpressionPropertyDefinition columnSkipConsumptionCondition = new ExpressionPropertyDefinition("MaterialsSkipConsumptionCondition")
            {
                DisplayName = ResourceStrings.Fq(),
                Description = ResourceStrings.FQ(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Columns are added in the same order as the matching top-level properties, with the
            // skip condition last.
            materials.ChildDefinitions.Add((PropertyDefinition) columnConsumptionType);
            materials.ChildDefinitions.Add((PropertyDefinition) columnMaterialName);
            materials.ChildDefinitions.Add((PropertyDefinition) columnInventorySiteType);
            materials.ChildDefinitions.Add((PropertyDefinition) columnSiteObjectName);
            materials.ChildDefinitions.Add((PropertyDefinition) columnBomName);
            materials.ChildDefinitions.Add((PropertyDefinition) columnBomGroupName);
            materials.ChildDefinitions.Add((PropertyDefinition) columnQuantity);
            materials.ChildDefinitions.Add((PropertyDefinition) columnLotId);
            materials.ChildDefinitions.Add((PropertyDefinition) columnRecordMaterialCost);
            materials.ChildDefinitions.Add((PropertyDefinition) columnOnConsumedProcess);
            materials.ChildDefinitions.Add((PropertyDefinition) columnSkipConsumptionCondition);
            // The variable is requireAll, but the string given to the constructor,
            // "MustSimultaneouslyConsume", is the property's name. Renaming the variable leaves
            // the property unchanged.
            BooleanPropertyDefinition requireAll = new BooleanPropertyDefinition("MustSimultaneouslyConsume")
            {
                DisplayName = ResourceStrings.Fj(),
                Description = ResourceStrings.FJ(),
                CategoryName = ResourceStrings.cs(),
                DefaultString = "False"
            };
            // ImmediatelyTryConsume defaults to "True", while MustSimultaneouslyConsume defaults
            // to "False". Both are plain Boolean definitions, not BooleanType enums.
            BooleanPropertyDefinition immediatelyTryConsume = new BooleanPropertyDefinition("ImmediatelyTryConsume")
            {
                DisplayName = ResourceStrings.Fd(),
                Description = ResourceStrings.FD(),
                CategoryName = ResourceStrings.cP(),
                DefaultString = "True"
            };
            // ConsumeOperationMaterials uses the cp category string, which is neither cs nor cP.
            // After construction it is passed true through d.
            EnumPropertyDefinition consumeOperationMaterials = new EnumPropertyDefinition("ConsumeOperationMaterials", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.Fb(),
                Description = ResourceStrings.FB(),
                CategoryName = ResourceStrings.cp(),
                DefaultString = "False"
            };
            ((PropertyDefinition) consumeOperationMaterials).d(true);
            // Top-level definitions reach the step only through these Add calls, in this order.
            // The column definitions are not added here; they are reachable only through
            // materials.
            this.Bw().Add((PropertyDefinition) ownerType);
            this.Bw().Add((PropertyDefinition) ownerObject);
            this.Bw().Add((PropertyDefinition) consumptionType);
            this.Bw().Add((PropertyDefinition) materialName);
            this.Bw().Add((PropertyDefinition) inventorySiteType);
            this.Bw().Add((PropertyDefinition) siteObjectName);
            this.Bw().Add((PropertyDefinition) bomName);
            this.Bw().Add((PropertyDefinition) bomGroupName);
            this.Bw().Add((PropertyDefinition) quantity);
            this.Bw().Add((PropertyDefinition) lotId);
            this.Bw().Add((PropertyDefinition) recordMaterialCost);
            this.Bw().Add((PropertyDefinition) onConsumedProcess);
            // Materials is added as a single entry, and its groups and columns come with it
            // through ChildDefinitions.
            this.Bw().Add((PropertyDefinition) materials);
            this.Bw().Add((PropertyDefinition) requireAll);
            this.Bw().Add((PropertyDefinition) immediatelyTryConsume);
            this.Bw().Add((PropertyDefinition) consumeOperationMaterials);
        }

        /// <summary>
        /// Each call builds a new ConsumeMaterials named by the caller. Every instance made from
        /// this definition receives the HXo held by it.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ConsumeMaterials(name, this.HXo);
        }
    }

    #endregion
}
