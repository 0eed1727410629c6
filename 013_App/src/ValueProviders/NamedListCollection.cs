using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using ListDefinition = App.Properties.ListDefinition;
using IListRestorer = PropertyGrid.IListRestorer;

namespace ValueProviders
{
	//====================================================================================================
	/// <summary>
	/// Represents the named lists of a model, in order.
	/// </summary>
	//====================================================================================================
	internal class NamedListCollection : BindingList<ListDefinition>, GalteZa.INamedLists
	{
		//================================================================================================
		internal NamedListCollection(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;
		}

		//================================================================================================
		protected override void InsertItem(int index, ListDefinition item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			mModule.RestoreElementAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			ListDefinition item = this[index];

			// Raised while the item is still in the list, so listeners can still read it at this
			// index before it goes.
			OnListChanged(
				new ListItemChangedArgs(
						item,
						index
				)
			);

			base.RemoveItem(index);

			// The model is told only after the base removal, so it never sees a list that still
			// holds the item.
			mModule.RemoveElementFromList(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed item.
			ListDefinition[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (ListDefinition item in items)
			{
				mModule.RemoveElementFromList(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int		index,
			ListDefinition	item
			)
		{
			ListDefinition oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				mModule.ReplaceElementInList(index, oldItem, item);
			}
		}

		//================================================================================================
		/// <summary>
		/// The list of the given name, compared as names are; null if no list has it.
		/// </summary>
		public ListDefinition d(string category)
		{
			return this.Items.FirstOrDefault(list => Csv.NameComparer.NamesEqual(list.Name, category));
		}

		//================================================================================================
		public ListDefinition Find(string name)
		{
			return d(name);
		}

		//================================================================================================
		/// <summary>
		/// Every list of the given name, compared as names are.
		/// </summary>
		public IEnumerable<ListDefinition> FindByName(string name)
		{
			return this.Items.Where(list => Csv.NameComparer.NamesEqual(list.Name, name));
		}

		//================================================================================================
		/// <summary>
		/// Removes the list, first gathering from the model's listeners the handles they need to
		/// restore their references to it; returns those handles (null if the list is absent).
		/// </summary>
		public object RemoveAndNotify(ListDefinition item)
		{
			int index = IndexOf(item);
			if (index == -1)
			{
				return null;
			}

			// Gathered while the list is still in place, so listeners can still reach it.
			var restoreHandles = new Dictionary<IListRestorer, object>();
			mModule.RestoreElementHandles(item, restoreHandles);

			RemoveAt(index);

			return restoreHandles;
		}

		//================================================================================================
		/// <summary>
		/// Counterpart of RemoveAndNotify: reinserts the list and hands the listeners back their handles.
		/// </summary>
		public void InsertAndNotify(int index, ListDefinition item, object restoreHandles)
		{
			Insert(index, item);

			if (restoreHandles is Dictionary<IListRestorer, object> handles)
			{
				mModule.NotifyListRestored(item, index, handles);
			}
		}

		//================================================================================================
		// The model's lists as add-ins see them: found by index or name, made through the model so
		// each new list gets a free name and joins the model's lists.
		int GalteZa.IDorvetecCollection<GalteZa.INamedList>.Count => Count;

		GalteZa.INamedList GalteZa.IDorvetecCollection<GalteZa.INamedList>.this[int index] => this[index];

		GalteZa.INamedList GalteZa.INamedDorvetecCollection<GalteZa.INamedList>.this[string name] => Find(name);

		IEnumerator<GalteZa.INamedList> IEnumerable<GalteZa.INamedList>.GetEnumerator()
		{
			foreach (ListDefinition list in this)
				yield return list;
		}

		/// <summary>A new list of strings, the kind a list holds unless asked for another.</summary>
		GalteZa.INamedList GalteZa.IMutableDorvetecCollection<GalteZa.INamedList>.Create() => mModule.CreateStringList();

		bool GalteZa.IMutableDorvetecCollection<GalteZa.INamedList>.Remove(GalteZa.INamedList item) => Remove(item as ListDefinition);

		public void RemoveRange(int index, int count)
		{
			for (int i = 0; i < count; i++)
				RemoveAt(index);
		}

		GalteZa.INamedList GalteZa.INamedLists.AddStringList(string name) => mModule.CreateStringList(name);

		GalteZa.INamedList GalteZa.INamedLists.AddObjectList(string name) => mModule.CreateObjectList(name);

		GalteZa.INamedList GalteZa.INamedLists.AddNodeList(string name) => mModule.CreateNodeList(name);

		GalteZa.INamedList GalteZa.INamedLists.AddTransporterList(string name) => mModule.CreateTransporterList(name);

		private readonly FacilityModel mModule;
	}
}
