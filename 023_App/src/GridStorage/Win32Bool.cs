using System;
using System.Diagnostics.CodeAnalysis;

namespace GridStorage;

#pragma warning disable SA1649 // File name should match first type name

/// <summary>
/// A blittable 32-bit BOOL value.
/// </summary>
/// <devremarks>
/// Casting to/from other BOOL-like types (VARIANT_BOOL) should be explicit,
/// but this type doesn't express that.
/// </devremarks>
[TagMarker]
[System.Diagnostics.DebuggerDisplay("{Value}")]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "We intend to match the C memory layout exactly.")]
internal readonly struct Win32Bool : IEquatable<Win32Bool> {
    internal readonly int Value;

    internal Win32Bool(int value) {
        Value = value;
    }

    public static implicit operator int(Win32Bool value) {
        return value.Value;
    }

    public static explicit operator Win32Bool(int value) {
        return new Win32Bool(value);
    }

    public static bool operator ==(Win32Bool left, Win32Bool right) {
        return left.Value == right.Value;
    }

    public static bool operator !=(Win32Bool left, Win32Bool right) {
        return !(left == right);
    }

    public bool Equals(Win32Bool other) {
        return Value == other.Value;
    }

    public override bool Equals(object obj) {
        return obj is Win32Bool other && Equals(other);
    }

    public override int GetHashCode() {
        return Value.GetHashCode();
    }

    public override string ToString() {
        const string format = "0x{0:x}";
        return string.Format(format, Value);
    }

    internal Win32Bool(bool value) {
        Value = value ? 1 : 0;
    }

    public static implicit operator bool(Win32Bool value) {
        return value.Value != 0;
    }

    public static implicit operator Win32Bool(bool value) {
        return new Win32Bool(value);
    }
}
#pragma warning restore SA1649 // File name should match first type name


#pragma warning disable SA1649 // File name should match first type name

/// <summary>
/// A nullable typed pointer to a struct or unmanaged type.
/// </summary>
[TagMarker]
[System.Diagnostics.DebuggerDisplay("{Value}")]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "We intend to match the C memory layout exactly.")]
internal readonly unsafe struct NativeHandle : IEquatable<NativeHandle>
{
    internal readonly void* Handle;

    internal NativeHandle(void* value)
    {
        Handle = value;
    }

    internal NativeHandle(nint value)
        : this(((IntPtr)value).ToPointer())
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static NativeHandle Zero()
    {
        return default(NativeHandle);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsNull()
    {
        return Handle == null;
    }

    public static implicit operator void*(NativeHandle value)
    {
        return value.Handle;
    }

    public static explicit operator NativeHandle(void* value)
    {
        return new NativeHandle(value);
    }

    public static bool operator ==(NativeHandle left, NativeHandle right)
    {
        return left.Handle == right.Handle;
    }

    public static bool operator !=(NativeHandle left, NativeHandle right)
    {
        return !(left == right);
    }

    public bool Equals(NativeHandle other)
    {
        return Handle == other.Handle;
    }

    public override bool Equals(object obj)
    {
        return obj is NativeHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return (int)Handle;
    }

    public override string ToString()
    {
        const string format = "0x{0:x}";
        return string.Format(format, (nuint)Handle);
    }

    public static implicit operator nint(NativeHandle value)
    {
        return (IntPtr)value.Handle;
    }

    public static explicit operator NativeHandle(nint value)
    {
        return new NativeHandle(((IntPtr)value).ToPointer());
    }

    public static explicit operator NativeHandle(nuint value)
    {
        return new NativeHandle(((UIntPtr)value).ToPointer());
    }
}
#pragma warning restore SA1649 // File name should match first type name


#pragma warning disable SA1649 // File name should match first type name

/// <summary>
/// A nullable typed pointer to Unicode (UTF-16) encoded characters, implicitly convertible to and from <see cref="string"/>.
/// This type is useful in P/Invoke signatures as a substitute for <see cref="string"/> that allows the called method
/// to free or replace the string pointer with its own allocated memory in some cases.
/// </summary>
/// <remarks>
/// This does not perform any automatic memory management, and as a result, unless explicitly freed, will result in at least one memory leak.
/// </remarks>
[TagMarker]
[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "We intend to match the C memory layout exactly.")]
internal readonly unsafe struct StringPointer : IEquatable<StringPointer> {
    internal readonly char* Pointer;

    internal StringPointer(char* value) {
        Pointer = value;
    }

    public static explicit operator char*(StringPointer value) {
        return value.Pointer;
    }

    public static implicit operator StringPointer(char* value) {
        return new StringPointer(value);
    }

    public bool Equals(StringPointer other) {
        return Pointer == other.Pointer;
    }

    public override bool Equals(object obj) {
        return obj is StringPointer other && Equals(other);
    }

    public override int GetHashCode() {
        return (int)Pointer;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetLength() {
        char* p = Pointer;
        if (p == null) {
            return 0;
        }

        while (*p != '\0') {
            p++;
        }

        return checked((int)(p - Pointer));
    }

    public override string ToString() {
        return Pointer != null ? new string(Pointer) : null;
    }

    internal ReadOnlySpan<char> AsSpan() {
        return Pointer != null ? new ReadOnlySpan<char>(Pointer, this.GetLength()) : default;
    }

    private string DebuggerDisplay => ToString();
}
#pragma warning restore SA1649 // File name should match first type name
