namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using App.Expressions2;
    using App.Facility;
    using App.Memory;
    using App.Properties;
    using Dorvetec;
    using PropertyGrid;

    /// <summary>
    /// The rest of PropertyGridContext: making and removing instances, what the expression editor
    /// and the property grid get from the definition, and the changes of its property definitions
    /// that a kind of definition reacts to.
    /// </summary>
    internal partial class PropertyGridContext
    {
        /// <summary>Makes a new instance named name; each kind of definition makes its own kind of instance.</summary>
        public virtual ObjectInstance CreateInstance(string instanceName)
        {
            throw new NotSupportedException(string.Format("The definition '{0}' does not make instances.", name));
        }

        /// <summary>Called when an instance is removed; the base keeps nothing per instance.</summary>
        public virtual void DestroyInstance(ObjectInstance instance)
        {
        }

        /// <summary>The definitions of one group of the instances' properties; the base has one group, its own.</summary>
        public virtual PropertyDefinitionSet GetPropertyGroupDefinition(PropertyGroupClass group)
        {
            return properties;
        }

        public virtual void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel model)
        {
        }

        public virtual IAutoCompleteSource GetAutoCompleteObject(string expression, AutoCompleteOptions options, FacilityModel model)
        {
            return null;
        }

        /// <summary>Adds the rows of the definition's properties to the grid items.</summary>
        public virtual GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            foreach (PropertyDefinition definition in properties)
            {
                if (definition.CanDisplayInPropertyGrid)
                    definition.GetGridPropertyItemList(items, this);
            }
            return items;
        }

        public virtual void NotifyNumericPropertyDefaultUnitSubTypeChanged(NumericPropertyDefinition property, PropertyDefinitionSet set, int oldSubType, int newSubType)
        {
        }

        public virtual void NotifyPropertyInserted(PropertyDefinitionSet set, PropertyDefinition property, int index, Dictionary<TableRow, IPropertyStringSource> values)
        {
        }

        public virtual void NotifyPropertyRemoved(PropertyDefinitionSet set, PropertyDefinition property, int index, Dictionary<TableRow, IPropertyStringSource> values)
        {
        }
    }
}
