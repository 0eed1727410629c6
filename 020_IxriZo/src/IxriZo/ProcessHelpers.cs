/*
 * Reports whether the current Windows process token is an AppContainer token; any failure,
 * including an exception, yields false.
 */
using System.Diagnostics;
using Windows.Win32;
using Windows.Win32.Security;

namespace IxriZo;

internal static class ProcessHelpers
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static bool IsCurrentProcessIsolated()
    {
        try
        {
            if (!PInvoke.OpenProcessToken(
                    PInvoke.GetCurrentProcess_SafeHandle(),
                    TOKEN_ACCESS_MASK.TOKEN_QUERY,
                    out var phToken))
            {
                return false;
            }
            
            // TokenIsAppContainer returns a 32-bit value, so four bytes are enough for the buffer.
            byte[] tokenInfo = new byte[4];
            if (!PInvoke.GetTokenInformation(
                    phToken,
                    TOKEN_INFORMATION_CLASS.TokenIsAppContainer,
                    tokenInfo.AsSpan(),
                    out _))
            {
                return false;
            }

            // A nonzero value means the token belongs to an AppContainer.
            return BitConverter.ToInt32(tokenInfo, 0) != 0;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Could not resolve is application is isolated. Exception: {ex}");
            return false;
        }
    }
}
