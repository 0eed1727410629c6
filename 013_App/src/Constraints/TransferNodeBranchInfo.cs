/*
 * Computes changeover (setup) times at run time. ChangeoverMatrix2 evaluates an operation
 * attribute for each request against a resource and compares it with the value kept from the
 * previous token. It appends times to the caller's list, either from a cell of an explicit matrix
 * indexed by old and new value or from every ChangeoverRule registered under a key built from
 * from/to conditions. RegisterRule must fill the rule table before ComputeTimes can find anything,
 * and only the token overload of ComputeTimes advances the remembered value. ChangeoverSnapshot
 * records one changeover, and StateTimeAccumulator keeps a time-weighted sum of the accessor's
 * CurrentDepth.
 */
namespace Constraints;

using System;
using System.Collections.Generic;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Storage;
using App.Tables;
using App.Tokens;
using AddInContexts;
using AutoCompleteProviders;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;

internal readonly struct ChangeoverSnapshot
{
    private readonly TokenRunSpace _entity;
    private readonly ObjectRunSpace _fromOperation;
    private readonly ConstraintLogicRunSpace _resource;
    private readonly ObjectRunSpace _toOperation;
    private readonly double _duration;
    private readonly double _startTime;

    public ChangeoverSnapshot(TokenRunSpace entity, ObjectRunSpace fromOperation, ConstraintLogicRunSpace resource, ObjectRunSpace toOperation, double duration)
    {
        _entity = entity;
        _fromOperation = fromOperation;
        _resource = resource;
        _toOperation = toOperation;
        _duration = duration;
        // The start time is fixed when the snapshot is built, not when StartTime is later read.
        _startTime = entity.GetTimeSource().GetCurrentTime();
    }

    public TokenRunSpace Entity => _entity;

    public ObjectRunSpace FromOperation => _fromOperation;

    public ConstraintLogicRunSpace Resource => _resource;

    public ObjectRunSpace ToOperation => _toOperation;

    public double Duration => _duration;

    public double StartTime => _startTime;
}

internal class StateTimeAccumulator
{
    private readonly ConstraintLogicRunSpace _accessor;

    private double ratioOfTime;
    private int count;

    private double lastActiveTime;
    private double ratioOfTimeTimesTime;

    public StateTimeAccumulator(ConstraintLogicRunSpace accessor)
    {
        _accessor = accessor;
    }

    internal void Update()
    {
        // Resets the accumulator: the count restarts at the current depth, the weighted sum at
        // zero, and both time marks at now.
        count = _accessor.CurrentDepth();
        ratioOfTimeTimesTime = 0;
        lastActiveTime = Time;
        ratioOfTime = Time;
    }

    public double Average => ratioOfTime;

    public int Count => count;

    /// <summary>
    /// Adds the still-open interval since the last record at the current depth; with a sum of 10,
    /// last time 4, now 6 and depth 3 it gives 10 + 2*3 = 16.
    /// </summary>
    public double WeightedTotal => ratioOfTimeTimesTime + (Time - lastActiveTime) * _accessor.CurrentDepth();

    public void RecordArrival()
    {
        count = Count + 1;
        // Charges the interval just ended at depth minus one; with last time 2, now 5 and depth 4
        // this adds 3*3 = 9.
        ratioOfTimeTimesTime += (Time - lastActiveTime) * (_accessor.CurrentDepth() - 1);
        lastActiveTime = Time;
    }

    public void RecordGain()
    {
        // Gain and loss charge the ended interval at depth plus one, departure (like arrival) at
        // depth minus one, and every record moves lastActiveTime to now.
        ratioOfTimeTimesTime += (Time - lastActiveTime) * (_accessor.CurrentDepth() + 1);
        lastActiveTime = Time;
    }

    public void RecordDeparture()
    {
        ratioOfTimeTimesTime += (Time - lastActiveTime) * (_accessor.CurrentDepth() - 1);
        lastActiveTime = Time;
    }

    public void RecordLoss()
    {
        ratioOfTimeTimesTime += (Time - lastActiveTime) * (_accessor.CurrentDepth() + 1);
        lastActiveTime = Time;
    }

    // helper to retrieve simulated time
    private double Time => _accessor.GetTimeSource().GetCurrentTime();
}

internal readonly struct ChangeoverRule
{
    public static ChangeoverRule Default
    {
        get { return DefaultRule; }
    }
    /// <summary>
    /// The default rule has an empty slot, argument index -1 and no owner.
    /// </summary>
    private static readonly ChangeoverRule DefaultRule = new ChangeoverRule(ResolvedSlot<ExpressionProperty>.Empty, -1, null);

    public ChangeoverRule(ResolvedSlot<ExpressionProperty> expressionPropertyInstance, int argumentIndex, ObjectRunSpace owner)
    {
        _indexableToken = expressionPropertyInstance;
        _argumentIndex = argumentIndex;
        _owner = owner;
    }

    public double EvaluateDelay(IRunSpaceContext member, bool pullCompatible, IRunSpaceContext thisObject)
    {
        // The delay expression is evaluated with the member as context and the rule's owner, at
        // the stored argument index.
        var delay = _indexableToken.Evaluate(member, _owner, null, pullCompatible, _argumentIndex).GetResultDouble();
        // A negative delay is reported with its display value, unit and the expression's name, but
        // it is still returned to the caller.
        if (delay < 0)
            ErrorReporter.Report(
              thisObject, string.Format(
                ResourceStrings.NegativeChangeoverTimeMessage,
                ((ElementRunSpace)_owner).GetRunSpaceContext().ToDisplayValue(delay, UnitType.Time).ToString(),
                ((ElementRunSpace)_owner).GetRunSpaceContext().GetDisplayUnitName(UnitType.Time) + " ",
                _indexableToken.GetValue().DisplayName));
        return delay;
    }

    private readonly ResolvedSlot<ExpressionProperty> _indexableToken;
    private readonly int _argumentIndex;
    private readonly ObjectRunSpace _owner;
}

internal class ChangeoverMatrix2
{
    /// <summary>
    /// Matrix form: from and to types are fixed to Specific with NaN bounds, so the range checks in
    /// Evaluate are never used and every result comes from the matrix cell.
    /// </summary>
    public ChangeoverMatrix2(ConstraintLogicRunSpace logic, ObjectRunSpace owner, ResolvedSlot<ExpressionProperty> operationAttributeExpressionPropertyInstance, string name, ValueProviders.ChangeoverMatrix2 changeoverMatrix, int argumentIndex)
    {
        _logic = logic;
        _owner = owner;
        _operationAttributeExpressionPropertyInstance = operationAttributeExpressionPropertyInstance;
        // An empty or null name becomes "<unspecified>", so trace messages always show some name.
        _name = string.IsNullOrEmpty(name) ? "<unspecified>" : name;
        _explicitMatrix = true;
        _changeoverMatrix = changeoverMatrix;
        _fromValueType = ChangeoverFromValueType.Specific;
        _fromValueLowerBound = double.NaN;
        _fromValueUpperBound = double.NaN;
        _toValueType = ChangeoverToValueType.Specific;
        _toValueLowerBound = double.NaN;
        _toValueUpperBound = double.NaN;
        _argumentIndex = argumentIndex;
    }

    /// <summary>
    /// Rule form: no matrix is held, and the from/to types and bounds choose which registered rules
    /// apply.
    /// </summary>
    public ChangeoverMatrix2(ConstraintLogicRunSpace logic, ObjectRunSpace owner, ResolvedSlot<ExpressionProperty> operationAttributeExpressionPropertyInstance, string name, ChangeoverFromValueType fromValueType, double fromValueLowerBound, double fromValueUpperBound, ChangeoverToValueType toValueType, double toValueLowerBound, double toValueUpperBound, int argumentIndex)
    {
        _logic = logic;
        _owner = owner;
        _operationAttributeExpressionPropertyInstance = operationAttributeExpressionPropertyInstance;
        _name = string.IsNullOrEmpty(name) ? "<unspecified>" : name;
        _explicitMatrix = false;
        _changeoverMatrix = null;
        _fromValueType = fromValueType;
        _fromValueLowerBound = fromValueLowerBound;
        _fromValueUpperBound = fromValueUpperBound;
        _toValueType = toValueType;
        _toValueLowerBound = toValueLowerBound;
        _toValueUpperBound = toValueUpperBound;
        _argumentIndex = argumentIndex;
    }

    // calculate changeover.
    public void ComputeTimes(TokenRunSpace token, ObjectRunSpace resource, List<double> setupTimes)
    {
        ExpressionValue changeoverToState;
        // Evaluates without waiting for the value, which is what separates this overload from the
        // context one.
        Evaluate(token, resource, false, setupTimes, out changeoverToState);

        // The trace runs before the new value is stored, so each message shows the previous value
        // followed by the new one; only positive times are traced.
        if (token.TraceFlag)
        {
            for (var i = 0; i < setupTimes.Count; i++)
            {
                if (setupTimes[i] > 0)
                {
                    var message = string.Format(
                        ResourceStrings.ChangeoverTraceMessage,
                        ((ElementRunSpace)token).GetRunSpaceContext().ToDisplayValue(setupTimes[i], UnitType.Time).ToString(),
                        ((ElementRunSpace)token).GetRunSpaceContext().GetDisplayUnitName(UnitType.Time),
                        _owner.HierarchicalName,
                        resource.HierarchicalName,
                        _name,
                        _changeoverToState.ToString() ?? "<nothing>",
                        changeoverToState.ToString() ?? "<nothing>");
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
            }
        }

        // The new value becomes the "from" value for the next token on this resource.
        _changeoverToState = changeoverToState;
    }

    // calculate changeover.
    public void ComputeTimes(IRunSpaceContext context, ObjectRunSpace resource, List<double> setupTimes)
    {
        ExpressionValue changeoverToState;
        // The resulting value is discarded, so this overload computes times without changing the
        // remembered value.
        Evaluate(context, resource, true, setupTimes, out changeoverToState);
    }

    private void Evaluate(IRunSpaceContext context, ObjectRunSpace resource, bool waitForValue, List<double> setupTimes, out ExpressionValue changeoverToState)
    {
        IRunSpaceContext valueContext;
        // When element proxies are in use, expressions run against a pooled proxy for owner and
        // resource instead of the resource itself.
        if (!_logic.GetRunSpaceContext().UseElementProxies())
            valueContext = resource;
        else
            valueContext = _logic.GetRunSpaceContext().GetProxyPool().Acquire(_owner, resource, _logic.ParentObjectRunSpace2, context.GetTableRowReferences());

        // Matrix lookups and range checks need numbers, so the value is turned into a double;
        // otherwise the raw result is kept so string values compare as values.
        if (_explicitMatrix || _fromValueType == ChangeoverFromValueType.Range || _toValueType == ChangeoverToValueType.Range)
            changeoverToState = new ExpressionValue(_operationAttributeExpressionPropertyInstance.Evaluate(valueContext, _logic.ParentObjectRunSpace2, null, waitForValue, _argumentIndex).GetResultDouble());
        else
            changeoverToState = _operationAttributeExpressionPropertyInstance.Evaluate(valueContext, _logic.ParentObjectRunSpace2, null, waitForValue, _argumentIndex).ResultValue;

        if (_explicitMatrix)
        {
            // Nothing is added while either value is AnyValue, which is the case on the first call
            // because the remembered value starts as AnyValue.
            if (_changeoverMatrix != null && !_changeoverToState.Equals(ExpressionValue.AnyValue) && !changeoverToState.Equals(ExpressionValue.AnyValue))
            {
                // The cast truncates, so a value of 2.7 reads row 2.
                var fromRow = (int)_changeoverToState.GetNumber();
                var toCol = (int)changeoverToState.GetNumber();
                setupTimes.Add(_changeoverMatrix.ReadCellChecked(context, fromRow, toCol));
            }
        }
        else
        {
            var fromMatch = true;
            if (_fromValueType == ChangeoverFromValueType.Range)
            {
                // The bounds are inclusive; with a range of 1 to 3, a previous value of 4 or an
                // AnyValue gives no match.
                if (_changeoverToState.Equals(ExpressionValue.AnyValue) || _changeoverToState.GetNumber() < _fromValueLowerBound || _changeoverToState.GetNumber() > _fromValueUpperBound)
                    fromMatch = false; // not within the "from" range
            }

            var toMatch = true;
            switch (_toValueType)
            {
                case ChangeoverToValueType.Range:
                    if (changeoverToState.Equals(ExpressionValue.AnyValue) || changeoverToState.GetNumber() < _toValueLowerBound || changeoverToState.GetNumber() > _toValueUpperBound)
                        toMatch = false;
                    break;
                // Same: with a from range the new value must fall inside that range, and with Any
                // or Specific it must equal the previous value.
                case ChangeoverToValueType.Same:
                    if (_changeoverToState.Equals(ExpressionValue.AnyValue))
                        toMatch = false;
                    else if (_fromValueType == ChangeoverFromValueType.Range)
                    {
                        if (changeoverToState.GetNumber() < _fromValueLowerBound || changeoverToState.GetNumber() > _fromValueUpperBound)
                            toMatch = false;
                    }
                    else if (_fromValueType == ChangeoverFromValueType.Any || _fromValueType == ChangeoverFromValueType.Specific)
                    {
                        if (!changeoverToState.Equals(_changeoverToState))
                            toMatch = false;
                    }
                    break;
                // Different is the reverse of Same: inside the from range, or equal to the
                // previous value, means no match.
                case ChangeoverToValueType.Different:
                    if (_changeoverToState.Equals(ExpressionValue.AnyValue))
                        toMatch = false;
                    else if (_fromValueType == ChangeoverFromValueType.Range)
                    {
                        if (changeoverToState.GetNumber() >= _fromValueLowerBound && changeoverToState.GetNumber() <= _fromValueUpperBound)
                            toMatch = false;
                    }
                    else if (_fromValueType == ChangeoverFromValueType.Any || _fromValueType == ChangeoverFromValueType.Specific)
                    {
                        if (changeoverToState.Equals(_changeoverToState))
                            toMatch = false;
                    }
                    break;
            }

            if (fromMatch && toMatch)
            {
                // Only a Specific "from" keys on the previous value; Any and Range use AnyValue,
                // and an empty string also falls back to AnyValue, so blanks act as wildcards.
                var changeoverFromState = _fromValueType == ChangeoverFromValueType.Specific ? _changeoverToState : ExpressionValue.AnyValue;
                if (changeoverFromState.ResultType == ExpressionResultType.String && string.IsNullOrEmpty(changeoverFromState.GetString()))
                    changeoverFromState = ExpressionValue.AnyValue;

                // For example, Specific to Specific with values "A" then "B" looks up key (A, B),
                // while Any to Same looks up (AnyValue, AnyValue).
                var changeoverToValue = _toValueType == ChangeoverToValueType.Specific ? changeoverToState : ExpressionValue.AnyValue;
                if (changeoverToValue.ResultType == ExpressionResultType.String && string.IsNullOrEmpty(changeoverToValue.GetString()))
                    changeoverToValue = ExpressionValue.AnyValue;

                var key = new ChangeoverKey(changeoverFromState, changeoverToValue);
                List<ChangeoverRule> usersDefinedExpressions;
                if (_setupDefinitions.TryGetValue(key, out usersDefinedExpressions))
                {
                    // Each rule under the key adds its own entry, so two rules produce two setup
                    // times.
                    for (var j = 0; j < usersDefinedExpressions.Count; j++)
                    {
                        setupTimes.Add(usersDefinedExpressions[j].EvaluateDelay(valueContext, waitForValue, context));
                    }
                }
            }
        }

        // The as-cast finds the proxy acquired above so it goes back to the pool.
        var proxy = valueContext as ElementRunSpaceProxy;
        if (proxy != null)
            _logic.GetRunSpaceContext().GetProxyPool().Release(proxy);
    }

    internal void RegisterRule(ExpressionValue changeoverFromState, ExpressionValue changeoverToValue, ChangeoverRule usersDefinedExpression)
    {
        // Rules under an equal key are kept in registration order, and duplicates are kept as
        // separate entries.
        var key = new ChangeoverKey(changeoverFromState, changeoverToValue);
        List<ChangeoverRule> normalProperties;
        if (_setupDefinitions.TryGetValue(key, out normalProperties))
        {
            normalProperties.Add(usersDefinedExpression);
        }
        else
        {
            normalProperties = new List<ChangeoverRule>(1) {usersDefinedExpression};
            _setupDefinitions.Add(key, normalProperties);
        }
    }

    private readonly struct ChangeoverKey : IEquatable<ChangeoverKey>
    {
        public ChangeoverKey(ExpressionValue changeoverFromState, ExpressionValue changeoverToValue)
        {
            _changeoverFromState = changeoverFromState;
            _changeoverToValue = changeoverToValue;
        }

        public ExpressionValue From => _changeoverFromState;

        public ExpressionValue To => _changeoverToValue;

        public override bool Equals(object obj)
        {
            if (obj is ChangeoverKey)
            {
                var that = (ChangeoverKey) obj;
                return Equals(that);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Because * binds tighter than ^, this is ((391 ^ From hash) * 23) ^ To hash.
            return (17 * 23 ^ From.GetHashCode()) * 23 ^ To.GetHashCode();
        }

        public bool Equals(ChangeoverKey that)
        {
            // Keys are equal only when both the from and the to values are equal under
            // ExpressionValue equality.
            return From.Equals(that.From) && To.Equals(that.To);
        }

        private readonly ExpressionValue _changeoverFromState;

        private readonly ExpressionValue _changeoverToValue;
    }

    #region private member variables
    private readonly ConstraintLogicRunSpace _logic;

    private readonly ObjectRunSpace _owner;

    private readonly ResolvedSlot<ExpressionProperty> _operationAttributeExpressionPropertyInstance;

    private readonly string _name;

    private readonly bool _explicitMatrix;    // else use user defined rules

    private readonly ValueProviders.ChangeoverMatrix2 _changeoverMatrix;

    private readonly ChangeoverFromValueType _fromValueType;

    private readonly double _fromValueLowerBound;

    private readonly double _fromValueUpperBound;

    private readonly ChangeoverToValueType _toValueType;

    private readonly double _toValueLowerBound;

    private readonly double _toValueUpperBound;

    private readonly int _argumentIndex;

    /// <summary>
    /// Holds the value seen by the last token-overload call and starts as AnyValue, so no earlier
    /// value exists.
    /// </summary>
    private ExpressionValue _changeoverToState = ExpressionValue.AnyValue;

    private readonly Dictionary<ChangeoverKey, List<ChangeoverRule>> _setupDefinitions = new Dictionary<ChangeoverKey, List<ChangeoverRule>>();

    #endregion
}
