/*
 * Keeps a registry of parsed Python user scripts for step, import and export work, keyed by
 * integer ids that callers use to run and later dispose them. Every public entry point except
 * GetDotNetVersion first runs a one-time initialization action guarded by a lock. The Prepare
 * methods also run the per-call action before parsing. Parsing and execution happen outside the
 * registry lock; only inserting, looking up and removing entries are locked. A caller prepares a
 * script, runs it by id with the matching Run method, and ends with DoneWithScript, while the
 * shared-file notification evicts cached Python modules so later imports load them again.
 */
using Python.Runtime;
using GalteZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime;
using WeltaNor;
using Timeline;
using App.Adapters;
using ScriptHandle = ScriptHost.PythonScript;

namespace App.Memory
{
    /// <summary>
    /// Runs python scripts via Python.Net, allowing interoperation between .NET and Python
    /// </summary>
    internal class ScriptRunner : IScriptRunner
    {
        /// <summary>
        /// Static, so ids are unique across every runner in the process; because
        /// Interlocked.Increment returns the incremented value, the first id handed out is 2, not
        /// 1.
        /// </summary>
        private static int _NextId = 1;

        /// <summary>
        /// User action to run exactly once before running any python scripts. The action must configure the python path and dynamic library paths.
        /// </summary>
        private readonly Action _PythonInitAction = null;

        /// <summary>
        /// User action to run every time a call is to be made to Python. Can be used for idempotent operations such as configuring the python script paths.
        /// </summary>
        private readonly Action _PreCallScriptAction = null;

        private readonly object _InitLock = new object();
        /// <summary>
        /// Set only after the init action returns normally; if the action throws, the flag stays
        /// false and the next public call runs the action again.
        /// </summary>
        private bool _Initialized = false;

        private readonly object _ScriptsLock = new object();
        /// <summary>
        /// Step, import and export scripts share this one dictionary under the base handle type,
        /// and the Run methods cast back to the concrete type they expect.
        /// </summary>
        private readonly Dictionary<int, ScriptHandle> _Scripts = new Dictionary<int, ScriptHandle>();

        /// <summary>
        /// May be null, in which case _Log silently drops every message.
        /// </summary>
        private readonly Action<string> _Logger;

        /// <summary>
        /// Creates a new instance of the PythonScriptRunner
        /// </summary>
        public ScriptRunner(Action pythonInitAction, Action preCallScriptAction, Action<string> logger = null)
        {
            _PythonInitAction = pythonInitAction;
            _PreCallScriptAction = preCallScriptAction;
            _Logger = logger;
        }

        private void _Init()
        {
            if (_Initialized)
            {
                // Optimistic path
                return;
            }

            // The second check inside the lock lets only the first of several racing threads run
            // the init action; threads that were waiting on the lock then see the flag and return.
            lock (_InitLock)
            {
                if (_Initialized)
                {
                    // The lock may have taken significant time
                    return;
                }

                _PythonInitAction(); // This will throw if something cannot be initialized
                _Initialized = true;
            }
        }

        private void _Log(string log)
        {
            _Logger?.Invoke(log);
        }

        //##########################
        // Step Logic
        //##########################
        public int PrepareStepScript(string script)
        {
            _Init();
            // Runs on every prepare, after initialization and before parsing, so whatever it sets
            // up is in place when the script text is parsed.
            _PreCallScriptAction?.Invoke();
            // The id is taken before parsing, so a script that fails to parse still uses up an id
            // and the ids handed out can have gaps.
            int sid = Interlocked.Increment(ref _NextId);
            var r = StepScript.A(script);
            string error = r.Item2;
            // A non-null second item of the parse result is treated as failure and its text
            // becomes the exception message; the first item is read only when no error text came
            // back.
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }
            StepScript parsed = r.Item1;

            // Covers the case where no error text came back but no script object came back either.
            if (parsed == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_ScriptsLock)
            {
                _Log($"Added step script with ID {sid}");
                _Scripts[sid] = parsed;
            }

            return sid;
        }

        //##########################
        // Importer Logic
        //##########################
        public int PrepareImportScript(string script)
        {
            // Same sequence as PrepareStepScript, using the import parser instead.
            _Init();
            _PreCallScriptAction?.Invoke();
            int sid = Interlocked.Increment(ref _NextId);
            var r = ImportScript.A(script);
            string error = r.Item2;
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }
            ImportScript parsed = r.Item1;

            if (parsed == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_ScriptsLock)
            {
                _Log($"Added importer script with ID {sid}");
                _Scripts[sid] = parsed;
            }

            return sid;
        }

        //##########################
        // Export Logic
        //##########################
        public int PrepareExportScript(string script)
        {
            // Same sequence as PrepareStepScript, using the export parser instead.
            _Init();
            _PreCallScriptAction?.Invoke();
            int sid = Interlocked.Increment(ref _NextId);
            var r = ExportScript.A(script);
            string error = r.Item2;
            if (error != null)
            {
                throw new DorvetecRuntimeException(error);
            }
            ExportScript parsed = r.Item1;

            if (parsed == null)
            {
                throw new DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_ScriptsLock)
            {
                _Log($"Added export script with ID {sid}");
                _Scripts[sid] = parsed;
            }

            return sid;
        }

        public void DoneWithScript(int sid)
        {
            // Initialization runs even for disposal, so calling this before any prepare still
            // triggers the init action.
            _Init();
            lock (_ScriptsLock)
            {
                // An unknown or already removed id is not an error: nothing is disposed, the
                // message is still logged, and Remove does nothing.
                if (_Scripts.TryGetValue(sid, out ScriptHandle script))
                {
                    script.Dispose();
                }
                _Log($"Disposed script with ID {sid}");
                _Scripts.Remove(sid);
            }
        }

        public RunStepScriptResult RunStepScript(int sid, IPropertyReaders rdr, IStepExecutionContext ctx)
        {
            _Init();
            _Log($"Running step script with ID {sid}");
            ScriptHandle script;
            // Only the lookup holds the lock; the script itself runs outside it, so other threads
            // can prepare or dispose scripts while this one executes.
            lock (_ScriptsLock)
            {
                _Scripts.TryGetValue(sid, out script);
            }
            if (script == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }

            // Throws InvalidCastException when the id belongs to an import or export script.
            StepScript ss = (StepScript)script;
            return ss.A(rdr, ctx);
        }

        public void RunImportScript(int sid, IDictionary<string, string> dict, IImportContext ctx)
        {
            _Init();
            _Log($"Running importer script with ID {sid}");
            ScriptHandle script;
            lock (_ScriptsLock)
            {
                _Scripts.TryGetValue(sid, out script);
            }
            if (script == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }
            // Throws InvalidCastException when the id belongs to a step or export script.
            var ss = (ImportScript)script;
            // Support both per-table and single-step execution based on ctx.TableName
            if (ctx.TableName == null)
            {
                // Only a null TableName selects this call; any other value, including an empty
                // string, selects the call in the else branch.
                ss.a(dict, ctx);
            }
            else
            {
                ss.A(dict, ctx);
            }
        }

        public void RunExportScript(int sid, IDictionary<string, string> dict, IExportContext ctx)
        {
            _Init();
            _Log($"Running export script with ID {sid}");
            ScriptHandle script;
            lock (_ScriptsLock)
            {
                _Scripts.TryGetValue(sid, out script);
            }
            if (script == null)
            {
                throw new DorvetecRuntimeException("Could not resolve script id");
            }
            // Throws InvalidCastException when the id belongs to a step or import script.
            var ss = (ExportScript)script;
            ss.A(dict, ctx);
        }

        public void NotifySharedFileAddedOrChanged()
        {
            _Init();

            _Log($"Notifying scripts of shared file change");

            // Because Python can aggressively cache modules into sys.modules,
            // this notification makes it safe for the python runtime (specifically the SuppportLib)
            // to resolve the latest shared file. We do this by deleting specific modules from the cache.

            lock (_ScriptsLock)
            {
                // Step 1: Lets look for the specific cache entries that belong to our shared folder
                // We cannot simply remove everything, because that would also break GalteZa
                string sharedPath = string.Empty;
                // The path comes from whichever script the dictionary enumerates first, so with no
                // scripts registered, or a blank result, nothing is evicted.
                if (_Scripts.Count > 0)
                {
                    sharedPath = _Scripts.Values.First().a();
                }

                if (string.IsNullOrWhiteSpace(sharedPath))
                {
                    return;
                }
                using (Py.GIL())
                {
                    var shared = new List<string>();

                    foreach (PyObject module in PyModule.SysModules.Values())
                    {
                        // Modules without __file__, such as built-in modules, are skipped.
                        if (!module.HasAttr("__file__")) continue;

                        var file = module.GetAttr("__file__");
                        // This is a case-insensitive substring match on the file path: with
                        // sharedPath C:\Shared, a module whose __file__ is c:\shared\helpers.py
                        // matches, and its __name__ is collected.
                        if ((file.ToString()??string.Empty).Contains(sharedPath, StringComparison.OrdinalIgnoreCase))
                        {
                            if (module.HasAttr("__name__"))
                            {
                                var name = module.GetAttr("__name__");
                                var nameStr = name.ToString();

                                if (!string.IsNullOrWhiteSpace(nameStr))
                                {
                                    shared.Add(nameStr);
                                }
                            }
                        }
                    }

                    // Step 2: Delete the cache entries
                    _Log($"Removing loaded modules: {string.Join(", ", shared)}");

                    // Names are gathered in the first pass and popped in this second pass instead
                    // of being removed while the module values are being walked.
                    dynamic sys = PyModule.SysModules;
                    foreach (var name in shared)
                    {
                        // pop is called without a default, so a name that is no longer present
                        // raises a Python KeyError.
                        sys.pop(name); // Works on every PyObject
                    }
                }
            }
        }

        public string GetDotNetVersion()
        {
            // ToString(3) keeps the major, minor and build parts, so a runtime version with parts
            // 8, 0 and 11 is returned as 8.0.11.
            return Environment.Version.ToString(3);
        }
        public IDisposable NotifyScriptCallback(int sid)
        {
            _Init();
            ScriptHandle script = null;
            lock (_ScriptsLock)
            {
                _Scripts.TryGetValue(sid, out script);
            }
            if (script == null)
            {
                // Thrown only for an id that is not registered, before any call is made on a
                // script.
                throw new DorvetecRuntimeException("Could not resolve script id");
            }
            // The IDisposable returned by b on the script is passed straight back to the caller.
            return script.b();
        }
    }
}
