/*
 * Keeps an expression's text and a unit code together for one element property, and compiles the
 * text against the facility model each time it is set. The unit type is never stored: it is read
 * through unitTypeGetter on each use, so the units row, the default unit and the reference list
 * follow whatever the owner reports at that moment. Unit changes go back to the owner through
 * unitTypeSetAction. AddPropertyItems puts the expression, and a units list when a unit type
 * applies, into a property grid, and WriteXml and ReadXml persist both. As an IRuleReporter it
 * exposes the compiled evaluator and reports errors under its label.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Drawing;
using System.Xml;
using ValueProviders;

namespace AutoCompleteProviders
{
  internal class UnitProperty : IRuleReporter
  {
    private readonly IGridObject gridObject;
    private readonly FacilityModel facility;
    private readonly bool allowPropertyReferences;
    private readonly bool allowStateReferences;
    private readonly Func<UnitType> unitTypeGetter;
    private readonly Action<int> unitTypeSetAction;
    private readonly string label;
    private readonly Action changedAction;
    private readonly ModelContext context;
    /// <summary>
    /// Set by ResetDefaultUnit (the default currency code for Currency, otherwise 0) and by
    /// SetUnitFromText.
    /// </summary>
    private int unitCode;
    /// <summary>
    /// Compiled evaluator for expressionText; null when the text is null, otherwise whatever the
    /// compiler returned.
    /// </summary>
    private IExpressionEvaluator expression;
    private string displayLabel = string.Empty;
    /// <summary>
    /// Raw text last assigned to ExpressionSource, kept even when no evaluator came of it, so it
    /// can still be shown and checked for blanks.
    /// </summary>
    private string expressionText;
    private string errorMessage;
    private bool blankAllowed;

    public UnitProperty(FacilityModel facility, bool allowPropertyReferences, bool allowStateReferences, IGridObject gridObject, Func<UnitType> unitTypeGetter, Action<int> unitTypeSetAction, ModelContext context, string label = "Expression", Action changedAction = null)
    {
      this.facility = facility;
      this.allowPropertyReferences = allowPropertyReferences;
      this.allowStateReferences = allowStateReferences;
      this.gridObject = gridObject;
      this.unitTypeGetter = unitTypeGetter;
      this.unitTypeSetAction = unitTypeSetAction;
      this.label = label;
      this.changedAction = changedAction;
      this.context = context;
      // The default unit is picked here, so unitTypeGetter (and, for Currency, the facility's
      // event hub) must already work while the constructor runs.
      this.ResetDefaultUnit();
    }

    public string GetLabel() => this.label;

    public int GetUnitCode() => this.unitCode;

    // The target results read the chosen unit's code under these names.
    public int GetUnit() => GetUnitCode();

    public int GetUnitIndex() => GetUnitCode();

    public void SetUnitFromText(string text, UnitType unitType)
    {
      // Stores the parsed code, then hands it to the owner when a set action was supplied, so the
      // owner's copy stays in step.
      this.unitCode = UnitConverter.A(unitType, text, false);
      Action<int> setAction = this.unitTypeSetAction;
      if (setAction == null)
        return;
      setAction(this.unitCode);
    }

    public string FormatUnitValue(UnitType unitType) => UnitConverter.A(unitType, this.unitCode);

    internal void ResetDefaultUnit()
    {
      // Currency defaults to the facility's default currency code; every other unit type falls
      // back to code 0.
      if (this.unitTypeGetter() == UnitType.Currency)
        this.unitCode = this.facility.GetEventHub().CurrencyFilter.DefaultCurrencyCode;
      else
        this.unitCode = 0;
    }

    public string GetDisplayLabel()
    {
      return this.displayLabel;
    }

    public void SetDisplayLabel(string value)
    {
      this.displayLabel = value;
    }

    public string ExpressionSource
    {
      // With no evaluator the raw text is returned, so text that produced none still appears in
      // the grid.
      get => this.expression != null ? this.expression.ToString() : this.expressionText;
      set
      {
        // Compared before the overwrite so changedAction fires only on a real edit; assigning the
        // same text still recompiles and re-sends the facility notification.
        bool flag = this.expressionText != value;
        this.expressionText = value;
        // Cleared first so an error from earlier text is not kept when the new text is null and
        // nothing is compiled.
        this.errorMessage = (string) null;
        if (this.expressionText != null)
          this.expression = ExpressionCompiler.Compile(this.expressionText, this.facility, this.allowStateReferences, this.allowPropertyReferences, true, out this.errorMessage);
        else
          this.expression = (IExpressionEvaluator) null;
        if (flag)
        {
          Action action = this.changedAction;
          if (action != null)
            action();
        }
        if (this.gridObject == null)
          return;
        // The facility gets a different call depending on whether compilation produced an
        // evaluator; both calls pass the grid object and the label.
        if (this.expression == null)
          this.facility.ForwardElementRenamed(this.gridObject, this.label);
        else
          this.facility.ForwardElementRenamedNotify(this.gridObject, this.label);
      }
    }

    public bool IsBlankAllowedValue() => this.blankAllowed;

    public void SetBlankAllowed(bool value) => this.blankAllowed = value;

    public string ExpressionErrorMessage
    {
      get
      {
        string message = this.errorMessage;
        // A compile error wins. Only without one, when blanks are allowed and the text is null or
        // whitespace, is a resource message with the label returned: label "Expression", text "  "
        // and blankAllowed set give that message, while blankAllowed false gives null.
        if (message == null && this.IsBlankAllowedValue() && string.IsNullOrWhiteSpace(this.expressionText))
          message = string.Format(ResourceStrings.PI(), (object) this.label);
        return message;
      }
    }

    public IExpressionEvaluator CompiledExpression => this.expression;

    public void AddPropertyItems(
      GridItemList items,
      PropertyGridItem parent,
      string text,
      string description,
      string unitsText,
      string unitsDescription,
      Func<bool> visibleCondition)
    {
      UnitProperty.ExpressionEditor editor = new UnitProperty.ExpressionEditor(this, new Func<string>(this.GetExpressionText), new Action<string>(this.SetExpressionText), new Func<string>(this.GetErrorMessage), visibleCondition);
      editor.SetShowErrors(true);
      PropertyGridItem ls1 = new PropertyGridItem(text, parent, (object) this.ExpressionSource, (object) this.GetDisplayLabel(), PropertyGridFeel.textMemoWithEllipses, description, (IGridProperty) editor);
      items.Add(ls1);
      // Whether a units row exists is decided once, here: if the unit type is Unspecified now, no
      // row is added even if the type changes later.
      if (this.unitTypeGetter() == UnitType.Unspecified)
        return;
      // The units row is a child of the expression row; its choices come from GetUnitNames, and
      // HasUnitType fills its visibility slot.
      items.Add(new PropertyGridItem(unitsText, ls1, (object) this.FormatUnitValue(this.unitTypeGetter()), (object) UnitConverter.A(this.unitTypeGetter(), 0), PropertyGridFeel.list, unitsDescription, (IGridProperty) new GridPropertyBase<string>(new Func<string>(this.GetUnitText), new Action<string>(this.SetUnitText), (PropertyValidator<string>) null, new Func<string[]>(this.GetUnitNames), (Func<string>) null, new Func<bool>(this.HasUnitType), (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
    }

    private PropertyReference[] GetReferenceValues()
    {
      Type type = typeof (NumericPropertyDefinition);
      Predicate<PropertyDefinition> predicate = (Predicate<PropertyDefinition>) null;
      // With a unit type only numeric properties can be referenced; with Unspecified the predicate
      // admits numeric definitions plus those whose runtime type is exactly PropertyDefinition, so
      // other subclasses are left out.
      if (this.unitTypeGetter() == UnitType.Unspecified)
      {
        type = typeof (PropertyDefinition);
        predicate = (Predicate<PropertyDefinition>) (property =>
        {
          if (!(property is NumericPropertyDefinition))
            return ((object) property).GetType() == typeof (PropertyDefinition);
          return true;
        });
      }
      return PropertyInstance.A(this.facility, type, predicate, (RepeatingPropertyDefinition) null, true);
    }

    public void WriteXml(XmlWriter writer, string elementName, UnitType unitType)
    {
      // A null or whitespace expression writes no element at all, whatever unit is chosen.
      if (string.IsNullOrWhiteSpace(this.ExpressionSource))
        return;
      writer.WriteStartElement(elementName);
      // The unit is written only when the passed unitType is not Unspecified; the expression text
      // becomes the element content.
      if (unitType != UnitType.Unspecified)
        XmlHelper.B(writer, "Units", UnitConverter.A(unitType, this.GetUnitCode()));
      writer.WriteString(this.ExpressionSource);
      writer.WriteEndElement();
    }

    public bool ReadXml(XmlReader reader, string elementName, UnitType unitType) => XmlHelper.A(reader, elementName, (XmlHelper.ElementReadAction) (elementReader =>
    {
      // Units are read before the content, and each read also pushes the code through
      // unitTypeSetAction.
      XmlHelper.A(reader, "Units", new Action<string>(units => this.SetUnitFromText(units, unitType)));
      // A Currency property whose unit came back as 0, whether none was written or it parsed to 0,
      // falls back to the facility's default currency.
      if (this.unitTypeGetter() == UnitType.Currency && this.unitCode == 0)
        this.ResetDefaultUnit();
    }), (XmlHelper.ElementHandler) (valueReader =>
    {
      // Assigning through ExpressionSource recompiles, may fire changedAction and notifies the
      // facility, just as an edit in the grid would.
      this.ExpressionSource = valueReader.ReadString();
      return true;
    }));

    public double GetNumericValue()
    {
      if (this.expression != null)
        return this.expression.StaticValue;
      return double.NaN;
    }

    public string ExpressionMetadata => this.expression?.StringValue;

    public void ReportError(
      string message,
      IRunSpaceContext runSpace,
      ObjectRunSpace objectRunSpace,
      ElementRunSpace foreignElementRunSpace)
    {
      // runSpace is preferred; objectRunSpace is used only when runSpace is null.
      IRunSpaceContext errorRunSpace = runSpace ?? (IRunSpaceContext) objectRunSpace;
      // The reported text is a header formatted with the label, then a blank line, then the given
      // message.
      ErrorReporter.Report(errorRunSpace, (ObjectInstance) null, (PropertyInstance) null, string.Format(ResourceStrings.aHJ(), (object) this.label) + "\n\n" + message, foreignElementRunSpace);
    }

    public IExpressionEvaluator ActiveExpression => this.expression;

    IExpressionEvaluator IRuleReporter.ExpressionEvaluator => this.ActiveExpression;

    private string GetExpressionText() => this.ExpressionSource;

    private void SetExpressionText(string value) => this.ExpressionSource = value;

    private string GetErrorMessage() => this.ExpressionErrorMessage;

    private string GetUnitText() => this.FormatUnitValue(this.unitTypeGetter());

    private void SetUnitText(string value) => this.SetUnitFromText(value, this.unitTypeGetter());

    private string[] GetUnitNames() => UnitConverter.A(this.unitTypeGetter(), (IUnitFilterHolder) this.facility.GetEventHub(), UnitConverter.lxo.eTW);

    private bool HasUnitType() => this.unitTypeGetter() != UnitType.Unspecified;

    private sealed class ExpressionEditor : GridPropertyBase<string>, IReferenceProvider
    {
      private readonly UnitProperty owner;

      public ExpressionEditor(UnitProperty owner, Func<string> getter, Action<string> setter, Func<string> getError, Func<bool> visibleCondition)
        : base(getter, setter, (PropertyValidator<string>) null, (Func<string[]>) null, getError, visibleCondition, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)
      {
        this.owner = owner;
        this.SetShowErrors(true);
      }

      public bool CanReferenceParent => this.owner.allowPropertyReferences || this.owner.allowStateReferences;

      /// <summary>
      /// Returns null when the owner allows neither property nor state references, so no reference
      /// list is offered.
      /// </summary>
      public PropertyReference[] ReferenceValuesNeeded() => !this.CanReferenceParent ? (PropertyReference[]) null : this.owner.GetReferenceValues();
    }
  }
}
