using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dorvetec.DorvetecEnums;
using Engine;
using AgentPopulations;
using App.Adapters;
using App.Drawing;
using App.Facility;
using App.Gauges;
using App.Memory;
using App.Model;
using App.Properties;
using App.Tables;
using AutoCompleteProviders;
using Displays;
using Targets;
using ValueProviders;
using PropertyGrid;
using GalteZa;
using ChangeKind = AgentPopulations.ChangeKind;

namespace Presentation;

/// <summary>
/// Holds one expression of a data source: raw text, the compiled form, and the current error
/// message. kind selects which column-type checks and grid labels apply, and is set by
/// CreateGridItem.
/// </summary>
internal class ExpressionBinding
{
    public ZoomLevel kind;

    private readonly DataSourceExpressions dataSource;

    private readonly string displayName;

    private readonly string description;

    private readonly PortKind portKind;

    private readonly bool allowUncompiled;

    private readonly ZoomLevel defaultKind;

    private string expressionText;

    private IExpressionEvaluator compiledExpression;

    private string error;

    public string DisplayName => displayName;

    public string displayText;

    public ExpressionBinding(DataSourceExpressions dataSource, string displayName, string description, PortKind portKind, ZoomLevel defaultKind, bool allowUncompiled = false)
    {
        this.dataSource = dataSource;
        this.displayName = displayName;
        this.description = description;
        this.portKind = portKind;
        this.allowUncompiled = allowUncompiled;
        this.defaultKind = defaultKind;
    }

    /// <summary>
    /// Once compiled, the compiled form's text wins over the stored text.
    /// </summary>
    public string GetExpressionText()
    {
        if (compiledExpression != null)
        {
            return compiledExpression?.ToString();
        }
        return expressionText;
    }

    public void SetExpression(string expression)
    {
        // Recompiles when the text changes, when nothing is compiled yet, when the owner forces
        // recompilation, or when table backing is on; otherwise setting the same text is a no-op.
        if (expressionText != expression || compiledExpression == null || dataSource.GetOwner().InForceRecompileExpressions || dataSource.tableBackedEnabled)
        {
            // The previous error state is captured before it is cleared, so a change of state can
            // be detected below.
            bool hadError = error != null;
            bool changed = expressionText != expression;
            expressionText = expression;
            error = null;
            // A null expression clears the error but keeps the previous compiled form, and only
            // reports the table reference change.
            if (expressionText == null)
            {
                dataSource.NotifyTableRefChanged(this);
                return;
            }
            FacilityModel facility = ((ObjectHost)dataSource.GetOwner().Context).X();
            ReferenceStore references = null;
            // When attached to an object instance, compilation runs against that instance's model
            // and the host's definition registry.
            if (dataSource.GetOwner().AssociatedObjectInstance != null)
            {
                facility = (FacilityModel)dataSource.GetOwner().AssociatedObjectInstance.dVy;
                references = ((ObjectHost)dataSource.GetOwner().Context).X().GetDefinitionRegistry();
            }
            compiledExpression = ExpressionCompiler.CompileWithReferences(expressionText, facility, references, false, false, true, out error);
            // Bindings that allow uncompiled text treat a failed compile as plain text, not an
            // error.
            if (compiledExpression == null && allowUncompiled)
            {
                error = null;
            }
            if (dataSource.GetOwner() is IDisplayContainer item)
            {
                (dataSource.GetOwner().Context as ObjectHost)?.b(item);
            }
            if (compiledExpression != null)
            {
                // The stored text is replaced by the compiled form's text, so the text shown can
                // differ from what the user typed.
                expressionText = compiledExpression.ToString();
            }
            // The owner is marked changed only when the text changed or the error appeared or
            // cleared, which avoids change notices on a plain refresh.
            if (changed || error != null && !hadError || error == null && hadError)
            {
                if (dataSource.GetOwner() is IDisplayContainer item2)
                {
                    dataSource.GetOwner().Context.A(item2, ChangeKind.ObjectChangeKind.EfD, true);
                }
            }
            GridElementCollection elements = null;
            // Column checks run only for these three owner types, matched by runtime type name; an
            // owner with any other type name skips them, so a compile error stays as is.
            if (dataSource.GetOwner().GetType().Name == "StatusPlotObject")
            {
                elements = ((StatusChart)dataSource.GetOwner()).GetGridBinder();
            }
            else if (dataSource.GetOwner().GetType().Name == "StatusPieObject")
            {
                elements = ((StatusChart2)dataSource.GetOwner()).GetDataSource();
            }
            else if (dataSource.GetOwner().GetType().Name == "StatusBarObject")
            {
                elements = ((StatusChartBar)dataSource.GetOwner()).GetElements();
            }
            if (elements != null)
            {
                // The column check replaces any compile error, including with null.
                error = this.ValidateColumn(elements);
            }
            if (dataSource.GetOwner() is IGridObject gridObject)
            {
                // The grid element is renamed or notified under the label matching kind; a kind
                // other than these four sends nothing.
                if (error != null)
                {
                    if (kind == ZoomLevel.CZl)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamed(gridObject, BitmapFactory.CX());
                    }
                    else if (kind == ZoomLevel.CZM)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamed(gridObject, BitmapFactory.b());
                    }
                    else if (kind == ZoomLevel.CZm)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamed(gridObject, BitmapFactory.j());
                    }
                    else if (kind == ZoomLevel.CZN)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamed(gridObject, BitmapFactory.Ce());
                    }
                }
                else
                {
                    if (kind == ZoomLevel.CZl)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamedNotify(gridObject, BitmapFactory.CX());
                    }
                    else if (kind == ZoomLevel.CZM)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamedNotify(gridObject, BitmapFactory.b());
                    }
                    else if (kind == ZoomLevel.CZm)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamedNotify(gridObject, BitmapFactory.j());
                    }
                    else if (kind == ZoomLevel.CZN)
                    {
                        (dataSource.GetOwner().Context as ObjectHost)?.X().ForwardElementRenamedNotify(gridObject, BitmapFactory.Ce());
                    }
                }
            }
            dataSource.NotifyTableRefChanged(this);
        }
    }

    public string GetError()
    {
        return error;
    }

    [MemberNotNullWhen(true, "ExpressionString")]
    public bool HasExpression
    {
        [MemberNotNullWhen(true, "ExpressionString")]
        get
        {
            // Uncompiled text counts only when uncompiled text is allowed and it is not blank.
            return compiledExpression != null || (allowUncompiled && !string.IsNullOrWhiteSpace(this.GetExpressionText()));
        }
    }

    public IExpressionEvaluator GetCompiledExpression()
    {
        return compiledExpression;
    }

    /// <summary>
    /// Reapplies the stored text, which recompiles when any condition at the top of SetExpression
    /// holds.
    /// </summary>
    public void Refresh()
    {
        this.SetExpression(expressionText);
    }

    /// <summary>
    /// Returns an error message for the expression against the chosen table, or null when it
    /// passes. The target is the text after the first dot, or the whole text with no dot:
    /// "Table1.Speed" checks "Speed".
    /// </summary>
    public string ValidateColumn(GridElementCollection elements)
    {
        string targetName = null;
        bool isColumn = false;
        bool isState = false;
        targetName = this.GetExpressionText()?.Substring(this.GetExpressionText().IndexOf(".") + 1);
        // An expression ending in a dot gives an empty target and passes.
        if (targetName == "")
        {
            return null;
        }
        string tableName = "";
        // No table chosen means nothing to check; with a table, the expression must mention the
        // table name somewhere in its text.
        if (elements.HtV != null)
        {
            tableName = elements.HtV.Name;
            if (!(this.GetExpressionText()?.Contains(tableName) ?? false))
            {
                return BitmapFactory.CV();
            }
        }
        else
        {
            return null;
        }
        if (elements.HtV?.Columns.Where((ITableColumn column) => column.Name == targetName).Count() > 0)
        {
            isColumn = true;
        }
        if (elements.HtV?.bZ().be().Where((StateVariable2 state) => state.Name == targetName).Count() > 0)
        {
            isState = true;
        }
        if (!isColumn && !isState)
        {
            return BitmapFactory.Ct();
        }
        if (isColumn)
        {
            List<ITableColumn> matchingColumns = elements.HtV?.Columns.Where((ITableColumn column) => column.Name == targetName).ToList();
            if (matchingColumns == null)
            {
                return BitmapFactory.Ct();
            }
            PropertyDefinition column = (elements.HtV?.Columns as ElementCollection)?.Bw().Where((PropertyDefinition definition) => definition.Name == targetName).FirstOrDefault();
            // These kinds need a numeric column.
            if (kind == ZoomLevel.CZl || kind == ZoomLevel.CZm)
            {
                if (column is NumericPropertyDefinition)
                {
                    return null;
                }
                return BitmapFactory.Cu();
            }
            // This kind needs a time-unit numeric column, and only on status plots; otherwise any
            // column passes.
            if (kind == ZoomLevel.CZM && dataSource.GetOwner().GetType().Name == "StatusPlotObject")
            {
                if (column is NumericPropertyDefinition numericColumn)
                {
                    if (numericColumn.GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.Time)
                    {
                        return BitmapFactory.CU();
                    }
                    return null;
                }
                return BitmapFactory.Cu();
            }
        }
        else if (isState)
        {
            if (elements.HtV?.bZ().be().Where((StateVariable2 state) => state.Name == targetName).ToList() == null)
            {
                return BitmapFactory.Ct();
            }
            StateVariable2 stateVariable = elements.HtV?.bZ().be().Where((StateVariable2 state) => state.Name == targetName).FirstOrDefault();
            // This kind needs a DateTime state with a time unit on status plots; other owners
            // accept any state.
            if (kind == ZoomLevel.CZM)
            {
                if (dataSource.GetOwner().GetType().Name == "StatusPlotObject")
                {
                    if (stateVariable?.DataType != Dorvetec.DorvetecEnums.NumericDataType.DateTime)
                    {
                        return BitmapFactory.CU();
                    }
                    if (stateVariable != null && stateVariable.DataType == Dorvetec.DorvetecEnums.NumericDataType.DateTime)
                    {
                        if (stateVariable.GetUnitTypeForParameter(-1) != Dorvetec.DorvetecEnums.UnitType.Time)
                        {
                            return BitmapFactory.CU();
                        }
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else if (kind == ZoomLevel.CZl || kind == ZoomLevel.CZm)
            {
                // These kinds accept Real, Integer or DateTime states; any other type, or no state
                // found, fails.
                Dorvetec.DorvetecEnums.NumericDataType? numericDataType = stateVariable?.DataType;
                if (numericDataType.HasValue)
                {
                    switch (numericDataType.GetValueOrDefault())
                    {
                        case Dorvetec.DorvetecEnums.NumericDataType.Real:
                            return null;
                        case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                            return null;
                        case Dorvetec.DorvetecEnums.NumericDataType.DateTime:
                            return null;
                    }
                }
                return BitmapFactory.Cu();
            }
        }
        return null;
    }

    public PropertyGridItem CreateGridItem(PropertyGridItem parent, string label = null, string hint = null, Func<bool> isEnabled = null, string fallbackName = null, Func<string[]> getTableColumnsFunc = null, Func<string> valueFunc = null)
    {
        // The label decides kind; an unknown label or null keeps the previous kind.
        if (label == BitmapFactory.CX())
        {
            kind = ZoomLevel.CZl;
        }
        else if (label == BitmapFactory.b())
        {
            kind = ZoomLevel.CZM;
        }
        else if (label == BitmapFactory.Ce())
        {
            kind = ZoomLevel.CZN;
        }
        else if (label == BitmapFactory.j())
        {
            kind = ZoomLevel.CZm;
        }
        return new PropertyGridItem(label ?? fallbackName ?? displayName, parent, this.GetExpressionText(), string.Empty, Dorvetec.PropertyGridFeel.list, description, new GridPropertyBase<string>(GetText, SetText, (PropertyValidator<string>)null, getTableColumnsFunc, GetErrorText, isEnabled, (Func<bool>)null, (Func<IObjectCollection>)null, (Func<System.Drawing.Color>)null))
        {
            HtD = (hint ?? string.Empty)
        };
    }

    /// <summary>
    /// 		Gets the expression string value for the current output data in the status plot or stat field.
    /// </summary>
    /// <returns>The value of the calculated expression</returns>
    public ExpressionValue Evaluate(IRunSpaceContext context, ObjectRunSpace runSpace)
    {
        // Without a compiled form, non-blank text is returned as the value and blank text gives
        // AnyValue.
        if (this.GetCompiledExpression() == null)
        {
            if (!string.IsNullOrWhiteSpace(this.GetExpressionText()))
            {
                return (ExpressionValue)this.GetExpressionText();
            }
            return ExpressionValue.AnyValue;
        }
        ExpressionValue result;
        // Outside a run only the static value is available; port kind CZF prefers the constant string, then the
        // text, then an empty string.
        if (context == null || runSpace == null)
        {
            switch (portKind)
            {
                default:
                    result = (ExpressionValue)this.GetCompiledExpression().StaticValue;
                    break;
                case PortKind.Numeric:
                    result = (ExpressionValue)this.GetCompiledExpression().StaticValue;
                    break;
                case PortKind.Text:
                    result = ((ExpressionValue)(this.GetCompiledExpression().StringValue ?? this.GetExpressionText() ?? string.Empty));
                    break;
            }
        }
        else
        {
            try
            {
                // Runtime failures are reported as warnings against the run space, and AnyValue is
                // returned so the run continues.
                result = this.GetCompiledExpression().GetExpressionValue(context, runSpace, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new ThrowingErrorSink());
            }
            catch (ExpressionException ex)
            {
                WarningReporter.ReportRuntimeWarning(ex, BitmapFactory.CK(), this.GetExpressionText() ?? string.Empty, runSpace);
                result = ExpressionValue.AnyValue;
            }
            catch (DorvetecRuntimeException ex2)
            {
                WarningReporter.ReportRuntimeWarning(ex2, BitmapFactory.CK(), this.GetExpressionText() ?? string.Empty, runSpace);
                result = ExpressionValue.AnyValue;
            }
        }
        return result;
    }

    private string GetText()
    {
        return this.GetExpressionText();
    }

    private void SetText(string text)
    {
        this.SetExpression(text);
    }

    private string GetErrorText()
    {
        return error;
    }
}
