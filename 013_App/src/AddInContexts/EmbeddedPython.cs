/*
 * Holds the fixed folder, version and file names of a bundled Python 3.12.3 runtime, and resolves
 * its interpreter name and DLL path.
 */
using System;
using System.IO;
using System.Linq;

namespace AddInContexts;

internal static class EmbeddedPython
{
    internal const string RuntimeRoot = "EmbeddedPython";
    internal const string RuntimeFolderName = "3.12.3-amd64";
    internal const string MajorVersion = "3.12";
    internal const string FullVersion = "3.12.3";
    internal const string PythonDllName = "python312.dll";
    internal const string PythonZipName = "python312.zip";

    internal static string GetRuntimeDirectory() => Path.Combine(RuntimeRoot, RuntimeFolderName);

    internal static string GetInterpreterName() =>
        OperatingSystem.IsWindows() ? "python.exe" : "python3.12";

    /// <summary>
    /// Searches only the top level of the directory; when python312.dll is absent, FirstOrDefault
    /// yields null even though the return type is non-nullable.
    /// </summary>
    internal static string FindPythonDll(string directory) =>
        Directory.GetFiles(directory, PythonDllName).FirstOrDefault()!;
}
