/*
 * Represents a fixed list of exactly one item through the non-generic and generic list interfaces,
 * all implemented explicitly. Count is always 1, index 0 is the only valid position, equality
 * checks use EqualityComparer<T>.Default, and every mutating member throws NotSupportedException.
 * Each GetEnumerator call creates a new SingleItemEnumerator, so separate enumerations do not
 * share position.
 */
namespace App.Interop
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	internal sealed class SingleItemList<T> : ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
	{
		/// <summary>
		/// Yields the item once: the first MoveNext returns true and later calls return false until
		/// Reset clears the flag.
		/// </summary>
		private sealed class SingleItemEnumerator : IDisposable, IEnumerator, IEnumerator<T>
		{
			private readonly T item;

			/// <summary>
			/// False before the first MoveNext and after Reset; once true, the enumeration is
			/// finished.
			/// </summary>
			private bool moved;

			public SingleItemEnumerator( T item )
			{
				this.item = item;
			}

			/// <summary>
			/// Current does not check position, so it returns the item even before MoveNext or
			/// after the end.
			/// </summary>
			object IEnumerator.Current => this.item;

			T IEnumerator<T>.Current => this.item;

			bool IEnumerator.MoveNext()
			{
				if ( !this.moved )
				{
					// The assignment expression sets the flag and returns true in one step.
					return this.moved = true;
				}
				return false;
			}

			void IEnumerator.Reset()
			{
				this.moved = false;
			}

			void IDisposable.Dispose()
			{
			}
		}

		private readonly T item;

		public SingleItemList( T item )
		{
			this.item = item;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new SingleItemList<T>.SingleItemEnumerator( this.item );
		}

		int ICollection.Count => 1;

		bool ICollection.IsSynchronized => false;

		object ICollection.SyncRoot => this;

		/// <summary>
		/// Writes only array[index]; Array.SetValue throws for an index outside the array or an
		/// element type that cannot hold the item.
		/// </summary>
		void ICollection.CopyTo( Array array, int index )
		{
			array.SetValue( this.item, index );
		}

		object? IList.this[ int index ]
		{
			get
			{
				// Any index but 0, such as -1 or 1, throws IndexOutOfRangeException rather than
				// the ArgumentOutOfRangeException a List<T> would give.
				if ( index != 0 )
				{
					throw new System.IndexOutOfRangeException();
				}
				return this.item;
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

		bool IList.Contains( object? value )
		{
			// The value is cast to T before comparing, so an object of another type throws
			// InvalidCastException instead of giving false.
			return System.Collections.Generic.EqualityComparer<T>.Default.Equals( this.item, (T)value! );
		}

		int IList.IndexOf( object? value )
		{
			if ( !System.Collections.Generic.EqualityComparer<T>.Default.Equals( this.item, (T)value! ) )
			{
				return -1;
			}
			return 0;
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
			return new SingleItemList<T>.SingleItemEnumerator( this.item );
		}

		int System.Collections.Generic.IReadOnlyCollection<T>.Count => 1;

		T System.Collections.Generic.IReadOnlyList<T>.this[ int index ]
		{
			get
			{
				if ( index != 0 )
				{
					throw new System.IndexOutOfRangeException();
				}
				return this.item;
			}
		}

		int System.Collections.Generic.ICollection<T>.Count => 1;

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
			return System.Collections.Generic.EqualityComparer<T>.Default.Equals( this.item, value );
		}

		void System.Collections.Generic.ICollection<T>.CopyTo( T[] array, int index )
		{
			// There is no check beyond the array's own bounds: an index equal to the array length
			// throws IndexOutOfRangeException.
			array[ index ] = this.item;
		}

		bool System.Collections.Generic.ICollection<T>.Remove( T value )
		{
			throw new System.NotSupportedException();
		}

		T System.Collections.Generic.IList<T>.this[ int index ]
		{
			get
			{
				if ( index != 0 )
				{
					throw new System.IndexOutOfRangeException();
				}
				return this.item;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		int System.Collections.Generic.IList<T>.IndexOf( T value )
		{
			if ( !System.Collections.Generic.EqualityComparer<T>.Default.Equals( this.item, value ) )
			{
				return -1;
			}
			return 0;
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
