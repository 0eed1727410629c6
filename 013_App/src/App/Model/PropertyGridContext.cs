namespace App.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using AgentStatistics;
    using Dorvetec.Containers;

    /// <summary>
    /// A definition whose instances carry properties (an object, element, step, table or list
    /// definition): its name, the services of the model it belongs to, the definitions of its
    /// instances' properties, and the counter that names new instances (Source1, Source2, …).
    /// </summary>
    internal partial class PropertyGridContext
    {
        private string name;
        private readonly ModelContext context;
        private readonly PropertyDefinitionSet properties;
        private int instanceCounter;

        public PropertyGridContext(string name, ModelContext context)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            this.context = context;
            properties = new PropertyDefinitionSet(name);
            properties.a(this);
        }

        public virtual string Name
        {
            get => name;
            set => name = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>The services of the model this definition belongs to.</summary>
        public ModelContext HXo => context;

        public ModelContext ModelContext => context;

        public ModelContext Model => context;

        public ModelContext Context => context;

        /// <summary>The services of the model the definition belongs to, as the model-wide settings are found by.</summary>
        public ModelContext RootModel => context;

        /// <summary>The definitions of the properties each instance carries.</summary>
        public PropertyDefinitionSet Bw() => properties;

        public PropertyDefinitionSet GetProperties() => properties;

        public PropertyDefinitionSet dVV => properties;

        public PropertyDefinitionSet StepPropertyInfos => properties;

        public PropertyDefinitionSet GetInstancePropertyList() => properties;

        public PropertyDefinitionSet GetPropertyDefinitions() => properties;

        public PropertyDefinitionSet PropertyDefinitions => properties;

        /// <summary>The number of the last instance named from this definition.</summary>
        public int BV() => instanceCounter;

        public void c(int value)
        {
            instanceCounter = value;
        }

        /// <summary>A definition that only makes other definitions: its instances are not listed with it.</summary>
        public virtual bool IsJustAFactory => false;

        /// <summary>
        /// Whether the instances' field of this name, which no property of theirs decides, may be
        /// edited; a definition lists no such fields, so none is.
        /// </summary>
        public virtual bool o(string fieldName) => false;

        public virtual string GetGridObjectClassName()
        {
            return name;
        }

        /// <summary>Called when a property definition of the set was renamed; a definition that caches by name refreshes.</summary>
        public virtual void NotifyPropertyDefinitionRenamed(PropertyDefinition property, string oldName)
        {
        }

        public virtual void NotifyPropertyDefinitionDisplayNameChanged(PropertyDefinition property)
        {
        }

        public virtual void NotifyPropertyMoved(PropertyDefinitionSet set, int oldIndex, int newIndex)
        {
            ForEachInstanceRow(set, row =>
            {
                PropertyInstance value = row[oldIndex];
                row.RemoveAt(oldIndex);
                row.Insert(newIndex, value);
            });
        }

        /// <summary>The library category the definition is listed under.</summary>
        private string libraryCategory;

        /// <summary>The name of the image resource the definition is shown with in the library.</summary>
        private string libraryIcon;

        protected void SetCategory(string category)
        {
            libraryCategory = category;
        }

        protected void SetIcon(string imageName)
        {
            libraryIcon = imageName;
        }

        /// <summary>Categories the property grid shows after the standard ones, in order; the base adds none.</summary>
        public virtual IEnumerable<string> AdditionalDisplayCategoriesInOrder => Enumerable.Empty<string>();

        /// <summary>The type whose properties a spreadsheet of instances adds as columns; null when none.</summary>
        protected virtual Type AdditionalPropertiesForSpreadsheetInstanceType => null;

        /// <summary>
        /// The extra columns of a spreadsheet of instances: the properties of
        /// AdditionalPropertiesForSpreadsheetInstanceType marked to be listed with the instance's own; null when there is no such type.
        /// </summary>
        public IEnumerable<PropertyDescriptor> Bx()
        {
            Type type = AdditionalPropertiesForSpreadsheetInstanceType;
            if (type == null)
                return null;
            return TypeDescriptor.GetProperties(type, new Attribute[] { new AdditionalPropertyBagInstanceTypeListPropertyAttribute() }).Cast<PropertyDescriptor>();
        }

        /// <summary>A name for a new item based on the given one; the base takes it as it is.</summary>
        public virtual string GetUniqueName(string candidate)
        {
            return candidate;
        }

        public virtual void NotifyPropertyCompileOptionsChanged(PropertyDefinitionSet set, PropertyDefinition property)
        {
        }

        public virtual void NotifyPropertyDefinitionDisplayFormatChanged(PropertyDefinition property)
        {
        }

        public override string ToString() => name;
    }
}
