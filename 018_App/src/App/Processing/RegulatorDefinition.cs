/*
 * Defines the Regulator element for the model. RegulatorDefinition builds the element's editable
 * properties and runtime states once per model context, and RegulatorInstance holds one element's
 * values and looks them up by position. CreateInstance produces a RegulatorInstance, and that
 * instance's CreateElementRunSpace produces the Regulator run space used during a simulation run.
 * When a model is loaded, GetPropertyForLoad maps several older property names to current ones,
 * depending on the load context. The static ElementFunction methods let expressions read a
 * Regulator's output flow receivers as a one-based list, and read a 1/0 flag for merging by link
 * weights.
 */
using AssociatedObject = App.Facility.ObjectRunSpace;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
namespace App.Processing;

/// <summary>
/// Shared definition for every Regulator element: one set of property and state definitions, plus
/// the expression functions that run against the Regulator run space.
/// </summary>
public class RegulatorDefinition : Q.ElementDefinitionBase {
	/// <summary>
	/// Builds each property definition, links the dependent ones to their controlling enum, and
	/// adds all eleven with ay().Add in a fixed order.
	/// RegulatorInstance.BindPropertyInstanceReferences reads them back in that same order.
	/// </summary>
	public RegulatorDefinition(AgentStatistics.ModelContext context) : base("Regulator", context) {
		l(global::Extensibility.StringResources.iw());
		EnumPropertyDefinition flowRateUnitType = new EnumPropertyDefinition("FlowRateUnitType", typeof(Dorvetec.DorvetecEnums.FlowRateUnitType));
		flowRateUnitType.DisplayName = global::Extensibility.StringResources.aDu();
		flowRateUnitType.Description = global::Extensibility.StringResources.aDU();
		// The default is stored as the enum member's name, produced by casting 8 to
		// FlowRateUnitType and calling ToString, rather than as the number.
		flowRateUnitType.DefaultString = ((Dorvetec.DorvetecEnums.FlowRateUnitType)8).ToString();
		flowRateUnitType.CategoryName = global::Extensibility.StringResources.cs();
		ConditionPropertyDefinition initialMaximumFlowRate = new ConditionPropertyDefinition("InitialMaximumFlowRate");
		initialMaximumFlowRate.DisplayName = global::Extensibility.StringResources.adA();
		initialMaximumFlowRate.Description = global::Extensibility.StringResources.aDz();
		initialMaximumFlowRate.DefaultString = "0.0";
		// Hands the unit-type definition to the maximum flow rate through d. This is the only
		// place a property definition here receives flowRateUnitType as an object.
		initialMaximumFlowRate.d(flowRateUnitType);
		initialMaximumFlowRate.CategoryName = global::Extensibility.StringResources.cs();
		ConditionPropertyDefinition initialOutputYieldFactor = new ConditionPropertyDefinition("InitialOutputYieldFactor");
		initialOutputYieldFactor.DisplayName = global::Extensibility.StringResources.adB();
		initialOutputYieldFactor.Description = global::Extensibility.StringResources.ada();
		initialOutputYieldFactor.DefaultString = "1.0";
		initialOutputYieldFactor.CategoryName = global::Extensibility.StringResources.cs();
		EntityTypeProperty initialDesiredOutputEntityType = new EntityTypeProperty("InitialDesiredOutputEntityType");
		initialDesiredOutputEntityType.DisplayName = global::Extensibility.StringResources.aDY();
		initialDesiredOutputEntityType.Description = global::Extensibility.StringResources.aDx();
		// The desired output entity type may be left blank: no value is required, the default is
		// the empty string, and UseDefaultEntity is off.
		initialDesiredOutputEntityType.RequiredValue = false;
		initialDesiredOutputEntityType.DefaultString = string.Empty;
		initialDesiredOutputEntityType.UseDefaultEntity = false;
		initialDesiredOutputEntityType.CategoryName = global::Extensibility.StringResources.cs();
		EnumPropertyDefinition flowRequestRankingRule = new EnumPropertyDefinition("FlowRequestRankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking));
		flowRequestRankingRule.DisplayName = global::Extensibility.StringResources.aDX();
		flowRequestRankingRule.Description = global::Extensibility.StringResources.aDw();
		flowRequestRankingRule.DefaultString = ((Dorvetec.DorvetecEnums.QueueRanking)0).ToString();
		flowRequestRankingRule.CategoryName = global::Extensibility.StringResources.Df();
		ConditionPropertyDefinition flowRequestRankingExpression = new ConditionPropertyDefinition("FlowRequestRankingExpression");
		flowRequestRankingExpression.DisplayName = global::Extensibility.StringResources.aDW();
		flowRequestRankingExpression.Description = global::Extensibility.StringResources.aDv();
		// The default ranking is an expression string that is evaluated against the entity, not a
		// fixed number.
		flowRequestRankingExpression.DefaultString = "Entity.Priority";
		// The ranking expression depends on flowRequestRankingRule through both ParentProperty and
		// dwx, under SwitchNumericCondition 3 and a(1d). The merge properties below repeat this
		// pattern against inputFlowControlMode.
		flowRequestRankingExpression.ParentProperty = flowRequestRankingRule;
		flowRequestRankingExpression.dwx = flowRequestRankingRule;
		flowRequestRankingExpression.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)3;
		flowRequestRankingExpression.a(1d);
		flowRequestRankingExpression.RequiredValue = false;
		EnumPropertyDefinition inputFlowControlMode = new EnumPropertyDefinition("InputFlowControlMode", typeof(Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy));
		inputFlowControlMode.DisplayName = global::Extensibility.StringResources.adC();
		inputFlowControlMode.Description = global::Extensibility.StringResources.adb();
		inputFlowControlMode.DefaultString = ((Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy)0).ToString();
		inputFlowControlMode.CategoryName = global::Extensibility.StringResources.Df();
		EnumPropertyDefinition flowMergeMatchingRule = new EnumPropertyDefinition("FlowMergeMatchingRule", typeof(Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule));
		flowMergeMatchingRule.DisplayName = global::Extensibility.StringResources.aDs();
		flowMergeMatchingRule.Description = global::Extensibility.StringResources.aDS();
		flowMergeMatchingRule.DefaultString = ((Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule)0).ToString();
		// The matching rule and the allocation rule are configured the same way: parent and dwx
		// are both inputFlowControlMode, with condition 0 and a(1d).
		flowMergeMatchingRule.ParentProperty = inputFlowControlMode;
		flowMergeMatchingRule.dwx = inputFlowControlMode;
		flowMergeMatchingRule.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
		flowMergeMatchingRule.a(1d);
		EnumPropertyDefinition flowMergeAllocationRule = new EnumPropertyDefinition("FlowMergeAllocationRule", typeof(Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule));
		flowMergeAllocationRule.DisplayName = global::Extensibility.StringResources.aDr();
		flowMergeAllocationRule.Description = global::Extensibility.StringResources.aDR();
		flowMergeAllocationRule.DefaultString = ((Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule)0).ToString();
		flowMergeAllocationRule.ParentProperty = inputFlowControlMode;
		flowMergeAllocationRule.dwx = inputFlowControlMode;
		flowMergeAllocationRule.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
		flowMergeAllocationRule.a(1d);
		ConditionPropertyDefinition flowMergeProportionExpression = new ConditionPropertyDefinition("FlowMergeProportionExpression");
		flowMergeProportionExpression.DisplayName = global::Extensibility.StringResources.aDt();
		flowMergeProportionExpression.Description = global::Extensibility.StringResources.aDT();
		flowMergeProportionExpression.RequiredValue = false;
		flowMergeProportionExpression.DefaultString = string.Empty;
		// The proportion expression keeps inputFlowControlMode as its ParentProperty. Its dwx,
		// however, is flowMergeAllocationRule and it uses a(2d), so it is tied to a different enum
		// and value than its siblings.
		flowMergeProportionExpression.ParentProperty = inputFlowControlMode;
		flowMergeProportionExpression.dwx = flowMergeAllocationRule;
		flowMergeProportionExpression.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
		flowMergeProportionExpression.a(2d);
		EnumPropertyDefinition initiallyEnabled = new EnumPropertyDefinition("InitiallyEnabled", typeof(Dorvetec.DorvetecEnums.BooleanType));
		initiallyEnabled.DisplayName = global::Extensibility.StringResources.aDZ();
		initiallyEnabled.Description = global::Extensibility.StringResources.aDy();
		// The BooleanType default is given as the literal name "True", not built from a cast like
		// the other enum defaults.
		initiallyEnabled.DefaultString = "True";
		initiallyEnabled.CategoryName = global::Extensibility.StringResources.cP();
		// The order of these adds must stay in step with the field assignments in
		// RegulatorInstance.BindPropertyInstanceReferences. Inserting or moving a property here
		// needs the same change there.
		ay().Add(flowRateUnitType);
		ay().Add(initialMaximumFlowRate);
		ay().Add(initialOutputYieldFactor);
		ay().Add(initialDesiredOutputEntityType);
		ay().Add(flowRequestRankingRule);
		ay().Add(flowRequestRankingExpression);
		ay().Add(inputFlowControlMode);
		ay().Add(flowMergeMatchingRule);
		ay().Add(flowMergeAllocationRule);
		ay().Add(flowMergeProportionExpression);
		ay().Add(initiallyEnabled);
		// The queue definition is set to allow removal before it is stored under the
		// flowRequestQueue name. Both variables refer to the same object.
		QueueStateDefinition<Outflow.TransferRequest> flowRequestQueueDefinition = new QueueStateDefinition<Outflow.TransferRequest>("FlowRequestQueue", Dorvetec.Containers.QueueStateType.RegulatorFlowRequestQueue);
		flowRequestQueueDefinition.set_CanRemove(true);
		QueueStateDefinition<Outflow.TransferRequest> flowRequestQueue = flowRequestQueueDefinition;
		flowRequestQueue.Description = global::Extensibility.StringResources.aDV();
		// The runtime maximum flow rate is a Real state. Its n call names the unit property by the
		// string "FlowRateUnitType", which must stay identical to the name given to that property
		// above.
		o.EnabledPropertyDefinition currentMaximumFlowRate = new o.EnabledPropertyDefinition("CurrentMaximumFlowRate", false, false, Dorvetec.DorvetecEnums.NumericDataType.Real);
		currentMaximumFlowRate.n("FlowRateUnitType");
		currentMaximumFlowRate.Description = global::Extensibility.StringResources.aDn();
		o.EnabledPropertyDefinition currentOutputYieldFactor = new o.EnabledPropertyDefinition("CurrentOutputYieldFactor", false, false, Dorvetec.DorvetecEnums.NumericDataType.Real);
		currentOutputYieldFactor.Description = global::Extensibility.StringResources.aDO();
		o.EnabledPropertyDefinition enabled = new o.EnabledPropertyDefinition("Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean);
		enabled.Description = global::Extensibility.StringResources.aDq();
		// The four flow states are built in pairs. The volume pair passes UnitType 6 to B and the
		// weight pair passes UnitType 7.
		ElapsedTimeProperty currentVolumeFlowIn = new ElapsedTimeProperty("CurrentVolumeFlowIn", true, false);
		currentVolumeFlowIn.Description = global::Extensibility.StringResources.aDo();
		currentVolumeFlowIn.B((Dorvetec.DorvetecEnums.UnitType)6);
		ElapsedTimeProperty currentVolumeFlowOut = new ElapsedTimeProperty("CurrentVolumeFlowOut", true, false);
		currentVolumeFlowOut.Description = global::Extensibility.StringResources.aDP();
		currentVolumeFlowOut.B((Dorvetec.DorvetecEnums.UnitType)6);
		ElapsedTimeProperty currentWeightFlowIn = new ElapsedTimeProperty("CurrentWeightFlowIn", true, false);
		currentWeightFlowIn.Description = global::Extensibility.StringResources.aDp();
		currentWeightFlowIn.B((Dorvetec.DorvetecEnums.UnitType)7);
		ElapsedTimeProperty currentWeightFlowOut = new ElapsedTimeProperty("CurrentWeightFlowOut", true, false);
		currentWeightFlowOut.Description = global::Extensibility.StringResources.aDQ();
		currentWeightFlowOut.B((Dorvetec.DorvetecEnums.UnitType)7);
		Q.EntityTypeState currentDesiredOutputEntityType = new Q.EntityTypeState("CurrentDesiredOutputEntityType", false, false, u.ul.a(dXl));
		currentDesiredOutputEntityType.Description = global::Extensibility.StringResources.aDN();
		// States are registered through BJ().b, separately from the property list. The flow
		// request queue is registered first.
		BJ().b(flowRequestQueue);
		BJ().b(currentMaximumFlowRate);
		BJ().b(currentOutputYieldFactor);
		BJ().b(enabled);
		BJ().b(currentVolumeFlowIn);
		BJ().b(currentVolumeFlowOut);
		BJ().b(currentWeightFlowIn);
		BJ().b(currentWeightFlowOut);
		BJ().b(currentDesiredOutputEntityType);
		// Refresh runs only once every state has been registered, and only for the maximum flow
		// rate state.
		currentMaximumFlowRate.Refresh(Notifications.RefreshKind.Full);
	}

	/// <summary>
	/// Every instance created here is given Private scope, whatever the caller intends.
	/// </summary>
	public override global::App.Model.ObjectInstance CreateInstance(string name) {
		return new RegulatorInstance(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
	}

	/// <summary>
	/// Gets the RegulatorDefinition for the context through A and creates a named instance from it.
	/// The cast succeeds because this type's CreateInstance returns a RegulatorInstance.
	/// </summary>
	public static RegulatorInstance CreateRegulator(string name, AgentStatistics.ModelContext context) {
		return (RegulatorInstance)Q.ElementDefinitionBase.A(typeof(RegulatorDefinition), context).CreateInstance(name);
	}

	/// <summary>
	/// RegulatorInstance is the design-time element type; RunSpaceType names the Regulator class
	/// used during a run.
	/// </summary>
	public override System.Type ElementType {
		get { return typeof(RegulatorInstance); }
	}

	public override System.Type RunSpaceType {
		get { return typeof(Regulator); }
	}

	/// <summary>
	/// Maps older property names to current ones, based on the value returned by loadContext.k().
	/// Example: with k() = 60, "MergeMatchingRule" resolves to FlowMergeMatchingRule. With k() = 62
	/// the same name falls through to the base lookup.
	/// </summary>
	public override Outflow.BaseProperty GetPropertyForLoad(string propertyName, AddInContexts.LoadContext loadContext) {
		// Below 61, both older spellings of the input flow mode resolve to InputFlowControlMode.
		if (loadContext.k() < 61) {
			if (Native.Interop.StringUtil.a(propertyName, "InputFlowStrategy") || Native.Interop.StringUtil.a(propertyName, "InputFlowControlStrategy")) {
				return ay().A("InputFlowControlMode", App.Utilities.ModeFlag.Single);
			}
		}
		// The merge-rule renames apply below 62. Each of these blocks returns as soon as a name
		// matches, so the checks never stack.
		if (loadContext.k() < 62) {
			if (Native.Interop.StringUtil.a(propertyName, "MergeMatchingRule") || Native.Interop.StringUtil.a(propertyName, "InputFlowMergeMatchingRule")) {
				return ay().A("FlowMergeMatchingRule", App.Utilities.ModeFlag.Single);
			}
		}
		if (loadContext.k() < 62) {
			if (Native.Interop.StringUtil.a(propertyName, "MergeAllocationRule") || Native.Interop.StringUtil.a(propertyName, "InputFlowMergeAllocationRule")) {
				return ay().A("FlowMergeAllocationRule", App.Utilities.ModeFlag.Single);
			}
		}
		if (loadContext.k() < 62 && Native.Interop.StringUtil.a(propertyName, "InputFlowMergeProportionalExpression")) {
			return ay().A("FlowMergeProportionExpression", App.Utilities.ModeFlag.Single);
		}
		// The renamed output entity type has the highest threshold, so it is mapped for any k()
		// below 66.
		if (loadContext.k() < 66 && Native.Interop.StringUtil.a(propertyName, "OutputFlowEntityType")) {
			return ay().A("InitialDesiredOutputEntityType", App.Utilities.ModeFlag.Single);
		}
		// Names that no rename covers, and files at or above the thresholds, use the base class
		// lookup.
		return base.GetPropertyForLoad(propertyName, loadContext);
	}

	/// <summary>
	/// Returns the receiver count, from LinkAllocationCount, converted to a double expression
	/// value.
	/// </summary>
	[Dorvetec.Containers.FunctionNamespace("OutputFlowReceivers", 9)]
    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.NumberItems")]
    public static global::Engine.ExpressionValue CountItems(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context) {
        Regulator regulator = (Regulator)element;
        return (global::Engine.ExpressionValue)(double)regulator.LinkAllocationCount();
    }

    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.FirstItem", ElementReferenceReturnType = typeof(u.ul))]
    public static global::Engine.ExpressionValue GetFirstItem(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context) {
        Regulator regulator = (Regulator)element;
        // When there are no receivers, returns ExpressionValue.alJ instead of calling c(0).
        if (regulator.LinkAllocationCount() > 0) {
            return (global::App.Elements.ElementRunSpace)regulator.c(0);
        }
        return global::Engine.ExpressionValue.alJ;
    }

    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.LastItem", ElementReferenceReturnType = typeof(u.ul))]
    public static global::Engine.ExpressionValue GetLastItem(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context) {
        Regulator regulator = (Regulator)element;
        // The last receiver sits at zero-based position count − 1. Example: with 4 receivers this
        // reads c(3).
        if (regulator.LinkAllocationCount() > 0) {
            return (global::App.Elements.ElementRunSpace)regulator.c(regulator.LinkAllocationCount() - 1);
        }
        return global::Engine.ExpressionValue.alJ;
    }

    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(u.ul))]
    public static global::Engine.ExpressionValue GetItemAtIndex(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context, global::Engine.ExpressionValue[] arguments) {
        Regulator regulator = (Regulator)element;
        int index = (int)arguments[0].G();
        // Anything below 1 or above the receiver count is out of range. No call to c is made for
        // such an index.
        if (regulator.LinkAllocationCount() < index || index < 1) {
            // If aS().bE() is true, an out-of-range index throws an ExpressionException naming
            // this function. Otherwise it quietly yields alJ.
            if (((global::App.Elements.ElementRunSpace)regulator).aS().bE()) {
                throw new global::PooledBuffers.ExpressionException(string.Format(global::Extensibility.StringResources.MV(), "OutputFlowReceivers.ItemAtIndex"));
            }
            return global::Engine.ExpressionValue.alJ;
        }
        return (global::App.Elements.ElementRunSpace)regulator.c(index - 1);
    }

    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.IndexOfItem", new string[] { "entity" })]
    public static double IndexOfItem(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context, global::Engine.ExpressionValue[] arguments) {
        Regulator regulator = (Regulator)element;
        u.AgentMember entity = arguments[0].g() as u.AgentMember;
        if (entity != null) {
            for (int i = 0; i < regulator.LinkAllocationCount(); i++) {
                // The object cast forces a reference comparison, so only the same instance counts
                // as a match. If the entity appears more than once, the first position is
                // returned.
                if ((object)regulator.c(i) == entity) {
                    return i + 1;
                }
            }
        }
        // 0 is the not-found result. It cannot clash with a real position, because positions start
        // at 1.
        return 0.0d;
    }

    [Dorvetec.Containers.ElementFunction("OutputFlowReceivers.Contains", new string[] { "entity" })]
    public static double ContainsItem(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context, global::Engine.ExpressionValue[] arguments) {
        Regulator regulator = (Regulator)element;
        u.AgentMember entity = arguments[0].g() as u.AgentMember;
        if (entity != null) {
            for (int i = 0; i < regulator.LinkAllocationCount(); i++) {
                if ((object)regulator.c(i) == entity) {
                    return 1.0d;
                }
            }
        }
        return 0.0d;
    }

    [Dorvetec.Containers.ElementFunction("CanMergeFlowProportionallyBasedOnLinkWeights")]
    public static double CanMergeFlowProportionallyBasedOnLinkWeights(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext context) {
        Regulator regulator = (Regulator)element;
        return regulator.UsesLinkWeights() ? 1.0d : 0.0d;
    }
}

/// <summary>
/// Per-element object that holds typed references to this Regulator's eleven properties once they
/// have been bound.
/// </summary>
public class RegulatorInstance : Q.ElementBase {
	/// <summary>
	/// These fields stay null until BindPropertyInstanceReferences assigns them. The getters below
	/// return them as they are.
	/// </summary>
	private EnumProperty flowRateUnitType;
	private ExpressionElementProperty initialMaximumFlowRate;
	private ExpressionElementProperty initialOutputYieldFactor;
	private EntityTypeElementProperty initialDesiredOutputEntityType;
	private EnumProperty flowRequestRankingRule;
	private ExpressionElementProperty flowRequestRankingExpression;
	private EnumProperty inputFlowControlMode;
	private EnumProperty flowMergeMatchingRule;
	private EnumProperty flowMergeAllocationRule;
	private ExpressionElementProperty flowMergeProportionExpression;
	private EnumProperty initiallyEnabled;

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetFlowRateUnitType() {
		return flowRateUnitType;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ExpressionElementProperty GetInitialMaximumFlowRate() {
		return initialMaximumFlowRate;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ExpressionElementProperty GetInitialOutputYieldFactor() {
		return initialOutputYieldFactor;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EntityTypeElementProperty GetInitialDesiredOutputEntityType() {
		return initialDesiredOutputEntityType;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetFlowRequestRankingRule() {
		return flowRequestRankingRule;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ExpressionElementProperty GetFlowRequestRankingExpression() {
		return flowRequestRankingExpression;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetInputFlowControlMode() {
		return inputFlowControlMode;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetFlowMergeMatchingRule() {
		return flowMergeMatchingRule;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetFlowMergeAllocationRule() {
		return flowMergeAllocationRule;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ExpressionElementProperty GetFlowMergeProportionExpression() {
		return flowMergeProportionExpression;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public EnumProperty GetInitiallyEnabled() {
		return initiallyEnabled;
	}

	/// <summary>
	/// All setup happens in the base constructor; the fields are filled later by
	/// BindPropertyInstanceReferences.
	/// </summary>
	public RegulatorInstance(RegulatorDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope) {
	}

	/// <summary>
	/// Starts at the index the base class returns and takes the next eleven entries of Cov, one per
	/// field, in the same order the definition adds them. The returned index lets a subclass
	/// continue after these entries.
	/// </summary>
	protected override int BindPropertyInstanceReferences(int index) {
		index = base.BindPropertyInstanceReferences(index);
		// Each cast fixes the type expected at that position, so a mismatch in order between here
		// and the definition shows up as a failed cast.
		flowRateUnitType = (EnumProperty)Cov[index++];
		initialMaximumFlowRate = (ExpressionElementProperty)Cov[index++];
		initialOutputYieldFactor = (ExpressionElementProperty)Cov[index++];
		initialDesiredOutputEntityType = (EntityTypeElementProperty)Cov[index++];
		flowRequestRankingRule = (EnumProperty)Cov[index++];
		flowRequestRankingExpression = (ExpressionElementProperty)Cov[index++];
		inputFlowControlMode = (EnumProperty)Cov[index++];
		flowMergeMatchingRule = (EnumProperty)Cov[index++];
		flowMergeAllocationRule = (EnumProperty)Cov[index++];
		flowMergeProportionExpression = (ExpressionElementProperty)Cov[index++];
		initiallyEnabled = (EnumProperty)Cov[index++];
		return index;
	}

	/// <summary>
	/// Builds the Regulator run space for this instance, passing the owner and the simulation run.
	/// </summary>
	public override global::App.Elements.ElementRunSpace CreateElementRunSpace(AssociatedObject owner, global::AddInRegistry.SimulationRun host) {
		return new Regulator(owner, host, this);
	}

	public override int IconIndex {
		get { return 19; }
	}

	/// <summary>
	/// Reports the element's units by casting the flow rate unit enum value directly to UnitType,
	/// so the two enums are assumed to share numeric values.
	/// </summary>
	public override Dorvetec.DorvetecEnums.UnitType GetUnits() {
		return (Dorvetec.DorvetecEnums.UnitType)GetFlowRateUnitType().EnumValue;
	}
}
