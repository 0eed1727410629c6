namespace Properties;

/// <summary>
/// Design-time instance of a timer; holds typed references to its property values, bound by
/// position after load.
/// </summary>
class TimerElement : Q.ElementBase
{
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetIntervalType() => this._intervalType;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetIntervalType(App.Processing.EnumProperty value) => _intervalType = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetTimeOffset() => this._timeOffset;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTimeOffset(App.Processing.ExpressionElementProperty value) => _timeOffset = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetTimeInterval() => this._timeInterval;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTimeInterval(App.Processing.ExpressionElementProperty value) => _timeInterval = value;
  [System.Runtime.CompilerServices.SpecialName]
  public U.StateVariableHolder GetStateVariableName() => this._stateVariableName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetStateVariableName(U.StateVariableHolder value) => _stateVariableName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetStateValue() => this._stateValue;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetStateValue(App.Processing.ExpressionElementProperty value) => _stateValue = value;
  [System.Runtime.CompilerServices.SpecialName]
  public p.TableHolder GetRateTable() => this._rateTable;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRateTable(p.TableHolder value) => _rateTable = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetRateScaleFactor() => this._rateScaleFactor;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRateScaleFactor(App.Processing.ExpressionElementProperty value) => _rateScaleFactor = value;
  [System.Runtime.CompilerServices.SpecialName]
  public ParameterGrid.EventNameHolder GetTriggeringEventName() => this._triggeringEventName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTriggeringEventName(ParameterGrid.EventNameHolder value) => _triggeringEventName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetTriggeringEventCount() => this._triggeringEventCount;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetTriggeringEventCount(App.Processing.ExpressionElementProperty value) => _triggeringEventCount = value;
  [System.Runtime.CompilerServices.SpecialName]
  public Rules.ArrivalTimeHolder GetArrivalTime() => this._arrivalTime;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalTime(Rules.ArrivalTimeHolder value) => _arrivalTime = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetArrivalEventsPerTimeSlot() => this._arrivalEventsPerTimeSlot;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalEventsPerTimeSlot(App.Processing.ExpressionElementProperty value) => _arrivalEventsPerTimeSlot = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetArrivalTimeDeviation() => this._arrivalTimeDeviation;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalTimeDeviation(App.Processing.ExpressionElementProperty value) => _arrivalTimeDeviation = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetArrivalNoShowProbability() => this._arrivalNoShowProbability;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetArrivalNoShowProbability(App.Processing.ExpressionElementProperty value) => _arrivalNoShowProbability = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetRepeatingArrivalPattern() => this._repeatingArrivalPattern;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRepeatingArrivalPattern(App.Processing.EnumProperty value) => _repeatingArrivalPattern = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetMaximumEvents() => this._maximumEvents;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetMaximumEvents(App.Processing.ExpressionElementProperty value) => _maximumEvents = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetMaximumTime() => this._maximumTime;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetMaximumTime(App.Processing.ExpressionElementProperty value) => _maximumTime = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.ExpressionElementProperty GetRandomNumberStream() => this._randomNumberStream;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetRandomNumberStream(App.Processing.ExpressionElementProperty value) => _randomNumberStream = value;
  [System.Runtime.CompilerServices.SpecialName]
  public ParameterGrid.EventNameHolder GetResetEventName() => this._resetEventName;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetResetEventName(ParameterGrid.EventNameHolder value) => _resetEventName = value;
  [System.Runtime.CompilerServices.SpecialName]
  public App.Processing.EnumProperty GetInitiallyEnabled() => this._initiallyEnabled;
  [System.Runtime.CompilerServices.SpecialName]
  private void SetInitiallyEnabled(App.Processing.EnumProperty value) => _initiallyEnabled = value;

  public TimerElement(TimerDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
  {
  }

  /// <summary>
  /// Reads the property slots in the same order TimerDefinition adds them to ay(), starting after
  /// the base class slots. Each cast throws if the order differs, so keep both lists in step.
  /// Returns the next free index for any subclass.
  /// </summary>
  protected override int BindPropertyInstanceReferences(int index)
  {
    index = base.BindPropertyInstanceReferences(index);
    this.SetIntervalType((App.Processing.EnumProperty)this.Cov[index++]);
    this.SetTimeOffset((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetTimeInterval((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetStateVariableName((U.StateVariableHolder)this.Cov[index++]);
    this.SetStateValue((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetRateTable((p.TableHolder)this.Cov[index++]);
    this.SetRateScaleFactor((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetTriggeringEventName((ParameterGrid.EventNameHolder)this.Cov[index++]);
    this.SetTriggeringEventCount((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetArrivalTime((Rules.ArrivalTimeHolder)this.Cov[index++]);
    this.SetArrivalEventsPerTimeSlot((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetArrivalTimeDeviation((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetArrivalNoShowProbability((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetRepeatingArrivalPattern((App.Processing.EnumProperty)this.Cov[index++]);
    this.SetMaximumEvents((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetMaximumTime((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetRandomNumberStream((App.Processing.ExpressionElementProperty)this.Cov[index++]);
    this.SetResetEventName((ParameterGrid.EventNameHolder)this.Cov[index++]);
    this.SetInitiallyEnabled((App.Processing.EnumProperty)this.Cov[index++]);
    return index;
  }

  /// <summary>
  /// Each run of the model gets its own TimerRunSpace built from this element, which holds the live
  /// state.
  /// </summary>
  public override Q.ElementRunSpaceBase CreateElementRunSpace(App.Processing.AssociatedObject associatedObject, Grids.AllocationHost host) => new TimerRunSpace(associatedObject, host, this);
  public override int IconIndex => 12;
  private App.Processing.EnumProperty _intervalType;
  private App.Processing.ExpressionElementProperty _timeOffset;
  private App.Processing.ExpressionElementProperty _timeInterval;
  private U.StateVariableHolder _stateVariableName;
  private App.Processing.ExpressionElementProperty _stateValue;
  private p.TableHolder _rateTable;
  private App.Processing.ExpressionElementProperty _rateScaleFactor;
  private ParameterGrid.EventNameHolder _triggeringEventName;
  private App.Processing.ExpressionElementProperty _triggeringEventCount;
  private Rules.ArrivalTimeHolder _arrivalTime;
  private App.Processing.ExpressionElementProperty _arrivalEventsPerTimeSlot;
  private App.Processing.ExpressionElementProperty _arrivalTimeDeviation;
  private App.Processing.ExpressionElementProperty _arrivalNoShowProbability;
  private App.Processing.EnumProperty _repeatingArrivalPattern;
  private App.Processing.ExpressionElementProperty _maximumEvents;
  private App.Processing.ExpressionElementProperty _maximumTime;
  private App.Processing.ExpressionElementProperty _randomNumberStream;
  private ParameterGrid.EventNameHolder _resetEventName;
  private App.Processing.EnumProperty _initiallyEnabled;
}
