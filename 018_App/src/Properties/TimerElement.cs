/*
 * Holds the bound property objects of one Timer element and builds a TimerRunSpace when
 * CreateElementRunSpace is called. BindPropertyInstanceReferences fills the nineteen private
 * fields by reading consecutive slots of Cov, starting at the index the base class returns. The
 * reads follow the order in which TimerDefinition's constructor adds its properties. The public
 * getters then expose those objects. Each field is written only through its private setter, and
 * only the binding method calls the setters.
 */
namespace Properties;

class TimerElement : Q.ElementBase
{
  /// <summary>
  /// Every getter returns null until BindPropertyInstanceReferences has run, because the fields
  /// start unset and nothing else assigns them.
  /// </summary>
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetIntervalType() => this._intervalType;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetIntervalType(App.Processing.EnumProperty value) => _intervalType = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetTimeOffset() => this._timeOffset;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTimeOffset(global::App.Storage.ExpressionProperty value) => _timeOffset = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetTimeInterval() => this._timeInterval;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTimeInterval(global::App.Storage.ExpressionProperty value) => _timeInterval = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Facility.StateReference GetStateVariableName() => this._stateVariableName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetStateVariableName(global::App.Facility.StateReference value) => _stateVariableName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetStateValue() => this._stateValue;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetStateValue(global::App.Storage.ExpressionProperty value) => _stateValue = value;
  [System.Runtime.CompilerServices.SpecialName]
  public p.TableHolder GetRateTable() => this._rateTable;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRateTable(p.TableHolder value) => _rateTable = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetRateScaleFactor() => this._rateScaleFactor;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRateScaleFactor(global::App.Storage.ExpressionProperty value) => _rateScaleFactor = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Elements.EventNameProperty GetTriggeringEventName() => this._triggeringEventName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTriggeringEventName(global::App.Elements.EventNameProperty value) => _triggeringEventName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetTriggeringEventCount() => this._triggeringEventCount;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTriggeringEventCount(global::App.Storage.ExpressionProperty value) => _triggeringEventCount = value;
  [System.Runtime.CompilerServices.SpecialName]
  public Rules.ArrivalTimeHolder GetArrivalTime() => this._arrivalTime;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalTime(Rules.ArrivalTimeHolder value) => _arrivalTime = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetArrivalEventsPerTimeSlot() => this._arrivalEventsPerTimeSlot;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalEventsPerTimeSlot(global::App.Storage.ExpressionProperty value) => _arrivalEventsPerTimeSlot = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetArrivalTimeDeviation() => this._arrivalTimeDeviation;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalTimeDeviation(global::App.Storage.ExpressionProperty value) => _arrivalTimeDeviation = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetArrivalNoShowProbability() => this._arrivalNoShowProbability;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalNoShowProbability(global::App.Storage.ExpressionProperty value) => _arrivalNoShowProbability = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetRepeatingArrivalPattern() => this._repeatingArrivalPattern;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRepeatingArrivalPattern(App.Processing.EnumProperty value) => _repeatingArrivalPattern = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetMaximumEvents() => this._maximumEvents;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetMaximumEvents(global::App.Storage.ExpressionProperty value) => _maximumEvents = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetMaximumTime() => this._maximumTime;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetMaximumTime(global::App.Storage.ExpressionProperty value) => _maximumTime = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Storage.ExpressionProperty GetRandomNumberStream() => this._randomNumberStream;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRandomNumberStream(global::App.Storage.ExpressionProperty value) => _randomNumberStream = value;
  [System.Runtime.CompilerServices.SpecialName]
  public global::App.Elements.EventNameProperty GetResetEventName() => this._resetEventName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetResetEventName(global::App.Elements.EventNameProperty value) => _resetEventName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetInitiallyEnabled() => this._initiallyEnabled;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetInitiallyEnabled(App.Processing.EnumProperty value) => _initiallyEnabled = value;

  /// <summary>
  /// The constructor body is empty, so the fields stay unset until binding.
  /// </summary>
  public TimerElement(TimerDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
  {
  }

  /// <summary>
  /// Reads nineteen consecutive slots of Cov, one per field, each cast to the field's type. The
  /// order runs from IntervalType to InitiallyEnabled, as in TimerDefinition's constructor, so
  /// adding, removing or moving a property means changing both lists at the same position. A slot
  /// holding an object of another type makes its cast throw InvalidCastException.
  /// </summary>
  protected override int BindPropertyInstanceReferences(int index)
  {
    // The base class binds first, and its returned index is where the Timer's reads start. The
    // Timer's slots therefore always follow the base class's.
    index = base.BindPropertyInstanceReferences(index);
    // Each index++ reads the current slot and then advances by one. With a base result of 5,
    // IntervalType comes from slot 5, TimeOffset from 6, and InitiallyEnabled from 23.
    this.SetIntervalType((App.Processing.EnumProperty)this.Cov[index++]);
    this.SetTimeOffset((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetTimeInterval((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetStateVariableName((global::App.Facility.StateReference)this.Cov[index++]);
    this.SetStateValue((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetRateTable((p.TableHolder)this.Cov[index++]);
    this.SetRateScaleFactor((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetTriggeringEventName((global::App.Elements.EventNameProperty)this.Cov[index++]);
    this.SetTriggeringEventCount((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetArrivalTime((Rules.ArrivalTimeHolder)this.Cov[index++]);
    this.SetArrivalEventsPerTimeSlot((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetArrivalTimeDeviation((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetArrivalNoShowProbability((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetRepeatingArrivalPattern((App.Processing.EnumProperty)this.Cov[index++]);
    this.SetMaximumEvents((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetMaximumTime((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetRandomNumberStream((global::App.Storage.ExpressionProperty)this.Cov[index++]);
    this.SetResetEventName((global::App.Elements.EventNameProperty)this.Cov[index++]);
    this.SetInitiallyEnabled((App.Processing.EnumProperty)this.Cov[index++]);
    // Returns the position just past the last slot read, 24 in the example above, so the caller
    // can continue from there.
    return index;
  }

  /// <summary>
  /// Passes this element to each new TimerRunSpace. TimerDefinition.EventCount depends on run
  /// spaces for this element being of that type.
  /// </summary>
  public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace associatedObject, global::AddInRegistry.SimulationRun host) => new TimerRunSpace(associatedObject, host, this);
  public override int IconIndex => 12;
  /// <summary>
  /// The fields are declared in the same order as the slots BindPropertyInstanceReferences reads
  /// into them.
  /// </summary>
  private App.Processing.EnumProperty _intervalType;
  private global::App.Storage.ExpressionProperty _timeOffset;
  private global::App.Storage.ExpressionProperty _timeInterval;
  private global::App.Facility.StateReference _stateVariableName;
  private global::App.Storage.ExpressionProperty _stateValue;
  private p.TableHolder _rateTable;
  private global::App.Storage.ExpressionProperty _rateScaleFactor;
  private global::App.Elements.EventNameProperty _triggeringEventName;
  private global::App.Storage.ExpressionProperty _triggeringEventCount;
  private Rules.ArrivalTimeHolder _arrivalTime;
  private global::App.Storage.ExpressionProperty _arrivalEventsPerTimeSlot;
  private global::App.Storage.ExpressionProperty _arrivalTimeDeviation;
  private global::App.Storage.ExpressionProperty _arrivalNoShowProbability;
  private App.Processing.EnumProperty _repeatingArrivalPattern;
  private global::App.Storage.ExpressionProperty _maximumEvents;
  private global::App.Storage.ExpressionProperty _maximumTime;
  private global::App.Storage.ExpressionProperty _randomNumberStream;
  private global::App.Elements.EventNameProperty _resetEventName;
  private App.Processing.EnumProperty _initiallyEnabled;
}
