/*
 * Three handle structs (PointerHandle, NativeHandle and ResourceHandle) each wrap one raw pointer
 * as a distinct value type, and NativeString wraps a pointer to null-terminated UTF-16 text. None
 * of them allocates, frees or checks the memory it points at. Equality and hashing go by address
 * alone. The default value of each holds a null pointer, which is what the Empty and IsNull
 * members rely on.
 */
using global::System.Runtime.InteropServices;

namespace Win32Interop
{
	[global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal readonly struct PointerHandle : global::System.IEquatable<PointerHandle>
	{
		/// <summary>
		/// Value is the only state, so a default instance holds a null pointer.
		/// </summary>
		internal readonly unsafe void* Value;

		internal unsafe PointerHandle(void* aa)
		{
			Value = aa;
		}

		internal unsafe PointerHandle(nint aa)
			: this((void*)aa)
		{
		}

		internal static PointerHandle Empty
		{
			get
			{
				return default(PointerHandle);
			}
		}

		internal unsafe bool IsNull
		{
			get
			{
				// Any non-null address counts as not null; whether it refers to a live object is
				// never checked.
				return (nuint)(nint)Value == 0u;
			}
		}

		/// <summary>
		/// The conversion to a pointer is implicit, so a handle can be passed where a void* is
		/// expected, but turning a pointer into a handle needs an explicit cast.
		/// </summary>
		public static unsafe implicit operator void*(PointerHandle aa)
		{
			return aa.Value;
		}

		public static unsafe explicit operator PointerHandle(void* aa)
		{
			return new PointerHandle(aa);
		}

		public static unsafe bool operator ==(PointerHandle aa, PointerHandle ab)
		{
			// Only addresses are compared, so two handles are equal exactly when they hold the
			// same pointer value.
			return (nint)aa.Value == (nint)ab.Value;
		}

		public static bool operator !=(PointerHandle aa, PointerHandle ab)
		{
			return !(aa == ab);
		}

		public unsafe bool Equals(PointerHandle aa)
		{
			return (nint)Value == (nint)aa.Value;
		}

		public override bool Equals(object aa)
		{
			if (aa is PointerHandle)
			{
				PointerHandle ab = (PointerHandle)aa;
				return Equals(ab);
			}
			return false;
		}

		public override unsafe int GetHashCode()
		{
			// The address is cut to 32 bits, so on 64-bit builds addresses that differ only in
			// their upper half share a hash code; equal handles still always get equal codes.
			return (int)Value;
		}

		public override unsafe string ToString()
		{
			// Prints the address in lowercase hex without padding, e.g. address 4096 gives
			// "0x1000" and a null handle gives "0x0".
			return $"0x{(nuint)Value:x}";
		}

		public static unsafe implicit operator nint(PointerHandle aa)
		{
			return new global::System.IntPtr(aa.Value);
		}

		public static unsafe explicit operator PointerHandle(nint aa)
		{
			return new PointerHandle(((global::System.IntPtr)aa).ToPointer());
		}

		/// <summary>
		/// Lets an unsigned pointer-sized number become a handle without first casting it to a
		/// signed one.
		/// </summary>
		public static unsafe explicit operator PointerHandle(nuint aa)
		{
			return new PointerHandle(((global::System.UIntPtr)aa).ToPointer());
		}
	}
	[global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal readonly struct NativeHandle : global::System.IEquatable<NativeHandle>
	{
		internal readonly unsafe void* Value;

		internal unsafe NativeHandle(void* aa)
		{
			Value = aa;
		}

		internal unsafe NativeHandle(nint aa)
			: this((void*)aa)
		{
		}

		internal static NativeHandle Empty
		{
			get
			{
				return default(NativeHandle);
			}
		}

		internal unsafe bool IsNull
		{
			get
			{
				return (nuint)(nint)Value == 0u;
			}
		}

		public static unsafe implicit operator void*(NativeHandle aa)
		{
			return aa.Value;
		}

		public static unsafe explicit operator NativeHandle(void* aa)
		{
			return new NativeHandle(aa);
		}

		public static unsafe bool operator ==(NativeHandle aa, NativeHandle ab)
		{
			return (nint)aa.Value == (nint)ab.Value;
		}

		public static bool operator !=(NativeHandle aa, NativeHandle ab)
		{
			return !(aa == ab);
		}

		public unsafe bool Equals(NativeHandle aa)
		{
			return (nint)Value == (nint)aa.Value;
		}

		public override bool Equals(object aa)
		{
			if (aa is NativeHandle)
			{
				NativeHandle ab = (NativeHandle)aa;
				return Equals(ab);
			}
			return false;
		}

		public override unsafe int GetHashCode()
		{
			return (int)Value;
		}

		public override unsafe string ToString()
		{
			return $"0x{(nuint)Value:x}";
		}

		public static unsafe implicit operator nint(NativeHandle aa)
		{
			return new global::System.IntPtr(aa.Value);
		}

		public static unsafe explicit operator NativeHandle(nint aa)
		{
			return new NativeHandle(((global::System.IntPtr)aa).ToPointer());
		}

		public static unsafe explicit operator NativeHandle(nuint aa)
		{
			return new NativeHandle(((global::System.UIntPtr)aa).ToPointer());
		}
	}
	[global::System.Diagnostics.DebuggerDisplay("{" + nameof(Value) + "}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal readonly struct ResourceHandle : global::System.IEquatable<ResourceHandle>
	{
		internal readonly unsafe void* Value;

		internal unsafe ResourceHandle(void* aa)
		{
			Value = aa;
		}

		internal unsafe ResourceHandle(nint aa)
			: this((void*)aa)
		{
		}

		internal static ResourceHandle Empty
		{
			get
			{
				return default(ResourceHandle);
			}
		}

		internal unsafe bool IsNull
		{
			get
			{
				return (nuint)(nint)Value == 0u;
			}
		}

		public static unsafe implicit operator void*(ResourceHandle aa)
		{
			return aa.Value;
		}

		public static unsafe explicit operator ResourceHandle(void* aa)
		{
			return new ResourceHandle(aa);
		}

		public static unsafe bool operator ==(ResourceHandle aa, ResourceHandle ab)
		{
			return (nint)aa.Value == (nint)ab.Value;
		}

		public static bool operator !=(ResourceHandle aa, ResourceHandle ab)
		{
			return !(aa == ab);
		}

		public unsafe bool Equals(ResourceHandle aa)
		{
			return (nint)Value == (nint)aa.Value;
		}

		public override bool Equals(object aa)
		{
			if (aa is ResourceHandle)
			{
				ResourceHandle ab = (ResourceHandle)aa;
				return Equals(ab);
			}
			return false;
		}

		public override unsafe int GetHashCode()
		{
			return (int)Value;
		}

		public override unsafe string ToString()
		{
			return $"0x{(nuint)Value:x}";
		}

		public static unsafe implicit operator nint(ResourceHandle aa)
		{
			return new global::System.IntPtr(aa.Value);
		}

		public static unsafe explicit operator ResourceHandle(nint aa)
		{
			return new ResourceHandle(((global::System.IntPtr)aa).ToPointer());
		}

		public static unsafe explicit operator ResourceHandle(nuint aa)
		{
			return new ResourceHandle(((global::System.UIntPtr)aa).ToPointer());
		}
	}
	[global::System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal readonly struct NativeString : global::System.IEquatable<NativeString>
	{
		/// <summary>
		/// Chars points at text ended by a '\0' character; it may be null, and the struct does not
		/// own the buffer.
		/// </summary>
		internal readonly unsafe char* Chars;

		internal unsafe NativeString(char* aa)
		{
			Chars = aa;
		}

		public static unsafe explicit operator char*(NativeString aa)
		{
			return aa.Chars;
		}

		/// <summary>
		/// Unlike the handle types, a char* converts to NativeString implicitly.
		/// </summary>
		public static unsafe implicit operator NativeString(char* aa)
		{
			return new NativeString(aa);
		}

		public unsafe bool Equals(NativeString aa)
		{
			// Compares addresses, not text: two separate buffers that both hold "abc" are not
			// equal.
			return (nint)Chars == (nint)aa.Chars;
		}

		public override bool Equals(object aa)
		{
			if (aa is NativeString)
			{
				NativeString ab = (NativeString)aa;
				return Equals(ab);
			}
			return false;
		}

		public override unsafe int GetHashCode()
		{
			return (int)Chars;
		}

		/// <summary>
		/// Walks forward until the '\0' terminator, e.g. 'h','i','\0' gives 2; a null pointer gives
		/// 0, and the checked cast throws OverflowException if the count exceeds int.MaxValue.
		/// </summary>
		internal unsafe int GetLength()
		{
			char* ptr = Chars;
			if ((nuint)(nint)ptr == 0u)
			{
				return 0;
			}
			while (*ptr != '\0')
			{
				ptr++;
			}
			return checked((int)(ptr - Chars));
		}

		public override unsafe string ToString()
		{
			if ((nuint)(nint)Chars != 0u)
			{
				// Copies the characters up to the terminator into a managed string; a null pointer
				// yields null rather than an empty string, so callers can tell the two apart.
				return new string(Chars);
			}
			return null;
		}

		internal unsafe global::System.ReadOnlySpan<char> AsSpan()
		{
			if ((nuint)(nint)Chars != 0u)
			{
				// The span views the native buffer directly without copying and excludes the
				// terminator, so it stays valid only while that buffer does.
				return new global::System.ReadOnlySpan<char>((void*)Chars, GetLength());
			}
			return default(global::System.ReadOnlySpan<char>);
		}

		private string DebuggerDisplay
		{
			get
			{
				// Shows the text in the debugger by copying it through ToString.
				return ToString();
			}
		}
	}
}
