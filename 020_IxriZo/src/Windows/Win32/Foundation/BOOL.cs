using Windows.Win32.Foundation;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace Windows.Win32.Foundation;

/// <summary>Used as return type for some Win32 methods. Is directly castable to a bool.</summary>
[DebuggerDisplay("{Value}")]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal readonly struct BOOL : IEquatable<BOOL>
{
    #region Fields
    internal readonly int Value;
    #endregion

    #region Constructors
    internal BOOL(int value)
    {
        Value = value;
    }
    #endregion

    #region Conversions

    public static implicit operator int(BOOL value) => value.Value;

    public static explicit operator BOOL(int value) => new BOOL(value);

    public static bool operator ==(BOOL left, BOOL right) => left.Value == right.Value;

    public static bool operator !=(BOOL left, BOOL right) => !(left == right);

    public bool Equals(BOOL other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is BOOL b && Equals(b);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => $"0x{Value:x}";
    #endregion

    #region Additional Constructors
    internal BOOL(bool value)
    {
        Value = value ? 1 : 0;
    }
    #endregion

    #region Conversions
    public static implicit operator bool(BOOL value) => value.Value != 0;

    public static implicit operator BOOL(bool value) => new BOOL(value);
    #endregion
}
