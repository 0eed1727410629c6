using System.Collections;
using System.Collections.Generic;

namespace App.Facility
{
	/// <summary>
	/// A set of rows (row indices, or the items standing for rows such as selected steps) over a
	/// hash set. Empty is the shared empty set that callers get when nothing matches; it is never
	/// added to.
	/// </summary>
	internal sealed class RowSet<T> : IEnumerable<T>
	{
		public static readonly RowSet<T> Empty = new RowSet<T>(new HashSet<T>());

		private readonly HashSet<T> items;

		public RowSet(HashSet<T> items)
		{
			this.items = items ?? new HashSet<T>();
		}

		public int Count => this.items.Count;

		/// <summary>
		/// True when the set holds no row.
		/// </summary>
		public bool IsEmpty() => this.items.Count == 0;

		/// <summary>
		/// True when the row is in the set.
		/// </summary>
		public bool A(T item) => this.items.Contains(item);

		/// <summary>
		/// True when the set holds exactly the given rows.
		/// </summary>
		public bool SetEquals(IEnumerable<T> rows) => this.items.SetEquals(rows);

		public bool Contains(T item) => this.items.Contains(item);

		public bool Add(T item) => this.items.Add(item);

		/// <summary>
		/// The set's own rows, which a caller building the set adds to.
		/// </summary>
		public HashSet<T> GetItems() => this.items;

		public HashSet<T>.Enumerator B() => this.items.GetEnumerator();

		public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();
	}
}
