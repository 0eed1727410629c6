/*
 * `ExpressionBinding` holds one expression of a data source row: its text, its compiled evaluator
 * and its current error. `SetExpression` compiles the text against the chart's model. For the
 * three status chart types it then checks that the referenced table column or state suits the
 * binding's `kind`, reports the outcome through the host model's
 * `ForwardElementRenamed`/`ForwardElementRenamedNotify`, and notifies the data source.
 * `GridElementCollection` owns the rows and resolves a bound table by name from the model.
 * `SetTable` switches every row between expressions and table references, and the
 * A(ObjectRunSpace) overload yields points per row, or per row and table row under a cache lease.
 * The same collection also fills the property grid and reads and writes XML, while
 * `ArgumentCollection` edits its row list in place.
 */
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

internal class ExpressionBinding
{
    /// <summary>
    /// Set by `CreateGridItem` from the item label. It selects the validation rules in
    /// `ValidateColumn` and the label string sent after each compile.
    /// </summary>
    public ZoomLevel kind;

    private readonly DataSourceExpressions dataSource;

    private readonly string displayName;

    private readonly string description;

    private readonly PortKind portKind;

    /// <summary>
    /// When set, text that fails to compile is kept, carries no error and still counts in
    /// `HasExpression`.
    /// </summary>
    private readonly bool allowUncompiled;

    private readonly ZoomLevel defaultKind;

    /// <summary>
    /// The last text given. After a successful compile it is replaced by the compiled form's
    /// `ToString`.
    /// </summary>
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
    /// Prefers the compiled form's text, so callers see the normalized expression whenever one
    /// exists.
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
        // Compiles when the text changed, nothing is compiled yet, the owner forces a recompile,
        // or the row is table-backed. Table-backed rows compile even with unchanged text, which
        // `RefreshTableReferences` relies on.
        if (expressionText != expression || compiledExpression == null || dataSource.GetOwner().InForceRecompileExpressions || dataSource.tableBackedEnabled)
        {
            // Both are captured before the fields change so the notice step below can compare old
            // and new states.
            bool hadError = error != null;
            bool changed = expressionText != expression;
            expressionText = expression;
            error = null;
            if (expressionText == null)
            {
                dataSource.NotifyTableRefChanged(this);
                return;
            }
            // By default the host's model supplies the names. An associated object instance swaps
            // in that object's model and adds the host model's definition registry as references,
            // which stay null otherwise.
            FacilityModel facility = ((ObjectHost)dataSource.GetOwner().Context).X();
            ReferenceStore references = null;
            if (dataSource.GetOwner().AssociatedObjectInstance != null)
            {
                facility = (FacilityModel)dataSource.GetOwner().AssociatedObjectInstance.dVy;
                references = ((ObjectHost)dataSource.GetOwner().Context).X().GetDefinitionRegistry();
            }
            compiledExpression = ExpressionCompiler.CompileWithReferences(expressionText, facility, references, false, false, true, out error);
            // With `allowUncompiled` a failed compile leaves a null evaluator but no error.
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
                expressionText = compiledExpression.ToString();
            }
            // Notifies only on a text change or an error appearing or clearing. Setting the same
            // failing text again sends nothing.
            if (changed || error != null && !hadError || error == null && hadError)
            {
                if (dataSource.GetOwner() is IDisplayContainer item2)
                {
                    dataSource.GetOwner().Context.NotifyChanged(item2, ChangeKind.ObjectChangeKind.EfD, true);
                }
            }
            // The chart type is matched by exact runtime type name. Any other owner skips column
            // validation and keeps the compiler's error.
            GridElementCollection elements = null;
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
                // The validation result replaces the compiler's error, so a null result leaves no
                // error.
                error = this.ValidateColumn(elements);
            }
            // A grid-object owner gets `ForwardElementRenamed` with an error and
            // `ForwardElementRenamedNotify` without one, passing the label string that matches
            // `kind`. A kind outside the four sends nothing.
            if (dataSource.GetOwner() is IGridObject gridObject)
            {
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
            // Reached after every recompile, whatever the outcome. The early return above sends
            // the same call for null text.
            dataSource.NotifyTableRefChanged(this);
        }
    }

    public string GetError()
    {
        return error;
    }

    /// <summary>
    /// True for a compiled expression, or with `allowUncompiled` for any non-blank text.
    /// </summary>
    [MemberNotNullWhen(true, "ExpressionString")]
    public bool HasExpression
    {
        [MemberNotNullWhen(true, "ExpressionString")]
        get
        {
            return compiledExpression != null || (allowUncompiled && !string.IsNullOrWhiteSpace(this.GetExpressionText()));
        }
    }

    public IExpressionEvaluator GetCompiledExpression()
    {
        return compiledExpression;
    }

    /// <summary>
    /// The text is unchanged, so this recompiles only when another condition in `SetExpression`
    /// holds: nothing compiled yet, a forced recompile, or a table-backed row.
    /// </summary>
    public void Refresh()
    {
        this.SetExpression(expressionText);
    }

    /// <summary>
    /// Returns null when the referenced table member suits the binding, else an error text.
    /// `targetName` is the text after the first dot: "Orders.Amount" gives "Amount", and text
    /// without a dot gives the whole text because `IndexOf` returns -1.
    /// </summary>
    public string ValidateColumn(GridElementCollection elements)
    {
        string targetName = null;
        bool isColumn = false;
        bool isState = false;
        targetName = this.GetExpressionText()?.Substring(this.GetExpressionText().IndexOf(".") + 1);
        // Text ending in a dot names no member and passes.
        if (targetName == "")
        {
            return null;
        }
        string tableName = "";
        // With no bound table there is nothing to check. With one, the table's name must occur
        // somewhere in the text.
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
        // A name may match a column, a state of the table's parent, or both. Columns are checked
        // first below.
        if (elements.HtV?.Columns.Where((ITableColumn column) => column.Name == targetName).Count() > 0)
        {
            isColumn = true;
        }
        if (elements.HtV?.bZ().GetStateColumns().Where((StateVariable2 state) => state.Name == targetName).Count() > 0)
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
            // The column's property definition is looked up by name. It stays null when `Columns`
            // is not an `ElementCollection`, which then fails the numeric tests.
            PropertyDefinition column = (elements.HtV?.Columns as ElementCollection)?.GetPropertyDefinitions().Where((PropertyDefinition definition) => definition.Name == targetName).FirstOrDefault();
            // Kinds `CZl` and `CZm` need a numeric column. `CZM` on a status plot needs a numeric
            // column with time units: non-time gives `CU`, non-numeric gives `Cu`. Other kinds and
            // owners pass.
            if (kind == ZoomLevel.CZl || kind == ZoomLevel.CZm)
            {
                if (column is NumericPropertyDefinition)
                {
                    return null;
                }
                return BitmapFactory.Cu();
            }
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
            if (elements.HtV?.bZ().GetStateColumns().Where((StateVariable2 state) => state.Name == targetName).ToList() == null)
            {
                return BitmapFactory.Ct();
            }
            StateVariable2 stateVariable = elements.HtV?.bZ().GetStateColumns().Where((StateVariable2 state) => state.Name == targetName).FirstOrDefault();
            // For states, `CZM` on a status plot needs a `DateTime` state whose unit type for
            // parameter -1 is time. `CZM` on other charts passes.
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
                // `Real`, `Integer` and `DateTime` states pass. Any other type, or no state, gives
                // `Cu`.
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

    /// <summary>
    /// `kind` is set by comparing the label with the four `BitmapFactory` strings; an unmatched
    /// label leaves it as it was. The item shows the label, else `fallbackName`, else
    /// `displayName`. Its getter and setter go through `SetExpression`, so every grid edit
    /// recompiles and revalidates.
    /// </summary>
    public PropertyGridItem CreateGridItem(PropertyGridItem parent, string label = null, string hint = null, Func<bool> isEnabled = null, string fallbackName = null, Func<string[]> getTableColumnsFunc = null, Func<string> valueFunc = null)
    {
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
        // Without an evaluator, non-blank text (kept through `allowUncompiled`) is returned as the
        // value; otherwise the result is `AnyValue`.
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
            // `Numeric` and any unlisted port kind read the static value.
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
            // Expression and runtime errors are reported as a run warning and yield `AnyValue`, so
            // one bad row does not stop the chart. Other exceptions propagate.
            try
            {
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

/// <summary>
/// What a status chart plots: a list of data source rows read either from their expressions,
/// evaluated on the chart's object (the "Expressions" source), or, with a table of the model
/// bound, from the table's columns through their table references, once for each row of the table.
/// </summary>
internal class GridElementCollection
{
    /// <summary>The data source name that stands for no table.</summary>
    public const string ExpressionsSourceName = "Expressions";

    /// <summary>
    /// Element names used by both the writer and the reader below.
    /// </summary>
    private const string ElementName = "DataSourceExpressions";

    private const string RowElementName = "DataSourceExpression";

    private readonly IExpressionHost owner;

    private readonly string displayName;

    /// <summary>
    /// The row list handed out through `Cyw`.
    /// </summary>
    private readonly List<App.Adapters.DataSourceExpressions> arguments = new List<App.Adapters.DataSourceExpressions>();

    /// <summary>
    /// The chosen table's name. It is kept even when the model has no such table, and
    /// `GetSourceName` then still shows it.
    /// </summary>
    private string tableName;

    /// <summary>
    /// The table found for `tableName` in the current model, or null.
    /// </summary>
    private App.Tables.Table2 table;

    public GridElementCollection(IExpressionHost owner, string displayName)
    {
        this.owner = owner;
        this.displayName = displayName;
    }

    /// <summary>The rows; ArgumentCollection edits this list itself.</summary>
    public List<App.Adapters.DataSourceExpressions> Cyw => arguments;

    /// <summary>The chart the rows belong to.</summary>
    public IExpressionHost GetOwner() => owner;

    /// <summary>The table the rows read, or null when they read their expressions.</summary>
    public App.Tables.Table2 HtV => table;

    /// <summary>Whether a summarization applies: a table gives several rows for one sample.</summary>
    public bool HasTable() => table != null;

    /// <summary>Adds a row and returns it.</summary>
    public App.Adapters.DataSourceExpressions AddRow()
    {
        var row = new App.Adapters.DataSourceExpressions(owner);
        // New rows take the current binding's flags so they match what `SetTable` gives the
        // existing rows.
        row.expressionsEnabled = table != null;
        row.tableBackedEnabled = table != null;
        arguments.Add(row);
        return row;
    }

    /// <summary>
    /// Adds a row whose value is the named state, as an older chart read from its ListState.
    /// </summary>
    public void A(string stateName)
    {
        AddRow().GetValueExpression().SetExpressionString(stateName);
    }

    /// <summary>The compiled expressions of every row.</summary>
    public IEnumerable<IExpressionEvaluator> GetExpressions() => arguments.SelectMany(row => row.GetNonNullExpressions());

    /// <summary>Compiles every row's expressions and table references again.</summary>
    public void RefreshExpressions()
    {
        foreach (var row in arguments)
        {
            row.RefreshExpressions();
            RefreshTableReferences(row);
        }
    }

    /// <summary>
    /// Finds the bound table again in the model the chart now belongs to (its attached object's
    /// or its host's); nothing is compiled again here.
    /// </summary>
    public void A()
    {
        ResolveTable();
    }

    /// <summary>Copies the rows and the bound table into another collection, replacing its own.</summary>
    public void A(GridElementCollection target)
    {
        // The target keeps only the table name and resolves it in its own model. Each source row
        // is paired with a new target row in the same order.
        target.arguments.Clear();
        target.tableName = tableName;
        target.ResolveTable();
        foreach (var row in arguments)
        {
            App.Adapters.DataSourceExpressions copy = target.AddRow();
            row.CopyFrom(copy);
        }
    }

    /// <summary>A state of the parent object changed: the table references are checked again.</summary>
    public void A(StateVariable2 state, global::PropertyGrid.ChangeKind kind)
    {
        if (table != null)
        {
            foreach (var row in arguments)
            {
                RefreshTableReferences(row);
            }
        }
    }

    /// <summary>
    /// A table of the parent object changed: a rename of the bound table keeps it bound under its
    /// new name, a removal unbinds it, and an added table with the bound name is bound again.
    /// </summary>
    public void A(App.Tables.Table2 changed, global::PropertyGrid.ChangeKind kind)
    {
        // On a rename the new name is stored before the lookup, so the table stays bound. On a
        // removal it is unbound explicitly, but `tableName` stays, so a table added later under
        // that name binds again.
        if (changed == table && kind == global::PropertyGrid.ChangeKind.Renamed)
        {
            tableName = changed.Name;
        }
        ResolveTable();
        if (changed == table && kind == global::PropertyGrid.ChangeKind.Removed)
        {
            SetTable(null);
        }
        if (table != null)
        {
            foreach (var row in arguments)
            {
                RefreshTableReferences(row);
            }
        }
    }

    /// <summary>
    /// The points of every row: with expressions, one point per row evaluated on the object (their
    /// static values without one); with a table, one point per row and table row at run time.
    /// </summary>
    public IEnumerable<EvlaRex.StatusObjects.DataSource.DataPoint> A(ObjectRunSpace runSpace)
    {
        // Without a table or a run space, each row gives one point. The context is null when there
        // is no run space, so rows fall back to static values.
        if (table == null || runSpace == null)
        {
            var context = runSpace != null ? new App.Drawing.RunSpaceContext(runSpace, null, null) : null;
            foreach (var row in arguments)
            {
                yield return row.GetDataPoint(context, runSpace);
            }
            yield break;
        }

        var runContext = new App.Drawing.RunSpaceContext(runSpace, runSpace, null);
        // The result bounds the loop, so zero or less yields no points.
        int rowCount = table.FindRowIndex(runContext, null, runSpace);
        for (int index = 0; index < rowCount; index++)
        {
            // The lease points the table references at this row while the rows are evaluated.
            global::App.Definitions.CacheLease lease = (global::App.Definitions.ReferenceResolver.Resolve(table, runSpace, runContext, null, ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext(), global::App.Definitions.DefinitionFlags.None, "GetDataPoints")
                    ?? runContext.GetTableRowReferences())
                .Capture(table, runSpace, index, runContext, ((App.Elements.ElementRunSpace)runSpace).GetRunSpaceContext().GetReferenceContext());
            // The `using` spans the yields. The lease stays held while the consumer handles that
            // table row's points and is released when it advances to the next table row or
            // disposes the enumerator.
            using (lease.GetDisposable())
            {
                foreach (var row in arguments)
                {
                    yield return row.GetDataPoint(runContext, runSpace);
                }
            }
        }
    }

    /// <summary>
    /// The data source choice (Expressions or a table of the model), the rows for expressions and,
    /// with a table, the first row's table references with the table's columns to pick from.
    /// </summary>
    public void A(GridItemList items, PropertyGridContext gridContext)
    {
        // The rows button is enabled only without a table and builds a new `ArgumentCollection`
        // over this list each time. The first row's table references use the "Table.Column" names
        // and are enabled only with a table.
        PropertyGridItem category = items.AddCategory(global::AddInContexts.ResourceStrings.GetDataSourceCategory());
        items.Add(new PropertyGridItem(global::AddInContexts.ResourceStrings.DataSourceDisplayName(), category, GetSourceName(), ExpressionsSourceName, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.DataSourceDescription(),
            new GridPropertyBase<string>(GetSourceName, SetSourceName, GetSourceNames)));
        items.Add(new PropertyGridItem(displayName, category, DescribeRows(), DescribeRows(), Dorvetec.PropertyGridFeel.button, global::AddInContexts.ResourceStrings.DataSourceDescription(),
            new GridPropertyBase<string>(DescribeRows, value => { }, null, null, null, () => table == null, null, () => new App.Adapters.ArgumentCollection(this, owner.Context), null)));
        if (arguments.Count > 0)
        {
            arguments[0].AddGridProperties(items, () => table != null, null, null, null, null, GetColumnNames, () => table != null, GetSourceName);
        }
    }

    public void A(System.Xml.XmlWriter writer)
    {
        writer.WriteStartElement(ElementName);
        foreach (var row in arguments)
        {
            writer.WriteStartElement(RowElementName);
            // The same source name is written into every row, so reading any row restores the
            // binding.
            global::Parsing.XmlHelper.WriteString(writer, "DataSourceName", GetSourceName());
            row.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>Reads the rows written by A(XmlWriter); false for any other element.</summary>
    public bool A(System.Xml.XmlReader reader, global::Displays.ModelReader modelReader)
    {
        return global::Parsing.XmlHelper.A(reader, ElementName, null, child => global::Parsing.XmlHelper.A(child, RowElementName, rowReader =>
        {
            // A table name binds before the row is added, so `AddRow` gives the row the table
            // flags. An empty name or "Expressions" leaves the current binding.
            string sourceName = rowReader.GetAttribute("DataSourceName");
            if (!string.IsNullOrEmpty(sourceName) && sourceName != ExpressionsSourceName)
            {
                tableName = sourceName;
                ResolveTable();
            }
            AddRow().ReadXml(rowReader);
        }, null));
    }

    private string GetSourceName() => table?.Name ?? tableName ?? ExpressionsSourceName;

    private void SetSourceName(string value)
    {
        // An empty name or "Expressions" unbinds. Any other name is kept even when the model has
        // no such table.
        tableName = string.IsNullOrEmpty(value) || value == ExpressionsSourceName ? null : value;
        ResolveTable();
        owner.NotifyDataSourceUpdated();
    }

    private string[] GetSourceNames()
    {
        // "Expressions" always comes first, followed by the model's tables when a model is found.
        var names = new List<string> { ExpressionsSourceName };
        var model = GetModel();
        if (model != null)
        {
            names.AddRange(model.GetTables().Cast<App.Tables.Table2>().Select(t => t.Name));
        }
        return names.ToArray();
    }

    private string[] GetColumnNames()
    {
        if (table == null)
        {
            return new string[0];
        }
        // Names take the form "Table.Column", such as "Orders.Amount", which `ValidateColumn`
        // splits at the first dot.
        return table.Columns.Select(column => table.Name + "." + column.Name).ToArray();
    }

    private string DescribeRows() => string.Join("; ", arguments.Select(row => row.ToString()));

    /// <summary>The model the chart's expressions are compiled against: its attached object's, else its host's.</summary>
    private FacilityModel GetModel()
    {
        if (owner.AssociatedObjectInstance != null)
        {
            return owner.AssociatedObjectInstance.dVy;
        }
        return (owner.Context as App.Drawing.ObjectHost)?.X();
    }

    private void ResolveTable()
    {
        // An empty name or no model unbinds. A name missing from the model leaves the table null.
        SetTable(string.IsNullOrEmpty(tableName) ? null : GetModel()?.GetTables().FindTable(tableName));
    }

    private void SetTable(App.Tables.Table2 value)
    {
        table = value;
        // The rows read their table references while a table is bound, and their expressions
        // otherwise.
        foreach (var row in arguments)
        {
            row.expressionsEnabled = table != null;
            row.tableBackedEnabled = table != null;
        }
    }

    private static void RefreshTableReferences(App.Adapters.DataSourceExpressions row)
    {
        // Resubmitting each reference's own text recompiles it against the current table, because
        // table-backed rows always recompile in `SetExpression`.
        foreach (ExpressionBinding binding in new[] { row.GetSeriesTableRef(), row.GetArgumentTableRef(), row.GetValueTableRef(), row.GetColorTableRef() })
        {
            binding.SetExpression(binding.GetExpressionText());
        }
    }
}
