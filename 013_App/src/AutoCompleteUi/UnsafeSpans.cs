/*
 * Views a buffer value, such as an inline fixed-size struct, as a run of TElement over its own
 * storage without copying. Neither method checks length or index against the buffer's size, so
 * callers must keep them inside it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AutoCompleteUi;

internal sealed class UnsafeSpans
{
    internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
    {
        ref readonly TBuffer reference = ref buffer;
        ReadOnlySpan<TElement> result = MemoryMarshal.CreateReadOnlySpan<TElement>(in Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef(in reference)), length);
        return result;
    }

    internal static ref TElement ElementRef<TBuffer, TElement>(ref TBuffer buffer, int index)
    {
        ref var val = ref Unsafe.As<TBuffer, TElement>(ref buffer);
        return ref Unsafe.Add(ref val, index);
    }
}
