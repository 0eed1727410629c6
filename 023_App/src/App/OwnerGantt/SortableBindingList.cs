/*
 * Implements BindingList's sort hooks over the underlying List<T>. ApplySortCore stores the
 * property and direction, sorts the list in place, and raises a Reset so bound views reload.
 * Because List.Sort is unstable, items with equal keys can change order.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace App.OwnerGantt
{
	/// <summary>
	/// Sortable BindingList. Better performance for sorting large lists of objects over the base list.
	/// </summary>
	internal class SortableBindingList<T> : BindingList<T>
		where T : class
	{
		protected override bool SupportsSortingCore
		{
			get { return true; }
		}

		protected override bool IsSortedCore
		{
			get { return isSorted; }
		}

		protected override ListSortDirection SortDirectionCore
		{
			get { return sortDirection; }
		}

		protected override PropertyDescriptor SortPropertyCore
		{
			get { return sortProperty; }
		}

		protected override void RemoveSortCore()
		{
			sortDirection = ListSortDirection.Ascending;
			sortProperty = null;
			isSorted = false;
		}

		/// <summary>
		/// Sorts the items if overridden in a derived class
		/// </summary>
		protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
		{
			sortProperty = prop;
			sortDirection = direction;

			// When Items is not a List<T>, the property and direction are still recorded, but
			// nothing is sorted and IsSortedCore keeps its previous value.
			if (!(Items is List<T> itemsList))
				return;

			itemsList.Sort(CompareWithDirection);
			isSorted = true;

			OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		/// <summary>
		/// Provides a layer such that we can handle descending sorts properly
		/// </summary>
		private int CompareWithDirection(T x, T y)
		{
			int compare = CompareValues(x, y);
			// Negating the comparison also moves null values from first place to last place in a
			// descending sort.
			if (sortDirection == ListSortDirection.Descending)
			{
				compare = -compare;
			}

			return compare;
		}

		private int CompareValues(T x, T y)
		{
			object valueX = x == null ? null : sortProperty?.GetValue(x);
			object valueY = y == null ? null : sortProperty?.GetValue(y);

			// Null values, and every value when no sort property is set, sort before non-null
			// values and compare equal to each other.
			if (valueX == null)
			{
				return valueY == null ? 0 : -1;
			}
			
			if (valueY == null)
				return 1;

			if (valueX is IComparable comparable)
				return comparable.CompareTo(valueY);

			if (valueX.Equals(valueY))
				return 0;

			// Values that are not IComparable and not equal are ordered by their ToString text.
			return string.Compare(valueX.ToString(), valueY.ToString());
		}

		#region Private Fields
		private bool isSorted;
		private ListSortDirection sortDirection = ListSortDirection.Ascending;
		private PropertyDescriptor sortProperty;
		#endregion Private Fields
	}
}
