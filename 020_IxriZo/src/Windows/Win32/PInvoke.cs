using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.Security;

namespace Windows.Win32;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal static class PInvoke
{
    #region Native Methods
    [DllImport("ADVAPI32.dll", EntryPoint = "OpenProcessToken", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.1.2600")]
    internal static extern unsafe BOOL OpenProcessToken(HANDLE ProcessHandle, TOKEN_ACCESS_MASK DesiredAccess, HANDLE* TokenHandle);

    [DllImport("ADVAPI32.dll", EntryPoint = "GetTokenInformation", ExactSpelling = true, SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.1.2600")]
    internal static extern unsafe BOOL GetTokenInformation(HANDLE TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, [Optional] void* TokenInformation, uint TokenInformationLength, uint* ReturnLength);

    [DllImport("KERNEL32.dll", EntryPoint = "GetCurrentProcess", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.1.2600")]
    internal static extern HANDLE GetCurrentProcess();
    #endregion

    #region SafeHandle Overloads
    [SupportedOSPlatform("windows5.1.2600")]
    [OverloadResolutionPriority(1)]
    internal static unsafe BOOL OpenProcessToken(SafeHandle ProcessHandle, TOKEN_ACCESS_MASK DesiredAccess, out SafeFileHandle TokenHandle)
    {
        bool processHandleAddRef = false;
        try
        {
            HANDLE processHandleLocal;
            if (ProcessHandle != null)
            {
                ProcessHandle.DangerousAddRef(ref processHandleAddRef);
                processHandleLocal = (HANDLE)ProcessHandle.DangerousGetHandle();
            }
            else
            {
                throw new ArgumentNullException(nameof(ProcessHandle));
            }

            TokenHandle = new SafeFileHandle(IntPtr.Zero, true);
            HANDLE tokenHandleLocal;
            BOOL result = OpenProcessToken(processHandleLocal, DesiredAccess, &tokenHandleLocal);
            Marshal.InitHandle(TokenHandle, tokenHandleLocal);
            return result;
        }
        finally
        {
            if (processHandleAddRef)
            {
                ProcessHandle.DangerousRelease();
            }
        }
    }

    [SupportedOSPlatform("windows5.1.2600")]
    internal static unsafe BOOL GetTokenInformation(SafeHandle TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, [Optional] Span<byte> TokenInformation, out uint ReturnLength)
    {
        bool tokenHandleAddRef = false;
        try
        {
            fixed (uint* returnLengthLocal = &ReturnLength)
            {
                fixed (byte* tokenInformationLocal = TokenInformation)
                {
                    HANDLE tokenHandleLocal;
                    if (TokenHandle != null)
                    {
                        TokenHandle.DangerousAddRef(ref tokenHandleAddRef);
                        tokenHandleLocal = (HANDLE)TokenHandle.DangerousGetHandle();
                    }
                    else
                    {
                        throw new ArgumentNullException(nameof(TokenHandle));
                    }

                    return GetTokenInformation(tokenHandleLocal, TokenInformationClass, tokenInformationLocal, (uint)TokenInformation.Length, returnLengthLocal);
                }
            }
        }
        finally
        {
            if (tokenHandleAddRef)
            {
                TokenHandle.DangerousRelease();
            }
        }
    }

    [SupportedOSPlatform("windows5.1.2600")]
    [OverloadResolutionPriority(1)]
    internal static SafeFileHandle GetCurrentProcess_SafeHandle()
    {
        SafeFileHandle returnHandle = new SafeFileHandle(IntPtr.Zero, false);
        HANDLE processHandle = GetCurrentProcess();
        Marshal.InitHandle(returnHandle, processHandle);
        return returnHandle;
    }
    #endregion
}
