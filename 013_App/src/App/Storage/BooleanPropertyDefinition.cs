/*
 * Defines a yes/no table property whose default is kept as the text "True" or "False" in duQ. It
 * creates BooleanProperty instances for table rows. The property grid shows the default as a list
 * whose choices come from a BooleanValueProvider, so the grid options and the stored text use the
 * same two strings.
 */
using System;
using AddInContexts;
using App.Expressions2;
using App.Model;
using App.Properties;
using Csv;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Storage {
    [Dorvetec.Containers.PropertyDefinitionName("BooleanProperty")]
    internal class BooleanPropertyDefinition : NumericPropertyDefinition, GalteZa.IBooleanPropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IBooleanTableColumn {
        public BooleanPropertyDefinition(string name) : base(name, NumericDataType.None) {
            // New definitions default to "False" with the Bool data format.
            duQ = "False";
            duY = DataFormat.Bool;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool DefaultBooleanValue {
            get {
                return NameComparer.A(duQ, "True");
            }
            set {
                duQ = value ? "True" : "False";
                // Writes only the two canonical strings, then calls A with the property's name.
                A("DefaultBooleanValue", null);
            }
        }

        public override PropertyInstance CreateInstance(TableRow row) {
            return new BooleanProperty(this, row);
        }

        public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions) {
            return new PropertyGridItem(Name, CategoryName, DefaultString, "False", PropertyGridFeel.list, GetDisplayName(definitions), Description, new GridPropertyBase<string>(GetDefaultString, SetDefaultString, GetDefaultValues));
        }

        public override string GetGridObjectClassName() {
            return ResourceStrings.cf();
        }

        public override string GetGridObjectDescription() {
            return ResourceStrings.cG();
        }

        /// <summary>
        /// Each read builds a new BooleanValueProvider.
        /// </summary>
        internal override IValueSource ValueProvider {
            get {
                return new BooleanValueProvider(this);
            }
        }

        public override Type NativeObjectType {
            get {
                return typeof(bool);
            }
        }

        private string GetDefaultString() {
            return DefaultString;
        }

        private void SetDefaultString(string value) {
            DefaultString = value;
        }

        private string[] GetDefaultValues() {
            // null is passed for the facility; the provider returns the same two choices
            // regardless.
            return ValueProvider.GetValuesUnder(null);
        }
    }
}
