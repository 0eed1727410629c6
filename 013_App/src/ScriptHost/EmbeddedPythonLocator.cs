/*
 * Holds the fixed names of an embedded Python 3.12 package and builds paths from them. The home
 * path is relative and joins the package name with the full version, for example EmbeddedPython
 * combined with 3.12.3-amd64.
 */
namespace ScriptHost;

using System;
using System.IO;
using System.Linq;
using System.IO.Pipes;
using System.IO.Compression;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32.SafeHandles;
using Python.Runtime;
using GalteZa;

using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using InvalidCastException = System.InvalidCastException;

internal static class EmbeddedPythonLocator
{
	internal const string PackageName = "EmbeddedPython";

	internal const string PackageVersionFull = "3.12.3-amd64";

	internal const string PackageMajorMinor = "3.12";

	internal const string PackageVersion = "3.12.3";

	internal const string PythonDllName = "python312.dll";

	internal const string PythonZipName = "python312.zip";

	internal static string GetEmbeddedPythonHome() => Path.Combine(PackageName, PackageVersionFull);

	/// <summary>
	/// Windows gets python.exe, and every other OS gets python3.12.
	/// </summary>
	internal static string GetPythonExecutableName() => OperatingSystem.IsWindows() ? "python.exe" : "python3.12";

	/// <summary>
	/// Directory.GetFiles returns paths that include the searched directory, so any match comes
	/// back with that prefix. Null means no file of that exact name is there.
	/// </summary>
	internal static string FindPythonDll(string directory) => Directory.GetFiles(directory, PythonDllName).FirstOrDefault();
}
