/*
 * Rents arrays from the shared pool and exposes them as owned memory cut to the requested length,
 * returning them to the pool on disposal; it also declares two marker attributes that are kept
 * only when COMPILE_TIME_ONLY is defined.
 */
using System;
using System.Buffers;
using System.Diagnostics;

namespace App.Memory {

    /// <summary>
    /// Because of Conditional, applications of this attribute are dropped from compiled output
    /// unless COMPILE_TIME_ONLY is defined; the constructor argument is not stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    [Conditional("COMPILE_TIME_ONLY")]
    internal sealed class CompileTimeOnlyAttribute : Attribute {

        internal CompileTimeOnlyAttribute(string value) { }

        public int Priority = 16;

        public bool Enabled = true;
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    [Conditional("COMPILE_TIME_ONLY")]
    internal sealed class CompileTimeBlobAttribute : Attribute {

        internal CompileTimeBlobAttribute(byte[] data) { }

        public int Weight = 16;

        public bool Active = true;
    }

    internal sealed class PooledMemoryOwner<T> : IMemoryOwner<T>, IDisposable {

        internal PooledMemoryOwner(int length, bool clearOnDispose) {
            // Rent may return a longer array, so length is kept to trim the exposed Memory.
            buffer = ArrayPool<T>.Shared.Rent(length);
            this.length = length;
            this.clearOnDispose = clearOnDispose;
        }

        public Memory<T> Memory {
            get {
                return buffer == null ? throw new ObjectDisposedException(GetType().FullName) : new Memory<T>(buffer, 0, length);
            }
        }

        public void Dispose() {
            if (buffer == null) {
                return;
            }

            if (clearOnDispose) {
                // Clears the whole rented array, including any slack beyond length, before
                // returning it.
                Span<T> span = buffer.AsSpan();
                span.Clear();
            }

            ArrayPool<T>.Shared.Return(buffer);
            // Nulling makes later Dispose calls no-ops and makes Memory throw.
            buffer = null;
        }

        private T[] buffer;

        private readonly int length;

        private readonly bool clearOnDispose;
    }
}
