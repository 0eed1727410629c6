using Python.Runtime;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace IxriZo
{
    /// <summary>
    /// Contains static configuration methods
    /// </summary>
    internal static class PythonConfig
    {
        private static nint _pythonAllowThreadState = IntPtr.Zero;
        private static object _initLock = new object();

        /// <summary>
        /// Logs the specified message to the Trace window/bin/stdout
        /// </summary>
        /// <param name="msg"></param>
        private static void Log(string msg)
        {
            Console.WriteLine("[C:PythonConfig] " + msg);
            Trace.WriteLine("[T:PythonConfig] " + msg);
        }

        /// <summary>
        /// Sets up the Python runtime.
        /// </summary>
        /// <param name="pythonLibOrDir">The absolute path of the file python dll or the directory containing it.</param>
        /// <param name="venvDir">The abolsute path of the virtual environment to use.</param>
        /// <param name="pythonDebugPort">The allowed debug port, or -1 to disable debugging.</param>
        /// <param name="bDebugLog">if true, logs debug messages.</param>
        /// <exception cref="Exception">Thrown if an error occurs.</exception>
        /// <exception cref="Exception">Thrown if an exception is encountered. Details are in the message and in the log.</exception>
        internal static void SetupPython(string pythonLibOrDir, string venvDir, int pythonDebugPort, bool bDebugLog)
        {
            // The unlocked check is only a fast path; the check repeated inside the lock keeps two
            // callers from both initializing the engine.
            if (!PythonEngine.IsInitialized)
            {
                _debugLog = bDebugLog;

                lock (_initLock)
                {
                    if (PythonEngine.IsInitialized)
                    {
                        return;
                    }

                    if( File.Exists(pythonLibOrDir))
                    {
                        // Given python lib. E.g. "C:\\Python314\\python314.dll"
                        if(bDebugLog)
                        {
                            Log("Using explicit Python library: " + pythonLibOrDir);
                        }

                        Runtime.PythonDLL = pythonLibOrDir;
                    }
                    else
                    {
                        // Given directory. E.g. "C:\\Python314"
                        string dllName = Dorvetec.UserDefined.Scripting.ScriptUtils.FindPythonDll(pythonLibOrDir) 
                            ?? throw new Exception("No suitable python DLL found in: " + pythonLibOrDir + ". Please ensure the directoy contains a valid Python >=3.12 installation");

                        if (bDebugLog)
                        {
                            Log("Using Python library: " + dllName);
                        }

                        Runtime.PythonDLL = Path.Combine(pythonLibOrDir, dllName);
                    }

                    PythonEngine.Initialize();
                    // Initialize leaves this thread holding the GIL, so it is released here and
                    // every later Python call must take it with Py.GIL(); ShutdownPython restores
                    // this saved state before shutting down.
                    _pythonAllowThreadState = PythonEngine.BeginAllowThreads();

                    // Give Dorvetec paths to our ad-hoc classes
                    using (Py.GIL())
                    {
                        try
                        {
                            dynamic sys = Py.Import("sys");
                            dynamic clr = Py.Import("clr");

                            // The directory of the GalteZa assembly goes on sys.path so that
                            // clr.AddReference below can resolve GalteZa and GalteZa.Extensions
                            // from it.
                            sys.path.append(Path.GetDirectoryName(typeof(GalteZa.ExitType).Assembly.Location));

                            // Note, if assembly is not found check that it is listed as Copy Local for this project.
                            clr.AddReference("GalteZa");            // Dorvetec.DorvetecType...
                            clr.AddReference("GalteZa.Extensions"); // Dorvetec.UserDefined.IStepScript...

                            // Following is only for IDE intellisense peformance.
                            Py.Import("GalteZa");
                            Py.Import("GalteZa.Extensions");
                        }
                        catch (Exception e)
                        {
                            Log($"Could not add GalteZa dlls. Error details: {e}");
                            // The error is logged and rethrown, so the engine stays initialized
                            // but SetupPython fails for the caller, and later calls return early
                            // because IsInitialized is already true.
                            throw;
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(venvDir))
                    {
                        // This is the relative site-packages location inside a venv on Windows; on
                        // Linux the folder is named after the running Python's version.
                        string sitePackagesPath = "Lib\\site-packages";
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            using (Py.GIL())
                            {
                                dynamic sys = Py.Import("sys");
                                sitePackagesPath = $"lib/python{sys.version_info.major}.{sys.version_info.minor}/site-packages";
                            }
                        }
                        sitePackagesPath = Path.Combine(venvDir, sitePackagesPath);
                        // The folder is kept so that SetupSitePackages can add it again later
                        // without needing venvDir.
                        _sitePackagesFolder = sitePackagesPath;

                        if (bDebugLog)
                        {
                            Log("Adding " + sitePackagesPath + " to sys.path");
                        }

                        // Give Python paths to site-packages
                        try
                        {
                            using (Py.GIL())
                            {
                                dynamic site = Py.Import("site");
                                using (site)
                                {
                                    // site.addsitedir also processes any .pth files in the folder,
                                    // which a plain sys.path.append would not do.
                                    site.addsitedir(sitePackagesPath);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine($"Could not add {sitePackagesPath} to sys.path. Error details:\n{e}");
                            throw;
                        }
                    }

                    // A port of -1 turns debugging off; any other value, including zero, is passed
                    // straight to debugpy.listen.
                    if (pythonDebugPort != -1)
                    {
                        if (bDebugLog)
                        {
                            Log($"Attempting to start debugpy on port {pythonDebugPort}");
                        }

                        using (Py.GIL())
                        {
                            dynamic debugpy = null;
                            try
                            {
                                debugpy = Py.Import("debugpy");
                            }
                            catch (PythonException pe)
                            {
                                // A missing debugpy is reported but not thrown, so the host keeps
                                // running without a debugger.
                                Console.Error.WriteLine($"Could not import debugpy. Debugging is disabled until you install it via pip: \"pip install debugpy\"\nError details:\n{pe}");
                            }

                            if (debugpy != null)
                            {
                                // On a platform that is neither Windows nor Linux the path stays
                                // empty, File.Exists is false and debugging stays off.
                                string pythonExePath = string.Empty;
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    pythonExePath = Path.Combine(venvDir, "Scripts", "python.exe");
                                }
                                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                {
                                    pythonExePath = Path.Combine(venvDir, "bin", "python");
                                }

                                if (File.Exists(pythonExePath))
                                {
                                    // Backslashes are turned into forward slashes before the path
                                    // is passed to debugpy.
                                    string pythonExePathWithForwardSlashes = pythonExePath.Replace('\\', '/');

                                    if (bDebugLog)
                                    {
                                        Log("Configuring debugpy with python path of '" + pythonExePathWithForwardSlashes + "'");
                                    }

                                    // Get debugger to use the virtual environment. 
                                    debugpy.configure(new Dictionary<string, string> { ["python"] = pythonExePathWithForwardSlashes });

                                    if (bDebugLog)
                                    {
                                        Log($"Calling debugpy.listen({pythonDebugPort})...");
                                    }

                                    // listen only opens the port and returns; it does not wait for
                                    // a debugger to attach.
                                    debugpy.listen(pythonDebugPort);

                                    if (bDebugLog)
                                    {
                                        Log($"debugpy now listening on port {pythonDebugPort}");
                                    }
                                }
                                else
                                {
                                    Console.Error.WriteLine("Python interpreter executable not found at '" + pythonExePath + "'. Debugging is disabled.");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (bDebugLog)
                        {
                            Log("Debugging is disabled in app settings.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets up python site packages for the module to ensure package resolution works correctly.
        /// </summary>
        internal static void SetupSitePackages()
        {
            // Without a venv the folder is empty and there is nothing to add.
            if (String.IsNullOrWhiteSpace(_sitePackagesFolder))
            {
                return;
            }

            using (Py.GIL())
            {
                dynamic site = Py.Import("site");
                using (site)
                {
                    site.addsitedir(_sitePackagesFolder);
                }
            }
        }

        /// <summary>
        /// Shuts down the python runtime.
        /// </summary>
        internal static void ShutdownPython()
        {
            // EndAllowThreads must come first so that Shutdown runs on a thread that holds the
            // GIL.
            PythonEngine.EndAllowThreads(_pythonAllowThreadState);
            PythonEngine.Shutdown();
        }

        private static string _sitePackagesFolder = String.Empty;
        private static bool _debugLog = false;
    }
}
