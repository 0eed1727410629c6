using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using AddInContexts;
using App.Experimentation;
using App.Facility;
using App.Inventory;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using WeltaNor;

namespace App.ViewStates
{
	/// <summary>
	/// Keeps compiled Python scripts in step with edits made on disk. Watcher events arrive on pool
	/// threads and are marshalled to the project's sync context before any model state is touched.
	/// </summary>
	class ScriptEditSynchronizer
	{
		private readonly ExperimentRunner visualizationModule;
		private readonly ProjectController document;
		/// <summary>
		/// Full path mapped to the last write time already processed, so repeated Changed events
		/// for one save run the edit only once.
		/// </summary>
		private readonly ConcurrentDictionary<string, DateTime> watchFileEvents = new ConcurrentDictionary<string, DateTime>();
		private bool traceEnabled;
		private System.IO.FileSystemWatcher scriptsWatcher;
		private readonly object viewMonitorLock = new object();
		private readonly object pythonRunnerLock = new object();
		private WeltaNor.IScriptRunner scriptRunner;
		private ScriptHostProcess dependencyService;
		private EventHandler<FileSystemEventArgs> editsApplied;

		public ScriptEditSynchronizer(ProjectController document, ExperimentRunner visualizationModule)
		{
			this.visualizationModule = visualizationModule;
			this.document = document;

			// Update any scripts that have not been evaluated yet
			UpdateEmptyScripts((IScriptedObject script) => script.EvaluateScriptId == null || script.EvaluateScriptId == -1);

			// create the scripts file watcher once the project is open
			if (visualizationModule.GetActiveModel().IsProjectOpen())
			{
				// The watcher needs the scripts folder path, so it is created only after a project
				// is open.
				CreateScriptsFileWatcher();
			}
			else
			{
				// Deferred case: the watcher is created from the project-opened callback instead.
				visualizationModule.GetActiveModel().AddProjectOpened(OnProjectChanged);
			}
		}

		public ExperimentRunner GetModel()
		{
			return visualizationModule;
		}

		public bool IsTracing()
		{
			return traceEnabled;
		}

		public void SetTracing(bool value)
		{
			traceEnabled = value;
		}

		/// <summary>
		/// Opens the run's scripts folder in the user's script IDE, through the run's scripts view,
		/// which keeps the IDE process.
		/// </summary>
		public void OpenInEditor()
		{
			document.GetModelViewContainerFor(visualizationModule)?.ScriptedStepsView?.OpenInIde();
		}

		/// <summary>
		/// Opens the run's scripts folder in the file explorer.
		/// </summary>
		public void O()
		{
			document.GetModelViewContainerFor(visualizationModule)?.ScriptedStepsView?.OpenFolder();
		}

		public void Shutdown()
		{
			if (scriptsWatcher != null)
			{
				scriptsWatcher.EnableRaisingEvents = false;
				scriptsWatcher.Dispose();
			}

			dependencyService?.Dispose();
		}

		private void CreateScriptsFileWatcher()
		{
			// Guards against a second watcher when the project-opened callback fires more than
			// once.
			if (scriptsWatcher != null)
			{
				// watcher already created
				return;
			}

			scriptsWatcher = new System.IO.FileSystemWatcher(visualizationModule.GetActiveModel().GetScriptsFolderPath(), "*.*");
			scriptsWatcher.IncludeSubdirectories = true;
			// FileName and LastWrite cover saves and deletions; attribute-only or size-only
			// changes raise no event.
			scriptsWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
			scriptsWatcher.Changed += OnModelScriptFilesEdited;
			scriptsWatcher.Deleted += OnModelScriptFilesEdited;
			scriptsWatcher.EnableRaisingEvents = true;
		}

		private void OnProjectChanged(object sender, EventArgs e)
		{
			if (document?.GetSyncContext() != null)
			{
				// Posted so the watcher is created on the UI context, in line with the other model
				// access in this class.
				document.GetSyncContext().Post(_ => this.CreateScriptsFileWatcher(), null);
			} else
			{
				CreateScriptsFileWatcher();
			}
		}

		/// <summary>
		/// handle one or more edits to python scripts from a run or a text editor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnModelScriptFilesEdited(object sender, FileSystemEventArgs e)
		{
			Trace($"FileSystemEventHandler({e.ChangeType}) {e.Name} {e.FullPath}");

			// Different types of changes require different handling
			Action<string, IProgress<string>> editAction = null;
			// Only Changed events get an action. Deleted events are subscribed but end at the next
			// check, and Created and Renamed are never subscribed.
			if (e.ChangeType == WatcherChangeTypes.Changed && !string.IsNullOrWhiteSpace(e.Name))
			{
				// Files whose name maps to no Step, ImportScript or ExportScript count as shared
				// code, and every script is rebuilt against them.
				editAction = GetScriptFileChangeType(e.Name) == ScriptKind.Unknown ? OnSharedEdited : OnScriptEdited;
			}

			// nothing to do?
			if (editAction == null)
			{
				return;
			}

			// Ignore changes to temporary files (they just annoy us)
			if (e.Name != null && WeltaNor.Python.ShouldIgnoreFile(e.Name))
			{
				return;
			}

			// NOTE: we also have to do this for 'Changed' events since the file may still be open in the editor
			if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
			{
				// Opened with FileShare.ReadWrite so that a file the editor still holds open can
				// be read. If it cannot be opened, the event is dropped and a later Changed event
				// has to retry.
				try
				{
					// Read the file to make sure VS Code is done writing it
					using (var fs = System.IO.File.Open(e.FullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
					{
						// A zero-length file is skipped and its time is not recorded, so the write
						// that fills it in is still processed.
						if (fs.Length == 0)
						{
							// Skip because likely this event originates from the first time the file is created and it's empty
							System.Console.WriteLine($"FileSystemEventHandler({e.Name}) no contents");
							return;
						}
					}
				}
				catch (Exception ex)
				{
					// The file may still be in use by VS Code, so we ignore for now
					System.Console.WriteLine($"Error attempting to read script in file watcher: {ex}");
					return;
				}
			}

			// Dedupe
			if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
			{
				var lastWriteTimeUtc = new FileInfo(e.FullPath).LastWriteTimeUtc;
				// Two events with the same last write time count as one save. If the file is saved
				// again and the timestamp changes, it is processed again.
				if (watchFileEvents.TryGetValue(e.FullPath, out var lastProcessedTime) && lastWriteTimeUtc == lastProcessedTime)
				{
					Trace($"Ignoring duplicate change event for file '{e.FullPath}' at {lastWriteTimeUtc}");
					return;
				}

				Trace($"For file '{e.FullPath}' last write time is {lastWriteTimeUtc}, previous was {lastProcessedTime}");
				watchFileEvents[e.FullPath] = lastWriteTimeUtc;
			}

			Trace($"Applying edits for file '{e.FullPath}'. On current sync context: {SynchronizationContext.Current == document.GetSyncContext()}");

			// Runs inline on the UI context. Otherwise it is posted, so edits are applied one at a
			// time in posting order.
			if (SynchronizationContext.Current == document.GetSyncContext())
			{
				// Handle it now if we're on the main UI thread
				DoApplyEditsAction(e, editAction);
			}
			else
			{
				// Delay handling it till we're invoked when we're back on the main UI thread
				document.GetSyncContext().Post(x => DoApplyEditsAction(e, editAction), null);
			}
		}

		/// <summary>
		/// Double-checked lazy creation: the outer check skips the lock once the runner exists. The
		/// dependency service it creates is disposed in Shutdown.
		/// </summary>
		internal IScriptRunner GetScriptRunner()
		{
			// create the runner on the first usage
			if (scriptRunner == null)
			{
				Trace("Creating validating script runner because it is currently null...");
				lock (pythonRunnerLock)
				{
					Trace("Creating validating script runner inside lock...");
					if (scriptRunner == null)
					{
						scriptRunner = visualizationModule.GetActiveModel().GetScriptEnvironment().CreateValidatingScriptRunner(false, out dependencyService, false);
					}
				}
			}

			return scriptRunner;
		}

		/// <summary>
		///  One or more .py files changed and the python runtime has been recreated to apply them
		///  We'll update all Python scripts and "reject" their changes if there were compilation errors
		/// </summary>
		/// <param name="progressReporter">Optional IProgress to report progress to from operation invoker</param>
		private void OnSharedEdited(string objectFileName, IProgress<string> progressReporter)
		{
			Trace($"OnSharedEdited({objectFileName})");

			// Top-level .vscode entries hold temporary data; writes there must not rebuild every
			// script.
			if (objectFileName.StartsWith(".vscode"))
			{
				// Skip since this is where we place temporary data (e.g. error.log)
				return;
			}

			Trace($"OnSharedEdited: NotifyFileChanged for file '{objectFileName}'");

			// With no runner, nothing is recompiled, but the model is still marked modified below.
			if (GetScriptRunner() != null)
			{
				// rebuild the runtime in our validator
				GetScriptRunner().NotifySharedFileAddedOrChanged();

				// Update scripts anyway to setup/update hash
				UpdateEmptyScripts((IScriptedObject script) => true, progressReporter);

				if (visualizationModule.GetActiveModel().UsesScriptsHash())
				{
					Trace("OnSharedEdited: Updating scripts hash");
					visualizationModule.GetActiveModel().EditScriptsHash();
				}
			}

			Trace("OnSharedEdited: Marking model as dirty");
			visualizationModule.AddItemFilter(FacilityModel.ChangeKind.Modified);
		}

		/// <summary>
		/// Handles changes to step, import and export script Python files - need to compile/cache them so they're available when PrepareScript is called on model prepare
		/// </summary>
		/// <param name="objectFileName">The file path</param>
		/// <param name="progressReporter">Optional IProgress to report progress to from operation invoker</param>
		/// <exception cref="Exception"></exception>
		private void OnScriptEdited(string objectFileName, IProgress<string> progressReporter)
		{
			Trace("OnScriptEdited(" + objectFileName + ")");

			var objectName = ScriptFileOperations.GetObjectName(objectFileName);

			string scriptType = ScriptFileOperations.GetObjectTypeName(objectFileName);
			// The type prefix decides which collection is searched, and the match is the first
			// object whose Name equals the parsed name.
			var targetObject = scriptType switch
			{
				"Step" => visualizationModule.GetActiveModel().GetSteps().FirstOrDefault(s => s.Name == objectName),
				"ImportScript" => visualizationModule.GetActiveModel().GetImportScripts().FirstOrDefault<ImportScriptItem>(s => s.Name == objectName),
				"ExportScript" => (IScriptedObject)visualizationModule.GetActiveModel().GetExportScripts().FirstOrDefault<ExportScript>(s => s.Name == objectName),
				_ => null,
			};

			if (targetObject == null)
			{
				// Thrown inside DoApplyEditsAction, which only logs it, so editsApplied is not
				// raised.
				throw new Exception($"Unable to find script named '{objectFileName}'");
			}

			Trace($"OnScriptEdited: NotifyScriptChanged for object '{objectName}'");
			UpdateEmptyScript(targetObject, progressReporter);

			Trace("OnScriptEdited: Marking model as dirty");
			visualizationModule.AddItemFilter(FacilityModel.ChangeKind.Modified);

			// The hash is refreshed after recompiling so that it reflects the new source.
			if (targetObject.ParentObjDef.UsesScriptsHash())
			{
				Trace("OnScriptEdited: Updating scripts hash");
				targetObject.ParentObjDef.EditScriptsHash();
			}
		}

		public void AddEditsApplied(EventHandler<FileSystemEventArgs> value)
		{
			editsApplied += value;
		}

		public void RemoveEditsApplied(EventHandler<FileSystemEventArgs> value)
		{
			editsApplied -= value;
		}

		/// <summary>
		/// Runs on the UI context under viewMonitorLock. editsApplied fires only if applyEdit
		/// returned without an exception.
		/// </summary>
		private void DoApplyEditsAction(FileSystemEventArgs args, Action<string, IProgress<string>> applyEdit)
		{
			Trace("DoApplyEditsAction() for '" + args.FullPath + "'...");

			lock (viewMonitorLock)
			{
				// only fire if file was read successfully or a deleted file was purged.
				bool fireEditsApplied = false;
				// Null when there is no host window; the ActionProgress below then has a null
				// callback and reports nothing.
				var progress = StartProgressNotification("Applying code edits...");
				using (progress?.notification)
				{ 
					try
					{
						if (args.ChangeType == WatcherChangeTypes.Deleted)
						{

							applyEdit(args.Name, new ActionProgress(progress?.report));

							// Tell anyone who cares that edits were just applied
							fireEditsApplied = true;
						} else
						{

							applyEdit(args.Name, new ActionProgress(progress?.report));

							// Tell anyone who cares that edits were just applied
							fireEditsApplied = true;
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine($"Exception reading changed file '{args.Name}': {ex}");
					}
				}

				if (fireEditsApplied)
				{
                    Trace("Firing EditsApplied event for '" + args.FullPath + "'");

                    editsApplied?.Invoke(this, args);
                }
                else
                {
                    Trace("No edits applied, not firing EditsApplied event for '" + args.FullPath + "'");
                }
            }
        }

        /// <summary>
        /// Updates extension script by setting up its dependencies and recompiling it.
        /// </summary>
        /// <param name="extensionScript"></param>
        private void UpdateEmptyScript(IScriptedObject extensionScript, IProgress<string> progressReporter = null)
		{
			Trace("Invalidating dependency setup...");
			// Reset first, so that BuildPackageSetup below installs packages again for the
			// edited file.
			extensionScript.ParentObjDef.GetDependencyHandler().ResetState();

			// Cleanup any previous script allocation (i.e. in Python) that we recompiled so as not to memory leak
			if (extensionScript.EvaluateScriptId != null
				&& extensionScript.EvaluateScriptId != -1)
			{
				progressReporter?.Report("Cleaning up previous script evaluation...");
				GetScriptRunner()?.DoneWithScript(extensionScript.EvaluateScriptId.Value);
			}

			try
			{
				// Setup pip dependencies, if any
				Trace("Setting up package dependencies and recompiling script...");
				if (GetScriptRunner() != null)
				{
					progressReporter?.Report("Setting up package dependencies...");
					var restoreLog = extensionScript.ParentObjDef.GetDependencyHandler().BuildPackageSetup(extensionScript.ParentObjDef.GetScriptEnvironment(), progressReporter);
					// A non-empty log means package install failed. The script is not compiled and
					// its id becomes -1, so it is picked up again when the next project opens.
					if (restoreLog != "")
					{
						extensionScript.ScriptHandle = "Failed to install package dependencies:\n\n" + restoreLog;

						// Shared .py can have an issue so notify
						document.GetHostWindow().NotifyError(extensionScript.ScriptHandle, false);

						extensionScript.EvaluateScriptId = -1;
					}
					else
					{
						// Note: this compiles the script (PrepareScript)
						progressReporter?.Report("Compiling script...");
                        if (extensionScript is ScriptedStep)
                        {
                            extensionScript.EvaluateScriptId = GetScriptRunner().PrepareStepScript(ScriptFileNames.BuildFilePath(extensionScript, null));
                        }
                        else if (extensionScript is ImportScriptItem)
                        {
                            extensionScript.EvaluateScriptId = GetScriptRunner().PrepareImportScript(ScriptFileNames.BuildFilePath(extensionScript, null));
                        }
                        else if (extensionScript is ExportScript)
                        {
                            extensionScript.EvaluateScriptId = GetScriptRunner().PrepareExportScript(ScriptFileNames.BuildFilePath(extensionScript, null));
                        }
                        else
                        {
                            throw new Exception($"Can't recompile a script of type {extensionScript.GetType().Name}");
                        }

						extensionScript.ScriptHandle = null;
					}
				}

				// Reached on success and on dependency failure alike, so the error text is cleared
				// in both cases; ScriptHandle keeps the install log.
				extensionScript.ScriptHandleText = null;
			}
			catch (Exception ex)
			{
				// We got a compilation error, probably?
				extensionScript.ScriptHandleText = ex.Message;
				// -1 marks the script as not evaluated, as the constructor filter checks, and
				// leaves no runner id to release next time.
				extensionScript.EvaluateScriptId = -1;
			}
		}

		/// <summary>
		/// Adapts a possibly null Action to IProgress; with a null action, reports are dropped.
		/// </summary>
		private class ActionProgress : IProgress<string>
		{
			private readonly Action<string> onProgress;

			public ActionProgress(Action<string> onProgress)
			{
				this.onProgress = onProgress;
			}

			public void Report(string value)
			{
				onProgress?.Invoke(value);
			}
		}

		private void UpdateEmptyScripts(Func<IScriptedObject, bool> filter, IProgress<string> progressReporter = null)
		{
			// A caller-supplied reporter is used as is. Without one, a single shared notification
			// is opened lazily, only if some script matches the filter, and disposed at the end.
			bool firstUpdate = (progressReporter == null);
			(System.Action<string> report, IDisposable notification)? progress = null;

			// Update python scripts
			foreach (var stepToUpdate in visualizationModule.GetActiveModel().GetSteps().Where(filter))
			{
				if (firstUpdate)
				{
					if (progress == null)
					{
						progress = StartProgressNotification("Setting up Python scripts ...");
					}
					progressReporter = progress == null ? null : new ActionProgress(progress.Value.report);
				}

				UpdateEmptyScript(stepToUpdate, progressReporter);
			}

			// Update import scripts now
			foreach (var fi in visualizationModule.GetActiveModel().GetImportScripts().Where(filter))
			{
				if (firstUpdate)
				{
					if (progress == null)
					{
						progress = StartProgressNotification("Setting up Python scripts ...");
					}
					progressReporter = progress == null ? null : new ActionProgress(progress.Value.report);
				}

				UpdateEmptyScript(fi, progressReporter);
			}

			// Update export scripts now
			foreach (var exportScript in visualizationModule.GetActiveModel().GetExportScripts().Where(filter))
			{
				if (firstUpdate)
				{
					if (progress == null)
					{
						progress = StartProgressNotification("Setting up Python scripts ...");
					}
					progressReporter = progress == null ? null : new ActionProgress(progress.Value.report);
				}

				UpdateEmptyScript(exportScript, progressReporter);
			}

			progress?.notification.Dispose();
		}

		#region Tracing
		private void Trace(string text)
		{
			if (IsTracing())
			{
				System.Diagnostics.Trace.WriteLine($"ScriptedStepsViewUI ({DateTime.UtcNow:mm:ss.fff}): {text}");
			}
		}
		#endregion

		private enum ScriptKind
		{
			Step,
			ImportScript,
			ExportScript,
			Unknown,	// Something else / not PYthoN
		}

		// Returns the script type based on the filename. Note: filename could exist outside the project folder
		private static ScriptKind GetScriptFileChangeType(string filename)
		{
            string scriptType = ScriptFileOperations.GetObjectTypeName(filename);
            switch (scriptType)
			{
                case "Step": return ScriptKind.Step;
                case "ImportScript": return ScriptKind.ImportScript;
                case "ExportScript": return ScriptKind.ExportScript;
                // Unknown names are treated as shared code rather than steps, so editing a helper
                // file never looks up a step that does not exist.
                default: return ScriptKind.Unknown;	// NOTE: don't default to Step anymore
            }
		}

		/// <summary>
		/// Returns null when there is no document or host window, so every caller must handle null.
		/// </summary>
		private (Action<string> report, IDisposable notification)? StartProgressNotification(string message)
		{
			var notification = document?.GetHostWindow()?.CreateProgressNotification();
			if (notification != null)
			{
				notification.OnProgress(message, 0);
				return (text => notification.OnProgress(text, 0), notification);
			}
			else
			{
				return null;
			}
		}
    }
}
