/*
 * Rents an array from the shared ArrayPool and exposes only the requested length as Memory.
 * Disposing optionally zeroes the array and returns it to the pool, after which Memory throws.
 */
using System;
using System.Buffers;

namespace PooledBuffers
{
    internal sealed class PooledMemoryOwner<T> : IMemoryOwner<T>
    {
        private T[]? _array;
        private readonly int _length;
        private readonly bool _clearUponDispose;

        internal PooledMemoryOwner(int needed, bool clearOnDispose)
        {
            // The rented array may be longer than needed, so _length keeps the requested count for
            // slicing.
            _array = ArrayPool<T>.Shared.Rent(needed);
            _length = needed;
            _clearUponDispose = clearOnDispose;
        }

        public void Dispose()
        {
            var array = _array;
            if (array == null)
                return;

            if (_clearUponDispose)
            {
                // This clears the whole rented array, including elements past _length.
                var s = array.AsSpan();
                s.Fill(default);
            }

            ArrayPool<T>.Shared.Return(array, clearArray: false);
            // Nulling the field makes a second Dispose do nothing and makes Memory throw.
            _array = null;
        }

        public Memory<T> Memory
        {
            get
            {
                var array = _array ?? throw new ObjectDisposedException(this.GetType().FullName);
                return new Memory<T>(array, 0, _length);
            }
        }
    }
}
