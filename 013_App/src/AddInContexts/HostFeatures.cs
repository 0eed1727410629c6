using System;
using System.Runtime.InteropServices;

namespace AddInContexts;

/// <summary>
/// What the machine offers for running the script host sandboxed: a VM on Linux, an AppContainer
/// on Windows 8 and later.
/// </summary>
internal static class HostFeatures
{
    public static bool UseVmHost => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

    /// <summary>
    /// AppContainers exist from Windows 8 (version 6.2) on.
    /// </summary>
    public static bool SupportsAppContainer =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && Environment.OSVersion.Version >= new Version(6, 2);
}
