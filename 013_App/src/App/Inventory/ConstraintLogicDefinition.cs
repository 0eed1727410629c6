/*
 * Describes the constraint logic element: a repeating Constraints table whose rows carry material,
 * resource, condition, logging and advanced settings, plus two top-level owner properties. Most
 * row properties are tied to a controlling enum through HXa and a SwitchNumericCondition. This
 * builds chains such as ConstraintType to MaterialConsumptionType to MaterialName, so whether a
 * field applies follows from choices made earlier in the same row. CreateElement reaches this
 * constructor's result through GetCachedDefinition, and CreateInstance turns it into
 * ConstraintElement objects that run as ConstraintLogicRunSpace2.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using App.Definitions;

namespace App.Inventory;

internal class ConstraintLogicDefinition : ElementDefinitionBase
{
    public ConstraintLogicDefinition(ModelContext model)
        : base("ConstraintLogic", model)
    {
        this.n(ResourceStrings.iP());
        // Each row of this repeating definition holds one constraint's settings. The child
        // definitions added further down become the columns of a row.
        RepeatingPropertyDefinition constraints = new RepeatingPropertyDefinition("Constraints", this);
        constraints.DisplayName = ResourceStrings.ea();
        constraints.Description = ResourceStrings.eA();
        constraints.CategoryName = ResourceStrings.cs();
        constraints.RequiredValue = false;
        // Three display groups. A property joins one by using the group's Name as its
        // CategoryName. Each group's Name and Description share one resource string, and only the
        // main group starts expanded.
        PropertyGroup mainGroup = new PropertyGroup();
        mainGroup.Name = ResourceStrings.cU();
        mainGroup.Description = ResourceStrings.cU();
        mainGroup.InitiallyExpanded = true;
        PropertyGroup loggingGroup = new PropertyGroup();
        loggingGroup.Name = ResourceStrings.cu();
        loggingGroup.Description = ResourceStrings.cu();
        loggingGroup.InitiallyExpanded = false;
        PropertyGroup advancedGroup = new PropertyGroup();
        advancedGroup.Name = ResourceStrings.cP();
        advancedGroup.Description = ResourceStrings.cP();
        advancedGroup.InitiallyExpanded = false;
        // The groups are registered through A, separately from the Add calls that supply the row's
        // real properties later.
        constraints.ChildDefinitions.A(mainGroup);
        constraints.ChildDefinitions.A(loggingGroup);
        constraints.ChildDefinitions.A(advancedGroup);
        // ConstraintType is the root switch: MaterialConsumptionType, ResourceType and several
        // expressions below are linked to it directly. Its DefaultString holds the enum member
        // name, not a number.
        var constraintType = new EnumPropertyDefinition("ConstraintType", typeof(ConstraintType))
        {
            DisplayName = ResourceStrings.ec(),
            Description = ResourceStrings.eC(),
            CategoryName = mainGroup.Name,
            DefaultString = ConstraintType.MaterialAvailability.ToString()
        };
        var materialConsumptionType = new EnumPropertyDefinition("MaterialConsumptionType", typeof(BOMActionRules))
        {
            DisplayName = ResourceStrings.ei(),
            Description = ResourceStrings.eI(),
            CategoryName = mainGroup.Name,
            DefaultString = BOMActionRules.Material.ToString()
        };
        materialConsumptionType.A(new bool[4] { true, true, false, true });
        ((PropertyDefinition)materialConsumptionType).HXa = (NumericPropertyDefinition)constraintType;
        // MaterialConsumptionType is linked to ConstraintType with an Equal condition.
        // MaterialName, InventorySiteType, BOMName, BOMGroupName, MaterialQuantity and
        // MaterialLotID are all linked to it in turn, so they sit two levels below the constraint
        // kind.
        materialConsumptionType.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)materialConsumptionType).d(0.0);
        // Accepts only InventoryElement3 elements and may stay blank, since RequiredValue is
        // false.
        var materialName = new ElementReferenceProperty("MaterialName", typeof(InventoryElement3))
        {
            DisplayName = ResourceStrings.ek(),
            Description = ResourceStrings.eK(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)materialName).HXa = (NumericPropertyDefinition)materialConsumptionType;
        materialName.SwitchNumericCondition = SwitchNumericConditions.Equal;
        // Switched on by name instead of numeric value, shown only for Material.
        materialName.HXB = BOMActionRules.Material.ToString();
        // Like MaterialName, this is linked to MaterialConsumptionType by the Material member name
        // in HXB. That name is set on the line after the Equal condition.
        var inventorySiteType = new EnumPropertyDefinition("InventorySiteType", typeof(InventorySiteType))
        {
            DisplayName = ResourceStrings.ee(),
            Description = ResourceStrings.eE(),
            CategoryName = mainGroup.Name,
            DefaultString = InventorySiteType.Object.ToString()
        };
        ((PropertyDefinition)inventorySiteType).HXa = (NumericPropertyDefinition)materialConsumptionType;
        inventorySiteType.SwitchNumericCondition = SwitchNumericConditions.Equal;
        inventorySiteType.HXB = BOMActionRules.Material.ToString();
        // InventorySiteObjectName is linked to InventorySiteType, which makes it three links below
        // ConstraintType. A change to either ancestor can therefore affect it.
        var inventorySiteObjectName = new ObjectReferenceProperty("InventorySiteObjectName")
        {
            DisplayName = ResourceStrings.ed(),
            Description = ResourceStrings.eD(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)inventorySiteObjectName).HXa = (NumericPropertyDefinition)inventorySiteType;
        inventorySiteObjectName.SwitchNumericCondition = SwitchNumericConditions.Equal;
        inventorySiteObjectName.d(3.0);
        // BOMName and BOMGroupName are both linked to MaterialConsumptionType with Equal. They
        // differ in the element type they accept and in the number passed to d (1.0 here, 3.0 for
        // the group).
        var bomName = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement))
        {
            DisplayName = ResourceStrings.Ey(),
            Description = ResourceStrings.EY(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)bomName).HXa = (NumericPropertyDefinition)materialConsumptionType;
        bomName.SwitchNumericCondition = SwitchNumericConditions.Equal;
        bomName.d(1.0);
        var bomGroupName = new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroup2))
        {
            DisplayName = ResourceStrings.Ex(),
            Description = ResourceStrings.EX(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)bomGroupName).HXa = (NumericPropertyDefinition)materialConsumptionType;
        bomGroupName.SwitchNumericCondition = SwitchNumericConditions.Equal;
        bomGroupName.d(3.0);
        // MaterialQuantity and MaterialLotID use NotEqual, the reverse of the BOM fields'
        // condition. The quantity default is the expression text "1.0", not a numeric value.
        var materialQuantity = new ExpressionPropertyDefinition("MaterialQuantity")
        {
            DisplayName = ResourceStrings.el(),
            Description = ResourceStrings.eL(),
            CategoryName = mainGroup.Name,
            DefaultString = "1.0"
        };
        ((PropertyDefinition)materialQuantity).HXa = (NumericPropertyDefinition)materialConsumptionType;
        materialQuantity.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
        ((PropertyDefinition)materialQuantity).d(2.0);
        var materialLotId = new ExpressionPropertyDefinition("MaterialLotID")
        {
            DisplayName = ResourceStrings.ej(),
            Description = ResourceStrings.eJ(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)materialLotId).HXa = (NumericPropertyDefinition)materialConsumptionType;
        materialLotId.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
        ((PropertyDefinition)materialLotId).d(2.0);
        // ResourceType starts a second branch directly under ConstraintType, parallel to the
        // material branch. ResourceName, ResourceListName and ResourceSelectionGoal are linked to
        // it.
        var resourceType = new EnumPropertyDefinition("ResourceType", typeof(ObjectSeizeType))
        {
            DisplayName = ResourceStrings.ew(),
            Description = ResourceStrings.eW(),
            CategoryName = mainGroup.Name,
            DefaultString = ObjectSeizeType.Specific.ToString()
        };
        ((PropertyDefinition)resourceType).HXa = (NumericPropertyDefinition)constraintType;
        resourceType.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)resourceType).d(1.0);
        // ResourceName gets an HXa link but no SwitchNumericCondition here. It keeps whatever
        // condition the definition type starts with.
        var resourceName = new ObjectReferenceProperty("ResourceName")
        {
            DisplayName = ResourceStrings.es(),
            Description = ResourceStrings.eS(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty
        };
        ((PropertyDefinition)resourceName).HXa = (NumericPropertyDefinition)resourceType;
        resourceName.d(0.0);
        resourceName.RequiredValue = false;
        // Only the single-object reference sets FilterToResources. ResourceListName below does
        // not.
        resourceName.FilterToResources = true;
        // The list form of the resource choice, of ListType.Object. Like ResourceName, it has no
        // condition assigned here.
        var resourceListName = new ListProperty("ResourceListName", ListType.Object)
        {
            DisplayName = ResourceStrings.er(),
            Description = ResourceStrings.eR(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty
        };
        ((PropertyDefinition)resourceListName).HXa = (NumericPropertyDefinition)resourceType;
        resourceListName.d(1.0);
        resourceListName.RequiredValue = false;
        // Defaults to PreferredOrder. It is linked to ResourceType with NotEqual, unlike its two
        // sibling resource fields.
        var resourceSelectionGoal = new EnumPropertyDefinition("ResourceSelectionGoal", typeof(SeizeSelectionGoal))
        {
            DisplayName = ResourceStrings.eu(),
            Description = ResourceStrings.eU(),
            CategoryName = mainGroup.Name,
            DefaultString = SeizeSelectionGoal.PreferredOrder.ToString()
        };
        ((PropertyDefinition)resourceSelectionGoal).HXa = (NumericPropertyDefinition)resourceType;
        resourceSelectionGoal.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
        ((PropertyDefinition)resourceSelectionGoal).d(2.0);
        // Nested under the selection goal through ParentProperty instead of a CategoryName. Its
        // default expression text is "Candidate.Object.Capacity.Remaining".
        var resourceSelectionValueExpression = new ExpressionPropertyDefinition("ResourceSelectionValueExpression")
        {
            DisplayName = ResourceStrings.ev(),
            Description = ResourceStrings.eV(),
            ParentProperty = resourceSelectionGoal,
            DefaultString = "Candidate.Object.Capacity.Remaining",
            SupportForeignStates = true,
            RequiredValue = false
        };
        resourceSelectionValueExpression.e(false);
        ((PropertyDefinition)resourceSelectionValueExpression).HXa = (NumericPropertyDefinition)resourceSelectionGoal;
        resourceSelectionValueExpression.SwitchNumericCondition = SwitchNumericConditions.Equal;
        // HXB here holds two enum member names joined by a comma, LargestValue and SmallestValue,
        // where the other HXB values hold a single name.
        resourceSelectionValueExpression.HXB = SeizeSelectionGoal.LargestValue.ToString() + "," + SeizeSelectionGoal.SmallestValue.ToString();
        // NumberOfResources and UnitsPerResource both default to the expression text "1" and are
        // linked to ConstraintType with Equal. Only UnitsPerResource sets SupportForeignStates.
        var numberOfResources = new ExpressionPropertyDefinition("NumberOfResources")
        {
            DisplayName = ResourceStrings.en(),
            Description = ResourceStrings.eN(),
            CategoryName = mainGroup.Name,
            DefaultString = "1"
        };
        ((PropertyDefinition)numberOfResources).HXa = (NumericPropertyDefinition)constraintType;
        numberOfResources.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)numberOfResources).d(1.0);
        var unitsPerResource = new ExpressionPropertyDefinition("UnitsPerResource")
        {
            DisplayName = ResourceStrings.ey(),
            Description = ResourceStrings.eY(),
            CategoryName = mainGroup.Name,
            DefaultString = "1",
            SupportForeignStates = true
        };
        ((PropertyDefinition)unitsPerResource).HXa = (NumericPropertyDefinition)constraintType;
        unitsPerResource.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)unitsPerResource).d(1.0);
        // ResourceSelectionCondition is optional, sets SupportForeignStates, and is linked to
        // ConstraintType with the same number, 1.0, as the other resource expressions.
        var resourceSelectionCondition = new ExpressionPropertyDefinition("ResourceSelectionCondition")
        {
            DisplayName = ResourceStrings.et(),
            Description = ResourceStrings.eT(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            SupportForeignStates = true,
            RequiredValue = false
        };
        resourceSelectionCondition.e(false);
        ((PropertyDefinition)resourceSelectionCondition).HXa = (NumericPropertyDefinition)constraintType;
        resourceSelectionCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)resourceSelectionCondition).d(1.0);
        // ConditionExpression and MonitoringEventName are both linked to ConstraintType with 2.0
        // passed to d. This is a different number from the resource fields' 1.0.
        var conditionExpression = new ExpressionPropertyDefinition("ConditionExpression")
        {
            DisplayName = ResourceStrings.Ez(),
            Description = ResourceStrings.EZ(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        conditionExpression.e(false);
        ((PropertyDefinition)conditionExpression).HXa = (NumericPropertyDefinition)constraintType;
        conditionExpression.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)conditionExpression).d(2.0);
        // The switch link and condition are set inside the object initializer here, rather than as
        // separate statements after it as the other properties do.
        var monitoringEventName = new ElementEventDefinition("MonitoringEventName")
        {
            DisplayName = ResourceStrings.em(),
            Description = ResourceStrings.eM(),
            CategoryName = mainGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false,
            HXa = (NumericPropertyDefinition)constraintType,
            SwitchNumericCondition = SwitchNumericConditions.Equal
        };
        monitoringEventName.d(2.0);
        // The three logging expressions are optional and get no HXa link. Of all the settings they
        // alone go in the logging group.
        var loggingConstraintType = new ExpressionPropertyDefinition("LoggingConstraintType")
        {
            DisplayName = ResourceStrings.eh(),
            Description = ResourceStrings.eH(),
            CategoryName = loggingGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        loggingConstraintType.e(false);
        var loggingConstraintItem = new ExpressionPropertyDefinition("LoggingConstraintItem")
        {
            DisplayName = ResourceStrings.eg(),
            Description = ResourceStrings.eG(),
            CategoryName = loggingGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        loggingConstraintItem.e(false);
        var loggingConstraintDescription = new ExpressionPropertyDefinition("LoggingConstraintDescription")
        {
            DisplayName = ResourceStrings.ef(),
            Description = ResourceStrings.eF(),
            CategoryName = loggingGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        loggingConstraintDescription.e(false);
        // ConstraintScope defaults to Atomic. RequestedItemCondition below is linked to it with
        // Equal.
        var constraintScope = new EnumPropertyDefinition("ConstraintScope", typeof(ConstraintScope))
        {
            DisplayName = ResourceStrings.eb(),
            Description = ResourceStrings.eB(),
            CategoryName = advancedGroup.Name,
            DefaultString = ConstraintScope.Atomic.ToString()
        };
        var requestedItemCondition = new ExpressionPropertyDefinition("RequestedItemCondition")
        {
            DisplayName = ResourceStrings.eq(),
            Description = ResourceStrings.eQ(),
            CategoryName = advancedGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false,
            SupportForeignStates = true
        };
        requestedItemCondition.e(false);
        ((PropertyDefinition)requestedItemCondition).HXa = (NumericPropertyDefinition)constraintScope;
        requestedItemCondition.SwitchNumericCondition = SwitchNumericConditions.Equal;
        ((PropertyDefinition)requestedItemCondition).d(1.0);
        // SkipConstraintCondition has no HXa link and, unlike its advanced-group siblings, no call
        // to e.
        var skipConstraintCondition = new ExpressionPropertyDefinition("SkipConstraintCondition")
        {
            DisplayName = ResourceStrings.ex(),
            Description = ResourceStrings.eX(),
            CategoryName = advancedGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        // Add order sets the order of the row's child definitions. It differs from declaration
        // order only in that the groups are registered earlier through A.
        constraints.ChildDefinitions.Add((PropertyDefinition)constraintType);
        constraints.ChildDefinitions.Add((PropertyDefinition)materialConsumptionType);
        constraints.ChildDefinitions.Add((PropertyDefinition)materialName);
        constraints.ChildDefinitions.Add((PropertyDefinition)inventorySiteType);
        constraints.ChildDefinitions.Add((PropertyDefinition)inventorySiteObjectName);
        constraints.ChildDefinitions.Add((PropertyDefinition)bomName);
        constraints.ChildDefinitions.Add((PropertyDefinition)bomGroupName);
        constraints.ChildDefinitions.Add((PropertyDefinition)materialQuantity);
        constraints.ChildDefinitions.Add((PropertyDefinition)materialLotId);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceType);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceName);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceListName);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceSelectionGoal);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceSelectionValueExpression);
        constraints.ChildDefinitions.Add((PropertyDefinition)numberOfResources);
        constraints.ChildDefinitions.Add((PropertyDefinition)unitsPerResource);
        constraints.ChildDefinitions.Add((PropertyDefinition)resourceSelectionCondition);
        constraints.ChildDefinitions.Add((PropertyDefinition)conditionExpression);
        constraints.ChildDefinitions.Add((PropertyDefinition)monitoringEventName);
        constraints.ChildDefinitions.Add((PropertyDefinition)loggingConstraintType);
        constraints.ChildDefinitions.Add((PropertyDefinition)loggingConstraintItem);
        constraints.ChildDefinitions.Add((PropertyDefinition)loggingConstraintDescription);
        constraints.ChildDefinitions.Add((PropertyDefinition)constraintScope);
        constraints.ChildDefinitions.Add((PropertyDefinition)requestedItemCondition);
        constraints.ChildDefinitions.Add((PropertyDefinition)skipConstraintCondition);
        // OwnerType and OwnerObject are top-level, outside the table. They are placed in the
        // category named by cP, the same string used for advancedGroup.Name.
        var ownerType = new EnumPropertyDefinition("OwnerType", typeof(OwnerType))
        {
            DisplayName = ResourceStrings.ep(),
            Description = ResourceStrings.eP(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = OwnerType.AssociatedObject.ToString()
        };
        // Optional object reference, linked to OwnerType with 2.0 passed to d.
        var ownerObject = new ObjectReferenceProperty("OwnerObject")
        {
            DisplayName = ResourceStrings.eo(),
            Description = ResourceStrings.eO(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ((PropertyDefinition)ownerObject).HXa = (NumericPropertyDefinition)ownerType;
        ownerObject.d(2.0);
        // Top-level entries are added in the order constraints, owner type, owner object. This is
        // the same sequence of kinds (repeating, enum, object reference) that
        // ConstraintElement.BindPropertyInstanceReferences casts to.
        Bw().Add((PropertyDefinition)constraints);
        Bw().Add((PropertyDefinition)ownerType);
        Bw().Add((PropertyDefinition)ownerObject);
    }

    /// <summary>
    /// Looks up a definition for this type and model through GetCachedDefinition, then casts the
    /// created instance. The cast holds because CreateInstance below always returns a
    /// ConstraintElement.
    /// </summary>
    public static ConstraintElement CreateElement(string name, ModelContext model)
    {
        return (ConstraintElement)GetCachedDefinition(typeof(ConstraintLogicDefinition), model).CreateInstance(name);
    }

    public override Type ElementType => typeof(ConstraintElement);

    /// <summary>
    /// Must agree with ConstraintElement.CreateElementRunSpace, which constructs
    /// ConstraintLogicRunSpace2.
    /// </summary>
    public override Type RunSpaceType => typeof(ConstraintLogicRunSpace2);

    public override ObjectInstance CreateInstance(string name)
    {
        // Every instance created here has ElementScope.Private.
        return new ConstraintElement(this, name, ElementScope.Private);
    }
}
