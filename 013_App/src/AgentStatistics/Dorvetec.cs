/*
 * Wraps one element run space so extension code can read its properties, states, events, execution
 * context and display name. ElementDataAdapter hands out a StateCollection and an EventCollection,
 * each built on first use and then cached. Each collection walks a list on the run space's
 * definition (FWz for states, FWZ for event bindings) and builds a new wrapper for each item every
 * time one is asked for. StateCollection.CreateState chooses the wrapper class from the state's
 * runtime type. Many accessors run the time-source check before touching run-space data, but
 * ExecutionContext, the Count and Name properties, NullableValue, the enumerators and every
 * EventCollection member skip it.
 */
using System;
using System.Collections.Generic;
using GalteZa;

namespace AgentStatistics {
    /// <summary>
    /// Adapter that exposes one element's run space to extensions. Property, state, event and
    /// display-name access first checks the calling thread through the run space's time source and
    /// throws DorvetecCrossThreadException on failure.
    /// </summary>
    internal class ElementDataAdapter : IElementData {
        /// <summary>
        /// The run space every accessor reads from. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        private App.Elements.ElementRunSpace runSpace;
        /// <summary>
        /// Cached wrapper objects. Each stays null until its property is first read, and the same
        /// instance is returned afterwards.
        /// </summary>
        private StateCollection states;
        private EventCollection events;
        private Targets.ElementExecutionContext executionContext;
        public ElementDataAdapter(App.Elements.ElementRunSpace elementRunSpace) {
            runSpace = elementRunSpace;
        }
        public App.Elements.ElementRunSpace GetElement() {
            return runSpace;
        }
        public IPropertyReaders Properties {
            get {
                // The check runs before Definition is touched, so a caller that fails it gets the
                // exception instead of data. The dVz reader object is returned as is, without a
                // wrapper.
                runSpace.GetTimeSource().l<DorvetecCrossThreadException>();
                return runSpace.Definition.dVz;
            }
        }
        public IStates States {
            get {
                runSpace.GetTimeSource().l<DorvetecCrossThreadException>();
                // Lazy creation happens only after the check above passes. Every later caller then
                // shares this one StateCollection.
                if (states == null) {
                    states = new StateCollection(runSpace);
                }
                return states;
            }
        }
        public IEvents Events {
            get {
                runSpace.GetTimeSource().l<DorvetecCrossThreadException>();
                if (events == null) {
                    events = new EventCollection(runSpace);
                }
                return events;
            }
        }
        public IExecutionContext ExecutionContext {
            get {
                // Unlike its sibling properties, this getter makes no time-source call before
                // creating or returning the context.
                if (executionContext == null) {
                    executionContext = new Targets.ElementExecutionContext(runSpace);
                }
                return executionContext;
            }
        }
        public string HierarchicalDisplayName {
            get {
                runSpace.GetTimeSource().l<DorvetecCrossThreadException>();
                return runSpace.GetHierarchicalDisplayName();
            }
        }
    }

    /// <summary>
    /// Presents the definition's FWz state properties as IState wrappers bound to this run space.
    /// Name lookup, index lookup and enumeration each call CreateState again, so two lookups of the
    /// same state return two distinct wrapper objects over the same underlying state.
    /// </summary>
    internal class StateCollection : IStates, INamedDorvetecCollection<IState> {
        private App.Elements.ElementRunSpace runSpace;
        internal App.Elements.ElementRunSpace GetElement() {
            return runSpace;
        }
        public StateCollection(App.Elements.ElementRunSpace elementRunSpace) {
            runSpace = elementRunSpace;
        }
        /// <summary>
        /// Tests the state with `as` against three specialised types in this order, and the first
        /// match wins. A StringTableValue becomes a StringState whose StateValue parses text.
        /// Anything that matches none of them becomes a PlainState, which reads the value as a
        /// number.
        /// </summary>
        internal IState CreateState(App.Model.StateRunSpace stateRunSpace) {
            App.Expressions3.StringTableValue stringValue = stateRunSpace as App.Expressions3.StringTableValue;
            if (stringValue != null) {
                return new StringState(stringValue);
            }
            App.Expressions3.NullableDateTimeStateVariable dateTimeVariable = stateRunSpace as App.Expressions3.NullableDateTimeStateVariable;
            if (dateTimeVariable != null) {
                return new DateTimeState(dateTimeVariable);
            }
            App.Expressions3.NullableDoubleDateStateVariable doubleDateVariable = stateRunSpace as App.Expressions3.NullableDoubleDateStateVariable;
            if (doubleDateVariable != null) {
                return new DateTimeCellState(doubleDateVariable);
            }
            return new PlainState(stateRunSpace);
        }
        private void EnsureAttached() {
            // Only a RunSpaceInfo with no ParentObjectRunSpace2 is rejected, which per the message
            // is a row no longer in its table. Run spaces of any other kind always pass.
            if (runSpace is App.Facility.RunSpaceInfo && runSpace.ParentObjectRunSpace2 == null) {
                throw new InvalidOperationException("This row is no longer part of a table");
            }
        }
        public IState this[string name] {
            get {
                // A null name throws ArgumentNullException and an empty name throws
                // ArgumentException. A name that matches nothing returns null instead of throwing.
                if (name == null) {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0) {
                    throw new ArgumentException(Parsing.NameValidator.EmptyNameMessage, "name");
                }
                EnsureAttached();
                // A linear scan of FWz, so the first property whose name passes Csv.NameComparer.a
                // wins when names repeat.
                foreach (App.Model.StateValueProperty stateProperty in runSpace.Definition.FWz) {
                    if (Csv.NameComparer.a(stateProperty.Element.Name, name)) {
                        return CreateState(stateProperty.GetStateRunSpace(runSpace));
                    }
                }
                return null;
            }
        }
        public int Count {
            get {
                // No EnsureAttached here, so Count still answers for a row that has left its
                // table, while the indexers and enumeration throw for it.
                return runSpace.Definition.FWz.Count;
            }
        }
        public IState this[int index] {
            get {
                EnsureAttached();
                // No range check is done here; an out-of-range index gets whatever FWz's own
                // indexer does.
                App.Model.StateValueProperty stateProperty = runSpace.Definition.FWz[index];
                return CreateState(stateProperty.GetStateRunSpace(runSpace));
            }
        }
        public IEnumerator<IState> GetEnumerator() {
            // Attachment is checked only when the enumerator is created. A row detached part-way
            // through an enumeration is not checked again.
            EnsureAttached();
            return new StateEnumerator(this, runSpace);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            EnsureAttached();
            return new StateEnumerator(this, runSpace);
        }
        /// <summary>
        /// Wraps a numeric state. Value reads and writes with no time-source call, while StateValue
        /// makes one on each access.
        /// </summary>
        private class PlainState : IRealState, IState {
            private App.Model.StateRunSpace state;
            internal PlainState(App.Model.StateRunSpace stateRunSpace) {
                state = stateRunSpace;
            }
            public double Value {
                get {
                    // Reads through GetNumber, whereas StateValue below uses an explicit double
                    // cast on the same ExpressionValue.
                    return state.ExpressionValue.GetNumber();
                }
                set {
                    state.ExpressionValue = (Engine.ExpressionValue)value;
                }
            }
            [Obsolete("Use SetTimeValue")]
            public void SetValue(double amount, TimeUnit unit) {
                SetTimeValue(amount, unit);
            }
            public void SetTimeValue(double amount, TimeUnit unit) {
                // Each typed setter first requires the state's unit type to match, throwing a
                // message-less InvalidOperationException otherwise. It then passes the unit type,
                // the unit enum's integer, the run context's unit conversions and the amount to
                // Csv.UnitConverter.A, and stores the result through Value.
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Time) {
                    throw new InvalidOperationException();
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, (int)unit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetLengthValue")]
            public void SetValue(double amount, LengthUnit unit) {
                SetLengthValue(amount, unit);
            }
            public void SetLengthValue(double amount, LengthUnit unit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Length) {
                    throw new InvalidOperationException();
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Length, (int)unit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetTravelRateValue")]
            public void SetValue(double amount, TravelRateUnit unit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelRate) {
                    throw new InvalidOperationException();
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)unit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            public void SetTravelRateValue(double amount, LengthUnit lengthUnit, TimeUnit timeUnit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelRate) {
                    throw new InvalidOperationException();
                }
                // The two-unit overload reports through its bool result whether the pair maps to a
                // rate unit. Only then is rateUnit used, and false produces the message below.
                if (!Csv.UnitConverter.A(lengthUnit, timeUnit, out var rateUnit)) {
                    throw new InvalidOperationException("Not a supported combination of LengthUnit and TimeUnit");
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.TravelRate, (int)rateUnit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            public void SetTravelAccelerationValue(double amount, LengthUnit lengthUnit, TimeUnit timeUnit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.TravelAcceleration) {
                    throw new InvalidOperationException();
                }
                // The length and time pair is combined with the int overload of
                // Csv.UnitConverter.A, with no support check like the one in SetTravelRateValue.
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.TravelAcceleration, Csv.UnitConverter.A((int)lengthUnit, (int)timeUnit), state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetVolumeValue")]
            public void SetValue(double amount, VolumeUnit unit) {
                SetVolumeValue(amount, unit);
            }
            public void SetVolumeValue(double amount, VolumeUnit unit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Volume) {
                    throw new InvalidOperationException();
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Volume, (int)unit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetVolumeRateValue")]
            public void SetValue(double amount, VolumeUnit volumeUnit, TimeUnit timeUnit) {
                SetVolumeRateValue(amount, volumeUnit, timeUnit);
            }
            public void SetVolumeRateValue(double amount, VolumeUnit volumeUnit, TimeUnit timeUnit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate) {
                    throw new InvalidOperationException();
                }
                // The volume and time pair is combined the same way as in
                // SetTravelAccelerationValue before the value is stored.
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate, Csv.UnitConverter.A((int)volumeUnit, (int)timeUnit), state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetMassValue")]
            public void SetValue(double amount, MassUnit unit) {
                SetMassValue(amount, unit);
            }
            public void SetMassValue(double amount, MassUnit unit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.Weight) {
                    throw new InvalidOperationException();
                }
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Weight, (int)unit, state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            [Obsolete("Use SetMassRateValue")]
            public void SetValue(double amount, MassUnit massUnit, TimeUnit timeUnit) {
                SetMassRateValue(amount, massUnit, timeUnit);
            }
            public void SetMassRateValue(double amount, MassUnit massUnit, TimeUnit timeUnit) {
                if (state.GetElementState().GetUnitType() != Dorvetec.DorvetecEnums.UnitType.WeightFlowRate) {
                    throw new InvalidOperationException();
                }
                // The mass and time pair is combined with the same int overload, under the
                // WeightFlowRate unit type.
                Value = Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.WeightFlowRate, Csv.UnitConverter.A((int)massUnit, (int)timeUnit), state.GetRunSpace().GetRunSpaceContext().GetUnitConversions(), amount);
            }
            public string Name {
                get {
                    return state.Name;
                }
            }
            public double StateValue {
                get {
                    // Both the getter and the setter make the time-source call before touching
                    // ExpressionValue.
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    return (double)state.ExpressionValue;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    state.ExpressionValue = (Engine.ExpressionValue)value;
                }
            }
        }
        /// <summary>
        /// Wraps a text state. Value returns and stores the string as is, and StateValue maps it to
        /// and from a number.
        /// </summary>
        private class StringState : IStringState, IState {
            private App.Expressions3.StringTableValue state;

            internal StringState(App.Expressions3.StringTableValue stringValue) {
                state = stringValue;
            }
            public string Value {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    return state.GetStoredValue();
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    state.SetStoredValue(value);
                }
            }
            public string Name {
                get {
                    return state.Name;
                }
            }
            public double StateValue {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    double result = double.NaN;
                    // Parsing uses invariant culture and NumberStyles.Any, so "1,234.5" gives
                    // 1234.5 (thousands separators are allowed) and "abc" gives NaN. A null or
                    // empty stored string also gives NaN.
                    if (double.TryParse(state.GetStoredValue(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result)) {
                        return result;
                    }
                    return double.NaN;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    // Writing uses invariant culture too, so 0.5 is stored as "0.5" whatever the
                    // machine's culture.
                    state.SetStoredValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }
        /// <summary>
        /// Wraps a nullable date state. Value turns an empty state into DateTime.MinValue, so a
        /// caller cannot tell empty from that date. NullableValue exposes the null directly and
        /// makes no time-source call.
        /// </summary>
        private class DateTimeState : IDateTimeState, IState {
            private App.Expressions3.NullableDateTimeStateVariable state;
            internal DateTimeState(App.Expressions3.NullableDateTimeStateVariable variable) {
                state = variable;
            }
            public DateTime Value {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    DateTime? current = state.Value;
                    if (current.HasValue) {
                        return current.Value;
                    }
                    return DateTime.MinValue;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    state.Value = value;
                }
            }
            public DateTime? NullableValue {
                get {
                    return state.Value;
                }
                set {
                    state.Value = value;
                }
            }
            public string Name {
                get {
                    return state.Name;
                }
            }
            public double StateValue {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    if (state.Value.HasValue) {
                        // The result is the gap between the stored date and the run clock's f()
                        // result, in hours. A stored value 90 minutes after f() reads back as 1.5.
                        // An empty state reads as NaN.
                        return (state.Value.Value - state.GetRunSpace().GetRunSpaceContext().GetRunClock().f()).TotalHours;
                    }
                    return double.NaN;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    // NaN is the empty marker both ways. Writing NaN clears the state, and any
                    // other number goes through the run clock's ToDateTime.
                    if (double.IsNaN(value)) {
                        state.Value = null;
                        return;
                    }
                    state.Value = state.GetRunSpace().GetRunSpaceContext().GetRunClock().ToDateTime(value);
                }
            }
        }
        /// <summary>
        /// Has the same members and the same logic as DateTimeState, but over a
        /// NullableDoubleDateStateVariable. The two class bodies are line-for-line alike, so a
        /// change to one almost always belongs in the other.
        /// </summary>
        private class DateTimeCellState : IDateTimeState, IState {
            private App.Expressions3.NullableDoubleDateStateVariable state;
            internal DateTimeCellState(App.Expressions3.NullableDoubleDateStateVariable variable) {
                state = variable;
            }
            public DateTime Value {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    DateTime? current = state.Value;
                    if (current.HasValue) {
                        return current.Value;
                    }
                    return DateTime.MinValue;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    state.Value = value;
                }
            }
            public DateTime? NullableValue {
                get {
                    return state.Value;
                }
                set {
                    state.Value = value;
                }
            }
            public string Name {
                get {
                    return state.Name;
                }
            }
            public double StateValue {
                get {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    if (state.Value.HasValue) {
                        // Same conversion as DateTimeState: hours from the run clock's f() result,
                        // or NaN when the state is empty.
                        return (state.Value.Value - state.GetRunSpace().GetRunSpaceContext().GetRunClock().f()).TotalHours;
                    }
                    return double.NaN;
                }
                set {
                    state.GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();
                    if (double.IsNaN(value)) {
                        state.Value = null;
                        return;
                    }
                    state.Value = state.GetRunSpace().GetRunSpaceContext().GetRunClock().ToDateTime(value);
                }
            }
        }
        /// <summary>
        /// Steps through FWz and builds each IState through the owning collection's CreateState.
        /// Every read of Current makes a new wrapper, so reading it twice gives two objects.
        /// </summary>
        private class StateEnumerator : IEnumerator<IState> {
            private StateCollection owner;
            private App.Elements.ElementRunSpace runSpace;
            private IEnumerator<App.Model.StateValueProperty> inner;
            internal StateEnumerator(StateCollection collection, App.Elements.ElementRunSpace elementRunSpace) {
                owner = collection;
                runSpace = elementRunSpace;
                // The cast requires FWz's enumerator to implement the generic IEnumerator of
                // StateValueProperty; otherwise construction throws InvalidCastException.
                inner = (IEnumerator<App.Model.StateValueProperty>)runSpace.Definition.FWz.GetEnumerator();
            }
            public IState Current {
                get {
                    App.Model.StateValueProperty stateProperty = inner.Current;
                    // No attachment or time-source check is made here; only the collection's
                    // GetEnumerator checked attachment.
                    return owner.CreateState(stateProperty.GetStateRunSpace(runSpace));
                }
            }
            public void Dispose() {
                inner.Dispose();
            }
            object System.Collections.IEnumerator.Current {
                get {
                    App.Model.StateValueProperty stateProperty = inner.Current;
                    return owner.CreateState(stateProperty.GetStateRunSpace(runSpace));
                }
            }
            public bool MoveNext() {
                return inner.MoveNext();
            }
            public void Reset() {
                inner.Reset();
            }
        }
    }

    /// <summary>
    /// Mirrors StateCollection over the definition's FWZ event bindings, handing back whatever
    /// ResolveTrigger returns for this run space. No member makes a time-source call or checks
    /// attachment, unlike the state side.
    /// </summary>
    internal class EventCollection : IEvents, INamedDorvetecCollection<IEvent> {
        private App.Elements.ElementRunSpace runSpace;
        public EventCollection(App.Elements.ElementRunSpace elementRunSpace) {
            runSpace = elementRunSpace;
        }
        public IEvent this[string name] {
            get {
                if (name == null) {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0) {
                    throw new ArgumentException(Parsing.NameValidator.EmptyNameMessage, "name");
                }
                // Same argument rules as the state name lookup. The first binding whose definition
                // name passes Csv.NameComparer.a wins, and an unmatched name returns null.
                foreach (Constraints.EventDefinitionBinding binding in runSpace.Definition.FWZ) {
                    if (Csv.NameComparer.a(binding.definition.Name, name)) {
                        return binding.ResolveTrigger(runSpace);
                    }
                }
                return null;
            }
        }
        public int Count {
            get {
                return runSpace.Definition.FWZ.Count;
            }
        }
        public IEvent this[int index] {
            get {
                // No range check is done here; FWZ's own indexer decides what an out-of-range
                // index does.
                return runSpace.Definition.FWZ[index].ResolveTrigger(runSpace);
            }
        }
        public IEnumerator<IEvent> GetEnumerator() {
            return new EventEnumerator(runSpace);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new EventEnumerator(runSpace);
        }
        /// <summary>
        /// Needs no owning collection, since each binding resolves its own trigger from the run
        /// space. Current calls ResolveTrigger on every read.
        /// </summary>
        private class EventEnumerator : IEnumerator<IEvent> {
            private App.Elements.ElementRunSpace runSpace;
            private IEnumerator<Constraints.EventDefinitionBinding> inner;
            internal EventEnumerator(App.Elements.ElementRunSpace elementRunSpace) {
                runSpace = elementRunSpace;
                // Like StateEnumerator, this relies on FWZ's enumerator implementing the generic
                // interface, or the cast throws InvalidCastException.
                inner = (IEnumerator<Constraints.EventDefinitionBinding>)runSpace.Definition.FWZ.GetEnumerator();
            }
            public IEvent Current {
                get {
                    return inner.Current.ResolveTrigger(runSpace);
                }
            }
            public void Dispose() {
                inner.Dispose();
            }
            object System.Collections.IEnumerator.Current {
                get {
                    return inner.Current.ResolveTrigger(runSpace);
                }
            }
            public bool MoveNext() {
                return inner.MoveNext();
            }
            public void Reset() {
                inner.Reset();
            }
        }
    }
}
