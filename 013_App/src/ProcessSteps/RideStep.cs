/*
 * Declares the Ride step definition, whose constructor builds eight property definitions for
 * choosing a transporter and registers them in a fixed order. Some properties are linked to others
 * through SwitchNumericProperty and a switch value. These links tie the transporter name and list
 * name to the TransporterType choice, and the selection value expression to the selection goal.
 * CreateInstance does not build a RideStep; it builds a TransferTokenSelector with the given name
 * and this definition's Context.
 */
using AgentStatistics;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tokens;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using static AddInContexts.ResourceStrings;

namespace ProcessSteps
{
    /// <summary>
    /// A Ride type step.
    /// </summary>
    [StepCategory("Node")]
    class RideStep : TypedStep<RideStep>
    {
        /// <summary>
        /// Constructor for the step definition.
        /// </summary>
        /// <param name="modelContext">The model context in which the definition resides.</param>
        public RideStep(ModelContext modelContext)
            : base("Ride", modelContext)
        {
            // The description is set before any property is built, and the property order is fixed
            // later by the Add calls.
            SetDescription(RideStepDescription());

            // Add the definition properties
            EnumPropertyDefinition transporterTypeProperty = new("TransporterType", typeof(TransporterType))
            {
                DisplayName = TransporterTypeDisplayName(),
                Description = TransporterTypeDescription(),
                CategoryName = TransportLogicCategoryName(),
                DefaultString = TransporterType.Specific.ToString()
            };

            // The name property is linked to TransporterType with switch value 0. It is made
            // optional and given an empty default after construction.
            ObjectReferenceProperty transporterNameProperty = new("TransporterName", ValidObjectType.ObjectBase)
            {
                DisplayName = TransporterNameDisplayName(),
                Description = TransporterNameDescription(),
                CategoryName = TransportLogicCategoryName(),
                SwitchNumericProperty = transporterTypeProperty,
            };
            transporterNameProperty.SetSwitchNumericValue(0.0);
            transporterNameProperty.DefaultString = string.Empty;
            transporterNameProperty.RequiredValue = false;

            TransporterListPropertyDefinition transporterListNameProperty = new("TransporterListName")
            {
                DisplayName = TransporterListNameDisplayName(),
                Description = TransporterListNameDescription(),
                CategoryName = TransportLogicCategoryName(),
                DefaultString = string.Empty,
                SwitchNumericProperty = transporterTypeProperty,
            };
            // Switch value 1 ties the list name to a different TransporterType value than the name
            // property's 0, so the two properties are keyed to separate choices. Both properties
            // are optional.
            transporterListNameProperty.SetSwitchNumericValue(1.0);
            transporterListNameProperty.RequiredValue = false;

            // The reservation method defaults to ReserveAndSelect, and the selection goal below
            // defaults to SmallestValue.
            EnumPropertyDefinition reservationMethodProperty = new("ReservationMethod", typeof(ReservationMethod))
            {
                DisplayName = ReservationMethodDisplayName(),
                Description = ReservationMethodDescription(),
                CategoryName = TransportLogicCategoryName(),
                DefaultString = ReservationMethod.ReserveAndSelect.ToString()
            };

            EnumPropertyDefinition selectionGoalProperty = new("SelectionGoal", typeof(ExtendedSelectionGoal))
            {
                DisplayName = SelectionGoalDisplayName(),
                Description = SelectionGoalDescription(),
                CategoryName = TransportLogicCategoryName(),
                DefaultString = ExtendedSelectionGoal.SmallestValue.ToString()
            };

            // The expression is required and defaults to the candidate transporter's ride station
            // overload. SelectionGoal serves as both its parent property and its switch property.
            ExpressionPropertyDefinition selectionValueExpressionProperty = new("SelectionValueExpression")
            {
                DisplayName = SelectionValueExpressionDisplayName(),
                Description = SelectionValueExpressionDescription(),
                DefaultString = "Candidate.Transporter.RideStationOverload",
                ParentProperty = selectionGoalProperty,
                SupportForeignStates = true,
                RequiredValue = true
            };
            // Infinity is excluded from the expression's value list, and the same is done for the
            // selection condition below.
            selectionValueExpressionProperty.SetInfinityInList(false);
            selectionValueExpressionProperty.SwitchNumericProperty = selectionGoalProperty;
            selectionValueExpressionProperty.SetSwitchNumericValue(0.0);
            // Switch value 0 combined with the Minimize condition is what pairs this expression
            // with the selection goal setting.
            selectionValueExpressionProperty.SwitchNumericCondition = SwitchNumericConditions.Minimize;

            // The selection condition is an optional filter with an empty default, placed under
            // advanced options. Like the selection value expression, it supports foreign states.
            ExpressionPropertyDefinition selectionConditionProperty = new("SelectionCondition")
            {
                DisplayName = SelectionConditionDisplayName(),
                Description = SelectionConditionDescription(),
                CategoryName = AdvancedOptionsCategoryName(),
                DefaultString = string.Empty,
                SupportForeignStates = true,
                RequiredValue = false,
            };
            selectionConditionProperty.SetInfinityInList(false);

            // If no wait action is set, the default is VacateParent.
            EnumPropertyDefinition tokenWaitActionProperty = new("TokenWaitAction", typeof(TransferTokenWaitAction))
            {
                DisplayName = TokenWaitActionDisplayName(),
                Description = TokenWaitActionDescription(),
                CategoryName = AdvancedOptionsCategoryName(),
                DefaultString = TransferTokenWaitAction.VacateParent.ToString()
            };

            // The Add calls set the order of PropertyDefinitions. All linked properties are built
            // before any is added, so each switch target already exists when it is referenced.
            PropertyDefinitions.Add(transporterTypeProperty);
            PropertyDefinitions.Add(transporterNameProperty);
            PropertyDefinitions.Add(transporterListNameProperty);
            PropertyDefinitions.Add(reservationMethodProperty);
            PropertyDefinitions.Add(selectionGoalProperty);
            PropertyDefinitions.Add(selectionValueExpressionProperty);
            PropertyDefinitions.Add(selectionConditionProperty);
            PropertyDefinitions.Add(tokenWaitActionProperty);
        }

        /// <summary>
        /// Creates a step instance that can be configured for a specific model.
        /// </summary>
        /// <param name="name">The name for the new step instance.</param>
        /// <returns>An instance of the step.</returns>
        public override ObjectInstance CreateInstance(string name)
        {
            // The instance type is TransferTokenSelector, not RideStep. It receives this
            // definition's Context rather than a context passed in by the caller.
            return new TransferTokenSelector(name, Context);
        }

    }
}
