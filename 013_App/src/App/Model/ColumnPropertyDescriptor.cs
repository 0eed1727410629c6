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
            TableRow row = component as TableRow;
            if (row == null)
            {
                return null;
            }
            int index = row.DefinitionSet.IndexOf(this.column);
            return index < 0 || index >= row.Count ? null : row[index];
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
