/*
 * Defines the Timer element type. The constructor builds nineteen configurable property
 * definitions, two further definitions (Enabled and ElapsedTime) and one event, and registers them
 * through ay(), BJ() and Bj(). Fourteen of the configurable properties store IntervalType in dwx,
 * and thirteen of those also get a number (1, 2, 3 or 4), so each group of them hangs off one
 * IntervalType value. CreateInstance and CreateTimer produce TimerElement objects, and
 * RunSpaceType names TimerRunSpace. GetPropertyForLoad maps three other property names onto
 * current ones during load, each behind its own threshold on loadContext.k().
 */
namespace Properties;

class TimerDefinition : Q.ElementDefinitionBase
{
  public TimerDefinition(AgentStatistics.ModelContext context) : base("Timer", context)
  {
    l(Extensibility.StringResources.Jb());
    // IntervalType is created first because every mode-specific definition below stores it in dwx.
    // Its DefaultString is the name of the TimerIntervalType member whose value is 0, since an
    // enum's default is 0. If the enum had no such member, ToString would give "0".
    App.Processing.EnumPropertyDefinition intervalType = new App.Processing.EnumPropertyDefinition("IntervalType", typeof(Dorvetec.DorvetecEnums.TimerIntervalType)) { DisplayName = Extensibility.StringResources.apX(), Description = Extensibility.StringResources.apw(), CategoryName = Extensibility.StringResources.cs(), DefaultString = default(Dorvetec.DorvetecEnums.TimerIntervalType).ToString() };
    // TimeOffset and TimeInterval are tied to interval-type value 2 and use a LessThan match, so
    // they apply in the time and time-in-state modes (values 0 and 1).
    App.Processing.ConditionPropertyDefinition timeOffsetDefinition = new App.Processing.ConditionPropertyDefinition("TimeOffset") { DisplayName = Extensibility.StringResources.aQI(), Description = Extensibility.StringResources.aQh(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "0.0" };
    ((Outflow.BaseProperty)timeOffsetDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)timeOffsetDefinition).a(2d);
    // TimeInterval uses this same numeric match rule. The two time properties differ only in name,
    // text and default ("0.0" for the offset, "1.0" for the interval).
    timeOffsetDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.LessThan;
    // These A(Time) and b(0) calls are also made on TimeInterval, ArrivalTimeDeviation and
    // MaximumTime, the four time-valued entries in this constructor.
    timeOffsetDefinition.A(ParameterGrid.IntegerPropertyDefinition.NumericPropertyUnitType.Time);
    timeOffsetDefinition.b(0);
    // Each definition is first configured under a ...Definition name and then handed to a shorter
    // local. The shorter locals are the names used in the ay().Add calls at the end.
    App.Processing.ConditionPropertyDefinition timeOffset = timeOffsetDefinition;
    App.Processing.ConditionPropertyDefinition timeIntervalDefinition = new App.Processing.ConditionPropertyDefinition("TimeInterval") { DisplayName = Extensibility.StringResources.aQH(), Description = Extensibility.StringResources.aQg(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "1.0" };
    ((Outflow.BaseProperty)timeIntervalDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)timeIntervalDefinition).a(2d);
    timeIntervalDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.LessThan;
    timeIntervalDefinition.A(ParameterGrid.IntegerPropertyDefinition.NumericPropertyUnitType.Time);
    timeIntervalDefinition.b(0);
    App.Processing.ConditionPropertyDefinition timeInterval = timeIntervalDefinition;
    // StateVariableName and StateValue share value 1 with an Any match, unlike the LessThan match
    // used for the time pair.
    U.FlagDefinition stateVariableNameDefinition = new U.FlagDefinition("StateVariableName") { DisplayName = Extensibility.StringResources.aQG(), Description = Extensibility.StringResources.aQf(), CategoryName = Extensibility.StringResources.cs(), DefaultString = string.Empty };
    ((Outflow.BaseProperty)stateVariableNameDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)stateVariableNameDefinition).a(1d);
    stateVariableNameDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Any;
    // RequiredValue false paired with an empty DefaultString also appears on RateTable,
    // TriggeringEventName, ArrivalTime and ResetEventName. It appears on no other property here.
    stateVariableNameDefinition.RequiredValue = false;
    U.FlagDefinition stateVariableName = stateVariableNameDefinition;
    App.Processing.ConditionPropertyDefinition stateValueDefinition = new App.Processing.ConditionPropertyDefinition("StateValue") { DisplayName = Extensibility.StringResources.aQF(), Description = Extensibility.StringResources.aQe(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "0" };
    ((Outflow.BaseProperty)stateValueDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)stateValueDefinition).a(1d);
    stateValueDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Any;
    stateValueDefinition.d(stateVariableName);
    App.Processing.ConditionPropertyDefinition stateValue = stateValueDefinition;
    // Rate table mode uses value 2; RateScaleFactor below uses the same value.
    p.TableProperty rateTableDefinition = new p.TableProperty("RateTable") { DisplayName = Extensibility.StringResources.aQC(), Description = Extensibility.StringResources.aQb(), CategoryName = Extensibility.StringResources.cs(), DefaultString = string.Empty, dwx = intervalType };
    // RateTable receives dwx in its object initializer rather than through an Outflow.BaseProperty
    // cast, then gets a(2d) called directly on it.
    rateTableDefinition.a(2d);
    rateTableDefinition.RequiredValue = false;
    p.TableProperty rateTable = rateTableDefinition;
    // RateScaleFactor shares value 2 with the time pair and RateTable but sets no
    // SwitchNumericCondition, unlike TimeOffset and TimeInterval.
    App.Processing.ConditionPropertyDefinition rateScaleFactorDefinition = new App.Processing.ConditionPropertyDefinition("RateScaleFactor") { DisplayName = Extensibility.StringResources.aQB(), Description = Extensibility.StringResources.aQa(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "1.0" };
    ((Outflow.BaseProperty)rateScaleFactorDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)rateScaleFactorDefinition).a(2d);
    App.Processing.ConditionPropertyDefinition rateScaleFactor = rateScaleFactorDefinition;
    ParameterGrid.EventNameProperty triggeringEventNameDefinition = new ParameterGrid.EventNameProperty("TriggeringEventName") { DisplayName = Extensibility.StringResources.aQK(), Description = Extensibility.StringResources.aQj(), CategoryName = Extensibility.StringResources.cs(), dwx = intervalType };
    // Value 3 groups TriggeringEventName with TriggeringEventCount. Neither sets
    // SwitchNumericCondition.
    triggeringEventNameDefinition.a(3d);
    triggeringEventNameDefinition.RequiredValue = false;
    // DefaultString is assigned after the initializer here. For most other definitions it is part
    // of the initializer.
    triggeringEventNameDefinition.DefaultString = string.Empty;
    ParameterGrid.EventNameProperty triggeringEventName = triggeringEventNameDefinition;
    App.Processing.ConditionPropertyDefinition triggeringEventCountDefinition = new App.Processing.ConditionPropertyDefinition("TriggeringEventCount") { DisplayName = Extensibility.StringResources.aQJ(), Description = Extensibility.StringResources.aQi(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "1" };
    ((Outflow.BaseProperty)triggeringEventCountDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)triggeringEventCountDefinition).a(3d);
    App.Processing.ConditionPropertyDefinition triggeringEventCount = triggeringEventCountDefinition;
    Rules.ArrivalTimeProperty arrivalTimeDefinition = new Rules.ArrivalTimeProperty("ArrivalTimeProperty") { DisplayName = Extensibility.StringResources.apT(), Description = Extensibility.StringResources.aps(), CategoryName = Extensibility.StringResources.cs(), dwx = intervalType };
    // Value 4 groups five entries: ArrivalTime, ArrivalEventsPerTimeSlot, ArrivalTimeDeviation,
    // ArrivalNoShowProbability and RepeatingArrivalPattern.
    arrivalTimeDefinition.a(4d);
    arrivalTimeDefinition.RequiredValue = false;
    arrivalTimeDefinition.DefaultString = string.Empty;
    Rules.ArrivalTimeProperty arrivalTime = arrivalTimeDefinition;
    App.Processing.ConditionPropertyDefinition arrivalEventsPerTimeSlotDefinition = new App.Processing.ConditionPropertyDefinition("ArrivalEventsPerTimeSlot") { DisplayName = Extensibility.StringResources.apQ(), Description = Extensibility.StringResources.app(), CategoryName = Extensibility.StringResources.cs(), DefaultString = "1" };
    ((Outflow.BaseProperty)arrivalEventsPerTimeSlotDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)arrivalEventsPerTimeSlotDefinition).a(4d);
    App.Processing.ConditionPropertyDefinition arrivalEventsPerTimeSlot = arrivalEventsPerTimeSlotDefinition;
    // ArrivalTimeDeviation takes its category from cP() rather than cs().
    // ArrivalNoShowProbability, RandomNumberStream, ResetEventName and InitiallyEnabled do the
    // same.
    App.Processing.ConditionPropertyDefinition arrivalTimeDeviationDefinition = new App.Processing.ConditionPropertyDefinition("ArrivalTimeDeviation") { DisplayName = Extensibility.StringResources.apS(), Description = Extensibility.StringResources.apr(), CategoryName = Extensibility.StringResources.cP(), DefaultString = "0.0" };
    ((Outflow.BaseProperty)arrivalTimeDeviationDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)arrivalTimeDeviationDefinition).a(4d);
    arrivalTimeDeviationDefinition.A(ParameterGrid.IntegerPropertyDefinition.NumericPropertyUnitType.Time);
    arrivalTimeDeviationDefinition.b(0);
    App.Processing.ConditionPropertyDefinition arrivalTimeDeviation = arrivalTimeDeviationDefinition;
    App.Processing.ConditionPropertyDefinition noShowProbabilityDefinition = new App.Processing.ConditionPropertyDefinition("ArrivalNoShowProbability") { DisplayName = Extensibility.StringResources.apR(), Description = Extensibility.StringResources.apq(), CategoryName = Extensibility.StringResources.cP(), DefaultString = "0.0" };
    ((Outflow.BaseProperty)noShowProbabilityDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)noShowProbabilityDefinition).a(4d);
    App.Processing.ConditionPropertyDefinition noShowProbability = noShowProbabilityDefinition;
    // RepeatingArrivalPattern and InitiallyEnabled are the two BooleanType enum properties. Their
    // defaults are the strings "False" and "True".
    App.Processing.EnumPropertyDefinition repeatingArrivalPatternDefinition = new App.Processing.EnumPropertyDefinition("RepeatingArrivalPattern", typeof(Dorvetec.DorvetecEnums.BooleanType)) { DisplayName = Extensibility.StringResources.aQD(), Description = Extensibility.StringResources.aQc(), CategoryName = Extensibility.StringResources.cs() };
    ((Outflow.BaseProperty)repeatingArrivalPatternDefinition).dwx = intervalType;
    ((Outflow.BaseProperty)repeatingArrivalPatternDefinition).a(4d);
    repeatingArrivalPatternDefinition.DefaultString = "False";
    App.Processing.EnumPropertyDefinition repeatingArrivalPattern = repeatingArrivalPatternDefinition;
    // MaximumEvents and MaximumTime set no dwx, so they are not tied to an IntervalType value.
    // Both take their category from DZ() and default to the string "Infinity".
    App.Processing.ConditionPropertyDefinition maximumEvents = new App.Processing.ConditionPropertyDefinition("MaximumEvents") { DisplayName = Extensibility.StringResources.apY(), Description = Extensibility.StringResources.apx(), CategoryName = Extensibility.StringResources.DZ(), DefaultString = "Infinity" };
    App.Processing.ConditionPropertyDefinition maximumTimeDefinition = new App.Processing.ConditionPropertyDefinition("MaximumTime") { DisplayName = Extensibility.StringResources.apZ(), Description = Extensibility.StringResources.apy(), CategoryName = Extensibility.StringResources.DZ(), DefaultString = "Infinity" };
    maximumTimeDefinition.A(ParameterGrid.IntegerPropertyDefinition.NumericPropertyUnitType.Time);
    maximumTimeDefinition.b(0);
    App.Processing.ConditionPropertyDefinition maximumTime = maximumTimeDefinition;
    App.Processing.ConditionPropertyDefinition randomNumberStreamDefinition = new App.Processing.ConditionPropertyDefinition("RandomNumberStream") { DisplayName = Extensibility.StringResources.aQA(), Description = Extensibility.StringResources.apz(), CategoryName = Extensibility.StringResources.cP(), DefaultString = "0" };
    ((Outflow.BaseProperty)randomNumberStreamDefinition).dwx = intervalType;
    // RandomNumberStream stores IntervalType in dwx but, unlike every other definition with dwx,
    // gets no a(...) number. Its dwY holds a comma-separated list of two names.
    randomNumberStreamDefinition.dwY = "ArrivalTable, RateTable";
    App.Processing.ConditionPropertyDefinition randomNumberStream = randomNumberStreamDefinition;
    // ResetEventName and InitiallyEnabled are built entirely in their initializers and have no dwx
    // link.
    ParameterGrid.EventNameProperty resetEventName = new ParameterGrid.EventNameProperty("ResetEventName") { DisplayName = Extensibility.StringResources.aQE(), Description = Extensibility.StringResources.aQd(), CategoryName = Extensibility.StringResources.cP(), RequiredValue = false, DefaultString = string.Empty };
    App.Processing.EnumPropertyDefinition initiallyEnabled = new App.Processing.EnumPropertyDefinition("InitiallyEnabled", typeof(Dorvetec.DorvetecEnums.BooleanType)) { DisplayName = Extensibility.StringResources.apW(), Description = Extensibility.StringResources.apv(), CategoryName = Extensibility.StringResources.cP(), DefaultString = "True" };
    // These nineteen Add calls run in the same order as the nineteen reads in
    // TimerElement.BindPropertyInstanceReferences, starting with IntervalType and ending with
    // InitiallyEnabled. Keep both lists in step when inserting, removing or moving a property in
    // either place.
    ay().Add(intervalType);
    ay().Add(timeOffset);
    ay().Add(timeInterval);
    ay().Add(stateVariableName);
    ay().Add(stateValue);
    ay().Add(rateTable);
    ay().Add(rateScaleFactor);
    ay().Add(triggeringEventName);
    ay().Add(triggeringEventCount);
    ay().Add(arrivalTime);
    ay().Add(arrivalEventsPerTimeSlot);
    ay().Add(arrivalTimeDeviation);
    ay().Add(noShowProbability);
    ay().Add(repeatingArrivalPattern);
    ay().Add(maximumEvents);
    ay().Add(maximumTime);
    ay().Add(randomNumberStream);
    ay().Add(resetEventName);
    ay().Add(initiallyEnabled);
    // Enabled and ElapsedTime go to BJ() rather than ay(), so they sit outside the nineteen-entry
    // list that TimerElement's binding order mirrors.
    o.EnabledPropertyDefinition enabled = new o.EnabledPropertyDefinition("Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean) { Description = Extensibility.StringResources.apU() };
    App.Processing.ElapsedTimeProperty elapsedTime = new App.Processing.ElapsedTimeProperty("ElapsedTime", true, false) { Description = Extensibility.StringResources.apt() };
    // Enabled is passed to BJ().b before ElapsedTime, and GetEnabledProperty reads position 0 of
    // BJ().
    BJ().b(enabled);
    BJ().b(elapsedTime);
    // The only event definition is registered through Bj(), a different member from BJ() above.
    App.Providers.EventDefinition timerEvent = new App.Providers.EventDefinition("Event", false) { Description = Extensibility.StringResources.apu() };
    Bj().B(timerEvent);
  }

  /// <summary>
  /// Every instance made here is a TimerElement with Private scope, and CreateTimer's cast relies
  /// on that.
  /// </summary>
  public override global::App.Model.ObjectInstance CreateInstance(string name) => new TimerElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
  /// <summary>
  /// Looks up a definition through A&lt;TimerDefinition&gt;(context) and casts what its
  /// CreateInstance returns. The cast holds when that object uses the CreateInstance above, which
  /// always builds a TimerElement.
  /// </summary>
  public static TimerElement CreateTimer(string name, AgentStatistics.ModelContext context) => (TimerElement)Q.ElementDefinitionBase.A<TimerDefinition>(context).CreateInstance(name);
  [System.Runtime.CompilerServices.SpecialName]
  public o.EnabledPropertyDefinition GetEnabledProperty() => BJ().A(0);
  public override System.Type ElementType => typeof(TimerElement);
  /// <summary>
  /// TimerRunSpace matches the type that TimerElement.CreateElementRunSpace builds and the type
  /// EventCount casts its run space to.
  /// </summary>
  public override System.Type RunSpaceType => typeof(TimerRunSpace);
  /// <summary>
  /// Each of the three names has its own threshold on loadContext.k(): TriggeringEvent below 79,
  /// ResetEvent below 102 and RepeatArrivalPattern below 223. A match returns ay().A for the
  /// current name with ModeFlag.Single. For example, with k() at 150, ResetEvent is not remapped
  /// and goes to the base method, while RepeatArrivalPattern still maps to RepeatingArrivalPattern.
  /// Any other name, and every name once k() reaches 223, falls through to base.GetPropertyForLoad.
  /// </summary>
  public override Outflow.BaseProperty GetPropertyForLoad(string propertyName, AddInContexts.LoadContext loadContext)
  {
    // The checks run in sequence, but each compares against a different name, so at most one of
    // them can redirect a given request.
    if (loadContext.k() < 79 && Native.Interop.StringUtil.a(propertyName, "TriggeringEvent"))
      return ay().A("TriggeringEventName", App.Utilities.ModeFlag.Single);
    if (loadContext.k() < 102 && Native.Interop.StringUtil.a(propertyName, "ResetEvent"))
      return ay().A("ResetEventName", App.Utilities.ModeFlag.Single);
    return loadContext.k() < 223 && Native.Interop.StringUtil.a(propertyName, "RepeatArrivalPattern") ? ay().A("RepeatingArrivalPattern", App.Utilities.ModeFlag.Single) : base.GetPropertyForLoad(propertyName, loadContext);
  }

  /// <summary>
  /// The cast to TimerRunSpace holds for run spaces made by TimerElement.CreateElementRunSpace. A
  /// run space of any other type throws InvalidCastException here.
  /// </summary>
  [Dorvetec.Containers.ElementFunction("EventCount")]
  public static double EventCount(global::App.Elements.ElementRunSpace runSpace, ReplicationResolution.IObjectRunContext runContext) => ((TimerRunSpace)runSpace).aC();
}
