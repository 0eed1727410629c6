/*
 * Computes changeover-style times for a constraint element during a simulation run, and tracks how
 * many constraint and skip-constraint passes are open. For each owner object, rows of the logic's
 * configuration table are turned once into ChangeoverMatrix2 objects and cached until Clear runs.
 * GetConstraintValue asks every cached matrix for times against another object and reduces them to
 * a scaled sum or maximum. Begin and End calls must come in pairs so that the depth counter and
 * the object's resource-state counts return to their starting values.
 */
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Engine;
using Parsing;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using App.Tables;

namespace App.Inventory;

internal class ConstraintLogicRunSpace : ElementRunSpace
{
    private readonly ChangeoverLogic2 _logic;
    /// <summary>
    /// Matrices built per owner object. Filled on first request and emptied by Clear.
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, List<ChangeoverMatrix2>> _matricesByObject = new();
    /// <summary>
    /// Scratch list shared by every call. It is cleared before each ComputeTimes, so it holds one
    /// matrix's times at a time.
    /// </summary>
    private readonly List<double> _times = new();
    /// <summary>
    /// Number of Begin calls not yet matched by an End. Reset to 0 only when Initialize runs with
    /// isReset.
    /// </summary>
    private int _currentDepth;
    private readonly StateTimeAccumulator _accumulator;

    public ConstraintLogicRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run, Element element)
        : base(objectRunSpace, run, element)
    {
        _logic = Definition as ChangeoverLogic2;
        _accumulator = new StateTimeAccumulator(this);
    }

    /// <summary>
    /// Builds the list once per object. A config row either becomes its own matrix from a
    /// referenced matrix, when cell 1 is true, or is merged with other rows sharing the same name,
    /// from/to types and ranges. A merged matrix collects one rule per from/to value pair.
    /// </summary>
    private List<ChangeoverMatrix2> GetChangeoverMatrices(ObjectRunSpace objectRunSpace)
    {
        if (!_matricesByObject.TryGetValue(objectRunSpace, out var matrices))
        {
            matrices = new List<ChangeoverMatrix2>();
            Dictionary<ChangeoverKey, ChangeoverMatrix2> matricesByKey = null;
            int rowCount = _logic.GetConfig().A(objectRunSpace, ParentObjectRunSpace2, this);
            for (int row = 0; row < rowCount; row++)
            {
                using TableCellCursor cursor = _logic.GetConfig().A(row, objectRunSpace, ParentObjectRunSpace2, this, DefinitionKind.CRg);
                ResolvedSlot<ExpressionProperty> nameSlot = cursor.GetSlot<ExpressionProperty>(0);
                string name = nameSlot.EvaluateText(objectRunSpace, ParentObjectRunSpace2, row, false, true);
                ResolvedSlot<BooleanProperty> useMatrixSlot = cursor.GetSlot<BooleanProperty>(1);
                // A positive value selects a referenced matrix. Such rows bypass the key grouping
                // and always append a new entry, even if another row has the same name.
                if (useMatrixSlot.Evaluate(objectRunSpace, ParentObjectRunSpace2, row) > 0.0)
                {
                    ValueProviders.ChangeoverMatrix2 matrixValues = ElementResolver.ResolveChangeoverMatrixByProperty(objectRunSpace, cursor.GetSlot<ChangeoverMatrixReference>(2), row);
                    ChangeoverMatrix2 item = new ChangeoverMatrix2(this, objectRunSpace, nameSlot, name, matrixValues, row);
                    matrices.Add(item);
                    continue;
                }
                ChangeoverFromValueType fromType = (ChangeoverFromValueType)cursor.GetSlot<EnumPropertyItem>(3).EvaluateEnum(objectRunSpace, ParentObjectRunSpace2, row);
                ResolvedSlot<ExpressionProperty> fromValueSlot = cursor.GetSlot<ExpressionProperty>(4);
                // A from value is read only for the Specific type and only when the slot's
                // condition test passes. Any other case yields AnyValue, and so does an empty
                // string (next check), so all of these register under the same value.
                ExpressionValue fromValue = ((fromType == ChangeoverFromValueType.Specific && fromValueSlot.TestCondition(objectRunSpace, ParentObjectRunSpace2, row)) ? fromValueSlot.Evaluate(objectRunSpace, ParentObjectRunSpace2, row).fbH : ExpressionValue.AnyValue);
                if (fromValue.ResultType == ExpressionResultType.String && string.IsNullOrEmpty(fromValue.GetString()))
                {
                    fromValue = ExpressionValue.AnyValue;
                }
                // Range bounds are read only for Range rows. Other rows store NaN in both bounds,
                // and that NaN becomes part of the key.
                double fromMinimum = ((fromType != ChangeoverFromValueType.Range) ? double.NaN : cursor.GetSlot<ExpressionProperty>(5).Evaluate(objectRunSpace, ParentObjectRunSpace2, row).A());
                double fromMaximum = ((fromType != ChangeoverFromValueType.Range) ? double.NaN : cursor.GetSlot<ExpressionProperty>(6).Evaluate(objectRunSpace, ParentObjectRunSpace2, row).A());
                ChangeoverToValueType toType = (ChangeoverToValueType)cursor.GetSlot<EnumPropertyItem>(7).EvaluateEnum(objectRunSpace, ParentObjectRunSpace2, row);
                ResolvedSlot<ExpressionProperty> toValueSlot = cursor.GetSlot<ExpressionProperty>(8);
                ExpressionValue toValue = ((toType == ChangeoverToValueType.Specific && toValueSlot.TestCondition(objectRunSpace, ParentObjectRunSpace2, row)) ? toValueSlot.Evaluate(objectRunSpace, ParentObjectRunSpace2, row).fbH : ExpressionValue.AnyValue);
                if (toValue.ResultType == ExpressionResultType.String && string.IsNullOrEmpty(toValue.GetString()))
                {
                    toValue = ExpressionValue.AnyValue;
                }
                double toMinimum = ((toType != ChangeoverToValueType.Range) ? double.NaN : cursor.GetSlot<ExpressionProperty>(9).Evaluate(objectRunSpace, ParentObjectRunSpace2, row).A());
                double toMaximum = ((toType != ChangeoverToValueType.Range) ? double.NaN : cursor.GetSlot<ExpressionProperty>(10).Evaluate(objectRunSpace, ParentObjectRunSpace2, row).A());
                ChangeoverRule rule = new ChangeoverRule(cursor.GetSlot<ExpressionProperty>(11), row, ParentObjectRunSpace2);
                // Rows with equal name, types and bounds share one matrix. For example, two
                // Specific-to-Specific rows named Color, one with from value Red and one with
                // Blue, give one matrix holding two rules.
                ChangeoverKey key = new ChangeoverKey(name, fromType, fromMinimum, fromMaximum, toType, toMinimum, toMaximum);
                // Created only when a non-matrix row appears. It lives just for this build and is
                // not cached.
                if (matricesByKey == null)
                {
                    matricesByKey = new Dictionary<ChangeoverKey, ChangeoverMatrix2>();
                }

                if (!matricesByKey.TryGetValue(key, out var matrix))
                {
                    matrix = new ChangeoverMatrix2(this, objectRunSpace, nameSlot, name, fromType, fromMinimum, fromMaximum, toType, toMinimum, toMaximum, row);
                    matricesByKey.Add(key, matrix);
                    matrices.Add(matrix);
                }

                matrix.RegisterRule(fromValue, toValue, rule);
            }

            // An empty list is cached too, so an object without rows is not evaluated again until
            // Clear.
            _matricesByObject[objectRunSpace] = matrices;
        }

        return matrices;
    }

    /// <summary>
    /// Returns NaN when either object is null. Otherwise each matrix fills _times, and the loop
    /// tracks the largest value and the sum across all matrices. The result is the factor times the
    /// maximum when GetToProperty evaluates above zero, else the factor times the sum. Example:
    /// times 2, 5 and 3 with factor 1.5 give 7.5 using the maximum, or 15 using the sum.
    /// </summary>
    public double GetConstraintValue(TokenRunSpace token, ObjectRunSpace owner, ObjectRunSpace other)
    {
        if (owner == null || other == null)
        {
            return double.NaN;
        }

        if (token.TraceFlag)
        {
            var text = string.Format(ResourceStrings.aqn(), HierarchicalName, owner.HierarchicalName, other.HierarchicalName);
            token.traceMethod(token, ExperimentPhase.Member0, text);
        }

        // The proxy is built from both objects and the token's table rows. It is used to evaluate
        // the factor and mode properties, and it is disposed when the method returns.
        using var proxy = this.GetRunSpaceContext().GetRunSpacePool().A(owner, other, ParentObjectRunSpace2, token.TableRows);
        List<ChangeoverMatrix2> matrices = GetChangeoverMatrices(owner);
        // Starting at 0.0, the maximum never goes below zero: it is 0 when no times exist or all
        // are negative.
        double maximum = 0.0;
        double total = 0.0;
        for (int i = 0; i < matrices.Count; i++)
        {
            _times.Clear();
            matrices[i].ComputeTimes(token, other, _times);
            for (int j = 0; j < _times.Count; j++)
            {
                if (_times[j] > maximum)
                {
                    maximum = _times[j];
                }

                total += _times[j];
            }
        }

        double factor = _logic.GetFromProperty().A(proxy, ParentObjectRunSpace2, this, null);
        // A negative factor is reported but not clamped. The result is still multiplied by it.
        if (factor < 0.0)
        {
            ErrorReporter.Report(token, string.Format(ResourceStrings.ln(), factor.ToString(), string.Empty, _logic.GetFromProperty().bD()));
        }

        var useMaximum = _logic.GetToProperty().A(proxy, ParentObjectRunSpace2, this, null) > 0.0;
        total = factor * (useMaximum ? maximum : total);
        // The trace converts the total to time display units only for the message. The returned
        // value is not converted.
        if (token.TraceFlag)
        {
            var text2 = string.Format(ResourceStrings.aqO(), token.GetRunSpaceContext().ConvertUnits(total, UnitType.Time).ToString(),
                token.GetRunSpaceContext().GetUnitLabel(UnitType.Time), owner.HierarchicalName, other.HierarchicalName, factor.ToString(),
                useMaximum.ToString());
            token.traceMethod(token, ExperimentPhase.Member0, text2);
        }

        return total;
    }

    /// <summary>
    /// Same calculation as the token overload, but without tracing. Table rows come from the
    /// context, and errors are reported against the context.
    /// </summary>
    public double GetConstraintValue(IRunSpaceContext context, ObjectRunSpace owner, ObjectRunSpace other)
    {
        if (owner == null || other == null)
        {
            return double.NaN;
        }

        using ElementRunSpaceProxy proxy = this.GetRunSpaceContext().GetRunSpacePool().A(owner, other, ParentObjectRunSpace2, context.GetTableRowReferences());
        List<ChangeoverMatrix2> matrices = this.GetChangeoverMatrices(owner);
        var maximum = 0.0;
        var total = 0.0;
        for (var i = 0; i < matrices.Count; i++)
        {
            this._times.Clear();
            matrices[i].ComputeTimes(context, other, this._times);
            for (var j = 0; j < this._times.Count; j++)
            {
                if (this._times[j] > maximum)
                {
                    maximum = this._times[j];
                }

                total += this._times[j];
            }
        }

        double factor = this._logic.GetFromProperty().A(proxy, ParentObjectRunSpace2, this, null);
        if (factor < 0.0)
        {
            ErrorReporter.Report(context, string.Format(ResourceStrings.ln(), factor, string.Empty, this._logic.GetFromProperty().bD()));
        }

        var useMaximum = this._logic.GetToProperty().A(proxy, ParentObjectRunSpace2, this, null) > 0.0;
        return factor * (useMaximum ? maximum : total);
    }

    /// <summary>
    /// Raises the depth, records an arrival on the accumulator and increments the object's active
    /// count. EndConstraint reverses the depth and active count, so the two calls must be paired on
    /// the same object.
    /// </summary>
    public void BeginConstraint(ObjectRunSpace objectRunSpace)
    {
        var depth = this.CurrentDepth();
        this.SetCurrentDepth(depth + 1);
        this._accumulator.RecordArrival();
        objectRunSpace.GetResourceState().IncrementActiveCount();
    }

    public void EndConstraint(ObjectRunSpace objectRunSpace)
    {
        var depth = this.CurrentDepth();
        this.SetCurrentDepth(depth - 1);
        this._accumulator.RecordGain();
        objectRunSpace.GetResourceState().DecrementActiveCount();
    }

    /// <summary>
    /// The skip path works on the pending count instead of the active count, and records a
    /// departure now and a loss in EndSkipConstraint.
    /// </summary>
    public void BeginSkipConstraint(ObjectRunSpace objectRunSpace)
    {
        var depth = this.CurrentDepth();
        this.SetCurrentDepth(depth + 1);
        this._accumulator.RecordDeparture();
        objectRunSpace.GetResourceState().IncrementPending();
    }

    public void EndSkipConstraint(ObjectRunSpace objectRunSpace)
    {
        var depth = this.CurrentDepth();
        this.SetCurrentDepth(depth - 1);
        this._accumulator.RecordLoss();
        objectRunSpace.GetResourceState().DecrementPending();
    }

    public int CurrentDepth()
    {
        return this._currentDepth;
    }

    private void SetCurrentDepth(int depth)
    {
        this._currentDepth = depth;
    }

    public int ReportedCount()
    {
        return this._accumulator.Count;
    }

    public double TotalValue()
    {
        return this._accumulator.WeightedTotal;
    }

    public override void GetReportedStatistics(IStatisticsArchive archive)
    {
        if (!this.IsReportable())
        {
            return;
        }
        // The flag depends only on whether the accumulator's count is above zero. The count is
        // reported without units and the weighted total as time.
        var flag = ((ReportedCount() <= 0) ? StatisticFlag.Member0 : StatisticFlag.Member1);
        archive.ReportStatistic(QueueStatisticNames.bjc, StatisticGroup.bjj, StatisticSubject.bJh, this, ReportedCount(), null, flag, UnitType.Unspecified);
        archive.ReportStatistic(QueueStatisticNames.bjD, StatisticGroup.bjj, StatisticSubject.bJh, this, TotalValue(), null, flag, UnitType.Time);
        base.GetReportedStatistics(archive);
    }

    /// <summary>
    /// isReset zeroes the depth; zeroStats calls Update on the accumulator. Both flags can be true
    /// in the same call.
    /// </summary>
    public override void Initialize(bool isReset, bool zeroStats)
    {
        base.Initialize(isReset, zeroStats);
        if (isReset)
        {
            this.SetCurrentDepth(0);
        }

        if (zeroStats)
        {
            this._accumulator.Update();
        }
    }

    public override void Clear(ResultKind kind)
    {
        // Emptying the cache makes GetChangeoverMatrices rebuild each object's matrices from the
        // configuration on next use.
        this._matricesByObject.Clear();
        base.Clear(kind);
    }
}
