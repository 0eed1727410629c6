namespace Dorvetec.UserDefined.Scripting;

/// <summary>
/// Shared with the sending side. The check interval is twenty times the signal interval, so several
/// missed heartbeats are tolerated before the host exits.
/// </summary>
internal static class QemuVmScriptHostManagerHeartbeat
{
    public const string HEARTBEAT_MESSAGE = "HEARTBEAT";
    public static readonly TimeSpan HEARTBEAT_SIGNAL_INTERVAL = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan HEARTBEAT_CHECK_INTERVAL = TimeSpan.FromMinutes(20);
}

internal static class ScriptUtils
{
    /// <summary>
    /// Must be the same as the path of the root of the embedded python environment
    /// directory (containing the 3.12.3-amd64 folder etc) in the install directory 
    /// above the ScriptHost.exe binary directory.
    /// </summary>
    internal const string ScriptHostRelativeEmbeddedPythonAllInfrastructurePath = "EmbeddedPython";

    /// <summary>
    /// Must be directory or other path specification where os.path.join with the root
    /// specified will yield the full path of the embedded Python distribution.
    /// </summary>
    internal const string RelativeEmbeddedPythonDistPath = "3.12.3-amd64";

    internal const string RequiredPythonMajorVersion = "3.12";
    internal const string EmbeddedPythonVersion = RequiredPythonMajorVersion + ".3";

    internal const string PythonDLLName = "python312.dll";
    internal const string PythonStdLibZipName = "python312.zip";

    /// <summary>
    /// Produces "EmbeddedPython/3.12.3-amd64" with the platform's separator, relative to the host
    /// binary's directory.
    /// </summary>
    internal static string ScriptHostRelativeEmbeddedPythonPath => Path.Combine(
        ScriptHostRelativeEmbeddedPythonAllInfrastructurePath, RelativeEmbeddedPythonDistPath);

    internal static string PythonInterpreterExecutableName
        => OperatingSystem.IsWindows() ? "python.exe" : "python3.12";

    /// <summary>
    /// Searches only the given directory, not its subdirectories, and returns null when
    /// python312.dll is absent.
    /// </summary>
    internal static string? FindPythonDll(string path)
    {
        return Directory.GetFiles(path, PythonDLLName).FirstOrDefault();
    }
}
