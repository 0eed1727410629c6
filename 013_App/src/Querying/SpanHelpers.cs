/*
 * Reinterprets a value-type buffer as a run of elements of another type through Unsafe and
 * MemoryMarshal. Neither helper checks bounds or types, so the caller must make sure that length,
 * or index, stays inside the buffer's size.
 */
namespace Querying {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helpers to view a buffer as a span of its elements.
    /// </summary>
    internal sealed class SpanHelpers
    {
        /// <summary>
        /// For example, a struct that holds four int fields read with length 4 gives a span over
        /// those four ints, starting at the struct's first byte.
        /// </summary>
        internal static System.ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
        {
            return System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan<TElement>(ref System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(ref System.Runtime.CompilerServices.Unsafe.AsRef<TBuffer>(in buffer)), length);
        }

        /// <summary>
        /// Returns a writable reference, so assigning through it changes the buffer in place.
        /// </summary>
        internal static ref TElement ElementRef<TBuffer, TElement>(ref TBuffer buffer, int index)
        {
            // The offset is counted in whole TElement units from the buffer's start, so index 2 is
            // two elements in.
            return ref System.Runtime.CompilerServices.Unsafe.Add<TElement>(ref System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(ref buffer), index);
        }
    }

}
