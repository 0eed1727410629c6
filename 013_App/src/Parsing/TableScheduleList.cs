/*
 * Keeps a module's table schedules in a bindable list and reports each list change to the facility
 * model. Adding goes through InsertItem, which calls RemoveProcessAt with the item and its index.
 * Removing and clearing call DeleteProcess for each item. ReplaceAt calls ReplaceProcess. XML
 * writing covers only the items the module owns, and reading adds each loaded schedule through the
 * normal Add path, so the model is told about those items too.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using App.Experimentation;

using App.Facility;

using App.Support2;

using AddInContexts;

namespace Parsing
{
	//====================================================================================================
	/// <summary>
	/// Represents the collection of table schedule objects for each data table in the module.
	/// </summary>
	//====================================================================================================
	internal class TableScheduleList : BindingList<TableSchedule>
	{
		//================================================================================================
		internal TableScheduleList(FacilityModel module)
		{
			mModule = module;

			this.AllowEdit = true;
			this.AllowNew = true;
			this.AllowRemove = true;
		}

		//================================================================================================
		internal TableSchedule Find(Predicate<TableSchedule> predicate)
		{
			// A linear scan that returns the first match in list order, or null when nothing
			// matches.
			foreach (TableSchedule item in this)
			{
				if (predicate(item))
				{
					return item;
				}
			}

			return null;
		}

		//================================================================================================
		protected override object AddNewCore()
		{
			TableSchedule item = new TableSchedule(mModule);

			// Add goes through InsertItem, so a new row from the grid is reported to the model
			// like any other insert.
			this.Add(item);

			return item;
		}

		//================================================================================================
		protected override void InsertItem(int index, TableSchedule item)
		{
			base.InsertItem(index, item);

			// The model is called after the base insert, so the item is already at index when the
			// model sees it.
			mModule.RemoveProcessAt(item, index);
		}

		//================================================================================================
		protected override void RemoveItem(int index)
		{
			TableSchedule item = this[index];

			// This event is raised while the item is still in the list, before the base removal
			// raises its own ListChanged. The model is told last.
			OnListChanged(
				new ListItemChangedArgs(
						item,
						index
				)
			);

			base.RemoveItem(index);

			mModule.DeleteProcess(item);
		}

		//================================================================================================
		protected override void ClearItems()
		{
			// The snapshot is needed because base.ClearItems empties Items before the model is
			// told. Without it, no DeleteProcess calls would be made.
			TableSchedule[] items = this.Items.ToArray();

			base.ClearItems();

			foreach (TableSchedule item in items)
			{
				mModule.DeleteProcess(item);
			}
		}
		
		//================================================================================================
		// We need to handle changes to elements like this, so the indexes all get handled properly.
		public void ReplaceAt(
			int				index,
			TableSchedule	item
			)
		{
			TableSchedule oldItem = this[index];

			// Putting the same instance back does nothing. Setting the indexer goes through
			// SetItem and not InsertItem, so the model is told here instead.
			if (!object.ReferenceEquals(oldItem, item))
			{
				this[index] = item;

				mModule.ReplaceProcess(index, oldItem, item);
			}
		}

		//================================================================================================
		internal void WriteXml(XmlWriter writer)
		{
			// An empty list writes no TableSchedules element at all. A list whose items belong to
			// other modules still writes an empty element.
			if (this.Count == 0)
			{
				return;
			}

			writer.WriteStartElement("TableSchedules");

			foreach (TableSchedule item in this)
			{
				if (item.IsOwnedBy(mModule))
				{
					item.WriteXml(writer);
				}
			}

			writer.WriteEndElement();
		}

		//================================================================================================
		internal bool ReadXml(
			XmlReader reader,
			LoadContext filesDict,
			FacilityModel module
			)
		{
			return XmlHelper.ReadElement(
					reader,
					"TableSchedules",
					null,
					itemReader =>
					{
						// The module passed in here, not mModule, is given to each loaded
						// schedule, and the list itself is passed as well.
						TableSchedule item =
							TableSchedule.Load(
									reader,
									filesDict,
									module,
									this
							);

						if (item != null)
						{
							// Adding through the list runs InsertItem, so each loaded schedule is
							// reported to the model as it arrives.
							this.Add(item);

							return true;
						}

						// A child that TableSchedule.Load does not produce an item from returns
						// false to the reader and adds nothing.
						return false;
					}
			);
		}

		//================================================================================================
		private readonly FacilityModel mModule;
	}
}
