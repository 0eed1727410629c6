/*
 * Holds one row per table or intelligent object of the model that has binding info for the
 * importer, in model order: tables first, then intelligent objects, with unbound items left out.
 * Every row shares the same optional configuration. The importer-level values built from that
 * configuration serve as each row's parent level for schema lookups. Inserting keeps rows in model
 * order by mapping a model position onto the subset of bound items, and the per-host methods act
 * on the row for a host and do nothing when it has none.
 */
using App.Definitions;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueProviders;

namespace App.Support
{
	internal class SlotPropertyList : PropertyBindingList<TableConfigurationView>
	{
        private readonly FacilityModel _dorvetecIAddInResources;
		private readonly ImporterBase _doubleLinkedList;
		private readonly Configuration2 _parentTable;

        public FacilityModel GetContext() => _dorvetecIAddInResources;
        public ImporterBase GetSchemaSource() => _doubleLinkedList;
        public Configuration2 GetColumn() => _parentTable;

        public SlotPropertyList(FacilityModel dorvetecIAddInResources, ImporterBase doubleLinkedList, Configuration2 parentTable) :
			base(dorvetecIAddInResources ,dorvetecIAddInResources?.Runtime?.HWG)
		{
            _dorvetecIAddInResources = dorvetecIAddInResources;
			_doubleLinkedList = doubleLinkedList;
			_parentTable = parentTable;

			// Items without binding info get no row, so a row's index can be lower than its item's
			// model index.
			foreach(ITableBindings p in dorvetecIAddInResources.GetTables().Concat<ITableBindings>(dorvetecIAddInResources.EnumerateIntelligentObjects()))
			{
				var hsp = p.GetBindingInfoFor(GetSchemaSource());
				if(hsp != null)
					this.Add(new TableConfigurationView(hsp, p, GetColumn()));
			}
		}

        protected override AddInPropertySet GetPropertySchema()
        {
			return GetSchemaSource().Schema.a();
        }

        protected override INamedDorvetecCollection<IAddInPropertyValue> GetOtherProperties(TableConfigurationView source)
        {
			return source.GetUserAddInPropertyValuesWithDefaults();
        }

        protected override INamedDorvetecCollection<IAddInPropertyValue>[] GetHierachicalProperties(TableConfigurationView source)
        {
			// With a configuration, the parent level is that configuration's values backed by the
			// importer's user values; without one, it is the user values alone, as a collection
			// for the parent element.
			INamedDorvetecCollection<IAddInPropertyValue> result = GetColumn() != null ?
				new PropertyValueCollection2(GetSchemaSource().GetConfigurationPropertyValues(GetColumn()), GetSchemaSource().GetUserPropertyValues(), GetContext()?.ParentElement) :
				GetSchemaSource().GetUserPropertyValues().GetCollection((ObjectInstance)GetContext()?.ParentElement);

            return new INamedDorvetecCollection<IAddInPropertyValue>[] { result };
        }

        /// <summary>
        /// The position is input's index in the same tables-then-intelligent-objects sequence the
        /// constructor walks.
        /// </summary>
        public void AddPropertyItem(ITableBindings input) => InsertPropertyItemAt(GetContext().GetTables().Concat<ITableBindings>(GetContext().EnumerateIntelligentObjects()).ToList().IndexOf(input), input);

        internal void SetModelElement(Table2 table)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == table);
			found?.RaiseTableNameChanged();
		}

		internal void RemovePropertyItem(ITableBindings input)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == input);
			if(found != null)
			{
				// Remove throws NotSupportedException while AllowRemove is false, so removal is
				// allowed for this one call only.
				AllowRemove = true;
				Remove(found);
				AllowRemove = false;
			}
		}
		
		internal void InsertPropertyItemAt(int position, ITableBindings input)
		{
            var hsp = input.GetBindingInfoFor(GetSchemaSource());
			if (hsp != null)
			{
				List<IndexedItem<int, ITableBindings>> proj = GetContext().GetTables().Concat<ITableBindings>(GetContext().EnumerateIntelligentObjects()).Select((x, index) => new IndexedItem<int, ITableBindings>(index, x)).ToList();
				// When input is not yet in the model, it is placed at position and every entry is
				// renumbered, shifting the items after it up by one.
				if (proj.FirstOrDefault(x => x.Host == input) == null)
				{
					proj.Insert(position, new IndexedItem<int, ITableBindings>(position, input));
					for (int i = 0; i < proj.Count; i++)
						proj[i] = new IndexedItem<int, ITableBindings>(i, proj[i].Host);
				}
				// The model indices of bound items, in order, map position onto a row index.
				// Example: model A (bound), B (unbound), C (bound), new bound D at position 2;
				// renumbered A0, B1, D2, C3, bound indices [0, 2, 3], IndexOf 2 gives 1, so D's
				// row goes between A's and C's.
				int newPosition = Array.IndexOf(proj.Where(x => x.Host.GetBindingInfoFor(GetSchemaSource()) != null).Select(x => x.Index).ToArray(), position);
				// -1 means position matched no bound item, and no row is added.
				if (newPosition != -1)
					Insert(newPosition, new TableConfigurationView(hsp, input, GetColumn()));
			}
		}

		internal void SetPropertyValueAt(ITableBindings host, object value, int index)
		{
			// Hosts without a row are ignored here and in every method below.
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.InsertColumnValue(value, index);
		}

		internal void SetPropertyValue(ITableBindings host, object value)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.AddColumnValue(value);
		}

		internal void ApplyPropertyValue(ITableBindings host, object value)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.RemoveColumnValue(value);
		}

        internal void ResetPropertyValue(ITableBindings host, object value)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.ResetColumnValue(value);
		}

		internal void SetPropertyText(ITableBindings host, string propertyName)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.RaisePropertyChanged(propertyName);
		}

		internal void SetPropertyValueText(ITableBindings host, object value, string text)
		{
			var found = this.FirstOrDefault(x => x.GetItem() == host);
			found?.SetColumnValue(value, text);
		}
	}
}
