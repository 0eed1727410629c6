/*
 * Presents one table binding's importer settings in a property grid, with a column list for its
 * columns. It layers values the same way as the importer-level view: the binding's settings cache
 * supplies a base Settings store. When a configuration is given, that configuration's settings
 * override the base, and Settings act as defaults. Column edits are forwarded to the
 * ColumnPropertyList built in the constructor.
 */
using App.Definitions;
using App.Model;
using App.Support;
using GalteZa;
using GalteZa.Extensions;
using System.ComponentModel;
using ValueProviders;

namespace App.Properties
{
    internal class TableConfigurationView : PropertyValueContainer
    {
        public NamedDataBinding GetItemLink()
        {
            return itemLink;
        }
        private readonly NamedDataBinding itemLink;

        public Configuration2 GetConfiguration()
        {
            return configuration;
        }
        private readonly Configuration2 configuration;

        public ITableBindings GetItem()
        {
            return item;
        }
        private readonly ITableBindings item;

        public TableConfigurationView(NamedDataBinding binding, ITableBindings item, Configuration2 configuration)
        {
            itemLink = binding;
            this.item = item;
            this.configuration = configuration;
            // The list takes the binding's AddIn, so binding must not be null, even though other
            // members test it with ?. first.
            columnConfigs = new ColumnPropertyList(this.GetItemLink(), this.GetItem(), this.GetItemLink().AddIn, this.GetConfiguration());
        }

        [DisplayName("Table Name")]
		[Browsable(true)]
		public string TableName
		{
			get
			{
				// Prefers the data source name, then the table name, then an empty string; a
				// binding with no data source whose table is named Orders shows Orders.
				string name = this.GetItemLink()?.GetDataSource()?.Name;
				if (name == null)
				{
					name = this.GetItemLink()?.GetTable()?.Name ?? string.Empty;
				}
				return name;
			}
		}

		[DisplayName("ColumnConfigs")]
		[Browsable(true)]
		public ColumnPropertyList ColumnConfigs
		{
			get
			{
				return columnConfigs;
			}
		}

        private readonly ColumnPropertyList columnConfigs;

        protected override PropertyValueStore GetUserAddInPropertyValues()
        {
            // The settings cache is fetched on every call, so each read sees the binding's current
            // cache.
            ImporterSettingsCache settingsCache = this.GetItemLink().GetTableSettings();
            if (this.GetConfiguration() == null)
            {
                return settingsCache.Settings;
            }
            return settingsCache.GetSettingsFor(this.GetConfiguration());
        }
        protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
        {
            ImporterSettingsCache settingsCache = this.GetItemLink().GetTableSettings();
            if (this.GetConfiguration() != null)
            {
                // Only with a configuration do the base settings act as defaults; null tells the
                // base class there are none.
                return settingsCache.Settings;
            }
            return null;
        }

        public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
        {
            ImporterSettingsCache settingsCache = this.GetItemLink().GetTableSettings();
            if (this.GetConfiguration() == null)
            {
                // Without a configuration the base settings are listed for the ParentElement of
                // the item's Parent; a null at any step gives a null element.
                return settingsCache.Settings.GetCollection((ObjectInstance)this.GetItem()?.Parent?.ParentElement);
            }
            // With a configuration, its settings are layered over the base settings.
            return new PropertyValueCollection2(settingsCache.GetSettingsFor(this.GetConfiguration()), settingsCache.Settings, this.GetItem()?.Parent?.ParentElement);
        }

        internal void RaiseTableNameChanged()
        {
            // Raises "Dorvetec__TableName", which differs from the TableName property's own name.
            base.RaisePropertyChanged("Dorvetec__TableName");
        }

        internal void InsertColumnValue(object value, int index)
        {
            ColumnConfigs.InsertColumn(value, index);
        }

        internal void AddColumnValue(object value)
        {
            ColumnConfigs.ClearValue(value);
        }

        internal void RemoveColumnValue(object value)
        {
            ColumnConfigs.RemoveValue(value);
        }

        internal void ResetColumnValue(object value)
        {
            ColumnConfigs.ReplaceColumn(value);
        }

        internal new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        internal void SetColumnValue(object value, string text)
        {
            ColumnConfigs.SetColumnLabel(value, text);
        }
    }
}
