/*
 * Gathers the settings an importer sees for one open: its property values, its data settings and
 * the model's property values. The constructor picks which configuration's values apply, layers
 * them over the owner's user values or uses the user values alone, and builds the data settings.
 * It then copies in those properties of the target object that belong to the model context's
 * current definition. All of these are fixed at construction and returned through getters.
 */
using App.Definitions;
using App.Model;
using PropertyGrid;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;

namespace App.Support
{
    internal class OverallSettings : IGridDataOverallSettings
    {
        private readonly ImporterBase owner;
        private readonly Configuration2 configuration;
        private readonly INamedDorvetecCollection<IAddInPropertyValue> properties;
        private readonly GridPropertyValueList modelPropertyValues;
        private readonly GridDataSettingsCollection dataSettings;

        public ImporterBase GetOwner()
        {
            return owner;
        }

        public Configuration2 GetTable()
        {
            return configuration;
        }

        private INamedDorvetecCollection<IAddInPropertyValue> GetProperties()
        {
            return properties;
        }

        public OverallSettings(ITableBindings table, ImporterBase owner, Configuration2 configuration = null, TableExportReason? exportReason = null, bool useConfiguration = false, ObjectInstance instance = null)
        {
            this.owner = owner;
            this.configuration = configuration;
            // The target defaults to the model context's parent element when no instance is given.
            ObjectInstance target = instance;
            if (instance == null)
            {
                target = owner?.GetModelContext()?.ParentElement;
            }
            // An explicit configuration, or useConfiguration set to true, passes configuration as
            // is, even when it is null. Only when both are absent is the owner's active
            // configuration used. The non-short-circuit operator evaluates both sides but gives
            // the same result as ||.
            PropertyValueStore values = GetOwner().GetConfigurationPropertyValues(GetTable() != null | useConfiguration ? GetTable() : GetOwner().GetActiveConfiguration());
            // With no configuration values, the owner's user values are used directly for the
            // target. Otherwise PropertyValueCollection2 combines the configuration values with
            // the user values.
            if (values == null)
            {
                properties = GetOwner().GetUserPropertyValues().GetCollection(target);
            }
            else
            {
                properties = new PropertyValueCollection2(values, GetOwner().GetUserPropertyValues(), target);
            }
            dataSettings = new GridDataSettingsCollection(table, owner, configuration, exportReason, target, useConfiguration);
            modelPropertyValues = new GridPropertyValueList();
            ObjectInstance source = instance ?? GetOwner().GetModelContext()?.ParentElement;
            TableRow row = source?.propertyGroup;
            if (row != null)
            {
                foreach (PropertyInstance property in row.GetProperties())
                {
                    // Copies, as name and value pairs, only properties whose definition is owned
                    // by the very same object as the current definition, compared by reference.
                    if (ReferenceEquals(property.GetDefinition().Owner, GetOwner().GetModelContext().GetCurrentDefinition()))
                    {
                        GetModelValues().Add(new GridPropertyValue(property.Name, property.Value));
                    }
                }
            }
        }

        public INamedDorvetecCollection<IAddInPropertyValue> Properties
        {
            get
            {
                return GetProperties();
            }
        }

        public INamedDorvetecCollection<IGridDataSettings> GridDataSettings
        {
            get
            {
                return GetDataSettings();
            }
        }

        public GridPropertyValueList GetModelValues()
        {
            return modelPropertyValues;
        }

        public INamedDorvetecCollection<IGridDataModelPropertyValue> GetModelPropertyValues()
        {
            return GetModelValues();
        }

        public GridDataSettingsCollection GetDataSettings()
        {
            return dataSettings;
        }
    }
}
