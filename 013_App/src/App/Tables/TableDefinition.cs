/*
 * Defines a table as a property-grid context whose first definition is a hidden, optional
 * repeating "TableData" group; that group's child definitions are the table's columns. When a
 * column is inserted, removed or moved in that group, every row of the owner table changes at the
 * same slot so that cells stay in step with columns. The engine is told next, and the base class
 * last. The engine comes from SetEngine, and the row updates do nothing while there is no engine
 * or no owner table.
 */
using AgentStatistics;
using App.Expressions2;
using App.Model;
using App.Properties;
using Dorvetec;
using System.Collections.Generic;
using Targets;

namespace App.Tables
{
    internal class TableDefinition : PropertyGridContext
    {
        private ElementCollection engine;

        #region Constructors.
        public TableDefinition(ModelContext Context) : base("Table", Context)
        {
            // TableGroup reads the first definition of Bw(), so TableData must stay the first
            // definition added here.
            RepeatingPropertyDefinition TableData = new("TableData", this);
            Bw().Add(TableData);
            TableData.RequiredValue = false;
            TableData.SetLocalVisible(false, Bw());
        }
        #endregion

        #region Overridden Methods.
        public override ObjectInstance CreateInstance(string Name)
        {
            // TableGridBinder casts this result to TableEditor.
            return new TableEditor(this, Name);
        }

        public override PropertyDefinitionSet GetPropertyGroupDefinition(PropertyGroupClass GroupClass)
        {
            // The default group class stands for the column group.
            if (GroupClass == default)
            {
                return TableGroup;
            }
            return base.GetPropertyGroupDefinition(GroupClass);
        }

        public override void NotifyPropertyRemoved(PropertyDefinitionSet Set, PropertyDefinition Property, int Index, Dictionary<TableRow, IPropertyStringSource> Values)
        {
            // Rows change only for the column group, compared by reference; other sets go straight
            // to the base class.
            if (ReferenceEquals(Set, TableGroup))
            {
                ForEachRow(row => row.RemoveAt(Index));
                Engine.OnPropertyRemoved(Property);
            }
            base.NotifyPropertyRemoved(Set, Property, Index, Values);
        }

        public override void NotifyPropertyInserted(PropertyDefinitionSet Set, PropertyDefinition Property, int Index, Dictionary<TableRow, IPropertyStringSource> Values)
        {
            if (ReferenceEquals(Set, TableGroup))
            {
                ForEachRow(row => row.Insert(Index, Property.CreateInstance(row)));
                Engine.OnPropertyInserted(Property, Index);
            }
            base.NotifyPropertyInserted(Set, Property, Index, Values);
        }

        public override void NotifyPropertyMoved(PropertyDefinitionSet Set, int OldIndex, int NewIndex)
        {
            if (ReferenceEquals(Set, TableGroup))
            {
                // Cells [a,b,c,d,e] moved from index 1 to index 3 become [a,c,d,b,e]; the engine
                // is then given the definition that now sits at NewIndex.
                ForEachRow(row =>
                {
                    PropertyInstance value = row[OldIndex];
                    row.RemoveAt(OldIndex);
                    row.Insert(NewIndex, value);
                });
                Engine.OnPropertyMoved(Set[NewIndex]);
            }
            base.NotifyPropertyMoved(Set, OldIndex, NewIndex);
        }

        public override void NotifyPropertyDefinitionRenamed(PropertyDefinition Property, string OldName)
        {
            Engine.OnPropertyRenamed(Property, OldName);
            base.NotifyPropertyDefinitionRenamed(Property, OldName);
        }

        public override void NotifyPropertyDefinitionDisplayNameChanged(PropertyDefinition Property)
        {
            Engine.OnPropertyDisplayNameChanged(Property);
            base.NotifyPropertyDefinitionDisplayNameChanged(Property);
        }

        public override void NotifyPropertyDefinitionDisplayFormatChanged(PropertyDefinition Property)
        {
            Engine.OnPropertyFormatChanged(Property);
            base.NotifyPropertyDefinitionDisplayFormatChanged(Property);
        }

        public override void NotifyPropertyCompileOptionsChanged(PropertyDefinitionSet Set, PropertyDefinition Property)
        {
            if (Engine != null)
            {
                Engine.OnPropertyCompileOptionsChanged(Property);
            }
            base.NotifyPropertyCompileOptionsChanged(Set, Property);
        }

        public override void NotifyNumericPropertyDefaultUnitSubTypeChanged(NumericPropertyDefinition Property, PropertyDefinitionSet Set, int OldSubType, int NewSubType)
        {
            // The base class runs first; then each row's cell in the property's slot takes the new
            // sub-type through SetIntegerValue.
            base.NotifyNumericPropertyDefaultUnitSubTypeChanged(Property, Set, OldSubType, NewSubType);
            foreach (TableRow Row in Engine.GetOwnerTable().GetNameStore().d())
            {
                (Row[Property.dup] as NumericProperty).SetIntegerValue(NewSubType);
            }
        }
        #endregion

        /// <summary>The table's rows, whose values follow the columns slot for slot.</summary>
        private void ForEachRow(System.Action<TableRow> action)
        {
            // Before SetEngine is called, or while the engine has no owner table, the action never
            // runs.
            Table2 table = Engine?.GetOwnerTable();
            if (table == null)
            {
                return;
            }
            foreach (TableRow row in table.GetNameStore().d())
            {
                action(row);
            }
        }

        #region Accessors.
        internal PropertyDefinitionSet TableGroup
        {
            get
            {
                // The columns are the child definitions of the repeating TableData definition
                // added in the constructor.
                return (Bw()[0] as RepeatingPropertyDefinition).ChildDefinitions;
            }
        }

        internal ElementCollection Engine
        {
            get
            {
                return engine;
            }
        }

        internal void SetEngine(ElementCollection value)
        {
            engine = value;
        }
        #endregion
    }
}
