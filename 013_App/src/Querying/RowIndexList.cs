/*
 * Presents a subset of a query table, chosen by row indices, as a bindable list. Reads go through
 * the indices, while item properties and the list name come from the table, so the subset binds
 * with the same columns. The mutating IList members forward to the whole table.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using BrideLin.DTO;

namespace Querying
{
	internal class RowIndexList : ITypedList, IEnumerable<BrideLin.DTO.TableRowDataDTO>, IEnumerable, IList
	{
		private readonly QueryTable table;
		private readonly int[] rowIndices;
		public RowIndexList(QueryTable aa, int[] ab)
		{
			this.table = aa;
			this.rowIndices = ab;
		}
		private QueryTable GetTable() => this.table;
		private int[] GetRowIndices() => this.rowIndices;

		/// <summary>
		/// One table enumerator is walked forward idx minus previous steps per index. For indices 2
		/// and 5 it moves three times to reach row 2, then three more to reach row 5. The indices
		/// must ascend for each yield to land on its row.
		/// </summary>
		public IEnumerator<BrideLin.DTO.TableRowDataDTO> GetEnumerator()
		{
			IEnumerator<BrideLin.DTO.TableRowDataDTO> rows = this.GetTable().GetEnumerator();
			int previous = -1;
			foreach (var idx in this.GetRowIndices())
			{
				// Advance up to our index, so we can skip some rows
				int steps = idx - previous;
				for (int ii = 0; ii < steps; ii++)
				{
					rows.MoveNext();
				}
				yield return rows.Current;
				previous = idx;
			}
		}
		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
		public bool IsReadOnly => ((IList)this.GetTable()).IsReadOnly;
		public bool IsFixedSize => ((IList)this.GetTable()).IsFixedSize;
		/// <summary>
		/// Count is the number of indices, not the table's row count.
		/// </summary>
		public int Count => this.GetRowIndices().Length;
		public object SyncRoot => ((ICollection)this.GetTable()).SyncRoot;
		public bool IsSynchronized => ((ICollection)this.GetTable()).IsSynchronized;

		public string GetListName(PropertyDescriptor[] aa) => ((ITypedList)this.GetTable()).GetListName(aa);
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] aa) => ((ITypedList)this.GetTable()).GetItemProperties(aa);
		public object this[int index]
		{
			get
			{
				// Out-of-range positions give null instead of throwing, and the setter ignores
				// values.
				if (index >= 0 && index < this.GetRowIndices().Length)
				{
					var rows = this.GetTable();
					return rows[this.GetRowIndices()[index]];
				}
				return null;
			}
			set { }
		}

		public int Add(object value) => ((IList)this.GetTable()).Add(value);
		public bool Contains(object value) => ((IList)this.GetTable()).Contains(value);
		public void Clear() => ((IList)this.GetTable()).Clear();
		/// <summary>
		/// IndexOf, Insert and RemoveAt work in table positions, not positions within this list.
		/// </summary>
		public int IndexOf(object value) => ((IList)this.GetTable()).IndexOf(value);
		public void Insert(int index, object value) => ((IList)this.GetTable()).Insert(index, value);
		public void Remove(object value) => ((IList)this.GetTable()).Remove(value);
		public void RemoveAt(int index) => ((IList)this.GetTable()).RemoveAt(index);
		public void CopyTo(System.Array array, int index) => ((ICollection)this.GetTable()).CopyTo(array, index);
	}
}
