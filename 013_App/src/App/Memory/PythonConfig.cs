using System;
using System.IO;
using Python.Runtime;
using System.Runtime.InteropServices;

namespace App.Memory
{
    /// <summary>
    /// Static class for configuring Python.
    /// </summary>
    internal static class PythonConfig
    {
        /// <summary>
        /// Initializes Python.Net. Call only once.
        /// </summary>
        internal static void InitializePython(string lib, string dir, int q, bool r)
        {
            // Fast path skips the lock once the engine is up; the check is repeated inside the
            // lock because two threads can both pass this one.
            if (!PythonEngine.IsInitialized)
            {
                // Set before the lock, so a caller that loses the race still overwrites the flag
                // even though its init never runs.
                n_Verbose = r;
                lock (n_InitLock)
                {
                    if(PythonEngine.IsInitialized)
                    {
                        return;
                    }

                    //Python DLL can either be a fully qualified path, or a directory name.
                    if(File.Exists(lib))
                    {
                        //Explicit DLL
                        if(r)
                        {
                            Log($"Using explicit Python library: {lib}");
                        }
                        // Runtime.PythonDLL must be assigned before PythonEngine.Initialize, which
                        // loads the library from this path.
                        Runtime.PythonDLL = lib;
                    }
                    else
                    {
                        // First, auto-discover the name of a python DLL in the given directory
                        string dllname = AddInContexts.EmbeddedPython.FindPythonDll(lib) ?? throw new Exception($"No suitable python DLL found in: {lib}. Please ensure the directoy contains a valid Python >=3.12 installation");

                        if (r)
                        {
                            Log($"Using Python library: {dllname}");
                        }

                        // A directory argument is joined with the discovered DLL name, so the
                        // result is a full path just as in the explicit case.
                        Runtime.PythonDLL = Path.Combine(lib, dllname);
                    }

                    PythonEngine.Initialize();
                    // Initialize leaves this thread holding the GIL; releasing it here lets other
                    // threads take it with Py.GIL(). The saved state is handed back in
                    // ShutdownPython.
                    n_MainThreadGILState = PythonEngine.BeginAllowThreads(); //We are the master thread

                    // All Python calls below run under the GIL, because it was released on the
                    // previous line.
                    using (Py.GILState _ = Py.GIL())
                    {
                        try
                        {
                            dynamic sys = Py.Import("sys");
                            dynamic clr = Py.Import("clr");

                            // Make a reference to the Dorvetec installation directory
                            sys.path.append(Path.GetDirectoryName(typeof(GalteZa.ExitType).Assembly.Location));

                            // Adds a reference to libraries _before_ any explicit module imports to avoid
                            // a dependency resolution bug https://github.com/pythonnet/pythonnet/issues/2719
                            clr.AddReference("GalteZa");
                            // Both assemblies are referenced through clr before either is imported
                            // as a module, in that order.
                            clr.AddReference("GalteZa.Extensions");

                            Py.Import("GalteZa");
                            Py.Import("GalteZa.Extensions");
                        }
                        catch (Exception ex)
                        {
                            Log($"Could not add GalteZa dlls. Error details: {ex}");
                            // Rethrown so the caller sees a failed init.
                            // PythonEngine.IsInitialized is already true by now, so a later call
                            // returns at once and does not retry.
                            throw;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(dir))
                    {
                        // Relative to the virtual environment root in dir. On Linux the folder is
                        // named after the running Python's version.
                        string path2site = "Lib\\site-packages"; //Assume Windows deployment

                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            //Linux deployment has different path
                            using (Py.GIL())
                            {
                                dynamic sys = Py.Import("sys");
                                path2site = $"lib/python{sys.version_info.major}.{sys.version_info.minor}/site-packages";
                            }
                        }

                        path2site = Path.Combine(dir, path2site);
                        // Stored so AddSitePackagesToPath can add the same directory again later.
                        // It stays empty when dir is blank.
                        n_PythonSitePackagesDir = path2site;
                        if (r)
                        {
                            Log($"Adding {path2site} to sys.path");
                        }

                        try
                        {
                            using (Py.GIL())
                            {
                                dynamic site = Py.Import("site");

                                // Step 1: site.addsitedir() is not exposed as a module-level name, so call it via site module
                                using (site)
                                {
                                    // addsitedir also processes .pth files in the directory, which
                                    // a plain sys.path.append would not.
                                    site.addsitedir(path2site);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Also not _strictly_ crashworthy
                            Console.Error.WriteLine($"Could not add {path2site} to sys.path. Error details:\n{ex}");
                            // The engine stays initialized even though this throws.
                            throw; // Cannot proceed
                        }
                    }

                    // -1 turns the debugger off; any other value is passed to debugpy.listen as
                    // the port.
                    if (q != -1)
                    {
                        // Start the debugger?
                        if (r)
                        {
                            Log($"Attempting to start debugpy on port {q}");
                        }

                        // https://github.com/pythonnet/pythonnet/blob/4b33333595d0ff49ce258099ec171c10634f3f84/tests/test_module.py#L15

                        using (Py.GIL())
                        {
                            dynamic debugpy = null;

                            try
                            {
                                debugpy = Py.Import("debugpy");
                            }
                            catch (PythonException ex)
                            {
                                // Not _strictly_ crashworthy
                                Console.Error.WriteLine($"Could not import debugpy. Debugging is disabled until you install it via pip: \"pip install debugpy\"\nError details:\n{ex}");
                            }

                            // A failed import leaves debugpy null, so the host keeps running
                            // without a debugger.
                            if (debugpy != null)
                            {
                                // Python executable will be in a different location depending on the system platform
                                string pythonExePath = string.Empty;
                                // On other platforms the path stays empty, File.Exists fails, and
                                // debugging is disabled.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    pythonExePath = Path.Combine(dir, "Scripts", "python.exe");
                                }
                                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                {
                                    pythonExePath = Path.Combine(dir, "bin", "python");
                                }

                                if (File.Exists(pythonExePath))
                                {
                                    // Backslashes become forward slashes before the path reaches
                                    // Python.
                                    string capturedPythonPath = pythonExePath.Replace('\\', '/');

                                    if (r)
                                    {
                                        Log($"Configuring debugpy with python path of '{capturedPythonPath}'");
                                    }

                                    // debugpy needs the real interpreter executable, because the
                                    // embedding host process is not a python binary.
                                    debugpy.configure(new System.Collections.Generic.Dictionary<string, string>() { { "python", capturedPythonPath } });

                                    if (r)
                                    {
                                        Log($"Calling debugpy.listen({q})...");
                                    }

                                    debugpy.listen(q);

                                    if (r)
                                    {
                                        Log($"debugpy now listening on port {q}");
                                    }
                                }
                                else
                                {
                                    // Not _strictly_ crashworhty. But let them know
                                    Console.Error.WriteLine($"Python interpreter executable not found at '{pythonExePath}'. Debugging is disabled.");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (r)
                        {
                            Log("Debugging is disabled in app settings.");
                        }
                    }
                }//lock
            }//if
        }//method

        /// <summary>
        /// Internal use only. Adds python site directory to sys.path
        /// </summary>
        internal static void AddSitePackagesToPath()
        {
            // Empty until InitializePython has been given a non-blank venv dir, so this does
            // nothing before then.
            if (string.IsNullOrWhiteSpace(n_PythonSitePackagesDir))
            {
                return;
            }
            using (Py.GIL())
            {
                dynamic sys = Py.Import("site");

                // Step 1: site.addsitedir() is not exposed as a module-level name, so call it via site module
                using (sys)
                {
                    sys.addsitedir(n_PythonSitePackagesDir);
                }
            }
        }

        /// <summary>
        /// Internal use only. Releases the GIL that the main thread holds.
        /// </summary>
        internal static void ShutdownPython()
        {
            // Takes back the GIL released during init. PythonEngine.Shutdown has to run on a
            // thread that holds it.
            PythonEngine.EndAllowThreads(n_MainThreadGILState);
            PythonEngine.Shutdown();
        }

        private static IntPtr n_MainThreadGILState = IntPtr.Zero;
        private static object n_InitLock = new object(); //lock object to ensure thread safety of initializing Python
        private static string n_PythonSitePackagesDir = string.Empty; // Not thread totally safe, but writing only happens once
        private static bool n_Verbose = false;

        /// <summary>
        /// A method which prints to both the system and trace console
        /// </summary>
        private static void Log(string message)
        {
            Console.WriteLine($"[C:PythonConfig] {message}");
            System.Diagnostics.Trace.WriteLine($"[T:PythonConfig] {message}");
        }
    }
}
