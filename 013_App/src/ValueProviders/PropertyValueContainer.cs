/*
 * Base for property-grid views that keep add-in property values in two stores supplied by
 * subclasses: one for the values being edited and an optional one of defaults. Reads fall back
 * from the first to the second. Writes in layered mode clear a value instead of storing an empty
 * one, so the default shows again.
 */
using App.Model;
using App.Definitions;
using Csv;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValueProviders
{
    internal abstract class PropertyValueContainer : INotifyPropertyChanged, IDefaultValueProvider
    {
        public object GetPropertyValue(PropertyDefinition ny)
        {

            object value;
            // A stored null counts as missing, so the default store is consulted; a value found
            // there is returned even if it is null.
            if (PropertyValueStore.TryGetValue2(GetUserAddInPropertyValues().GetValues(), ny.Name, ny.ValueShouldBeEncrypted, out value) && value != null) { return value; } else
            {
                object defaultValue;
                if (PropertyValueStore.TryGetValue2(GetDefaultUserAddInPropertyValues()?.GetValues(), ny.Name, ny.ValueShouldBeEncrypted, out defaultValue))
                {
                    return defaultValue;
                }
                else { return null; }
            }
        }

        /// <summary>
        /// Null and "" count as empty; a blank " " or any non-string such as 0 does not.
        /// </summary>
        private static bool IsNullOrEmptyValue(object value)
		{
			if (value != null)
			{
				if (!(value is string text))
				{
					return false;
				}
				return string.IsNullOrEmpty(text);
			}
			return true;
        }

        public void SetPropertyValue(PropertyDefinition ny, object obj)
        {
            PropertyValueStore userValues = GetUserAddInPropertyValues();
            if (GetDefaultUserAddInPropertyValues() == null)
            {
                // Without defaults every value is stored, empty ones included.
                PropertyValueStore.SetValue(userValues.GetValues(), ny.Name, ny.ValueShouldBeEncrypted, obj);
            }
            else if (IsNullOrEmptyValue(obj))
            {
                // For example, setting "" in a configuration removes its entry, so
                // GetPropertyValue returns the default.
                userValues.GetValues().Remove(ny.Name);
            }
            else
            {
                PropertyValueStore.SetValue(userValues.GetValues(), ny.Name, ny.ValueShouldBeEncrypted, obj);
            }
            // Raised on the store in every case, so its own handlers run.
            userValues.RaisePropertyChanged(ny.Name);
        }

        protected abstract PropertyValueStore GetUserAddInPropertyValues();
        protected abstract PropertyValueStore GetDefaultUserAddInPropertyValues();

        public object GetDefaultValueFor(string name)
        {
            PropertyValueStore defaultUserAddInPropertyValues = GetDefaultUserAddInPropertyValues();
            object defaultValue;
            // Reads the default dictionary directly, without the ValueShouldBeEncrypted handling
            // that GetPropertyValue applies.
            if (defaultUserAddInPropertyValues != null && defaultUserAddInPropertyValues.GetValues().TryGetValue(name, out defaultValue)) {
                return defaultValue;
            } else { return null; }
        }

        public bool GetShowNonDefaultedValuesDifferently()
        {
            return true;
        }

        public abstract INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults();

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
    }
}
