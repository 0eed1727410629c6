using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Win32Bool = GridStorage.Win32Bool;
using HandleValue = Win32Interop.ResourceHandle;

namespace AutoCompleteUi;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal static class NativeMethods
{
    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
    internal static extern Win32Bool CloseHandle(HandleValue p0);

    /// <summary>Closes a kernel object's handle (SafeNativeHandleOther's release).</summary>
    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool A(global::Win32Interop.PointerHandle p0);

    /// <summary>Frees local memory (SafeNativeHandleThird's release); null when freed.</summary>
    [DllImport("KERNEL32.dll", EntryPoint = "LocalFree", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
    internal static extern global::Win32Interop.NativeHandle a(global::Win32Interop.NativeHandle p0);

    [DllImport("USER32.dll", EntryPoint = "FlashWindowEx", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
    internal static extern unsafe Win32Bool FlashWindowEx(NativeWindowInfo* p0);

    [OverloadResolutionPriority(1)]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
    internal static unsafe Win32Bool FlashWindowEx(in NativeWindowInfo pfwi)
    {
        fixed (NativeWindowInfo* ptr = &pfwi)
        {
            Win32Bool result = FlashWindowEx(ptr);
            return result;
        }
    }
}
