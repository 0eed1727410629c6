using System;
using System.Collections.Generic;
using GalteZa;

namespace WeltaNor {
	/// <summary>
	/// Outcome of a run step script, returned to the step that invoked it.
	/// </summary>
	public struct RunStepScriptResult {
		public RunStepScriptResult(ExitType result, bool requiresCallbackWrapper) {
			Result = result;
			RequiresCallbackWrapper = requiresCallbackWrapper;
		}

		public ExitType Result { get; set; }
		/// <summary>
		/// True when the step result must be wrapped so that later calls back into Python are
		/// announced through NotifyScriptCallback.
		/// </summary>
		public bool RequiresCallbackWrapper { get; set; }
	}

	public interface IScriptRunner {
		/// <summary>
		/// Prepares a script to be run. It may be either a Run Step script, an export script, or an import script.
		/// The script ID is honored independently for each of these. For example, if there is a runstep script,
		/// an import script, and an export script registered and given an ID of 1, they will all be allowed to coexist
		/// and be given the ID of 1. However, there can only be a single script for each of runstep/import/export.
		/// Therefore, if a second export script with a different filename in included, it takes the place of the first.
		/// 
		/// This method will only prepare/register the stip for one type of use - either run steps, imports, or exports,
		/// depending on which method was used. If a script with the same name and ID has already been (successfully) loaded
		/// for that use, prepareScript will do nothing (but may raise exceptions for a bad scriptpath and such).
		/// </summary>
		/// <returns>0 on success, some other number to return to the planit model if unable to successfully add script</returns>
		int PrepareStepScript(string scriptPath);
		/// <summary>
		/// Same rules as PrepareStepScript, but registers the script only for imports, keeping its
		/// ID apart from step and export scripts.
		/// </summary>
		int PrepareImportScript(string scriptPath);
		/// <summary>
		/// Same rules as PrepareStepScript, but registers the script only for exports; a second
		/// export script replaces the first.
		/// </summary>
		int PrepareExportScript(string scriptPath);
		/// <summary>
		/// Runstep script specific code. Evaluates arguments and executes the script to run a step.
		/// </summary>
		RunStepScriptResult RunStepScript(int scriptId, IPropertyReaders propertyReaders, IStepExecutionContext context);
		/// <summary>
		/// Import script specific code. Executes an import script using the given parameters.
		/// </summary>
		void RunImportScript(int scriptId, IDictionary<string, string> parameters, IImportContext context);

        /// <summary>
        /// Export script specific code. Executes an export script using the given parameters.
        /// </summary>
        void RunExportScript(int scriptId, IDictionary<string, string> parameters, IExportContext context);

        /// <summary>
        /// Indicates to the script runner to release resources held on to by the given script which has finished running.
        /// </summary>
        void DoneWithScript(int scriptId);
		
		/// <summary>
		/// Notifies the running Python framework of a callback starting. Call this to call back into Python code from .net.
		/// The return value is a IDisposable object which should be disposed of once the callback is finished running, or by
		/// using a "using" statement.
		/// </summary>
		IDisposable NotifyScriptCallback(int scriptId);


		/// <summary>
		/// Notifies that a file in the shared folder inside the models directory has been added or changed.
		/// This should check the (possibly new) shared folder for a file will replace a script file run earlier (if any).
		/// Even once that file has been replaced, we must wait until all scripts using the script are completed until we will remove
		/// that script.
		/// This function is idempotent; if the user changes the shared file twice, it's ok that it's called twice here.
		/// </summary>
		void NotifySharedFileAddedOrChanged();

        /// <summary>
        /// Reports the running .NET version as text.
        /// </summary>
        string GetDotNetVersion();
    }
}
