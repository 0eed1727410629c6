namespace App.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Csv;

    /// <summary>
    /// The ordered property definitions of an object definition or a table: the columns of every
    /// row made from it. Names are unique (compared as the model compares names).
    /// </summary>
    internal sealed partial class PropertyDefinitionSet : IEnumerable<PropertyDefinition>
    {
        private readonly List<PropertyDefinition> definitions = new List<PropertyDefinition>();
        private readonly Dictionary<string, PropertyDefinition> byName = new Dictionary<string, PropertyDefinition>(NameComparer.Get());

        public PropertyDefinitionSet(string name = null)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; }

        public int Count => definitions.Count;

        public PropertyDefinition this[int index] => definitions[index];

        /// <summary>The definition with this name, or null.</summary>
        public PropertyDefinition this[string name] => name != null && byName.TryGetValue(name, out PropertyDefinition found) ? found : null;

        /// <summary>Adds a definition at the end; a second property of the same name is refused.</summary>
        public void Add(PropertyDefinition definition)
        {
            Insert(definitions.Count, definition);
        }

        public void Insert(int index, PropertyDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));
            if (byName.ContainsKey(definition.Name))
                throw new ArgumentException(string.Format("The property '{0}' is already defined.", definition.Name), nameof(definition));
            definitions.Insert(index, definition);
            byName.Add(definition.Name, definition);
            definition.Owner = this;
        }

        /// <summary>Moves a definition to its new name; refused when another property has the name.</summary>
        internal void Rename(PropertyDefinition definition, string oldName, string newName)
        {
            if (byName.TryGetValue(newName, out PropertyDefinition other) && !ReferenceEquals(other, definition))
                throw new ArgumentException(string.Format("The property '{0}' is already defined.", newName), nameof(newName));
            byName.Remove(oldName);
            byName[newName] = definition;
        }

        public bool Remove(PropertyDefinition definition)
        {
            if (definition == null || !definitions.Remove(definition))
                return false;
            byName.Remove(definition.Name);
            definition.Owner = null;
            return true;
        }

        public int IndexOf(PropertyDefinition definition) => definitions.IndexOf(definition);

        /// <summary>The position of the property with this name, or -1.</summary>
        public int IndexOf(string name)
        {
            PropertyDefinition found = this[name];
            return found == null ? -1 : definitions.IndexOf(found);
        }

        public bool Contains(string name) => this[name] != null;

        public IEnumerator<PropertyDefinition> GetEnumerator() => definitions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
