/*
 * Counts every change to a Collection<T0>: the insert, remove, replace and clear overrides each
 * call the base and then add one to a counter that ChangeCount reads, so two different readings
 * mean a change happened between them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace App.OwnerGantt
{
	internal class ChangeTrackingCollection<T0> : Collection<T0>
	{
		private int changeCount;

		public int ChangeCount()
		{
			return this.changeCount;
		}

		public ChangeTrackingCollection()
		{
		}

		public ChangeTrackingCollection(IEnumerable<T0> items)
		{
			foreach (T0 item in items)
			{
				base.Add(item);
			}
			// Collection.Add goes through the InsertItem override, so each item is already counted
			// and this adds one more: three items give 4, an empty sequence gives 1.
			this.changeCount++;
		}

		protected override void InsertItem(int index, T0 item)
		{
			base.InsertItem(index, item);
			this.changeCount++;
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			this.changeCount++;
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			this.changeCount++;
		}

		protected override void SetItem(int index, T0 item)
		{
			base.SetItem(index, item);
			this.changeCount++;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
	internal sealed class MarkerAttribute : Attribute
	{
	}
}
