/*
 * Holds one column's subject, table binding, configuration and model element, and builds the
 * add-in property collection that Properties exposes once, in the constructor. The constructor
 * calls the abstract GetAddInSettingsFor, so a subclass's override runs before that subclass's own
 * constructor body and can rely only on its arguments. If a per-configuration store is found, the
 * collection combines it with the global store and the element. Otherwise it is the global store's
 * collection alone. If no cache is found at all, Properties stays null.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using GalteZa.Extensions;

namespace GridData
{
    internal abstract class ColumnSettingsBase<T> : GalteZa.Extensions.IGridDataColumnSettings
    {
        private T subject;
        private Statistics.TableBinding binding;
        private ConfigurationSettings config;
        private global::App.Model.ObjectInstance element;
        private GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> properties;

        protected T GetSubject() { return this.subject; }
        protected Statistics.TableBinding GetBinding() { return this.binding; }
        protected ConfigurationSettings GetConfig() { return this.config; }
        private global::App.Model.ObjectInstance GetElement() { return this.element; }

        public ColumnSettingsBase(T data, Statistics.TableBinding owner, ConfigurationSettings config, global::App.Model.ObjectInstance settings, bool ignoreConfig = false)
        {
            this.subject = data;
            this.binding = owner;
            this.config = config;
            this.element = settings;
            ColumnSettingsCache addInSettingsFor = this.GetAddInSettingsFor(this.GetBinding(), this.GetSubject());
            if (addInSettingsFor != null)
            {
                // Choosing the configuration: an explicit config is used as given, and so is null
                // when ignoreConfig is set. Only a null config without ignoreConfig falls back to
                // the importer's active configuration. With no importer, or with a null choice,
                // settingsFor is null and the global branch below runs.
                global::App.Definitions.PropertyValueStore settingsFor = owner.Importer != null ? addInSettingsFor.GetSettingsFor(this.GetConfig() != null || ignoreConfig ? this.GetConfig() : owner.Importer.GetActiveConfiguration()) : null;
                if (settingsFor == null)
                {
                    this.properties = addInSettingsFor.GetSettings().GetCollection(settings);
                    return;
                }
                this.properties = new ModelAddIns.AddInPropertyValueCollection(settingsFor, addInSettingsFor.GetSettings(), settings);
            }
        }

        protected abstract ColumnSettingsCache GetAddInSettingsFor(Statistics.TableBinding owner, T obj);
        public GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> Properties { get { return this.properties; } }

        public abstract string ColumnName { get; }
    }
}
