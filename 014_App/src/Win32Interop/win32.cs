namespace Win32Interop;

using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal static class CharSpanExtensions
{
    internal static ReadOnlySpan<Char> TrimAtNull(this ReadOnlySpan<Char> text)
    {
        int nullIndex = text.IndexOf('\0');

        if (nullIndex >= 0)

            return text.Slice(0, nullIndex);

        return text;
    }
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal class SafeNativeHandle : SafeHandle
{
    private static readonly nint InvalidHandleValue = new IntPtr(-1);

    internal SafeNativeHandle() : base(InvalidHandleValue, true)
    {
    }

    internal SafeNativeHandle(nint preexistingHandle, bool ownsHandle = true) : base(InvalidHandleValue, ownsHandle)
    {
        SetHandle(
             preexistingHandle);
    }

    public override bool IsInvalid => this.handle.ToInt64() is -1 or 0;

    protected override bool ReleaseHandle() => NativeMethods.LocalFree((NativeHandle)this.handle) == default;
}
