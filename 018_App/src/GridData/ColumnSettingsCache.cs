/*
 * Keeps one global PropertyValueStore for a column and, on demand, one store per configuration, in
 * a dictionary guarded by syncRoot. Every store created here gets a PropertyChanged handler. The
 * handler tells the importer through RaiseSettingsChanged. The table is also notified of a column
 * property change when the store matches the importer's active configuration, with null standing
 * for the global store. GetSettingsFor creates stores lazily, SetSettingsFor seeds a store once,
 * and GetAllSettings returns a snapshot of the stores that hold values.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using System.ComponentModel;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GridData
{
    /// <summary>
    /// Container for add-in settings
    /// </summary>
    internal class ColumnSettingsCache
    {
        /// <summary>
        /// Per-configuration stores; they are read and written only while holding syncRoot.
        /// </summary>
        private Dictionary<ConfigurationSettings, global::App.Definitions.PropertyValueStore> settingsByConfig;
        private object syncRoot;
        private App.Providers.BindingKey importer;
        private App.Providers.BindingKey GetImporter() { return this.importer; }
        private Outflow.ITableExportSource table;
        private Outflow.ITableExportSource GetTable() { return this.table; }
        private object column;
        private object GetColumn() { return this.column; }
        private ImporterSettingsCache tableSettings;
        private ImporterSettingsCache GetTableSettings() { return this.tableSettings; }
        private global::App.Definitions.PropertyValueStore settings;
        /// <summary>
        /// Column Settings for global configuration
        /// </summary>
        public global::App.Definitions.PropertyValueStore GetSettings() { return this.settings; }
        /// <summary>
        /// Column Settings for global configuration
        /// </summary>
        public void SetSettings(global::App.Definitions.PropertyValueStore value) { this.settings = value; }

        public ColumnSettingsCache(App.Providers.BindingKey schema, Outflow.ITableExportSource element, object Column, ImporterSettingsCache Settings)
        {
            this.settingsByConfig = new Dictionary<ConfigurationSettings, global::App.Definitions.PropertyValueStore>();
            this.syncRoot = new object();
            this.importer = schema;
            this.table = element;
            this.column = Column;
            this.tableSettings = Settings;
            // The global store is built from the schema's column properties with a final true
            // flag, while per-configuration stores pass false.
            this.SetSettings(new global::App.Definitions.PropertyValueStore(schema.Schema?.GetColumnProperties(), schema.GetPropertyDefinitions(), schema.GetAddIn(), schema.GetAddIn().Descriptor?.Details, true));
            // Global edits are raised with a null configuration. The table hears about them only
            // while the importer has no active configuration.
            this.GetSettings().PropertyChanged += (sender, input) =>
            {
                this.GetImporter().RaiseSettingsChanged((ConfigurationSettings)null, this.GetTable(), this.GetColumn(), input.PropertyName);
                if (this.GetImporter().GetActiveConfiguration() == null)
                {
                    this.GetTable().NotifyAddInTableColumnPropertyChanged(this.GetImporter(), this.GetColumn(), input.PropertyName);
                }
            };
        }

        /// <summary>
        /// Creates a store and caches it on first request, so later calls for the same config
        /// return the same instance. A config missing from the importer's configuration list throws
        /// ArgumentException before the lock is taken.
        /// </summary>
        public global::App.Definitions.PropertyValueStore GetSettingsFor(ConfigurationSettings config)
        {
            if (config == null)
            {
                return null;
            }
            if (!this.GetImporter().GetConfigurations().Contains(config))
            {
                throw new System.ArgumentException("Must be config defined on this importer", "config");
            }
            lock (this.syncRoot)
            {
                global::App.Definitions.PropertyValueStore value;
                if (!this.settingsByConfig.TryGetValue(config, out value))
                {
                    value = new global::App.Definitions.PropertyValueStore(this.GetImporter().Schema?.GetColumnProperties(), this.GetImporter().GetPropertyDefinitions(), this.GetImporter().GetAddIn(), this.GetImporter().GetAddIn().Descriptor?.Details, false);
                    // The handler captures config, so each store reports under its own
                    // configuration. The table is notified only while this exact configuration
                    // instance is active, which is a reference comparison.
                    value.PropertyChanged += (sender, input) =>
                    {
                        this.GetImporter().RaiseSettingsChanged(config, this.GetTable(), this.GetColumn(), input.PropertyName);
                        if (ReferenceEquals(this.GetImporter().GetActiveConfiguration(), config))
                        {
                            this.GetTable().NotifyAddInTableColumnPropertyChanged(this.GetImporter(), this.GetColumn(), input.PropertyName);
                        }
                    };
                    this.settingsByConfig[config] = value;
                }
                return value;
            }
        }

        /// <summary>
        /// Seeds a store for config: a null config is silently ignored. A config that already has a
        /// store, including one created lazily by GetSettingsFor, throws InvalidOperationException.
        /// No change handler is attached here, and the importer's configuration list is not
        /// checked.
        /// </summary>
        public void SetSettingsFor(ConfigurationSettings config, global::App.Definitions.PropertyValueStore settings)
        {
            if (config == null)
            {
                return;
            }
            lock (this.syncRoot)
            {
                if (this.settingsByConfig.ContainsKey(config))
                {
                    throw new System.InvalidOperationException("Configuration settings already setup");
                }
                this.settingsByConfig[config] = settings;
            }
        }

        public System.Collections.Generic.IEnumerable<global::System.Tuple<ConfigurationSettings, global::App.Definitions.PropertyValueStore>> GetAllSettings()
        {
            return this.SelectSettings();
        }

        private System.Collections.Generic.IEnumerable<global::System.Tuple<ConfigurationSettings, global::App.Definitions.PropertyValueStore>> SelectSettings()
        {
            lock (this.syncRoot)
            {
                // Only stores with at least one value are returned, as (config, store) pairs.
                // ToList runs inside the lock, so callers enumerate a copy and not the live
                // dictionary.
                return this.settingsByConfig.Where(x => x.Value.GetValues().Count > 0).Select(x => global::System.Tuple.Create(x.Key, x.Value)).ToList();
            }
        }
    }
}
