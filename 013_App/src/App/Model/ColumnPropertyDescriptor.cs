using System;
using System.ComponentModel;

namespace App.Model
{
    /// <summary>
    /// A grid column for one column of a table: the value of a row is the value of that row's
    /// property for the column.
    /// </summary>
    internal class ColumnPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDefinition column;

        private bool isReadOnly;

        private bool isFilterColumn;

        public ColumnPropertyDescriptor(PropertyDefinition column)
            : base(column.Name, null)
        {
            this.column = column;
        }

        /// <summary>
        /// A column shown under another name (a joined table's column in an inner-join view),
        /// marked as the filter column or read-only from the start.
        /// </summary>
        public ColumnPropertyDescriptor(PropertyDefinition column, string name, bool isFilterColumn, bool isReadOnly)
            : base(name, null)
        {
            this.column = column;
            this.isFilterColumn = isFilterColumn;
            this.isReadOnly = isReadOnly;
        }

        /// <summary>
        /// The table column this descriptor shows.
        /// </summary>
        public PropertyDefinition A()
        {
            return this.column;
        }

        public PropertyDefinition GetDefinition() => A();

        /// <summary>
        /// Marks the descriptor as the column that filters the view it is shown in.
        /// </summary>
        public void A(bool value)
        {
            this.isFilterColumn = value;
        }

        public void SetReadOnly(bool value)
        {
            this.isReadOnly = value;
        }

        public override Type ComponentType
        {
            get { return typeof(TableRow); }
        }

        public override bool IsReadOnly
        {
            get { return this.isReadOnly; }
        }

        public override Type PropertyType
        {
            get { return this.column.GetValueType(); }
        }

        /// <summary>
        /// The row's property for this column; null for a component that is not a row of a table
        /// holding the column.
        /// </summary>
        private PropertyInstance GetInstance(object component)
        {
            TableRow row = this.GetPropertyGroup(component);
            if (row == null)
            {
                return null;
            }
            int index = row.DefinitionSet.IndexOf(this.column);
            return index < 0 || index >= row.Count ? null : row[index];
        }

        /// <summary>
        /// The row whose property the column shows for a component: the component itself when it
        /// is a row.
        /// </summary>
        protected virtual TableRow GetPropertyGroup(object component)
        {
            return component as TableRow;
        }

        public override object GetValue(object component)
        {
            return this.GetInstance(component)?.GetObjectValue;
        }

        public override void SetValue(object component, object value)
        {
            PropertyInstance instance = this.GetInstance(component);
            if (instance != null)
            {
                instance.SetNativeObject(value);
                this.OnValueChanged(component, EventArgs.Empty);
            }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
