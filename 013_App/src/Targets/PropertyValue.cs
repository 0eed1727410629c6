/*
 * Holds one editable key/value pair of an add-in property collection for display in a property
 * grid. The grid reads the fields through ProvideKey and ProvideValue. It writes through UpdateKey
 * and UpdateValue, and each write makes the owning collection re-serialize all of its pairs at
 * once. Key choices come from the owner's schema descriptor.
 */
using AddInContexts;
using App.Model;
using PropertyGrid;
using System;
using System.Runtime.CompilerServices;
using ValueProviders;

namespace Targets
{
    internal class PropertyValue : IGridObject
    {
        // Fields

        private readonly PropertyValueCollection owner;

        /// <summary>
        /// May stay null, as on rows created by AddNew, until the user picks a key; the owner
        /// leaves such rows out when serializing.
        /// </summary>
        private string key;

        private string value;

        // Constructors

        public PropertyValue(PropertyValueCollection parent)
        {
            this.owner = parent;
        }

        // Property accessors

        [SpecialName]
        private PropertyValueCollection GetOwner()
        {
            return this.owner;
        }

        [SpecialName]
        public string GetKey()
        {
            return this.key;
        }

        [SpecialName]
        public void SetKey(string value)
        {
            this.key = value;
        }

        [SpecialName]
        public string GetValue()
        {
            return this.value;
        }

        [SpecialName]
        public void SetValue(string value)
        {
            this.value = value;
        }

        // Instance methods

        public string GetGridObjectClassName() => ResourceStrings.GetPropertyValueName();

        public string GetGridObjectDescription() => ResourceStrings.GetPropertyValueDescription();

        public string GetGridObjectInstanceName() => ResourceStrings.GetPropertyValueName();

        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            PropertyGridItem parent = items.GetCategory(ResourceStrings.GetPropertiesCategory());
            // The key row is shown as an edit list whose choices are the key names from the owning
            // collection's schema descriptor; the default value is the empty string.
            items.Add(new PropertyGridItem(ResourceStrings.GetKeyName(), parent, this.GetKey(), (object)string.Empty, Dorvetec.PropertyGridFeel.editlist, ResourceStrings.GetKeyDescription(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(this.ProvideKey), new Action<string>(this.UpdateKey), new Func<string[]>(this.GetKeyChoices))));
            // The value row is a plain text edit with no list of choices and no validator.
            items.Add(new PropertyGridItem(ResourceStrings.GetValueName(), parent, this.GetValue(), (object)string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.GetValueDescription(), (IGridProperty)new GridPropertyBase<string>(new Func<string>(this.ProvideValue), new Action<string>(this.UpdateValue), (PropertyValidator<string>)null)));
            return items;
        }

        /// <summary>
        /// String.Concat treats null as empty, so a row without a key shows as "=value".
        /// </summary>
        public override string ToString() => string.Concat(this.GetKey(), "=", this.GetValue());

        private string ProvideKey()
        {
            return this.GetKey();
        }

        /// <summary>
        /// The key is set before the commit, so the serialized text already carries the new key.
        /// </summary>
        private void UpdateKey(string value)
        {
            this.SetKey(value);
            this.GetOwner().CommitChanges();
        }

        private string[] GetKeyChoices()
        {
            return this.GetOwner().GetDescriptor().GetKeyNames();
        }

        private string ProvideValue()
        {
            return this.GetValue();
        }

        private void UpdateValue(string value)
        {
            this.SetValue(value);
            // Commits on every edit, so the change callback receives the full pair list after each
            // single change.
            this.GetOwner().CommitChanges();
        }
    }
}
