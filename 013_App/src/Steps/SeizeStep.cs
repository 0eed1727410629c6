/*
 * Defines the Seize step and its run-time behaviour. The step's constructor declares the editable
 * properties, including a repeating ResourceSeizes group whose rows each describe resources to
 * seize, and every placed step becomes a SeizeStepInstance. At run time the instance binds those
 * properties by name, resolves the owner for the arriving token, and turns the ResourceSeizes rows
 * into requirements of one pooled seize request. A private SeizeStepRequest then gives each
 * requirement a ResourceAvailabilityChecker, keeps a per-resource map of units still pending that
 * the checkers add to and draw down, and sends the token on by the primary exit once the last
 * checker has finished or been cancelled.
 */
using System;

namespace Steps
{
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(global::ProcessSteps.MoveStep))]
    class SeizeStep : global::App.Facility.TypedStep<SeizeStep>
    {
        /// <summary>
        /// Builds the property definitions in layers: top-level owner, filter and behaviour
        /// settings, the ResourceSeizes repeating group with its own child definitions, and the
        /// SeizeConstraintLogic repeating group. The names passed to each definition are the keys
        /// SeizeStepInstance.BindToPropertyInstances searches for, so renaming a definition here
        /// without changing the matching lookup leaves that field null at run time.
        /// </summary>
        public SeizeStep(global::AgentStatistics.ModelContext context) : base("Seize", context, null)
        {
            base.n(global::AddInContexts.ResourceStrings.alg());
            // OwnerType and OwnerObject are the pair that Execute passes to
            // ElementResolver.ResolveElementFromObject to find the owner of the seize; OwnerType
            // defaults to AssociatedObject.
            global::App.Storage.EnumPropertyDefinition ownerTypeDefinition = new global::App.Storage.EnumPropertyDefinition("OwnerType", typeof(Dorvetec.DorvetecEnums.OwnerType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIp(),
                                         Description = global::AddInContexts.ResourceStrings.aIP(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         DefaultString = Dorvetec.DorvetecEnums.OwnerType.AssociatedObject
                                                             .ToString()
                                     };
            global::App.Storage.EnumPropertyDefinition ownerType = ownerTypeDefinition;
            // OwnerObject is optional with an empty default, and its HXa is the OwnerType
            // definition built just above.
            global::App.Elements.ElementReferenceProperty ownerObject = new global::App.Elements.ElementReferenceProperty("OwnerObject")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIo(),
                                         Description = global::AddInContexts.ResourceStrings.aIO(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         DefaultString = string.Empty,
                                         RequiredValue = false,
                                         HXa = ownerType
                                     };
            ownerObject.d(2.0);
            // ResourceSeizes is a repeating group; Execute reads each of its rows for the arriving
            // token, and when no requirement ends up enqueued the token passes straight through.
            global::App.Properties.RepeatingPropertyDefinition resourceSeizes = new global::App.Properties.RepeatingPropertyDefinition("ResourceSeizes", this);
            global::App.Properties.RepeatingPropertyDefinition resourceSeizesDefinition = resourceSeizes;
            resourceSeizesDefinition.DisplayName = global::AddInContexts.ResourceStrings.aIy();
            resourceSeizesDefinition.Description = global::AddInContexts.ResourceStrings.aIY();
            resourceSeizesDefinition.CategoryName = global::AddInContexts.ResourceStrings.cs();
            resourceSeizesDefinition.RequiredValue = false;
            // The two groups only organise the row editor: each row property names basicGroup.Name
            // or advancedGroup.Name as its CategoryName, and only the basic group starts expanded.
            global::ValueProviders.PropertyGroup basicGroup = new global::ValueProviders.PropertyGroup();
            basicGroup.Name = global::AddInContexts.ResourceStrings.Dr();
            basicGroup.Description = global::AddInContexts.ResourceStrings.Dr();
            basicGroup.InitiallyExpanded = true;
            resourceSeizes.ChildDefinitions.A(basicGroup);
            global::ValueProviders.PropertyGroup advancedGroup = new global::ValueProviders.PropertyGroup();
            advancedGroup.Name = global::AddInContexts.ResourceStrings.cP();
            advancedGroup.Description = global::AddInContexts.ResourceStrings.cP();
            advancedGroup.InitiallyExpanded = false;
            resourceSeizes.ChildDefinitions.A(advancedGroup);
            // ResourceType is row slot 0 and defaults to Specific. It is the HXa of ResourceName,
            // ResourceListName and SelectionGoal.
            global::App.Storage.EnumPropertyDefinition resourceTypeDefinition = new global::App.Storage.EnumPropertyDefinition("ResourceType", typeof(Dorvetec.DorvetecEnums.ObjectSeizeType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIz(),
                                         Description = global::AddInContexts.ResourceStrings.aIZ(),
                                         CategoryName = basicGroup.Name,
                                         DefaultString = Dorvetec.DorvetecEnums.ObjectSeizeType.Specific.ToString()
                                     };
            global::App.Storage.EnumPropertyDefinition resourceType = resourceTypeDefinition;
            // ResourceName (slot 1) has an empty default, is not required and has
            // FilterToResources set.
            global::App.Properties.ObjectReferenceProperty resourceNameDefinition = new global::App.Properties.ObjectReferenceProperty("ResourceName")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIx(),
                                         Description = global::AddInContexts.ResourceStrings.aIX(),
                                         CategoryName = basicGroup.Name,
                                         DefaultString = string.Empty,
                                         HXa = resourceType
                                     };
            resourceNameDefinition.d(0.0);
            resourceNameDefinition.RequiredValue = false;
            resourceNameDefinition.FilterToResources = true;
            global::App.Properties.ObjectReferenceProperty resourceName = resourceNameDefinition;
            // ResourceListName (slot 2) is an object list reference with an empty default, not
            // required, and shares the ResourceType HXa with ResourceName.
            global::App.Facility.ListProperty resourceListNameDefinition = new global::App.Facility.ListProperty("ResourceListName", Dorvetec.ListType.Object)
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIw(),
                                         Description = global::AddInContexts.ResourceStrings.aIW(),
                                         CategoryName = basicGroup.Name,
                                         DefaultString = string.Empty,
                                         HXa = resourceType
                                     };
            resourceListNameDefinition.d(1.0);
            resourceListNameDefinition.RequiredValue = false;
            global::App.Facility.ListProperty resourceListName = resourceListNameDefinition;
            global::App.Storage.EnumPropertyDefinition quantityTypeDefinition = new global::App.Storage.EnumPropertyDefinition("QuantityType", typeof(Dorvetec.DorvetecEnums.SeizeQuantityType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIr(),
                                         Description = global::AddInContexts.ResourceStrings.aIR(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = Dorvetec.DorvetecEnums.ReleaseQuantityType.Specific.ToString()
                                     };
            global::App.Storage.EnumPropertyDefinition quantityType = quantityTypeDefinition;
            // NumberOfResources (slot 4) and UnitsPerResource (slot 5) both default to the
            // expression 1. UnitsPerResource also supports foreign states, like the selection
            // expressions further down.
            global::App.Storage.ExpressionPropertyDefinition numberOfResources = new global::App.Storage.ExpressionPropertyDefinition("NumberOfResources")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIl(),
                                         Description = global::AddInContexts.ResourceStrings.aIL(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = "1"
                                     };
            global::App.Storage.ExpressionPropertyDefinition unitsPerResource = new global::App.Storage.ExpressionPropertyDefinition("UnitsPerResource")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aij(),
                                         Description = global::AddInContexts.ResourceStrings.aiJ(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = "1",
                                         SupportForeignStates = true
                                     };
            // SelectionGoal (slot 6) sits in the basic group and shares the ResourceType HXa, with
            // a NotEqual switch condition. Its default text comes from ToString on an enum value
            // cast from an integer.
            global::App.Storage.EnumPropertyDefinition selectionGoalDefinition = new global::App.Storage.EnumPropertyDefinition("SelectionGoal", typeof(Dorvetec.DorvetecEnums.SeizeSelectionGoal))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aig(),
                                         Description = global::AddInContexts.ResourceStrings.aiG(),
                                         CategoryName = basicGroup.Name,
                                         DefaultString = ((Dorvetec.DorvetecEnums.SeizeSelectionGoal)2)
                                                             .ToString(),
                                         HXa = resourceType,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual
                                     };
            selectionGoalDefinition.d(2.0);
            global::App.Storage.EnumPropertyDefinition selectionGoal = selectionGoalDefinition;
            // SelectionValueExpression (slot 7) has no CategoryName. It takes SelectionGoal as
            // both ParentProperty and HXa, and its default expression text is
            // Candidate.Object.Capacity.Remaining.
            global::App.Storage.ExpressionPropertyDefinition selectionValueExpressionDefinition = new global::App.Storage.ExpressionPropertyDefinition("SelectionValueExpression")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aih(),
                                         Description = global::AddInContexts.ResourceStrings.aiH(),
                                         DefaultString = "Candidate.Object.Capacity.Remaining",
                                         ParentProperty = selectionGoal,
                                         SupportForeignStates = true,
                                         RequiredValue = false
                                     };
            selectionValueExpressionDefinition.e(false);
            selectionValueExpressionDefinition.HXa = selectionGoal;
            selectionValueExpressionDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            // HXB is built from the enum member names joined by a comma, giving the text
            // "SmallestValue,LargestValue". Because ToString supplies the names, the text follows
            // the enum declaration.
            selectionValueExpressionDefinition.HXB = Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestValue.ToString() + ","
                     + Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestValue.ToString();
            global::App.Storage.ExpressionPropertyDefinition selectionValueExpression = selectionValueExpressionDefinition;
            // SelectionCondition (slot 8) and ResourceEfficiency (slot 9) are optional expressions
            // with empty defaults. Both are in the advanced group and both support foreign states.
            global::App.Storage.ExpressionPropertyDefinition selectionConditionDefinition = new global::App.Storage.ExpressionPropertyDefinition("SelectionCondition")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aif(),
                                         Description = global::AddInContexts.ResourceStrings.aiF(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = string.Empty,
                                         SupportForeignStates = true,
                                         RequiredValue = false
                                     };
            selectionConditionDefinition.e(false);
            global::App.Storage.ExpressionPropertyDefinition selectionCondition = selectionConditionDefinition;
            global::App.Storage.ExpressionPropertyDefinition resourceEfficiencyDefinition = new global::App.Storage.ExpressionPropertyDefinition("ResourceEfficiency")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIv(),
                                         Description = global::AddInContexts.ResourceStrings.aIV(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = string.Empty,
                                         SupportForeignStates = true,
                                         RequiredValue = false
                                     };
            resourceEfficiencyDefinition.e(false);
            global::App.Storage.ExpressionPropertyDefinition resourceEfficiency = resourceEfficiencyDefinition;
            // RequestMove (slot 10) defaults to None. DestinationNode (slot 11) and MovePriority
            // (slot 12) each name it as both ParentProperty and HXa.
            global::App.Storage.EnumPropertyDefinition requestMove = new global::App.Storage.EnumPropertyDefinition("RequestMove", typeof(Dorvetec.DorvetecEnums.SeizeRequestVisitType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIu(),
                                         Description = global::AddInContexts.ResourceStrings.aIU(),
                                         CategoryName = basicGroup.Name,
                                         DefaultString = Dorvetec.DorvetecEnums.SeizeRequestVisitType.None.ToString()
                                     };
            global::App.Facility.ContainerElement destinationNodeDefinition = new global::App.Facility.ContainerElement("DestinationNode")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIh(),
                                         Description = global::AddInContexts.ResourceStrings.aIH(),
                                         DefaultString = string.Empty,
                                         ParentProperty = requestMove,
                                         HXa = requestMove
                                     };
            destinationNodeDefinition.d(1.0);
            destinationNodeDefinition.RequiredValue = false;
            global::App.Facility.ContainerElement destinationNode = destinationNodeDefinition;
            // MovePriority uses a NotEqual switch condition against its HXa, while DestinationNode
            // sets none. Both are optional with empty defaults.
            global::App.Storage.ExpressionPropertyDefinition movePriorityDefinition = new global::App.Storage.ExpressionPropertyDefinition("MovePriority")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIj(),
                                         Description = global::AddInContexts.ResourceStrings.aIJ(),
                                         DefaultString = string.Empty,
                                         ParentProperty = requestMove,
                                         HXa = requestMove,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual
                                     };
            movePriorityDefinition.d(0.0);
            movePriorityDefinition.RequiredValue = false;
            global::App.Storage.ExpressionPropertyDefinition movePriority = movePriorityDefinition;
            // RecordResourceCost (slot 13) is an enum over BooleanType rather than a
            // BooleanPropertyDefinition, with the default text True.
            global::App.Storage.EnumPropertyDefinition recordResourceCost = new global::App.Storage.EnumPropertyDefinition("RecordResourceCost", typeof(Dorvetec.DorvetecEnums.BooleanType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIt(),
                                         Description = global::AddInContexts.ResourceStrings.aIT(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = "True"
                                     };
            // PerUseCostAccrualMethod (slot 14) defaults to AtSeize. It names RecordResourceCost
            // as both ParentProperty and HXa, with an Equal switch condition.
            global::App.Storage.EnumPropertyDefinition perUseCostAccrualMethodDefinition = new global::App.Storage.EnumPropertyDefinition("PerUseCostAccrualMethod",
                                                     typeof(Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIq(),
                                         Description = global::AddInContexts.ResourceStrings.aIQ(),
                                         DefaultString = Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.AtSeize
                                                             .ToString(),
                                         ParentProperty = recordResourceCost,
                                         HXa = recordResourceCost,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
                                     };
            perUseCostAccrualMethodDefinition.d(1.0);
            global::App.Storage.EnumPropertyDefinition perUseCostAccrualMethod = perUseCostAccrualMethodDefinition;
            // RandomNumberStream (slot 15) defaults to the expression 0 and takes SelectionGoal,
            // not ResourceType, as its HXa, with an Equal condition.
            global::App.Storage.ExpressionPropertyDefinition randomNumberStreamDefinition = new global::App.Storage.ExpressionPropertyDefinition("RandomNumberStream")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIs(),
                                         Description = global::AddInContexts.ResourceStrings.aIS(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = "0",
                                         HXa = selectionGoal,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
                                     };
            randomNumberStreamDefinition.d(5.0);
            global::App.Storage.ExpressionPropertyDefinition randomNumberStream = randomNumberStreamDefinition;
            // OnSeizedProcess (slot 16) and OnCapacityChangedProcess (slot 17) reference process
            // elements. Both forbid process input arguments and return values, and both are
            // optional with empty defaults.
            global::App.Elements.ElementReferenceProperty onSeizedProcess = new global::App.Elements.ElementReferenceProperty("OnSeizedProcess", typeof(global::App.Facility.ProcessElement))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIn(),
                                         Description = global::AddInContexts.ResourceStrings.aIN(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = string.Empty,
                                         RequiredValue = false,
                                         AllowProcessInputArguments = false,
                                         AllowProcessReturnValues = false
                                     };
            global::App.Elements.ElementReferenceProperty onCapacityChangedProcess = new global::App.Elements.ElementReferenceProperty("OnCapacityChangedProcess", typeof(global::App.Facility.ProcessElement))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIm(),
                                         Description = global::AddInContexts.ResourceStrings.aIM(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = string.Empty,
                                         RequiredValue = false,
                                         AllowProcessInputArguments = false,
                                         AllowProcessReturnValues = false
                                     };
            // SkipSeizeCondition is the last row property added, so Execute reads it from slot 18.
            global::App.Storage.ExpressionPropertyDefinition skipSeizeCondition = new global::App.Storage.ExpressionPropertyDefinition("SkipSeizeCondition")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aii(),
                                         Description = global::AddInContexts.ResourceStrings.aiI(),
                                         CategoryName = advancedGroup.Name,
                                         DefaultString = string.Empty,
                                         RequiredValue = false
                                     };
            // The order of these Add calls is the slot order Execute reads back from each row.
            // Counting from zero: ResourceType is 0, RequestMove 10, OnSeizedProcess 16 and
            // SkipSeizeCondition 18. Inserting, removing or reordering a definition here shifts
            // every later index, and the GetSlot calls in Execute must be changed to match.
            resourceSeizes.ChildDefinitions.Add(resourceType);
            resourceSeizes.ChildDefinitions.Add(resourceName);
            resourceSeizes.ChildDefinitions.Add(resourceListName);
            resourceSeizes.ChildDefinitions.Add(quantityType);
            resourceSeizes.ChildDefinitions.Add(numberOfResources);
            resourceSeizes.ChildDefinitions.Add(unitsPerResource);
            resourceSeizes.ChildDefinitions.Add(selectionGoal);
            resourceSeizes.ChildDefinitions.Add(selectionValueExpression);
            resourceSeizes.ChildDefinitions.Add(selectionCondition);
            resourceSeizes.ChildDefinitions.Add(resourceEfficiency);
            resourceSeizes.ChildDefinitions.Add(requestMove);
            resourceSeizes.ChildDefinitions.Add(destinationNode);
            resourceSeizes.ChildDefinitions.Add(movePriority);
            resourceSeizes.ChildDefinitions.Add(recordResourceCost);
            resourceSeizes.ChildDefinitions.Add(perUseCostAccrualMethod);
            resourceSeizes.ChildDefinitions.Add(randomNumberStream);
            resourceSeizes.ChildDefinitions.Add(onSeizedProcess);
            resourceSeizes.ChildDefinitions.Add(onCapacityChangedProcess);
            resourceSeizes.ChildDefinitions.Add(skipSeizeCondition);
            // MustSimultaneouslySeize defaults to False. Execute evaluates it per token, and it
            // only changes the seize path when the request holds more than one requirement.
            global::App.Storage.BooleanPropertyDefinition mustSimultaneouslySeize = new global::App.Storage.BooleanPropertyDefinition("MustSimultaneouslySeize")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIk(),
                                         Description = global::AddInContexts.ResourceStrings.aIK(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cs(),
                                         DefaultString = "False"
                                     };
            // SeizedResourcesFilterType defaults to None. It and its Token and Task child
            // expressions go to CreateRequest in Execute, and the request exposes their results as
            // Holder and Selection.
            global::App.Storage.EnumPropertyDefinition seizedResourcesFilterTypeDefinition = new global::App.Storage.EnumPropertyDefinition("SeizedResourcesFilterType", typeof(Dorvetec.DorvetecEnums.ResourcesFilterType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aid(),
                                         Description = global::AddInContexts.ResourceStrings.aiD(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         DefaultString = Dorvetec.DorvetecEnums.ResourcesFilterType.None.ToString()
                                     };
            global::App.Storage.EnumPropertyDefinition seizedResourcesFilterType = seizedResourcesFilterTypeDefinition;
            // The Token and Task filter expressions both take SeizedResourcesFilterType as
            // ParentProperty and HXa with an Equal condition. Each has an empty default and is not
            // required.
            global::App.Storage.ExpressionPropertyDefinition filterTokenDefinition = new global::App.Storage.ExpressionPropertyDefinition("SeizedResourcesFilterToken")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aic(),
                                         Description = global::AddInContexts.ResourceStrings.aiC(),
                                         ParentProperty = seizedResourcesFilterType,
                                         DefaultString = string.Empty,
                                         RequiredValue = false,
                                         HXa = seizedResourcesFilterType,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
                                     };
            filterTokenDefinition.d(1.0);
            global::App.Storage.ExpressionPropertyDefinition seizedResourcesFilterToken = filterTokenDefinition;
            global::App.Storage.ExpressionPropertyDefinition filterTaskDefinition = new global::App.Storage.ExpressionPropertyDefinition("SeizedResourcesFilterTask")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aib(),
                                         Description = global::AddInContexts.ResourceStrings.aiB(),
                                         ParentProperty = seizedResourcesFilterType,
                                         DefaultString = string.Empty,
                                         RequiredValue = false,
                                         HXa = seizedResourcesFilterType,
                                         SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
                                     };
            filterTaskDefinition.d(2.0);
            global::App.Storage.ExpressionPropertyDefinition seizedResourcesFilterTask = filterTaskDefinition;
            global::App.Storage.BooleanPropertyDefinition useStrictListReferencing = new global::App.Storage.BooleanPropertyDefinition("UseStrictListReferencing")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aik(),
                                         Description = global::AddInContexts.ResourceStrings.aiK(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         DefaultString = "False"
                                     };
            // SeizeConstraintLogic is a second repeating group whose single child definition
            // references a constraint element by name.
            global::App.Properties.RepeatingPropertyDefinition seizeConstraintLogic = new global::App.Properties.RepeatingPropertyDefinition("SeizeConstraintLogic", this)
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aia(),
                                         Description = global::AddInContexts.ResourceStrings.aiA(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         RequiredValue = false
                                     };
            global::App.Elements.ElementReferenceProperty constraintLogicName = new global::App.Elements.ElementReferenceProperty("ConstraintLogicName", typeof(global::App.Inventory.ConstraintElement))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIg(),
                                         Description = global::AddInContexts.ResourceStrings.aIG(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cV(),
                                         DefaultString = string.Empty,
                                         RequiredValue = false
                                     };
            seizeConstraintLogic.ChildDefinitions.Add(constraintLogicName);
            // ImmediatelyTrySeize defaults to True, and Execute likewise treats a missing property
            // as true.
            global::App.Storage.BooleanPropertyDefinition immediatelyTrySeize = new global::App.Storage.BooleanPropertyDefinition("ImmediatelyTrySeize")
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aIi(),
                                         Description = global::AddInContexts.ResourceStrings.aII(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cP(),
                                         DefaultString = "True"
                                     };
            global::App.Storage.EnumPropertyDefinition seizeOperationResources = new global::App.Storage.EnumPropertyDefinition("SeizeOperationResources", typeof(Dorvetec.DorvetecEnums.BooleanType))
                                     {
                                         DisplayName = global::AddInContexts.ResourceStrings.aie(),
                                         Description = global::AddInContexts.ResourceStrings.aiE(),
                                         CategoryName = global::AddInContexts.ResourceStrings.cp(),
                                         DefaultString = "False"
                                     };
            seizeOperationResources.d(true);
            // Only the top-level definitions are added to the step here, in this order. The row
            // definitions reach the step only as children of the ResourceSeizes group.
            base.Bw().Add(ownerType);
            base.Bw().Add(ownerObject);
            base.Bw().Add(resourceSeizes);
            base.Bw().Add(mustSimultaneouslySeize);
            base.Bw().Add(seizedResourcesFilterTypeDefinition);
            base.Bw().Add(seizedResourcesFilterToken);
            base.Bw().Add(seizedResourcesFilterTask);
            base.Bw().Add(useStrictListReferencing);
            base.Bw().Add(seizeConstraintLogic);
            base.Bw().Add(immediatelyTrySeize);
            base.Bw().Add(seizeOperationResources);
        }
        /// <summary>
        /// Every instance created by this step is a SeizeStepInstance built from the given name and HXo.
        /// </summary>
        public override global::App.Model.ObjectInstance CreateInstance(string name)
        {
            return new SeizeStepInstance(name, this.HXo);
        }
    }
}

namespace Steps
{
    /// <summary>
    /// A placed Seize step: the owner asks for the resources each row of ResourceSeizes names.
    /// The rows are read into one seize request (one requirement per row), each requirement gets
    /// an availability checker, and the token goes on once every requirement has ended. While
    /// units are missing the checkers keep wait states on the candidate resources and the token
    /// stays parked here, as a waiting step leaves it; the resource's capacity tracker calls the
    /// checkers back when capacity frees. The seized units are recorded on the owner by
    /// SeizeUnits, where the Release step finds them.
    /// </summary>
    internal class SeizeStepInstance : global::App.Facility.DefinitionBase<SeizeStep>
    {
        /// <summary>
        /// Bound once by BindToPropertyInstances. A field stays null when no property of that name
        /// is found or the one found has another type, because each lookup ends in an as cast.
        /// </summary>
        private global::App.Storage.EnumPropertyItem ownerType;
        private global::App.Elements.ObjectReferenceProperty ownerObject;
        private global::App.Properties.RepeatGroup resourceSeizes;
        private global::App.Storage.BooleanProperty mustSimultaneouslySeize;
        private global::App.Storage.EnumPropertyItem seizedResourcesFilterType;
        private global::App.Storage.ExpressionProperty seizedResourcesFilterToken;
        private global::App.Storage.ExpressionProperty seizedResourcesFilterTask;
        private global::App.Storage.BooleanProperty immediatelyTrySeize;

        public SeizeStepInstance(string name, global::AgentStatistics.ModelContext context) : base(name, context)
        {
        }

        /// <summary>
        /// Looks each property up by the exact name the SeizeStep constructor declared, restricted
        /// to definition-origin rules, and only then lets the base class bind its own properties.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            ownerType = propertyGroup.FindProperty(p => p.Name == "OwnerType", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.EnumPropertyItem;
            ownerObject = propertyGroup.FindProperty(p => p.Name == "OwnerObject", global::App.Bindings.RuleOrigin.Definition) as global::App.Elements.ObjectReferenceProperty;
            resourceSeizes = propertyGroup.FindProperty(p => p.Name == "ResourceSeizes", global::App.Bindings.RuleOrigin.Definition) as global::App.Properties.RepeatGroup;
            mustSimultaneouslySeize = propertyGroup.FindProperty(p => p.Name == "MustSimultaneouslySeize", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.BooleanProperty;
            seizedResourcesFilterType = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterType", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.EnumPropertyItem;
            seizedResourcesFilterToken = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterToken", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.ExpressionProperty;
            seizedResourcesFilterTask = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterTask", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.ExpressionProperty;
            immediatelyTrySeize = propertyGroup.FindProperty(p => p.Name == "ImmediatelyTrySeize", global::App.Bindings.RuleOrigin.Definition) as global::App.Storage.BooleanProperty;
            base.BindToPropertyInstances();
        }

        /// <summary>The OwnerType property, whose text StepBuilder.AddSeize sets.</summary>
        public global::App.Storage.EnumPropertyItem GetOwnerType() => ownerType;

        /// <summary>The ResourceSeizes rows, which StepBuilder.AddSeize fills.</summary>
        public global::App.Properties.RepeatGroup GetResourceSeizes() => resourceSeizes;

        /// <summary>
        /// Resolves the owner, builds one pooled seize request from the ResourceSeizes rows and
        /// hands it to a SeizeStepRequest. The token leaves directly from here only when there is
        /// no owner or when no requirement was enqueued.
        /// </summary>
        public override void Execute(global::App.Tokens.TokenRunSpace token)
        {
            global::App.Facility.ObjectRunSpace owner = global::App.Bindings.ElementResolver.ResolveElementFromObject<global::App.Facility.ObjectRunSpace>(token, ownerType, ownerObject, false, false);
            if (owner == null)
            {
                // With no owner nothing can be seized, so the token goes on at once and no request
                // is created. Passing false, as at the empty-request exit below, marks the token
                // as going on within this call rather than resuming.
                PrimaryExit.A(token, false);
                return;
            }

            // The request comes from the run space's release handler and carries the owner
            // together with the filter type, token and task properties. It is disposed either
            // below when empty or in OnCheckerEnded once every checker has ended.
            global::Containers.SeizeRequest request = ((global::App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetReleaseHandler().CreateRequest(token, owner, seizedResourcesFilterType, seizedResourcesFilterToken, seizedResourcesFilterTask, false);
            // Rows are counted and read for this token against its ParentObjectRunSpace2.
            int rowCount = resourceSeizes.GetRowCount(token, token.ParentObjectRunSpace2, (global::App.Elements.ElementRunSpace)null);
            for (int row = 0; row < rowCount; row++)
            {
                // The slot indexes follow the order the step adds the row's properties.
                using (global::App.Bindings.TableCellCursor cursor = resourceSeizes.GetRow(row, token, token.ParentObjectRunSpace2, (global::App.Elements.ElementRunSpace)null, global::App.Definitions.DefinitionKind.Instance))
                {
                    // The arguments follow TryEnqueueFromProperties' parameter order, not slot
                    // order. OnSeizedProcess (slot 16) comes before slots 10 to 15, four
                    // parameters receive Empty slots, and the row index and true close the call.
                    // Afterward, request.PoolIndex serves as the count of requirements enqueued,
                    // both in the empty check below and in SeizeStepRequest.
                    request.TryEnqueueFromProperties(null,
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(0),
                        cursor.GetSlot<global::App.Properties.ObjectNameProperty>(1),
                        cursor.GetSlot<global::App.Expressions2.ViewBinding>(2),
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(3),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(4),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(5),
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(6),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(7),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(8),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(9),
                        global::App.Bindings.ResolvedSlot<global::App.Storage.EnumPropertyItem>.Empty,
                        global::App.Bindings.ResolvedSlot<global::App.Storage.ExpressionProperty>.Empty,
                        global::App.Bindings.ResolvedSlot<global::App.Storage.ExpressionProperty>.Empty,
                        cursor.GetSlot<global::App.Elements.ObjectReferenceProperty>(16),
                        global::App.Bindings.ResolvedSlot<global::App.Elements.ObjectReferenceProperty>.Empty,
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(10),
                        cursor.GetSlot<global::App.Facility.NodeNameProperty>(11),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(12),
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(13),
                        cursor.GetSlot<global::App.Storage.EnumPropertyItem>(14),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(15),
                        cursor.GetSlot<global::App.Elements.ObjectReferenceProperty>(17),
                        cursor.GetSlot<global::App.Storage.ExpressionProperty>(18),
                        row, true);
                }
            }

            // Nothing to seize: the request goes back to the pool and the token goes on at once.
            if (request.PoolIndex == 0)
            {
                request.Dispose();
                PrimaryExit.A(token, false);
                return;
            }

            // A missing MustSimultaneouslySeize counts as false and a missing ImmediatelyTrySeize
            // as true, matching the defaults the step declares.
            bool simultaneous = mustSimultaneouslySeize != null && mustSimultaneouslySeize.EvaluateBoolean(token, token.ParentObjectRunSpace2);
            bool tryNow = immediatelyTrySeize == null || immediatelyTrySeize.EvaluateBoolean(token, token.ParentObjectRunSpace2);
            // The SeizeStepRequest is not kept by the step. Each checker it creates is constructed
            // with it, and from then on it sends the token on by itself.
            new SeizeStepRequest(this, token, owner, request, simultaneous).Start(tryNow);
        }

        /// <summary>
        /// One token's pass through the step: the checkers of its requirements and the units asked
        /// of resources and not yet seized. When every checker has ended the request is returned
        /// and the token leaves by the primary exit.
        /// </summary>
        private sealed class SeizeStepRequest : global::App.FunctionBases.IResourceRequestContext
        {
            private readonly SeizeStepInstance step;
            private readonly global::App.Tokens.TokenRunSpace token;
            private readonly global::App.Facility.ObjectRunSpace owner;
            private readonly global::Containers.SeizeRequest request;
            /// <summary>
            /// True only when simultaneous seizing was asked for and there are at least two
            /// requirements, for example PoolIndex 3 with MustSimultaneouslySeize true. With
            /// PoolIndex 1 it stays false whatever the property says.
            /// </summary>
            private readonly bool combined;
            private readonly System.Collections.Generic.List<global::App.FunctionBases.ResourceAvailabilityChecker> checkers = new System.Collections.Generic.List<global::App.FunctionBases.ResourceAvailabilityChecker>();
            /// <summary>
            /// Units asked of each resource and not yet seized in the current pass. BeginRelease
            /// clears it, RequestUnits adds to it, and OnResourceSeized subtracts, dropping entries
            /// that reach zero or below.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<global::App.Facility.ObjectRunSpace, double> pendingAmounts = new System.Collections.Generic.Dictionary<global::App.Facility.ObjectRunSpace, double>();
            /// <summary>
            /// Count of checkers that have finished or been cancelled. It is compared with
            /// request.PoolIndex, which equals the number of checkers Start creates.
            /// </summary>
            private int endedCount;
            /// <summary>
            /// Stays false while Start runs, so a checker that ends inside Start sends the token on
            /// with false instead of resuming it.
            /// </summary>
            private bool started;
            /// <summary>
            /// Set when the last checker ends. It blocks a second exit for the same token and makes
            /// CanProcessRelease return false from then on.
            /// </summary>
            private bool done;

            public SeizeStepRequest(SeizeStepInstance step, global::App.Tokens.TokenRunSpace token, global::App.Facility.ObjectRunSpace owner, global::Containers.SeizeRequest request, bool simultaneous)
            {
                this.step = step;
                this.token = token;
                this.owner = owner;
                this.request = request;
                this.combined = simultaneous && request.PoolIndex > 1;
            }

            /// <summary>
            /// Activates one checker per requirement, then either seizes what is free now (all
            /// together or not at all when the rows must be seized simultaneously) or only waits.
            /// </summary>
            public void Start(bool tryNow)
            {
                // All checkers are created before any is activated, so CheckerCount and Checkers
                // already list every requirement when the first activation runs. Checker i serves
                // request.Requests[i].
                for (int i = 0; i < request.PoolIndex; i++)
                {
                    global::App.FunctionBases.ResourceAvailabilityChecker checker = new global::App.FunctionBases.ResourceAvailabilityChecker(this);
                    checkers.Add(checker);
                }
                for (int i = 0; i < checkers.Count; i++)
                    checkers[i].Activate(request.Requests[i]);

                if (tryNow)
                {
                    if (combined)
                    {
                        // One BeginRelease for the whole combined pass, so the units every checker
                        // asks for add up in the same map while CompleteAll runs. If any checker
                        // cannot allocate, nothing is resolved and every checker registers wait
                        // states instead.
                        BeginRelease();
                        if (CompleteAll())
                            ProcessAllReleased();
                        else
                            foreach (global::App.FunctionBases.ResourceAvailabilityChecker checker in checkers)
                                checker.RegisterWaitStates();
                    }
                    else
                    {
                        // Separate seizing walks a copy of the list, one checker at a time. Each
                        // checker allocates and resolves what it can, starting from a cleared
                        // pending map, so units counted for one requirement do not carry into the
                        // next.
                        foreach (global::App.FunctionBases.ResourceAvailabilityChecker checker in checkers.ToArray())
                        {
                            BeginRelease();
                            checker.TryAllocate();
                            checker.ResolveCandidates();
                        }
                    }
                }
                else
                {
                    // When not trying at once, every checker only registers wait states, and any
                    // seize comes later through a capacity callback.
                    foreach (global::App.FunctionBases.ResourceAvailabilityChecker checker in checkers)
                        checker.RegisterWaitStates();
                }
                // From here on an ending checker was called back by a resource, so the token
                // resumes rather than going on within this step's call.
                started = true;
            }

            public global::App.Facility.ObjectRunSpace AssociatedObject() => owner;

            public global::App.Tokens.TokenRunSpace Token() => token;

            /// <summary>The token named by the Token filter, which the seize is recorded against.</summary>
            public global::App.Tokens.TokenRunSpace OwnerToken() => request.Holder;

            /// <summary>The task named by the Task filter; null records the seize on the token's own task.</summary>
            public global::StepDefinitions.Entity2 Entity() => request.Selection;

            /// <summary>The step's constraint logic rows are not applied; no constraints.</summary>
            public global::Constraints.ConstraintManager ForcedSchedule() => null;

            /// <summary>
            /// Only a resource that already has a pending entry is adjusted. For example, 3 pending
            /// minus 2 units per resource leaves 1, while 2 pending minus 2 removes the entry, so
            /// GetPendingAmount then returns 0 for it.
            /// </summary>
            public void OnResourceSeized(global::App.Facility.ObjectRunSpace resource, global::App.Expressions2.ConstraintFilter filter, global::Containers.SeizeResourceRequirement requirement)
            {
                // The units asked of the resource are now held, so they are no longer pending.
                double pending;
                if (pendingAmounts.TryGetValue(resource, out pending))
                {
                    pending -= requirement.GetUnitsPerResource(resource, filter);
                    if (pending > 0d)
                        pendingAmounts[resource] = pending;
                    else
                        pendingAmounts.Remove(resource);
                }
            }

            /// <summary>
            /// Adds to the resource's pending total. A missing entry reads as 0 through
            /// TryGetValue, so asking for 2 and then 3 units of one resource leaves 5 pending.
            /// </summary>
            public void RequestUnits(global::App.Facility.ObjectRunSpace resource, int units)
            {
                double pending;
                pendingAmounts.TryGetValue(resource, out pending);
                pendingAmounts[resource] = pending + units;
            }

            /// <summary>
            /// Returns 0 both for a resource never asked of and for one whose pending units have
            /// all been seized.
            /// </summary>
            public double GetPendingAmount(global::App.Facility.ObjectRunSpace resource)
            {
                double pending;
                return pendingAmounts.TryGetValue(resource, out pending) ? pending : 0d;
            }

            /// <summary>
            /// Becomes false once the token has left the step, so checkers can tell the request has
            /// finished.
            /// </summary>
            public bool CanProcessRelease() => !done;

            /// <summary>A new pass over the resources starts with nothing asked of them.</summary>
            public void BeginRelease() => pendingAmounts.Clear();

            public bool IsCombined() => combined;

            public int CheckerCount() => checkers.Count;

            public System.Collections.Generic.IList<global::App.FunctionBases.ResourceAvailabilityChecker> Checkers() => checkers;

            /// <summary>True when every requirement can be met now.</summary>
            public bool CompleteAll()
            {
                bool all = true;
                foreach (global::App.FunctionBases.ResourceAvailabilityChecker checker in checkers)
                    all &= checker.TryAllocate();
                return all;
            }

            /// <summary>Seizes for every requirement together.</summary>
            public void ProcessAllReleased()
            {
                // Resolves on a copy of the list, in checker order, so the loop does not depend on
                // the list while checkers call back into this request.
                foreach (global::App.FunctionBases.ResourceAvailabilityChecker checker in checkers.ToArray())
                    checker.ResolveCandidates();
            }

            /// <summary>
            /// This request tracks no resource states and does not wait on state changes; waiting
            /// rests on the wait states the checkers register.
            /// </summary>
            public bool TracksResourceStates() => false;

            public bool WaitsForStateChanges() => false;

            /// <summary>
            /// Finishing and cancelling are counted alike: either way the checker has ended, and
            /// only the count decides when the token leaves.
            /// </summary>
            public void OnFinished() => OnCheckerEnded();

            public void OnCancelled() => OnCheckerEnded();

            /// <summary>
            /// When the last checker ends the request goes back to the pool and the token leaves
            /// by the primary exit, at once when nothing had to wait, else as a resumed token.
            /// </summary>
            private void OnCheckerEnded()
            {
                endedCount++;
                // Returns on calls after the exit and until as many checkers have ended as
                // requirements were enqueued. With 3 requirements, the first two calls return here
                // and the third completes the step.
                if (done || endedCount < request.PoolIndex)
                    return;
                done = true;
                // The request is disposed before the exit, so it is back in the pool before the
                // token moves on.
                request.Dispose();
                // The started flag decides whether the token goes on within Start's call or leaves
                // as a resumed token.
                step.PrimaryExit.A(token, started);
            }
        }
    }
}
