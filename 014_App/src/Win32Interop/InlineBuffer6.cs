/*
 * Holds exactly six bytes inline in a value type and exposes them as spans built from a reference
 * to the first byte of a six-byte storage struct.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Win32Interop
{
    internal struct InlineBuffer6
    {
        private const int BufferLength = 6;

        internal InlineStorage Storage;

        internal readonly int Length => BufferLength;

        [UnscopedRef]
        internal ref byte this[int index] => ref AsSpan()[index];

        [UnscopedRef]
        internal Span<byte> AsSpan()
        {
            return MemoryMarshal.CreateSpan(ref Storage.FirstByte, BufferLength);
        }

        [UnscopedRef]
        internal readonly ReadOnlySpan<byte> AsReadOnlySpan()
        {
            return MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in Storage.FirstByte), BufferLength);
        }

        internal readonly bool ContentEquals(ReadOnlySpan<byte> vector)
        {
            return this.AsReadOnlySpan().SequenceEqual(vector);
        }

        /// <summary>
        /// Copies the input in and zeroes the remainder; a 4-byte input leaves bytes 4 and 5 at
        /// zero, while input longer than six bytes makes CopyTo throw.
        /// </summary>
        public static implicit operator InlineBuffer6(ReadOnlySpan<byte> set)
        {
            InlineBuffer6 vector;
            Unsafe.SkipInit(out vector);
            set.CopyTo(vector.AsSpan());
            int elementsWritten = set.Length;
            vector.AsSpan().Slice(elementsWritten, BufferLength - elementsWritten).Clear();
            return vector;
        }

        /// <summary>
        /// Size = 6 reserves six bytes even though only FirstByte is declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 6)]
        public struct InlineStorage
        {
            public byte FirstByte;
        }
    };
}
