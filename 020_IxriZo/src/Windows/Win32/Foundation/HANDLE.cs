using Windows.Win32.Foundation;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace Windows.Win32.Foundation;

[DebuggerDisplay("{Value}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal readonly struct HANDLE : IEquatable<HANDLE>
{
    #region Fields
    internal readonly unsafe void* Value;
    #endregion

    #region Constructors
    internal unsafe HANDLE(void* value)
    {
        Value = value;
    }

    internal unsafe HANDLE(nint value)
        : this((void*)value)
    {
    }
    #endregion

    #region Properties
    internal static HANDLE Null => default;

    internal unsafe bool IsNull => Value == null;
    #endregion

    #region Conversions
    public static unsafe implicit operator void*(HANDLE value) => value.Value;
    public static unsafe explicit operator HANDLE(void* value) => new HANDLE(value);

    public static unsafe bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;

    public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);

    public unsafe bool Equals(HANDLE other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is HANDLE other && Equals(other);

    public override unsafe int GetHashCode() => unchecked((int)(long)Value);

    public override unsafe string ToString() => $"0x{(nuint)Value:x}";

    public static unsafe implicit operator nint(HANDLE value) => (nint)value.Value;

    public static unsafe explicit operator HANDLE(nint value) => new HANDLE((void*)value);

    public static unsafe explicit operator HANDLE(nuint value) => new HANDLE((void*)value);
    #endregion
}
