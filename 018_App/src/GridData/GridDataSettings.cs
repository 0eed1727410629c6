/*
 * Table-level settings for one table binding. The constructor resolves the add-in property
 * collection once and creates the column collection, and the public properties then return those
 * same objects. Configuration is chosen as in ColumnSettingsBase: an explicit config, or null
 * under ignoreConfig, is used as given, and otherwise the importer's active configuration applies.
 * When no per-configuration store results, Properties wraps only the binding's global table
 * settings.
 */
using GalteZa;
using ConfigurationSettings = App.Support.Configuration2;
using GalteZa.Extensions;
using System;

namespace GridData
{
    class GridDataSettings : GalteZa.Extensions.IGridDataSettings
    {
        private Statistics.TableBinding binding;
        private ConfigurationSettings config;
        private System.Nullable<GalteZa.Extensions.TableExportReason> exportReason;
        private GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> properties;
        private global::App.Model.ObjectInstance element;
        private GridDataColumnCollection columnSettings;

        private Statistics.TableBinding GetBinding() { return this.binding; }
        private ConfigurationSettings GetConfig() { return this.config; }
        private System.Nullable<GalteZa.Extensions.TableExportReason> GetExportReason() { return this.exportReason; }
        private GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> GetProperties() { return this.properties; }
        private global::App.Model.ObjectInstance GetElement() { return this.element; }

        public GridDataSettings(Statistics.TableBinding binding, ConfigurationSettings config, System.Nullable<GalteZa.Extensions.TableExportReason> forReason, global::App.Model.ObjectInstance settings, bool ignoreConfig = false)
        {
            this.binding = binding;
            this.exportReason = forReason;
            this.config = config;
            this.element = settings;
            // With no importer, or a null resolved config, addInSettings stays null and the global
            // branch runs. A non-null config that the importer does not define makes
            // GetSettingsFor throw.
            global::App.Definitions.PropertyValueStore addInSettings = this.GetBinding().Importer != null ? this.GetBinding().GetImporterSettings().GetSettingsFor(this.GetConfig() != null || ignoreConfig ? this.GetConfig() : this.GetBinding().Importer.GetActiveConfiguration()) : null;
            if (addInSettings == null)
            {
                this.properties = this.GetBinding().GetImporterSettings().GetSettings().GetCollection(this.GetElement());
            }
            else
            {
                this.properties = new ModelAddIns.AddInPropertyValueCollection(addInSettings, this.GetBinding().GetImporterSettings().GetSettings(), this.GetElement());
            }
            // ignoreConfig is passed on so that columns resolve their configuration the same way
            // the table does.
            this.columnSettings = new GridDataColumnCollection(GetBinding(), this.GetConfig(), this.GetExportReason(), this.GetElement(), ignoreConfig);
        }

        /// <summary>
        /// This is null when the binding has no data table.
        /// </summary>
        public string GridDataName { get { return this.GetBinding().GetDataTable()?.Name; } }

        public GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> Properties { get { return this.GetProperties(); } }

        public GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IGridDataColumnSettings> ColumnSettings { get { return this.GetColumnSettings(); } }

        private GridDataColumnCollection GetColumnSettings() { return this.columnSettings; }
    }
}
