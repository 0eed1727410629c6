/*
 * Defines the regulator element in three steps: a definition that declares its editable properties
 * and runtime state variables, an element instance that holds those properties, and expression
 * functions that read the runtime RegulatorBlock. Create fetches the cached RegulatorDefinition
 * for a model and calls CreateInstance, which builds a RegulatorElement2. When a model is loaded,
 * GetPropertyForLoad maps property names from older stored data onto current names before falling
 * back to the base lookup. RegulatorElement2 must have run BindPropertyInstanceReferences before
 * its accessors or GetUnits are used, because that method is the only place its property fields
 * are assigned.
 */
using System;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Model;
using App.Storage;
using Csv;
using Engine;
using PropertyGrid;
using W;
using IRunSpaceContext = AutoCompleteProviders.IRunSpaceContext;

namespace App.Facility
{
    #region DefinitionClasses

    /// <summary>
    /// Native Regulator definition class. 
    /// </summary>

    internal class RegulatorDefinition : ElementDefinitionBase
    {
        #region Standard Dorvetec code

        /// <summary>
        /// The constructor builds eleven property definitions and nine state definitions and
        /// registers them. Enum defaults come from ToString on enum members, so renaming a member
        /// also changes the stored default text. RegulatorElement2 binds exactly eleven properties
        /// by position, the same count added here. If you add, remove or reorder properties, change
        /// that binding method to match.
        /// </summary>
        public RegulatorDefinition(
           ModelContext model)
            : base("Regulator", model)
        {
            this.n(ResourceStrings.iw());
            // This enum property is the unit selector. The maximum flow rate expression and the
            // CurrentMaximumFlowRate state variable both refer to it, the state variable by the
            // literal name "FlowRateUnitType".
            var pInitialMaxFlowRateUnitType = new EnumPropertyDefinition("FlowRateUnitType", typeof(FlowRateUnitType));
            pInitialMaxFlowRateUnitType.DisplayName = ResourceStrings.aDu();
            pInitialMaxFlowRateUnitType.Description = ResourceStrings.aDU();
            pInitialMaxFlowRateUnitType.DefaultString = FlowRateUnitType.VolumeFlowRate.ToString();
            pInitialMaxFlowRateUnitType.CategoryName = ResourceStrings.cs();

            // The default is the expression text "0.0", not a number, so the editor stores and
            // shows it as an expression.
            var pInitialMaximumFlowRate = new ExpressionPropertyDefinition("InitialMaximumFlowRate");
            pInitialMaximumFlowRate.DisplayName = ResourceStrings.adA();
            pInitialMaximumFlowRate.Description = ResourceStrings.aDz();
            pInitialMaximumFlowRate.DefaultString = "0.0";
            // Links the rate expression to the unit selector above, so the selected unit type
            // applies to values entered here.
            pInitialMaximumFlowRate.SetUnitTypeProperty(pInitialMaxFlowRateUnitType);
            pInitialMaximumFlowRate.CategoryName = ResourceStrings.cs();

            // The default "1.0" leaves the output unchanged when the yield factor is applied as a
            // multiplier. It is the only initial-value property here without a unit link.
            var pInitialOutputYieldFactor = new ExpressionPropertyDefinition("InitialOutputYieldFactor");
            pInitialOutputYieldFactor.DisplayName = ResourceStrings.adB();
            pInitialOutputYieldFactor.Description = ResourceStrings.ada();
            pInitialOutputYieldFactor.DefaultString = "1.0";
            pInitialOutputYieldFactor.CategoryName = ResourceStrings.cs();

            // This reference is optional. It is not required, its default is empty and no default
            // entity is substituted, so a regulator can be saved without naming an output entity
            // type.
            var pInitialDesiredOutputEntityType = new ObjectInstanceReferenceProperty("InitialDesiredOutputEntityType");
            pInitialDesiredOutputEntityType.DisplayName = ResourceStrings.aDY();
            pInitialDesiredOutputEntityType.Description = ResourceStrings.aDx();
            pInitialDesiredOutputEntityType.RequiredValue = false;
            pInitialDesiredOutputEntityType.DefaultString = string.Empty;
            pInitialDesiredOutputEntityType.UseDefaultEntity = false;
            pInitialDesiredOutputEntityType.CategoryName = ResourceStrings.cs();

            // Its category differs from the initial-value properties above. Its numeric value
            // drives the switch on the ranking expression that follows.
            var pInputFlowQueueRankingRule = new EnumPropertyDefinition("FlowRequestRankingRule", typeof(QueueRanking));
            pInputFlowQueueRankingRule.DisplayName = ResourceStrings.aDX();
            pInputFlowQueueRankingRule.Description = ResourceStrings.aDw();
            pInputFlowQueueRankingRule.DefaultString = QueueRanking.FirstInFirstOut.ToString();
            pInputFlowQueueRankingRule.CategoryName = ResourceStrings.Df();

            // Visible or active only when the ranking rule's numeric value meets the switch
            // condition set on the following lines (> 1). FirstInFirstOut, the default, is
            // therefore expected to sit below that value.
            var pInputFlowQueueRankingCustomExpression = new ExpressionPropertyDefinition("FlowRequestRankingExpression");
            pInputFlowQueueRankingCustomExpression.DisplayName = ResourceStrings.aDW();
            pInputFlowQueueRankingCustomExpression.Description = ResourceStrings.aDv();
            pInputFlowQueueRankingCustomExpression.DefaultString = "Entity.Priority";
            pInputFlowQueueRankingCustomExpression.ParentProperty = pInputFlowQueueRankingRule;
            pInputFlowQueueRankingCustomExpression.HXa = pInputFlowQueueRankingRule;
            pInputFlowQueueRankingCustomExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
            pInputFlowQueueRankingCustomExpression.d(1d);
            pInputFlowQueueRankingCustomExpression.RequiredValue = false;

            // The control strategy is the parent switch for the merge matching rule, the
            // allocation rule and the proportion expression below. Its default is SingleFlow.
            var pInputFlowControlStrategy = new EnumPropertyDefinition("InputFlowControlMode", typeof(RegulatorInputFlowStrategy));
            pInputFlowControlStrategy.DisplayName = ResourceStrings.adC();
            pInputFlowControlStrategy.Description = ResourceStrings.adb();
            pInputFlowControlStrategy.DefaultString = RegulatorInputFlowStrategy.SingleFlow.ToString();
            pInputFlowControlStrategy.CategoryName = ResourceStrings.Df();

            // This and the allocation rule below are set up like the ranking expression, but they
            // use the Equal condition against the control strategy with the value 1. They
            // therefore depend on one specific strategy value, not on a range of values.
            var pInputFlowMergeMatchingRule = new EnumPropertyDefinition("FlowMergeMatchingRule", typeof(RegulatorMergeMatchingRule));
            pInputFlowMergeMatchingRule.DisplayName = ResourceStrings.aDs();
            pInputFlowMergeMatchingRule.Description = ResourceStrings.aDS();
            pInputFlowMergeMatchingRule.DefaultString = RegulatorMergeMatchingRule.AnyEntityType.ToString();
            pInputFlowMergeMatchingRule.ParentProperty = pInputFlowControlStrategy;
            pInputFlowMergeMatchingRule.HXa = pInputFlowControlStrategy;
            pInputFlowMergeMatchingRule.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pInputFlowMergeMatchingRule.d(1d);

            var pInputFlowMergeAllocationRule = new EnumPropertyDefinition("FlowMergeAllocationRule", typeof(RegulatorMergeAllocationRule));
            pInputFlowMergeAllocationRule.DisplayName = ResourceStrings.aDr();
            pInputFlowMergeAllocationRule.Description = ResourceStrings.aDR();
            pInputFlowMergeAllocationRule.DefaultString = RegulatorMergeAllocationRule.ProportionalBasedOnInflowRates.ToString();
            pInputFlowMergeAllocationRule.ParentProperty = pInputFlowControlStrategy;
            pInputFlowMergeAllocationRule.HXa = pInputFlowControlStrategy;
            pInputFlowMergeAllocationRule.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pInputFlowMergeAllocationRule.d(1d);

            // This property is nested one step deeper than the two rules above. ParentProperty is
            // the control strategy, HXa points at the allocation rule, and Equal is paired with 2
            // instead of 1. It is optional with an empty default, so it has no value until it is
            // filled in.
            var pInputFlowMergeProportionalExpression = new ExpressionPropertyDefinition("FlowMergeProportionExpression");
            pInputFlowMergeProportionalExpression.DisplayName = ResourceStrings.aDt();
            pInputFlowMergeProportionalExpression.Description = ResourceStrings.aDT();
            pInputFlowMergeProportionalExpression.RequiredValue = false;
            pInputFlowMergeProportionalExpression.DefaultString = string.Empty;
            pInputFlowMergeProportionalExpression.ParentProperty = pInputFlowControlStrategy;
            pInputFlowMergeProportionalExpression.HXa = pInputFlowMergeAllocationRule;
            pInputFlowMergeProportionalExpression.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pInputFlowMergeProportionalExpression.d(2d);

            // The setting is an enum over BooleanType, but its default is bool.TrueString
            // ("True"). The enum name text therefore has to parse as "True".
            var pInitiallyEnabled = new EnumPropertyDefinition("InitiallyEnabled", typeof(BooleanType));
            pInitiallyEnabled.DisplayName = ResourceStrings.aDZ();
            pInitiallyEnabled.Description = ResourceStrings.aDy();
            pInitiallyEnabled.DefaultString = bool.TrueString;
            pInitiallyEnabled.CategoryName = ResourceStrings.cP();

            // The order of these Add calls is the order BindPropertyInstanceReferences walks with
            // fixed casts. Moving one line shifts every later offset.
            base.Bw().Add(pInitialMaxFlowRateUnitType);
            base.Bw().Add(pInitialMaximumFlowRate);
            base.Bw().Add(pInitialOutputYieldFactor);
            base.Bw().Add(pInitialDesiredOutputEntityType);
            base.Bw().Add(pInputFlowQueueRankingRule);
            base.Bw().Add(pInputFlowQueueRankingCustomExpression);
            base.Bw().Add(pInputFlowControlStrategy);
            base.Bw().Add(pInputFlowMergeMatchingRule);
            base.Bw().Add(pInputFlowMergeAllocationRule);
            base.Bw().Add(pInputFlowMergeProportionalExpression);
            base.Bw().Add(pInitiallyEnabled);

            // The flow request queue is the only state here built as a queue definition of
            // FlowTransfer2 items. It is the only one marked removable.
            var sv_FlowRequestQueue = new QueueDefinition<FlowTransfer2>("FlowRequestQueue", QueueStateType.RegulatorFlowRequestQueue);
            sv_FlowRequestQueue.CanRemove = true;
            sv_FlowRequestQueue.Description = ResourceStrings.aDV();

            var sv_CurrentMaximumFlowRate = new StateVariable2("CurrentMaximumFlowRate", false, false, NumericDataType.Real);
            // The unit link is made by name. It must stay equal to the name given to the unit
            // selector property, or the state variable loses its unit type.
            sv_CurrentMaximumFlowRate.SetUnitTypePropertyName("FlowRateUnitType");
            sv_CurrentMaximumFlowRate.Description = ResourceStrings.aDn();

            var sv_CurrentOutputYieldFactor = new StateVariable2("CurrentOutputYieldFactor", false, false, NumericDataType.Real);
            sv_CurrentOutputYieldFactor.Description = ResourceStrings.aDO();

            var sv_Enabled = new StateVariable2("Enabled", false, false, NumericDataType.Boolean);
            sv_Enabled.Description = ResourceStrings.aDq();

            // The four flow rates come in pairs: volume in and out, then weight in and out. Each
            // pair gets its unit through SetUnitType instead of through the property-name link
            // used for the maximum flow rate.
            var sv_CurrentVolumeFlowIn = new RateProperties("CurrentVolumeFlowIn", true, false);
            sv_CurrentVolumeFlowIn.Description = ResourceStrings.aDo();
            sv_CurrentVolumeFlowIn.SetUnitType(UnitType.Volume);

            var sv_CurrentVolumeFlowOut = new RateProperties("CurrentVolumeFlowOut", true, false);
            sv_CurrentVolumeFlowOut.Description = ResourceStrings.aDP();
            sv_CurrentVolumeFlowOut.SetUnitType(UnitType.Volume);

            var sv_CurrentWeightFlowIn = new RateProperties("CurrentWeightFlowIn", true, false);
            sv_CurrentWeightFlowIn.Description = ResourceStrings.aDp();
            sv_CurrentWeightFlowIn.SetUnitType(UnitType.Weight);

            var sv_CurrentWeightFlowOut = new RateProperties("CurrentWeightFlowOut", true, false);
            sv_CurrentWeightFlowOut.Description = ResourceStrings.aDQ();
            sv_CurrentWeightFlowOut.SetUnitType(UnitType.Weight);

            var sv_CurrentDesiredOutputEntityType = new ElementReferenceProperty2("CurrentDesiredOutputEntityType", false, false, EntityDefinition.GetFromContext(HXo));
            sv_CurrentDesiredOutputEntityType.Description = ResourceStrings.aDN();

            // State definitions are passed in the same order they were created, queue first and
            // desired output entity type last.
            base.GetStates().b(sv_FlowRequestQueue);
            base.GetStates().b(sv_CurrentMaximumFlowRate);
            base.GetStates().b(sv_CurrentOutputYieldFactor);
            base.GetStates().b(sv_Enabled);
            base.GetStates().b(sv_CurrentVolumeFlowIn);
            base.GetStates().b(sv_CurrentVolumeFlowOut);
            base.GetStates().b(sv_CurrentWeightFlowIn);
            base.GetStates().b(sv_CurrentWeightFlowOut);
            base.GetStates().b(sv_CurrentDesiredOutputEntityType);

            // This runs after every state definition is registered and after the unit-type name
            // link was set on this variable.
            sv_CurrentMaximumFlowRate.Refresh(ReferenceKind.Indirect);
        }

        /// <summary>
        /// Every instance created here gets private scope. The definition passed in is this object,
        /// which RegulatorElement2 later uses to bind its properties.
        /// </summary>
        public override ObjectInstance CreateInstance(
            string initialName)
        {
            return new RegulatorElement2(this, initialName, ElementScope.Private);
        }

        /// <summary>
        /// Goes through the cached definition for the given model rather than constructing a new
        /// RegulatorDefinition. The cast succeeds because CreateInstance above always returns a
        /// RegulatorElement2.
        /// </summary>
        public static RegulatorElement2 Create(
            string initialName, ModelContext model)
        {
            return (RegulatorElement2)ElementDefinitionBase.GetCachedDefinition(typeof(RegulatorDefinition), model).CreateInstance(initialName);
        }
        #endregion

        #region ElementDefinitionBase abstracts
        /// <summary>
        /// These two overrides pair the definition with its element class and its runtime block
        /// class. CreateElementRunSpace in RegulatorElement2 builds the same RegulatorBlock type.
        /// </summary>
        public override Type ElementType { get { return typeof(RegulatorElement2); } }
        public override Type RunSpaceType { get { return typeof(RegulatorBlock); } }
        #endregion
        #region Translate old properties
        /// <summary>
        /// The renames are checked against the stored data version, oldest threshold first, and the
        /// first match returns. For example, data at version 60 that names "InputFlowStrategy"
        /// resolves to "InputFlowControlMode". The same name at version 61 or later skips every
        /// block and goes to the base lookup.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(string propertyName, LoadContext loadContext)
        {
            long dbVersion = loadContext.L();
            //
            //  Translate old property names to properties on this version of the element.
            //

            if (dbVersion < 61)
            {
                // Both older spellings of the control strategy lead to the same current property,
                // but only for data older than version 61.
                if (NameComparer.a(propertyName, "InputFlowStrategy")
                    || NameComparer.a(propertyName, "InputFlowControlStrategy"))
                    return this.Bw().A("InputFlowControlMode", RuleOrigin.Cod);
            }

            if (dbVersion < 62)
            {
                // The three version-62 blocks map separate groups of old names. A version-61 file
                // naming "InputFlowMergeAllocationRule" passes the first block and matches the
                // second, resolving to "FlowMergeAllocationRule".
                if (NameComparer.a(propertyName, "MergeMatchingRule")
                    || NameComparer.a(propertyName, "InputFlowMergeMatchingRule"))
                    return this.Bw().A("FlowMergeMatchingRule", RuleOrigin.Cod);
            }

            if (dbVersion < 62)
            {
                if (NameComparer.a(propertyName, "MergeAllocationRule")
                    || NameComparer.a(propertyName, "InputFlowMergeAllocationRule"))
                    return this.Bw().A("FlowMergeAllocationRule", RuleOrigin.Cod);
            }

            if (dbVersion < 62)
            {
                // Only one old name maps here. The shorter form without the "InputFlow" prefix has
                // no translation in this method.
                if (NameComparer.a(propertyName, "InputFlowMergeProportionalExpression"))
                    return this.Bw().A("FlowMergeProportionExpression", RuleOrigin.Cod);
            }

            if (dbVersion < 66)
            {
                // This rename has the highest threshold. Data from version 62 through 65 that
                // names "OutputFlowEntityType" still resolves to "InitialDesiredOutputEntityType".
                if (NameComparer.a(propertyName, "OutputFlowEntityType"))
                    return this.Bw().A("InitialDesiredOutputEntityType", RuleOrigin.Cod);
            }

            // Any name not matched above, including current names, goes to the base lookup
            // unchanged.
            return base.GetPropertyForLoad(propertyName, loadContext);
        }

        #endregion

        #region Function implementations

        /// <summary>
        /// Function <c>OutputFlowReceivers.NumberItems</c> returns the number of items in the collection. 
        /// </summary>
        [FunctionNamespace("OutputFlowReceivers", 9)]
        [ElementFunction("OutputFlowReceivers.NumberItems")]
        public static ExpressionValue CountItems(ElementRunSpace instance, IRunSpaceContext iInvocationContext)
        {
            // Converts the block's integer branch count to double before wrapping it, so a
            // regulator with 3 branches yields 3.0 to expressions.
            return (ExpressionValue)(double)((RegulatorBlock)instance).BranchCount;
        }

        /// <summary>
        /// Function <c>OutputFlowReceivers.FirstItem</c> returns the first item in the collection.
        /// </summary>
        [ElementFunction("OutputFlowReceivers.FirstItem", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static ExpressionValue GetFirstItem(ElementRunSpace instance, IRunSpaceContext iInvocationContext)
        {
            RegulatorBlock runSpace = (RegulatorBlock)instance;
            // With no branches, the function returns the ElementReferenceValue fallback instead of
            // reading position 0.
            if (runSpace.BranchCount > 0)
            {
                return (ExpressionValue)(ElementRunSpace)runSpace.GetBranchEntity(0);
            }
            else
                return ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// Function <c>OutputFlowReceivers.LastItem</c> returns the last item in the collection.
        /// </summary>
        [ElementFunction("OutputFlowReceivers.LastItem", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static ExpressionValue GetLastItem(ElementRunSpace instance, IRunSpaceContext iInvocationContext)
        {
            RegulatorBlock runSpace = (RegulatorBlock)instance;
            if (runSpace.BranchCount > 0)
            {
                // Reads position BranchCount − 1. With 4 branches, that is position 3, the same
                // entity ItemAtIndex(4) returns.
                return (ExpressionValue)(ElementRunSpace)runSpace.GetBranchEntity(runSpace.BranchCount - 1);
            }
            else
                return ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// Function <c>OutputFlowReceivers.ItemAtIndex</c> returns the item at the given index.
        /// </summary>
        [ElementFunction("OutputFlowReceivers.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(EntityDefinition))]
        public static ExpressionValue GetItemAtIndex(ElementRunSpace instance, IRunSpaceContext iInvocationContext, ExpressionValue[] flowReceiver)
        {
            RegulatorBlock runSpace = (RegulatorBlock)instance;
            // The index is truncated toward zero by the int cast, so 2.7 becomes 2 and 0.5 becomes
            // 0. The value 0 then fails the range check below.
            int index = (int)flowReceiver[0].GetNumber();
            // Valid indexes run from 1 to BranchCount. With 3 branches, index 3 is accepted and
            // index 4 or 0 is rejected.
            if (index > runSpace.BranchCount || index < 1)
            {
                // The run context decides how an out-of-range index is handled. It either raises
                // an ExpressionException built from a resource format string and the function
                // name, or quietly returns the ElementReferenceValue fallback.
                if (((ElementRunSpace)runSpace).GetRunSpaceContext().IsIndexRangeErrorThrown())
                {
                    throw new ExpressionException(string.Format(ResourceStrings.MV(), "OutputFlowReceivers.ItemAtIndex"));
                }
                else
                    return ExpressionValue.ElementReferenceValue;
            }
            // Subtracting 1 maps the 1-based index onto the block's 0-based branch positions, so
            // index 1 reads position 0.
            return (ExpressionValue)(ElementRunSpace)runSpace.GetBranchEntity(index - 1);
        }

        /// <summary>
        /// Function <c>OutputFlowReceivers.IndexOfItem</c> return the index of the given item.
        /// </summary>
        [ElementFunction("OutputFlowReceivers.IndexOfItem", new string[] { "entity" })]
        public static double GetIndexOfItem(ElementRunSpace instance, IRunSpaceContext iInvocationContext, ExpressionValue[] flowReceiver)
        {
            RegulatorBlock runSpace = (RegulatorBlock)instance;
            // An argument that is not a TravelingEntity becomes null and skips the scan, so the
            // result is 0.
            var runSpaceItem = flowReceiver[0].GetElement() as TravelingEntity;
            if ((object)runSpaceItem != null)
            {
                // This is a linear scan by reference identity. If the same entity appears at
                // several positions, the first one wins.
                for (int index = 0; index < runSpace.BranchCount; index++)
                {
                    if (object.ReferenceEquals(runSpace.GetBranchEntity(index), runSpaceItem))
                    {
                        // Returns a 1-based position, so the result matches what ItemAtIndex
                        // accepts. An entity at position 0 reports 1.
                        return index + 1;
                    }
                }
            }
            // A result of 0 means "not found", which works because valid positions start at 1.
            return 0;
        }

        /// <summary>
        /// Function <c>OutputFlowReceivers.Contains</c> return a boolean value if the item is in the collection.
        /// </summary>
        [ElementFunction("OutputFlowReceivers.Contains", new string[] { "entity" })]
        public static double ContainsItem(ElementRunSpace instance, IRunSpaceContext iInvocationContext, ExpressionValue[] flowReceiver)
        {
            RegulatorBlock runSpace = (RegulatorBlock)instance;
            // This uses the same cast and reference scan as IndexOfItem but returns 1 or 0 instead
            // of the position, stopping at the first match.
            var runSpaceItem = flowReceiver[0].GetElement() as TravelingEntity;
            if ((object)runSpaceItem != null)
            {
                for (int index = 0; index < runSpace.BranchCount; index++)
                {
                    if (object.ReferenceEquals(runSpace.GetBranchEntity(index), runSpaceItem))
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Function <c>CanMergeFlowProportionallyBasedOnLinkWeights</c> returns whether flow can be merged proportionally based on link weights.
        /// </summary>
        [ElementFunction("CanMergeFlowProportionallyBasedOnLinkWeights")]
        public static double CanMergeProportionally(ElementRunSpace instance, IRunSpaceContext iInvocationContext)
        {
            // Converts the block's boolean flag to 1 or 0, the numeric form these functions
            // return.
            return ((RegulatorBlock)instance).UsesLinkWeights ? 1 : 0;
        }
        #endregion
    }

    /// <summary>
    /// This is the design-time regulator instance. It holds eleven property objects taken from its
    /// property group and creates the runtime block for a simulation run.
    /// </summary>
    internal class RegulatorElement2 : Element
    {
        #region Required implementation
        /// <summary>
        /// These fields are assigned only in BindPropertyInstanceReferences. Until that runs, they
        /// and their accessors return null.
        /// </summary>
        private EnumPropertyItem unitTypeProperty;
        private ExpressionProperty maxFlowRateProperty;
        private ExpressionProperty outputYieldFactorProperty;
        private ExpressionProperty flowRequestQueueProperty;
        private EnumPropertyItem flowRateRankingProperty;
        private EntityTypeProperty desiredOutputEntityProperty;
        private EnumPropertyItem flowMergeRuleProperty;
        private EnumPropertyItem flowMergeAllocationProperty;
        private EnumPropertyItem flowMergeProportionProperty;
        private ExpressionProperty inputFlowControlProperty;
        private EnumPropertyItem enabledProperty;

        #region Inputs
        /// <summary>
        /// Each accessor returns its field as it is, without checks. The fields are filled by
        /// position, not by name, so what each one holds depends on the binding order below.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem UnitTypeProperty()
        {
            return unitTypeProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty MaxFlowRateProperty()
        {
            return maxFlowRateProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty OutputYieldFactorProperty()
        {
            return outputYieldFactorProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty FlowRequestQueueProperty()
        {
            return flowRequestQueueProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem FlowRateRankingProperty()
        {
            return flowRateRankingProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public EntityTypeProperty DesiredOutputEntityProperty()
        {
            return desiredOutputEntityProperty;
        }
        #endregion

        #region Outputs
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem FlowMergeRuleProperty()
        {
            return flowMergeRuleProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem FlowMergeAllocationProperty()
        {
            return flowMergeAllocationProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem FlowMergeProportionProperty()
        {
            return flowMergeProportionProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty InputFlowControlProperty()
        {
            return inputFlowControlProperty;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem EnabledProperty()
        {
            return enabledProperty;
        }
        #endregion

        /// <summary>
        /// The constructor passes everything to the base class. The property fields stay unset
        /// until the base class calls BindPropertyInstanceReferences.
        /// </summary>
        public RegulatorElement2(
           RegulatorDefinition parentDefinition,
           string initialName, 
           ElementScope scope)
            : base(parentDefinition, initialName, scope) { }

        /// <summary>
        /// The base class binds its own entries first and returns the offset where this element's
        /// entries begin.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int startIndex)
        {
            startIndex = base.BindPropertyInstanceReferences(startIndex);
            // bind variables one by one, in the same order as instance ctor has loaded them
            unitTypeProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            // Each cast assumes the object type at that offset. If the type does not match, an
            // InvalidCastException is thrown while the element is being bound.
            maxFlowRateProperty = (ExpressionProperty)this.propertyGroup[startIndex++];
            outputYieldFactorProperty = (ExpressionProperty)this.propertyGroup[startIndex++];
            desiredOutputEntityProperty = (EntityTypeProperty)this.propertyGroup[startIndex++];
            flowRateRankingProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            flowRequestQueueProperty = (ExpressionProperty)this.propertyGroup[startIndex++];
            flowMergeRuleProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            flowMergeAllocationProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            flowMergeProportionProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            inputFlowControlProperty = (ExpressionProperty)this.propertyGroup[startIndex++];
            enabledProperty = (EnumPropertyItem)this.propertyGroup[startIndex++];
            // The returned offset has moved eleven places past the base offset. A further override
            // can continue from here.
            return startIndex;
        }
        #endregion
        #region Non required optional implementation


        /// <summary>
        /// Each call creates a new RegulatorBlock for the given context and run, tying this element
        /// to its run-space object.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(
            ObjectRunSpace context,
            SimulationRun run)
        {
            return new RegulatorBlock(context, run, this);
        }
        #endregion
        /// <summary>
        /// Returns a fixed image-list position for this element type.
        /// </summary>
        public override int IconIndex
        {
            get
            {
                return 19;
            }
        }

        /// <summary>
        /// Reads the enum selection of the first bound property and casts its numeric value to
        /// UnitType. This needs BindPropertyInstanceReferences to have run, or the null field
        /// throws a NullReferenceException.
        /// </summary>
        public override UnitType GetUnits()
        {
            return (UnitType)this.UnitTypeProperty().SelectedEnumValue;
        }
    }
    #endregion
}
