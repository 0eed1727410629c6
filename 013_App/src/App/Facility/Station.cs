/*
 * Defines the Station element type. StationDefinition builds a per-model schema of property
 * definitions, states and events, and StationElement is the per-instance object holding typed
 * references to a station's own property values. The definition adds sixteen property definitions
 * in a fixed order. StationElement.BindPropertyInstanceReferences reads the instance properties
 * back in that same order by position, so the two lists must stay in step. At run time a
 * StationElement creates a Station2 run space, and the static element functions on the definition
 * cast back to Station2 to answer expression queries such as capacity and entry counts. Older
 * saved files are handled by mapping renamed properties and by seeding an older default for the
 * redirect location type.
 */
#pragma warning disable 1591
namespace App.Facility
{
  using System;
  using AddInContexts;
  using AddInRegistry;
  using AgentStatistics;
  using App.Bindings;
  using App.Elements;
  using App.FunctionBases;
  using App.Model;
  using App.Properties;
  using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
  using ExpressionProperty = App.Storage.ExpressionProperty;
  using App.Storage;
  using Csv;
  using Dorvetec.Containers;
  using Dorvetec.DorvetecEnums;
  using ValueProviders;
  using WorkDays;
  using IRunSpaceContext = AutoCompleteProviders.IRunSpaceContext;

  /// <summary>
  /// Schema for every Station: one cached instance per model (see CreateStation) owns the property
  /// definitions, states and events that all StationElements share.
  /// </summary>
  internal class StationDefinition : ElementDefinitionBase
  {
    /// <summary>
    /// Name under which the contents queue state is registered in the constructor, so other code
    /// can find that state by this constant.
    /// </summary>
    public const string ContentsStateName = "Contents";

    /// <summary>
    /// The final Add calls fix each property's position, and instances later bind to properties by
    /// that position, so their order is part of the contract.
    /// </summary>
    public StationDefinition(ModelContext model) : base("Station", model)
    {
      SetDescription(ResourceStrings.StationDescription());

      // The default expression text is "Infinity", so a station whose capacity is never set has no
      // limit.
      ExpressionPropertyDefinition initialCapacity = new ExpressionPropertyDefinition("InitialCapacity")
      {
        DisplayName = ResourceStrings.StationInitialCapacityDisplayName(),
        Description = ResourceStrings.StationInitialCapacityDescription(),
        CategoryName = ResourceStrings.ProcessLogicCategory(),
        DefaultString = "Infinity"
      };

      // Enum defaults here are stored as member names via ToString, so renaming an enum member
      // also changes the stored default text.
      EnumPropertyDefinition entryRankingRule = new EnumPropertyDefinition("EntryRankingRule", typeof(QueueRanking))
      {
        DisplayName = ResourceStrings.StationEntryRankingRuleDisplayName(),
        Description = ResourceStrings.StationEntryRankingRuleDescription(),
        CategoryName = ResourceStrings.ProcessLogicCategory(),
        DefaultString = QueueRanking.FirstInFirstOut.ToString()
      };

      ExpressionPropertyDefinition entryRankingExpression = new ExpressionPropertyDefinition("EntryRankingExpression")
      {
        DisplayName = ResourceStrings.StationEntryRankingExpressionDisplayName(),
        Description = ResourceStrings.StationEntryRankingExpressionDescription(),
        ParentProperty = entryRankingRule,
        DefaultString = "Entity.Priority"
      };
      ((PropertyDefinition) entryRankingExpression).SwitchProperty = entryRankingRule;
      // Switched on EntryRankingRule. With GreaterThan and the value 1 set next, the expression is
      // in effect only for ranking rules whose numeric enum value exceeds 1. The default
      // "Entity.Priority" ranks by each entity's priority.
      entryRankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
      ((PropertyDefinition) entryRankingExpression).SetSwitchNumericValue(1d);

      // This rule reference has no switch property, so it is offered whatever entry ranking rule
      // is chosen.
      SelectionRulePropertyDefinition entryDynamicSelectionRule = new SelectionRulePropertyDefinition("EntryDynamicSelectionRule")
      {
        DisplayName = ResourceStrings.StationEntryDynamicSelectionRuleDisplayName(),
        Description = ResourceStrings.StationEntryDynamicSelectionRuleDescription(),
        CategoryName = ResourceStrings.ProcessLogicCategory()
      };

      // Defaults to None. The two properties below are switched on this enum's numeric value, each
      // with a different condition.
      EnumPropertyDefinition balkEnteringDecisionType = new EnumPropertyDefinition("BalkEnteringDecisionType", typeof(BalkEnteringDecisionType))
      {
        DisplayName = ResourceStrings.StationBalkEnteringDecisionTypeDisplayName(),
        Description = ResourceStrings.StationBalkEnteringDecisionTypeDescription(),
        CategoryName = ResourceStrings.AdvancedOptionsCategory(),
        DefaultString = BalkEnteringDecisionType.None.ToString()
      };

      ExpressionPropertyDefinition balkConditionOrProbability = new ExpressionPropertyDefinition("BalkConditionOrProbability")
      {
        DisplayName = ResourceStrings.StationBalkConditionOrProbabilityDisplayName(),
        Description = ResourceStrings.StationBalkConditionOrProbabilityDescription(),
        ParentProperty = balkEnteringDecisionType,
        DefaultString = "0.0"
      };
      ((PropertyDefinition) balkConditionOrProbability).SwitchProperty = balkEnteringDecisionType;
      // The condition-or-probability expression is in effect only when the decision type's numeric
      // value is greater than 1.
      balkConditionOrProbability.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
      ((PropertyDefinition) balkConditionOrProbability).SetSwitchNumericValue(1d);

      ElementReferenceProperty onBalkedEnteringProcess = new ElementReferenceProperty("OnBalkedEnteringProcess", typeof(ProcessElement))
      {
        DisplayName = ResourceStrings.StationOnBalkedEnteringProcessDisplayName(),
        Description = ResourceStrings.StationOnBalkedEnteringProcessDescription(),
        ParentProperty = balkEnteringDecisionType,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) onBalkedEnteringProcess).SwitchProperty = balkEnteringDecisionType;
      // The process reference uses NotEqual 0, while the expression above needs more than 1. A
      // decision type with numeric value 1 therefore uses the process but no expression, and value
      // 0 uses neither.
      onBalkedEnteringProcess.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      onBalkedEnteringProcess.SetSwitchNumericValue(0d);
      onBalkedEnteringProcess.AllowProcessInputArguments = false;
      onBalkedEnteringProcess.AllowProcessReturnValues = false;

      // Chooses where a redirected entity goes. The switch values 1 and 2 below decide which of
      // the two target properties applies.
      EnumPropertyDefinition redirectLocationType = new EnumPropertyDefinition("RedirectLocationType", typeof(StationRedirectLocationType))
      {
        DisplayName = ResourceStrings.StationRedirectLocationTypeDisplayName(),
        Description = ResourceStrings.StationRedirectLocationTypeDescription(),
        CategoryName = ResourceStrings.AdvancedOptionsCategory(),
        DefaultString = StationRedirectLocationType.None.ToString()
      };

      ElementReferenceProperty redirectStationName = new ElementReferenceProperty("RedirectStationName", typeof(StationElement))
      {
        DisplayName = ResourceStrings.StationRedirectStationNameDisplayName(),
        Description = ResourceStrings.StationRedirectStationNameDescription(),
        ParentProperty = redirectLocationType,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) redirectStationName).SwitchProperty = redirectLocationType;
      // The target station name applies only when the redirect type's numeric value is exactly 1.
      redirectStationName.SwitchNumericCondition = SwitchNumericConditions.Equal;
      redirectStationName.SetSwitchNumericValue(1d);

      ExternalNodePropertyDefinition redirectExternalNodeName = new ExternalNodePropertyDefinition("RedirectExternalNodeName")
      {
        DisplayName = ResourceStrings.StationRedirectExternalNodeNameDisplayName(),
        Description = ResourceStrings.StationRedirectExternalNodeNameDescription(),
        ParentProperty = redirectLocationType,
        DefaultString = string.Empty,
        RequiredValue = false,
        SwitchProperty = redirectLocationType,
        SwitchNumericCondition = SwitchNumericConditions.Equal
      };
      // The external node name applies only when the redirect type equals 2. Since 1 and 2 are
      // exclusive, at most one redirect target is in effect at a time.
      redirectExternalNodeName.SetSwitchNumericValue(2d);

      EnumPropertyDefinition contentsRankingRule = new EnumPropertyDefinition("ContentsRankingRule", typeof(QueueRanking))
      {
        DisplayName = ResourceStrings.StationContentsRankingRuleDisplayName(),
        Description = ResourceStrings.StationContentsRankingRuleDescription(),
        CategoryName = ResourceStrings.AdvancedOptionsCategory(),
        DefaultString = QueueRanking.FirstInFirstOut.ToString()
      };

      // Same switch pattern as the entry ranking expression: in effect only for contents ranking
      // rules whose numeric value exceeds 1.
      ExpressionPropertyDefinition contentsRankingExpression = new ExpressionPropertyDefinition("ContentsRankingExpression")
      {
        DisplayName = ResourceStrings.StationContentsRankingExpressionDisplayName(),
        Description = ResourceStrings.StationContentsRankingExpressionDescription(),
        ParentProperty = contentsRankingRule,
        DefaultString = "Entity.Priority"
      };
      ((PropertyDefinition) contentsRankingExpression).SwitchProperty = contentsRankingRule;
      contentsRankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
      ((PropertyDefinition) contentsRankingExpression).SetSwitchNumericValue(1d);

      // Each row of this repeating group is one renege trigger, built from the child definitions
      // added below. RequiredValue is false, so a station may have no triggers at all.
      RepeatingPropertyDefinition renegeTriggers = new RepeatingPropertyDefinition("RenegeTriggers", this)
      {
        DisplayName = ResourceStrings.StationRenegeTriggersDisplayName(),
        Description = ResourceStrings.StationRenegeTriggersDescription(),
        CategoryName = ResourceStrings.AdvancedOptionsCategory(),
        RequiredValue = false
      };

      // Child properties join a group through CategoryName set to the group's Name. The basic
      // group starts expanded and the advanced group collapsed.
      PropertyGroup basicGroup = new PropertyGroup
      {
        Name = ResourceStrings.BasicLogicCategory(),
        Description = ResourceStrings.BasicLogicCategory(),
        InitiallyExpanded = true
      };
      PropertyGroup advancedGroup = new PropertyGroup
      {
        Name = ResourceStrings.AdvancedOptionsCategory(),
        Description = ResourceStrings.AdvancedOptionsCategory(),
        InitiallyExpanded = false
      };
      // Both groups belong to the trigger rows' child definitions, separate from the station-level
      // categories used by the other properties.
      renegeTriggers.ChildDefinitions.AddGroup(basicGroup);
      renegeTriggers.ChildDefinitions.AddGroup(advancedGroup);

      // Defaults to TimeBased. The wait duration and event name below switch on this enum's
      // numeric value.
      EnumPropertyDefinition renegeTriggerType = new EnumPropertyDefinition("RenegeTriggerType", typeof(RenegeTriggerType))
      {
        DisplayName = ResourceStrings.StationRenegeTriggerTypeDisplayName(),
        Description = ResourceStrings.StationRenegeTriggerTypeDescription(),
        CategoryName = basicGroup.Name,
        DefaultString = RenegeTriggerType.TimeBased.ToString()
      };

      ExpressionPropertyDefinition renegeWaitDuration = new ExpressionPropertyDefinition("RenegeWaitDuration")
      {
        DisplayName = ResourceStrings.StationRenegeWaitDurationDisplayName(),
        Description = ResourceStrings.StationRenegeWaitDurationDescription(),
        CategoryName = basicGroup.Name,
        DefaultString = "0.0"
      };
      // The wait duration carries a time unit type, so the entered value is read as a time rather
      // than a bare number.
      renegeWaitDuration.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
      renegeWaitDuration.SetDefaultUnitSubType(0);
      ((PropertyDefinition) renegeWaitDuration).SwitchProperty = renegeTriggerType;
      // The wait duration applies only when the trigger type's numeric value equals 0.
      renegeWaitDuration.SwitchNumericCondition = SwitchNumericConditions.Equal;
      ((PropertyDefinition) renegeWaitDuration).SetSwitchNumericValue(0d);

      ElementEventDefinition renegeTriggeringEventName = new ElementEventDefinition("RenegeTriggeringEventName")
      {
        DisplayName = ResourceStrings.StationRenegeTriggeringEventNameDisplayName(),
        Description = ResourceStrings.StationRenegeTriggeringEventNameDescription(),
        CategoryName = basicGroup.Name,
        DefaultString = string.Empty,
        RequiredValue = false,
        SwitchProperty = renegeTriggerType,
        SwitchNumericCondition = SwitchNumericConditions.Equal
      };
      // The event name applies only when the trigger type equals 1. A trigger row therefore uses a
      // wait time or an event, never both.
      renegeTriggeringEventName.SetSwitchNumericValue(1d);

      // Defaults to Always. The condition-or-probability below applies for any decision type whose
      // numeric value is nonzero.
      EnumPropertyDefinition renegeDecisionType = new EnumPropertyDefinition("RenegeDecisionType", typeof(RenegeDecisionType))
      {
        DisplayName = ResourceStrings.StationRenegeDecisionTypeDisplayName(),
        Description = ResourceStrings.StationRenegeDecisionTypeDescription(),
        CategoryName = basicGroup.Name,
        DefaultString = RenegeDecisionType.Always.ToString()
      };

      ExpressionPropertyDefinition renegeConditionOrProbability = new ExpressionPropertyDefinition("RenegeConditionOrProbability")
      {
        DisplayName = ResourceStrings.StationRenegeConditionOrProbabilityDisplayName(),
        Description = ResourceStrings.StationRenegeConditionOrProbabilityDescription(),
        ParentProperty = renegeDecisionType,
        DefaultString = "0.0"
      };
      ((PropertyDefinition) renegeConditionOrProbability).SwitchProperty = renegeDecisionType;
      renegeConditionOrProbability.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
      ((PropertyDefinition) renegeConditionOrProbability).SetSwitchNumericValue(0d);

      // Unlike the balk process reference, this one has no switch property, so it is offered for
      // every renege decision type.
      ElementReferenceProperty onRenegedProcess = new ElementReferenceProperty("OnRenegedProcess", typeof(ProcessElement))
      {
        DisplayName = ResourceStrings.StationOnRenegedProcessDisplayName(),
        Description = ResourceStrings.StationOnRenegedProcessDescription(),
        CategoryName = basicGroup.Name,
        DefaultString = string.Empty,
        RequiredValue = false,
        AllowProcessInputArguments = false,
        AllowProcessReturnValues = false
      };

      // This is the only trigger property placed in the collapsed advanced group, and it defaults
      // to Entered.
      EnumPropertyDefinition renegeTriggerStartBoundary = new EnumPropertyDefinition("RenegeTriggerStartBoundary", typeof(RenegeTriggerStartBoundary))
      {
        DisplayName = ResourceStrings.StationRenegeTriggerStartBoundaryDisplayName(),
        Description = ResourceStrings.StationRenegeTriggerStartBoundaryDescription(),
        CategoryName = advancedGroup.Name,
        DefaultString = RenegeTriggerStartBoundary.Entered.ToString()
      };

      // All seven child definitions go into the repeating group, not into the station's own
      // property list, so each exists once per trigger row.
      renegeTriggers.ChildDefinitions.Add(renegeTriggerType);
      renegeTriggers.ChildDefinitions.Add(renegeWaitDuration);
      renegeTriggers.ChildDefinitions.Add(renegeTriggeringEventName);
      renegeTriggers.ChildDefinitions.Add(renegeDecisionType);
      renegeTriggers.ChildDefinitions.Add(renegeConditionOrProbability);
      renegeTriggers.ChildDefinitions.Add(onRenegedProcess);
      renegeTriggers.ChildDefinitions.Add(renegeTriggerStartBoundary);

      // An optional cost center link. RequiredValue false lets a station leave it empty.
      ElementReferenceProperty parentCostCenter = new ElementReferenceProperty("ParentCostCenter", typeof(CostCenterElement))
      {
        DisplayName = ResourceStrings.StationParentCostCenterDisplayName(),
        Description = ResourceStrings.StationParentCostCenterDescription(),
        CategoryName = ResourceStrings.FinancialsCategory(),
        DefaultString = string.Empty,
        RequiredValue = false
      };

      ExpressionPropertyDefinition costPerUse = new ExpressionPropertyDefinition("CostPerUse")
      {
        DisplayName = ResourceStrings.StationCostPerUseDisplayName(),
        Description = ResourceStrings.StationCostPerUseDescription(),
        CategoryName = ResourceStrings.FinancialsCategory(),
        DefaultString = "0.0"
      };
      // The cost per use is a plain currency amount, unlike HoldingCostRate below.
      costPerUse.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);

      ExpressionPropertyDefinition holdingCostRate = new ExpressionPropertyDefinition("HoldingCostRate")
      {
        DisplayName = ResourceStrings.StationHoldingCostRateDisplayName(),
        Description = ResourceStrings.StationHoldingCostRateDescription(),
        CategoryName = ResourceStrings.FinancialsCategory(),
        DefaultString = "0.0"
      };
      // The holding cost is a rate in currency per time unit, so its value is scaled by time
      // rather than charged once.
      holdingCostRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);

      // This Add order is a contract with StationElement.BindPropertyInstanceReferences, which
      // casts propertyGroup entries in exactly this sequence. Adding or reordering a property here
      // without the same change there puts the wrong object in a field or throws
      // InvalidCastException.
      GetPropertyDefinitions().Add(initialCapacity);
      GetPropertyDefinitions().Add(entryRankingRule);
      GetPropertyDefinitions().Add(entryRankingExpression);
      GetPropertyDefinitions().Add(entryDynamicSelectionRule);
      GetPropertyDefinitions().Add(balkEnteringDecisionType);
      GetPropertyDefinitions().Add(balkConditionOrProbability);
      GetPropertyDefinitions().Add(onBalkedEnteringProcess);
      GetPropertyDefinitions().Add(redirectLocationType);
      GetPropertyDefinitions().Add(redirectStationName);
      GetPropertyDefinitions().Add(redirectExternalNodeName);
      GetPropertyDefinitions().Add(contentsRankingRule);
      GetPropertyDefinitions().Add(contentsRankingExpression);
      GetPropertyDefinitions().Add(renegeTriggers);
      GetPropertyDefinitions().Add(parentCostCenter);
      GetPropertyDefinitions().Add(costPerUse);
      GetPropertyDefinitions().Add(holdingCostRate);

      StateVariable2 transferInState = new StateVariable2("TransferInState", true, false, NumericDataType.Integer)
      {
        Description = ResourceStrings.StationTransferInStateDescription()
      };
      // The contents queue is registered under ContentsStateName so name-based lookups of
      // "Contents" resolve to it.
      VolumeWeightQueueDefinition contentsQueue = new VolumeWeightQueueDefinition(ContentsStateName, QueueStateType.StationContentsQueue)
      {
        Description = ResourceStrings.StationContentsStateDescription()
      };
      // The entry queue holds StationTransferRequest items, and CanRemove allows items to be taken
      // out of it.
      QueueDefinition<AddInRegistry.StationTransferRequest> entryQueue = new QueueDefinition<AddInRegistry.StationTransferRequest>("EntryQueue", QueueStateType.StationEntryQueue)
      {
        Description = ResourceStrings.StationEntryQueueStateDescription(),
        CanRemove = true
      };
      StateVariable2 currentCapacity = new StateVariable2("CurrentCapacity", false, false, NumericDataType.Integer)
      {
        Description = ResourceStrings.StationCurrentCapacityStateDescription()
      };
      // Accumulated cost in currency. Its first parameter is named from resources, and the value
      // resets whenever statistics are cleared.
      RateProperties cost = new RateProperties("Cost", true, false)
      {
        Description = ResourceStrings.StationCostStateDescription()
      };
      cost.SetUnitType(UnitType.Currency);
      cost.SetParameterName(0, ResourceStrings.StationCostStateParameterName());
      cost.AutoResetWhenStatisticsCleared = true;

      // The contents queue is added second here. If no other states come before these, index 1 is
      // Contents, which StateForBinding returns for the InProcess and MemberQueue names.
      GetStates().Add(transferInState);
      GetStates().Add(contentsQueue);
      GetStates().Add(entryQueue);
      GetStates().Add(currentCapacity);
      GetStates().Add(cost);

      EventDefinition entered = new EventDefinition("Entered", false) { Description = ResourceStrings.StationEnteredEventDescription() };
      EventDefinition exited = new EventDefinition("Exited", false) { Description = ResourceStrings.StationExitedEventDescription() };
      EventDefinition capacityChanged = new EventDefinition("CapacityChanged", false) { Description = ResourceStrings.StationCapacityChangedEventDescription() };
      GetEvents().Add(entered);
      GetEvents().Add(exited);
      GetEvents().Add(capacityChanged);
    }

    /// <summary>
    /// Each call returns a new StationElement with private scope, linked back to this definition.
    /// </summary>
    public override ObjectInstance CreateInstance(string elementName)
    {
      return new StationElement(this, elementName, ElementScope.Private);
    }

    /// <summary>
    /// Uses the per-model cached definition instead of constructing a new one, so the schema built
    /// in the constructor is reused. The cast holds because CreateInstance returns a
    /// StationElement.
    /// </summary>
    public static StationElement CreateStation(string elementName, ModelContext model)
    {
      return (StationElement) GetCachedDefinition(typeof(StationDefinition), model).CreateInstance(elementName);
    }

    public override Type ElementType
    {
      get
      {
        return typeof(StationElement);
      }
    }

    /// <summary>
    /// Matches the run space that StationElement.CreateElementRunSpace builds. Every element
    /// function below depends on this by casting to Station2.
    /// </summary>
    public override Type RunSpaceType
    {
      get
      {
        return typeof(Station2);
      }
    }

    /// <summary>
    /// Maps two alternate state names onto index 1 before falling back to the base lookup. Names
    /// are compared with NameComparer.AreEqual rather than plain string equality.
    /// </summary>
    public override StateVariable2 StateForBinding(string stateName)
    {
      if (NameComparer.AreEqual(stateName, "InProcess"))
      {
        return GetStates().GetByIndex(1);
      }
      if (NameComparer.AreEqual(stateName, "MemberQueue"))
      {
        return GetStates().GetByIndex(1);
      }
      return base.StateForBinding(stateName);
    }

    /// <summary>
    /// Maps property names from older files to their current names. A version 130 file has both
    /// DynamicSelectionRule and RedirectStation mapped. A version 140 file maps only
    /// RedirectStation, because 140 is not below 133, so DynamicSelectionRule goes to the base
    /// lookup.
    /// </summary>
    public override PropertyDefinition GetPropertyForLoad(string propertyName, LoadContext reader)
    {
      if (reader.GetFileVersion() < 133 && NameComparer.AreEqual(propertyName, "DynamicSelectionRule"))
      {
        return GetPropertyDefinitions().Find("EntryDynamicSelectionRule", RuleOrigin.Exact);
      }
      if (reader.GetFileVersion() < 142 && NameComparer.AreEqual(propertyName, "RedirectStation"))
      {
        return GetPropertyDefinitions().Find("RedirectStationName", RuleOrigin.Exact);
      }
      return base.GetPropertyForLoad(propertyName, reader);
    }

    /// <summary>
    /// Each element function receives one station's run space and casts it to Station2. The cast
    /// succeeds for run spaces made by StationElement.CreateElementRunSpace. IsStatisticFunction
    /// marks the statistic-type functions.
    /// </summary>
    [ElementFunction("NumberBalked", IsStatisticFunction=true)]
    public static double GetNumberBalked(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).TotalEntries();
    }

    [ElementFunction("NumberEntered", IsStatisticFunction=true)]
    public static double GetNumberEntered(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).EnteredCount();
    }

    [ElementFunction("NumberExited", IsStatisticFunction=true)]
    public static double GetNumberExited(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).ExitedCount();
    }

    [ElementFunction("NumberReneged", IsStatisticFunction=true)]
    public static double GetNumberReneged(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).TotalExits();
    }

    [ElementFunction("NumberTransferringOut")]
    public static double GetNumberTransferringOut(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).GetHierarchicalDisplayName();
    }

    /// <summary>
    /// FunctionNamespace groups the Capacity.* functions below under Capacity. This function
    /// returns the live capacity counter's current value.
    /// </summary>
    [FunctionNamespace("Capacity", 42)]
    [ElementFunction("Capacity")]
    public static double GetCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).CapacityCounter().GetValue();
    }

    [ElementFunction("Capacity.Initial")]
    public static double GetInitialCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      // The initial capacity comes from BaseCapacity, which is separate from the live counter read
      // by GetCapacity.
      return ((Station2) elementRunSpace).BaseCapacity();
    }

    [ElementFunction("Capacity.Previous")]
    public static double GetPreviousCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).PreviousCapacity();
    }

    [ElementFunction("Capacity.Remaining")]
    public static double GetRemainingCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).AvailableSpace();
    }

    [ElementFunction("Capacity.Average", IsStatisticFunction=true)]
    public static double GetAverageCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).TimeAverageCapacity();
    }

    [ElementFunction("Capacity.Minimum", IsStatisticFunction=true)]
    public static double GetMinimumCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).LowerCapacityLimit();
    }

    [ElementFunction("Capacity.Maximum", IsStatisticFunction=true)]
    public static double GetMaximumCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).UpperCapacityLimit();
    }

    /// <summary>
    /// Deprecated names forward to the current functions, so RemainingCapacity and
    /// Capacity.Remaining always give the same value, as do LastCapacity and Capacity.Previous.
    /// </summary>
    [DeprecatedElementFunction("RemainingCapacity")]
    public static double GetLegacyRemainingCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return GetRemainingCapacity(elementRunSpace, runSpace);
    }

    [DeprecatedElementFunction("LastCapacity")]
    public static double GetLegacyLastCapacity(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return GetPreviousCapacity(elementRunSpace, runSpace);
    }

    /// <summary>
    /// The two InProcess functions read the entry queue's average and maximum length directly
    /// instead of forwarding to another function.
    /// </summary>
    [DeprecatedElementFunction("AverageInProcess")]
    public static double GetLegacyAverageInProcess(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).EntryQueue().AverageLength();
    }

    [DeprecatedElementFunction("MaximumInProcess")]
    public static double GetLegacyMaximumInProcess(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return ((Station2) elementRunSpace).EntryQueue().MaximumLength();
    }

    /// <summary>
    /// NumberArrivals and NumberDepartures forward to NumberEntered and NumberExited, so each pair
    /// always agrees.
    /// </summary>
    [DeprecatedElementFunction("NumberArrivals")]
    public static double GetLegacyNumberArrivals(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return GetNumberEntered(elementRunSpace, runSpace);
    }

    [DeprecatedElementFunction("NumberDepartures")]
    public static double GetLegacyNumberDepartures(ElementRunSpace elementRunSpace, IRunSpaceContext runSpace)
    {
      return GetNumberExited(elementRunSpace, runSpace);
    }
  }
}

namespace App.Facility
{
  using AddInContexts;
  using AddInRegistry;
  using App.Bindings;
  using App.Elements;
  using App.Properties;
  using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
  using ExpressionProperty = App.Storage.ExpressionProperty;
  using App.Storage;
  using Dorvetec.DorvetecEnums;

  /// <summary>
  /// One station in a model. Its typed fields give direct access to this instance's settings
  /// without looking properties up by name.
  /// </summary>
  internal class StationElement : Element
  {
    /// <summary>
    /// Each field is assigned only through its private setter, called only from
    /// BindPropertyInstanceReferences. Until that runs, every field is null.
    /// </summary>
    private ExpressionProperty initialCapacity;
    private EnumPropertyItem entryRankingRule;
    private ExpressionProperty entryRankingExpression;
    private RuleReferenceProperty entryDynamicSelectionRule;
    private EnumPropertyItem balkEnteringDecisionType;
    private ExpressionProperty balkConditionOrProbability;
    private ObjectReferenceProperty onBalkedEnteringProcess;
    private EnumPropertyItem redirectLocationType;
    private ObjectReferenceProperty redirectStationName;
    private ExternalNodeProperty redirectExternalNodeName;
    private EnumPropertyItem contentsRankingRule;
    private ExpressionProperty contentsRankingExpression;
    private RepeatGroup renegeTriggers;
    private ObjectReferenceProperty parentCostCenter;
    private ExpressionProperty costPerUse;
    private ExpressionProperty holdingCostRate;

    public ExpressionProperty InitialCapacity()
    {
      return initialCapacity;
    }

    /// <summary>
    /// The setters are private and used only during binding, so outside code can read these
    /// references but never replace them.
    /// </summary>
    private void SetInitialCapacity(ExpressionProperty value)
    {
      initialCapacity = value;
    }

    public EnumPropertyItem EntryRankingRule()
    {
      return entryRankingRule;
    }

    private void SetEntryRankingRule(EnumPropertyItem value)
    {
      entryRankingRule = value;
    }

    public ExpressionProperty EntryRankingExpression()
    {
      return entryRankingExpression;
    }

    private void SetEntryRankingExpression(ExpressionProperty value)
    {
      entryRankingExpression = value;
    }

    public RuleReferenceProperty EntryDynamicSelectionRule()
    {
      return entryDynamicSelectionRule;
    }

    private void SetEntryDynamicSelectionRule(RuleReferenceProperty value)
    {
      entryDynamicSelectionRule = value;
    }

    public EnumPropertyItem BalkEnteringDecisionType()
    {
      return balkEnteringDecisionType;
    }

    private void SetBalkEnteringDecisionType(EnumPropertyItem value)
    {
      balkEnteringDecisionType = value;
    }

    public ExpressionProperty BalkConditionOrProbability()
    {
      return balkConditionOrProbability;
    }

    private void SetBalkConditionOrProbability(ExpressionProperty value)
    {
      balkConditionOrProbability = value;
    }

    public ObjectReferenceProperty OnBalkedEnteringProcess()
    {
      return onBalkedEnteringProcess;
    }

    private void SetOnBalkedEnteringProcess(ObjectReferenceProperty value)
    {
      onBalkedEnteringProcess = value;
    }

    public EnumPropertyItem RedirectLocationType()
    {
      return redirectLocationType;
    }

    private void SetRedirectLocationType(EnumPropertyItem value)
    {
      redirectLocationType = value;
    }

    public ObjectReferenceProperty RedirectStationName()
    {
      return redirectStationName;
    }

    private void SetRedirectStationName(ObjectReferenceProperty value)
    {
      redirectStationName = value;
    }

    public ExternalNodeProperty RedirectExternalNodeName()
    {
      return redirectExternalNodeName;
    }

    private void SetRedirectExternalNodeName(ExternalNodeProperty value)
    {
      redirectExternalNodeName = value;
    }

    public EnumPropertyItem ContentsRankingRule()
    {
      return contentsRankingRule;
    }

    private void SetContentsRankingRule(EnumPropertyItem value)
    {
      contentsRankingRule = value;
    }

    public ExpressionProperty ContentsRankingExpression()
    {
      return contentsRankingExpression;
    }

    private void SetContentsRankingExpression(ExpressionProperty value)
    {
      contentsRankingExpression = value;
    }

    /// <summary>
    /// Returns the repeating group whose rows are the renege triggers, each row shaped by the
    /// definition's child properties.
    /// </summary>
    public RepeatGroup RenegeTriggers()
    {
      return renegeTriggers;
    }

    private void SetRenegeTriggers(RepeatGroup value)
    {
      renegeTriggers = value;
    }

    public ObjectReferenceProperty ParentCostCenter()
    {
      return parentCostCenter;
    }

    private void SetParentCostCenter(ObjectReferenceProperty value)
    {
      parentCostCenter = value;
    }

    public ExpressionProperty CostPerUse()
    {
      return costPerUse;
    }

    private void SetCostPerUse(ExpressionProperty value)
    {
      costPerUse = value;
    }

    public ExpressionProperty HoldingCostRate()
    {
      return holdingCostRate;
    }

    private void SetHoldingCostRate(ExpressionProperty value)
    {
      holdingCostRate = value;
    }

    /// <summary>
    /// Walks the flat property group by position. The base class consumes its own entries first and
    /// returns the next free index, then each of the sixteen station properties is cast in the
    /// definition's Add order. If the base returns 5, InitialCapacity is read from index 5,
    /// HoldingCostRate from 20, and 21 is returned for any subclass to continue from.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int instanceIndex)
    {
      instanceIndex = (base.BindPropertyInstanceReferences(instanceIndex));
      SetInitialCapacity((ExpressionProperty) propertyGroup[instanceIndex++]);
      SetEntryRankingRule((EnumPropertyItem) propertyGroup[instanceIndex++]);
      SetEntryRankingExpression((ExpressionProperty) propertyGroup[instanceIndex++]);
      SetEntryDynamicSelectionRule((RuleReferenceProperty) propertyGroup[instanceIndex++]);
      SetBalkEnteringDecisionType((EnumPropertyItem) propertyGroup[instanceIndex++]);
      SetBalkConditionOrProbability((ExpressionProperty) propertyGroup[instanceIndex++]);
      SetOnBalkedEnteringProcess((ObjectReferenceProperty) propertyGroup[instanceIndex++]);
      SetRedirectLocationType((EnumPropertyItem) propertyGroup[instanceIndex++]);
      SetRedirectStationName((ObjectReferenceProperty) propertyGroup[instanceIndex++]);
      SetRedirectExternalNodeName((ExternalNodeProperty) propertyGroup[instanceIndex++]);
      SetContentsRankingRule((EnumPropertyItem) propertyGroup[instanceIndex++]);
      SetContentsRankingExpression((ExpressionProperty) propertyGroup[instanceIndex++]);
      SetRenegeTriggers((RepeatGroup) propertyGroup[instanceIndex++]);
      SetParentCostCenter((ObjectReferenceProperty) propertyGroup[instanceIndex++]);
      SetCostPerUse((ExpressionProperty) propertyGroup[instanceIndex++]);
      SetHoldingCostRate((ExpressionProperty) propertyGroup[instanceIndex++]);
      return instanceIndex;
    }

    /// <summary>
    /// Adds no logic of its own. The property fields are set by BindPropertyInstanceReferences, not
    /// here.
    /// </summary>
    public StationElement(StationDefinition elementDefinition, string name, ElementScope scope) : base(elementDefinition, name, scope)
    {
    }

    public override int IconIndex
    {
      get
      {
        return 10;
      }
    }

    /// <summary>
    /// Always creates a Station2, the type the definition's element functions cast to.
    /// </summary>
    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runner, SimulationRun model)
    {
      return new Station2(runner, model, this);
    }

    /// <summary>
    /// Before the base loader runs, files older than version 143 get the redirect type seeded to
    /// Station instead of the definition's default None. A file of version 142 gets Station, while
    /// one of version 143 keeps None.
    /// </summary>
    public override void LoadOldDefaultValuesForLoadFrom(LoadContext reader)
    {
      if (reader.GetFileVersion() < 143)
      {
        RedirectLocationType().ValueString = StationRedirectLocationType.Station.ToString();
      }
      base.LoadOldDefaultValuesForLoadFrom(reader);
    }
  }
}
