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
    internal partial class PropertyGridContext : IGridObject
    {
        /// <summary>Makes a new instance named name; each kind of definition makes its own kind of instance.</summary>
        public virtual ObjectInstance CreateInstance(string instanceName)
        {
            throw new NotSupportedException(string.Format("The definition '{0}' does not make instances.", name));
        }

        private readonly List<ObjectInstance> instances = new List<ObjectInstance>();

        /// <summary>The instances made from this definition (each adds itself when made, unless the definition is just a factory).</summary>
        public List<ObjectInstance> BX() => instances;

        public List<ObjectInstance> GetInstances() => instances;

        /// <summary>Called when an instance is removed: it leaves the definition's instances.</summary>
        public virtual void DestroyInstance(ObjectInstance instance)
        {
            instances.Remove(instance);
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

        /// <summary>A property put in the set puts a value of it, compiled, in each instance's row over the set, as a table's rows take a new column.</summary>
        public virtual void NotifyPropertyInserted(PropertyDefinitionSet set, PropertyDefinition property, int index, Dictionary<TableRow, IPropertyStringSource> values)
        {
            ForEachInstanceRow(set, row =>
            {
                PropertyInstance value = property.CreateInstance(row);
                row.Insert(index, value);
                value.CompileValue();
            });
        }

        public virtual void NotifyPropertyRemoved(PropertyDefinitionSet set, PropertyDefinition property, int index, Dictionary<TableRow, IPropertyStringSource> values)
        {
            ForEachInstanceRow(set, row => row.RemoveAt(index));
        }

        /// <summary>The property groups of the instances whose values follow the set's definitions slot for slot.</summary>
        protected void ForEachInstanceRow(PropertyDefinitionSet set, Action<TableRow> action)
        {
            foreach (ObjectInstance instance in instances)
            {
                if (ReferenceEquals(instance.propertyGroup.DefinitionSet, set))
                    action(instance.propertyGroup);
            }
        }

        /// <summary>
        /// True when name may name a new member of the definition: a well-formed name that none of
        /// its properties carries; otherwise reasonIfInvalid says why.
        /// </summary>
        public virtual bool IsValidIdentifier(string name, ref string reasonIfInvalid)
        {
            if (!global::Parsing.NameValidator.TryValidateName(name, ref reasonIfInvalid))
            {
                return false;
            }
            return global::Parsing.NameValidator.TryValidateUniqueName(name, ref reasonIfInvalid, candidate => properties[candidate]);
        }

        /// <summary>A name no property of the definition carries; with lookForCollision false a free name is kept as it is.</summary>
        public virtual string GetUniqueName(string baseName, bool lookForCollision)
        {
            if (!lookForCollision && !properties.Contains(baseName))
            {
                return baseName;
            }
            return global::Parsing.NameValidator.MakeUniqueName(baseName, properties.Contains);
        }

        /// <summary>The instances of this definition and of the definitions derived from it (the base has none derived), in a new list.</summary>
        public virtual List<ObjectInstance> AllAssociatedInstancesOfThisPropertyBagList => new List<ObjectInstance>(instances);

        /// <summary>The name expressions refer to this definition by.</summary>
        public virtual string ExpressionIdentifier => Name;

        private string description;

        /// <summary>The definition's description (the text its instances show in the property grid).</summary>
        public string Description
        {
            get => description ?? string.Empty;
            set
            {
                description = value;
                OnDescriptionChanged();
            }
        }

        public void SetDescription(string value) => Description = value;

        /// <summary>The definition in the property grid and in rename messages: its description and its name.</summary>
        public virtual string GetGridObjectDescription() => Description;

        public virtual string GetGridObjectInstanceName() => Name;

        public void n(string value) => SetDescription(value);

        /// <summary>Called after the definition's description changed.</summary>
        protected virtual void OnDescriptionChanged()
        {
        }

        public virtual void NotifyPropertyDefaultChanged(PropertyDefinitionSet set, PropertyDefinition property, string originalDefaultValue, string value)
        {
        }

        public virtual void NotifyPropertyReplaced(PropertyDefinitionSet set, int replaceIndex, PropertyDefinition originalProperty, PropertyDefinition replacement, PropertyDefinition.ReplacedValueHandler customPropHandler)
        {
        }

        public virtual void NotifyObjectInstanceObjectTypeChanged(App.Properties.ObjectReferenceProperty instance, PropertyDefinitionSet hostPropertyDefinition)
        {
        }

        public virtual void NotifyObjectInstanceAutoCreateParametersChanged(App.Properties.ObjectReferenceProperty instance, PropertyDefinitionSet hostPropertyDefinition)
        {
        }
    }
}
