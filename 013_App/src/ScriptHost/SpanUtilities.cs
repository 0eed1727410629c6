/*
 * Reinterprets a reference as a span or element of another type, without copying or bounds checks.
 */
using GalteZa;
using WeltaNor;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ScriptHost
{
	internal sealed class SpanUtilities
	{
        /// <summary>
        /// The caller must ensure length T2 elements fit; for example, int to byte with length 4
        /// views an int's bytes.
        /// </summary>
        internal static ReadOnlySpan<T2> CreateSpan<T1, T2>(in T1 reference, int length)
        {
            return MemoryMarshal.CreateReadOnlySpan(ref Unsafe.As<T1, T2>(ref Unsafe.AsRef(in reference)), length);
        }

        internal static ref T2 ElementRef<T1, T2>(ref T1 source, int elementOffset)
        {
            return ref Unsafe.Add(ref Unsafe.As<T1, T2>(ref source), elementOffset);
        }
    }
}
