/*
 * Presents one column item of a NamedDataBinding as a property container: its browsable "Column
 * Name" shows the table's name for that item, and it supplies that column's settings values. When
 * a Configuration2 is given, the values are that configuration's settings from the column's cache,
 * with the cache's shared Settings as defaults. Without one, the shared Settings are the values
 * themselves and there are no defaults.
 */
using App.Definitions;
using App.Facility;
using App.Model;
using App.Support;
using GalteZa;
using GalteZa.Extensions;
using System.ComponentModel;
using ValueProviders;

namespace App.Properties
{
	internal class ColumnNameProperty : PropertyValueContainer
	{
		readonly NamedDataBinding _bindingInfo;
		readonly object _unmappedColumn;
		readonly Configuration2 _parentTable;
		readonly FacilityModel _addIn;

		public NamedDataBinding GetBindingInfo() => _bindingInfo;

		public object GetItem() => _unmappedColumn;

		public Configuration2 GetColumn() => _parentTable;

		public FacilityModel GetContext() => _addIn;

		public ColumnNameProperty(NamedDataBinding bindingInfo, object unmappedColumn, Configuration2 parent, FacilityModel addIn)
		{
			_bindingInfo = bindingInfo;
			_unmappedColumn = unmappedColumn; 
			_parentTable = parent;
			_addIn = addIn;
		}

		[DisplayName("Column Name")]
		[Browsable(true)]
		public string ColumnName => GetBindingInfo().GetTable().GetColumnName(GetItem());

		protected override PropertyValueStore GetUserAddInPropertyValues()
		{
			ColumnImporterSettingsCache settings = GetBindingInfo().GetColumnSettings(GetItem());
			// A null cache gives null in both cases; a non-null configuration picks its own
			// settings rather than the shared ones.
			return GetColumn() == null ? settings?.Settings : settings?.GetSettingsFor(GetColumn());
		}

		protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
		{
			ColumnImporterSettingsCache settings = GetBindingInfo().GetColumnSettings(GetItem());
			// Defaults exist only in the per-configuration case, where the shared Settings sit
			// beneath the configuration's own values.
			return GetColumn() == null ? null : settings?.Settings;
		}

        public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
        {
			ColumnImporterSettingsCache settings = GetBindingInfo().GetColumnSettings(GetItem());
			if (GetColumn() == null)
				return settings?.Settings.GetCollection((ObjectInstance)GetContext()?.ParentElement);
			else
				return new PropertyValueCollection2(settings?.GetSettingsFor(GetColumn()), settings?.Settings, GetContext()?.ParentElement);
        }

        /// <summary>
        /// The notification carries the fixed name below, not the CLR property name ColumnName.
        /// </summary>
        internal void NotifyColumnNameChanged() => base.RaisePropertyChanged("Dorvetec__ColumnName");
		internal void RaisePropertyChanged(string propertyName) => base.RaisePropertyChanged(propertyName);
    }
}
