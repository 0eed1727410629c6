namespace App.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Csv;
    using ValueProviders;

    /// <summary>
    /// The ordered property definitions of an object definition or a table: the columns of every
    /// row made from it. Names are unique (compared as the model compares names).
    /// </summary>
    internal sealed partial class PropertyDefinitionSet : IEnumerable<PropertyDefinition>
    {
        private readonly List<PropertyDefinition> definitions = new List<PropertyDefinition>();
        private readonly Dictionary<string, PropertyDefinition> byName = new Dictionary<string, PropertyDefinition>(NameComparer.Get());
        private readonly List<PropertyGroup> groups = new List<PropertyGroup>();
        private readonly PropertyDefinition repeatingParent;
        private EventHandler schemaChanged;

        public PropertyDefinitionSet(string name = null)
        {
            Name = name ?? string.Empty;
        }

        /// <summary>The child definitions of a repeating property: owned by the definition the property is on.</summary>
        public PropertyDefinitionSet(PropertyGridContext owner, PropertyDefinition repeatingParent)
            : this(repeatingParent?.Name)
        {
            Owner = owner;
            this.repeatingParent = repeatingParent;
        }

        /// <summary>Raised when a definition is added, removed or moved (by its position).</summary>
        public event ListChangedEventHandler ListChanged;

        public string Name { get; }

        /// <summary>The definition (an object, element, step or table definition) whose properties these are.</summary>
        public PropertyGridContext Owner { get; private set; }

        public PropertyGridContext dvG => Owner;

        /// <summary>The repeating property whose rows these definitions are the columns of; null for a definition's own properties.</summary>
        public PropertyDefinition dvg => repeatingParent;

        /// <summary>The repeating property whose columns these are (as a row names it, TableRow.Definition).</summary>
        public PropertyDefinition Definition => repeatingParent;

        /// <summary>Sets the definition whose properties these are.</summary>
        public void a(PropertyGridContext owner)
        {
            Owner = owner;
        }

        public int Count => definitions.Count;

        public PropertyDefinition this[int index] => definitions[index];

        /// <summary>The definition with this name, or null.</summary>
        public PropertyDefinition this[string name] => name != null && byName.TryGetValue(name, out PropertyDefinition found) ? found : null;

        /// <summary>Adds a definition at the end; a second property of the same name is refused.</summary>
        public void Add(PropertyDefinition definition)
        {
            Insert(definitions.Count, definition);
        }

        public void A(PropertyDefinition definition) => Add(definition);

        public void Insert(int index, PropertyDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));
            if (byName.ContainsKey(definition.Name))
                throw new ArgumentException(string.Format("The property '{0}' is already defined.", definition.Name), nameof(definition));
            definitions.Insert(index, definition);
            byName.Add(definition.Name, definition);
            // A base's definition taken in by a derived model's set (FacilityModel.CopyFrom) stays the base's.
            if (definition.Owner == null)
                definition.Owner = this;
            OnChanged(ListChangedType.ItemAdded, index, -1);
        }

        /// <summary>Moves the definition at oldIndex to newIndex.</summary>
        public void A(int oldIndex, int newIndex)
        {
            PropertyDefinition moved = definitions[oldIndex];
            definitions.RemoveAt(oldIndex);
            definitions.Insert(newIndex, moved);
            OnChanged(ListChangedType.ItemMoved, newIndex, oldIndex);
        }

        public void Move(int oldIndex, int newIndex) => A(oldIndex, newIndex);

        /// <summary>Moves a definition to its new name; refused when another property has the name.</summary>
        internal void Rename(PropertyDefinition definition, string oldName, string newName)
        {
            if (byName.TryGetValue(newName, out PropertyDefinition other) && !ReferenceEquals(other, definition))
                throw new ArgumentException(string.Format("The property '{0}' is already defined.", newName), nameof(newName));
            byName.Remove(oldName);
            byName[newName] = definition;
            OnChanged(ListChangedType.ItemChanged, definitions.IndexOf(definition), -1);
        }

        public bool Remove(PropertyDefinition definition)
        {
            int index = definition == null ? -1 : definitions.IndexOf(definition);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            PropertyDefinition definition = definitions[index];
            definitions.RemoveAt(index);
            byName.Remove(definition.Name);
            if (ReferenceEquals(definition.Owner, this))
                definition.Owner = null;
            OnChanged(ListChangedType.ItemDeleted, index, -1);
        }

        /// <summary>Adds a group (category) that definitions of the set are shown under.</summary>
        public void AddGroup(PropertyGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));
            groups.Add(group);
        }

        public void A(PropertyGroup group) => AddGroup(group);

        /// <summary>The groups (categories) of the set, in the order they were added.</summary>
        public List<PropertyGroup> Categories() => groups;

        public List<PropertyGroup> A() => groups;

        public List<PropertyGroup> GetGroups() => groups;

        public IEnumerable<PropertyDefinition> Properties() => definitions;

        public IEnumerable<PropertyDefinition> GetProperties() => definitions;

        public IEnumerable<PropertyDefinition> GetItems() => definitions;

        public IEnumerable<PropertyDefinition> GetList() => definitions;

        public IEnumerable<PropertyDefinition> Items() => definitions;

        public List<PropertyDefinition>.Enumerator GetListEnumerator() => definitions.GetEnumerator();

        public List<PropertyDefinition>.Enumerator EnumerateDefinitions() => GetListEnumerator();

        public List<PropertyDefinition>.Enumerator a() => GetListEnumerator();

        public void ForEach(Action<PropertyDefinition> action) => definitions.ForEach(action);

        public void A(Action<PropertyDefinition> action) => ForEach(action);

        /// <summary>The definitions with this name (names are unique, so none or one).</summary>
        public IEnumerable<PropertyDefinition> FindAllByName(string name)
        {
            PropertyDefinition found = this[name];
            return found == null ? new PropertyDefinition[0] : new[] { found };
        }

        /// <summary>A name built on the given one (numbered on) that no property of the set carries.</summary>
        public string GetUniqueName(string name)
        {
            return global::Parsing.NameValidator.MakeUniqueName(name, Contains);
        }

        /// <summary>Listens for any change to the set's definitions (added, removed, moved, renamed).</summary>
        public void AddSchemaChanged(EventHandler handler) => schemaChanged += handler;

        public void RemoveSchemaChanged(EventHandler handler) => schemaChanged -= handler;

        /// <summary>
        /// Whether a change of the set passes on to the models derived from its owner: it is the
        /// owner's own property set (a derived model mirrors that set, not a table's or a repeat
        /// group's).
        /// </summary>
        public bool C() => Owner != null && ReferenceEquals(Owner.Bw(), this);

        /// <summary>Tells the set's listeners that its definitions changed, once every model has taken the change.</summary>
        public void F() => schemaChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>The same notice, as the callers that have just added or removed a table, an experiment, an element or a repeat-group row name it.</summary>
        public void b() => F();

        private void OnChanged(ListChangedType change, int newIndex, int oldIndex)
        {
            ListChanged?.Invoke(this, new ListChangedEventArgs(change, newIndex, oldIndex));
            schemaChanged?.Invoke(this, EventArgs.Empty);
        }

        public int IndexOf(PropertyDefinition definition) => definitions.IndexOf(definition);

        /// <summary>The position of the property with this name, or -1.</summary>
        public int IndexOf(string name)
        {
            PropertyDefinition found = this[name];
            return found == null ? -1 : definitions.IndexOf(found);
        }

        public bool Contains(string name) => this[name] != null;

        public bool Contains(PropertyDefinition definition) => definitions.Contains(definition);

        /// <summary>The definition with this name when it is a T, else null.</summary>
        public T FindByName<T>(string name) where T : class => this[name] as T;

        public IEnumerator<PropertyDefinition> GetEnumerator() => definitions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
