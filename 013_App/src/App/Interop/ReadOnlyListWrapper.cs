/*
 * Presents a List<T> as a read-only list through both the non-generic and generic collection
 * interfaces, all implemented explicitly, so members are reachable only through an interface
 * reference. Reads forward to the wrapped list, and every mutating member throws
 * NotSupportedException.
 */
namespace App.Interop
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	internal sealed class ReadOnlyListWrapper<T> : ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
	{
		/// <summary>
		/// Held by reference, not copied: whoever owns the list can still change it, and those
		/// changes show through this view.
		/// </summary>
		private readonly List<T> list;

		/// <summary>
		/// A null list is not rejected here; the first member that touches it throws instead.
		/// </summary>
		public ReadOnlyListWrapper( List<T> list )
		{
			this.list = list;
		}

		/// <summary>
		/// Both GetEnumerator members hand out the list's own enumerator, so changing the
		/// underlying list during an enumeration makes that enumeration throw
		/// InvalidOperationException.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		int ICollection.Count => this.list.Count;

		bool ICollection.IsSynchronized => false;

		/// <summary>
		/// The wrapper itself serves as the lock object, not the wrapped list.
		/// </summary>
		object ICollection.SyncRoot => this;

		void ICollection.CopyTo( Array array, int index )
		{
			( (ICollection)this.list ).CopyTo( array, index );
		}

		/// <summary>
		/// An index outside 0 to Count-1 surfaces as the list's ArgumentOutOfRangeException; only
		/// the setter is refused.
		/// </summary>
		object? IList.this[ int index ]
		{
			get
			{
				return this.list[ index ];
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		bool IList.IsFixedSize => true;

		bool IList.IsReadOnly => true;

		int IList.Add( object? value )
		{
			throw new System.NotSupportedException();
		}

		void IList.Clear()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Going through the list's non-generic IList lets a value of the wrong type give false
		/// here and -1 from IndexOf instead of failing a cast.
		/// </summary>
		bool IList.Contains( object? value )
		{
			return ( (IList)this.list ).Contains( value );
		}

		int IList.IndexOf( object? value )
		{
			return ( (IList)this.list ).IndexOf( value );
		}

		void IList.Insert( int index, object? value )
		{
			throw new System.NotSupportedException();
		}

		void IList.Remove( object? value )
		{
			throw new System.NotSupportedException();
		}

		void IList.RemoveAt( int index )
		{
			throw new System.NotSupportedException();
		}

		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		int System.Collections.Generic.IReadOnlyCollection<T>.Count => this.list.Count;

		T System.Collections.Generic.IReadOnlyList<T>.this[ int index ]
		{
			get
			{
				return this.list[ index ];
			}
		}

		int System.Collections.Generic.ICollection<T>.Count => this.list.Count;

		bool System.Collections.Generic.ICollection<T>.IsReadOnly => true;

		void System.Collections.Generic.ICollection<T>.Add( T value )
		{
			throw new System.NotSupportedException();
		}

		void System.Collections.Generic.ICollection<T>.Clear()
		{
			throw new System.NotSupportedException();
		}

		bool System.Collections.Generic.ICollection<T>.Contains( T value )
		{
			return this.list.Contains( value );
		}

		void System.Collections.Generic.ICollection<T>.CopyTo( T[] array, int index )
		{
			this.list.CopyTo( array, index );
		}

		bool System.Collections.Generic.ICollection<T>.Remove( T value )
		{
			throw new System.NotSupportedException();
		}

		T System.Collections.Generic.IList<T>.this[ int index ]
		{
			get
			{
				return this.list[ index ];
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		int System.Collections.Generic.IList<T>.IndexOf( T value )
		{
			return this.list.IndexOf( value );
		}

		void System.Collections.Generic.IList<T>.Insert( int index, T value )
		{
			throw new System.NotSupportedException();
		}

		void System.Collections.Generic.IList<T>.RemoveAt( int index )
		{
			throw new System.NotSupportedException();
		}
	}
}
