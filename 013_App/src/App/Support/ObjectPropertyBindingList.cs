/*
 * Holds the rows shown for one importer: a leading row with no configuration, for the importer as
 * a whole, then one row per configuration the importer returns, in that order. Table-binding
 * changes reach the rows in two ways. Item and value changes go to every row, while name and
 * value-text changes go either to all rows (null configuration) or to the single row for the given
 * configuration. Rows are removed only through RemoveColumn, which briefly lifts the base's ban on
 * removal.
 */
using App.Definitions;
using App.Facility;
using App.Properties;
using App.Tables;
using GalteZa;
using GalteZa.Extensions;
using System.ComponentModel;
using System.Linq;
using ValueProviders;

namespace App.Support
{
	internal class ObjectPropertyBindingList : PropertyBindingList<ImporterConfigurationView>
	{
		private readonly FacilityModel _dorvetecIAddInResources;
		private readonly ImporterBase _doubleLinkedList;

		FacilityModel GetModel() => _dorvetecIAddInResources;
		ImporterBase GetImporter() => _doubleLinkedList;

		public ObjectPropertyBindingList(FacilityModel dorvetecIAddInResources, ImporterBase doubleLinkedList) :
			base(dorvetecIAddInResources, dorvetecIAddInResources?.Runtime?.HWG)
		{
            _dorvetecIAddInResources = dorvetecIAddInResources;
            _doubleLinkedList = doubleLinkedList;

			// Added first, so in the constructor's layout each configuration row sits one position
			// higher than its configuration does in GetConfigurations.
			this.Add(new ImporterConfigurationView(GetModel(), GetImporter(), null));
			foreach (Configuration2 dTableRoot in GetImporter().GetConfigurations())
			{
				this.Add(new ImporterConfigurationView(GetModel(), GetImporter(), dTableRoot));
			}
		}

        protected override AddInPropertySet GetPropertySchema()
        {
			return GetImporter().Schema.A();
        }
        protected override INamedDorvetecCollection<IAddInPropertyValue> GetOtherProperties(ImporterConfigurationView source)
        {
			return source.GetUserAddInPropertyValuesWithDefaults();
        }

        protected override INamedDorvetecCollection<IAddInPropertyValue>[] GetHierachicalProperties(ImporterConfigurationView source)
        {
            return null; //No further tree levels
        }

        internal void AddColumn(Configuration2 toAdd) => this.Add(new ImporterConfigurationView(GetModel(), GetImporter(), toAdd));

		internal void RefreshColumn(Configuration2 toUpdate)
		{
			// First throws InvalidOperationException when no row holds toUpdate, so the
			// configuration must already have a row, for example one added through AddColumn.
			var found = this.First(x => x.GetConfiguration() == toUpdate);
			found?.RaiseConfigurationChanged();            
		}

		internal void RemoveColumn(Configuration2 itemToRemove)
		{
			var found = this.First(x => x.GetConfiguration() == itemToRemove);
			if(found != null)
			{
				// Changing AllowRemove on a BindingList raises a Reset ListChanged while events
				// are on; turning events off around each change spares bound views a reset, while
				// Remove itself still raises its ItemDeleted notification.
				RaiseListChangedEvents = false;
				AllowRemove = true;
				RaiseListChangedEvents = true;

				// Remove throws NotSupportedException while AllowRemove is false, which the base
				// constructor sets.
				Remove(found);

				RaiseListChangedEvents = false;
				AllowRemove = false;
				RaiseListChangedEvents = true;
			}
        }        

		internal void InsertColumnAfter(Configuration2 insertAfter, int indexInHSP)
		{			
			// The +1 steps past indexInHSP, so indexInHSP 0 puts the new row at position 1, right
			// after the leading configuration-less row of the constructor's layout.
			Insert(indexInHSP + 1, new ImporterConfigurationView(GetModel(), GetImporter(), insertAfter));
		}

		internal void SetModelElement(Table2 table)
		{
			// Every row, the configuration-less one included, adds an import binding for table.
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.AddImportBinding(table);
		}

		internal void SetPropertyItem(ITableBindings host)
		{
			// Every row drops host from its items.
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.RemoveItem(host);
		}

		internal void SetPropertyItemAt(int position, ITableBindings host)
		{
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
            {
					y.InsertItem(position, host);
			}
		}

		public void ApplyPropertyItem(ITableBindings host)
		{
			// Every row adds host to its items; SetPropertyItemAt instead inserts it at a given
			// position.
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.AddItem(host);
		}

		internal void SetPropertyValueAt(ITableBindings host, object value, int index)
		{
            foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.InsertItemValue(host, value, index);
		}

		internal void SetPropertyValue(ITableBindings host, object value)
		{
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.SetItemValue(host, value);
		}

		internal void ApplyPropertyValue(ITableBindings host, object value)
		{			
			// Every row removes value for host.
			foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
				y.RemoveItemValue(host, value);
		}        

        internal void ResetPropertyValue(ITableBindings host, object value)
        {
            foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
                y.ResetItemValue(host, value);
        }

        internal void SetColumnName(Configuration2 tableRoot, string propertyName)
		{
			// A null tableRoot reaches all rows, including the configuration-less one; otherwise
			// only the matching row is notified, and First throws if none matches. The two methods
			// below split the same way.
			if (tableRoot == null)
			{
				foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
					y.RaisePropertyChanged(propertyName);
			}
			else
			{
				var found = this.First(x => x.GetConfiguration() == tableRoot);
				found?.RaisePropertyChanged(propertyName);
            }
		}

		internal void SetColumnPropertyText(Configuration2 tableRoot, ITableBindings host, string name)
		{
			if (tableRoot == null)
			{
				foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
					y.SetItemName(host, name);
			}
			else
			{
				var found = this.First(x => x.GetConfiguration() == tableRoot);
				found?.SetItemName(host, name);
			}
		}

		internal void SetColumnPropertyValue(Configuration2 tableRoot, ITableBindings host, object value, string name)
		{
			if (tableRoot == null)
			{
				foreach (ImporterConfigurationView y in (BindingList<ImporterConfigurationView>)this)
					y.SetItemValueNamed(host, value, name);
			}
			else
			{
				var found = this.First(x => x.GetConfiguration() == tableRoot);
				found?.SetItemValueNamed(host, value, name);
			}
		}
	}
}
