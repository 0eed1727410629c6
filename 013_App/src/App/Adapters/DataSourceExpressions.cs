/*
 * Holds the data-source settings as four expressions (series, argument, value and color) and four
 * table-reference bindings, and turns them into property-grid rows, XML elements and DataPoint
 * values. The IExpressionHost given to the constructor supplies SupportsSeries, SupportsColor and
 * FixedArgumentValue, and it receives NotifyDataSourceUpdated whenever an expression or binding
 * reports a change. Each ExpressionProperty compiles its text in SetExpressionString and then
 * calls back into NotifyExpressionChanged, which forwards to the host. In this class
 * expressionsEnabled is assigned only in AddGridProperties, from the useTableReferences delegate.
 * GetDataPoint later reads that flag to choose between the binding path and the expression path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dorvetec;
using EvlaRex.StatusObjects.DataSource;
using Presentation;
using PropertyGrid;
using Engine;
using AutoCompleteProviders;
using AddInContexts;
using App.Facility;
using App.Model;
using Parsing;
using ValueProviders;

namespace App.Adapters;

internal class DataSourceExpressions : IGridObject
{
    /// <summary>
    /// Every notification, capability check and fixed argument value in this class is read from
    /// this host through GetOwner.
    /// </summary>
    private readonly IExpressionHost host;

    private readonly ExpressionProperty seriesExpression;
    
    private readonly ExpressionProperty argumentExpression;
    
    private readonly ExpressionProperty valueExpression;
    
    private readonly ExpressionProperty colorExpression;

    /// <summary>
    /// When true, GetDataPoint evaluates the four table-reference bindings instead of the four
    /// expressions.
    /// </summary>
    public bool expressionsEnabled;

    public bool tableBackedEnabled;

    private readonly ExpressionBinding seriesTableRef;
    
    private readonly ExpressionBinding argumentTableRef;
    
    private readonly ExpressionBinding valueTableRef;

    private readonly ExpressionBinding colorTableRef;

    public DataSourceExpressions(IExpressionHost parentPropertyPage)
    {
        this.host = parentPropertyPage;
        // Series and argument allow unset values, so a text that fails to compile keeps its raw
        // text and has its error cleared. It still counts as HasExpression, and EvaluateValue
        // returns that raw text. Value and color must compile before they are evaluated.
        seriesExpression = new ExpressionProperty(this, "Series", BitmapFactory.GetSeriesCategory(), PortKind.Text, allowUnsetValue: true);
        argumentExpression = new ExpressionProperty(this, "Argument", BitmapFactory.GetArgumentCategory(), PortKind.Text, allowUnsetValue: true);
        valueExpression = new ExpressionProperty(this, "Value", BitmapFactory.GetValueCategory(), PortKind.Numeric);
        colorExpression = new ExpressionProperty(this, "Color", BitmapFactory.GetColorCategory(), PortKind.Numeric);
        seriesTableRef = new ExpressionBinding(this, "SeriesTableRef", BitmapFactory.GetSeriesCategory(), PortKind.Text, ZoomLevel.Series, true);
        argumentTableRef = new ExpressionBinding(this, "ArgumentTableRef", BitmapFactory.GetArgumentCategory(), PortKind.Text, ZoomLevel.Argument, true);
        valueTableRef = new ExpressionBinding(this, "ValueTableRef", BitmapFactory.GetValueCategory(), PortKind.Numeric, ZoomLevel.Value);
        colorTableRef = new ExpressionBinding(this, "ColorTableRef", BitmapFactory.GetColorCategory(), PortKind.Numeric, ZoomLevel.Color);
    }

    public IExpressionHost GetOwner()
    {
        return this.host;
    }
    
    public ExpressionProperty GetSeriesExpression()
    {
        return this.seriesExpression;
    }
    
    public ExpressionProperty GetArgumentExpression()
    { 
        return this.argumentExpression; 
    }
    
    public ExpressionProperty GetValueExpression() 
    { 
        return this.valueExpression; 
    }
    
    public ExpressionProperty GetColorExpression() 
    { 
        return this.colorExpression; 
    }

    public ExpressionBinding GetSeriesTableRef()
    {
        return this.seriesTableRef;
    }
    
    public ExpressionBinding GetArgumentTableRef()
    {
        return this.argumentTableRef;
    }
    
    public ExpressionBinding GetValueTableRef()
    {
        return this.valueTableRef;
    }

    public ExpressionBinding GetColorTableRef()
    {
        return this.colorTableRef;
    }

    /// <summary>
    /// Forwards to the host. ExpressionProperty passes recompileExpressions as false only when a
    /// value that was already null is set to null again.
    /// </summary>
    public void NotifyExpressionChanged(ExpressionProperty dynamicPropertyValue, bool recompileExpressions = true)
    {
        GetOwner().NotifyDataSourceUpdated(recompileExpressions);
    }

    public void NotifyTableRefChanged(ExpressionBinding tableReferenceValue)
    {
        // Forcing to recompile because the data type may have been updated
        GetOwner().NotifyDataSourceUpdated(true);
    }
    
    /// <summary>
    /// With every delegate null, the predicates in AddGridProperties show the four expressions
    /// (series only if supported) and hide all four table references; e.g. SeriesTableRefRelevant
    /// ends in (null ?? false), which is false. expressionsEnabled also keeps its current value.
    /// </summary>
    public GridItemList GetGridPropertyItemList(GridItemList gridPropertyList, PropertyGridContext propertyBagDefinition)
    {
        AddGridProperties(gridPropertyList, null, null, null, null, 
            null, null, null);
        return gridPropertyList;
    }

    /// <summary>
    /// Partially generates the property grid contents.
    /// </summary>
    internal void AddGridProperties(GridItemList gridPropertyList, 
        Func<bool> bindingGroupVisibility, Func<bool> xyGroupVisibility, 
        Func<bool> singleValueColumnVisibility, Func<bool> multipleValuesColumnVisibility, 
        Func<bool> singleValueVisibility, Func<string[]> tableColumnsFunc, Func<bool> useTableReferences, 
        Func<string> dataSourceName = null)
    {
        // Each local function invokes the delegates again whenever it is called, so row visibility
        // follows their current results rather than a snapshot. A null delegate counts as visible,
        // except useTableReferences, where null counts as not using table references.
        bool SeriesExpressionRelevant() =>
            (xyGroupVisibility?.Invoke() ?? true)
            && (bindingGroupVisibility?.Invoke() ?? true)
            && useTableReferences?.Invoke() != true;

        // For series, value and color, the expression row needs useTableReferences to be not true
        // and the table-reference row needs it to be true, so only one row of each pair is
        // relevant at a time.
        bool SeriesTableRefRelevant() =>
            (xyGroupVisibility?.Invoke() ?? true)
            && (bindingGroupVisibility?.Invoke() ?? true)
            && (useTableReferences?.Invoke() ?? false);

        // When bindingGroupVisibility is null, the argument row falls back to the table-reference
        // setting, so useTableReferences returning true hides it. A non-null tableColumnsFunc
        // hides it, as it also hides the value expression.
        bool ArgumentValueRelevant() =>
            (singleValueColumnVisibility?.Invoke() ?? true)
            && (bindingGroupVisibility?.Invoke() ?? (useTableReferences?.Invoke() != true))
            && tableColumnsFunc is null;

        bool ArgumentTableRefRelevant() =>
            (singleValueColumnVisibility?.Invoke() ?? true)
            && (useTableReferences?.Invoke() ?? false);

        bool ValueTableRefRelevant() =>
            (multipleValuesColumnVisibility?.Invoke() ?? true)
            && (useTableReferences?.Invoke() ?? false);

        bool ValueExpressionRelevant() =>
            (multipleValuesColumnVisibility?.Invoke() ?? true)
            && (bindingGroupVisibility?.Invoke() ?? true)
            && useTableReferences?.Invoke() != true
            && tableColumnsFunc is null;

        bool ColorExpressionRelevant() =>
            (bindingGroupVisibility?.Invoke() ?? true)
            && (singleValueVisibility?.Invoke() ?? true)
            && useTableReferences?.Invoke() != true;

        bool ColorTableRefRelevant() =>
            (bindingGroupVisibility?.Invoke() ?? true)
            && (singleValueVisibility?.Invoke() ?? true)
            && (useTableReferences?.Invoke() ?? false);

        // All data-source rows below are parented to this category item.
        PropertyGridItem parent = gridPropertyList.AddCategory(ResourceStrings.GetDataSourceCategory());

        // Without a useTableReferences delegate, expressionsEnabled keeps its previous value, so
        // GetDataPoint keeps using the same path as before.
        if (useTableReferences != null)
        {
            expressionsEnabled = useTableReferences.Invoke();
        }

        // Both series rows appear only for hosts that support series.
        if (this.GetOwner().SupportsSeries)
        {
            gridPropertyList.Add(GetSeriesExpression().CreateGridProperty(parent, null, SeriesExpressionRelevant, null));
            gridPropertyList.Add(GetSeriesTableRef().CreateGridItem(parent, BitmapFactory.GetSeriesTableRefDescription(), null,
                SeriesTableRefRelevant, null, tableColumnsFunc, dataSourceName));
        }

        // With a fixed argument, the row is a read-only display of that value whose write delegate
        // discards input, and the argument expression row is not added. Its visibility still
        // follows ArgumentValueRelevant.
        if (GetOwner().FixedArgumentValue != null)
        {
            var result = new PropertyGridItem("Argument", parent, GetOwner().FixedArgumentValue, GetOwner().FixedArgumentValue, PropertyGridFeel.none, BitmapFactory.GetArgumentCategory(),
                new GridPropertyBase<string>(
                    () => GetOwner().FixedArgumentValue,
                    _ => { },
                    null,
                    null,
                    null,
                    ArgumentValueRelevant,
                    () => false,
                    null,
                    null));
            result.SetReadOnly(true);
            gridPropertyList.Add(result);
        }
        else
        {
            gridPropertyList.Add(GetArgumentExpression().CreateGridProperty(parent, null, ArgumentValueRelevant, null));
        }

        gridPropertyList.Add(GetArgumentTableRef().CreateGridItem(parent, BitmapFactory.GetArgumentTableRefDescription(), null,
            ArgumentTableRefRelevant, null, tableColumnsFunc, dataSourceName));
        gridPropertyList.Add(GetValueTableRef().CreateGridItem(parent, BitmapFactory.GetValueTableRefDescription(), null,
            ValueTableRefRelevant, null, tableColumnsFunc, dataSourceName));
        gridPropertyList.Add(GetValueExpression().CreateGridProperty(parent, null, ValueExpressionRelevant, null));
        gridPropertyList.Add(GetColorExpression().CreateGridProperty(parent, null, ColorExpressionRelevant, null));
        gridPropertyList.Add(GetColorTableRef().CreateGridItem(parent, BitmapFactory.GetColorTableRefDescription(), null,
            ColorTableRefRelevant, null, tableColumnsFunc, dataSourceName));
    }

    /// <summary>
    /// Writes eight elements whose names ReadXml reads back. For expressions the stored text is the
    /// compiled evaluator's ToString when one exists, otherwise the raw text.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
        XmlHelper.WriteString(writer, "Series", GetSeriesExpression().ExpressionString());
        XmlHelper.WriteString(writer, "Argument", GetArgumentExpression().ExpressionString());
        XmlHelper.WriteString(writer, "Value", GetValueExpression().ExpressionString());
        XmlHelper.WriteString(writer, "Color", GetColorExpression().ExpressionString());
        XmlHelper.WriteString(writer, "SeriesTableRef", GetSeriesTableRef().GetExpressionText());
        XmlHelper.WriteString(writer, "ArgumentTableRef", GetArgumentTableRef().GetExpressionText());
        XmlHelper.WriteString(writer, "ValueTableRef", GetValueTableRef().GetExpressionText());
        XmlHelper.WriteString(writer, "ColorTableRef", GetColorTableRef().GetExpressionText());
    }
    
    internal void ReadXml(XmlReader reader)
    {
        // GetAttribute returns null when the attribute is missing, and null is not equal to
        // "Expressions", so in that case every binding's displayText is set to null.
        string dataSourceName = reader.GetAttribute("DataSourceName");
        if (dataSourceName != "Expressions")
        {
            GetSeriesTableRef().displayText = dataSourceName;
            GetArgumentTableRef().displayText = dataSourceName;
            GetValueTableRef().displayText = dataSourceName;
            GetColorTableRef().displayText = dataSourceName;
        }
        
        // Each expression setter runs SetExpressionString, which can compile the text and notify
        // the host, so reading one element can trigger a data-source update.
        XmlHelper.ReadString(reader, "Series", SetSeries);
        XmlHelper.ReadString(reader, "Argument", SetArgument);
        XmlHelper.ReadString(reader, "Value", SetValue);
        XmlHelper.ReadString(reader, "Color", SetColor);
        XmlHelper.ReadString(reader, "SeriesTableRef", SetSeriesTableRef);
        XmlHelper.ReadString(reader, "ArgumentTableRef", SetArgumentTableRef);
        XmlHelper.ReadString(reader, "ValueTableRef", SetValueTableRef);
        XmlHelper.ReadString(reader, "ColorTableRef", SetColorTableRef);
    }

    /// <summary>
    /// Copies from this instance into the parameter: after the call, the object passed as target
    /// holds this object's texts.
    /// </summary>
    internal void CopyFrom(DataSourceExpressions target)
    {
        target.GetSeriesExpression().SetExpressionString(GetSeriesExpression().ExpressionString());
        target.GetArgumentExpression().SetExpressionString(GetArgumentExpression().ExpressionString());
        target.GetValueExpression().SetExpressionString(GetValueExpression().ExpressionString());
        target.GetColorExpression().SetExpressionString(GetColorExpression().ExpressionString());
        target.GetSeriesTableRef().SetExpression(GetSeriesTableRef().GetExpressionText());
        target.GetArgumentTableRef().SetExpression(GetArgumentTableRef().GetExpressionText());
        target.GetValueTableRef().SetExpression(GetValueTableRef().GetExpressionText());
        target.GetColorTableRef().SetExpression(GetColorTableRef().GetExpressionText());
    }

    public string GetGridObjectClassName()
    {
        return "Data Source Expressions";
    }

    public string GetGridObjectDescription()
    {
        return "Expressions for the data source";
    }

    public string GetGridObjectInstanceName()
    {
        return "Data Source Expressions";
    }

    /// <summary>
    /// Yields all four expressions regardless of host support. GetNonNullExpressions and
    /// RefreshExpressions use this list, while ToString uses GetSupportedExpressions.
    /// </summary>
    private IEnumerable<ExpressionProperty> GetAllExpressions()
    {
        yield return GetSeriesExpression();
        yield return GetArgumentExpression();
        yield return GetValueExpression();
        yield return GetColorExpression();
    }

    private IEnumerable<ExpressionProperty> GetSupportedExpressions()
    {
        if (GetOwner().SupportsSeries)
        {
            yield return GetSeriesExpression();
        }
        yield return GetArgumentExpression();
        yield return GetValueExpression();
        if (GetOwner().SupportsColor)
        {
            yield return GetColorExpression();
        }
    }

    /// <summary>
    /// Yields only compiled evaluators, so unset expressions and expressions that failed to compile
    /// are skipped, and the table-reference bindings are never included.
    /// </summary>
    internal IEnumerable<IExpressionEvaluator> GetNonNullExpressions()
    {
        return GetAllExpressions().Where(x => x.GetExpression() is not null).Select(x => x.GetExpression());
    }

    /// <summary>
    /// Refresh sets each text to itself. Per SetExpressionString, that recompiles only when no
    /// compiled expression exists or the host is forcing recompilation; otherwise nothing happens.
    /// </summary>
    public void RefreshExpressions()
    {
        foreach (var valuesToRecompile in GetAllExpressions())
        {
            valuesToRecompile.Refresh();
        }
    }

    /// <summary>
    /// Example, assuming the compiled texts are unchanged: SupportsSeries true, SupportsColor
    /// false, Series "Region", Argument blank, FixedArgumentValue "Total" and Value "Sales" give
    /// "Series: Region, Argument: Total, Value: Sales". A blank value expression would be dropped
    /// by IsDisplayed.
    /// </summary>
    public override string ToString()
    {
        return string.Join(", ", GetSupportedExpressions().Where(this.IsDisplayed).Select(this.Describe));
    }
    
    /// <summary>
    /// Both paths of GetDataPoint use this check, and it looks at the series expression even when
    /// the table-reference path is active.
    /// </summary>
    private bool UsesValueAsSeries()
    {
        return !GetSeriesExpression().HasExpression && GetOwner().SupportsSeries && GetOwner().FixedArgumentValue != null;
    }
    
    /// <summary>
    /// Fields not assigned below keep the values DataPoint starts with. evaluateArgument and
    /// evaluateValue let callers skip those two evaluations.
    /// </summary>
    internal DataPoint GetDataPoint(IRunSpaceContext state, ObjectRunSpace? assocFlow, bool evaluateArgument=true, bool evaluateValue=true)
    {
        DataPoint retVal = new DataPoint();
     
        if (expressionsEnabled)
        {
            // This is for a Table reference, so we have to del with the null state.
            if (GetSeriesTableRef().HasExpression && GetOwner().SupportsSeries)
            {
                // A series from a binding is the evaluated value's ToString, whatever its result
                // type.
                ExpressionValue seriesExp = GetSeriesTableRef().Evaluate(state, assocFlow);
                retVal.Series = seriesExp.ToString();
            }
            // Could set Series equal to the chart title since series doesn't apply
            else if (UsesValueAsSeries())
            {
                retVal.Series = GetValueTableRef().GetExpressionText();
            }

            if (evaluateArgument)
            {
                if (GetArgumentTableRef().HasExpression)
                {
                    retVal.Argument = ToArgument(GetArgumentTableRef().Evaluate(state, assocFlow));
                }
                else
                {
                    // Without an argument binding, the argument becomes the value binding's text
                    // itself, not an evaluated value.
                    retVal.Argument = GetValueTableRef().GetExpressionText();
                }
            }

            if (evaluateValue)
            {
                // Non-numeric results become NaN through ToNumber, which GetDemoDataPoint relies
                // on.
                retVal.Value = ToNumber(GetValueTableRef().Evaluate(state, assocFlow));
            }

            if (GetColorTableRef().HasExpression && GetOwner().SupportsColor)
            {
                retVal.Color = (int) ToNumber(GetColorTableRef().Evaluate(state, assocFlow));
            }
        }
        else
        {
            if (GetSeriesExpression().HasExpression && GetOwner().SupportsSeries)
            {
                // With a null context or run space, EvaluateValue returns the compiled static
                // value. Evaluation errors are reported as warnings and yield
                // ExpressionValue.AnyValue.
                ExpressionValue seriesExp = GetSeriesExpression().EvaluateValue(state, assocFlow);
                // A non-string result is not formatted; instead, the series is labelled with the
                // expression's own text.
                if (seriesExp.ResultType == ExpressionResultType.String)
                {
                    retVal.Series = seriesExp.GetString();
                }
                else
                {
                    retVal.Series = GetSeriesExpression().ExpressionString();  
                }
            }
            // Could set Series equal to the chart title since series doesn't apply
            else if (UsesValueAsSeries())
            {
                retVal.Series = GetValueExpression().ExpressionString();
            }

            // With a fixed argument the argument is not evaluated here at all, matching the
            // read-only fixed row in the grid.
            if (evaluateArgument && GetOwner().FixedArgumentValue == null)
            {
                if (GetArgumentExpression().HasExpression)
                {
                    retVal.Argument = ToArgument(GetArgumentExpression().EvaluateValue(state, assocFlow));
                }
                else
                {
                    // Like the binding path, this falls back to using the value expression's text
                    // as the argument.
                    retVal.Argument = GetValueExpression().ExpressionString();
                }
            }

            if (evaluateValue)
            {
                retVal.Value = ToNumber(GetValueExpression().EvaluateValue(state, assocFlow));
            }

            if (GetColorExpression().HasExpression && GetOwner().SupportsColor)
            {
                retVal.Color = (int) ToNumber(GetColorExpression().EvaluateValue(state, assocFlow));
            }
        }
        
        return retVal;
    }

    internal DataPoint GetDemoDataPoint(ref int count)
    {
        // A null context and run space make EvaluateValue return static values, so a value that is
        // not a static number turns into NaN here.
        DataPoint retVal = this.GetDataPoint(null, null);
        if (double.IsNaN(retVal.Value))
        {
            // Only NaN values are replaced, and count advances only then, giving a sine wave
            // between 0.55 and 1.55. For example, count 0 gives (0 + 2.1) / 2 = 1.05 and leaves
            // count at 1, and count 6 gives (sin 1.5 + 2.1) / 2 ≈ 1.55.
            retVal.Value = (Math.Sin(count++ / 4.0) + 2.1) / 2;
        }

        return retVal;
    }

    /// <summary>
    /// Any non-number result, including a string such as "12", maps to NaN; no parsing is
    /// attempted.
    /// </summary>
    private static double ToNumber(ExpressionValue expString)
    {
        if (expString.ResultType == ExpressionResultType.Number)
        {
            return expString.GetNumber();
        }
        return double.NaN;
    }

    /// <summary>
    /// A number stays a boxed double, so the argument keeps its numeric type; anything else becomes
    /// its ToString text.
    /// </summary>
    private static object ToArgument(ExpressionValue expString)
    {
        return expString.ResultType == ExpressionResultType.Number
            ? expString.GetNumber()
            : expString.ToString();
    }

    /// <summary>
    /// These setters are the callbacks ReadXml passes to XmlHelper.ReadString, one per element
    /// name.
    /// </summary>
    private void SetSeries(string value) => GetSeriesExpression().SetExpressionString(value);
    private void SetArgument(string value) => GetArgumentExpression().SetExpressionString(value);

    private void SetValue(string value) => GetValueExpression().SetExpressionString(value);
    private void SetColor(string value) => GetColorExpression().SetExpressionString(value);

    private void SetSeriesTableRef(string value) => GetSeriesTableRef().SetExpression(value);
    private void SetArgumentTableRef(string value) => GetArgumentTableRef().SetExpression(value);

    private void SetValueTableRef(string value) => GetValueTableRef().SetExpression(value);
    private void SetColorTableRef(string value) => GetColorTableRef().SetExpression(value);
    
    /// <summary>
    /// Blank expressions are hidden, except the argument when the host has a fixed argument value;
    /// Describe then shows that value in place of the expression text.
    /// </summary>
    private bool IsDisplayed(ExpressionProperty value)
    {
        return !string.IsNullOrWhiteSpace(value.ExpressionString())
               || value == GetArgumentExpression() && GetOwner().FixedArgumentValue != null;
    }

    private string Describe(ExpressionProperty t)
    {
        return $"{t.DisplayName}: {(t == GetArgumentExpression() && GetOwner().FixedArgumentValue != null ? GetOwner().FixedArgumentValue : t.ExpressionString())}";
    }
}
