/*
 * Exposes one importer's add-in property values to a property grid. It works either in default
 * mode, with no configuration, or for one named configuration layered over the importer's default
 * values. The PropertyValueContainer base reads and writes through the two stores chosen here.
 * With a configuration, the configuration's store holds overrides and the importer's user store
 * supplies defaults; without one, the user store is edited directly and there are no defaults.
 * Table rows are kept in a SlotPropertyList built from the same model, importer and configuration,
 * and every item method forwards to that list.
 */
using App.Definitions;
using App.Facility;
using App.Model;
using App.Support;
using App.Tables;
using GalteZa;
using GalteZa.Extensions;
using System.ComponentModel;
using System.Reflection;
using ValueProviders;

namespace App.Properties
{
    internal class ImporterConfigurationView : PropertyValueContainer
    {
        public FacilityModel GetModelContext()
        {
            return modelContext;
        }

        private readonly FacilityModel modelContext;

        public ImporterBase GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// Fields are assigned before the list is built because the list is created through the
        /// getters; a null owner or configuration is passed to it as is.
        /// </summary>
        public ImporterConfigurationView(FacilityModel modelContext, ImporterBase owner, Configuration2 configuration)
        {
            this.modelContext = modelContext;
            this.owner = owner;
            this.configuration = configuration;
            tableConfigs = new SlotPropertyList(this.GetModelContext(), this.GetOwner(), this.GetConfiguration());
        }

        private readonly ImporterBase owner;

        public Configuration2 GetConfiguration()
        {
            return configuration;
        }

        private readonly Configuration2 configuration;

        [DisplayName("Configuration")]
        [Browsable(true)]
        [Obfuscation(Exclude = true)]
        public string Dorvetec__Configuration
        {
            get
            {
                // Shows the configuration's name, or "[Default]" (the same text as
                // ImporterBase.DefaultConfigurationLabel) when the view is in default mode.
                return this.GetConfiguration()?.GetName() ?? "[Default]";
            }
        }

        [DisplayName("TableConfigs")]
        [Browsable(true)]
        public SlotPropertyList TableConfigs
        {
            get
            {
                return tableConfigs;
            }
        }

        private readonly SlotPropertyList tableConfigs;

        protected override PropertyValueStore GetUserAddInPropertyValues()
        {
            if (this.GetConfiguration() == null)
            {
                // A null configuration means default mode, so edits go straight to the importer's
                // user store.
                return this.GetOwner().GetUserPropertyValues();
            }
            return this.GetOwner().GetConfigurationPropertyValues(this.GetConfiguration());
        }
        protected override PropertyValueStore GetDefaultUserAddInPropertyValues()
        {
            // Only a configuration view has defaults; returning null makes the base class store
            // empty values instead of clearing them.
            if (this.GetConfiguration() != null)
            {
                return this.GetOwner().GetUserPropertyValues();
            }
            return null;
        }

        public override INamedDorvetecCollection<IAddInPropertyValue> GetUserAddInPropertyValuesWithDefaults()
        {
            if (this.GetConfiguration() == null)
            {
                // Default mode lists the user store's values for the model's parent element; a
                // null model context gives a null element.
                return this.GetOwner().GetUserPropertyValues().GetCollection((ObjectInstance)this.GetModelContext()?.ParentElement);
            }
            // With a configuration, values come from its store and fall back to the importer's
            // user store for anything it does not hold.
            return new PropertyValueCollection2(this.GetOwner().GetConfigurationPropertyValues(this.GetConfiguration()), this.GetOwner().GetUserPropertyValues(), this.GetModelContext()?.ParentElement);
        }

        public void AddItem(ITableBindings item)
        {
            TableConfigs.AddPropertyItem(item);
        }

        internal void AddImportBinding(Table2 table)
        {
            TableConfigs.SetModelElement(table);
        }

        internal void RemoveItem(ITableBindings item)
        {
            TableConfigs.RemovePropertyItem(item);
        }

        internal void InsertItem(int low, ITableBindings item)
        {
            TableConfigs.InsertPropertyItemAt(low, item);
        }

        internal void InsertItemValue(ITableBindings item, object value, int index)
        {
            TableConfigs.SetPropertyValueAt(item, value, index);
        }

        internal void SetItemValue(ITableBindings item, object value)
        {
            TableConfigs.SetPropertyValue(item, value);
        }

        internal void RemoveItemValue(ITableBindings item, object value)
        {
            TableConfigs.ApplyPropertyValue(item, value);
        }

        internal void ResetItemValue(ITableBindings item, object value)
        {
            TableConfigs.ResetPropertyValue(item, value);
        }

        internal void RaiseConfigurationChanged()
        {
            // The name matches the Dorvetec__Configuration property, so bound grids re-read the
            // displayed configuration name.
            base.RaisePropertyChanged("Dorvetec__Configuration");
        }

        internal new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        internal void SetItemName(ITableBindings item, string text)
        {
            TableConfigs.SetPropertyText(item, text);
        }

        internal void SetItemValueNamed(ITableBindings item, object value, string text)
        {
            TableConfigs.SetPropertyValueText(item, value, text);
        }
    }
}
