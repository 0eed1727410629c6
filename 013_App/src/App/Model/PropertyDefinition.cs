namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using AddInContexts;
    using Csv;
    using Dorvetec.DorvetecEnums;
    using Parsing;

    /// <summary>
    /// One property that the objects of a definition carry: its name, the text shown in the
    /// property grid (display name, category, description), its default value and whether a value
    /// is required. Each row of the definition set gets one instance of it, made by CreateInstance.
    /// </summary>
    internal partial class PropertyDefinition : INotifyPropertyChanged, GalteZa.IPropertyDefinition
    {
        /// <summary>
        /// Carries an object's value over when its property is replaced by another definition: it
        /// is given the old value and the new one that stands in its place.
        /// </summary>
        public delegate void ReplacedValueHandler(PropertyInstance replacedValue, PropertyInstance replacement);

        private string name;
        private string displayName;
        private string categoryName;
        private string description;
        private string defaultString = string.Empty;
        private PropertyDefinition parentProperty;
        private string parentPropertyName;
        private PropertyDefinition switchProperty;
        private string switchPropertyName;
        private readonly Dictionary<PropertyDefinitionSet, bool> localVisible = new Dictionary<PropertyDefinitionSet, bool>();
        private readonly Dictionary<PropertyDefinitionSet, string> localDescription = new Dictionary<PropertyDefinitionSet, string>();
        private readonly Dictionary<PropertyDefinitionSet, string> localDefaultString = new Dictionary<PropertyDefinitionSet, string>();

        public PropertyDefinition(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>The property's name; renaming it keeps the set's names unique.</summary>
        public virtual string Name
        {
            get => name;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (string.Equals(value, name, StringComparison.Ordinal))
                    return;
                string oldName = name;
                Owner?.Rename(this, name, value);
                name = value;
                Owner?.Owner?.NotifyPropertyDefinitionRenamed(this, oldName);
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>The name shown in the property grid; the property's name when none is set.</summary>
        public string DisplayName
        {
            get => string.IsNullOrEmpty(displayName) ? name : displayName;
            set
            {
                displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>Raised after the name or the display name changed (the property's name is given).</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Tells listeners that the named setting of the definition changed (as the kinds of property raise it; the set is not used).</summary>
        public void A(string propertyName, PropertyDefinitionSet definitions) => OnPropertyChanged(propertyName);

        /// <summary>Tells listeners that settings of the definition changed without naming one (its default values, its units): all are read again.</summary>
        public void onChange() => OnPropertyChanged(string.Empty);

        public string CategoryName
        {
            get => categoryName ?? string.Empty;
            set => categoryName = value;
        }

        public string Description
        {
            get => description ?? string.Empty;
            set => description = value;
        }

        /// <summary>The value a new instance starts with; a value equal to it is not saved.</summary>
        public string DefaultString
        {
            get => defaultString;
            set => defaultString = value ?? string.Empty;
        }

        /// <summary>The default text, as the kinds of property set it.</summary>
        public string duQ
        {
            get => DefaultString;
            set => DefaultString = value;
        }

        /// <summary>The kind of data the property's values are (a kind of property sets its own; text for the base).</summary>
        public global::Dorvetec.DataFormat duY { get; set; } = global::Dorvetec.DataFormat.String;

        public global::Dorvetec.DataFormat DataFormat
        {
            get => duY;
            set => duY = value;
        }

        /// <summary>The default as a value (its text); an add-in's values start at it, converted to GetValueType().</summary>
        public string DefaultValue => DefaultString;

        /// <summary>The type of the value a property of this kind holds.</summary>
        public Type GetValueType()
        {
            return NativeObjectType;
        }

        /// <summary>When set, the property's values are kept and saved encrypted (an add-in's secret setting).</summary>
        public bool ValueShouldBeEncrypted { get; set; }

        /// <summary>The property's position in its set (the column of its values in each row); -1 when it is in none.</summary>
        public int dup => Owner == null ? -1 : Owner.IndexOf(this);

        /// <summary>The property's position in its set, as the rows' columns, the tables' editors and the column moves name it (dup).</summary>
        public int Index => dup;

        public int ColumnIndex => dup;

        public int RowIndex => dup;

        /// <summary>The text a list of choices for this property shows first for "no value" (null: none is shown).</summary>
        public string NullString { get; set; }

        /// <summary>When set, an empty value does not compile; set unless a definition clears it.</summary>
        public bool RequiredValue { get; set; } = true;

        /// <summary>Whether a value is required (RequiredValue, as add-ins name it).</summary>
        public bool Required
        {
            get => RequiredValue;
            set => RequiredValue = value;
        }

        /// <summary>The default in the context of the given definitions; one default serves every context here.</summary>
        public string GetDefaultString(GalteZa.IPropertyDefinitions context)
        {
            return DefaultString;
        }

        /// <summary>The default among the given definitions: the one that set gave it (SetLocalDefaultString), else DefaultString.</summary>
        public string GetDefaultString(PropertyDefinitionSet definitions)
        {
            return definitions != null && localDefaultString.TryGetValue(definitions, out string local) ? local : DefaultString;
        }

        public void SetDefaultString(GalteZa.IPropertyDefinitions context, string defaultString)
        {
            DefaultString = defaultString;
        }

        /// <summary>The property this one is shown under in the property grid; null for a top-level property.</summary>
        public PropertyDefinition ParentProperty
        {
            get => parentProperty;
            set
            {
                parentProperty = value;
                parentPropertyName = value?.Name;
            }
        }

        /// <summary>The name of ParentProperty, found in the set; a name the set has no property of is still kept and given back.</summary>
        public string ParentPropertyName
        {
            get => parentProperty?.Name ?? parentPropertyName;
            set
            {
                parentPropertyName = value;
                parentProperty = value == null ? null : Owner?[value];
            }
        }

        /// <summary>Whether the property is shown in the property grid (CanDisplayInPropertyGrid, as add-ins name it).</summary>
        public bool Visible
        {
            get => CanDisplayInPropertyGrid;
            set => CanDisplayInPropertyGrid = value;
        }

        /// <summary>The property whose value decides whether this one applies, and the values (a list of texts) for which it does.</summary>
        public string SwitchPropertyName
        {
            get => switchProperty?.Name ?? switchPropertyName;
            set
            {
                switchPropertyName = value;
                switchProperty = value == null ? null : Owner?[value];
            }
        }

        public string SwitchValues { get; set; }

        public string SwitchConditions
        {
            get => SwitchValues;
            set => SwitchValues = value;
        }

        public string RuleWindowTokenList
        {
            get => SwitchValues;
            set => SwitchValues = value;
        }

        public string HXB
        {
            get => SwitchValues;
            set => SwitchValues = value;
        }

        /// <summary>The property whose value decides whether this one applies (the one SwitchPropertyName names).</summary>
        public PropertyDefinition SwitchProperty
        {
            get => switchProperty ?? (switchPropertyName == null ? null : Owner?[switchPropertyName]);
            set
            {
                switchProperty = value;
                switchPropertyName = value?.Name;
            }
        }

        public PropertyDefinition ControllingProperty
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public PropertyDefinition HXa
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public PropertyDefinition SwitchNumericProperty
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        /// <summary>The switch property, as the step definitions name it (SetPropertyValue is its value).</summary>
        public PropertyDefinition PropertyDefinitionLinkToSetProperty
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public double SetPropertyValue
        {
            get => SwitchNumericValue;
            set => SwitchNumericValue = value;
        }

        /// <summary>
        /// The property whose value decides whether a value is required for this one: required when
        /// its number meets SwitchNumericCondition against the condition value, or when its value is
        /// one of the texts in RequiredValueSwitchNumericConditionText.
        /// </summary>
        public PropertyDefinition RequiredValueSwitchNumericProperty { get; set; }

        public string RequiredValueSwitchNumericConditionText { get; set; }

        public double RequiredValueSwitchNumericConditionValue { get; private set; }

        public void SetRequiredValueSwitchNumericConditionValue(double value)
        {
            RequiredValueSwitchNumericConditionValue = value;
        }

        public PropertyDefinition RequiredPropertyInfo
        {
            get => RequiredValueSwitchNumericProperty;
            set => RequiredValueSwitchNumericProperty = value;
        }

        /// <summary>The number of the RequiredPropertyInfo property at which this one is required (its condition value), as step initializers set it.</summary>
        public double Priority { get => RequiredValueSwitchNumericConditionValue; set => SetRequiredValueSwitchNumericConditionValue(value); }

        public string RequiredValues
        {
            get => RequiredValueSwitchNumericConditionText;
            set => RequiredValueSwitchNumericConditionText = value;
        }

        /// <summary>How the switch property's number is compared with SwitchNumericValue for this property to apply.</summary>
        public SwitchNumericConditions SwitchNumericCondition { get; set; }

        public double SwitchNumericValue { get; set; }

        public void SetSwitchNumericValue(double value)
        {
            SwitchNumericValue = value;
        }

        public void SetSwitchValue(double value) => SetSwitchNumericValue(value);

        public void SetControllingValue(double value) => SetSwitchNumericValue(value);

        public void d(double value) => SetSwitchNumericValue(value);

        /// <summary>
        /// A yes/no setting the step and element definitions turn on for some of their properties
        /// (the operation resource and material switches, the bill of materials, the required
        /// materials, the shortest-path update event); nothing here reads it yet.
        /// </summary>
        public bool Flag { get; private set; }

        public void SetFlag(bool value) => Flag = value;

        public void d(bool value) => SetFlag(value);

        /// <summary>Set on the property the table's change-type command creates; nothing reads it yet.</summary>
        public bool CreatedByTypeChange { get; private set; }

        public void F(bool value) => CreatedByTypeChange = value;

        public void RequiredWhenPropertyHasValue(double value) => SetSwitchNumericValue(value);

        public void SetUIUpdateFrequency(double value) => SetSwitchNumericValue(value);

        public void SetPickWindowGroupList(int value) => SetSwitchNumericValue(value);

        /// <summary>The switch property, as the statistics' definitions name it.</summary>
        public PropertyDefinition DependsOn
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public void SetDependsOnValue(double value) => SetSwitchNumericValue(value);

        public PropertyDefinition DependsOnProperty
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public PropertyDefinition PropertyType
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        public PropertyDefinition HiddenExpression
        {
            get => SwitchProperty;
            set => SwitchProperty = value;
        }

        /// <summary>The icon the property is listed with; -1 (none) unless a kind of property has its own.</summary>
        public virtual int IconIndex => -1;

        public bool CanDisplayInPropertyGrid { get; set; } = true;

        public void SetShowInGrid(bool value) => CanDisplayInPropertyGrid = value;

        /// <summary>Whether the property's row starts expanded in the property grid (a grid row starts expanded unless told otherwise).</summary>
        public bool Expanded { get; set; } = true;

        public void E(bool value) => Expanded = value;

        /// <summary>Whether the property's row is shown in bold in the property grid: a property that requires a value stands out.</summary>
        public bool IsBolded() => Required;

        public void SetHidden(bool value) => CanDisplayInPropertyGrid = !value;

        /// <summary>When set, the property's values are shown but not edited.</summary>
        public bool IsReadOnly { get; private set; }

        public void SetIsReadOnly(bool value) => IsReadOnly = value;

        public void SetEditable(bool value) => IsReadOnly = !value;

        /// <summary>
        /// Whether the property is shown among the given definitions: a set that shares the
        /// definition may hide or show it on its own (SetLocalVisible); otherwise Visible holds.
        /// </summary>
        public bool GetVisiblitySetting(PropertyDefinitionSet definitions)
        {
            return definitions != null && localVisible.TryGetValue(definitions, out bool visible) ? visible : Visible;
        }

        public bool c(PropertyDefinitionSet definitions) => GetVisiblitySetting(definitions);

        /// <summary>Hides or shows the property among the given definitions only; null takes the setting back to Visible.</summary>
        public void SetLocalVisible(bool? visible, PropertyDefinitionSet definitions)
        {
            if (definitions == null)
                throw new ArgumentNullException(nameof(definitions));
            if (visible.HasValue)
                localVisible[definitions] = visible.Value;
            else
                localVisible.Remove(definitions);
        }

        /// <summary>Gives the property another description among the given definitions only; null takes it back to Description.</summary>
        public void SetLocalDescription(string description, PropertyDefinitionSet definitions)
        {
            if (definitions == null)
                throw new ArgumentNullException(nameof(definitions));
            if (description != null)
                localDescription[definitions] = description;
            else
                localDescription.Remove(definitions);
        }

        /// <summary>Gives the property another default among the given definitions only; null takes it back to DefaultString.</summary>
        public void SetLocalDefaultString(string defaultString, PropertyDefinitionSet definitions)
        {
            if (definitions == null)
                throw new ArgumentNullException(nameof(definitions));
            if (defaultString != null)
                localDefaultString[definitions] = defaultString;
            else
                localDefaultString.Remove(definitions);
        }

        /// <summary>The set this definition belongs to (set by the set when it is added).</summary>
        public PropertyDefinitionSet Owner { get; internal set; }

        public PropertyDefinitionSet duy => Owner;

        /// <summary>Which values the property's list offers (a process name list: all, the user-executable or the active processes); set where the definition is made, read by its value provider.</summary>
        private Dorvetec.DorvetecEnums.PropertyValueListFilterType listFilterType;

        public void A(Dorvetec.DorvetecEnums.PropertyValueListFilterType filterType)
        {
            listFilterType = filterType;
        }

        public Dorvetec.DorvetecEnums.PropertyValueListFilterType bD() => listFilterType;

        /// <summary>The set its display name is looked up under (GetDisplayName's key): its own.</summary>
        public PropertyDefinitionSet DisplayNameKey => Owner;

        /// <summary>The set it is a column of (a repeating property's child definitions when it is one of those).</summary>
        public PropertyDefinitionSet OwnerGroup => Owner;

        /// <summary>The model context of the object whose definitions hold this one (null while it is in no set).</summary>
        public AgentStatistics.ModelContext HwY => Owner?.Owner?.ModelContext;

        // The same model context as the kinds of property name it when they look up or list values by name.
        public AgentStatistics.ModelContext Library => HwY;

        public AgentStatistics.ModelContext Project => HwY;

        public AgentStatistics.ModelContext DynamicRoot => HwY;

        public PropertyDefinitionSet DefinitionSet => Owner;

        /// <summary>True when the given definition defines this property itself (it is in that definition's own set, not inherited).</summary>
        public bool IsOwnedBy(PropertyGridContext definition)
        {
            return definition != null && ReferenceEquals(Owner, definition.Bw());
        }

        /// <summary>Lists of choices for this property are matched ignoring case unless a kind of property says otherwise.</summary>
        public virtual bool DataFormatListSearchIsCaseSensitive => false;

        /// <summary>Makes the instance of this property for a row.</summary>
        public virtual PropertyInstance CreateInstance(TableRow row)
        {
            return new PropertyInstance(this, row);
        }

        public virtual string GetGridObjectClassName()
        {
            return "Property";
        }

        /// <summary>The kind of the property as the grid names it (the Object Type column of an export of a model's properties).</summary>
        public string ObjectType => GetGridObjectClassName();

        public virtual string GetCategory(PropertyDefinitionSet definitions)
        {
            return CategoryName;
        }

        public string GetCategoryCore(PropertyDefinitionSet definitions) => GetCategory(definitions);

        /// <summary>The category, as the lists that sort definitions by category read it.</summary>
        public string HXd => CategoryName;

        public virtual string GetDisplayName(PropertyDefinitionSet definitions)
        {
            return DisplayName;
        }

        public virtual string GetDescription(PropertyDefinitionSet definitions, bool forTooltip)
        {
            return definitions != null && localDescription.TryGetValue(definitions, out string local) ? local : Description;
        }

        /// <summary>True when the given text is this property's default (names compare as the model compares names).</summary>
        public bool IsDefaultValue(string value)
        {
            return string.Equals(value ?? string.Empty, DefaultString, StringComparison.Ordinal);
        }

        /// <summary>Called when something this definition's values depend on changed; a kind of property drops what it cached.</summary>
        public virtual void Invalidate()
        {
        }

        /// <summary>The element name a definition of this kind is saved under: the name its kind is registered under (PropertyDefinitionName), else "Property".</summary>
        public virtual string XmlTypeName => ((Dorvetec.Containers.PropertyDefinitionNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(Dorvetec.Containers.PropertyDefinitionNameAttribute)))?.Name ?? "Property";

        /// <summary>The display name as shown in lists (a kind of property adds its units or format).</summary>
        public virtual string FormattedDisplayName => DisplayName;

        public virtual string GetGridObjectDescription()
        {
            return Description;
        }

        /// <summary>The type of the value a property of this kind holds (text for the base).</summary>
        public virtual Type NativeObjectType => typeof(string);

        /// <summary>Whether an object's switch (a condition that turns part of it on or off) may name this property.</summary>
        public virtual bool CanBeReferencedAsSwitchProperty => false;

        /// <summary>True when the other definition is of the same kind as this one.</summary>
        public virtual bool IsSamePropertyType(PropertyDefinition other)
        {
            return other != null && other.GetType() == GetType();
        }

        /// <summary>True when a reference to the other definition may stand where this one is expected.</summary>
        public virtual bool QualifyAsValidReference(PropertyDefinition other)
        {
            return IsSamePropertyType(other);
        }

        /// <summary>Takes over the settings of another definition (not its name).</summary>
        public virtual void CopyFrom(PropertyDefinition other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            displayName = other.displayName;
            categoryName = other.categoryName;
            description = other.description;
            defaultString = other.defaultString;
            RequiredValue = other.RequiredValue;
            CanDisplayInPropertyGrid = other.CanDisplayInPropertyGrid;
        }

        /// <summary>Takes its default from an instance's value (a value made the default).</summary>
        public virtual void CopyFrom(PropertyInstance source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            DefaultString = source.HXJ;
        }

        /// <summary>The default this definition takes from an instance's value (the text of the value).</summary>
        public virtual object LoadDefaultValueFrom(PropertyInstance defaultValue, PropertyDefinitionSet requester)
        {
            string previous = DefaultString;
            DefaultString = defaultValue?.HXJ;
            return previous;
        }

        /// <summary>Puts back a default saved by LoadDefaultValueFrom.</summary>
        public virtual object RestoreDefaultValue(object restoreData)
        {
            string previous = DefaultString;
            DefaultString = restoreData as string;
            return previous;
        }

        /// <summary>Called after the definition was added to a set.</summary>
        public virtual void NotifyPropertyInserted()
        {
        }

        /// <summary>Called after the definition was read from a file.</summary>
        public virtual void NotifyPropertyLoaded()
        {
        }

        /// <summary>Called after the definition was removed from its set.</summary>
        public virtual void NotifyPropertyRemoved()
        {
        }

        /// <summary>Mends a saved value of an older file before it is given to an instance; the base keeps it.</summary>
        internal virtual string GetPropertyValueFixup(LoadContext context, string value)
        {
            return value;
        }

        /// <summary>The default as saved (a kind of property may save it culture-independent); the base saves it as entered.</summary>
        public virtual string TransformDefaultValueForSave(string defaultValue)
        {
            return defaultValue;
        }

        /// <summary>The saved default as it is taken back (the reverse of TransformDefaultValueForSave); the base takes it as saved.</summary>
        public virtual string TransformLoadedDefaultValue(string defaultValue, LoadContext context)
        {
            return defaultValue;
        }

        /// <summary>A value as a key of a table keyed on this property, so values meaning the same give one key; the base keeps the text.</summary>
        internal virtual string ToKeyValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Writes the definition as an element named by its kind: the name, the texts, the default
        /// and whether a value is required, then what the kind adds (attributes, then body).
        /// </summary>
        public virtual void WriteToXml(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet definitions)
        {
            writer.WriteStartElement(XmlTypeName);
            writer.WriteAttributeString("Name", name);
            if (!string.IsNullOrEmpty(displayName))
                writer.WriteAttributeString("DisplayName", displayName);
            if (!string.IsNullOrEmpty(categoryName))
                writer.WriteAttributeString("Category", categoryName);
            if (!string.IsNullOrEmpty(description))
                writer.WriteAttributeString("Description", description);
            if (!string.IsNullOrEmpty(defaultString))
                writer.WriteAttributeString("DefaultValue", TransformDefaultValueForSave(defaultString));
            if (RequiredValue)
                writer.WriteAttributeString("Required", "True");
            WriteXmlAttributes(writer, context, definitions);
            WriteXmlBody(writer, context);
            writer.WriteEndElement();
        }

        /// <summary>Reads the attributes that WriteToXml wrote (the reader is on the definition's element).</summary>
        protected virtual void ReadXmlAttributes(XmlReader reader, LoadContext context, PropertyDefinitionSet definitions)
        {
            displayName = reader.GetAttribute("DisplayName");
            categoryName = reader.GetAttribute("Category");
            description = reader.GetAttribute("Description");
            DefaultString = TransformLoadedDefaultValue(GetPropertyValueFixup(context, reader.GetAttribute("DefaultValue")), context);
            RequiredValue = NameComparer.AreEqual(reader.GetAttribute("Required"), "True");
        }

        protected virtual void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet definitions)
        {
        }

        protected virtual void WriteXmlBody(XmlWriter writer, XmlWriteContext context)
        {
        }

        /// <summary>Reads the definition's settings and the child elements its kind reads from its element (ReadFromXml) and moves past it; the name is the definition's own.</summary>
        public void ReadSettingsFromXml(XmlReader reader, LoadContext context, PropertyDefinitionSet definitions)
        {
            ReadFromXml(reader, context, definitions, null);
        }

        public bool IsNamed(string candidate)
        {
            return NameComparer.AreEqual(name, candidate);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
