/*
 * A numeric property definition that serves both real and integer columns. The chosen data type
 * decides the default text, the native type, the converter, the XML element name and which grid
 * items appear. For real values it also carries a display format, a unit type and a default unit
 * subtype. That unit type is either a fixed kind or a reference to another property, found by name
 * through duy and looked up again on Refresh and on parent property changes. The subtype is
 * resolved by walking an owner's scope chain up to the global value stored here. XML attributes,
 * grid items and the LoadDefaultValueFrom/RestoreDefaultValue pair all read and write this same
 * unit state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AddInContexts;
using App.Bindings;
using App.Expressions2;
using App.Facility;
using App.Memory;
using App.Model;
using App.Storage;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using TransformScopes;
using ValueProviders;
using App.ResourceLocations;
using UnitConverter = Csv.UnitConverter;

namespace App.Properties
{
    /// <summary>
    /// One class covers both numeric kinds. numericDataType is the switch that every type-dependent
    /// member reads.
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionFactory(typeof(NumericPropertyProvider))]
    internal class NumericPropertyDefinition : PropertyDefinition, GalteZa.IRealPropertyDefinition, GalteZa.IUnitizedPropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IRealTableColumn, GalteZa.IIntegerTableColumn
    {
        /// <summary>
        /// InfinityInList starts true, so a new definition offers "Infinity" both in its grid list
        /// and in ValueProvider. duQ gets "0.0" for Real or "0" for Integer, and duY gets the
        /// matching DataFormat. Any other data type leaves both fields as they were.
        /// </summary>
        public NumericPropertyDefinition(string name, Dorvetec.DorvetecEnums.NumericDataType dataType) : base(name)
        {
            numericDataType = dataType;
            InfinityInList = true;
            switch (GetDataType())
            {
                case Dorvetec.DorvetecEnums.NumericDataType.Real:
                    duQ = "0.0";
                    duY = Dorvetec.DataFormat.Real;
                    break;
                case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                    duQ = "0";
                    duY = Dorvetec.DataFormat.Integer;
                    break;
            }
        }
        /// <summary>
        /// Chains to the two-argument constructor first, so duY and InfinityInList are set before
        /// duQ is replaced. For example, (name, Real, "1.5") ends with duQ "1.5" instead of "0.0".
        /// </summary>
        public NumericPropertyDefinition(string name, Dorvetec.DorvetecEnums.NumericDataType dataType, string defaultString) : this(name, dataType)
        {
            duQ = defaultString;
        }
        public override PropertyInstance CreateInstance(TableRow parentObjectInstance)
        {
            return new NumericProperty(this, parentObjectInstance);
        }
        /// <summary>
        /// One static converter per numeric kind, shared by every definition.
        /// NativeObjectTypeConverter picks between them by data type.
        /// </summary>
        private static readonly global::Resources.BlankAsZeroInt32Converter IntegerConverter = new global::Resources.BlankAsZeroInt32Converter();
        private static readonly BlankAsZeroDoubleConverter RealConverter = new BlankAsZeroDoubleConverter();

        /// <summary>
        /// A data type other than Real or Integer falls through to the third resource string.
        /// GetGridObjectDescription follows the same pattern.
        /// </summary>
        public override string GetGridObjectClassName()
        {
            switch (GetDataType())
            {
                case Dorvetec.DorvetecEnums.NumericDataType.Real:
                    return ResourceStrings.aDL();
                case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                    return ResourceStrings.RK();
                default:
                    return ResourceStrings.Ym();
            }
        }
        public override string GetGridObjectDescription()
        {
            switch (GetDataType())
            {
                case Dorvetec.DorvetecEnums.NumericDataType.Real:
                    return ResourceStrings.aDl();
                case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                    return ResourceStrings.Rk();
                default:
                    return ResourceStrings.YN();
            }
        }
        public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet requestingProject)
        {
            // When InfinityInList is set, the item is an editable list whose only offered choice
            // is "Infinity". Otherwise it is plain text with a null choice list.
            var gridFeel = InfinityInList ? Dorvetec.PropertyGridFeel.editlist : Dorvetec.PropertyGridFeel.edit;
            return new PropertyGridItem(Name, CategoryName, DefaultString, null, gridFeel, GetDisplayName(requestingProject), Description,
        new GridPropertyBase<string>(
                    () => DefaultString,
                    value => DefaultString = value,
                    () => InfinityInList ? new[] { "Infinity" } : null));
        }
        internal override IValueSource ValueProvider
        {
            get
            {
                // Builds a new provider on each read and passes the flag's current value. A
                // provider already handed out does not see a later SetInfinityInList.
                return new InfinityValueProvider(InfinityInList);
            }
        }
        public override bool CanBeReferencedAsSwitchProperty
        {
            get
            {
                return true;
            }
        }

        private Dorvetec.DorvetecEnums.NumericDataType numericDataType;
        private string displayFormat = string.Empty;
        /// <summary>
        /// Starts at Unspecified, the enum's zero value, until SetUnitType, the interface setter or
        /// XML loading changes it.
        /// </summary>
        private NumericPropertyUnitType unitType;
        /// <summary>
        /// unitTypeProperty is the resolved reference. unitTypePropertyName keeps the raw text even
        /// when nothing resolves, so the lookup can be retried later.
        /// </summary>
        private PropertyDefinition unitTypeProperty;
        private string unitTypePropertyName;
        /// <summary>
        /// The global subtype index, read within the current unit type. A value of 0 is not written
        /// to XML.
        /// </summary>
        private int defaultUnitSubType;
        /// <summary>
        /// Filled lazily by DefaultUnit and kept from then on.
        /// </summary>
        private GalteZa.IUnitBase defaultUnit;

        public Dorvetec.DorvetecEnums.NumericDataType GetDataType()
        {
            return numericDataType;
        }
        /// <summary>
        /// Unlike the constructor, this leaves duQ and duY untouched. Only the stored type changes,
        /// and "DataType" is passed to A.
        /// </summary>
        public void SetDataType(Dorvetec.DorvetecEnums.NumericDataType value)
        {
            numericDataType = value;
            A("DataType", null);
        }

        /// <summary>This definition's position in its set, at which a row holds its property.</summary>
        public int PropertyIndex => Index;

        /// <summary>The switch property's value, as text, under which this property applies.</summary>
        public string SwitchStringValue
        {
            get => SwitchValues;
            set => SwitchValues = value;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string DisplayFormat
        {
            get
            {
                return displayFormat;
            }
            set
            {
                // Equal text is ignored, so reassigning the same format sends no notice. The owner
                // chain is told only when both Owner and Owner.Owner are non-null.
                if (displayFormat != value)
                {
                    displayFormat = value;
                    A("DisplayFormat", null);
                    Owner?.Owner?.NotifyPropertyDefinitionDisplayFormatChanged(this);
                }
            }
        }

        #region Unitization

        /// <summary>
        /// Defines the legal Unit types which can be used in conjunction with Numeric Properties.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum NumericPropertyUnitType
        {
            /// <summary>
            /// GetUnitTypeEnum maps values 0 to 12 by name. PropertyReferenced (13) has no
            /// counterpart there and maps to Unspecified.
            /// </summary>
            Unspecified = 0,
            Time = 1,
            TravelRate = 2,
            TravelAcceleration = 3,
            Length = 4,
            Currency = 5,
            CurrencyPerTimeUnit = 6,
            Area = 7,
            AreaRate = 8,
            Volume = 9,
            VolumeFlowRate = 10,
            Weight = 11,
            WeightFlowRate = 12,
            PropertyReferenced = 13
        }
        public NumericPropertyUnitType GetUnitType()
        {
            return unitType;
        }
        /// <summary>
        /// Any type except PropertyReferenced first clears the stored name. unitType is assigned
        /// afterwards, so a property found during that lookup cannot leave PropertyReferenced in
        /// place. The subtype is then reset to 0 because the old index belongs to the previous unit
        /// type.
        /// </summary>
        public void SetUnitType(NumericPropertyUnitType value)
        {
            if (value != NumericPropertyUnitType.PropertyReferenced)
            {
                SetUnitTypePropertyName(null);
            }
            unitType = value;
            SetDefaultUnitSubType(0);
            A("UnitType", null);
        }

        public PropertyDefinition GetUnitTypeProperty()
        {
            return unitTypeProperty;
        }
        /// <summary>
        /// A non-null reference forces PropertyReferenced. A null reference leaves unitType alone.
        /// The "UnitTypeProperty" notice is sent only when the reference object actually changes.
        /// </summary>
        public void SetUnitTypeProperty(PropertyDefinition value)
        {
            var previous = unitTypeProperty;
            unitTypeProperty = value;
            if (value != null)
            {
                unitType = NumericPropertyUnitType.PropertyReferenced;
            }
            if (!ReferenceEquals(unitTypeProperty, previous))
            {
                A("UnitTypeProperty", null);
            }
        }

        /// <summary>
        /// The resolved property's current Name takes precedence. The stored text is the fallback,
        /// so an unresolved name still shows in the grid.
        /// </summary>
        public string GetUnitTypePropertyName()
        {
            if (this.GetUnitTypeProperty() != null)
            {
                return GetUnitTypeProperty().Name;
            }
            return unitTypePropertyName;
        }
        /// <summary>
        /// The text is kept before the lookup, so it survives a failed one. Without duy the
        /// reference becomes null. A found property goes through SetUnitTypeProperty, which
        /// switches unitType to PropertyReferenced.
        /// </summary>
        public void SetUnitTypePropertyName(string value)
        {
            unitTypePropertyName = value;
            PropertyDefinition objectListProperty = null;
            if (duy != null)
            {
                objectListProperty = duy.A(unitTypePropertyName, RuleOrigin.Cod);
            }
            SetUnitTypeProperty(objectListProperty);
        }
        /// <summary>
        /// True when a name is stored but nothing matches it. This drives the grid's "Invalid
        /// property" message and the retry in Refresh.
        /// </summary>
        private bool HasUnresolvedUnitTypeProperty()
        {
            return GetUnitTypeProperty() == null && !string.IsNullOrEmpty(unitTypePropertyName);
        }
        /// <summary>
        /// Collects, in duy's enumeration order, the names of three kinds of property:
        /// StateReferenceProperty; enum definitions whose Ca() is the UnitType enum; and element
        /// references whose element class carries HasUnitsAttribute directly, since
        /// GetCustomAttributes(false) skips inherited attributes. The using block disposes the
        /// enumerator.
        /// </summary>
        private string[] GetUnitTypePropertyCandidates()
        {
            var matches = new List<string>();
            using (var enumerator = duy.a())
            {
                while (enumerator.MoveNext())
                {
                    var p = enumerator.Current;
                    if (p is StateReferenceProperty)
                    {
                        matches.Add(p.Name);
                    }
                    else
                    {
                        var ip = p as EnumPropertyDefinition;
                        if (ip != null)
                        {
                            if (ip.Ca() == typeof(Dorvetec.DorvetecEnums.UnitType))
                            {
                                matches.Add(p.Name);
                            }
                        }
                        else
                        {
                            var strp = p as App.Elements.ElementReferenceProperty;
                            if (strp != null)
                            {
                                var nativeType = strp.GetElementClassType();
                                if (nativeType != null)
                                {
                                    var attrs = nativeType.GetCustomAttributes(false);
                                    foreach (var attr in attrs)
                                    {
                                        if (attr is Dorvetec.Containers.HasUnitsAttribute)
                                        {
                                            matches.Add(p.Name);
                                            // Stops after the first matching attribute, so each
                                            // property adds its name at most once.
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return matches.ToArray();
        }

        public Dorvetec.DorvetecEnums.UnitType ResolveUnitType(TableRow row)
        {
            // Only a referenced unit type reads the row. Otherwise, or when row.A returns false,
            // the result is GetUnitTypeEnum(), and for PropertyReferenced that is Unspecified.
            if (unitType == NumericPropertyUnitType.PropertyReferenced)
            {
                var value = GetUnitTypeEnum();
                if (row.A(this, unitTypeProperty, out value))
                {
                    return value;
                }
            }
            return GetUnitTypeEnum();
        }
        public Dorvetec.DorvetecEnums.UnitType GetUnitTypeEnum()
        {
            // A one-to-one map by name, for example Length to Length. PropertyReferenced and any
            // unlisted value reach the final Unspecified.
            switch (unitType)
            {
                case NumericPropertyUnitType.Unspecified:
                    return Dorvetec.DorvetecEnums.UnitType.Unspecified;
                case NumericPropertyUnitType.Time:
                    return Dorvetec.DorvetecEnums.UnitType.Time;
                case NumericPropertyUnitType.TravelRate:
                    return Dorvetec.DorvetecEnums.UnitType.TravelRate;
                case NumericPropertyUnitType.TravelAcceleration:
                    return Dorvetec.DorvetecEnums.UnitType.TravelAcceleration;
                case NumericPropertyUnitType.Length:
                    return Dorvetec.DorvetecEnums.UnitType.Length;
                case NumericPropertyUnitType.Currency:
                    return Dorvetec.DorvetecEnums.UnitType.Currency;
                case NumericPropertyUnitType.CurrencyPerTimeUnit:
                    return Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit;
                case NumericPropertyUnitType.Area:
                    return Dorvetec.DorvetecEnums.UnitType.Area;
                case NumericPropertyUnitType.AreaRate:
                    return Dorvetec.DorvetecEnums.UnitType.AreaRate;
                case NumericPropertyUnitType.Volume:
                    return Dorvetec.DorvetecEnums.UnitType.Volume;
                case NumericPropertyUnitType.VolumeFlowRate:
                    return Dorvetec.DorvetecEnums.UnitType.VolumeFlowRate;
                case NumericPropertyUnitType.Weight:
                    return Dorvetec.DorvetecEnums.UnitType.Weight;
                case NumericPropertyUnitType.WeightFlowRate:
                    return Dorvetec.DorvetecEnums.UnitType.WeightFlowRate;
            }
            return Dorvetec.DorvetecEnums.UnitType.Unspecified;
        }

        public int GetDefaultUnitSubType()
        {
            return defaultUnitSubType;
        }
        public void SetDefaultUnitSubType(int value)
        {
            // The notice is sent even when the value is unchanged. duy's Owner receives both old
            // and new indices, for example 2 then 3, with duy as the set.
            var previousValue = defaultUnitSubType;
            defaultUnitSubType = value;
            A("DefaultUnitSubType", null);
            if (duy != null)
            {
                duy.Owner?.NotifyNumericPropertyDefaultUnitSubTypeChanged(this, duy, previousValue, defaultUnitSubType);
            }
        }
        public void SetDefaultUnitSubTypeFor(int value, PropertyDefinitionSet owner)
        {
            // The owner's effective index is read before anything changes, so the notice can
            // report the old value.
            var ownerSpecificIndex = GetDefaultUnitSubTypeFor(owner);
            if (ReferenceEquals(owner, duy))
            {
                // Change applies to owner
                SetDefaultUnitSubType(value);
                // Passing null removes the owner's own override, so GetDefaultUnitSubTypeFor for
                // this owner falls back to the global value just set.
                owner.dvF[dup].SetDefaultUnitSubType(null);
            }
            else
            {
                // A null owner has no override to set, so both steps are skipped.
                owner?.dvF[dup].SetDefaultUnitSubType(value);
                if (owner != null)
                {
                    // Register owner-specific version
                    owner.Owner?.NotifyNumericPropertyDefaultUnitSubTypeChanged(this, owner, ownerSpecificIndex, value);
                }
            }
        }

        /// <summary>
        /// Starts at the scope returned by base.A(dup, owner) and climbs through GetParent. The
        /// first non-null subtype wins. For example, a child scope holding null under a parent
        /// holding 2 gives 2. If no scope holds a value, the global defaultUnitSubType is returned.
        /// </summary>
        public int GetDefaultUnitSubTypeFor(PropertyDefinitionSet owner)
        {
            // Start checking at the lowest level
            for (var scope = base.A(dup, owner); scope != null; scope = scope.GetParent())
            {
                if (scope.GetDefaultUnitSubType() != null)
                {
                    return scope.GetDefaultUnitSubType().Value;
                }
            }
            // Didn't find existing value - return the default unit subtype value.
            return GetDefaultUnitSubType();
        }
        /// <summary>
        /// For example, ToUnitsPropertyName("Speed") gives "Speed.Units" and
        /// ToBasePropertyName("Speed.Units") gives "Speed". ToBasePropertyName("Speed") gives null
        /// because the suffix is absent.
        /// </summary>
        public static bool IsUnitsPropertyName(string name) { return name.EndsWith(UnitsPropertyAppendix); }
        public static string ToUnitsPropertyName(string name) { return name + UnitsPropertyAppendix; }
        public static string ToBasePropertyName(string name) { return IsUnitsPropertyName(name) ? name.Substring(0, name.Length - UnitsPropertyAppendix.Length) : null; }
        private const string UnitsPropertyAppendix = ".Units";
        #endregion
        #region Numeric-specific "List" fields
        /// <summary>
        /// Writing the field directly sends no notice. SetInfinityInList, and e, which forwards to
        /// it, both call A.
        /// </summary>
        public bool InfinityInList;
        public bool IsInfinityInList()
        {
            return InfinityInList;
        }
        public void SetInfinityInList(bool value)
        {
            InfinityInList = value;
            A("InfinityInList", null);
        }
        public void e(bool value) => SetInfinityInList(value);
        #endregion

        [System.Reflection.Obfuscation(Exclude = true)]
        public Dorvetec.DorvetecEnums.NumericFormat NumericDataFormat
        {
            // Integer reads as Integer format, and every other data type reads as Real. The setter
            // likewise maps any non-Integer format to Real, then sends a second notice after
            // SetDataType's own.
            get { return GetDataType() == Dorvetec.DorvetecEnums.NumericDataType.Integer ? Dorvetec.DorvetecEnums.NumericFormat.Integer : Dorvetec.DorvetecEnums.NumericFormat.Real; }
            set
            {
                if (value == Dorvetec.DorvetecEnums.NumericFormat.Integer)
                {
                    SetDataType(Dorvetec.DorvetecEnums.NumericDataType.Integer);
                }
                else
                {
                    SetDataType(Dorvetec.DorvetecEnums.NumericDataType.Real);
                }
                A("NumericDataFormat", null);
            }
        }
        /// <summary>
        /// Only Real definitions append units to their display name.
        /// </summary>
        public virtual bool FormatDisplayNameWithUnits { get { return NumericDataFormat == Dorvetec.DorvetecEnums.NumericFormat.Real; } }

        [System.Reflection.Obfuscation(Exclude = true)]
        public override string FormattedDisplayName
        {
            get
            {
                // For a Real definition with a unit type, the result becomes "<escaped name>
                // (<unit text>)". The name passes through CsvEscaping.A, and the unit text comes
                // from UnitConverter.A for duy's effective subtype. For Integer, or an Unspecified
                // unit type, the base name is returned unchanged.
                var result = base.FormattedDisplayName;
                if (FormatDisplayNameWithUnits && GetUnitType() != NumericPropertyUnitType.Unspecified)
                {
                    result = string.Format("{0} ({1})", CsvEscaping.A(result), UnitConverter.A(GetUnitTypeEnum(), this.GetDefaultUnitSubTypeFor(duy)));
                }
                return result;
            }
        }
        protected void BuildPropertyGridItems(GridItemList items, PropertyGridContext context)
        {
            var gp_DataProperties = items.AddCategory(ResourceStrings.df());
            // The Unit Type item's condition lambda is true only for Real, and its setter goes
            // through SetUnitType, so picking a type also resets the subtype to 0.
            items.Add(new PropertyGridItem(ResourceStrings.Ps(), gp_DataProperties, GetUnitType(), NumericPropertyUnitType.Unspecified, Dorvetec.PropertyGridFeel.none, ResourceStrings.PS(),
        new GridPropertyBase<NumericPropertyUnitType>(
                    () => GetUnitType(),
                    value => SetUnitType(value),
                    null,
                    null,
                    null,
                    () => NumericDataFormat == Dorvetec.DorvetecEnums.NumericFormat.Real,
                    null,
                    null,
                    null)));

            // unitGroup is taken from the context's group for duy.dvH. It is then replaced by duy
            // itself whenever duy.dvg is non-null, so that case wins over the context.
            PropertyDefinitionSet unitGroup = null;
            if (context != null)
            {
                unitGroup = context.GetPropertyGroupDefinition(duy.dvH);
            }

            // support properties and "subcomponent" properties
            if (duy.dvg != null)
            {
                unitGroup = duy;
            }

            // Units
            var unitsItem = new PropertyGridItem(ResourceStrings.Pr(), gp_DataProperties, UnitConverter.A(GetUnitTypeEnum(), this.GetDefaultUnitSubTypeFor(unitGroup)), UnitConverter.A(GetUnitTypeEnum(), 0), Dorvetec.PropertyGridFeel.list, ResourceStrings.PR(),
        new GridPropertyBase<string>(
                    () =>
                    {
                        // With no context, with a context that owns this definition, or when BT()
                        // is true, the grid shows and edits the global subtype. In every other
                        // case it works on unitGroup's override.
                        if (context == null || IsOwnedBy(context) || BT())
                        {
                            return UnitConverter.A(GetUnitTypeEnum(), GetDefaultUnitSubType());
                        }
                        return UnitConverter.A(GetUnitTypeEnum(), this.GetDefaultUnitSubTypeFor(unitGroup));
                    },
                    value =>
                    {
                        if (context == null || IsOwnedBy(context) || BT())
                        {
                            // Unit text becomes an index through UnitConverter.A, and Math.Max
                            // clamps any negative result to 0. For example, -1 is stored as 0.
                            SetDefaultUnitSubType(Math.Max(0, UnitConverter.A(GetUnitTypeEnum(), value, false)));
                            return;
                        }
                        SetDefaultUnitSubTypeFor(Math.Max(0, UnitConverter.A(GetUnitTypeEnum(), value, false)), unitGroup);
                    },
                    null,
                    () =>
                    {
                        // A unit filter comes from a FacilityModel found either as duy.dvG itself
                        // or, for a TableDefinition, as the parent of its engine's owner table. If
                        // neither is found, a null filter is passed to UnitConverter.A.
                        UnitFilter overrideMask = null;
                        var searchProvider = duy.dvG;
                        var facilityProvider = searchProvider as FacilityModel;
                        if (facilityProvider != null)
                        {
                            overrideMask = facilityProvider.GetEventHub();
                        }
                        else
                        {
                            var tableDefinition = searchProvider as TableDefinition;
                            if (tableDefinition != null)
                            {
                                facilityProvider = tableDefinition.Engine.GetOwnerTable().Parent;
                                if (facilityProvider != null)
                                {
                                    overrideMask = facilityProvider.GetEventHub();
                                }
                            }
                        }

                        return UnitConverter.A(GetUnitTypeEnum(), (IUnitFilterHolder)overrideMask, UnitConverter.lxo.eTw);
                    },
                    null,
                    () => NumericDataFormat == Dorvetec.DorvetecEnums.NumericFormat.Real && GetUnitType() != NumericPropertyUnitType.Unspecified && GetUnitType() != NumericPropertyUnitType.PropertyReferenced,
                    () => true,
                    null,
                    null));
            if (!BT())
            {
                unitsItem.SetDynamic(true);
            }
            items.Add(unitsItem);

            // Unit Type Property
            items.Add(new PropertyGridItem(ResourceStrings.aXS(), gp_DataProperties, GetUnitTypePropertyName(), string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.aXr(),
        new GridPropertyBase<string>(
                    () => GetUnitTypePropertyName(),
                    value => SetUnitTypePropertyName(value),
                    null,
                    () => GetUnitTypePropertyCandidates(),
                    () => HasUnresolvedUnitTypeProperty() ? "Invalid property" : null,
                    () => NumericDataFormat == Dorvetec.DorvetecEnums.NumericFormat.Real && GetUnitType() == NumericPropertyUnitType.PropertyReferenced,
                    null,
                    null,
                    null)));
        }
        public override GridItemList GetGridPropertyItemList(GridItemList results, PropertyGridContext requestingProject)
        {
            // The base items are added first. The data format item is always added, the display
            // format item only for Real when ba() holds, and the unit items only for Real. The
            // same list passed in is returned.
            base.a(results, requestingProject);

            var gp_DataProperties = results.AddCategory(ResourceStrings.df());
            results.Add(new PropertyGridItem(ResourceStrings.YM(), gp_DataProperties, NumericDataFormat, Dorvetec.DorvetecEnums.NumericFormat.Real, Dorvetec.PropertyGridFeel.none, ResourceStrings.Yl(),
        new GridPropertyBase<Dorvetec.DorvetecEnums.NumericFormat>(
                    () => NumericDataFormat,
                    value => NumericDataFormat = value,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null)));
            
            if (GetDataType() == Dorvetec.DorvetecEnums.NumericDataType.Real && this.ba())
            {
                results.Add(new PropertyGridItem(ResourceStrings.acP(), gp_DataProperties, DisplayFormat, string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.aco(),
        new GridPropertyBase<string>(
                            () => DisplayFormat,
                            value => DisplayFormat = value,
                            ValidateDisplayFormat,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null)));
            }

            // Add Unit-related items
            if (GetDataType() == Dorvetec.DorvetecEnums.NumericDataType.Real)
            {
                this.BuildPropertyGridItems(results, requestingProject);
            }

            return results;
        }

        private bool ValidateDisplayFormat(string value, ref string error)
        {
            // Blank text means no format and is accepted. Otherwise the text is trimmed and
            // upper-cased, so " n2 " checks as "N2".
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }
            var upper = value.Trim().ToUpperInvariant();
            if (upper == "N" || upper == "F")
            {
                return true;
            }
            // After a leading N or F, every remaining character must satisfy char.IsDigit. "F10"
            // passes, while "N2.5" fails on '.', and "X" fails and receives the error text.
            if (upper.StartsWith("N") || upper.StartsWith("F"))
            {
                if (upper.Length > 1)
                {
                    if (upper.Substring(1).All(char.IsDigit))
                    {
                        return true;
                    }
                }
            }
            error = "Invalid display format. Must be N or F, optionally followed by a number (e.g., N2, F3).";
            return false;
        }
        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> results, AutoCompleteOptions context, FacilityModel referenceProject)
        {
            //Pre-Processing
            if (!context.HasFlag(AutoCompleteOptions.Member10) && this.ba())
            {
                // Unless the Member10 flag is set or ba() is false, RandomRow and Sum are added
                // before the base call, so they come ahead of the base choices in results.
                var randomRowChoice = new AutoCompleteChoice(PropertyNames.RandomRowName, Dorvetec.AutoCompleteChoiceType.Function, 2, ResourceStrings.IN(), "RandomRow[( stream )]");
                randomRowChoice.A(true);
                results.Add(randomRowChoice);
                var sumChoice = new AutoCompleteChoice("Sum( startingRow , endingRow )", Dorvetec.AutoCompleteChoiceType.Function, 2, ResourceStrings.Io(), "Sum( startingRow , endingRow [, condition] )");
                sumChoice.A(true);
                results.Add(sumChoice);
            }

            // Call the base method 
            base.GetAutoCompleteChoices(results, context, referenceProject);

        }

        public override string XmlTypeName
        {
            get
            {
                // Only an exact NumericPropertyDefinition uses "RealProperty" or
                // "IntegerProperty". Subclasses, and other data types, use the base name.
                if (GetType() == typeof(NumericPropertyDefinition))
                {
                    switch (GetDataType())
                    {
                        case Dorvetec.DorvetecEnums.NumericDataType.Real:
                            return "RealProperty";
                        case Dorvetec.DorvetecEnums.NumericDataType.Integer:
                            return "IntegerProperty";
                    }
                }
                return base.XmlTypeName;
            }
        }
        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet owner)
        {
            base.WriteXmlAttributes(writer, context, owner);
            // A fixed unit type is written by enum name. For a referenced type, only a resolved
            // reference's name is written; an unresolved stored name produces no attribute.
            if (GetUnitType() != NumericPropertyUnitType.Unspecified && GetUnitType() != NumericPropertyDefinition.NumericPropertyUnitType.PropertyReferenced)
            {
                XmlHelper.a(writer, "UnitType", GetUnitType().ToString());
            }
            if (GetUnitTypeProperty() != null)
            {
                XmlHelper.a(writer, "UnitTypeProperty", GetUnitTypeProperty().Name);
            }
            // DefaultUnits holds unit text rather than the index, and is omitted at 0.
            // DisplayFormat is written only for Real with non-empty text.
            if (GetDefaultUnitSubType() != 0)
            {
                XmlHelper.a(writer, "DefaultUnits", UnitConverter.A(GetUnitTypeEnum(), GetDefaultUnitSubType()));
            }
            if (NumericDataFormat == Dorvetec.DorvetecEnums.NumericFormat.Real && !string.IsNullOrEmpty(DisplayFormat))
            {
                XmlHelper.B(writer, "DisplayFormat", DisplayFormat.ToString());
            }
        }
        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context, PropertyDefinitionSet owner)
        {
            base.ReadXmlAttributes(reader, context, owner);
            // UnitType is read first because SetUnitType resets the subtype to 0. DefaultUnits,
            // read later, therefore survives and is parsed against the unit type just loaded.
            XmlHelper.A<NumericPropertyUnitType>(reader, "UnitType", value => SetUnitType(value));
            var unitTypePropertyValue = reader.GetAttribute("UnitTypeProperty");
            if (!string.IsNullOrEmpty(unitTypePropertyValue))
            {
                // If the name does not resolve yet, it stays stored, and Refresh retries it
                // because HasUnresolvedUnitTypeProperty is then true.
                SetUnitTypePropertyName(unitTypePropertyValue);
            }
            var numericUnitSubtype = reader.GetAttribute("DefaultUnits");
            if (!string.IsNullOrEmpty(numericUnitSubtype))
            {
                SetDefaultUnitSubType(UnitConverter.A(GetUnitTypeEnum(), numericUnitSubtype, false));
            }
            var displayFormatValue = reader.GetAttribute("DisplayFormat");
            if (!string.IsNullOrEmpty(displayFormatValue))
            {
                // Assigned through the DisplayFormat property, so the change check and owner
                // notice apply.
                DisplayFormat = displayFormatValue;
            }
        }
        public override void Refresh(ReferenceKind refreshState)
        {
            // Runs the lookup again by the current name on an Indirect refresh, or while the name
            // is unresolved. This happens before base.Refresh.
            if (refreshState == ReferenceKind.Indirect || HasUnresolvedUnitTypeProperty())
            {
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }
            base.Refresh(refreshState);
        }
        public override void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind detail)
        {
            // When the referenced property itself changes with the default ChangeKind, it is
            // looked up again under its current Name.
            if (detail == default(ChangeKind) && property == unitTypeProperty)
            {
                SetUnitTypePropertyName(GetUnitTypePropertyName());
            }
            base.UpdateForParentObjectPropertyChange(property, detail);
        }
        public override bool IsSamePropertyType(PropertyDefinition propertyDefinition)
        {
            // Two exact NumericPropertyDefinitions count as the same type only when their duY
            // matches, so a Real and an Integer definition differ. Every other pairing defers to
            // the base class.
            if (GetType() == typeof(NumericPropertyDefinition) && propertyDefinition.GetType() == typeof(NumericPropertyDefinition))
            {
                var asNumeric = propertyDefinition as NumericPropertyDefinition;
                if (asNumeric != null)
                {
                    return duY == asNumeric.duY;
                }
            }
            return base.IsSamePropertyType(propertyDefinition);
        }
        public override Type NativeObjectType
        {
            get
            {
                switch (GetDataType())
                {
                    // Real maps to double and Integer to int. Any other data type uses the base
                    // type, just as the converter property below does.
                    case Dorvetec.DorvetecEnums.NumericDataType.Real: return typeof(double);
                    case Dorvetec.DorvetecEnums.NumericDataType.Integer: return typeof(int);
                }
                return base.NativeObjectType;
            }
        }
        public override System.ComponentModel.TypeConverter NativeObjectTypeConverter
        {
            get
            {
                return GetDataType() == Dorvetec.DorvetecEnums.NumericDataType.Integer
                    ? IntegerConverter
                    : GetDataType() == Dorvetec.DorvetecEnums.NumericDataType.Real
                    ? RealConverter
                    : base.NativeObjectTypeConverter;
            }
        }
        public override void CopyFrom(PropertyDefinition source)
        {
            if (source is NumericPropertyDefinition)
            {
                var cmp = source as NumericPropertyDefinition;
                // SetUnitType runs first because it resets the subtype to 0. Copying the subtype
                // afterwards keeps the source's value. The unit type property name and per-owner
                // overrides are not copied here.
                SetUnitType(cmp.GetUnitType());
                // Copy default (global) subtype
                SetDefaultUnitSubType(cmp.GetDefaultUnitSubType());
            }
            base.CopyFrom(source);
        }
        public override void CopyFrom(PropertyInstance source)
        {
            if (source is NumericProperty)
            {
                var cnum = (source as NumericProperty);
                // The numeric instance's Value text becomes this definition's default text before
                // the base copy runs.
                DefaultString = cnum.Value;
            }
            base.CopyFrom(source);
        }
        public override object LoadDefaultValueFrom(PropertyInstance defaultValue, PropertyDefinitionSet requester)
        {
            var baseValue = base.LoadDefaultValueFrom(defaultValue, requester);

            var cnum = defaultValue as NumericProperty;
            // A value of another kind than NumericProperty, or one equal to its default, leaves
            // every subtype untouched. The tuple returned uses -1 and a null requester so that
            // RestoreDefaultValue skips the subtype step and only restores the base data.
            if (cnum == null || cnum.GetIntegerValue() == cnum.GetDefaultIntegerValue())
            {
                return Tuple.Create<int, int, PropertyDefinitionSet, object>(-1, -1, null, baseValue);
            }
            // The instance's integer value is used as the requester's subtype index. For example,
            // an effective index of 1 and an instance value of 3 set 3 and return (1, 3,
            // requester, base data).
            var existingSubtype = GetDefaultUnitSubTypeFor(requester);
            SetDefaultUnitSubTypeFor(cnum.GetIntegerValue(), requester);
            return Tuple.Create(existingSubtype, cnum.GetIntegerValue(), requester, baseValue);
        }
        public override object RestoreDefaultValue(object restoreData)
        {
            // Continuing that example, (1, 3, requester, data) restores index 1 and returns (3, 1,
            // requester, data). Passing that result back in reapplies 3. Anything that is not this
            // tuple gives null.
            if (restoreData is Tuple<int, int, PropertyDefinitionSet, object>)
            {
                var typedData = restoreData as Tuple<int, int, PropertyDefinitionSet, object>;
                var originalSubtype = typedData.Item1;
                var newSubtype = typedData.Item2;
                var requester = typedData.Item3;
                var baseData = typedData.Item4;

                if (requester != null && originalSubtype != -1)
                {
                    SetDefaultUnitSubTypeFor(originalSubtype, requester);
                }
                baseData = base.RestoreDefaultValue(baseData);

                return Tuple.Create(newSubtype, originalSubtype, requester, baseData);
            }
            return null;
        }
        public GalteZa.IUnitBase DefaultUnit
        {
            get
            {
                // The unit type is read once, on first access, and the object is kept afterwards.
                // It reads and writes the global subtype, not any owner's override.
                if (defaultUnit == null)
                {
                    var unitTypeEnum = this.GetUnitTypeEnum();
                    this.defaultUnit = UnitFactory<NumericPropertyDefinition>.Create(
                    unitTypeEnum, 
                    this,
                    scope => scope.GetDefaultUnitSubType(),
                    (scope, value) => scope.SetDefaultUnitSubType(value));
                }
                return defaultUnit;
            }
        }
        public GalteZa.IUnitBase GetDefaultUnit(GalteZa.IPropertyDefinitions properties)
        {
            // Builds a new unit object on each call, bound to the given owner's scoped subtype.
            // Properties that are not a PropertyDefinitionSet yield a null owner.
            var unitTypeEnum = this.GetUnitTypeEnum();
            var owner = properties as PropertyDefinitionSet;
            return UnitFactory<NumericPropertyDefinition>.Create(
            unitTypeEnum, 
            this,
            scope => scope.GetDefaultUnitSubTypeFor(owner),
            (scope, value) => scope.SetDefaultUnitSubTypeFor(value, owner));
        }

        //Start of IUnitizedPropertyDefinition
        GalteZa.DorvetecUnitType GalteZa.IUnitizedPropertyDefinition.UnitType
        {
            get
            {
                return UnitConversionsSet.ToDorvetecUnitType(GetUnitType());
            }
            set
            {
                // The referenced name is captured before SetUnitType, because any type other than
                // PropertyReferenced clears it. For Unspecified the captured text is assigned
                // back, and that setter sets PropertyReferenced. For example, a reference "Mode"
                // set to Unspecified ends as PropertyReferenced with "Mode".
                var curPropVal = ((GalteZa.IUnitizedPropertyDefinition)this).UnitTypeProperty;
                SetUnitType(UnitConversionsSet.ToNumericUnitType(value));
                if (value == GalteZa.DorvetecUnitType.Unspecified)
                {
                    ((GalteZa.IUnitizedPropertyDefinition)this).UnitTypeProperty = curPropVal;
                }
            }
        }
        string GalteZa.IUnitizedPropertyDefinition.UnitTypeProperty
        {
            get
            {
                // Null unless the type is PropertyReferenced. In that case a blank or missing name
                // reads as an empty string, and any other name is returned as is.
                return this.GetUnitType() == NumericPropertyUnitType.PropertyReferenced ? (string.IsNullOrWhiteSpace(this.GetUnitTypePropertyName()) ? string.Empty : this.GetUnitTypePropertyName()) : null;
            }
            set
            {
                // Switching to PropertyReferenced first clears the stored name and resets the
                // subtype to 0. The new name is then stored and looked up.
                this.SetUnitType(NumericPropertyUnitType.PropertyReferenced);
                this.SetUnitTypePropertyName(value);
            }
        }

        GalteZa.DorvetecUnitType GalteZa.IUnitizedTableColumn.UnitType
        {
            // Both table-column members forward to the property-definition interface, so the two
            // interfaces share one implementation.
            get => ((GalteZa.IUnitizedPropertyDefinition)this).UnitType;
            set => ((GalteZa.IUnitizedPropertyDefinition)this).UnitType = value;
        }

        string GalteZa.IUnitizedTableColumn.UnitTypeProperty
        {
            get => ((GalteZa.IUnitizedPropertyDefinition)this).UnitTypeProperty;
            set => ((GalteZa.IUnitizedPropertyDefinition)this).UnitTypeProperty = value;
        }

        //End of IUnitizedPropertyDefinition
    }
}
