/*
 * Starts the Python engine once per process and prepares it for scripts. Initialize points
 * Python.NET at a library, which is either an explicit file or a matching DLL found in a
 * directory. It then starts the engine, releases the GIL, makes the GalteZa assemblies importable,
 * and can also add an environment's site-packages and start debugpy. The computed site-packages
 * path is kept so AddSitePackages can apply it again later. Shutdown restores the thread state
 * saved during Initialize, so it must follow that call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32.SafeHandles;
using Python.Runtime;
using GalteZa;

using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using InvalidCastException = System.InvalidCastException;

namespace ScriptHost;

internal static class PythonRuntimeLoader
{
    /// <summary>
    /// Holds the state returned by BeginAllowThreads, which Shutdown passes back to
    /// EndAllowThreads.
    /// </summary>
    private static IntPtr threadState = IntPtr.Zero;
    private static readonly object syncRoot = new();
    /// <summary>
    /// Stays empty unless Initialize gets a non-blank environment path, and while it is empty
    /// AddSitePackages does nothing.
    /// </summary>
    private static string sitePackagesPath = string.Empty;
    private static bool verboseLogging;

    private static void Log(string message)
    {
        Console.WriteLine("[C:PythonConfig] " + message);
        Trace.WriteLine("[T:PythonConfig] " + message);
    }

    internal static void Initialize(string pythonLocation, string environmentPath, int debugPort, bool verbose)
    {
        // Checked once without the lock as a cheap fast path and again inside it, so two threads
        // racing here start the engine only once.
        if (!PythonEngine.IsInitialized)
        {
            verboseLogging = verbose;
            lock (syncRoot)
            {
                if (PythonEngine.IsInitialized)
                {
                    return;
                }

                // pythonLocation may name the library file itself; otherwise it is treated as a
                // directory to search.
                if (File.Exists(pythonLocation))
                {
                    if (verbose)
                    {
                        Log("Using explicit Python library: " + pythonLocation);
                    }

                    Runtime.PythonDLL = pythonLocation;
                }
                else
                {
                    // FindPythonDll returns null when no python312.dll is in the directory, and
                    // that null becomes this exception. A directory that does not exist makes
                    // Directory.GetFiles throw instead.
                    var dllName = EmbeddedPythonLocator.FindPythonDll(pythonLocation) ?? throw new Exception("No suitable python DLL found in: " + pythonLocation + ". Please ensure the directoy contains a valid Python >=3.12 installation");
                    if (verbose)
                    {
                        Log("Using Python library: " + dllName);
                    }

                    Runtime.PythonDLL = Path.Combine(pythonLocation, dllName);
                }

                PythonEngine.Initialize();
                // Releases the GIL held by this thread after startup. Every later step takes it
                // back with Py.GIL(), and Shutdown restores this state.
                threadState = PythonEngine.BeginAllowThreads();
                using (Py.GIL())
                {
                    try
                    {
                        dynamic sys = Py.Import("sys");
                        dynamic clr = Py.Import("clr");
                        // Puts the folder of the assembly that defines ExitType on sys.path so
                        // clr.AddReference can find the GalteZa assemblies by name.
                        sys.path.append(Path.GetDirectoryName(typeof(ExitType).Assembly.Location));
                        clr.AddReference("GalteZa");
                        clr.AddReference("GalteZa.Extensions");
                        Py.Import("GalteZa");
                        Py.Import("GalteZa.Extensions");
                    }
                    catch (Exception ex)
                    {
                        Log($"Could not add GalteZa dlls. Error details: {ex}");
                        // Rethrown so that missing assemblies stop startup. The engine is already
                        // initialized by then, so a second Initialize call returns early.
                        throw;
                    }
                }

                if (!string.IsNullOrWhiteSpace(environmentPath))
                {
                    // Windows environments keep packages under Lib\site-packages. On Linux the
                    // path carries the running interpreter's version, for example
                    // lib/python3.12/site-packages under 3.12.
                    var sitePackages = "Lib\\site-packages";
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        using (Py.GIL())
                        {
                            dynamic sys = Py.Import("sys");
                            sitePackages = $"lib/python{sys.version_info.major}.{sys.version_info.minor}/site-packages";
                        }
                    }

                    sitePackages = Path.Combine(environmentPath, sitePackages);
                    sitePackagesPath = sitePackages;
                    if (verbose)
                    {
                        Log("Adding " + sitePackages + " to sys.path");
                    }

                    try
                    {
                        using (Py.GIL())
                        {
                            using (dynamic site = Py.Import("site"))
                            {
                                // addsitedir appends the directory to sys.path and also processes
                                // any .pth files inside it.
                                site.addsitedir(sitePackages);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine($"Could not add {sitePackages} to sys.path. Error details:\n{ex}");
                        throw;
                    }
                }

                // A port of -1 turns debugging off.
                if (debugPort != -1)
                {
                    if (verbose)
                    {
                        Log($"Attempting to start debugpy on port {debugPort}");
                    }

                    using (Py.GIL())
                    {
                        dynamic debugpy = null;
                        // Only a PythonException from the import is caught. It is reported but not
                        // fatal: debugpy stays null and the setup below is skipped.
                        try
                        {
                            debugpy = Py.Import("debugpy");
                        }
                        catch (PythonException ex)
                        {
                            Console.Error.WriteLine($"Could not import debugpy. Debugging is disabled until you install it via pip: \"pip install debugpy\"\nError details:\n{ex}");
                        }

                        if (debugpy != null)
                        {
                            // On a platform other than Windows or Linux the path stays empty,
                            // File.Exists returns false, and debugging is reported as disabled.
                            var pythonExe = string.Empty;
                            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                pythonExe = Path.Combine(environmentPath, "Scripts", "python.exe");
                            }
                            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                            {
                                pythonExe = Path.Combine(environmentPath, "bin", "python");
                            }

                            if (File.Exists(pythonExe))
                            {
                                // Backslashes become forward slashes, so env\Scripts\python.exe
                                // becomes env/Scripts/python.exe.
                                var pythonPath = pythonExe.Replace('\\', '/');
                                if (verbose)
                                {
                                    Log("Configuring debugpy with python path of '" + pythonPath + "'");
                                }

                                // Tells debugpy which Python interpreter executable to use for the
                                // processes it starts itself.
                                debugpy.configure(new Dictionary<string, string> { ["python"] = pythonPath });
                                if (verbose)
                                {
                                    Log($"Calling debugpy.listen({debugPort})...");
                                }

                                // listen opens the port and returns without waiting for a debugger
                                // to attach.
                                debugpy.listen(debugPort);
                                if (verbose)
                                {
                                    Log($"debugpy now listening on port {debugPort}");
                                }
                            }
                            else
                            {
                                Console.Error.WriteLine("Python interpreter executable not found at '" + pythonExe + "'. Debugging is disabled.");
                            }
                        }
                    }
                }
                else if (verbose)
                {
                    Log("Debugging is disabled in app settings.");
                }
            }
        }
    }

    internal static void AddSitePackages()
    {
        // No environment path reached Initialize, so there is nothing to add again.
        if (string.IsNullOrWhiteSpace(sitePackagesPath))
        {
            return;
        }

        using (Py.GIL())
        {
            using (dynamic site = Py.Import("site"))
            {
                site.addsitedir(sitePackagesPath);
            }
        }
    }

    internal static void Shutdown()
    {
        // Takes the GIL back for the thread state saved at startup before the engine is shut down.
        PythonEngine.EndAllowThreads(threadState);
        PythonEngine.Shutdown();
    }
}
