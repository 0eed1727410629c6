/*
 * Keeps a registry of loaded Python scripts under integer IDs and runs them on request. Every
 * public call except GetDotNetVersion first makes sure the host init callback has run once.
 * Prepare methods load a script of one kind, store it under a new ID and return that ID, which
 * callers pass to the Run methods and NotifyScriptCallback, and finally to DoneWithScript to
 * dispose it. Dictionary access is guarded by one lock, while scripts run outside it.
 */
using App.Adapters;
using Python.Runtime;
using GalteZa;
using WeltaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ScriptHost
{
	internal class ScriptRunner : IScriptRunner
	{
		private readonly Action _initExtensionHostCallback;
		private readonly Action _notifyScriptRunCompleteCallback;
		private readonly object _dictLock = new object();
		private readonly object _lock = new object();
		private readonly Dictionary<int, PythonScript> _scripts = new Dictionary<int, PythonScript>();
		/// <summary>
		/// Set only after the init callback returns, so a callback that throws is retried on the
		/// next call.
		/// </summary>
		private bool _scriptHostExtensionIsLoaded;
		/// <summary>
		/// Static, so IDs are unique across all runner instances; the first ID handed out is 2.
		/// </summary>
		private static int _scriptId = 1;
		private readonly Action<string> _logger;

		public ScriptRunner(Action initExtensionHostCallback, Action notifyScriptRunCompleteCallback, Action<string> logger = null)
		{
			_initExtensionHostCallback = initExtensionHostCallback;
			_notifyScriptRunCompleteCallback = notifyScriptRunCompleteCallback;
			_logger = logger;
		}

		/// <summary>
		/// Double-checked: the unlocked read skips the lock once set, and the second read stops a
		/// waiting thread from running the callback again.
		/// </summary>
		private void EnsureHostIsInit()
		{
			// quick check without ceremony
			if (_scriptHostExtensionIsLoaded)
			{
				return;
			}

			lock (_lock)
			{
				// ReSharper disable once InconsistentlySynchronizedField
				if (_scriptHostExtensionIsLoaded)
				{
					return;
				}

				_initExtensionHostCallback();
				_scriptHostExtensionIsLoaded = true;
			}
		}

		private void Log(string message)
		{
			_logger?.Invoke(message);
		}

		public Int32 PrepareStepScript(string fileName)
		{
			EnsureHostIsInit();
			// Invoked before every script load, even if the load then fails.
			_notifyScriptRunCompleteCallback?.Invoke();
			var scriptId = Interlocked.Increment(ref _scriptId);
			var (module, error) = StepScript.TryCreate(fileName);
			// The error is the full exception text from TryCreate, rethrown as a runtime
			// exception.
			if (error is not null)
				throw new DorvetecRuntimeException(error);

			if (module is null)
				throw new DorvetecRuntimeException("Could not resolve user script");

			lock (_dictLock)
			{
				Log($"Added step script with ID {scriptId}");
				_scripts[scriptId] = module;
			}

			return scriptId;
		}
		public Int32 PrepareImportScript(string fileName)
		{
			EnsureHostIsInit();
			_notifyScriptRunCompleteCallback?.Invoke();
			var scriptId = Interlocked.Increment(ref _scriptId);
			var (module, error) = ImportScript.TryCreate(fileName);
			if (error is not null)
				throw new DorvetecRuntimeException(error);

			if (module is null)
				throw new DorvetecRuntimeException("Could not resolve user script");

			lock (_dictLock)
			{
				Log($"Added importer script with ID {scriptId}");
				_scripts[scriptId] = module;
			}

			return scriptId;
		}
		public Int32 PrepareExportScript(string fileName)
		{
			EnsureHostIsInit();
			_notifyScriptRunCompleteCallback?.Invoke();
			var scriptId = Interlocked.Increment(ref _scriptId);
			var (module, error) = ExportScript.TryCreate(fileName);
			if (error is not null)
				throw new DorvetecRuntimeException(error);

			if (module is null)
				throw new DorvetecRuntimeException("Could not resolve user script");

			lock (_dictLock)
			{
				Log($"Added export script with ID {scriptId}");
				_scripts[scriptId] = module;
			}

			return scriptId;
		}

		/// <summary>
		/// An unknown ID is not an error; it is only logged and the remove does nothing.
		/// </summary>
		public void DoneWithScript(int scriptId)
		{
			EnsureHostIsInit();
			lock (_dictLock)
			{
				if (_scripts.TryGetValue(scriptId, out var pythonScript))
				{
					pythonScript.Dispose();
				}
				Log($"Disposed script with ID {scriptId}");
				_scripts.Remove(scriptId);
			}
		}

		public RunStepScriptResult RunStepScript(int scriptId, IPropertyReaders propReader, IStepExecutionContext context)
		{
			EnsureHostIsInit();

			Log($"Running step script with ID {scriptId}");

			PythonScript script;
			// Only the lookup is locked; the script itself runs after the lock is released.
			lock (_dictLock)
			{
				_scripts.TryGetValue(scriptId, out script);
			}

			if (script is null)
				throw new DorvetecRuntimeException("Could not resolve script id");

			// An ID that belongs to an import or export script makes this cast throw.
			return ((StepScript)script).RunStep(propReader, context);
		}

		public void RunImportScript(int scriptId, IDictionary<string, string> parameters, IImportContext context)
		{
			EnsureHostIsInit();

			Log($"Running importer script with ID {scriptId}");

			PythonScript script;
			lock (_dictLock)
			{
				_scripts.TryGetValue(scriptId, out script);
			}

			if (script is null)
				throw new DorvetecRuntimeException("Could not resolve script id");

			// A null table name routes to TablesImporting, any other name to TableImporting.
			if (context.TableName is null)
			{
				// dataset importer
				((ImportScript)script).ImportTables(parameters, context);
			}
			else
			{
				// table importer
				((ImportScript)script).ImportTable(parameters, context);
			}
		}

		public void RunExportScript(int scriptId, IDictionary<string, string> parameters, IExportContext context)
		{
			EnsureHostIsInit();

			Log($"Running export script with ID {scriptId}");

			PythonScript script;
			lock (_dictLock)
			{
				_scripts.TryGetValue(scriptId, out script);
			}

			if (script is null)
				throw new DorvetecRuntimeException("Could not resolve script id");

			((ExportScript)script).Execute(parameters, context);
		}

		/// <summary>
		///  Dumps loaded modules (that seems to be mentioned in code files)
		/// </summary>
		public void NotifySharedFileAddedOrChanged()
		{
			EnsureHostIsInit();
			Log($"Notifying scripts of shared file change");

			lock (_dictLock)
			{
				var path = string.Empty;
				if (_scripts.Count > 0)
				{
					// Uses the folder of the first script the dictionary yields; scripts in other
					// folders are not considered.
					path = _scripts.Values.First().GetDirectory();
				}

				if (string.IsNullOrWhiteSpace(path))
				{
					// no scripts? what?
					return;
				}

				using (Py.GIL())
				{
					var modsToUnload = new List<string>();
					// Gathers the names of modules whose file path contains the folder, ignoring
					// case, so that the next import reads them from disk again.
					foreach (var borrowedReference in PyModule.SysModules.Values())
					{
						if (borrowedReference.HasAttr("__file__"))
						{
							if(((borrowedReference.GetAttr("__file__")).ToString() ?? string.Empty).Contains(path, StringComparison.OrdinalIgnoreCase))
							{
								if (borrowedReference.HasAttr("__name__"))
								{
									var modName = borrowedReference.GetAttr("__name__").ToString();
									if (!string.IsNullOrWhiteSpace(modName))
									{
										modsToUnload.Add(modName);
									}
								}
							}
						}
					}

					Log($"Removing loaded modules: {string.Join(", ", modsToUnload)}");
					dynamic sysModules = PyModule.SysModules;
					foreach (var modName in modsToUnload)
					{
						// it is IMPORTANT to get the reference from the dictionary, and not the one above.
						// otherwise some are not removed.
						sysModules.pop(modName);
					}
				}
			}
		}

		public string GetDotNetVersion()
		{
			// Formats major, minor and build only, for example "8.0.4".
			return Environment.Version.ToString(3);
		}

		public IDisposable NotifyScriptCallback(int scriptId)
		{
			EnsureHostIsInit();
			PythonScript script;
			lock (_dictLock)
			{
				_scripts.TryGetValue(scriptId, out script);
			}

			if (script is null)
				throw new DorvetecRuntimeException("Could not resolve script id");

			// The returned scope holds the GIL with the script folder current until it is
			// disposed.
			return script.EnterScriptScope();
		}
	}
}
