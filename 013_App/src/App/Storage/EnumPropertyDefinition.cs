using System;
using App.Expressions2;
using App.Model;
using App.Properties;
using Csv;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Storage {
    /// <summary>
    /// A property whose value is one of an enum's values. Its labels (the texts offered and shown
    /// for the values) and the enum's numeric values are parallel arrays: the label at a position
    /// names the value at the same position. The labels are the enum's names unless other texts
    /// are given for them.
    /// </summary>
    internal class EnumPropertyDefinition : NumericPropertyDefinition, GalteZa.IEnumPropertyDefinition, GalteZa.IEnumTableColumn {
        private Type enumType;
        private int[] values;
        private string[] labelsOverride;
        private bool[] allowDependenciesContext;

        public EnumPropertyDefinition(string name, Type enumType) : base(name, NumericDataType.None) {
            SetEnumType(enumType);
            duY = DataFormat.List;
        }

        /// <summary>A table column an add-in adds is made without a type (ITableColumns.AddEnumColumn): it has no values until EnumTypeName gives one.</summary>
        private void SetEnumType(Type enumType) {
            this.enumType = enumType;
            Array enumValues = enumType == null ? Array.Empty<int>() : Enum.GetValues(enumType);
            values = new int[enumValues.Length];
            for (int i = 0; i < enumValues.Length; i++)
                values[i] = Convert.ToInt32(enumValues.GetValue(i));
        }

        /// <summary>The enum's type by its assembly-qualified name, as add-ins see it; setting it takes that type's values.</summary>
        string GalteZa.IEnumPropertyDefinition.EnumTypeName {
            get {
                return enumType?.AssemblyQualifiedName;
            }
            set {
                SetEnumType(Type.GetType(value, true));
            }
        }

        public Type GetEnumType() {
            return enumType;
        }

        public Type Ca() => GetEnumType();

        /// <summary>The texts shown for the enum's values in place of their names (one per value, in the enum's order); null when the names are shown.</summary>
        public string[] ValidEnumValuesStringsOverride {
            get {
                return labelsOverride;
            }
            set {
                labelsOverride = value;
            }
        }

        public void SetDisplayValues(string[] labels) => ValidEnumValuesStringsOverride = labels;

        public void AddEnumValues(string[] labels) => ValidEnumValuesStringsOverride = labels;

        public void SetDisplayNames(string[] labels) => ValidEnumValuesStringsOverride = labels;

        public void SetAllowedValues(string[] labels) => ValidEnumValuesStringsOverride = labels;

        public void A(string[] labels) => ValidEnumValuesStringsOverride = labels;

        /// <summary>
        /// A text copied from a property of the definition given, as the label this definition shows
        /// for the same value; the text itself when that definition is no enum property or has no
        /// such label.
        /// </summary>
        public string A(string text, PropertyDefinition source) {
            if (!(source is EnumPropertyDefinition from))
                return text;
            string[] fromLabels = from.GetLabels();
            int[] fromValues = from.GetEnumValues();
            string[] labels = GetLabels();
            for (int i = 0; i < fromLabels.Length && i < fromValues.Length; i++) {
                if (!NameComparer.AreEqual(text, fromLabels[i]))
                    continue;
                int index = Array.IndexOf(values, fromValues[i]);
                return index >= 0 && index < labels.Length ? labels[index] : text;
            }
            return text;
        }

        /// <summary>The labels of the values, parallel to GetEnumValues().</summary>
        public string[] GetLabels() {
            return labelsOverride ?? (enumType == null ? new string[0] : Enum.GetNames(enumType));
        }

        /// <summary>The texts the property offers (its labels).</summary>
        public string[] CD() => GetLabels();

        /// <summary>The enum's numeric values, in the enum's order, parallel to GetLabels().</summary>
        public int[] GetEnumValues() {
            return values;
        }

        /// <summary>
        /// The value the default text names: a label, else an enum name; the enum's zero value when
        /// it names neither.
        /// </summary>
        public Enum GetDefaultEnumValue() {
            if (enumType == null)
                return null;
            string[] labels = GetLabels();
            for (int i = 0; i < labels.Length && i < values.Length; i++) {
                if (NameComparer.AreEqual(DefaultString, labels[i]))
                    return (Enum)Enum.ToObject(enumType, values[i]);
            }
            foreach (string name in Enum.GetNames(enumType)) {
                if (NameComparer.AreEqual(DefaultString, name))
                    return (Enum)Enum.Parse(enumType, name);
            }
            return (Enum)Enum.ToObject(enumType, 0);
        }

        /// <summary>Per value (in the enum's order), whether properties that depend on this one may be shown for it.</summary>
        public void SetAllowDependenciesContext(bool[] allowed) {
            allowDependenciesContext = allowed;
        }

        public void A(bool[] allowed) => SetAllowDependenciesContext(allowed);

        public override PropertyInstance CreateInstance(TableRow row) {
            return new EnumPropertyItem(this, row);
        }

        internal override IValueSource ValueProvider {
            get {
                return new EnumValueProvider(this);
            }
        }
    }
}
