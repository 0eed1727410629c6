using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using AutoCompleteProviders;

using GalteZa;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// Represents the day patterns of a model's work schedules, in order.
	/// </summary>
	//====================================================================================================
	internal class DayPatternCollection : BindingList<DayPattern2>, IDayPatterns
	{
		//================================================================================================
		internal DayPatternCollection(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;
		}

		//================================================================================================
		// Each new pattern is made with this list's model as its owner, under the model's first free name.
		protected override object AddNewCore()
		{
			DayPattern2 item = new DayPattern2(mModule, mModule.GetUniqueName("DayPattern"));
			Add(item);
			return item;
		}

		//================================================================================================
		protected override void InsertItem(int index, DayPattern2 item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			mModule.RemoveWorkCenterAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			DayPattern2 item = this[index];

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
			mModule.DeleteWorkCenter(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed item.
			DayPattern2[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (DayPattern2 item in items)
			{
				mModule.DeleteWorkCenter(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int		index,
			DayPattern2	item
			)
		{
			DayPattern2 oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				mModule.ReplaceWorkCenter(index, oldItem, item);
			}
		}

		//================================================================================================
		/// <summary>
		/// The pattern whose work periods match the given ones (same start, end and value, in order);
		/// when none does, a new pattern of them is added under the first free name.
		/// </summary>
		public DayPattern2 GetOrCreate(IEnumerable<WorkPeriod> periods)
		{
			WorkPeriod[] wanted = periods.ToArray();
			foreach (DayPattern2 pattern in this)
			{
				if (pattern.WorkPeriods.Count == wanted.Length
					&& pattern.WorkPeriods.Zip<WorkPeriod, WorkPeriod, bool>(wanted, (have, want) => have.Start == want.Start && have.End == want.End && have.Value == want.Value).All(same => same))
				{
					return pattern;
				}
			}

			string name;
			int number = this.Count;
			do
			{
				number++;
				name = "DayPattern" + number;
			}
			while (this[name] != null);

			DayPattern2 created = new DayPattern2(mModule, name);
			foreach (WorkPeriod period in wanted)
			{
				created.WorkPeriods.Add(period);
			}
			Add(created);
			return created;
		}

		//================================================================================================
		/// <summary>
		/// The pattern of the given name, compared as names are; null if no pattern has it.
		/// </summary>
		public DayPattern2 this[string name] => this.FirstOrDefault<DayPattern2>(pattern => Csv.NameComparer.NamesEqual(pattern.Name, name));

		IDayPattern INamedDorvetecCollection<IDayPattern>.this[string name] => this[name];

		IDayPattern IDorvetecCollection<IDayPattern>.this[int index] => this[index];

		IEnumerator<IDayPattern> IEnumerable<IDayPattern>.GetEnumerator()
		{
			foreach (DayPattern2 pattern in this)
				yield return pattern;
		}

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
