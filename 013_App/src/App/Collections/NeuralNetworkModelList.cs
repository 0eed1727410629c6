using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using GalteZa;

using NeuralNetworkModel = App.FunctionBases.NeuralNetworkModel;

namespace App.Collections
{
	//====================================================================================================
	/// <summary>
	/// Represents the neural network models of a model, in order.
	/// </summary>
	//====================================================================================================
	internal class NeuralNetworkModelList : BindingList<NeuralNetworkModel>, INeuralNetworkModels
	{
		//================================================================================================
		internal NeuralNetworkModelList(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;
		}

		//================================================================================================
		protected override void InsertItem(int index, NeuralNetworkModel item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			mModule.RemoveLaneAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			NeuralNetworkModel item = this[index];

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
			mModule.DeleteLane(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed item.
			NeuralNetworkModel[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (NeuralNetworkModel item in items)
			{
				mModule.DeleteLane(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int		index,
			NeuralNetworkModel	item
			)
		{
			NeuralNetworkModel oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				mModule.ReplaceLane(index, oldItem, item);
			}
		}

		//================================================================================================
		// The models as the add-in interface (IModel.NeuralNetworkModels) sees them; a name is
		// compared as names are, and an unknown name gives null.
		INeuralNetworkModel INamedDorvetecCollection<INeuralNetworkModel>.this[string name] => this.FirstOrDefault<NeuralNetworkModel>(model => Csv.NameComparer.NamesEqual(model.Name, name));

		INeuralNetworkModel IDorvetecCollection<INeuralNetworkModel>.this[int index] => this[index];

		IEnumerator<INeuralNetworkModel> IEnumerable<INeuralNetworkModel>.GetEnumerator()
		{
			foreach (NeuralNetworkModel model in this)
				yield return model;
		}

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
