/*
 * Defines the rate table property type and the provider of its selectable values. The definition
 * formats as a list and creates a ReferenceObject for each table row. Each read of ValueProvider
 * returns a new RateTableValueProvider that carries NullString. That provider gathers the facility
 * model's rate table names and hands them to DayPatternValueProvider.ChoicesOf to build the final
 * choices.
 */
using App.Model;
using GalteZa;
using Dorvetec.Containers;
using System.Collections.Generic;
using App.Expressions2;
using App.Facility;
using AddInContexts;
using Dorvetec.SMX.Properties;

namespace Dorvetec.SMX.PropertyDefinitions
{
    [PropertyDefinitionName("RateTableProperty")]
    class RateTablePropertyDefinition : PropertyDefinition, IRateTableReferencePropertyDefinition, IPropertyDefinition, GalteZa.IRateTableReferenceTableColumn
    {
        public RateTablePropertyDefinition(string name)
            : base(name)
        {
            DataFormat = Dorvetec.DataFormat.List;
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ResourceManager.GetString("RateTableDescription");
        }
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ResourceManager.GetString("RateTableDescription_description");
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            // Row instances are ReferenceObject objects, not RateTableProperty.
            return new App.Experimentation.ReferenceObject(this, row);
        }

        internal override IValueSource ValueProvider => new RateTableValueProvider(this, NullString);
    }

    /// <summary>
    /// Builds the choices for a rate table property: the null entry, then the model's rate tables
    /// sorted by name, then the other rate table properties sorted by name, as the day pattern
    /// property's list is built.
    /// </summary>
    class RateTableValueProvider : IValueSource
    {
        /// <summary>
        /// Both fields are set once in the constructor and then passed unchanged to ChoicesOf.
        /// </summary>
        string nullValue;
        RateTablePropertyDefinition property;

        public RateTableValueProvider(RateTablePropertyDefinition property, string nullValue)
        {
            this.property = property;
            this.nullValue = nullValue;
        }

        public string[] GetValuesUnder(FacilityModel ml)
        {
            // With no model there is nothing to list, so callers get null rather than an empty
            // array and must allow for it.
            if (ml == null)
                return null;

            List<string> result = new List<string>();

            foreach (AutoCompleteProviders.RateTable table in ml.GetRateTables())
                result.Add(table.Name);

            // The names are collected here in whatever order GetRateTables yields them. ChoicesOf
            // also receives the definition type and this definition instance.
            return ValueProviders.DayPatternValueProvider.ChoicesOf(ml, result, typeof(RateTablePropertyDefinition), property, nullValue);
        }
    }
}
