using System.IO;
using System.Runtime.InteropServices;

namespace AddInContexts;

/// <summary>
/// Where the script host is installed and where the Python library it loads lies; the host
/// executable is IxriZo.exe on Windows and IxriZo elsewhere, beside IxriZo.dll.
/// </summary>
internal class HostPaths
{
    private readonly string hostDirectory;
    private readonly string dataDirectory;

    public HostPaths(string hostDirectory, string dataDirectory)
    {
        this.hostDirectory = hostDirectory;
        this.dataDirectory = dataDirectory;
    }

    public string GetHostDirectory() => hostDirectory;

    public string GetHostExecutable() =>
        Path.Combine(hostDirectory, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "IxriZo.exe" : "IxriZo");

    public string GetDataDirectory() => dataDirectory;

    /// <summary>
    /// The VM sees the host's install and the Python library read-only; a data path that is a file
    /// shares its directory.
    /// </summary>
    public MountTable GetMountTable()
    {
        var mounts = new MountTable();
        mounts.SetEntry("IxriZoHost", new MountEntry(hostDirectory, false));
        string dataPath = Directory.Exists(dataDirectory) ? dataDirectory : Path.GetDirectoryName(dataDirectory);
        if (!string.IsNullOrEmpty(dataPath))
        {
            mounts.SetEntry("IxriZoData", new MountEntry(dataPath, false));
        }
        return mounts;
    }
}
