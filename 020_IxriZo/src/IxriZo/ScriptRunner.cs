using Python.Runtime;
using WeltaNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace IxriZo
{
    /// <summary>
    /// Runs scripts for the Python ixrizo.
    /// </summary>
    /// <remarks>
    /// Creates a new instance of the <see cref="ScriptRunner"/> class.
    /// </remarks>
    /// <param name="setupFunc">A function to perform Python setup.</param>
    /// <param name="beforePrepareScript">A function executed before preparing scripts.</param>
    /// <param name="logger">The logger to use for log messages.</param>
    internal class ScriptRunner(Action setupFunc, Action beforePrepareScript, Action<string>? logger = null) : IScriptRunner
    {
        /// <summary>
        /// Shared by all runner instances and incremented before each use, so the first id handed
        /// out is 2 and ids never repeat within the process unless the counter overflows.
        /// </summary>
        private static int NEXT_ID = 1;

        private readonly Action _setupFunc = setupFunc;
        private readonly Action _beforePrepareScript = beforePrepareScript;
        private bool _isSetup = false;

        private readonly Action<string>? _logger = logger;
        private readonly object _idToScriptLock = new object();
        private readonly Dictionary<int, UserScript> _idToScript = new Dictionary<int, UserScript>();
        private readonly object _setupLock = new object();

        /// <summary>
        /// Executes the setup function, if not done before in a thread-safe manner.
        /// </summary>
        private void EnsureSetup()
        {
            // Unlocked fast path; the second check inside the lock makes sure _setupFunc runs once
            // even when several threads arrive together.
            if (_isSetup)
            {
                return;
            }

            lock (_setupLock)
            {
                if (_isSetup)
                {
                    return;
                }

                _setupFunc();
                // The flag is set only after _setupFunc returns, so a setup that throws is tried
                // again on the next call.
                _isSetup = true;
            }
        }

        /// <summary>
        /// Executes logging using the configured logger if one is available. Otherwise does nothing.
        /// </summary>
        /// <param name="message">The message to log.</param>
        private void DebugLog(string message)
        {
            _logger?.Invoke(message);
        }

        /// <summary>
        /// Prepares a step script for execution.
        /// </summary>
        /// <param name="scriptPath">The file path to the user script.</param>
        /// <returns>The unique identifier for the prepared script.</returns>
        public int PrepareStepScript(string scriptPath)
        {
            EnsureSetup();

            _beforePrepareScript?.Invoke();

            // The id is taken before loading, so a script that fails to load uses up an id that is
            // never returned.
            int id = Interlocked.Increment(ref NEXT_ID);
            var (userScript, err) = UserStepScript.From(scriptPath);
            if (err != null)
            {
                // Any exception from loading the script comes back as text and reaches the caller
                // as a DorvetecRuntimeException.
                throw new GalteZa.DorvetecRuntimeException(err);
            }

            if (userScript == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_idToScriptLock)
            {
                DebugLog($"Added step script with ID {id}");
                _idToScript[id] = userScript;
            }

            return id;
        }

        /// <summary>
        /// Prepares an importer script for execution.
        /// </summary>
        /// <param name="scriptPath">The file path to the user script.</param>
        /// <returns>The unique identifier for the prepared script.</returns>
        public int PrepareImportScript(string scriptPath)
        {
            EnsureSetup();

            _beforePrepareScript?.Invoke();

            int id = Interlocked.Increment(ref NEXT_ID);
            var (userScript, err) = UserImporterScript.From(scriptPath);
            if (err != null)
            {
                throw new GalteZa.DorvetecRuntimeException(err);
            }

            if (userScript == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_idToScriptLock)
            {
                DebugLog($"Added importer script with ID {id}");
                _idToScript[id] = userScript;
            }

            return id;
        }

        /// <summary>
        /// Prepares an export script for execution.
        /// </summary>
        /// <param name="scriptPath">The file path to the user script.</param>
        /// <returns>The unique identifier for the prepared script.</returns>
        public int PrepareExportScript(string scriptPath)
        {
            EnsureSetup();
            
            _beforePrepareScript?.Invoke();

            int id = Interlocked.Increment(ref NEXT_ID);
            var (userScript, err) = UserExportScript.From(scriptPath);
            if (err != null)
            {
                throw new GalteZa.DorvetecRuntimeException(err);
            }

            if (userScript == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve user script");
            }

            lock (_idToScriptLock)
            {
                DebugLog($"Added export script with ID {id}");
                _idToScript[id] = userScript;
            }

            return id;
        }

        /// <summary>
        /// Releases resources associated with a script.
        /// </summary>
        /// <param name="scriptId">The unique identifier of the script to release.</param>
        public void DoneWithScript(int scriptId)
        {
            EnsureSetup();

            lock (_idToScriptLock)
            {
                // An unknown id is ignored, so releasing the same id twice does nothing further.
                if (_idToScript.TryGetValue(scriptId, out var script))
                {
                    script?.Dispose();
                }

                DebugLog($"Disposed script with ID {scriptId}");
                _idToScript.Remove(scriptId);
            }
        }

        /// <summary>
        /// Executes a step script with the specified property readers and context.
        /// </summary>
        /// <param name="scriptId">The unique identifier of the script to run.</param>
        /// <param name="propertyReaders">The property readers for accessing element properties.</param>
        /// <param name="context">The execution context for the step.</param>
        /// <returns>The result of the script execution.</returns>
        public RunStepScriptResult RunStepScript(int scriptId, GalteZa.IPropertyReaders propertyReaders, GalteZa.IStepExecutionContext context)
        {
            EnsureSetup();

            DebugLog($"Running step script with ID {scriptId}");
            
            UserScript? script;
            lock (_idToScriptLock)
            {
                // Only the lookup is done under the lock; the script runs outside it so that long
                // scripts do not block other ids from being prepared or released.
                _idToScript.TryGetValue(scriptId, out script);
            }

            if (script == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve script id");
            }

            // The cast throws InvalidCastException when the id belongs to an importer or export
            // script.
            return ((UserStepScript)script).RunStepScript(propertyReaders, context);
        }

        /// <summary>
        /// Executes an importer script with the specified parameters and context.
        /// </summary>
        /// <param name="scriptId">The unique identifier of the script to run.</param>
        /// <param name="parameters">The importer parameters.</param>
        /// <param name="context">The import context providing access to tables.</param>
        public void RunImportScript(int scriptId, IDictionary<string, string> parameters, GalteZa.IImportContext context)
        {
            EnsureSetup();

            DebugLog($"Running importer script with ID {scriptId}");

            UserScript? script;
            lock (_idToScriptLock)
            {
                _idToScript.TryGetValue(scriptId, out script);
            }

            if (script == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve script id");
            }

            // A null TableName selects the importer for all tables; otherwise only the named table
            // is imported.
            if (context.TableName == null)
            {
                ((UserImporterScript)script).RunTablesImporting(parameters, context);
            }
            else
            {
                ((UserImporterScript)script).RunTableImporting(parameters, context);
            }
        }

        /// <summary>
        /// Executes an export script with the specified parameters and context.
        /// </summary>
        /// <param name="scriptId">The unique identifier of the script to run.</param>
        /// <param name="parameters">The exporter parameters.</param>
        /// <param name="context">The export context providing access to tables.</param>
        public void RunExportScript(int scriptId, IDictionary<string, string> parameters, GalteZa.IExportContext context)
        {
            EnsureSetup();

            DebugLog($"Running export script with ID {scriptId}");

            UserScript? script;
            lock (_idToScriptLock)
            {
                _idToScript.TryGetValue(scriptId, out script);
            }

            if (script == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve script id");
            }
            ((UserExportScript)script).RunExecute(parameters, context);
        }

        /// <summary>
        /// Notifies a scripts (i.e. Python modules) that a shared file has been added or changed.
        /// </summary>
        public void NotifySharedFileAddedOrChanged()
        {
            EnsureSetup();

            DebugLog($"Notifying scripts of shared file change");

            lock (_idToScriptLock)
            {
                // All scripts have same working dir: <model dir>\scripts
                string workingDir = string.Empty;
                // With no prepared scripts there is no known working directory, so nothing is
                // unloaded.
                if (_idToScript.Count > 0)
                {
                    // The directory of the first script stands for all of them, on the rule that
                    // every script shares one working directory.
                    workingDir = _idToScript.Values.First().WorkingDir;
                }

                if (string.IsNullOrWhiteSpace(workingDir))
                {
                    return;
                }

                using (Py.GIL())
                {
                    // Remove any modules that are in scripts dir. 
                    List<string> modulesToRemove = new();
                    foreach (PyObject module in PyModule.SysModules.Values())
                    {
                        if (module.HasAttr("__file__"))
                        {
                            // The directory match is a case-insensitive substring test on the
                            // module file path, so any module whose path contains that directory
                            // is removed.
                            if ((module.GetAttr("__file__").ToString() ?? string.Empty).Contains(workingDir, StringComparison.OrdinalIgnoreCase))
                            {
                                if (module.HasAttr("__name__"))
                                {
                                    var nameObj = module.GetAttr("__name__").ToString();
                                    if (!string.IsNullOrWhiteSpace(nameObj))
                                    {
                                        modulesToRemove.Add(nameObj);
                                    }
                                }
                            }
                        }

                    }

                    // Names are gathered first and removed afterwards so that sys.modules is not
                    // changed while it is being walked.
                    DebugLog("Removing loaded modules: " + string.Join(", ", modulesToRemove));
                    dynamic modules = PyModule.SysModules;
                    foreach (var moduleToRemove in modulesToRemove)
                    {
                        // Dropping a module from sys.modules makes the next import read the file
                        // again; modules that already imported it keep their old reference.
                        modules.pop(moduleToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the .NET runtime version.
        /// </summary>
        /// <returns>The .NET runtime version (in the format of 1.2.3).</returns>
        public string GetDotNetVersion()
        {
            return Environment.Version.ToString(3);
        }

        /// <summary>
        /// Notifies a script that a callback function has been invoked.
        /// </summary>
        /// <param name="scriptId">The unique identifier of the script for which to notify.</param>
        /// <returns>A disposable object to be disposed after the related callback function finishes execution.</returns>
        public IDisposable NotifyScriptCallback(int scriptId)
        {
            EnsureSetup();

            UserScript? script;
            lock (_idToScriptLock)
            {
                _idToScript.TryGetValue(scriptId, out script);
            }

            if (script == null)
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve script id");
            }
            // The caller must dispose the returned object once the callback has finished.
            return script!.NotifyScriptCallback();
        }
    }
}
