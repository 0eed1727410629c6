using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using App.Bindings;
using App.Expressions3;
using App.Model;
using App.Properties;
using Parsing;
using App.Tables;
using Csv;
using Dorvetec.Engine.Tables;

namespace Targets
{
    /// <summary>
    /// The column set of a table: its property columns (definitions), its state columns and its
    /// targets, in column order, with lookups by name and index and the per-column settings the
    /// table editor shows. Adding, removing or moving a state column tells the table, which passes
    /// the change on to its values, rows and bindings.
    /// </summary>
    internal partial class ElementCollection : global::PropertyGrid.IParentObjectListener
    {
        private readonly TableDefinition definition;

        private readonly ColumnList<StateVariable2> states = new ColumnList<StateVariable2>();

        private readonly TargetList targets;

        private readonly Dictionary<PropertyDefinition, PropertySettings> propertySettings = new Dictionary<PropertyDefinition, PropertySettings>();

        private readonly Dictionary<StateVariable2, StateSettings> stateSettings = new Dictionary<StateVariable2, StateSettings>();

        private Table2 owner;

        private global::App.Facility.TableStateDefinition stateDefinition;

        private PropertyDefinition keyProperty;

        private StateVariable2 keyState;

        /// <summary>
        /// True for a table whose values are defined as input data; false once it is marked output
        /// only.
        /// </summary>
        private bool input;

        private Action<PropertyDescriptor, bool, bool> hiddenToggled;

        private Action<PropertyDescriptor, bool, bool> flagChanged;

        private Action<PropertyDescriptor, string, string> categoryRenamed;

        private Action<PropertyDescriptor, bool, bool> ganttVisibilityChanging;

        private Action<PropertyDescriptor, bool, bool> ganttVisibilityChanged;

        public ElementCollection(bool input, Table2 owner)
        {
            this.input = input;
            this.owner = owner;
            definition = new TableDefinition(owner?.Parent?.ModelContext);
            definition.SetEngine(this);
            targets = new TargetList(this);
        }

        /// <summary>The table definition whose hidden row group holds the property columns; its instance is the table's rows.</summary>
        public TableDefinition GetTableDefinition()
        {
            return definition;
        }

        private PropertyDefinitionSet properties => definition.TableGroup;

        /// <summary>The table that owns the columns.</summary>
        public void A(Table2 table)
        {
            owner = table;
        }

        public Table2 GetOwnerTable()
        {
            return owner;
        }

        public Table2 GetParentTable() => GetOwnerTable();

        public Table2 GetTable() => GetOwnerTable();

        /// <summary>Whether the table holds rows (a record checks this before it reads a row by index).</summary>
        public bool HasRows()
        {
            return owner != null && owner.GetNameStore() != null && owner.GetNameStore().Rows.Count > 0;
        }

        /// <summary>Whether the table's values are input data (not output only).</summary>
        public bool IsInput()
        {
            return input;
        }

        public bool IsDataDefined() => IsInput();

        /// <summary>Whether the table holds input data (it was made with its own scope, not as an output table); only such tables take import bindings.</summary>
        public bool IsModelScope() => IsInput();

        public bool SupportsBindings() => IsInput();

        /// <summary>Whether a row reference (foreign key) column may be added: only to a table of input data (IsInput).</summary>
        public bool CanAddRowReference() => IsInput();

        /// <summary>
        /// The table whose rows scope this table's rows: the one the first foreign key column refers
        /// to; null for a table without foreign keys.
        /// </summary>
        public Table2 GetScopeTable()
        {
            return GetForeignKeys().Select(key => key.ParentTable).FirstOrDefault(table => table != null);
        }

        /// <summary>How many tables scope this one through foreign keys (GetScopeTable, then its GetScopeTable, ...): -1 for a table no table scopes.</summary>
        public int GetLevel()
        {
            int level = -1;
            HashSet<Table2> seen = new HashSet<Table2>();
            for (Table2 table = GetScopeTable(); table != null && seen.Add(table); table = table.GetScopeContext().GetScopeTable())
            {
                level++;
            }
            return level;
        }

        public void MarkOutputOnly()
        {
            input = false;
        }

        #region Columns

        /// <summary>The property columns, in column order.</summary>
        public PropertyDefinitionSet GetPropertyColumns()
        {
            return properties;
        }

        public PropertyDefinitionSet GetColumns() => GetPropertyColumns();

        public PropertyDefinitionSet GetDefinitions() => GetPropertyColumns();

        public PropertyDefinitionSet GetPropertyLookup() => GetPropertyColumns();

        /// <summary>The state columns, in column order.</summary>
        public ColumnList<StateVariable2> GetStateColumns()
        {
            return states;
        }

        /// <summary>The state columns (GetStateColumns), under the name the binding's column settings look a state column up by.</summary>
        public ColumnList<StateVariable2> GetStateLookup() => GetStateColumns();

        /// <summary>
        /// The element definition that holds the state columns as its states, so expressions and
        /// the state editors reach a table's states as those of an element. Made when first asked
        /// for (the table then has its parent, whose definitions it is registered with), taking the
        /// state columns added so far; later additions, removals and moves are passed on to it.
        /// </summary>
        public global::App.Facility.TableStateDefinition GetStateDefinition()
        {
            if (stateDefinition == null)
            {
                stateDefinition = new global::App.Facility.TableStateDefinition(this);
                foreach (StateVariable2 state in states)
                {
                    stateDefinition.GetStates().Insert(stateDefinition.GetStates().Count, state);
                }
            }
            return stateDefinition;
        }

        public global::App.Facility.TableStateDefinition GetDefinition() => GetStateDefinition();

        /// <summary>The definition that owns the table's state columns (GetStateDefinition), as the model's completion list asks for it.</summary>
        public global::App.Facility.TableStateDefinition GetOwnerDefinition() => GetStateDefinition();

        public int bF()
        {
            return states.Count;
        }

        /// <summary>The table's targets.</summary>
        public TargetList bG()
        {
            return targets;
        }

        public TargetList GetTargets()
        {
            return targets;
        }

        public TargetList GetTargetCollection() => GetTargets();

        /// <summary>Adds a new target at the end; a null name gives the next free "Target" name.</summary>
        public TableTarget CreateTarget(string name)
        {
            TableTarget target = new TableTarget(name ?? GetUniqueName("Target"), owner);
            targets.Insert(targets.Count, target);
            return target;
        }

        /// <summary>
        /// Takes the target out of the list; the state returned is the index it had, which
        /// InsertTarget uses when it is given no valid index.
        /// </summary>
        public object RemoveTarget(TableTarget target)
        {
            int index = targets.IndexOf(target);
            if (index == -1)
            {
                return null;
            }
            targets.RemoveAt(index);
            return index;
        }

        /// <summary>Puts a removed target back at the index (clamped to the list).</summary>
        public void InsertTarget(int index, TableTarget target, object removedState)
        {
            if (index < 0 && removedState is int oldIndex)
            {
                index = oldIndex;
            }
            targets.Insert(Math.Max(0, Math.Min(index, targets.Count)), target);
        }

        /// <summary>
        /// Takes the property column out. Each row's value of it is kept in rowValues and the
        /// index it had is returned, so InsertProperty can put both back.
        /// </summary>
        public object RemoveProperty(PropertyDefinition property, Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource> rowValues)
        {
            int index = properties.IndexOf(property);
            if (index == -1)
            {
                return null;
            }
            if (owner != null)
            {
                foreach (TableRow row in owner.GetNameStore().GetRows())
                {
                    PropertyInstance value = row[property.Name];
                    if (value != null)
                    {
                        rowValues[row] = new KeptValue(value.GetCultureInvariantStringValue());
                    }
                }
            }
            properties.a(index, null, false);
            return index;
        }

        /// <summary>Takes the property column out; with no rowValues the rows' values of it are not kept.</summary>
        public object A(PropertyDefinition property, Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource> rowValues)
        {
            return RemoveProperty(property, rowValues ?? new Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource>());
        }

        /// <summary>
        /// Puts the new property column in the old one's place and returns the rows' values of the
        /// old column, in row order. Given values (the list an earlier replacement returned, on
        /// undo) go back into the rows in that order; without them the new column starts from its
        /// defaults.
        /// </summary>
        public List<string> A(PropertyDefinition oldProperty, PropertyDefinition newProperty, List<string> values)
        {
            int index = properties.IndexOf(oldProperty);
            if (index == -1)
            {
                return null;
            }
            List<TableRow> rows = new List<TableRow>();
            if (owner != null)
            {
                foreach (TableRow row in owner.GetNameStore().GetRows())
                {
                    rows.Add(row);
                }
            }
            var kept = new Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource>();
            RemoveProperty(oldProperty, kept);
            var restored = new Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource>();
            for (int i = 0; values != null && i < rows.Count && i < values.Count; i++)
            {
                if (values[i] != null)
                {
                    restored[rows[i]] = new KeptValue(values[i]);
                }
            }
            InsertProperty(index, newProperty, restored, null);
            return rows.Select(row => kept.TryGetValue(row, out global::App.Expressions2.IPropertyStringSource value) ? value.PropertyStringValue : null).ToList();
        }

        /// <summary>Puts a removed property column back at the index (clamped to the columns) with the rows' kept values.</summary>
        public void InsertProperty(int index, PropertyDefinition property, Dictionary<TableRow, global::App.Expressions2.IPropertyStringSource> rowValues, object removedState)
        {
            if (index < 0 && removedState is int oldIndex)
            {
                index = oldIndex;
            }
            properties.a(Math.Max(0, Math.Min(index, properties.Count)), property, null);
            foreach (KeyValuePair<TableRow, global::App.Expressions2.IPropertyStringSource> entry in rowValues)
            {
                entry.Key[property.Name]?.SetCultureInvariantStringValue(entry.Value.PropertyStringValue, null);
            }
        }

        /// <summary>A row's value of a removed column, as text.</summary>
        private sealed class KeptValue : global::App.Expressions2.IPropertyStringSource
        {
            public KeptValue(string value)
            {
                PropertyStringValue = value;
            }

            public string PropertyStringValue { get; }
        }

        public int GetPropertyDefinitionCount()
        {
            return properties.Count;
        }

        public int GetCount() => GetPropertyDefinitionCount();

        public PropertyDefinition GetPropertyDefinition(int index)
        {
            return properties[index];
        }

        public PropertyDefinition GetPropertyAt(int index) => GetPropertyDefinition(index);

        // The property columns as the key part of each row (state columns follow them).
        public PropertyDefinitionSet GetKeys() => GetPropertyColumns();

        public int GetKeyCount() => GetPropertyDefinitionCount();

        public IEnumerable<PropertyDefinition> GetPropertyDefinitions()
        {
            return properties;
        }

        public List<PropertyDefinition> GetPropertyDefinitionList()
        {
            return new List<PropertyDefinition>(properties);
        }

        public IEnumerable<StateVariable2> GetStates()
        {
            return states;
        }

        public int GetStateCount()
        {
            return states.Count;
        }

        /// <summary>The property column as the plan views and add-ins see a table column (see TableColumn).</summary>
        public GalteZa.ITableColumn GetColumn(PropertyDefinition property)
        {
            return property == null ? null : new TableColumn(this, property);
        }

        /// <summary>The property column a table column stands for: the column itself, or the property a view of GetColumn shows; null for a column of another kind.</summary>
        public PropertyDefinition A(GalteZa.ITableColumn column) => column as PropertyDefinition ?? (column as TableColumn)?.GetProperty();

        /// <summary>The state column at an index among the state columns.</summary>
        public StateVariable2 GetColumn(int index)
        {
            return states[index];
        }

        public int GetColumnCount()
        {
            return states.Count;
        }

        public bool HasProperty(PropertyDefinition property)
        {
            return property != null && properties.IndexOf(property) >= 0;
        }

        /// <summary>Whether the state is one of the table's state columns.</summary>
        public bool HasState(StateVariable2 state)
        {
            return state != null && states.Contains(state);
        }

        /// <summary>The property column of that name, or null.</summary>
        public PropertyDefinition G(string name)
        {
            return properties[name];
        }

        public PropertyDefinition FindPropertyDefinition(string name)
        {
            return G(name);
        }

        public PropertyDefinition FindPropertyByName(string name)
        {
            return G(name);
        }

        public PropertyDefinition FindColumn(string name)
        {
            return G(name);
        }

        public PropertyDefinition Find(string name) => G(name);

        /// <summary>Whether any property column matches.</summary>
        public bool Exists(Predicate<PropertyDefinition> match)
        {
            return properties.GetItems().Any(property => match(property));
        }

        /// <summary>The state column of that name, or null.</summary>
        public StateVariable2 FindState(string name)
        {
            return states.FirstOrDefault(state => NameComparer.AreEqual(state.Name, name));
        }

        /// <summary>The state column at an index among the state columns.</summary>
        public StateVariable2 GetStateAt(int index)
        {
            return states[index];
        }

        /// <summary>Whether any column (property, state or target) carries the name.</summary>
        private bool IsNameTaken(string name)
        {
            return G(name) != null || FindState(name) != null || targets.GetTargetFromName(name) != null;
        }

        /// <summary>The name if no column carries it yet, else its first free numbered variant.</summary>
        public string GetUniqueName(string name)
        {
            if (!string.IsNullOrEmpty(name) && !IsNameTaken(name))
            {
                return name;
            }
            return NameValidator.MakeUniqueName(name, IsNameTaken);
        }

        /// <summary>Whether no column (property, state or target) carries the name yet.</summary>
        public bool IsValidIdentifier(string name, ref string message)
        {
            return NameValidator.TryValidateUniqueName(name, ref message, FindColumnByName);
        }

        private global::PropertyGrid.IGridObject FindColumnByName(string name)
        {
            return (global::PropertyGrid.IGridObject)G(name) ?? (global::PropertyGrid.IGridObject)FindState(name) ?? targets.GetTargetFromName(name);
        }

        /// <summary>Whether the property column is the table's key.</summary>
        public bool J(PropertyDefinition property)
        {
            return property != null && keyProperty == property;
        }

        public bool IsKeyProperty(PropertyDefinition property)
        {
            return J(property);
        }

        public bool IsKeyColumn(PropertyDefinition property) => J(property);

        public bool HasKeyColumn(PropertyDefinition property) => J(property);

        public bool IsKeyCandidate(PropertyDefinition property) => J(property);

        /// <summary>Whether the property column is one of the table's foreign keys (a reference to another table's rows).</summary>
        public bool IsReferenceColumn(PropertyDefinition property)
        {
            return property is ForeignKeyProperty && HasProperty(property);
        }

        public void SetKeyProperty(PropertyDefinition property)
        {
            keyProperty = property;
        }

        /// <summary>The key column, whose text names each row; null when the table has no key.</summary>
        public PropertyDefinition GetKeyProperty() => keyProperty;

        /// <summary>Whether rows are found by the key column's values (the table has a key).</summary>
        public bool IsIndexed() => keyProperty != null;

        /// <summary>The columns rows are found by: the key column, if the table has one.</summary>
        public List<PropertyDefinition> GetIndexedPropertyDefinitions()
        {
            List<PropertyDefinition> columns = new List<PropertyDefinition>();
            if (keyProperty != null)
            {
                columns.Add(keyProperty);
            }
            return columns;
        }

        /// <summary>The key column's index among the property columns; -1 when the table has no key (no table index).</summary>
        public int GetKeyPropertyIndex()
        {
            return keyProperty == null ? -1 : properties.IndexOf(keyProperty);
        }

        public int GetIndex() => GetKeyPropertyIndex();

        /// <summary>Drops the key, if that property is it.</summary>
        public void ClearKeyProperty(PropertyDefinition property)
        {
            if (keyProperty == property)
            {
                keyProperty = null;
            }
        }

        /// <summary>The key state column, or null when the table has none.</summary>
        public StateVariable2 GetKeyState()
        {
            return keyState;
        }

        /// <summary>Makes the state column the table's key (in place of any other).</summary>
        /// <summary>
        /// Whether the state can be a table's key state: a one-valued plain real or integer state,
        /// or a string state, the kinds the table checks a key value against when it adds a row.
        /// </summary>
        public static bool Supports(StateVariable2 state)
        {
            if (state == null || state.GetDimensions() != 0)
            {
                return false;
            }
            if (state.GetType() == typeof(StringStateDefinition))
            {
                return true;
            }
            return state.GetType() == typeof(StateVariable2) && (state.DataType == Dorvetec.DorvetecEnums.NumericDataType.Real || state.DataType == Dorvetec.DorvetecEnums.NumericDataType.Integer);
        }

        public void SetKeyState(StateVariable2 state)
        {
            keyState = state;
        }

        /// <summary>Drops the key, if that state is it.</summary>
        public void ClearKeyState(StateVariable2 state)
        {
            if (keyState == state)
            {
                keyState = null;
            }
        }

        /// <summary>Whether the state column is the table's key.</summary>
        public bool b(StateVariable2 state)
        {
            return state != null && GetKeyState() == state;
        }

        public bool IsKeyState(StateVariable2 state) => b(state);

        /// <summary>Whether the state is the table's key state, as the set-as-key toggle shows it checked.</summary>
        public bool CanAddTypeProperty(StateVariable2 state) => b(state);

        public bool HasKeyState(StateVariable2 state) => b(state);

        public StateVariable2 GetKeyColumn() => GetKeyState();

        /// <summary>The state the table is keyed by; the set-as-key toggle is off for any other state while one is.</summary>
        public StateVariable2 GetBoundState() => GetKeyState();

        public bool HasNoKey() => GetKeyState() == null;

        /// <summary>Whether the table has a key column (rows added at run time must then give a key value).</summary>
        public bool Ba() => GetKeyColumn() != null;

        /// <summary>Adds a property column at the end; the table definition gives each row a value of it and tells the table (A).</summary>
        public void AddPropertyDefinition(PropertyDefinition property)
        {
            properties.a(properties.Count, property, null);
        }

        public void AddProperty(PropertyDefinition property) => AddPropertyDefinition(property);

        public void G(PropertyDefinition property) => AddPropertyDefinition(property);

        /// <summary>A property column was inserted in the definition's column set; the table adds its values and tells its bindings.</summary>
        public void OnPropertyInserted(PropertyDefinition property, int index)
        {
            property.HXb = owner;
            owner?.OnRecordAddedAt(property, index);
        }

        /// <summary>A property column was removed from the definition's column set; its settings and key go with it.</summary>
        public void OnPropertyRemoved(PropertyDefinition property)
        {
            propertySettings.Remove(property);
            ClearKeyProperty(property);
            property.HXb = null;
            owner?.OnRecordRemoved(property);
        }

        /// <summary>A property column was renamed; the table passes the old name on to its model and bindings.</summary>
        public void OnPropertyRenamed(PropertyDefinition property, string oldName)
        {
            owner?.OnAttributeChanged(property, oldName);
        }

        /// <summary>A property column was moved in the definition's column set; the table's views and bindings are told.</summary>
        public void OnPropertyMoved(PropertyDefinition property)
        {
            owner?.OnRecordInserted(property);
        }

        /// <summary>A property column's display name changed.</summary>
        public void OnPropertyDisplayNameChanged(PropertyDefinition property)
        {
            owner?.OnRecordChanged(property);
        }

        /// <summary>A property column's display format changed.</summary>
        public void OnPropertyFormatChanged(PropertyDefinition property)
        {
            owner?.OnRecordValidated(property);
        }

        /// <summary>A property column's compile options changed; the table drops the rows it cached for the column.</summary>
        public void OnPropertyCompileOptionsChanged(PropertyDefinition property)
        {
            owner?.OnRecordUpdated(property);
        }

        /// <summary>Drops every property column with its settings; state columns and targets stay.</summary>
        public void Clear()
        {
            foreach (PropertyDefinition property in properties.GetItems().ToArray())
            {
                properties.a(properties.IndexOf(property), null, false);
            }
            propertySettings.Clear();
            keyProperty = null;
        }

        public void AddState(StateVariable2 state)
        {
            InsertState(state, states.Count);
        }

        /// <summary>Inserts a state column; the table adds its values and tells its bindings.</summary>
        public void InsertState(StateVariable2 state, int index)
        {
            states.Insert(index, state);
            Renumber();
            stateDefinition?.GetStates().Insert(index, state);
            owner?.OnColumnAddedAt(state, index);
        }

        /// <summary>
        /// Removes a state column; the table drops its values and tells its bindings. The state
        /// returned holds the column's settings and whether it was the key, for InsertState.
        /// </summary>
        public object RemoveState(StateVariable2 state)
        {
            if (!states.Remove(state))
            {
                return null;
            }
            stateSettings.TryGetValue(state, out StateSettings settings);
            RemovedState removed = new RemovedState(settings, b(state));
            stateSettings.Remove(state);
            ClearKeyState(state);
            stateDefinition?.GetStates().Remove(state);
            Renumber();
            owner?.OnColumnRemoved(state);
            return removed;
        }

        /// <summary>Puts a removed state column back at the index with the settings and key it had.</summary>
        public void InsertState(StateVariable2 state, int index, object removedState)
        {
            InsertState(state, Math.Max(0, Math.Min(index, states.Count)));
            if (removedState is RemovedState removed)
            {
                if (removed.Settings != null)
                {
                    stateSettings[state] = removed.Settings;
                }
                if (removed.WasKey)
                {
                    SetKeyState(state);
                }
            }
        }

        /// <summary>Puts the new state column in the old one's place, with the settings and key the old one had.</summary>
        public void A(StateVariable2 oldState, StateVariable2 newState)
        {
            int index = states.IndexOf(oldState);
            if (index == -1)
            {
                return;
            }
            InsertState(newState, index, RemoveState(oldState));
        }

        private sealed class RemovedState
        {
            public RemovedState(StateSettings settings, bool wasKey)
            {
                Settings = settings;
                WasKey = wasKey;
            }

            public StateSettings Settings { get; }

            public bool WasKey { get; }
        }

        /// <summary>A state column's definition was renamed; the table passes the old name on to its model, bindings and rows.</summary>
        public void OnStateDefinitionRenamed(StateVariable2 state, string oldName)
        {
            owner?.OnColumnChanged(state, oldName);
        }

        /// <summary>Moves a state column to a new index; the other columns close up.</summary>
        public void MoveState(int index, StateVariable2 state)
        {
            int oldIndex = states.IndexOf(state);
            if (states.Remove(state))
            {
                int newIndex = Math.Max(0, Math.Min(index, states.Count));
                states.Insert(newIndex, state);
                Renumber();
                stateDefinition?.GetStates().Move(oldIndex, newIndex);
            }
        }

        /// <summary>Moves a property column to a new index; the other columns close up.</summary>
        public void MoveProperty(int index, PropertyDefinition property)
        {
            int oldIndex = properties.IndexOf(property);
            if (oldIndex >= 0)
            {
                int newIndex = Math.Max(0, Math.Min(index, properties.Count - 1));
                properties.A(oldIndex, newIndex);
                definition.NotifyPropertyMoved(properties, oldIndex, newIndex);
            }
        }

        /// <summary>A state's IntegerValue is its index among the state columns.</summary>
        private void Renumber()
        {
            for (int index = 0; index < states.Count; index++)
            {
                states[index].IntegerValue = index;
            }
        }

        #endregion

        #region Parent object changes

        /// <summary>
        /// A change to an object the table's parent holds is passed on to the state columns and
        /// the targets, each of which updates what refers to it.
        /// </summary>
        private void ForEachListener(Action<global::PropertyGrid.IParentObjectListener> action)
        {
            foreach (StateVariable2 state in states.ToArray())
            {
                action(state);
            }
            foreach (TableTarget target in targets.ToArray<TableTarget>())
            {
                action(target);
            }
        }

        public void Refresh(global::PropertyGrid.ReferenceKind kind)
        {
            ForEachListener(listener => listener.Refresh(kind));
        }

        public void UpdateForParentObjectPropertyChange(global::App.Model.PropertyDefinition property, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectPropertyChange(property, change));
        }

        public void UpdateForParentObjectStateChange(global::App.Model.StateVariable2 state, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectStateChange(state, change));
        }

        public void UpdateForParentObjectEventChange(global::App.FunctionBases.EventDefinition eventDefinition, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectEventChange(eventDefinition, change));
        }

        public void UpdateForParentObjectMemberElementChange(global::App.Elements.Element element, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectMemberElementChange(element, change));
        }

        public void UpdateForParentObjectListChange(global::App.Properties.ListDefinition list, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectListChange(list, change));
        }

        public void UpdateForParentObjectListTupleChange(global::App.Properties.ListDefinition list, global::App.Model.TableRow tuple, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectListTupleChange(list, tuple, change));
        }

        public void UpdateForParentObjectTableChange(global::App.Tables.Table2 table, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableChange(table, change));
        }

        public void UpdateForParentObjectTableColumnChange(global::App.Tables.Table2 table, global::App.Model.PropertyDefinition column, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableColumnChange(table, column, change));
        }

        public void UpdateForParentObjectTableKeyChange(global::App.Tables.Table2 table, global::App.Model.TableRow key, global::App.Model.PropertyInstance keyInfo, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTableKeyChange(table, key, keyInfo, change));
        }

        public void UpdateForParentObjectWorkScheduleChange(global::App.Experimentation.WorkSchedule schedule, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectWorkScheduleChange(schedule, change));
        }

        public void UpdateForParentObjectDayPatternChange(global::AutoCompleteProviders.DayPattern2 dayPattern, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectDayPatternChange(dayPattern, change));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(global::ValueProviders.ChangeoverMatrix2 matrix, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, change));
        }

        public void UpdateForParentObjectLookupTableChange(global::AutoCompleteProviders.UserFunctionTable lookupTable, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectLookupTableChange(lookupTable, change));
        }

        public void UpdateForParentObjectRateTableChange(global::AutoCompleteProviders.RateTable rateTable, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectRateTableChange(rateTable, change));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(global::App.FunctionBases.NeuralNetworkModel model, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectNeuralNetworkModelChange(model, change));
        }

        public void UpdateForParentObjectTokenDefinitionChange(global::App.Tokens.TokenDefinition token, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTokenDefinitionChange(token, change));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(global::App.Facility.FacilityModel library, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectLibraryDefinitionChange(library, change));
        }

        public void UpdateForParentObjectTransferPointChange(global::App.Elements.ExternalNode node, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectTransferPointChange(node, change));
        }

        public void UpdateForParentObjectExpressionFunctionChange(global::ValueProviders.ExpressionFunctionItem function, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectExpressionFunctionChange(function, change));
        }

        public void UpdateForParentObjectInputParameterChange(global::ValueProviders.InputParameter2 parameter, global::PropertyGrid.ChangeKind change)
        {
            ForEachListener(listener => listener.UpdateForParentObjectInputParameterChange(parameter, change));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            ForEachListener(listener => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
        }

        public void CollectReferencedObjects(global::PropertyGrid.IReferenceCollector collector)
        {
            ForEachListener(listener => listener.CollectReferencedObjects(collector));
        }

        #endregion

        #region Visiting columns

        public void ForEach(Action<PropertyDefinition> action)
        {
            foreach (PropertyDefinition property in properties.GetItems().ToArray())
            {
                action(property);
            }
        }

        public void ForEach(Action<StateVariable2> action)
        {
            foreach (StateVariable2 state in states.ToArray())
            {
                action(state);
            }
        }

        public void ForEachProperty(Action<PropertyDefinition> action) => ForEach(action);

        public void ForEachColumn(Action<PropertyDefinition> action) => ForEach(action);

        public void ForEachState(Action<StateVariable2> action) => ForEach(action);

        /// <summary>The foreign key columns, in column order.</summary>
        public IEnumerable<ForeignKeyProperty> GetForeignKeys() => properties.OfType<ForeignKeyProperty>();

        public bool HasForeignKeys() => GetForeignKeys().Any();

        public void A(Action<PropertyDefinition> action)
        {
            ForEach(action);
        }

        public void A(Action<StateVariable2> action)
        {
            ForEach(action);
        }

        public void A(Action<ForeignKeyProperty> action)
        {
            foreach (ForeignKeyProperty key in properties.OfType<ForeignKeyProperty>().ToArray())
            {
                action(key);
            }
        }

        public void A(Action<TableKeyProperty> action)
        {
            foreach (TableKeyProperty key in states.OfType<TableKeyProperty>().ToArray())
            {
                action(key);
            }
        }

        public void A(Action<TableTarget> action)
        {
            foreach (TableTarget target in targets.ToArray<TableTarget>())
            {
                action(target);
            }
        }

        public void ForEachTarget(Action<TableTarget> action) => A(action);

        public void ForEach(Action<TableTarget> action) => A(action);

        /// <summary>Visits every column the table's row list shows.</summary>
        public void A(Action<PropertyDescriptor> action)
        {
            IBindingList rows = owner?.GetNameStore().d();
            if (rows == null)
            {
                return;
            }
            foreach (PropertyDescriptor descriptor in ListBindingHelper.GetListItemProperties(rows))
            {
                action(descriptor);
            }
        }

        /// <summary>
        /// The row list's columns for a state: its stored (initial) value and its plan (current)
        /// value.
        /// </summary>
        public static void A(StateVariable2 state, IUnitContext units, Action<PropertyDescriptor> add)
        {
            add(new PrimaryValueDescriptor(state, units));
            add(new PlanValueDescriptor(state, units));
        }

        #endregion

        #region Column settings

        /// <summary>Raised when a column is hidden (false to true) or shown again (true to false).</summary>
        public void A(Action<PropertyDescriptor, bool, bool> handler)
        {
            hiddenToggled += handler;
        }

        public void a(Action<PropertyDescriptor, bool, bool> handler)
        {
            hiddenToggled -= handler;
        }

        public void SubscribeToggled(Action<PropertyDescriptor, bool, bool> handler) => A(handler);

        public void UnsubscribeToggled(Action<PropertyDescriptor, bool, bool> handler) => a(handler);

        /// <summary>Raised after a property column is shown in or taken out of the Gantt views (whether it was shown, whether it is).</summary>
        public void AddVisibilityChangedHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            ganttVisibilityChanged += handler;
        }

        public void RemoveVisibilityChangedHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            ganttVisibilityChanged -= handler;
        }

        /// <summary>Raised before a property column is shown in or taken out of the Gantt views (whether it is shown, whether it will be).</summary>
        public void AddVisibilityChangingHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            ganttVisibilityChanging += handler;
        }

        public void RemoveVisibilityChangingHandler(Action<PropertyDescriptor, bool, bool> handler)
        {
            ganttVisibilityChanging -= handler;
        }

        /// <summary>Raised when a column turns editable or read-only.</summary>
        public void B(Action<PropertyDescriptor, bool, bool> handler)
        {
            flagChanged += handler;
        }

        public void b(Action<PropertyDescriptor, bool, bool> handler)
        {
            flagChanged -= handler;
        }

        /// <summary>The element the column set is saved in, inside the table's element.</summary>
        private const string SchemaElementName = "Schema";

        /// <summary>
        /// Writes the column set: the key columns' names, the property columns as their definitions
        /// save themselves, the state columns and the targets, in column order.
        /// </summary>
        public void A(System.Xml.XmlWriter writer, XmlWriteContext context)
        {
            writer.WriteStartElement(SchemaElementName);
            XmlHelper.B(writer, "KeyProperty", keyProperty?.Name);
            XmlHelper.B(writer, "KeyState", keyState?.Name);
            properties.WriteXml(writer, context, null, false);
            if (states.Count > 0)
            {
                writer.WriteStartElement("States");
                foreach (StateVariable2 state in states)
                {
                    state.WriteXml(writer, context);
                }
                writer.WriteEndElement();
            }
            if (targets.Count > 0)
            {
                writer.WriteStartElement("Targets");
                foreach (TableTarget target in targets)
                {
                    target.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            WriteColumnSettings(writer);
            writer.WriteEndElement();
        }

        /// <summary>Writes each column's view and import settings under the column's name.</summary>
        private void WriteColumnSettings(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("ColumnSettings");
            foreach (KeyValuePair<PropertyDefinition, PropertySettings> pair in propertySettings)
            {
                writer.WriteStartElement("Column");
                XmlHelper.a(writer, "Name", pair.Key.Name);
                XmlHelper.A(writer, "Hidden", pair.Value.Hidden);
                XmlHelper.A(writer, "Editable", pair.Value.Editable);
                XmlHelper.A(writer, "VisibleInGanttViews", pair.Value.Imported);
                XmlHelper.A(writer, "EditableInGanttViews", pair.Value.Source);
                XmlHelper.a(writer, "CategoryNameInGanttViews", pair.Value.OwnerName);
                XmlHelper.A(writer, "VisibleInTargetViews", pair.Value.Named);
                XmlHelper.A(writer, "Binding", pair.Value.Binding);
                writer.WriteEndElement();
            }
            foreach (KeyValuePair<StateVariable2, StateSettings> pair in stateSettings)
            {
                writer.WriteStartElement("StateColumn");
                XmlHelper.a(writer, "Name", pair.Key.Name);
                XmlHelper.A(writer, "PlanHidden", pair.Value.PlanHidden);
                XmlHelper.A<KeepValuesBetweenRunsOption>(writer, "KeepValuesBetweenRuns", pair.Value.KeepValues);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads the settings WriteColumnSettings wrote onto the columns of those names (read before them).</summary>
        private bool ReadColumnSettings(System.Xml.XmlReader reader)
        {
            return XmlHelper.A(reader, "ColumnSettings", null, child =>
                XmlHelper.A(child, "Column", element =>
                {
                    PropertyDefinition property = G(element.GetAttribute("Name"));
                    if (property == null)
                    {
                        return;
                    }
                    PropertySettings settings = SettingsOf(property);
                    XmlHelper.A(element, "Hidden", (bool value) => settings.Hidden = value);
                    XmlHelper.A(element, "Editable", (bool value) => settings.Editable = value);
                    XmlHelper.A(element, "VisibleInGanttViews", (bool value) => settings.Imported = value);
                    XmlHelper.A(element, "EditableInGanttViews", (bool value) => settings.Source = value);
                    XmlHelper.A(element, "CategoryNameInGanttViews", (string value) => settings.OwnerName = value ?? string.Empty);
                    XmlHelper.A(element, "VisibleInTargetViews", (bool value) => settings.Named = value);
                    XmlHelper.A(element, "Binding", (bool value) => settings.Binding = value);
                }, null)
                || XmlHelper.A(child, "StateColumn", element =>
                {
                    StateVariable2 state = FindState(element.GetAttribute("Name"));
                    if (state == null)
                    {
                        return;
                    }
                    StateSettings settings = SettingsOf(state);
                    XmlHelper.A(element, "PlanHidden", (bool value) => settings.PlanHidden = value);
                    XmlHelper.A(element, "KeepValuesBetweenRuns", (KeepValuesBetweenRunsOption value) => settings.KeepValues = value);
                }, null));
        }

        /// <summary>
        /// Reads the column set A wrote (the reader is on its element), after the columns held; false
        /// when the reader is on another element.
        /// </summary>
        public bool ReadElement(System.Xml.XmlReader reader, AddInContexts.LoadContext context)
        {
            string keyPropertyName = null;
            string keyStateName = null;
            bool read = XmlHelper.A(reader, SchemaElementName, element =>
            {
                keyPropertyName = element.GetAttribute("KeyProperty");
                keyStateName = element.GetAttribute("KeyState");
            }, child => ReadSchemaChild(child, context));
            if (!read)
            {
                return false;
            }
            foreach (PropertyDefinition property in properties)
            {
                property.HXb = owner;
            }
            if (!string.IsNullOrEmpty(keyPropertyName) && G(keyPropertyName) != null)
            {
                SetKeyProperty(G(keyPropertyName));
            }
            if (!string.IsNullOrEmpty(keyStateName) && FindState(keyStateName) != null)
            {
                SetKeyState(FindState(keyStateName));
            }
            return true;
        }

        private bool ReadSchemaChild(System.Xml.XmlReader reader, AddInContexts.LoadContext context)
        {
            if (properties.ReadXml(reader, context, null, false))
            {
                return true;
            }
            if (XmlHelper.A(reader, "States", null, stateReader =>
            {
                // The state is read into the table's state definition, whose states the state
                // columns are, and then taken as the next column.
                StateVariable2 state = StateVariable2.ReadState(stateReader, context, GetStateDefinition());
                if (state == null)
                {
                    return false;
                }
                states.Insert(states.Count, state);
                Renumber();
                owner?.OnColumnAddedAt(state, states.Count - 1);
                return true;
            }))
            {
                return true;
            }
            if (ReadColumnSettings(reader))
            {
                return true;
            }
            return XmlHelper.A(reader, "Targets", null, targetReader =>
            {
                TableTarget target = TableTarget.CreateFromXml(targetReader, context, owner);
                if (target == null)
                {
                    return false;
                }
                targets.Insert(targets.Count, target);
                return true;
            });
        }

        /// <summary>Raised when a property column is put in another category of the Gantt views (the old and the new category name).</summary>
        public void AddCategoryRenamedHandler(Action<PropertyDescriptor, string, string> handler)
        {
            categoryRenamed += handler;
        }

        public void RemoveCategoryRenamedHandler(Action<PropertyDescriptor, string, string> handler)
        {
            categoryRenamed -= handler;
        }

        /// <summary>What names the run spaces of the table's states: the table itself (GetHierarchicalName).</summary>
        public ElementCollection GetNameResolver() => this;

        /// <summary>The name a run space of the table's states goes by: the table's name under the object that runs it.</summary>
        public string GetHierarchicalName(global::App.Facility.ObjectRunSpace parent, global::App.Elements.ElementRunSpace element)
        {
            string name = GetTable().Name;
            if (parent == null || ((global::App.Elements.ElementRunSpace)parent).IsRoot())
            {
                return name;
            }
            return parent.HierarchicalName + "." + name;
        }

        private PropertySettings SettingsOf(PropertyDefinition property)
        {
            if (!propertySettings.TryGetValue(property, out PropertySettings settings))
            {
                settings = new PropertySettings();
                propertySettings.Add(property, settings);
            }
            return settings;
        }

        private StateSettings SettingsOf(StateVariable2 state)
        {
            if (!stateSettings.TryGetValue(state, out StateSettings settings))
            {
                settings = new StateSettings();
                stateSettings.Add(state, settings);
            }
            return settings;
        }

        /// <summary>The column the table's row list shows for a property, or null.</summary>
        private PropertyDescriptor DescriptorOf(PropertyDefinition property)
        {
            IBindingList rows = owner?.GetNameStore().d();
            return rows == null ? null : ListBindingHelper.GetListItemProperties(rows).Find(property.Name, true);
        }

        /// <summary>Whether the property column is hidden in the table's view.</summary>
        public bool IsPropertyHidden(PropertyDefinition property)
        {
            return SettingsOf(property).Hidden;
        }

        public void SetPropertyHidden(PropertyDefinition property, bool hidden)
        {
            PropertySettings settings = SettingsOf(property);
            bool old = settings.Hidden;
            settings.Hidden = hidden;
            if (old != hidden)
            {
                hiddenToggled?.Invoke(DescriptorOf(property), old, hidden);
            }
        }

        /// <summary>Whether the property column's values can be edited in the table's view.</summary>
        public bool IsPropertyEditable(PropertyDefinition property)
        {
            return SettingsOf(property).Editable;
        }

        public void SetPropertyEditable(PropertyDefinition property, bool editable)
        {
            PropertySettings settings = SettingsOf(property);
            bool old = settings.Editable;
            settings.Editable = editable;
            if (old != editable)
            {
                flagChanged?.Invoke(DescriptorOf(property), old, editable);
            }
        }

        public bool IsShownInGantt(PropertyDefinition property)
        {
            return SettingsOf(property).Imported;
        }

        /// <summary>Shows the property column in the Gantt views or takes it out of them.</summary>
        public void SetShownInGantt(PropertyDefinition property, bool value)
        {
            PropertySettings settings = SettingsOf(property);
            bool old = settings.Imported;
            if (old == value)
            {
                return;
            }
            ganttVisibilityChanging?.Invoke(new ColumnPropertyDescriptor(property), old, value);
            settings.Imported = value;
            ganttVisibilityChanged?.Invoke(new ColumnPropertyDescriptor(property), old, value);
        }

        public bool o(PropertyDefinition property)
        {
            return SettingsOf(property).Source;
        }

        public void C(PropertyDefinition property, bool value)
        {
            SettingsOf(property).Source = value;
        }

        public string GetGanttCategory(PropertyDefinition property)
        {
            return SettingsOf(property).OwnerName;
        }

        /// <summary>Puts the property column in the named category of the Gantt views.</summary>
        public void SetGanttCategory(PropertyDefinition property, string value)
        {
            PropertySettings settings = SettingsOf(property);
            string old = settings.OwnerName;
            settings.OwnerName = value ?? string.Empty;
            if (old != settings.OwnerName)
            {
                categoryRenamed?.Invoke(new ColumnPropertyDescriptor(property), old, settings.OwnerName);
            }
        }

        public bool n(PropertyDefinition property)
        {
            return SettingsOf(property).Named;
        }

        public void B(PropertyDefinition property, bool value)
        {
            SettingsOf(property).Named = value;
        }

        public bool k(PropertyDefinition property)
        {
            return SettingsOf(property).Binding;
        }

        public void j(PropertyDefinition property)
        {
            SettingsOf(property).Binding = true;
        }

        public void K(PropertyDefinition property)
        {
            SettingsOf(property).Binding = false;
        }

        /// <summary>Whether the state's plan column is hidden in the table's view.</summary>
        public bool IsPlanHidden(StateVariable2 state)
        {
            return SettingsOf(state).PlanHidden;
        }

        public void SetPlanHidden(StateVariable2 state, bool hidden)
        {
            StateSettings settings = SettingsOf(state);
            bool old = settings.PlanHidden;
            settings.PlanHidden = hidden;
            if (old != hidden)
            {
                hiddenToggled?.Invoke(new PlanValueDescriptor(state, (IUnitContext)owner?.Parent?.Runtime), old, hidden);
            }
        }

        /// <summary>Whether the state's values are kept from one run to the next.</summary>
        public KeepValuesBetweenRunsOption GetKeepValuesOption(StateVariable2 state)
        {
            return SettingsOf(state).KeepValues;
        }

        public void SetKeepValuesOption(StateVariable2 state, KeepValuesBetweenRunsOption option)
        {
            SettingsOf(state).KeepValues = option;
        }

        /// <summary>Whether any state column keeps its values from one run to the next (a nested table then clears only the others).</summary>
        public bool KeepsAnyStateValues()
        {
            return states.Any(state => GetKeepValuesOption(state) != default(KeepValuesBetweenRunsOption));
        }

        /// <summary>Whether any state column keeps its values with that option.</summary>
        public bool A(KeepValuesBetweenRunsOption option)
        {
            return states.Any(state => GetKeepValuesOption(state) == option);
        }

        private sealed class PropertySettings
        {
            public bool Hidden;

            public bool Editable = true;

            public bool Imported;

            public bool Source;

            public string OwnerName = string.Empty;

            public bool Named;

            public bool Binding;
        }

        private sealed class StateSettings
        {
            public bool PlanHidden;

            public KeepValuesBetweenRunsOption KeepValues = KeepValuesBetweenRunsOption.Never;
        }

        #endregion

        /// <summary>Columns of one kind, in column order.</summary>
        internal class ColumnList<T> : IReadOnlyList<T> where T : class
        {
            private readonly List<T> items = new List<T>();

            public int Count => items.Count;

            public T this[int index] => items[index];

            public List<T>.Enumerator a()
            {
                return items.GetEnumerator();
            }

            public IReadOnlyList<T> GetItems()
            {
                return this;
            }

            /// <summary>The columns themselves, to look one up by name (Find).</summary>
            public ColumnList<T> GetVariables() => this;

            public bool Contains(T item)
            {
                return items.Contains(item);
            }

            public int IndexOf(T item)
            {
                return items.IndexOf(item);
            }

            /// <summary>The column of that name, or null; names compare as the model compares them.</summary>
            public T A(string name, RuleOrigin origin)
            {
                return Find(name);
            }

            public T FindProperty(string name, RuleOrigin origin) => A(name, origin);

            public T Find(string name, RuleOrigin origin) => A(name, origin);

            internal T Find(string name)
            {
                return items.FirstOrDefault(item => NameComparer.AreEqual(NameOf(item), name));
            }

            private static string NameOf(T item)
            {
                return item is PropertyDefinition property ? property.Name : (item as StateVariable2)?.Name;
            }

            internal void Add(T item)
            {
                items.Add(item);
            }

            internal void Insert(int index, T item)
            {
                items.Insert(index, item);
            }

            internal bool Remove(T item)
            {
                return items.Remove(item);
            }

            public IEnumerator<T> GetEnumerator()
            {
                return items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>The table's targets, in order, with lookups by index and name.</summary>
        /// <summary>
        /// A property column as the plan views and add-ins see a table column: the property's
        /// definition, whether it is the table's key, and its planning settings, which are the
        /// table's settings for the column in the tables, the Gantt views and the target views.
        /// Two views of the same column are equal.
        /// </summary>
        internal sealed class TableColumn : GalteZa.ITableColumn, GalteZa.ITableColumnPlanningSettings
        {
            private readonly ElementCollection columns;

            private readonly PropertyDefinition property;

            public TableColumn(ElementCollection columns, PropertyDefinition property)
            {
                this.columns = columns;
                this.property = property;
            }

            public PropertyDefinition GetProperty() => property;

            public string Name => property.Name;

            public string Description
            {
                get => property.Description;
                set => property.Description = value;
            }

            public bool Required
            {
                get => property.Required;
                set => property.Required = value;
            }

            public string DisplayName
            {
                get => property.DisplayName;
                set => property.DisplayName = value;
            }

            public string DefaultString
            {
                get => property.DefaultString;
                set => property.DefaultString = value;
            }

            public string GetDefaultString(GalteZa.IPropertyDefinitions context) => property.GetDefaultString(context);

            public void SetDefaultString(GalteZa.IPropertyDefinitions context, string defaultString) => property.SetDefaultString(context, defaultString);

            public string CategoryName
            {
                get => property.CategoryName;
                set => property.CategoryName = value;
            }

            public string ParentPropertyName
            {
                get => property.ParentPropertyName;
                set => property.ParentPropertyName = value;
            }

            public bool Visible
            {
                get => property.Visible;
                set => property.Visible = value;
            }

            public string SwitchPropertyName
            {
                get => property.SwitchPropertyName;
                set => property.SwitchPropertyName = value;
            }

            public string SwitchValues
            {
                get => property.SwitchValues;
                set => property.SwitchValues = value;
            }

            public bool IsKey
            {
                get => columns.J(property);
                set
                {
                    if (value)
                    {
                        columns.SetKeyProperty(property);
                    }
                    else
                    {
                        columns.ClearKeyProperty(property);
                    }
                }
            }

            public GalteZa.ITableColumnPlanningSettings PlanningSettings => this;

            public bool VisibleInTables
            {
                get => !columns.IsPropertyHidden(property);
                set => columns.SetPropertyHidden(property, !value);
            }

            public bool EditableInTables
            {
                get => columns.IsPropertyEditable(property);
                set => columns.SetPropertyEditable(property, value);
            }

            public string CategoryNameInTables
            {
                get => property.CategoryName;
                set => property.CategoryName = value;
            }

            public bool VisibleInGanttViews
            {
                get => columns.IsShownInGantt(property);
                set => columns.SetShownInGantt(property, value);
            }

            public bool EditableInGanttViews
            {
                get => columns.o(property);
                set => columns.C(property, value);
            }

            public string CategoryNameInGanttViews
            {
                get => columns.GetGanttCategory(property);
                set => columns.SetGanttCategory(property, value);
            }

            public bool VisibleInTargetViews
            {
                get => columns.n(property);
                set => columns.B(property, value);
            }

            public override bool Equals(object obj)
            {
                return obj is TableColumn other && ReferenceEquals(other.property, property);
            }

            public override int GetHashCode()
            {
                return property.GetHashCode();
            }
        }

        internal class TargetList : IReadOnlyList<TableTarget>, GalteZa.ITableTargets
        {
            private readonly BindingList<TableTarget> items = new BindingList<TableTarget>();

            private readonly ElementCollection columns;

            public TargetList(ElementCollection columns)
            {
                this.columns = columns;
            }

            /// <summary>A target's name must be free among all the table's columns (see ElementCollection.IsValidIdentifier).</summary>
            public bool IsValidIdentifier(string name, ref string message)
            {
                return columns.IsValidIdentifier(name, ref message);
            }

            public int Count => items.Count;

            public TableTarget this[int index] => items[index];

            GalteZa.ITarget GalteZa.IDorvetecCollection<GalteZa.ITarget>.this[int index] => items[index];

            IEnumerator<GalteZa.ITarget> IEnumerable<GalteZa.ITarget>.GetEnumerator() => items.Cast<GalteZa.ITarget>().GetEnumerator();

            /// <summary>The targets as a list that bound views follow.</summary>
            public BindingList<TableTarget> GetBindingList()
            {
                return items;
            }

            internal void Insert(int index, TableTarget target)
            {
                items.Insert(index, target);
            }

            internal void RemoveAt(int index)
            {
                items.RemoveAt(index);
            }

            /// <summary>The target at an index.</summary>
            public TableTarget A(int index)
            {
                return items[index];
            }

            /// <summary>Whether the target is one of the table's targets.</summary>
            public bool B(TableTarget target)
            {
                return items.Contains(target);
            }

            public int IndexOf(TableTarget target)
            {
                return items.IndexOf(target);
            }

            public TableTarget GetTargetFromName(string name)
            {
                return items.FirstOrDefault(target => NameComparer.AreEqual(target.Name, name));
            }

            public TableTarget FindByName(string name)
            {
                return GetTargetFromName(name);
            }

            public IEnumerator<TableTarget> GetEnumerator()
            {
                return items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
