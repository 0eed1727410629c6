using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using App.Facility;

using App.Support2;

using Csv;

using GalteZa;

using WorkSchedule = App.Experimentation.WorkSchedule;

namespace AutoCompleteProviders
{
	//====================================================================================================
	/// <summary>
	/// Represents the collection of work schedules of a model; its grid shows one "Day N" column per
	/// day of the schedules' cycle.
	/// </summary>
	//====================================================================================================
	internal class WorkScheduleCollection : BindingList<WorkSchedule>, IWorkSchedules
	{
		//================================================================================================
		internal WorkScheduleCollection(FacilityModel module)
		{
			// The owning model; every insert, remove, clear and replace is forwarded to it so its
			// names and listeners stay in step with this list's indexes.
			mModule = module;

			this.AllowEdit = true;
			this.AllowRemove = true;
		}

		//================================================================================================
		internal WorkSchedule Find(Predicate<WorkSchedule> predicate)
		{
			// Linear scan in list order; the first match wins and null is returned when nothing
			// matches.
			foreach (WorkSchedule item in this)
			{
				if (predicate(item))
				{
					return item;
				}
			}

			return null;
		}

		//================================================================================================
		/// <summary>
		/// The grid column of the day at this zero-based index: day columns are named "Day N",
		/// counted from 1.
		/// </summary>
		internal string GetDayColumnName(int index)
		{
			return "Day " + (index + 1);
		}

		//================================================================================================
		/// <summary>
		/// The zero-based day index of a "Day N" column, or -1 for any other column.
		/// </summary>
		internal int GetDayIndex(string columnName)
		{
			string[] tokens = (columnName ?? string.Empty).Split(' ');

			if (tokens.Length == 2 && NameComparer.Matches(tokens[0], "Day"))
			{
				int day;

				if (int.TryParse(tokens[1], out day) && day >= 1)
				{
					return day - 1;
				}
			}

			return -1;
		}

		//================================================================================================
		// Each new schedule is made with this list's model as its owner.
		protected override object AddNewCore()
		{
			WorkSchedule item = new WorkSchedule(mModule, this);
			Add(item);
			return item;
		}

		//================================================================================================
		protected override void InsertItem(int index, WorkSchedule item)
		{
			// The item is placed first so the model is told about an index that already holds it.
			base.InsertItem(index, item);

			mModule.RemoveElementAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			WorkSchedule item = this[index];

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
			mModule.RemoveElement(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// Snapshot taken first because the base clear empties Items, and the model still has
			// to be told about each removed schedule.
			WorkSchedule[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (WorkSchedule item in items)
			{
				mModule.RemoveElement(item);
			}
		}

		//================================================================================================
		// Changes to elements are made through here, so the indexes all get handled properly.
		public void ReplaceAt(
			int				index,
			WorkSchedule	item
			)
		{
			WorkSchedule oldItem = this[index];

			// Putting the same instance back is a no-op, so the model gets no spurious replace.
			if (!object.ReferenceEquals(oldItem, item))
			{
				// The indexer set goes through SetItem, not RemoveItem and InsertItem, so the
				// model hears one replace rather than a delete and an insert.
				this[index] = item;

				mModule.ReplaceElement(index, oldItem, item);
			}
		}

		#region IWorkSchedules

		//================================================================================================
		IWorkSchedule IDorvetecCollection<IWorkSchedule>.this[int index] => this[index];

		//================================================================================================
		// Names compare as model names do; null when no schedule has the name.
		IWorkSchedule INamedDorvetecCollection<IWorkSchedule>.this[string name] =>
			Find(schedule => NameComparer.Matches(schedule.Name, name));

		//================================================================================================
		IEnumerator<IWorkSchedule> IEnumerable<IWorkSchedule>.GetEnumerator()
		{
			return this.Items.Cast<IWorkSchedule>().GetEnumerator();
		}

		#endregion

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
