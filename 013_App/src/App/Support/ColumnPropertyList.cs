/*
 * Presents the columns of a table binding as a bindable list of column-name properties, with one
 * entry per column object. The constructor fills the list in source order from GetColumns. Later
 * edits arrive through InsertColumn, RemoveValue, ReplaceColumn, ClearValue and SetColumnLabel,
 * and each of these finds its entry by the column object it wraps. Property lookups for the base
 * list come in layers: the column schema comes from the importer, each column supplies its own
 * values, and two inherited sets are built from the importer and from the owner's table settings,
 * each narrowed to the parent configuration when one is given.
 */
using System.Linq;
using GalteZa.Extensions;

namespace App.Support
{
    internal class ColumnPropertyList : global::ValueProviders.PropertyBindingList<global::App.Properties.ColumnNameProperty>
    {
        readonly global::App.Definitions.NamedDataBinding owner;
        public global::App.Definitions.NamedDataBinding Owner()
        {
            return owner;
        }
        readonly global::ValueProviders.ITableBindings columnSource;
        public global::ValueProviders.ITableBindings ColumnSource()
        {
            return columnSource;
        }

        readonly global::ValueProviders.ImporterBase context;
        public global::ValueProviders.ImporterBase Context()
        {
            return context;
        }

        readonly Configuration2 parent;
        public Configuration2 Parent()
        {
            return parent;
        }

        /// <summary>
        /// The base list receives the importer's model context and the owner's context; a null
        /// owner passes null here rather than throwing.
        /// </summary>
        public ColumnPropertyList(global::App.Definitions.NamedDataBinding projectAddInPropertiesSchema, global::ValueProviders.ITableBindings projectProperties, global::ValueProviders.ImporterBase projectAddInProperties, Configuration2 category)
            : base(projectAddInProperties.GetModelContext(), projectAddInPropertiesSchema?.GetContext())
        {
            owner = projectAddInPropertiesSchema;
            columnSource = projectProperties;
            context = projectAddInProperties;
            parent = category;

            // We know list here cannot be null since then we would either have a project or category to get it from
            foreach (var column in projectProperties.GetColumns())
            {
                this.AddColumn(column);
            }
        }

        protected override global::App.Definitions.AddInPropertySet GetPropertySchema()
        {
            return this.Context().Schema.GetColumnProperties();
        }

        protected override global::GalteZa.INamedDorvetecCollection<IAddInPropertyValue> GetOtherProperties(global::App.Properties.ColumnNameProperty property)
        {
            return property.GetUserAddInPropertyValuesWithDefaults();
        }

        /// <summary>
        /// Always returns two sets: slot 0 comes from the importer and slot 1 from the owner's
        /// table settings. With a parent configuration, each slot merges that configuration's
        /// values with the user values and the model context's parent element. Without one, each
        /// slot is the user-value collection for that parent element, cast to ObjectInstance.
        /// </summary>
        protected override global::GalteZa.INamedDorvetecCollection<IAddInPropertyValue>[] GetHierachicalProperties(global::App.Properties.ColumnNameProperty property)
        {
            var propertySets = new global::GalteZa.INamedDorvetecCollection<IAddInPropertyValue>[2];

            if (this.Parent() != null)
            {
                propertySets[0] = new global::App.Definitions.PropertyValueCollection2(this.Context().GetConfigurationPropertyValues(this.Parent()), this.Context().GetUserPropertyValues(), this.Context().GetModelContext()?.ParentElement);
            }
            else
            {
                propertySets[0] = this.Context().GetUserPropertyValues().GetCollection((global::App.Model.ObjectInstance)this.Context().GetModelContext()?.ParentElement);
            }

            if (this.Parent() != null)
            {
                propertySets[1] = new global::App.Definitions.PropertyValueCollection2(this.Owner().GetTableSettings().GetConfigurationPropertyValues(this.Parent()), this.Owner().GetTableSettings().GetUserPropertyValues(), this.Context().GetModelContext()?.ParentElement);
            }
            else
            {
                propertySets[1] = this.Owner().GetTableSettings().GetUserPropertyValues().GetCollection((global::App.Model.ObjectInstance)this.Context().GetModelContext()?.ParentElement);
            }

            return propertySets;
        }

        void AddColumn(object column)
        {
            this.Add(new global::App.Properties.ColumnNameProperty(this.Owner(), column, this.Parent(), this.Context().GetModelContext()));
        }

        internal void InsertColumn(object column, int index)
        {
            this.Insert(index, new global::App.Properties.ColumnNameProperty(this.Owner(), column, this.Parent(), this.Context().GetModelContext()));
        }

        /// <summary>
        /// Removes nothing; it only raises the column-name change notice on the matching entry, and
        /// does nothing when no entry matches.
        /// </summary>
        internal void ClearValue(object column)
        {
            this.FirstOrDefault(x => x.GetItem().Equals(column))?.NotifyColumnNameChanged();
        }

        internal void RemoveValue(object dictionaryKey)
        {
            var oldUserAddInProperty = this.FirstOrDefault(x => x.GetItem().Equals(dictionaryKey));
            if (oldUserAddInProperty != null)
            {
                // AllowRemove is switched on only around this Remove call and then set back to
                // false, so the list otherwise stays closed to removal.
                this.AllowRemove = true;
                this.Remove(oldUserAddInProperty);
                this.AllowRemove = false;
            }
        }

        internal void ReplaceColumn(object dictionaryKey)
        {
            var oldUserAddInProperty = this.FirstOrDefault(x => x.GetItem().Equals(dictionaryKey));
            if (oldUserAddInProperty != null)
            {
                this.AllowRemove = true;
                this.Remove(oldUserAddInProperty);
                this.AllowRemove = false;
            }

            // We need to reinsert the project property into the proper order
            var columns = this.ColumnSource().GetColumns();
            // The position comes from the source's current column array, not from the old list
            // position. With columns A, B, C, replacing B removes it and reinserts a fresh entry
            // at index 1. If B is no longer in the source, IndexOf gives -1 and B stays removed.
            int ix = System.Array.IndexOf(columns, dictionaryKey);
            if (ix != -1)
            {
                this.Insert(ix, new global::App.Properties.ColumnNameProperty(this.Owner(), dictionaryKey, this.Parent(), this.Context().GetModelContext()));
            }
        }

        internal void SetColumnLabel(object column, string label)
        {
            // Matches with == on object, which is reference identity, while the other lookups here
            // use Equals.
            this.FirstOrDefault(x => x.GetItem() == column)?.RaisePropertyChanged(label);
        }
    }
}
