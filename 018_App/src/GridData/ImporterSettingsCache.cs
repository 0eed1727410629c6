/*
 * Keeps the table-level add-in settings for one importer and table: a global PropertyValueStore
 * plus per-configuration stores, kept in a dictionary guarded by syncRoot. Stores created here
 * raise the importer's settings-changed event on every property change. They notify the table only
 * when they belong to the importer's active configuration, with null meaning the global store.
 * GetSettingsFor builds stores lazily, SetSettingsFor seeds a store once, and GetAllSettings
 * returns a copy of the stores that contain values.
 */
using System.Collections.Generic;
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using System.ComponentModel;
using GalteZa.Extensions;
using System;
using System.Linq;

namespace GridData
{
    /// <summary>
    /// Container for add-in (table export) settings
    /// </summary>
    internal class ImporterSettingsCache
    {
        /// <summary>
        /// Per-configuration stores; all access takes place under syncRoot.
        /// </summary>
        private Dictionary<ConfigurationSettings, global::App.Definitions.PropertyValueStore> settingsByConfig;
        private object syncRoot;
        private App.Providers.BindingKey importer;
        private App.Providers.BindingKey GetImporter() { return this.importer; }
        private Outflow.ITableExportSource table;
        private Outflow.ITableExportSource GetTable() { return this.table; }
        private global::App.Definitions.PropertyValueStore settings;
        /// <summary>
        /// Table Settings for global configuration
        /// </summary>
        public global::App.Definitions.PropertyValueStore GetSettings() { return this.settings; }
        /// <summary>
        /// Table Settings for global configuration
        /// </summary>
        public void SetSettings(global::App.Definitions.PropertyValueStore value) { this.settings = value; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ImporterSettingsCache(App.Providers.BindingKey schema, Outflow.ITableExportSource element)
        {

            settingsByConfig = new Dictionary<ConfigurationSettings, global::App.Definitions.PropertyValueStore>();
            syncRoot = new object();
            importer = schema;
            table = element;
            // The global store is built from the schema's table properties with a final true flag.
            // Per-configuration stores use the same inputs but pass false.
            SetSettings(new global::App.Definitions.PropertyValueStore(schema.Schema?.GetTableProperties(), schema.GetPropertyDefinitions(), schema.GetAddIn(), schema.GetAddIn().Descriptor?.Details, true));
            // Global changes are raised with a null configuration. The table is notified only
            // while no configuration is active on the importer.
            GetSettings().PropertyChanged += (sender, input) =>
            {
                GetImporter().RaiseSettingsChanged((ConfigurationSettings)null, GetTable(), input.PropertyName);
                if (GetImporter().GetActiveConfiguration() == null)
                {
                    GetTable().NotifyAddInTablePropertyChanged(GetImporter(), input.PropertyName);
                }
            };
        }

        /// <summary>
        /// Get the setting for a specified configuration
        /// </summary>
        /// <param name="config">Configuration to get properties for, or null, which returns null</param>
        public global::App.Definitions.PropertyValueStore GetSettingsFor(ConfigurationSettings config)
        {
            if (config == null)
            {
                return null;
            }
            // The membership check runs outside the lock, so an unknown config throws
            // ArgumentException without touching the cache.
            if (!GetImporter().GetConfigurations().Contains(config))
            {
                throw new ArgumentException("Must be config defined on this importer", "config");
            }
            lock (syncRoot)
            {
                global::App.Definitions.PropertyValueStore value;
                if (!settingsByConfig.TryGetValue(config, out value))
                {
                    value = new global::App.Definitions.PropertyValueStore(GetImporter().Schema?.GetTableProperties(), GetImporter().GetPropertyDefinitions(), GetImporter().GetAddIn(), GetImporter().GetAddIn().Descriptor?.Details, false);
                    // The captured config ties this handler to its own store. The table is
                    // notified only while the importer's active configuration is this same
                    // instance, compared by reference.
                    value.PropertyChanged += delegate (object sender, PropertyChangedEventArgs input)
                    {
                        GetImporter().RaiseSettingsChanged(config, GetTable(), input.PropertyName);
                        if (ReferenceEquals(GetImporter().GetActiveConfiguration(), config))
                        {
                            GetTable().NotifyAddInTablePropertyChanged(GetImporter(), input.PropertyName);
                        }
                    };
                    // Caching here means that repeated calls for one config return the same store,
                    // carrying its handler and any values already set.
                    settingsByConfig[config] = value;
                }
                return value;
            }
        }

        /// <summary>
        /// Set the specific table settings for a certain configuration
        /// </summary>
        /// <param name="config">Config settings</param>
        /// <param name="settings">Settings</param>
        public void SetSettingsFor(ConfigurationSettings config, global::App.Definitions.PropertyValueStore settings)
        {
            // Unlike GetSettingsFor, this does not check the importer's configuration list and
            // attaches no change handler to the given store.
            if (config == null)
            {
                return;
            }
            lock (syncRoot)
            {
                // A store already present, whether seeded earlier or created lazily by
                // GetSettingsFor, makes this call throw InvalidOperationException.
                if (settingsByConfig.ContainsKey(config))
                {
                    throw new InvalidOperationException("Configuration settings already setup");
                }
                settingsByConfig[config] = settings;
            }
        }

        /// <summary>
        /// Get all configurations that hold property values
        /// </summary>
        public IEnumerable<global::System.Tuple<ConfigurationSettings, global::App.Definitions.PropertyValueStore>> GetAllSettings()
        {
            return this.SelectSettings();
        }

        private IEnumerable<global::System.Tuple<ConfigurationSettings, global::App.Definitions.PropertyValueStore>> SelectSettings()
        {
            lock (syncRoot)
            {
                // Stores with no values are left out. The list is built inside the lock, so
                // callers get a snapshot that later dictionary changes do not affect.
                return settingsByConfig.Where(x => x.Value.GetValues().Count > 0).Select(x => global::System.Tuple.Create(x.Key, x.Value)).ToList();
            }
        }
    }
}
