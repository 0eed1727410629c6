using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.Model
{
	/// <summary>
	/// The rows of a table or of a repeat group, in order. Bound views and grids follow its
	/// ListChanged events; AddNew, Insert and RemoveAt change the rows. The columns that views
	/// show are the property descriptors the table hands it, one per column.
	/// </summary>
	internal partial class RowCollection : BindingList<TableRow>, ITypedList
	{
		private readonly List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

		private EventHandler<RowRemovingEventArgs> rowRemoving;

		private readonly global::App.Properties.RepeatGroup table;

		public RowCollection()
		{
		}

		/// <summary>The rows of the given repeat group (a table's rows are its first group's).</summary>
		public RowCollection(global::App.Properties.RepeatGroup table)
		{
			this.table = table;
		}

		/// <summary>The repeat group whose rows these are; null for a list made without one.</summary>
		public global::App.Properties.RepeatGroup GetTable() => table;

		public global::App.Properties.RepeatGroup D() => GetTable();

		/// <summary>Adds a column's descriptor; bound views are told a column was added.</summary>
		public void AddDescriptor(PropertyDescriptor descriptor)
		{
			descriptors.Add(descriptor);
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, descriptor));
		}

		/// <summary>
		/// Puts the descriptor in place of the one with the same name (for example one flagged
		/// anew); a descriptor with no namesake is added.
		/// </summary>
		public void ReplaceDescriptor(PropertyDescriptor descriptor)
		{
			int index = IndexOfDescriptor(descriptor.Name);
			if (index == -1)
			{
				AddDescriptor(descriptor);
				return;
			}
			descriptors[index] = descriptor;
			OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, descriptor));
		}

		/// <summary>Removes the descriptor with the same name; bound views are told a column went.</summary>
		public void RemoveDescriptor(PropertyDescriptor descriptor)
		{
			int index = IndexOfDescriptor(descriptor.Name);
			if (index != -1)
			{
				descriptors.RemoveAt(index);
				OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, descriptor));
			}
		}

		/// <summary>
		/// Puts the descriptor in place of its namesake (adding it when there is none) after a
		/// column's values were reset; bound views are told to reread the whole list.
		/// </summary>
		public void ResetDescriptor(PropertyDescriptor descriptor)
		{
			int index = IndexOfDescriptor(descriptor.Name);
			if (index == -1)
				descriptors.Add(descriptor);
			else
				descriptors[index] = descriptor;
			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		/// <summary>Numbers each row by its place in the list again (as a repeat group renumbers its rows).</summary>
		public void Renumber()
		{
			for (int index = 0; index < Count; index++)
				this[index].dvP = index;
		}

		private int IndexOfDescriptor(string name)
		{
			return descriptors.FindIndex(item => item.Name == name);
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return new PropertyDescriptorCollection(descriptors.ToArray());
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return string.Empty;
		}

		/// <summary>Called with each row just before it is removed.</summary>
		public void AddRowRemovingHandler(EventHandler<RowRemovingEventArgs> handler)
		{
			rowRemoving += handler;
		}

		public void RemoveRowRemovingHandler(EventHandler<RowRemovingEventArgs> handler)
		{
			rowRemoving -= handler;
		}

		protected override void RemoveItem(int index)
		{
			rowRemoving?.Invoke(this, new RowRemovingEventArgs(this[index]));
			base.RemoveItem(index);
		}

		/// <summary>
		/// Holds back ListChanged events for the life of the returned scope (a bulk change of
		/// values); when it is disposed, bound views are reset once.
		/// </summary>
		public IDisposable DuringValueUpdate()
		{
			return new UpdateScope(this);
		}

		public IDisposable e() => DuringValueUpdate();

		public IDisposable H() => DuringValueUpdate();

		public IDisposable Flush() => DuringValueUpdate();

		/// <summary>Adds a new row at the end (made by the AddingNew handler of the list's owner).</summary>
		public TableRow d() => AddNew();

		public TableRow Add() => AddNew();

		/// <summary>The row that is about to be removed.</summary>
		public sealed class RowRemovingEventArgs : EventArgs
		{
			private readonly TableRow row;

			public RowRemovingEventArgs(TableRow row)
			{
				this.row = row;
			}

			public TableRow GetRow()
			{
				return row;
			}
		}

		private sealed class UpdateScope : IDisposable
		{
			private RowCollection owner;

			private readonly bool raised;

			public UpdateScope(RowCollection owner)
			{
				this.owner = owner;
				raised = owner.RaiseListChangedEvents;
				owner.RaiseListChangedEvents = false;
			}

			public void Dispose()
			{
				if (owner == null)
				{
					return;
				}
				owner.RaiseListChangedEvents = raised;
				if (raised)
				{
					owner.ResetBindings();
				}
				owner = null;
			}
		}
	}
}
