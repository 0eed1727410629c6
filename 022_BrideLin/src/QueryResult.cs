/*
 * Wraps a query's data array with an optional total count and status, and lets untyped callers
 * read the data as object[] through the abstract base. The generic result enumerates its array
 * with a struct enumerator, so a foreach over the concrete type needs no heap allocation. It also
 * converts implicitly to and from T[].
 */
using BrideLin.Enum;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BrideLin
{
    public abstract class QueryResult
    {
        public abstract object[] ObjectData { get; }
        public abstract int? TotalCount { get; }
        public abstract RequestStatus? Status { get; }
    }

    public class QueryResult<T> : QueryResult, IEnumerable<T>
    {
        public QueryResult(T[] data, int? totalCount = null, RequestStatus? queryStatus = null)
        {
            Data = data;
            TotalCount = totalCount;
            Status = queryStatus;
        }

        public T[] Data { get; }

        public override int? TotalCount { get; }

        public override RequestStatus? Status { get; }

        /// <summary>
        /// Reference-type arrays pass straight through by array covariance; value-type arrays such
        /// as int[] are copied into a new object[].
        /// </summary>
        public override object[] ObjectData =>
            Data == null ? null : (object)Data is object[] objs ? objs : Data.Cast<object>().ToArray();

        public static implicit operator QueryResult<T>(T[] data) => new QueryResult<T>(data);
        /// <summary>
        /// Converting a null result throws NullReferenceException.
        /// </summary>
        public static implicit operator T[](QueryResult<T> qr) => qr.Data;

        /// <summary>
        /// Failed carries null data while NotFound carries an empty array, so enumerating either
        /// yields nothing.
        /// </summary>
        public static QueryResult<T> Failed() => new QueryResult<T>(null, null, RequestStatus.Failed);

        public static QueryResult<T> NotFound() => new QueryResult<T>(Array.Empty<T>(), null, RequestStatus.NotFound);

        public ArrayEnumerator GetEnumerator() => new ArrayEnumerator(Data);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct ArrayEnumerator : IEnumerator<T>
        {
            private readonly T[] _array;

            private int _index;

            public ArrayEnumerator(T[] data)
            {
                _array = data;
                _index = -1;
            }

            /// <summary>
            /// Reading before the first MoveNext, or with null data, gives default instead of
            /// throwing.
            /// </summary>
            public T Current => _index < 0 || _array == null ? default : _array[_index];

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (_array == null)
                {
                    return false;
                }

                _index++;
                if (_index >= _array.Length)
                {
                    return false;
                }

                return true;
            }

            public void Reset()
            {
                _index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
