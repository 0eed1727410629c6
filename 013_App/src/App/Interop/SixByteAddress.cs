/*
 * Stores exactly six bytes inline in a struct and exposes them as spans; converting from a shorter
 * span copies its bytes and zero-fills the rest.
 */
namespace App.Interop
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	internal struct SixByteAddress
	{
		/// <summary>
		/// Size=6 reserves six bytes although only the first is declared; the span methods reach
		/// the others from that byte's address.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size=6)]
		[UnsafeValueType]
		public struct SixByteStorage
		{
			public byte Bytes;
		}

		private const int BufferSize = 6;

		internal SixByteAddress.SixByteStorage storage;

		[SpecialName]
		internal readonly int GetBufferSize()
		{
			return 6;
		}

		[UnscopedRef]
		internal unsafe Span<byte> AsSpan()
		{
			return new Span<byte>( Unsafe.AsPointer( ref this.storage.Bytes ), 6 );
		}

		[UnscopedRef]
		internal readonly unsafe ReadOnlySpan<byte> AsReadOnlySpan()
		{
			return new ReadOnlySpan<byte>( Unsafe.AsPointer( ref Unsafe.AsRef<byte>( in this.storage.Bytes ) ), 6 );
		}

		internal readonly bool EqualsSpan( ReadOnlySpan<byte> other )
		{
			return MemoryExtensions.SequenceEqual<byte>( this.AsReadOnlySpan(), other );
		}

		public static implicit operator SixByteAddress( ReadOnlySpan<byte> value )
		{
			SixByteAddress result;
			Unsafe.SkipInit<SixByteAddress>( out result );
			value.CopyTo( result.AsSpan() );
			int length = value.Length;
			Span<byte> span = result.AsSpan();
			// For a 4-byte input, Slice(4, 2) clears the last two bytes; input longer than 6 makes
			// CopyTo throw ArgumentException before this line.
			span.Slice( length, 6 - length ).Clear();
			return result;
		}
	}
}
