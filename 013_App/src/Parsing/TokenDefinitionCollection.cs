using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using App.Tokens;

using Csv;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// Represents the token definitions of a model, in order; expressions look them up by name.
	/// </summary>
	//====================================================================================================
	internal class TokenDefinitionCollection : BindingList<TokenDefinition>
	{
		//================================================================================================
		internal TokenDefinitionCollection(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;
		}

		//================================================================================================
		/// <summary>
		/// The first token definition with this name (compared as model names are), or null.
		/// </summary>
		internal TokenDefinition FindByName(string name)
		{
			foreach (TokenDefinition item in this)
			{
				if (NameComparer.a(item.Name, name))
				{
					return item;
				}
			}

			return null;
		}

		//================================================================================================
		/// <summary>
		/// Every token definition with this name (compared as model names are), in list order.
		/// </summary>
		internal IEnumerable<TokenDefinition> a(string name)
		{
			return this.Where(item => NameComparer.a(item.Name, name));
		}

		internal IEnumerable<TokenDefinition> FindAllByName(string name) => a(name);

		//================================================================================================
		/// <summary>
		/// A new token definition of the model, under the default token name made unique among
		/// this list's names (a view's Add Token, a token read from a file, a project's own tokens).
		/// </summary>
		protected override object AddNewCore()
		{
			TokenDefinition item = TokenDefinition.Create(NameValidator.MakeUniqueName(TokenDefinition.DefaultTokenName, name => FindByName(name) != null), mModule);
			Add(item);
			return item;
		}

		//================================================================================================
		protected override void InsertItem(int index, TokenDefinition item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			mModule.RemovePropertyAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			TokenDefinition item = this[index];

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
			mModule.DeleteProperty(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed item.
			TokenDefinition[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (TokenDefinition item in items)
			{
				mModule.DeleteProperty(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int		index,
			TokenDefinition	item
			)
		{
			TokenDefinition oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				mModule.ReplaceProperty(index, oldItem, item);
			}
		}

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
