using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using RateTable = AutoCompleteProviders.RateTable;

namespace Engine
{
	//====================================================================================================
	/// <summary>
	/// Represents the rate tables of a model, in order.
	/// </summary>
	//====================================================================================================
	internal class RateTableCollection : BindingList<RateTable>, GalteZa.IRateTables
	{
		//================================================================================================
		internal RateTableCollection(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;
		}

		//================================================================================================
		protected override void InsertItem(int index, RateTable item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			item.SetOwner(mModule);
			mModule.RemoveCrewAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			RateTable item = this[index];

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
			mModule.DeleteCrew(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed item.
			RateTable[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (RateTable item in items)
			{
				mModule.DeleteCrew(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int		index,
			RateTable	item
			)
		{
			RateTable oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				item.SetOwner(mModule);
				mModule.ReplaceCrew(index, oldItem, item);
			}
		}

		//================================================================================================
		// The model's rate tables as add-ins see them, by index and by name.
		int GalteZa.IDorvetecCollection<GalteZa.IRateTable>.Count => Count;

		GalteZa.IRateTable GalteZa.IDorvetecCollection<GalteZa.IRateTable>.this[int index] => this[index];

		GalteZa.IRateTable GalteZa.INamedDorvetecCollection<GalteZa.IRateTable>.this[string name] => this.Items.FirstOrDefault(table => Csv.NameComparer.NamesEqual(table.Name, name));

		System.Collections.Generic.IEnumerator<GalteZa.IRateTable> System.Collections.Generic.IEnumerable<GalteZa.IRateTable>.GetEnumerator()
		{
			foreach (RateTable table in this)
				yield return table;
		}

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
