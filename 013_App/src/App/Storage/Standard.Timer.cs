/*
 * Declares a simulation timer element as a pair of classes: a definition (TimerElement) and an
 * instance (TimerInstance). TimerElement's constructor builds the property schema, two states and
 * one event. Its factory methods produce TimerInstance objects, and those objects later create
 * TimerTask run spaces. TimerInstance picks up its nineteen property items by position from
 * propertyGroup, in exactly the order the definition constructor adds them through Bw().Add.
 * Keeping those two sequences aligned is the main rule to preserve when adding, removing or
 * reordering a property.
 */
namespace App.Storage
{
    /// <summary>
    /// Definition side of the timer: holds the schema shared by every timer instance, maps three
    /// alternative saved property names on load, and exposes EventCount as an element function that
    /// reads from the run-time TimerTask.
    /// </summary>
    internal class TimerElement : App.Elements.ElementDefinitionBase
    {
        /// <summary>
        /// Builds every property definition first, then registers them in one block, then adds
        /// states and the event. Definitions that reference another definition, through HXa or
        /// SetUnitTypeProperty, are created after the one they reference.
        /// </summary>
        public TimerElement(AgentStatistics.ModelContext parent)
            : base("Timer", parent)
        {
            n(@"Use this element to schedule events of various types periodically over the duration of the simulation run.");
            // The default string is the name of whichever TimerIntervalType member has value 0.
            // Nearly every later property is tied to this definition through HXa, so it has to
            // exist before them and is the first one added to Bw().
            EnumPropertyDefinition intervalType = new EnumPropertyDefinition("IntervalType", typeof(Dorvetec.DorvetecEnums.TimerIntervalType)) { DisplayName = @"Interval Type", Description = @"The method used for calculating the times or number of elapsed simulation time units between timer events.  ""Time Interval"" indicates that the interval between timer events is the elapsed time between events.  ""Rate Table"" indicates that the interval between timer events is equal to the length of the rate table interval divided by the value of the timer entity instance.", CategoryName = @"Timing", DefaultString = ((Dorvetec.DorvetecEnums.TimerIntervalType)0).ToString(), };
            // TimeOffset, TimeInterval, RateTable and RateScaleFactor are the four properties that
            // pass 2 to d after the HXa link. This groups them separately from the state pair (1),
            // the triggering pair (3) and the arrival properties (4).
            ExpressionPropertyDefinition timeOffset = new ExpressionPropertyDefinition("TimeOffset") { DisplayName = @"Time Offset", Description = @"The amount of elapsed time that must occur before the first timer event.", CategoryName = @"Timing", DefaultString = @"0.0", };
            ((App.Model.PropertyDefinition)timeOffset).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)timeOffset).d(2d);
            timeOffset.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)2;
            // TimeOffset, TimeInterval, ArrivalTimeDeviation and MaximumTime are the only four
            // properties given the Time unit type, each with default subtype 0.
            timeOffset.SetUnitType(App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            timeOffset.SetDefaultUnitSubType(0);
            // Configured the same way as TimeOffset (HXa link, d(2), SwitchNumericCondition 2,
            // Time units). Only the name, the description and the default of 1.0 differ.
            ExpressionPropertyDefinition timeInterval = new ExpressionPropertyDefinition("TimeInterval") { DisplayName = @"Time Interval", Description = @"The amount of elapsed time between timer events.", CategoryName = @"Timing", DefaultString = @"1.0", };
            ((App.Model.PropertyDefinition)timeInterval).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)timeInterval).d(2d);
            timeInterval.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)2;
            timeInterval.SetUnitType(App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            timeInterval.SetDefaultUnitSubType(0);
            // Defaults to an empty string and is marked not required on a later line, so a timer
            // may leave the state variable unset.
            App.Facility.StateReferenceProperty stateVariableName = new App.Facility.StateReferenceProperty("StateVariableName") { DisplayName = @"State Variable", Description = @"The name of the model state variable that will be set to true during a period when timer events are enabled.", CategoryName = @"Timing", DefaultString = @"", };
            ((App.Model.PropertyDefinition)stateVariableName).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)stateVariableName).d(1d);
            // Both the state variable and the state value use SwitchNumericCondition 0, while
            // TimeOffset and TimeInterval use 2.
            stateVariableName.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
            stateVariableName.RequiredValue = false;
            ExpressionPropertyDefinition stateValue = new ExpressionPropertyDefinition("StateValue") { DisplayName = @"State Value", Description = @"The value to assign to the state variable.", CategoryName = @"Timing", DefaultString = @"0", };
            ((App.Model.PropertyDefinition)stateValue).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)stateValue).d(1d);
            stateValue.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
            // Passes the stateVariableName definition as this property's unit-type property, which
            // is why stateVariableName is created first.
            stateValue.SetUnitTypeProperty(stateVariableName);
            // Unlike most of the other linked properties, RateTable sets HXa inside its object
            // initializer instead of through a cast on a later line. The resulting link to
            // intervalType is the same.
            Dorvetec.SMX.PropertyDefinitions.RateTablePropertyDefinition rateTable = new Dorvetec.SMX.PropertyDefinitions.RateTablePropertyDefinition("RateTable") { DisplayName = @"Rate Table", Description = @"The table to reference for timer interval rates.", CategoryName = @"Timing", DefaultString = @"", HXa = (App.Properties.NumericPropertyDefinition)intervalType, };
            rateTable.d(2d);
            rateTable.RequiredValue = false;
            // No unit type is set, so the value stays a plain multiplier. With the default of 1.0
            // the rate table value is used unchanged.
            ExpressionPropertyDefinition rateScaleFactor = new ExpressionPropertyDefinition("RateScaleFactor") { DisplayName = @"Rate Scale Factor", Description = @"The amount to multiply the rate table value by to obtain a scaled rate value.  Should be set to 1.0 if rates are specified per time unit.", CategoryName = @"Timing", DefaultString = @"1.0", };
            ((App.Model.PropertyDefinition)rateScaleFactor).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)rateScaleFactor).d(2d);
            // The triggering event name and its count both pass 3 to d. DefaultString and
            // RequiredValue are assigned after construction instead of in the initializer.
            App.Elements.ElementEventDefinition triggeringEventName = new App.Elements.ElementEventDefinition("TriggeringEventName") { DisplayName = @"Triggering Event", Description = @"The name of an event to listen for before activating the timer.  After the timer is activated, timer events will occur at the prescribed frequency.  An optional ""Triggering Event Count"" allows the timer to be activated after this event has triggered multiple times.", CategoryName = @"Timing", HXa = (App.Properties.NumericPropertyDefinition)intervalType, };
            triggeringEventName.d(3d);
            triggeringEventName.RequiredValue = false;
            triggeringEventName.DefaultString = @"";
            // The default of "1" means a single firing of the triggering event is enough, unless
            // the user raises the count.
            ExpressionPropertyDefinition triggeringEventCount = new ExpressionPropertyDefinition("TriggeringEventCount") { DisplayName = @"Triggering Event Count", Description = @"The amount of times a trigger event must be fired before the timer is activated.  If a repeating arrival pattern is used and  arrivals are still taking place after activation, additional ""Triggering Event Count"" events are required to deactivate the timer.", CategoryName = @"Timing", DefaultString = @"1", };
            ((App.Model.PropertyDefinition)triggeringEventCount).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)triggeringEventCount).d(3d);
            // Five arrival properties pass 4 to d: ArrivalTimeProperty, ArrivalEventsPerTimeSlot,
            // ArrivalTimeDeviation, ArrivalNoShowProbability and RepeatingArrivalPattern. The
            // first of them is optional, with an empty default.
            App.Tables.TableAndColumnProperty arrivalTimeProperty = new App.Tables.TableAndColumnProperty("ArrivalTimeProperty") { DisplayName = @"Arrival Time Property", Description = @"The name of an entity instance property to be used as the arrival time.", CategoryName = @"Timing", HXa = (App.Properties.NumericPropertyDefinition)intervalType, };
            arrivalTimeProperty.d(4d);
            arrivalTimeProperty.RequiredValue = false;
            arrivalTimeProperty.DefaultString = @"";
            ExpressionPropertyDefinition arrivalEventsPerTimeSlot = new ExpressionPropertyDefinition("ArrivalEventsPerTimeSlot") { DisplayName = @"Arrival Events Per Time Slot", Description = @"The number events to occur per time period (e.g. during a day or hour).", CategoryName = @"Timing", DefaultString = @"1", };
            ((App.Model.PropertyDefinition)arrivalEventsPerTimeSlot).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)arrivalEventsPerTimeSlot).d(4d);
            // Takes its category from ResourceStrings.cP() instead of a literal. The no-show
            // probability, random number stream, reset event and initially-enabled properties do
            // the same.
            ExpressionPropertyDefinition arrivalTimeDeviation = new ExpressionPropertyDefinition("ArrivalTimeDeviation") { DisplayName = @"Arrival Time Deviation", Description = @"The standard deviation of the difference between the scheduled time and actual time of the arrival events.", CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = @"0.0", };
            ((App.Model.PropertyDefinition)arrivalTimeDeviation).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)arrivalTimeDeviation).d(4d);
            arrivalTimeDeviation.SetUnitType(App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            arrivalTimeDeviation.SetDefaultUnitSubType(0);
            ExpressionPropertyDefinition arrivalNoShowProbability = new ExpressionPropertyDefinition("ArrivalNoShowProbability") { DisplayName = @"No Show Probability", Description = @"The probability that a scheduled arrival will not take place.", CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = @"0.0", };
            ((App.Model.PropertyDefinition)arrivalNoShowProbability).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)arrivalNoShowProbability).d(4d);
            // Uses the BooleanType enum rather than a plain expression, and its default string
            // "False" is set after construction.
            EnumPropertyDefinition repeatingArrivalPattern = new EnumPropertyDefinition("RepeatingArrivalPattern", typeof(Dorvetec.DorvetecEnums.BooleanType)) { DisplayName = @"Repeating Arrival Pattern", Description = @"Indicates whether the timer is used to create a repeating arrival pattern that cycles through the ""Arrival Time Property"" property for all active entity instances in the referenced arrival table.  If True, the ""Triggering Event Count"" determines the number of ""Arrival Time Property"" pattern cycles before the timer is deactivated.", CategoryName = @"Timing", };
            ((App.Model.PropertyDefinition)repeatingArrivalPattern).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            ((App.Model.PropertyDefinition)repeatingArrivalPattern).d(4d);
            repeatingArrivalPattern.DefaultString = @"False";
            // The two stopping-rule properties default to the string "Infinity" and have no HXa
            // link to intervalType.
            ExpressionPropertyDefinition maximumEvents = new ExpressionPropertyDefinition("MaximumEvents") { DisplayName = @"Maximum Events", Description = @"The maximum number of events to process.", CategoryName = @"Stopping Rule", DefaultString = @"Infinity", };
            ExpressionPropertyDefinition maximumTime = new ExpressionPropertyDefinition("MaximumTime") { DisplayName = @"Maximum Time", Description = @"The maximum model time at which to stop this element.", CategoryName = @"Stopping Rule", DefaultString = @"Infinity", };
            maximumTime.SetUnitType(App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.Time);
            maximumTime.SetDefaultUnitSubType(0);
            // Linked to intervalType through HXa but, unlike the other linked properties, gets no
            // d call. HXB is given a comma-separated string of two property names.
            ExpressionPropertyDefinition randomNumberStream = new ExpressionPropertyDefinition("RandomNumberStream") { DisplayName = @"Random Number Stream", Description = @"The stream index to use for the stream dependent properties of this element.  Each random number generator stream has its own set of random number with a different starting seed value.  Random number stream index ""0"" is used for most random number properties by default.", CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = @"0", };
            ((App.Model.PropertyDefinition)randomNumberStream).HXa = (App.Properties.NumericPropertyDefinition)intervalType;
            randomNumberStream.HXB = @"ArrivalTable, RateTable";
            // The reset event and InitiallyEnabled definitions have no HXa link, and
            // InitiallyEnabled defaults to "True".
            App.Elements.ElementEventDefinition resetEventName = new App.Elements.ElementEventDefinition("ResetEventName") { DisplayName = @"Event to Reset", Description = @"The name of an event to listen for that when triggered will kill this element.", CategoryName = AddInContexts.ResourceStrings.cP(), RequiredValue = false, DefaultString = @"", };
            EnumPropertyDefinition initiallyEnabled = new EnumPropertyDefinition("InitiallyEnabled", typeof(Dorvetec.DorvetecEnums.BooleanType)) { DisplayName = @"Initially Enabled", Description = @"Determines if this element is enabled at the start of the run.", CategoryName = AddInContexts.ResourceStrings.cP(), DefaultString = @"True", };
            // The order of these nineteen Add calls is a contract with
            // TimerInstance.BindPropertyInstanceReferences, which reads the same positions in the
            // same order. Inserting or moving one here without mirroring it there misassigns every
            // later field or throws an InvalidCastException.
            Bw().Add(intervalType);
            Bw().Add(timeOffset);
            Bw().Add(timeInterval);
            Bw().Add(stateVariableName);
            Bw().Add(stateValue);
            Bw().Add(rateTable);
            Bw().Add(rateScaleFactor);
            Bw().Add(triggeringEventName);
            Bw().Add(triggeringEventCount);
            Bw().Add(arrivalTimeProperty);
            Bw().Add(arrivalEventsPerTimeSlot);
            Bw().Add(arrivalTimeDeviation);
            Bw().Add(arrivalNoShowProbability);
            Bw().Add(repeatingArrivalPattern);
            Bw().Add(maximumEvents);
            Bw().Add(maximumTime);
            Bw().Add(randomNumberStream);
            Bw().Add(resetEventName);
            Bw().Add(initiallyEnabled);
            // Enabled is registered first among the states, and it is the only StateVariable2.
            // GetEnabled's return type and its argument 0 line up with that.
            App.Model.StateVariable2 enabled = new App.Model.StateVariable2("Enabled", false, false, Dorvetec.DorvetecEnums.NumericDataType.Boolean){Description = @"Indicates whether this element is enabled on model run start."};
            App.Facility.RateProperties elapsedTime = new App.Facility.RateProperties("ElapsedTime", true, false){Description = @"The current elapsed model time."};
            GetStates().b(enabled);
            GetStates().b(elapsedTime);
            // The single event this element declares. Its definition is created with a false flag,
            // as Enabled and ElapsedTime are in their own constructors.
            App.FunctionBases.EventDefinition timerEvent = new App.FunctionBases.EventDefinition("Event", false){Description = @"Event fired when the timer interval fires and all timer event conditions are met."};
            GetEvents().B(timerEvent);
        }
        /// <summary>
        /// Every instance made here is given ElementScope.Private, whatever the caller intends. The
        /// name is passed through unchanged.
        /// </summary>
        public override App.Model.ObjectInstance CreateInstance(string name)
        {
            return new TimerInstance(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
        }
        /// <summary>
        /// Resolves the TimerElement definition for the given parent through a&lt;TimerElement&gt;
        /// and then calls CreateInstance on it. The cast holds because the override above returns a
        /// TimerInstance.
        /// </summary>
        public static TimerInstance CreateTimer(string name, AgentStatistics.ModelContext parent)
        {
            return (TimerInstance)App.Elements.ElementDefinitionBase.a<TimerElement>(parent).CreateInstance(name);
        }
        /// <summary>
        /// Returns the state at position 0, which is Enabled, since the constructor registers it
        /// before ElapsedTime. Registering another state ahead of it would change what this
        /// returns.
        /// </summary>
        public App.Model.StateVariable2 GetEnabled()
        {
            return GetStates().A(0);
        }
        /// <summary>
        /// Reports TimerInstance, the same type that CreateInstance constructs, so the two must
        /// change together.
        /// </summary>
        public override System.Type ElementType
        {
            get
            {
                return typeof(TimerInstance);
            }
        }
        /// <summary>
        /// Reports TimerTask, which matches both TimerInstance.CreateElementRunSpace and the cast
        /// in EventCount.
        /// </summary>
        public override System.Type RunSpaceType
        {
            get
            {
                return typeof(TimerTask);
            }
        }
        /// <summary>
        /// Checked in order, the first match wins. Each rule redirects one alternative saved name
        /// to a current property, but only when context.L() is below that rule's threshold. Any
        /// other name, or a load at or above the threshold, goes to the base lookup.
        /// </summary>
        public override App.Model.PropertyDefinition GetPropertyForLoad(string defaultLoadName, AddInContexts.LoadContext context)
        {
            // For example, with context.L() at 78 the name "TriggeringEvent" resolves to
            // TriggeringEventName, while at 79 or above it falls through to the later checks and
            // then to the base.
            if (context.L() < 79 && Csv.NameComparer.a(defaultLoadName, "TriggeringEvent"))
            {
                return Bw().A("TriggeringEventName", App.Bindings.RuleOrigin.Cod);
            }
            // "ResetEvent" is redirected to ResetEventName only while context.L() is below 102.
            if (context.L() < 102 && Csv.NameComparer.a(defaultLoadName, "ResetEvent"))
            {
                return Bw().A("ResetEventName", App.Bindings.RuleOrigin.Cod);
            }
            // "RepeatArrivalPattern" is redirected to RepeatingArrivalPattern only while
            // context.L() is below 223. This is the highest of the three thresholds.
            if (context.L() < 223 && Csv.NameComparer.a(defaultLoadName, "RepeatArrivalPattern"))
            {
                return Bw().A("RepeatingArrivalPattern", App.Bindings.RuleOrigin.Cod);
            }
            // Names that match none of the three rules, including the current property names
            // themselves, are resolved by the base class.
            return base.GetPropertyForLoad(defaultLoadName, context);
        }


        // Element functions
        [Dorvetec.Containers.ElementFunction("EventCount")]
        public static double EventCount(App.Elements.ElementRunSpace instance, AutoCompleteProviders.IRunSpaceContext context)
        {
            // Casts the run space to TimerTask and returns its Count() as a double. This holds for
            // run spaces built by TimerInstance.CreateElementRunSpace; any other run space type
            // would throw an InvalidCastException.
            return ((TimerTask)instance).Count();
        }
    }

    // Element
    internal class TimerInstance : App.Elements.Element
    {
        /// <summary>
        /// Each of the nineteen property fields below starts as null. Its setter is private, so
        /// only BindPropertyInstanceReferences assigns it, and the public accessor returns whatever
        /// that binding stored.
        /// </summary>
        private EnumPropertyItem intervalType;
        public EnumPropertyItem IntervalType()
        {
            return intervalType;
        }
        private void SetIntervalType(EnumPropertyItem value)
        {
            intervalType = value;
        }
        private ExpressionProperty timeOffset;
        public ExpressionProperty TimeOffset()
        {
            return timeOffset;
        }
        private void SetTimeOffset(ExpressionProperty value)
        {
            timeOffset = value;
        }
        private ExpressionProperty timeInterval;
        public ExpressionProperty TimeInterval()
        {
            return timeInterval;
        }
        private void SetTimeInterval(ExpressionProperty value)
        {
            timeInterval = value;
        }
        private App.Facility.StateReference stateVariableName;
        public App.Facility.StateReference StateVariableName()
        {
            return stateVariableName;
        }
        private void SetStateVariableName(App.Facility.StateReference value)
        {
            stateVariableName = value;
        }
        private ExpressionProperty stateValue;
        public ExpressionProperty StateValue()
        {
            return stateValue;
        }
        private void SetStateValue(ExpressionProperty value)
        {
            stateValue = value;
        }
        /// <summary>
        /// The rate table is held as a ReferenceObject, a different type from the definition class
        /// used for it in TimerElement's constructor.
        /// </summary>
        private App.Experimentation.ReferenceObject rateTable;
        public App.Experimentation.ReferenceObject RateTable()
        {
            return rateTable;
        }
        private void SetRateTable(App.Experimentation.ReferenceObject value)
        {
            rateTable = value;
        }
        private ExpressionProperty rateScaleFactor;
        public ExpressionProperty RateScaleFactor()
        {
            return rateScaleFactor;
        }
        private void SetRateScaleFactor(ExpressionProperty value)
        {
            rateScaleFactor = value;
        }
        private App.Elements.EventNameProperty triggeringEventName;
        public App.Elements.EventNameProperty TriggeringEventName()
        {
            return triggeringEventName;
        }
        private void SetTriggeringEventName(App.Elements.EventNameProperty value)
        {
            triggeringEventName = value;
        }
        private ExpressionProperty triggeringEventCount;
        public ExpressionProperty TriggeringEventCount()
        {
            return triggeringEventCount;
        }
        private void SetTriggeringEventCount(ExpressionProperty value)
        {
            triggeringEventCount = value;
        }
        /// <summary>
        /// The arrival time property is held as an ArrivalTimeVariableInstance, while its
        /// definition is a TableAndColumnProperty.
        /// </summary>
        private App.Tables.ArrivalTimeVariableInstance arrivalTimeProperty;
        public App.Tables.ArrivalTimeVariableInstance ArrivalTimeProperty()
        {
            return arrivalTimeProperty;
        }
        private void SetArrivalTimeProperty(App.Tables.ArrivalTimeVariableInstance value)
        {
            arrivalTimeProperty = value;
        }
        private ExpressionProperty arrivalEventsPerTimeSlot;
        public ExpressionProperty ArrivalEventsPerTimeSlot()
        {
            return arrivalEventsPerTimeSlot;
        }
        private void SetArrivalEventsPerTimeSlot(ExpressionProperty value)
        {
            arrivalEventsPerTimeSlot = value;
        }
        private ExpressionProperty arrivalTimeDeviation;
        public ExpressionProperty ArrivalTimeDeviation()
        {
            return arrivalTimeDeviation;
        }
        private void SetArrivalTimeDeviation(ExpressionProperty value)
        {
            arrivalTimeDeviation = value;
        }
        private ExpressionProperty arrivalNoShowProbability;
        public ExpressionProperty ArrivalNoShowProbability()
        {
            return arrivalNoShowProbability;
        }
        private void SetArrivalNoShowProbability(ExpressionProperty value)
        {
            arrivalNoShowProbability = value;
        }
        private EnumPropertyItem repeatingArrivalPattern;
        public EnumPropertyItem RepeatingArrivalPattern()
        {
            return repeatingArrivalPattern;
        }
        private void SetRepeatingArrivalPattern(EnumPropertyItem value)
        {
            repeatingArrivalPattern = value;
        }
        private ExpressionProperty maximumEvents;
        public ExpressionProperty MaximumEvents()
        {
            return maximumEvents;
        }
        private void SetMaximumEvents(ExpressionProperty value)
        {
            maximumEvents = value;
        }
        private ExpressionProperty maximumTime;
        public ExpressionProperty MaximumTime()
        {
            return maximumTime;
        }
        private void SetMaximumTime(ExpressionProperty value)
        {
            maximumTime = value;
        }
        private ExpressionProperty randomNumberStream;
        public ExpressionProperty RandomNumberStream()
        {
            return randomNumberStream;
        }
        private void SetRandomNumberStream(ExpressionProperty value)
        {
            randomNumberStream = value;
        }
        private App.Elements.EventNameProperty resetEventName;
        public App.Elements.EventNameProperty ResetEventName()
        {
            return resetEventName;
        }
        private void SetResetEventName(App.Elements.EventNameProperty value)
        {
            resetEventName = value;
        }
        private EnumPropertyItem initiallyEnabled;
        public EnumPropertyItem InitiallyEnabled()
        {
            return initiallyEnabled;
        }
        private void SetInitiallyEnabled(EnumPropertyItem value)
        {
            initiallyEnabled = value;
        }
        /// <summary>
        /// Only forwards to the base constructor. Every property field stays null until
        /// BindPropertyInstanceReferences has run.
        /// </summary>
        public TimerInstance(TimerElement elementDefinition, string name, Dorvetec.DorvetecEnums.ElementScope definingScope)
            : base(elementDefinition, name, definingScope)
        {
        }
        /// <summary>
        /// Lets the base class bind its own items first and take its index back. It then reads
        /// nineteen consecutive entries from propertyGroup, casting each to the type of the
        /// matching field. For example, if the base returns 5, IntervalType is read from index 5,
        /// InitiallyEnabled from index 23, and 24 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int context)
        {
            context = base.BindPropertyInstanceReferences(context);
            // Post-increment means each line reads the current index and then advances it by one,
            // so the order of these calls must match the order of the Bw().Add calls in
            // TimerElement's constructor.
            SetIntervalType((EnumPropertyItem)propertyGroup[context++]);
            SetTimeOffset((ExpressionProperty)propertyGroup[context++]);
            SetTimeInterval((ExpressionProperty)propertyGroup[context++]);
            SetStateVariableName((App.Facility.StateReference)propertyGroup[context++]);
            SetStateValue((ExpressionProperty)propertyGroup[context++]);
            SetRateTable((App.Experimentation.ReferenceObject)propertyGroup[context++]);
            SetRateScaleFactor((ExpressionProperty)propertyGroup[context++]);
            SetTriggeringEventName((App.Elements.EventNameProperty)propertyGroup[context++]);
            SetTriggeringEventCount((ExpressionProperty)propertyGroup[context++]);
            SetArrivalTimeProperty((App.Tables.ArrivalTimeVariableInstance)propertyGroup[context++]);
            SetArrivalEventsPerTimeSlot((ExpressionProperty)propertyGroup[context++]);
            SetArrivalTimeDeviation((ExpressionProperty)propertyGroup[context++]);
            SetArrivalNoShowProbability((ExpressionProperty)propertyGroup[context++]);
            SetRepeatingArrivalPattern((EnumPropertyItem)propertyGroup[context++]);
            SetMaximumEvents((ExpressionProperty)propertyGroup[context++]);
            SetMaximumTime((ExpressionProperty)propertyGroup[context++]);
            SetRandomNumberStream((ExpressionProperty)propertyGroup[context++]);
            SetResetEventName((App.Elements.EventNameProperty)propertyGroup[context++]);
            // The last of the nineteen reads. A property added after InitiallyEnabled in the
            // definition needs a matching line after this one.
            SetInitiallyEnabled((EnumPropertyItem)propertyGroup[context++]);
            // Returns the index just past this class's entries, so a subclass overriding this
            // method can continue binding from there.
            return context;
        }
        /// <summary>
        /// Builds the TimerTask run space, passing this instance along with the model and run
        /// context. Its type matches TimerElement.RunSpaceType and the cast in EventCount.
        /// </summary>
        public override App.Elements.ElementRunSpace CreateElementRunSpace(App.Facility.ObjectRunSpace model, AddInRegistry.SimulationRun facilityContext)
        {
            return new TimerTask(model, facilityContext, this);
        }
        public override int IconIndex
        {
            get
            {
                return 12;
            }
        }
    }
}
