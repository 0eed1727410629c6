/*
 * Exposes an enumerator over TSource items as an enumerator of TResult, and each member forwards
 * to the wrapped enumerator. The type constraint makes every item convertible to TResult without a
 * cast.
 */
using System;
using System.Collections.Generic;

namespace App.Memory
{
    internal sealed class CastEnumerator<TSource, TResult> : System.Collections.Generic.IEnumerator<TResult>, System.Collections.IEnumerator, System.IDisposable
        where TSource : TResult
    {
        private System.Collections.Generic.IEnumerator<TSource> inner;
        public CastEnumerator(System.Collections.Generic.IEnumerable<TSource> source)
        {
            // The source's enumerator is obtained here, and Dispose later passes through to it.
            this.inner = source.GetEnumerator();
        }

        public TResult Current
        {
            get
            {
                return this.inner.Current;
            }
        }

        public void Dispose()
        {
            this.inner.Dispose();
        }

        public bool MoveNext()
        {
            return this.inner.MoveNext();
        }

        public void Reset()
        {
            this.inner.Reset();
        }

        /// <summary>
        /// The non-generic Current boxes value-type items.
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this.inner.Current;
            }
        }
    }
}
