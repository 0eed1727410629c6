/*
 * Declares the ReserveBins step and its editable properties. These are a repeating group of stock
 * selection rules, with each row split into an expanded rule category and a collapsed advanced
 * category. There are also assignable state references that receive the reservation, phase number
 * and starting storage area, minimum and maximum reservation quantities, and the entity whose
 * requirements get reserved. Every property name string used here is the key ReserveBinsInstance
 * searches for in BindToPropertyInstances, so the two sets of strings must stay identical.
 * CreateInstance builds the ReserveBinsInstance that runs the step.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace ProcessSteps;

[StepCategory("Regular")]
class ReserveBinsDefinition : TypedStep<ReserveBinsDefinition>
{
    /// <summary>
    /// The step name "ReserveBins" and the tuple ("Reserved", "", "") both go to the base
    /// constructor; the instance later sends tokens through both PrimaryExit and AlternateExit.
    /// </summary>
    public ReserveBinsDefinition(ModelContext context) : base("ReserveBins", context, ("Reserved", "", ""))
    {
        n(ResourceStrings.alc());
        // The item returned by ExitPointItem is renamed to "Original" right after base
        // construction, which replaces the name the base gave it.
        var phaseCategory = ExitPointItem();
        phaseCategory.Name = "Original";

        // Each row of this repeating group is one selection rule. The instance passes the whole
        // group to the StockReserver it rents, together with the entity and the token context.
        RepeatingPropertyDefinition storageSelectionRulesGroup = new RepeatingPropertyDefinition("SelectionRules", this)
        {
            DisplayName = ResourceStrings.aFJ(),
            Description = ResourceStrings.aFi(),
            CategoryName = ResourceStrings.cs(),
            RequiredValue = false
        };
        // Properties join a category by copying its Name into CategoryName, so the rule properties
        // below read selectionRuleCategory.Name and advancedCategory.Name. Name and Description
        // share one resource string; this category opens expanded and the advanced one collapsed.
        PropertyGroup selectionRuleCategory = new()
        {
            Name = ResourceStrings.Dv(),
            Description = ResourceStrings.Dv(),
            InitiallyExpanded = true
        };
        storageSelectionRulesGroup.ChildDefinitions.A(selectionRuleCategory);
        PropertyGroup advancedCategory = new()
        {
            Name = ResourceStrings.cP(),
            Description = ResourceStrings.cP(),
            InitiallyExpanded = false
        };
        storageSelectionRulesGroup.ChildDefinitions.A(advancedCategory);
        // Defaults to the expression text "1", so a newly added rule row reads phase 1 until
        // edited.
        ExpressionPropertyDefinition phaseNumberExpression = new("PhaseNumber")
        {
            DisplayName = ResourceStrings.aFD(),
            Description = ResourceStrings.aFc(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = "1"
        };
        // This optional reference accepts only ChildStorageLocation elements and is empty by
        // default.
        ElementReferenceProperty storageAreaName = new("StartingStorageAreaName", typeof(ChildStorageLocation))
        {
            DisplayName = ResourceStrings.aFN(),
            Description = ResourceStrings.aFm(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        // Rule type and sub-rule type default to FIFO and ClosestFIFO, so a fresh rule row starts
        // with both values set.
        EnumPropertyDefinition storageSelectionRuleType = new("RuleType", typeof(StockSelectionRuleType))
        {
            DisplayName = ResourceStrings.aFE(),
            Description = ResourceStrings.aFd(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = StockSelectionRuleType.FIFO.ToString()
        };
        EnumPropertyDefinition subRuleType = new("SubRuleType", typeof(StockSelectionSubRuleType))
        {
            DisplayName = ResourceStrings.aFP(),
            Description = ResourceStrings.aFo(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = StockSelectionSubRuleType.ClosestFIFO.ToString()
        };
        // SelectionCondition, SortValueExpression and SortOrder all set HXa to subRuleType and use
        // BooleanOnly. They differ only in the d argument: 0 for this condition and 1 for the sort
        // value and sort order.
        ExpressionPropertyDefinition selectionConditionExpression = new("SelectionCondition")
        {
            DisplayName = ResourceStrings.aFI(),
            Description = ResourceStrings.aFh(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = string.Empty,
            RequiredValue = false,
            SupportForeignStates = true,
            HXa = subRuleType,
            SwitchNumericCondition = SwitchNumericConditions.BooleanOnly,
        };
        selectionConditionExpression.d(0);
        // The sort value defaults to the expression text "0.0" and, like SelectionCondition,
        // supports foreign states.
        ExpressionPropertyDefinition sortValueExpression = new("SortValueExpression")
        {
            DisplayName = ResourceStrings.aFM(),
            Description = ResourceStrings.aFl(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = "0.0",
            RequiredValue = false,
            SupportForeignStates = true,
            HXa = subRuleType,
            SwitchNumericCondition = SwitchNumericConditions.BooleanOnly,
        };
        sortValueExpression.d(1);
        // Ascending is the default direction, stored as the member name text.
        EnumPropertyDefinition sortOrder = new("SortOrder", typeof(Dorvetec.DorvetecEnums.SortOrder))
        {
            DisplayName = ResourceStrings.aFL(),
            Description = ResourceStrings.aFk(),
            CategoryName = selectionRuleCategory.Name,
            DefaultString = Dorvetec.DorvetecEnums.SortOrder.Ascending.ToString(),
            HXa = subRuleType,
            SwitchNumericCondition = SwitchNumericConditions.BooleanOnly,
        };
        sortOrder.d(1);
        // The three advanced conditions default to empty and are optional. Of the three, only
        // ParentStorageAreaCondition supports foreign states.
        ExpressionPropertyDefinition skipSelectionRuleCondition = new("SkipSelectionRuleCondition")
        {
            DisplayName = ResourceStrings.aFK(),
            Description = ResourceStrings.aFj(),
            CategoryName = advancedCategory.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ExpressionPropertyDefinition stockRequirementCondition = new("StockRequirementCondition")
        {
            DisplayName = ResourceStrings.aFO(),
            Description = ResourceStrings.aFn(),
            CategoryName = advancedCategory.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ExpressionPropertyDefinition parentStorageAreaCondition = new("ParentStorageAreaCondition")
        {
            DisplayName = ResourceStrings.aFC(),
            Description = ResourceStrings.aFb(),
            CategoryName = advancedCategory.Name,
            DefaultString = string.Empty,
            RequiredValue = false,
            SupportForeignStates = true
        };
        // The categories were added through A; the ten rule properties are appended here through
        // Add in this fixed order.
        storageSelectionRulesGroup.ChildDefinitions.Add(phaseNumberExpression);
        storageSelectionRulesGroup.ChildDefinitions.Add(storageAreaName);
        storageSelectionRulesGroup.ChildDefinitions.Add(storageSelectionRuleType);
        storageSelectionRulesGroup.ChildDefinitions.Add(subRuleType);
        storageSelectionRulesGroup.ChildDefinitions.Add(selectionConditionExpression);
        storageSelectionRulesGroup.ChildDefinitions.Add(sortValueExpression);
        storageSelectionRulesGroup.ChildDefinitions.Add(sortOrder);
        storageSelectionRulesGroup.ChildDefinitions.Add(skipSelectionRuleCondition);
        storageSelectionRulesGroup.ChildDefinitions.Add(stockRequirementCondition);
        storageSelectionRulesGroup.ChildDefinitions.Add(parentStorageAreaCondition);
        // This state reference receives each reservation. It accepts only
        // StockReservationReferenceState and is marked assignable, and SaveStockReservation in the
        // instance resolves it and writes the reservation marker into it.
        StateReferenceProperty saveReservationReferenceExpression = new("SaveStockReservationReference")
        {
            DisplayName = ResourceStrings.aFH(),
            Description = ResourceStrings.aFg(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        saveReservationReferenceExpression.SetReferenceType(StateReferenceType.StockReservationReferenceState);
        saveReservationReferenceExpression.SetIsAssignable(true);
        // An assignable discrete state; the instance passes it to TryReserve on every reservation
        // attempt.
        StateReferenceProperty savePhaseNumberReference = new("SavePhaseNumber")
        {
            DisplayName = ResourceStrings.aFX(),
            Description = ResourceStrings.aFw(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        savePhaseNumberReference.SetReferenceType(StateReferenceType.DiscreteState);
        savePhaseNumberReference.SetIsAssignable(true);
        // Accepts an object or element reference state and, like the phase number, is handed to
        // TryReserve on each attempt.
        StateReferenceProperty saveStartingStorageAreaReference = new("SaveStartingStorageAreaReference")
        {
            DisplayName = ResourceStrings.aFG(),
            Description = ResourceStrings.aFf(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        saveStartingStorageAreaReference.SetReferenceType(StateReferenceType.ObjectOrElementReferenceState);
        saveStartingStorageAreaReference.SetIsAssignable(true);
        // The minimum and maximum default to the expression texts "0" and "Infinity". Both reach
        // TryReserve as expression properties, not as evaluated numbers, on every attempt.
        ExpressionPropertyDefinition minimumStockReservationQuantity = new("MinimumStockReservationQuantity")
        {
            DisplayName = ResourceStrings.aFB(),
            Description = ResourceStrings.aFa(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = "0"
        };
        ExpressionPropertyDefinition maximumStockReservationQuantity = new("MaximumStockReservationQuantity")
        {
            DisplayName = ResourceStrings.aFA(),
            Description = ResourceStrings.aez(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = "Infinity"
        };
        // EntityType defaults to AssociatedObject. EntityObject sets HXa to it and calls d(2), and
        // the instance resolves the TravelingEntity from this pair.
        EnumPropertyDefinition storageSelectionEntityType = new("EntityType", typeof(StockEntityType))
        {
            DisplayName = ResourceStrings.aeZ(),
            Description = ResourceStrings.aey(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = StockEntityType.AssociatedObject.ToString()
        };
        ElementReferenceProperty storageSelectionEntityObject = new("EntityObject")
        {
            DisplayName = ResourceStrings.aeY(),
            Description = ResourceStrings.aex(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = string.Empty,
            RequiredValue = false,
            HXa = storageSelectionEntityType
        };
        storageSelectionEntityObject.d(2);
        // The top-level properties are added in this order, after the repeating group is fully
        // built.
        Bw().Add(storageSelectionRulesGroup);
        Bw().Add(saveReservationReferenceExpression);
        Bw().Add(savePhaseNumberReference);
        Bw().Add(saveStartingStorageAreaReference);
        Bw().Add(minimumStockReservationQuantity);
        Bw().Add(maximumStockReservationQuantity);
        Bw().Add(storageSelectionEntityType);
        Bw().Add(storageSelectionEntityObject);
    }

    public override ObjectInstance CreateInstance(string instanceName)
        => new ReserveBinsInstance(instanceName, HXo);
}
