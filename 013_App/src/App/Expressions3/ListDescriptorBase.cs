/*
 * Describes a read-only, list-valued property of a table row for component-model data binding.
 * GetValue takes the row's editor and asks the subclass's GetListFor for the bound list. The
 * subclass's Table supplies the related table, whose row store gives the child column descriptors.
 * An optional filter-column name is appended to the display name, and setting, resetting and
 * serializing do nothing.
 */
using System;
using System.ComponentModel;
using App.Model;
using App.Tables;

namespace App.Expressions3
{
    internal abstract class ListDescriptorBase : PropertyDescriptor
    {
        private readonly string filterColumn;

        public ListDescriptorBase(string name, string filterCol)
            : base(name, null)
        {
            this.filterColumn = filterCol;
        }

        public string GetSuffix() { return this.filterColumn; }

        public override bool CanResetValue(object component)
        {
            return false;
        }
        public override string DisplayName
        {
            get
            {
                // With name Orders and suffix Customer the display name is "Orders (Customer)";
                // without a suffix the base display name is used.
                if (this.GetSuffix() != null)
                {
                    return this.Name + " (" + this.GetSuffix()+")";
                }
                else
                {
                    return base.DisplayName;
                }
            }
        }
        public override Type ComponentType
        {
            get { return typeof(TableRow); }
        }
        public override object GetValue(object component)
        {
            // The component is expected to be a TableRow whose dvn holds a TableEditor.
            TableRow elemData = component as TableRow;
            TableEditor t = elemData.dvn as TableEditor;
            return GetListFor(t, elemData);
        }
        public PropertyDescriptorCollection GetChildProperties()
        {
            Table2 tar = this.Table;
            // Without a related table there are no child properties, so null is returned.
            if (tar != null)
            {
                ITypedList itl = tar.GetNameStore().d() as ITypedList;
                return itl.GetItemProperties(null);
            }
            else
            {
                return null;
            }
        }
        protected abstract IBindingList GetListFor(TableEditor gtw, TableRow lsd);
        public override bool IsReadOnly
        {
            get { return true; }
        }
        public abstract Table2 Table { get; }
        public override Type PropertyType
        {
            get { return typeof(IBindingList); }
        }
        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
