/*
 * Holds a numeric property of a table row as two separate parts: a real value compiled from its
 * expression text, and an integer unit code. CompileValue turns the expression into RealValue,
 * from a literal, Infinity, or a compiled expression. The unit code comes from the row's initial
 * values, XML, an applied initial value, or a default that can depend on the facility's default
 * currency. At run time real values are converted to base units through the active unit
 * conversions. The class also supplies the property grid item with a Units child editor, the typed
 * Unit wrapper built by UnitFactory, and persistence of the units under the name Units.
 */
using global::ValueProviders;
using global::App.Facility;
using global::App.Model;
using global::AddInContexts;
using global::Engine;
using global::App.Expressions2;
using global::PropertyGrid;
using global::Csv;
using global::App.Elements;
using global::App.Memory;
using global::App.Support2;
using global::AutoCompleteProviders;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Dorvetec;
using GalteZa;
using Dorvetec.DorvetecEnums;
namespace App.Properties
{
  internal class NumericProperty : PropertyInstance, IGridItemProvider
  {
    public const string UnitsAttributeName = "Units";

    /// <summary>
    /// The unit code, not the numeric value. When reading XML, -1 counts as unset and is replaced
    /// by the default.
    /// </summary>
    private int integerValue;

    protected double RealValue;

    /// <summary>
    /// Becomes true once units come from initial values, XML or an applied initial value. While it
    /// is false, NotifyObjectParentChanged recomputes the default once a facility is attached.
    /// </summary>
    private bool unitsResolved;

    /// <summary>
    /// Cached wrapper from UnitFactory, paired with the unit type it was built for in
    /// unitTypeOfUnit.
    /// </summary>
    private IUnitBase unit;

    private UnitType unitTypeOfUnit;

    public int GetIntegerValue()
    {
      return this.integerValue;
    }

    /// <summary>
    /// Any change of units invalidates the definition and raises a UnitsChanged notification on the
    /// row, so every path that sets units (XML, grid, copy, initial values) notifies listeners.
    /// </summary>
    public void SetIntegerValue(int aa)
    {
      this.integerValue = aa;
      this.GetDefinition().Invalidate();
      this.GetRow().RaisePropertyChanged(this, Owner != null, null, TableRow.ChangeKind.UnitsChanged(), true);
    }

    public double GetRealValue()
    {
      return this.RealValue;
    }

    /// <summary>
    /// Null while DisplayValue is null. Otherwise RealValue is formatted with the current culture,
    /// not the invariant culture CompileValue parses with.
    /// </summary>
    public override string ValueText => DisplayValue != null ? GetRealValue().ToString() : null;

    public NumericProperty(NumericPropertyDefinition aa, TableRow ab)
    : base (aa, ab)
    {
      // Units given in the row's initial values take priority and mark the units as resolved.
      // Otherwise the default is computed now, but it can change once a facility is known.
      int? initialUnits = GetInitialUnits();
      if (initialUnits.HasValue)
      {
        this.integerValue = initialUnits.Value;
        this.unitsResolved = true;
        return;
      }

      this.integerValue = GetDefaultIntegerValue();
    }

    private NumericDataType GetDataType()
    {
      return (GetDefinition() as NumericPropertyDefinition).GetDataType();
    }

    /// <summary>
    /// An empty expression yields zero of the declared type, whatever RealValue holds.
    /// </summary>
    public override object GetNativeObject()
    {
      if (string.IsNullOrWhiteSpace(Expression))
        return A(0.0, GetDataType());
      return A(this.RealValue, GetDataType());
    }

    /// <summary>
    /// For integer data, positive infinity maps to int.MaxValue and other values are cast, which
    /// truncates toward zero (2.7 gives 2, -2.7 gives -2). Real data is returned unchanged.
    /// </summary>
    private static object A(double aa, NumericDataType ab)
    {
      if (ab == NumericDataType.Integer)
      {
        if (double.IsPositiveInfinity(aa))
          return int.MaxValue;

        return (int)aa;
      }

      return aa;
    }

    public override bool SetNativeObject(object aa)
    {
      // The reverse of A: int.MaxValue on an integer property is stored as positive infinity with
      // the expression text Infinity, so the value survives a round trip through GetNativeObject.
      if (GetDataType() == NumericDataType.Integer && aa is int && (int)aa == int.MaxValue)
      {
        this.Invalidate();
        this.RealValue = double.PositiveInfinity;
        Expression = "Infinity";
        GetRow().RaisePropertyChanged(this, false, null, TableRow.ChangeKind.ValueChanged(), true);
        return true;
      }

      return base.SetNativeObject(aa);
    }

    /// <summary>Whether the value may be changed: its definition is not read-only.</summary>
    public bool IsEditable() => !GetDefinition().IsReadOnly;

    public UnitType GetUnitType()
    {
      return (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
    }

    /// <summary>
    /// Returns null when the row has no initial values or no non-blank Units entry. For an
    /// unspecified unit type the name is searched across all unit types, and the result stays null
    /// if no type recognizes it.
    /// </summary>
    private int? GetInitialUnits()
    {
      TableRow aa = GetRow();
      if (aa.InitialValues != null)
      {
        string obj = aa.InitialValues.GetValue(this, aa, "Units");
        if (!string.IsNullOrWhiteSpace(obj))
        {
          if (this.GetUnitType() == UnitType.Unspecified)
          {
            int? content = default(int? );
            this.FindUnits(obj, delegate(int value)
            {
              content = value;
            });

            return content;
          }

          return new int?(UnitConverter.FromName(this.GetUnitType(), obj, false));
        }
      }

      return null;
    }

    /// <summary>
    /// Starts from the definition's default for the row's definition set. It uses the facility's
    /// default currency only when a facility exists and that currency name is not blank. A Currency
    /// property takes that currency only if the definition default is 0. A CurrencyPerTimeUnit
    /// property keeps the time part (denominator) of the definition default and swaps in the
    /// facility currency.
    /// </summary>
    public int GetDefaultIntegerValue()
    {
      int defaultUnits = (GetDefinition() as NumericPropertyDefinition).GetDefaultUnitSubTypeFor(GetRow()?.DefinitionSet);
      FacilityModel facility = Facility;
      if (facility != null)
      {
        string z = facility.GetEventHub().CurrencyFilter.DefaultCurrency;
        if (!string.IsNullOrWhiteSpace(z))
        {
          if (this.GetUnitType() == UnitType.Currency && defaultUnits == 0)
          {
            return UnitConverter.FromName(UnitType.Currency, z, false);
          }

          if (this.GetUnitType() == UnitType.CurrencyPerTimeUnit)
          {
            return UnitConverter.CombineUnits(UnitConverter.FromName(UnitType.Currency, z, false), UnitConverter.GetDenominator(defaultUnits));
          }
        }
      }

      return defaultUnits;
    }

    public override void NotifyObjectParentChanged(FacilityModel aa)
    {
      // Runs only once, on the first non-null facility while units are unresolved, so units set
      // explicitly are never overwritten by a later default.
      if (aa != null && !this.unitsResolved)
      {
        this.unitsResolved = true;
        this.integerValue = this.GetDefaultIntegerValue();
      }

      base.NotifyObjectParentChanged(aa);
    }

    protected virtual ValueAccessor<string> CreateValueAccessor() => new ValueAccessor<string>(this, new Func<string>(this.GetDisplayValue), new Action<string>(this.SetDisplayValue), null, new Func<PropertyReference[]>(GetCandidatePropertyReferences), new ValueAccessor<string>.ChildItemsGetter(this.BuildChildItems));

    protected virtual PropertyGridFeel Feel => PropertyGridFeel.editlist;

    private PropertyGridItem CreateGridItem(PropertyDefinitionSet aa) => new PropertyGridItem(GetDefinition().Name, GetDefinition().GetCategory(aa), DisplayValue, this.GetDefaultValue(aa), Feel, GetDefinition().GetDisplayName(aa), GetDefinition().GetDescription(aa, false), (IGridProperty)CreateValueAccessor());

    public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet aa) => this.CreateGridItem(aa);

    /// <summary>
    /// Adds a Units child item only when the unit type resolves to something other than
    /// Unspecified. Its choices are the filtered unit names of that type. The first of the two
    /// trailing conditions also requires the property to be editable and the definition to allow
    /// editing units, while the second only requires the property not to be a reference.
    /// </summary>
    protected void AddGridItems(GridItemList aa)
    {
      UnitType unitType = (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
      int defaultUnits = this.GetDefaultIntegerValue();
      if (unitType != UnitType.Unspecified)
      {
        PropertyGridItem gridItem = new PropertyGridItem(ResourceStrings.UnitsName(), (PropertyGridItem)null, UnitConverter.ToName(unitType, this.GetIntegerValue()), UnitConverter.ToName(unitType, defaultUnits), PropertyGridFeel.list, ResourceStrings.UnitsDescription(), (IGridProperty)new GridPropertyBase<string>(() => UnitConverter.ToName(unitType, this.GetIntegerValue()), delegate(string value)
        {
          this.SetIntegerValue(UnitConverter.FromName(unitType, value, false));
        }, (PropertyValidator<string>)null, () => UnitConverter.GetNames(unitType, (IUnitFilterHolder)this.Facility?.GetEventHub(), UnitConverter.NameFilter.Filtered), (Func<string>)null, () => !this.IsAReference() && this.IsEditable() && this.GetDefinition().AreUnitsEditable(this.GetRow().DefinitionSet), () => !this.IsAReference(), (Func<IObjectCollection>)null, (Func<Color>)null));
        aa.Add(gridItem);
      }
    }

    internal override object NotifySiblingPropertySetToNewValueByUser(PropertyInstance aa, object ab)
    {
      NumericPropertyDefinition ac = GetDefinition() as NumericPropertyDefinition;
      // Applies only when this property's unit type is taken from another property and that exact
      // sibling definition (compared by reference) was changed. Units are then re-resolved: the
      // initial value if the row has one, otherwise the default.
      if (ac.GetUnitType() == NumericPropertyDefinition.NumericPropertyUnitType.PropertyReferenced && (object)aa.GetDefinition() == (object)ac.GetUnitTypeProperty())
      {
        int? ad = GetInitialUnits();
        this.SetIntegerValue(ad.HasValue ? ad.GetValueOrDefault() : this.GetDefaultIntegerValue());
      }

      return base.NotifySiblingPropertySetToNewValueByUser(aa, ab);
    }

    /// <summary>
    /// Boolean properties use the base candidate list unfiltered. Other properties are limited to
    /// numeric definitions whose data type can widen to theirs.
    /// </summary>
    public override PropertyReference[] GetCandidatePropertyReferences()
    {
      if (this.GetDataType() == NumericDataType.Boolean)
        return base.GetCandidatePropertyReferences();

      return this.FindCandidateReferences(typeof (NumericPropertyDefinition), new Predicate<PropertyDefinition>(this.IsCompatibleDefinition));
    }

    private bool IsCompatibleDataType(NumericDataType aa)
    {
      // Real accepts Real, Integer and Boolean sources, and Integer accepts Integer and Boolean.
      // Any other type, such as Boolean, accepts only its own type.
      switch (this.GetDataType())
      {
        default: return aa == this.GetDataType();
        case NumericDataType.Real:
        return aa == NumericDataType.Real || aa == NumericDataType.Integer || aa == NumericDataType.Boolean;
        case NumericDataType.Integer:
        return aa == NumericDataType.Integer || aa == NumericDataType.Boolean;
      }
    }

    /// <summary>
    /// A null result means success, and a string result is a message. RealValue is reset to zero
    /// first, so a failed compile never leaves an old value behind.
    /// </summary>
    public override string CompileValue()
    {
      this.Invalidate();
      this.RealValue = 0.0;
      NumericPropertyDefinition aa = (NumericPropertyDefinition)GetDefinition();
      string z = this.NormalizeExpression(Expression);
      if (this.IsEmptyValue(null))
      {
        if (GetDefinition().RequiredValue)
          return ResourceStrings.RequiredValueMissing();
        this.RealValue = 0.0;
        return null;
      }

      // Matched ignoring case, so infinity and INFINITY both give positive infinity.
      if (NameComparer.EqualsIgnoreCase(z, "INFINITY"))
      {
        this.RealValue = double.PositiveInfinity;
        return null;
      }

      if (z == "0" || z == "0.0")
      {
        this.RealValue = 0.0;
        return null;
      }

      double ac = 0.0;
      // The invariant culture means 1.5 and 1e3 parse here whatever the user's locale. Text that
      // does not parse falls through to expression compilation below.
      if (double.TryParse(z, NumberStyles.Float, CultureInfo.InvariantCulture, out ac))
      {
        this.RealValue = ac;
        if (aa.GetDataType() == NumericDataType.Integer)
        {
          // For integer properties a fractional literal is truncated and kept, with a warning
          // returned: 2.5 stores 2. 3.0 equals its cast and passes silently.
          int ad = (int)this.RealValue;
          if (this.RealValue != ad)
          {
            this.RealValue = ad;
            return ResourceStrings.ValueTruncatedToInteger();
          }
        }

        return null;
      }

      // Only non-literal text reaches here. A failed compile returns the invalid-value message
      // with RealValue still zero.
      if (!this.TryCompileExpression<NumericPropertyDefinition>(z, PropertyInstance.PropertyFlags.Default))
        return ResourceStrings.InvalidNumericValue();

      return null;
    }

    public override string TooltipText
    {
      get
      {
        UnitType aa = (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
        if (aa == UnitType.Unspecified || IsAReference())
          return base.TooltipText;

        // Adds the unit name after the value in bold markup. Unspecified unit types and references
        // fall back to the base tooltip.
        return string.Format("{0}: <b>{1} {2}</b>", DisplayName, DisplayValue, UnitConverter.ToName(aa, this.GetIntegerValue()));
      }
    }

    public override IUnitBase Unit
    {
      get
      {
        // The unit wrapper is created on first use and again whenever the unit type changes, and is
        // cached otherwise; it reads and writes the unit code through this instance rather than copying it.
        UnitType aa = (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
        if (this.unit == null || this.unitTypeOfUnit != aa)
        {
          this.unitTypeOfUnit = aa;
          this.unit = UnitFactory<NumericProperty>.Create(aa, this, (NumericProperty property) => property.GetIntegerValue(), delegate(NumericProperty property, int value)
          {
            property.SetIntegerValue(value);
          });
        }

        return this.unit;
      }
    }

    /// <summary>
    /// Only real values with a resolved unit type are converted to base units. Integer and Boolean
    /// values, and unitless reals, are returned as they are. The conversion set comes from the run
    /// space's context when one is given, otherwise from the facility's runtime, and it stays null
    /// when neither is available.
    /// </summary>
    private double GetConvertedValue(ObjectRunSpace aa)
    {
      NumericPropertyDefinition ab = (NumericPropertyDefinition)GetDefinition();
      if (ab.GetDataType() == NumericDataType.Real)
      {
        UnitType ac = ab.ResolveUnitType(GetRow());
        if (ac != UnitType.Unspecified)
        {
          UnitConversionsSet ad = null;
          if (aa != null)
          {
            ad = ((ElementRunSpace)aa).GetRunSpaceContext().GetUnitConversions();
          }
          else
          {
            FacilityModel ae = Facility;
            if (ae != null && ae.Runtime != null)
            {
              ad = ae.Runtime.UnitConversions;
            }
          }

          return UnitConverter.ConvertToBase(ac, this.GetIntegerValue(), (IUnitFilterSource)ad, this.RealValue);
        }
      }

      return this.RealValue;
    }

    protected override ExpressionValue GetValueCore(IRunSpaceContext aa, ObjectRunSpace ab, ElementRunSpace ac, ElementRunSpace ad, bool ae)
    {
      return (ExpressionValue)this.GetConvertedValue(ab);
    }

    protected override bool HasDynamicReferencesCore => false;

    public override double GetDoubleValue(IExecutionContext aa)
    {
      IRunSpaceContext ab = null;
      ObjectRunSpace ac = null;
      ElementRunSpace ad = null;
      int ae = -1;
      // Contexts of any other type evaluate with no model, parent or foreign object and a scope
      // level of -1. The cross-thread check runs before any context state is read.
      if (aa is ExecutionContextBase)
      {
        ExecutionContextBase context = (ExecutionContextBase)aa;
        context.ThrowIfCrossThread();
        ab = context.GetModelObject();
        ac = context.GetParentObject();
        ad = context.GetForeignObject();
        ae = context.GetScopeLevel();
      }

      return (double)this.EvaluateValue(ab, ac, (ElementRunSpace)null, ad, false, ae);
    }

    private bool ShouldWriteUnits()
    {
      // Currency units are always written, even when equal to the default, because that default
      // can come from the facility's current default currency.
      return this.GetIntegerValue() != this.GetDefaultIntegerValue() || this.GetUnitType() == UnitType.Currency || this.GetUnitType() == UnitType.CurrencyPerTimeUnit;
    }

    public override bool ShouldWriteOutToXMLUnder(PropertyDefinitionSet aa, global::Parsing.XmlWriteContext ab)
    {
      // For temporary writes, currency properties are skipped when the base would skip them, which
      // overrides the always-write rule of ShouldWriteUnits.
      if (ab.IsTemporary() && (this.GetUnitType() == UnitType.Currency || this.GetUnitType() == UnitType.CurrencyPerTimeUnit) && !base.ShouldWriteOutToXMLUnder(aa, ab))
        return false;

      if (this.ShouldWriteUnits())
        return true;

      return base.ShouldWriteOutToXMLUnder(aa, ab);
    }

    protected override void WriteAttributesToXML(XmlWriter aa)
    {
      base.WriteAttributesToXML(aa);
      UnitType t = (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
      if (this.ShouldWriteUnits())
        global::Parsing.XmlHelper.WriteAttribute(aa, "Units", UnitConverter.ToName(t, this.GetIntegerValue()));
    }

    /// <summary>
    /// Tries each unit type in unitSearchOrder and reports the first code that is not -1, so a name
    /// recognized under several types resolves to the earliest one. If nothing matches, the
    /// callback is never called and the units stay as they were.
    /// </summary>
    private void FindUnits(string aa, Action<int> ab)
    {
      UnitType[] ad = NumericProperty.unitSearchOrder;
      UnitType ae;
      for (int i = 0; i < ad.Length; i++)
      {
        ae = ad[i];
        int af = UnitConverter.FromName(ae, aa, true);
        if (af != -1)
        {
          ab(af);
          return;
        }
      }
    }

    protected override void ReadAttributesFromXML(XmlReader aa)
    {
      base.ReadAttributesFromXML(aa);
      UnitType t = (GetDefinition() as NumericPropertyDefinition).ResolveUnitType(GetRow());
      // A Units attribute marks the units as resolved even when no unit type recognizes the name.
      // A FromName result of -1 is then replaced with the default by the check below.
      string ab = aa.GetAttribute("Units");
      if (ab != null)
      {
        if (t == UnitType.Unspecified)
        {
          this.FindUnits(ab, new Action<int>(this.OnUnitsRead));
        }
        else
        {
          this.SetIntegerValue(UnitConverter.FromName(t, ab, false));
        }

        this.unitsResolved = true;
      }

      if (this.GetIntegerValue() == -1)
      {
        this.SetIntegerValue(this.GetDefaultIntegerValue());
      }
    }

    internal override void CopyFrom(PropertyInstance aa)
    {
      base.CopyFrom(aa);
      NumericProperty other = aa as NumericProperty;
      if (other != null)
      {
        this.SetIntegerValue(other.GetIntegerValue());
      }
    }

    public override void LoadInitialPropertyValue(PendingOperation aa, string ab, PropertyInstance.InitialValueSource ac)
    {
      base.LoadInitialPropertyValue(aa, ab, ac);
      // Units are exported under the key Name.Units only when they differ from the default, unless
      // everything is being exported.
      if (this.GetIntegerValue() != this.GetDefaultIntegerValue() || ac == PropertyInstance.InitialValueSource.ExportAll)
      {
        PropertyInstance.AddInitialValue(aa, ab, $"{Name}.Units", UnitConverter.ToName(this.GetUnitType(), this.GetIntegerValue()));
      }
    }

    public override void GetDefaultInitialPropertyValue(PendingOperation aa, string ab)
    {
      base.GetDefaultInitialPropertyValue(aa, ab);
      if (this.GetUnitType() != UnitType.Unspecified)
      {
        PropertyInstance.AddInitialValue(aa, ab, $"{Name}.Units", UnitConverter.ToName(this.GetUnitType(), this.GetDefaultIntegerValue()));
      }
    }

    public override void ApplyInitialPropertyValue(NameValueProperty aa, string ab, TableRow.ApplyMode ac)
    {
      // Strips the prefix plus one separator character. With prefix Row and property name
      // Row.Speed.Units, Substring(4) gives Speed.Units. With a null prefix, Substring(0) keeps
      // the whole name.
      string propertyName = aa.GetPropertyName().Substring((ab?.Length ?? -1) + 1);
      if (NameComparer.AreSameName(propertyName, Name))
      {
        base.ApplyInitialPropertyValue(aa, ab, ac);
        return;
      }

      // With Name Speed (length 5), Substring(6) of Speed.Units is Units, so this branch handles
      // the unit entry. A Reset restores the default units, while other modes parse the value.
      if (propertyName.Length > Name.Length && propertyName.Substring(Name.Length + 1) == "Units")
      {
        if (ac == TableRow.ApplyMode.Reset)
        {
          this.SetIntegerValue(this.GetDefaultIntegerValue());
        }
        else if (this.GetUnitType() == UnitType.Unspecified)
        {
          this.FindUnits(aa.PropertyValue, new Action<int>(this.OnUnitsApplied));
        }
        else
        {
          this.SetIntegerValue(UnitConverter.FromName(this.GetUnitType(), aa.PropertyValue, false));
        }

        this.unitsResolved = true;
      }
    }

    /// <summary>
    /// The order decides which type wins in FindUnits when a unit name is recognized under more
    /// than one type.
    /// </summary>
    private static readonly UnitType[] unitSearchOrder = new UnitType[] { UnitType.Length, UnitType.Time, UnitType.TravelRate, UnitType.TravelAcceleration, UnitType.Volume, UnitType.VolumeFlowRate, UnitType.Weight, UnitType.WeightFlowRate, UnitType.Currency, UnitType.CurrencyPerTimeUnit };

    private string GetDisplayValue()
    {
      return DisplayValue;
    }

    private void SetDisplayValue(string aa)
    {
      DisplayValue = aa;
    }

    private GridItemList BuildChildItems(GridItemList aa, PropertyGridContext ab)
    {
      this.AddGridItems(aa);
      return aa;
    }

    private bool IsCompatibleDefinition(PropertyDefinition aa)
    {
      return this.IsCompatibleDataType((aa as NumericPropertyDefinition).GetDataType());
    }

    private void OnUnitsRead(int aa)
    {
      this.SetIntegerValue(aa);
    }

    private void OnUnitsApplied(int aa)
    {
      this.SetIntegerValue(aa);
    }

    /// <summary>
    /// Grid accessor that adds a child item list to the reference-aware property item. Without a
    /// child getter it reports no children by returning null.
    /// </summary>
    protected class ValueAccessor<T0> : ReferencePropertyItem<T0>, IGridItemListProvider
    {
      private NumericProperty.ValueAccessor<T0>.ChildItemsGetter getChildren;

      public ValueAccessor(PropertyInstance aa, Func<T0> getter, Action<T0> ab, Func<string[]> displayedValuesNeeded, Func<PropertyReference[]> ac, ChildItemsGetter getChildrenFunc)
      : base (aa, getter, ab, displayedValuesNeeded, ac)

      {
        this.getChildren = getChildrenFunc;
      }

      public GridItemList GetGridPropertyItemList(GridItemList aa, PropertyGridContext ab)
      {
        if (this.getChildren != null)
          return this.getChildren(aa, ab);

        return null;
      }

      public delegate GridItemList ChildItemsGetter(GridItemList p0, PropertyGridContext p1);
    }
  }
}
