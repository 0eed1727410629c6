/*
 * Defines the editor-side schema for a deprecated element named "Operation". It builds a set of
 * property definitions and registers them through Bw(): quantity, maximum makespan, a repeating
 * activities list and a repeating activity-resources group whose child properties are switched on
 * and off by sibling enum properties. The definition creates SeizeElement instances, whose run
 * space type is StatisticsContainerRunSpace. GetPropertyForLoad maps several retired property
 * names onto their current child properties when infoType.L() is below set thresholds. The static
 * element functions return makespan estimates for a TravelingEntity.
 */
namespace App.Inventory;

using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using AddInContexts;
using AgentStatistics;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using ValueProviders;
using App.Definitions;

/// <summary>
/// The Deprecated attribute marks the whole definition. Its functions use
/// DeprecatedElementFunction, except EstimatedMakespanFor, which uses ElementFunction.
/// </summary>
[Deprecated]
internal class SeizeDefinition : ElementDefinitionBase
{
    public SeizeDefinition(ModelContext categoriesContainer)
        : base("Operation", categoriesContainer)
    {
        this.n(ResourceStrings.iU());

        // Defaults to 1 and is placed in the cs() category, like the activities and
        // activity-resources groups.
        ExpressionPropertyDefinition quantity = new ExpressionPropertyDefinition("Quantity");
        quantity.DisplayName = ResourceStrings.zd();
        quantity.Description = ResourceStrings.zD();
        quantity.CategoryName = ResourceStrings.cs();
        quantity.DefaultString = "1";

        // Defaults to the string "Infinity" and carries the Time unit type, so a value entered
        // here is treated as a time.
        ExpressionPropertyDefinition maximumMakespan = new ExpressionPropertyDefinition("MaximumMakespan");
        maximumMakespan.Description = ResourceStrings.ZU();
        maximumMakespan.DisplayName = ResourceStrings.Zu();
        maximumMakespan.CategoryName = ResourceStrings.cP();
        maximumMakespan.DefaultString = "Infinity";
        maximumMakespan.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);

        // Not required, so an element with no activity rows is valid at definition level. Each row
        // holds one optional reference to an ActivityElement.
        RepeatingPropertyDefinition activities = new RepeatingPropertyDefinition("Activities", this);
        activities.DisplayName = ResourceStrings.ZO();
        activities.Description = ResourceStrings.Zn();
        activities.CategoryName = ResourceStrings.cs();
        activities.RequiredValue = false;

        ElementReferenceProperty activityName = new ElementReferenceProperty("ActivityName", typeof(ActivityElement));
        activityName.Description = ResourceStrings.Zp();
        activityName.DisplayName = ResourceStrings.ZQ();
        activityName.CategoryName = ResourceStrings.cs();
        activityName.DefaultString = string.Empty;
        activityName.RequiredValue = false;
        activities.ChildDefinitions.Add(activityName);


        // Holds the per-resource settings. Its children are split between the two groups created
        // below, and each child picks its group through CategoryName.
        RepeatingPropertyDefinition activityResources = new RepeatingPropertyDefinition("ActivityResources", this);
        activityResources.Description = ResourceStrings.Zr();
        activityResources.DisplayName = ResourceStrings.ZS();

        //  We only want the two categories
        PropertyGroup category1 = new PropertyGroup(); category1.Name = ResourceStrings.cs(); category1.InitiallyExpanded = true;
        // Starts collapsed, unlike category1. It collects numberOfObjects, unitsPerObject,
        // selectionCondition and the two process references.
        PropertyGroup category2 = new PropertyGroup(); category2.Name = ResourceStrings.cP(); category2.InitiallyExpanded = false;

        activityResources.CategoryName = ResourceStrings.cs();
        activityResources.RequiredValue = false;
        activityResources.ChildDefinitions.A(category1);
        activityResources.ChildDefinitions.A(category2);

        // The driver for several siblings below: objectName, objectListName, numberOfObjects and
        // selectionGoal all set HXa to this property. Its default is Specific.
        EnumPropertyDefinition objectType = new EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.ObjectSeizeType));
        objectType.DefaultString = ObjectSeizeType.Specific.ToString();
        objectType.Description = ResourceStrings.ZZ();
        objectType.DisplayName = ResourceStrings.Zz();
        objectType.CategoryName = category1.Name;


        ObjectReferenceProperty objectName = new ObjectReferenceProperty("ObjectName");
        objectName.Description = ResourceStrings.ZY();
        objectName.DisplayName = ResourceStrings.Zy();
        objectName.DefaultString = string.Empty;
        // Linked to objectType with d(0.0) and no explicit SwitchNumericCondition. objectListName
        // uses d(1d) the same way, while numberOfObjects and selectionGoal use d(2d) with
        // NotEqual.
        objectName.HXa = objectType;
        objectName.d(0.0);
        objectName.RequiredValue = false;
        objectName.CategoryName = category1.Name;

        ListProperty objectListName = new ListProperty("ObjectListName", ListType.Object);
        objectListName.Description = ResourceStrings.ZX();
        objectListName.DisplayName = ResourceStrings.Zx();
        objectListName.DefaultString = string.Empty;
        objectListName.CategoryName = category1.Name;
        objectListName.HXa = objectType;
        objectListName.d(1d);
        objectListName.RequiredValue = false;

        // The default of 1 is a text expression like the other numeric defaults here, not a typed
        // number.
        ExpressionPropertyDefinition numberOfObjects = new ExpressionPropertyDefinition("NumberOfObjects");
        numberOfObjects.DisplayName = ResourceStrings.Zw();
        numberOfObjects.Description = ResourceStrings.ZW();
        numberOfObjects.DefaultString = "1";
        numberOfObjects.CategoryName = category2.Name;
        numberOfObjects.HXa = objectType;
        numberOfObjects.d(2d);
        numberOfObjects.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

        ExpressionPropertyDefinition unitsPerObject = new ExpressionPropertyDefinition("UnitsPerObject");
        unitsPerObject.DisplayName = ResourceStrings.zj();
        unitsPerObject.Description = ResourceStrings.zJ();
        unitsPerObject.DefaultString = "1";
        unitsPerObject.CategoryName = category2.Name;

        //  Fields for the Selection info
        EnumPropertyDefinition selectionGoal = new EnumPropertyDefinition("SelectionGoal", typeof(Dorvetec.DorvetecEnums.SeizeSelectionGoal));
        selectionGoal.DisplayName = ResourceStrings.zi();
        selectionGoal.Description = ResourceStrings.zI();
        selectionGoal.DefaultString = (SeizeSelectionGoal.LargestRemainingCapacity).ToString();
        selectionGoal.CategoryName = category1.Name;
        selectionGoal.HXa = objectType;
        selectionGoal.d(2d);
        selectionGoal.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

        //  Only if selection goal is min/max value
        ExpressionPropertyDefinition selectionExpression = new ExpressionPropertyDefinition("SelectionExpression");
        selectionExpression.Description = ResourceStrings.zH();
        selectionExpression.DisplayName = ResourceStrings.zh();
        selectionExpression.DefaultString = "Candidate.Object.Capacity.Remaining";
        selectionExpression.ParentProperty = selectionGoal;
        selectionExpression.SupportForeignStates = true;
        selectionExpression.RequiredValue = false;
        selectionExpression.SetInfinityInList(false);
        selectionExpression.HXa = selectionGoal;
        // Concatenates the two enum names with a comma, giving the string
        // "SmallestValue,LargestValue". It is paired with Equal, where the objectType links above
        // use NotEqual.
        selectionExpression.HXB = string.Concat(Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestValue.ToString(), ",", Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestValue.ToString());
        selectionExpression.SwitchNumericCondition = SwitchNumericConditions.Equal;

        // Empty by default and not required. Like selectionExpression it sets SupportForeignStates
        // and disables infinity in the list.
        ExpressionPropertyDefinition selectionCondition = new ExpressionPropertyDefinition("SelectionCondition");
        selectionCondition.Description = ResourceStrings.zG();
        selectionCondition.DisplayName = ResourceStrings.zg();
        selectionCondition.DefaultString = string.Empty;
        selectionCondition.CategoryName = category2.Name;
        selectionCondition.SupportForeignStates = true;
        selectionCondition.RequiredValue = false;
        selectionCondition.SetInfinityInList(false);


        // Both process references refuse process input arguments and return values, and both
        // default to empty and are optional.
        ElementReferenceProperty onSeizedProcess = new ElementReferenceProperty("OnSeizedProcess", typeof(ProcessElement));
        onSeizedProcess.DisplayName = ResourceStrings.zb();
        onSeizedProcess.Description = ResourceStrings.zB();
        onSeizedProcess.DefaultString = string.Empty;
        onSeizedProcess.CategoryName = category2.Name;
        onSeizedProcess.RequiredValue = false;
        onSeizedProcess.AllowProcessInputArguments = false;
        onSeizedProcess.AllowProcessReturnValues = false;

        ElementReferenceProperty onReleasedProcess = new ElementReferenceProperty("OnReleasedProcess", typeof(ProcessElement));
        onReleasedProcess.DisplayName = ResourceStrings.za();
        onReleasedProcess.Description = ResourceStrings.zA();
        onReleasedProcess.DefaultString = string.Empty;
        onReleasedProcess.CategoryName = category2.Name;
        onReleasedProcess.RequiredValue = false;
        onReleasedProcess.AllowProcessInputArguments = false;
        onReleasedProcess.AllowProcessReturnValues = false;

        // Defaults to FirstRunningActivity. activityIndex below is attached to it with d(0.0) and
        // NotEqual, and defaults to the integer 1.
        EnumPropertyDefinition activityRange = new EnumPropertyDefinition("ActivityRange", typeof(Dorvetec.DorvetecEnums.ActivityRange));
        activityRange.DisplayName = ResourceStrings.ZR();
        activityRange.Description = ResourceStrings.Zq();
        activityRange.DefaultString = (Dorvetec.DorvetecEnums.ActivityRange.FirstRunningActivity).ToString();
        activityRange.CategoryName = category1.Name;

        NumericPropertyDefinition activityIndex = new NumericPropertyDefinition("ActivityIndex", NumericDataType.Integer);
        activityIndex.DisplayName = ResourceStrings.ZP();
        activityIndex.Description = ResourceStrings.Zo();
        activityIndex.DefaultString = "1";
        activityIndex.ParentProperty = activityRange;
        activityIndex.HXa = activityRange;
        activityIndex.d(0.0);
        activityIndex.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

        // Defaults to None. destinationNode is attached with d(1.0) and no explicit condition,
        // while movePriority is attached with d(0.0) and NotEqual.
        EnumPropertyDefinition requestMove = new EnumPropertyDefinition("RequestMove", typeof(Dorvetec.DorvetecEnums.SeizeRequestVisitType));
        requestMove.DisplayName = ResourceStrings.zf();
        requestMove.Description = ResourceStrings.zF();
        requestMove.DefaultString = (SeizeRequestVisitType.None).ToString();
        requestMove.CategoryName = category1.Name;

        ContainerElement destinationNode = new ContainerElement("DestinationNode");
        destinationNode.DisplayName = ResourceStrings.ZT();
        destinationNode.Description = ResourceStrings.Zs();
        destinationNode.DefaultString = string.Empty;
        destinationNode.ParentProperty = requestMove;

        destinationNode.HXa = requestMove;
        destinationNode.d(1.0);
        destinationNode.RequiredValue = false;

        //  The priority for moves we request.
        ExpressionPropertyDefinition movePriority = new ExpressionPropertyDefinition("MovePriority");
        movePriority.DisplayName = ResourceStrings.Zv();
        movePriority.Description = ResourceStrings.ZV();
        movePriority.DefaultString = string.Empty;
        movePriority.ParentProperty = requestMove;
        movePriority.HXa = requestMove;
        movePriority.d(0.0);
        movePriority.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
        movePriority.RequiredValue = false;


        // An enum over BooleanType whose default string is "True". perUseCostAccrualMethod is
        // attached to it with d(1.0) and Equal, and defaults to AtRelease.
        EnumPropertyDefinition recordResourceCost = new EnumPropertyDefinition("RecordResourceCost", typeof(Dorvetec.DorvetecEnums.BooleanType));
        recordResourceCost.DisplayName = ResourceStrings.ze();
        recordResourceCost.Description = ResourceStrings.zE();
        recordResourceCost.DefaultString = "True";
        recordResourceCost.CategoryName = ResourceStrings.cP();

        EnumPropertyDefinition perUseCostAccrualMethod = new EnumPropertyDefinition("PerUseCostAccrualMethod", typeof(Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod));
        perUseCostAccrualMethod.DisplayName = ResourceStrings.zc();
        perUseCostAccrualMethod.Description = ResourceStrings.zC();
        perUseCostAccrualMethod.DefaultString = (SeizePerUseCostAccrualMethod.AtRelease).ToString();
        perUseCostAccrualMethod.ParentProperty = recordResourceCost;
        perUseCostAccrualMethod.HXa = recordResourceCost;
        perUseCostAccrualMethod.d(1.0);
        perUseCostAccrualMethod.SwitchNumericCondition = SwitchNumericConditions.Equal;

        //  Add the regular properties.
        activityResources.ChildDefinitions.Add(objectType);

        activityResources.ChildDefinitions.Add(objectName);
        activityResources.ChildDefinitions.Add(objectListName);
        activityResources.ChildDefinitions.Add(numberOfObjects);
        activityResources.ChildDefinitions.Add(unitsPerObject);
        activityResources.ChildDefinitions.Add(selectionGoal);
        activityResources.ChildDefinitions.Add(selectionExpression);
        activityResources.ChildDefinitions.Add(selectionCondition);
        activityResources.ChildDefinitions.Add(onSeizedProcess);
        activityResources.ChildDefinitions.Add(onReleasedProcess);

        activityResources.ChildDefinitions.Add(activityRange);
        activityResources.ChildDefinitions.Add(activityIndex);
        activityResources.ChildDefinitions.Add(requestMove);
        activityResources.ChildDefinitions.Add(destinationNode);
        activityResources.ChildDefinitions.Add(movePriority);
        activityResources.ChildDefinitions.Add(recordResourceCost);
        activityResources.ChildDefinitions.Add(perUseCostAccrualMethod);

        // Quantity, MaximumMakespan, Activities and ActivityResources are added in this order.
        // SeizeElement casts consecutive propertyGroup slots in exactly this order, so reordering
        // here would break those casts.
        Bw().Add(quantity);
        Bw().Add(maximumMakespan);
        Bw().Add(activities);
        Bw().Add(activityResources);

    }

    /// <summary>
    /// Every instance is created with ElementScope.Private.
    /// </summary>
    public override ObjectInstance CreateInstance(string name) => new SeizeElement(this, name, ElementScope.Private);

    public static SeizeElement CreateSeize(string modelDefinedName, ModelContext categoriesContainer)
    {
        // Goes through GetCachedDefinition rather than a new SeizeDefinition. The cast holds
        // because CreateInstance above always returns a SeizeElement.
        return (SeizeElement)GetCachedDefinition(typeof(SeizeDefinition), categoriesContainer).CreateInstance(modelDefinedName);
    }

    public override System.Type ElementType
    {
        get
        {
            return typeof(SeizeElement);
        }
    }

    /// <summary>
    /// Matches SeizeElement.CreateElementRunSpace, which also builds a StatisticsContainerRunSpace.
    /// </summary>
    public override System.Type RunSpaceType
    {
        get
        {
            return typeof(StatisticsContainerRunSpace);
        }
    }

    /// <summary>
    /// Redirects retired names to children of ActivityResources. When infoType.L() is below 17,
    /// RequestVisit maps to RequestMove and VisitPriority to MovePriority. Below 20, NodeName maps
    /// to DestinationNode, and below 138, AccrueUsageCosts maps to RecordResourceCost. Anything
    /// else falls through to the base lookup.
    /// </summary>
    public override PropertyDefinition GetPropertyForLoad(
      string propertyName,
      LoadContext infoType)
    {
        // Example: at L() = 15 all four redirects can apply, while at L() = 100 only
        // AccrueUsageCosts is redirected.
        if (infoType.L() < 17)
        {
            if (NameComparer.a(propertyName, "RequestVisit"))
                return (Bw().A("ActivityResources", RuleOrigin.Cod) as RepeatingPropertyDefinition).ChildDefinitions.A("RequestMove", RuleOrigin.Cod);
            if (NameComparer.a(propertyName, "VisitPriority"))
                return (Bw().A("ActivityResources", RuleOrigin.Cod) as RepeatingPropertyDefinition).ChildDefinitions.A("MovePriority", RuleOrigin.Cod);
        }
        if (infoType.L() < 20 && NameComparer.a(propertyName, "NodeName"))
            return (Bw().A("ActivityResources", RuleOrigin.Cod) as RepeatingPropertyDefinition).ChildDefinitions.A("DestinationNode", RuleOrigin.Cod);
        if (infoType.L() < 138 && NameComparer.a(propertyName, "AccrueUsageCosts"))
            return (Bw().A("ActivityResources", RuleOrigin.Cod) as RepeatingPropertyDefinition).ChildDefinitions.A("RecordResourceCost", RuleOrigin.Cod);
        return base.GetPropertyForLoad(propertyName, infoType);
    }


    [ElementFunction("EstimatedMakespanFor", new string[] { "entity" }, UnitType = UnitType.Time)]
    public static double EstimatedMakespanFor(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] args)
    {
        // A hard cast, unlike the two deprecated functions, which use `as`. The entity comes from
        // the argument, not from the calling context.
        StatisticsContainerRunSpace andProcess = (StatisticsContainerRunSpace)element;
        // An argument that is not a TravelingEntity gives NaN. Both deprecated functions return
        // 0.0 when they find no entity.
        TravelingEntity entity = args[0].GetElement() as TravelingEntity;
        if (entity != null)
        {
            //  We're already in the middle of the instance, so return the remainder
            if (entity.NeedsDefaultCostCenter()?.b() == andProcess)
            {
                // The second argument is always true here, whereas the deprecated variants take it
                // from a caller argument.
                return entity.NeedsDefaultCostCenter().A(entity, true);
            }
            else
            {
                //  Do the whole thing
                return andProcess.GetResults().A(entity, true);
            }
        }

        return double.NaN;
    }

    [DeprecatedElementFunction("EstimatedMakespan", new string[] { "considerSchedule" }, UnitType = UnitType.Time)]
    public static double EstimatedMakespan(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] args)
    {
        StatisticsContainerRunSpace andProcess = element as StatisticsContainerRunSpace;
        TravelingEntity entity = null;

        if (context != null)
        {
            entity = context.AssociatedObjectRunSpace as TravelingEntity;
        }
        if (entity == null)
        {
            return 0.0;
        }

        // Any argument above zero counts as true. For example, 1 gives true, while 0 or -1 gives
        // false.
        bool flag = args[0] > 0.0;
        if (entity.NeedsDefaultCostCenter()?.b() == andProcess)
        {
            // The entity's NeedsDefaultCostCenter() result is used only when its b() is this same
            // run space; otherwise the run space's own GetResults() computes the estimate.
            return entity.NeedsDefaultCostCenter().A(entity, flag);
        }
        return andProcess.GetResults().A(entity, flag);
    }

    /// <param name="considerSchedule"> Flag to indicate whether to consider the schedule. </param>
    [DeprecatedElementFunction("EstimatedMakespanOfActivity", new string[] { "activityIndex", "considerSchedule" }, UnitType = UnitType.Time)]
    public static double EstimatedMakespanOfActivity(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] args)
    {
        StatisticsContainerRunSpace andProcess = element as StatisticsContainerRunSpace;
        TravelingEntity entity = null;
        if (context != null)
        {
            entity = context.AssociatedObjectRunSpace as TravelingEntity;
        }
        if (entity == null)
        {
            return 0.0;
        }

        // The flag comes from the second argument, because the first holds the activity index.
        bool flag = args[1] > 0.0;
        if (entity.NeedsDefaultCostCenter()?.b() == andProcess)
        {
            // The index is truncated toward zero by the int cast, so 2.7 becomes 2.
            return entity.NeedsDefaultCostCenter().A(entity, flag, (int)(double)args[0], (int)(double)args[0]);
        }
        return andProcess.GetResults().A(entity, flag, (int)(double)args[0], (int)(double)args[0]);
    }

}
