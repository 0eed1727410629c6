/*
 * Closes, resets, creates, opens, switches, saves and exits projects, and runs the undo, redo and
 * template commands. Closing goes through CloseProject, which asks CanCloseProject first and only
 * then tears the views down with ResetProject. SwitchProject then installs the new project, wires
 * its runs and raises the switch events. SaveProject hands a stream, a container factory and
 * view-writing callbacks to GetProjectContext().A().A(...), where the small closure classes at the
 * end carry each model's and experiment's view state. For package files it writes a temporary file
 * and verifies it before copying it over the target; the Update* methods set command states from
 * the project and engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using AddInRegistry;
using AgentModel;
using App.Adapters;
using App.Drawing;
using App.Experimentation;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Support2;
using Containers;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using GalteZa.Extensions;
using App.Caching;

namespace Commands;

internal sealed partial class ProjectController : IDisposable
{
	/// <summary>
	/// Returns false to keep the project open, true to let it close. When GetProjectContext().A()
	/// is null there is nothing to ask, so the answer is true.
	/// </summary>
	public bool CanCloseProject()
	{
		if (GetProjectContext().A() != null)
		{
			// First pass only looks: a run counts as active when Be() is true or any of its
			// experiments reports IsRunning.
			bool anyRunning = false;
			for (int index = 0; index < GetProjectContext().A().Bh(); index++)
			{
				ExperimentRunner run = GetProjectContext().A().c(index);
				if (run.Be())
					anyRunning = true;
				foreach (Experiment2 experiment in run.GetExperiments())
				{
					if (experiment.IsRunning())
						anyRunning = true;
				}
			}
			if (anyRunning)
			{
				// With no host there is nobody to ask, so the active runs are stopped as if the
				// user had agreed.
				if (host == null || host.AskYesNoQuestion(LocalizedStrings.CantCloseProjectBecauseModelOrExperimentRunning()))
				{
					// Second pass stops every run, not only the active ones. Each stop and cancel
					// has its own try, so one failing run or experiment is traced and the rest are
					// still stopped.
					for (int index = 0; index < GetProjectContext().A().Bh(); index++)
					{
						ExperimentRunner run = GetProjectContext().A().c(index);
						try
						{
							run.EndRunSafely(true);
						}
						catch (Exception ex)
						{
							Trace.TraceError("Exception stopping model run for close. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
						}
						foreach (Experiment2 experiment in run.GetExperiments())
						{
							try
							{
								experiment.RunAsyncCancel();
							}
							catch (Exception ex)
							{
								Trace.TraceError("Exception cancelling experiment run for close. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
							}
						}
					}
				}
				else
				{
					// The user declined, so nothing was stopped and the project stays open.
					return false;
				}
			}
			// The save prompt appears only when Bj() and Bp() are both true and a host exists.
			// Otherwise the project closes without asking.
			if (GetProjectContext().A().Bj() && host != null && GetProjectContext().A().Bp())
			{
				string question = LocalizedStrings.AskSaveCurrentProject();
				if (!string.IsNullOrEmpty(GetProjectContext().a()))
				{
					question = string.Format(LocalizedStrings.AskSaveCurrentProjectWithName(), GetProjectContext().a());
				}
				// Option2 keeps the project open and Option0 saves first. Any other answer falls
				// through and closes without saving.
				switch (host.AskYesNoCancelQuestion(question, null))
				{
					case YesNoCancelAnswer.Option2:
						return false;
					case YesNoCancelAnswer.Option0:
						// Content newer or stained and from another major version can't be written
						// back, so the close is refused rather than losing the changes silently.
						if ((GetProjectContext().A().HasNewerContent() || GetProjectContext().A().HasStainedContent()) && !GetProjectContext().A().IsSameMajorVersion())
						{
							GetHostWindow()?.NotifyError(LocalizedStrings.Error_FileFromFutureCantSaveOnClose(), false);
							return false;
						}
						// A failed or cancelled save (SaveProject returns false) keeps the project
						// open.
						if (!SaveProject(GetProjectContext().a(), false, false))
						{
							return false;
						}
						break;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Tears down everything the controller holds for the current project, but leaves
	/// GetProjectContext().A() itself in place; Dispose and SwitchProject deal with that.
	/// </summary>
	private void ResetProject(bool resetViews)
	{
		// isBusy is raised while the model views, experiment views and project items are dropped,
		// and lowered before ResetViews and the static view changes run.
		isBusy = true;
		ClearModelViews();
		ReleaseModelViews();
		ClearExperimentViews();
		ClearProjectItems();
		// Untracks every entry of resultCache after the views that used it are gone.
		resultCache.UntrackAll();
		isBusy = false;
		if (resetViews)
			ResetViews();
		// Turns off the error, trace, watch, search, breakpoint and output views and sends a
		// passive notification, so no static view keeps showing the closed project.
		if (host != null && host.StaticViewContainer != null)
		{
			host.StaticViewContainer.DeactivateErrorView();
			host.StaticViewContainer.DeactivateTraceView();
			host.StaticViewContainer.DeactivateWatchView();
			host.StaticViewContainer.DeactivateSearchView();
			host.StaticViewContainer.DeactivateBreakpointView();
			host.StaticViewContainer.DeactivateOutputView();
			host.StaticViewContainer.DoPassiveNotification(null, null, true, NotificationKind.Normal, null, true);
		}
		// Runs last, once the views and cache no longer reference the old project, so their memory
		// can be reclaimed.
		ForceGarbageCollection();
	}

	/// <summary>Closes the open project without asking: its views are released, then the project itself.</summary>
	public void Dispose()
	{
		ResetProject(false);
		GetProjectContext().A()?.Dispose();
	}

	/// <summary>
	/// Three full blocking collections, each preceded by a request to compact the large object
	/// heap. The setting is re-applied every pass because the runtime resets it to Default after a
	/// blocking collection. WaitForPendingFinalizers lets finalizers run, so objects they release
	/// are collected on the next pass. The using block also accepts a null host, since disposing
	/// null in a using is skipped.
	/// </summary>
	private void ForceGarbageCollection()
	{
		using (host?.NotifyInLongOperation())
		{
			for (int pass = 0; pass < 3; pass++)
			{
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
	}

	/// <summary>
	/// ReleasePrimaryViewHost runs before the grid selection is cleared.
	/// </summary>
	private void ClearModelViews()
	{
		ReleasePrimaryViewHost();
		A((IGridObject)null, (PropertyGridContext)null, null);
	}

	/// <summary>
	/// Calls DisposeModelView for each run c(0) to c(Bh()-1), then clears ActiveRun, even when
	/// there is no project.
	/// </summary>
	private void ReleaseModelViews()
	{
		if (GetProjectContext().A() != null)
		{
			for (int index = 0; index < GetProjectContext().A().Bh(); index++)
			{
				ExperimentRunner run = GetProjectContext().A().c(index);
				DisposeModelView(run);
			}
			A((IGridObject)null, (PropertyGridContext)null, null);
		}
		ActiveRun = null;
	}

	/// <summary>
	/// Iterates DXe rather than the c(index) indexer used elsewhere, and calls
	/// DisposeExperimentView for every experiment of each run. The active experiment is cleared in
	/// every case.
	/// </summary>
	private void ClearExperimentViews()
	{
		if (GetProjectContext().A() != null)
		{
			foreach (ExperimentRunner run in GetProjectContext().A().DXe)
			{
				foreach (Experiment2 experiment in run.GetExperiments())
				{
					DisposeExperimentView(experiment);
				}
			}
			A((IGridObject)null, (PropertyGridContext)null, null);
		}
		SetActiveExperiment((Experiment2)null);
	}

	/// <summary>
	/// Passes each entry of ExtensionStore, by position up to Number, to b, then clears the active
	/// scenario.
	/// </summary>
	private void ClearProjectItems()
	{
		if (GetProjectContext().A() != null)
		{
			for (int index = 0; index < GetProjectContext().A().ExtensionStore.Number; index++)
			{
				SymbolDefinition symbol = GetProjectContext().A().ExtensionStore.GetAt(index);
				b(symbol);
			}
			A((IGridObject)null, (PropertyGridContext)null, null);
		}
		SetActiveScenario((SymbolDefinition)null);
	}

	/// <summary>
	/// Returns false without changing anything when CanCloseProject refuses. Otherwise
	/// InitializeEnvironment is called on the project before ResetProject drops its views, and the
	/// close is logged.
	/// </summary>
	private bool CloseProject(bool resetViews)
	{
		if (GetProjectContext().A() != null && !CanCloseProject())
		{
			return false;
		}
		GetProjectContext().A()?.InitializeEnvironment((ModelAddInEnvironment)1);
		ResetProject(resetViews);
		WriteLog("=== Close Project " + GetProjectNameOrDefault());
		return true;
	}

	/// <summary>
	/// The command starts enabled and is disabled when GetEngine().ac() is false. Available and
	/// visible then copy the enabled state, so a disabled command is also hidden.
	/// </summary>
	private void UpdateCanSaveState(CommandItem command)
	{
		command.SetEnabled(true);
		if (!GetEngine().ac())
		{
			command.SetEnabled(false);
		}
		CommandItem item = command;
		bool enabled;
		command.SetAvailable(enabled = command.IsEnabled());
		item.SetVisible(enabled);
	}

	/// <summary>
	/// Uses CloseProject(false), so the views are not reset before the replacement project is
	/// shown.
	/// </summary>
	private void NewProject(CommandItem command)
	{
		if (!CloseProject(false))
		{
			return;
		}
		FreeSpaceSteeringModel project = new FreeSpaceSteeringModel(GetServices());
		// BeforeProjectRead sees the new project before it becomes current. The empty path marks
		// it as not yet saved anywhere.
		BeforeProjectRead?.Invoke(project);
		SwitchProject(project, string.Empty);
		this.OpenProject(project);
	}

	/// <summary>
	/// Returns without creating a model when the ExportSettings check on project.ay() fails.
	/// </summary>
	public void OpenProject(FreeSpaceSteeringModel project)
	{
		if (!ExportSettings.A(project.ay()).aD())
		{
			return;
		}
		// CreateFirstModel runs inside a selection batch and the busy indicator's update scope, so
		// the selection changes and UI updates it causes are held until both scopes end.
		using (BeginSelectionBatch())
		{
			using (UpdateLock.UpdateScope scope = busyIndicator.b())
			{
				((AddInDataSource)project).CreateFirstModel((Action<ExperimentRunner>)null);
			}
		}
	}

	/// <summary>
	/// Same rule as UpdateCanSaveState: enabled, available and visible only while GetEngine().ac()
	/// is true.
	/// </summary>
	private void UpdateSaveAsState(CommandItem command)
	{
		command.SetEnabled(true);
		if (!GetEngine().ac())
		{
			command.SetEnabled(false);
		}
		CommandItem item = command;
		bool enabled;
		command.SetAvailable(enabled = command.IsEnabled());
		item.SetVisible(enabled);
	}

	/// <summary>
	/// Opens a new project from the template the menu item names: its value is the template's
	/// position among the loadable templates, as GetTemplateMenuItems numbers them. The project
	/// keeps no file name, so the first save asks where to put it.
	/// </summary>
	private async Task NewProjectFromTemplateAsync(CommandItem command)
	{
		// Checks CanCloseProject only. The load path handles the switch, so no ResetProject
		// happens here when the load is refused.
		if (!(command.GetCurrentValue() is int index) || !CanCloseProject())
		{
			return;
		}
		// GetProjectTemplatePaths filters exactly as GetProjectTemplates does, so the menu index
		// lines up with the path. For example, with templates [broken.pkg, route.pkg] where
		// broken.pkg can't be opened, route.pkg is item 0 in the menu and element 0 here. An index
		// past the end gives null.
		string templatePath = GetProjectTemplatePaths().ElementAtOrDefault(index);
		if (templatePath == null)
		{
			return;
		}
		// The stream factory reopens the template each time it is called, so the load reads a
		// fresh stream.
		if (await LoadProjectWithSource(templatePath, LoadOptions.IncludeHidden, null, () => host.CreateReadStream(templatePath)))
		{
			GetProjectContext().A((string)null);
		}
	}

	// The templates GetProjectTemplates can read, in its order.
	private IEnumerable<string> GetProjectTemplatePaths()
	{
		// Lazy iterator. Each template is opened only to test that the host can read it, and the
		// stream is disposed before the path is yielded.
		foreach (string templatePath in host.AvailableProjectTemplates)
		{
			if (global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(templatePath) != null)
			{
				using (Stream stream = host.CreateReadStream(templatePath))
				{
					if (stream != null)
					{
						yield return templatePath;
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads the name, description and image of every template whose extension has a container
	/// factory and whose stream opens. The container and stream are disposed after each read.
	/// </summary>
	private List<AddInDataSource.ProjectFileInfo> GetProjectTemplates()
	{
		List<AddInDataSource.ProjectFileInfo> templates = new List<AddInDataSource.ProjectFileInfo>();
		foreach (string templatePath in host.AvailableProjectTemplates)
		{
			IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(templatePath);
			if (factory != null)
			{
				using (Stream stream = host.CreateReadStream(templatePath))
				{
					if (stream != null)
					{
						using (IContainerStore container = factory.OpenContainerForRead(stream))
						{
							templates.Add(AddInDataSource.ReadProjectFileInfo(container, templatePath));
						}
					}
				}
			}
		}
		return templates;
	}

	private object GetTemplateMenuItems(CommandItem command)
	{
		// A null host or null template list counts as zero, and null means no template menu.
		if ((host?.AvailableProjectTemplates?.Count() ?? 0) == 0)
		{
			return null;
		}
		List<AddInDataSource.ProjectFileInfo> templates = GetProjectTemplates();
		List<IMenuItem> items = new List<IMenuItem>();
		int index = 0;
		foreach (AddInDataSource.ProjectFileInfo template in templates)
		{
			// The command value is the template's position among the readable templates, which
			// NewProjectFromTemplateAsync reads back.
			items.Add(new App.Commands.CommandMenuItem(template.GetName(), Dorvetec.Subdermal.DorvetecCommand.NewProjectFromTemplate, (object)index, template.GetDescription(), template.GetImage()));
			index++;
		}
		return items;
	}

	/// <summary>
	/// Same pattern as UpdateCanSaveState, but gated on GetEngine().ab().
	/// </summary>
	private void UpdateSaveState2(CommandItem command)
	{
		command.SetEnabled(true);
		if (!GetEngine().ab())
		{
			command.SetEnabled(false);
		}
		CommandItem item = command;
		bool enabled;
		command.SetAvailable(enabled = command.IsEnabled());
		item.SetVisible(enabled);
	}

	// The open command: the file the user picks in the open dialog (OpenProjectAsync).
	private Task OpenProjectCommandAsync(CommandItem command) => OpenProjectAsync();

	// SaveFileAsync, OpenFileAsync, LoadProjectAsync, LoadProjectFromSource, LoadProjectWithSource and
	// ReadProjectStreamAsync stand as async methods in ProjectController.AsyncLoading.cs.
	public bool TryOpenProject(string path)
	{
		// Returns true only when the load has already completed and succeeded by the time the call
		// returns. A load still pending counts as false.
		Task<bool> task = LoadProjectFromSource(path, LoadOptions.Force);
		return task.IsCompleted && task.Result;
	}

	/// <summary>
	/// Same synchronous rule as TryOpenProject, with the stream taken from the given factory.
	/// </summary>
	public bool LoadProject(string path, Func<Stream> streamFactory)
	{
		Task<bool> task = LoadProjectWithSource(path, LoadOptions.Force, null, streamFactory);
		return task.IsCompleted && task.Result;
	}

	/// <summary>
	/// A file whose content starts with '#' lists nothing. Otherwise entries are separated by ';'
	/// and filtered through DelegateCache.Instance.IsNotBlank. For example, "maps.dat;;cfg.xml"
	/// splits into ["maps.dat", "", "cfg.xml"] before the filter. Disposing the reader also closes
	/// the stream.
	/// </summary>
	private string[] ReadDependencyList(Stream stream)
	{
		string[] result;
		using (StreamReader reader = new StreamReader(stream))
		{
			string content = reader.ReadToEnd();
			if (content.StartsWith("#"))
			{
				result = Array.Empty<string>();
			}
			else
			{
				result = content.Split(new[] { ';' }, StringSplitOptions.None).Where(DelegateCache.Eyi ?? (DelegateCache.Eyi = new Func<string, bool>(DelegateCache.Instance.IsNotBlank))).ToArray<string>();
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null unless the file's directory lies under the application's directory and both the
	/// writable directory and the copy succeed. Exceptions are logged and also yield null.
	/// </summary>
	private string CopyToWritableLocation(string path)
	{
		try
		{
			string directory = Path.GetFullPath(Path.GetDirectoryName(path));
			string applicationDirectory = Path.GetFullPath(Path.GetDirectoryName(GetHostWindow().ApplicationExePath));
			if (directory.StartsWith(applicationDirectory))
			{
				// Example: application in C:\App, project in C:\App\Samples\p.pkg. The directory
				// C:\App\Samples leaves "\Samples", the leading backslash is dropped, and the copy
				// goes to CreateWritableDirectory("Samples")\p.pkg.
				string relativeDirectory = directory.Substring(applicationDirectory.Length);
				if (relativeDirectory.StartsWith("\\"))
				{
					relativeDirectory = relativeDirectory.Substring(1);
				}
				string writableDirectory = GetHostWindow().CreateWritableDirectory(relativeDirectory);
				if (writableDirectory == null)
				{
					return null;
				}
				string writablePath = Path.Combine(writableDirectory, Path.GetFileName(path));
				if (!GetHostWindow().CopyFile(path, writablePath))
				{
					return null;
				}
				return writablePath;
			}
		}
		catch (Exception ex)
		{
			WriteLog("There was a problem copying " + path + " to a writable location");
			LogException(ex);
		}
		return null;
	}

	/// <summary>
	/// A companion file named path + ".writedeps" is the only trigger. Without it, or when the
	/// project copy fails, the original path is returned. When the copy succeeds the writable path
	/// is returned even if some dependencies fail to copy.
	/// </summary>
	private string ResolveWritableDependencies(string path)
	{
		using (Stream stream = host.CreateReadStream(path + ".writedeps"))
		{
			if (stream != null)
			{
				string writablePath = CopyToWritableLocation(path);
				if (writablePath == null)
				{
					host.NotifyError("Failed to copy " + path + " to a writable location. The models may not run correctly.", false);
				}
				else
				{
					string sourceDirectory = Path.GetDirectoryName(path);
					string targetDirectory = Path.GetDirectoryName(writablePath);
					// Dependency entries are relative to the project's directory and are copied to
					// the same relative place beside the writable copy.
					string[] dependencies = this.ReadDependencyList(stream);
					foreach (string dependency in dependencies)
					{
						string sourcePath = Path.Combine(sourceDirectory, dependency);
						string targetPath = Path.Combine(targetDirectory, dependency);
						// An entry that resolves outside either directory is reported and skipped,
						// for example "..\other\x.dat". The remaining entries are still copied.
						if (!IsWithinDirectory(sourceDirectory, sourcePath) || !IsWithinDirectory(targetDirectory, targetPath))
						{
							host.NotifyError("Could not copy " + sourcePath + " to " + targetPath, false);
							continue;
						}
						if (!host.CopyFile(sourcePath, targetPath))
						{
							host.NotifyError("Could not copy " + sourcePath + " to " + targetPath, false);
						}
					}
					host.NotifyInformation(string.Format("'{0}' indicated it needs to write to disk, so it has been copied to '{1}' and will be opened from there. Any outputs from models in this project should be at that same location.", path, writablePath), false);
					return writablePath;
				}
			}
		}
		return path;
	}

	/// <summary>
	/// Compares full paths, ignoring case. A separator is appended to the base first, so C:\a
	/// doesn't count as containing C:\ab\x. An empty directory means the current directory, and any
	/// path error gives false.
	/// </summary>
	private static bool IsWithinDirectory(string directory, string candidatePath)
	{
		try
		{
			string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				baseDirectory += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(candidatePath);
			return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Returns true only when the file was written and, for package files, verified and copied into
	/// place. With saveCopy the project's recorded path, FileSaved, ProjectSaved and the view
	/// factory are left untouched. The notify flag silences most of the error messages.
	/// </summary>
	internal bool SaveProject(string path, bool promptForPath, bool saveCopy, string progressText = null, bool includeViewState = true, bool notify = true, bool showProgress = true)
	{
		SaveProjectState closure = new SaveProjectState();
		closure.IncludeViewState = includeViewState;
		closure.Controller = this;
		// When Bp() is false the save is refused with the NeedLicensedDorvetecToSaveError message.
		if (!GetProjectContext().A().Bp())
		{
			if (host != null && notify)
			{
				host.NotifyError(LocalizedStrings.NeedLicensedDorvetecToSaveError(), false);
			}
			return false;
		}
		// The dialog is shown when there is no path, when asked for, or when the target can't be
		// written.
		if (string.IsNullOrEmpty(path) || promptForPath || !host.FileExistsAndCanBeWrittenTo(path))
		{
			string defaultName = path;
			if (string.IsNullOrEmpty(defaultName))
			{
				// Default file name, in order: GetProjectContext().A().Name; once runs exist, the
				// first run whose facility model is exactly FixedDefinition (subclasses don't
				// match); failing that, run 0.
				defaultName = GetProjectContext().A().Name + LocalizedStrings.FileNameExt();
				if (GetProjectContext().A() != null && GetProjectContext().A().Bh() > 0)
				{
					ExperimentRunner namingRun = null;
					for (int i = 0; i < GetProjectContext().A().Bh(); i++)
					{
						if (GetProjectContext().A().c(i).GetFacilityModel().GetType() == typeof(FixedDefinition))
						{
							namingRun = GetProjectContext().A().c(i);
							break;
						}
					}
					if (namingRun == null)
					{
						namingRun = GetProjectContext().A().c(0);
					}
					defaultName = namingRun.Name + LocalizedStrings.FileNameExt();
				}
			}
			path = host.GetSaveFileName(FileDialogMode.Option0, defaultName, FileFilterKind.Option0);
		}
		// An empty result from the dialog ends here and returns false.
		if (!string.IsNullOrEmpty(path))
		{
			bool shareable = false;
			// The shareable question is asked only for a normal save while GetEngine().f() is
			// Cancelled. It is answered yes without asking when BK() is also Cancelled. Option2
			// aborts the save, Option0 marks it shareable, and any other answer saves it unshared.
			if (GetEngine().f() == ProcessState.Cancelled && !saveCopy)
			{
				if (GetProjectContext().A() != null && GetProjectContext().A().BK() == ProcessState.Cancelled)
				{
					shareable = true;
				}
				else
				{
					switch (host.AskYesNoCancelQuestion(LocalizedStrings.AskSaveForEveryoneToOpen(), null))
					{
						case YesNoCancelAnswer.Option2:
							return false;
						case YesNoCancelAnswer.Option0:
							shareable = true;
							break;
					}
				}
			}
			// Overwriting the project's current file makes a backup first; saving to another file
			// or a copy does not.
			if (path == GetProjectContext().a() && !saveCopy)
			{
				host.CreateBackupCopyOf(GetProjectContext().a());
			}
			string tempPath = null;
			// Package files are written to a temporary name with the target's extension appended,
			// so the factory chosen from the extension matches the target. Other files are written
			// straight to path.
			if (global::Packaging2.PackageFormatProvider.IsPackageFile(path))
			{
				tempPath = host.GetTemporaryFileName(FileDialogMode.Option9);
			}
			bool useTempFile = !string.IsNullOrWhiteSpace(tempPath);
			if (useTempFile)
			{
				tempPath += Path.GetExtension(path);
			}
			else
			{
				tempPath = path;
			}
			IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(tempPath);
			if (factory == null)
			{
				if (host != null && notify)
				{
					host.NotifyError(string.Format("Cannot determine file type from extension for file name '{0}'", path), false);
				}
			}
			else
			{
				bool saved = false;
				try
				{
					Stream stream = host.CreateWriteStream(tempPath);
					if (stream == null)
					{
						if (host != null && notify)
						{
							host.NotifyError(string.Format(LocalizedStrings.FailedToOpenProject(), path), false);
						}
						return false;
					}
					using (IProgressReporter progress = showProgress ? host.CreateProgressNotification() : null)
					{
						if (progress != null)
						{
							progress.OnProgress(progressText ?? string.Format(LocalizedStrings.FileSaveProgress(), Path.GetFileName(path)), 0.0);
						}
						if (!saveCopy)
						{
							// For a normal save the project's path is set to the new path before
							// the write starts.
							GetProjectContext().A(path);
						}
						// The shareable flag is passed as 1 or 0. The closure provides the write
						// context for each mode and the batch-update scope, and WriteModelViewInfo
						// and WriteExperimentViewInfo add the view state.
						AddInDataSource.ProjectSaveResult saveResult = GetProjectContext().A().A(stream, factory, new AddInDataSource.ModelWriteHandler(WriteModelViewInfo), new AddInDataSource.XmlWriteContext(WriteExperimentViewInfo), (AddInDataSource.iea)(shareable ? 1 : 0), new Func<XmlWriteContext.XmlWriteModes, XmlWriteContext>(closure.A), notify, false, new Func<IDisposable>(closure.A), XmlWriteContext.XmlWriteModes.DQn);
						// FPO holds save warnings, shown one per line.
						if (saveResult.FPO != null && host != null && notify)
						{
							host.NotifyInformation(string.Format(LocalizedStrings.SaveWithWarningsMessage, string.Join("\n", saveResult.FPO)), false);
						}
						// Closed here so the temporary file is complete before it is reopened for
						// verification. FileSaved is raised after this close but before that
						// check.
						stream.Close();
						if (!saveCopy)
						{
							RaiseFileSaved(path);
						}
						if (useTempFile)
						{
							// The temporary file is read back and checked by the same factory. A
							// missing or invalid container returns false and the target file is
							// left as it was.
							using (Stream verifyStream = host.CreateReadStream(tempPath))
							{
								if (verifyStream == null)
								{
									if (host != null && notify)
									{
										host.NotifyError(string.Format(LocalizedStrings.FileSaveFailed_CantOpenTempFile(), tempPath), false);
									}
									return false;
								}
								string verifyError;
								if (!factory.VerifyContainer(verifyStream, out verifyError))
								{
									if (host != null && notify)
									{
										host.NotifyError(string.Format(LocalizedStrings.FileSaveFailed_CantVerifyTempFile(), tempPath, verifyError ?? "[None]"), false);
									}
									return false;
								}
							}
						}
						saved = true;
					}
				}
				catch (UnauthorizedAccessException ex)
				{
					if (host != null && notify)
					{
						host.NotifyError(string.Format("Unauthorized Access Exception while saving to location: '{0}'. Exception message: '{1}'", path, ex.Message), false);
					}
					WriteLog("Failed to save to '" + path + "' because of an UnauthorizedAccessException...");
					LogException(ex);
					saved = false;
				}
				catch (IOException ex)
				{
					if (host != null && notify)
					{
						host.NotifyError(string.Format("I/O Exception while saving to location: '{0}'. Exception message: '{1}'", path, ex.Message), false);
					}
					WriteLog("Failed to save to '" + path + "' because of an IOException...");
					LogException(ex);
					saved = false;
				}
				catch (App.Diagnostics.WarningException ex)
				{
					if (host != null && notify)
					{
						host.NotifyError(string.Format("Exception while saving. Message: {0}", ex.Message), false);
					}
					WriteLog("Failed to save to '" + path + "' because of a licensing exception");
					saved = false;
				}
				catch (GalteZa.DorvetecException ex)
				{
					if (host != null && notify)
					{
						host.NotifyError(string.Format("Exception while saving. Message: {0}", ex.Message), false);
					}
					WriteLog("Failed to save to '" + path + "' because of a DorvetecException...");
					LogException(ex);
					saved = false;
				}
				catch (Exception ex)
				{
					// Every handler marks the save failed and notifies. Only this one removes the
					// temporary file and rethrows, so unexpected errors still reach the caller.
					saved = false;
					if (host != null && notify)
					{
						host.NotifyError(string.Format("There was an exception while attempting to save '{0}'. The file (if it exists), still holds its old contents.", path), false);
					}
					WriteLog("Failed to save to '" + path + "' because of a general exception...");
					LogException(ex);
					if (useTempFile)
					{
						host.RemoveTemporaryFile(tempPath);
					}
					throw;
				}
				if (useTempFile)
				{
					// When the copy over the target fails, the result reports failure and the
					// error notification signals it.
					if (saved && !host.CopyFile(tempPath, path))
					{
						saved = false;
						if (notify)
						{
							host.NotifyError(string.Format("There was a problem saving '{0}'.\nCould not copy '{1}' to '{0}'.\nThe file (if it exists), still holds its old contents.", path, tempPath), false);
						}
					}
					// The temporary file is removed whether or not the copy ran or succeeded.
					host.RemoveTemporaryFile(tempPath);
				}
				// The view factory's c() and the ProjectSaved event follow only a completed normal
				// save.
				if (saved && !saveCopy)
				{
					GetViewFactory().c();
					if (ProjectSaved != null)
					{
						ProjectSaved(GetProjectContext().A());
					}
				}
				return saved;
			}
		}
		return false;
	}

	/// <summary>
	/// Acts on ActiveRun's LoadAction: Reset, Step, Run or FastForward runs that command only when
	/// the run's matching readiness check passes. Otherwise, or for any other action, nothing
	/// happens.
	/// </summary>
	public void ExecuteModelLoadAction()
	{
		ExperimentRunner run = ActiveRun;
		if (run == null)
		{
			return;
		}
		switch (run.GetSettings().LoadAction)
		{
			case Dorvetec.ModelLoadAction.Reset:
				if (run.IsReadyToRun())
				{
					this.ExecuteReset((CommandItem)null);
					return;
				}
				break;
			case Dorvetec.ModelLoadAction.Step:
				if (run.CanStartPlanningRun())
				{
					this.ExecuteCoarseStep((CommandItem)null);
					return;
				}
				break;
			case Dorvetec.ModelLoadAction.Run:
				if (run.CanResumeRun())
				{
					this.ExecuteRun((CommandItem)null);
					return;
				}
				break;
			case Dorvetec.ModelLoadAction.FastForward:
				if (run.CanRunNonInteractive())
				{
					this.ExecuteFastForward((CommandItem)null);
					return;
				}
				break;
		}
	}

	/// <summary>
	/// Only a run with an entry in elementStates gets a ModelViewInfo element. The part name and
	/// the closure's callback go to XmlHelper.A, and the callback leads to WriteViewInfo. For
	/// example, run "Depot" uses "ViewInfos\Depot_ModelViewInfo.xml".
	/// </summary>
	public void WriteModelViewInfo(ExperimentRunner run, XmlWriter writer, XmlWriteContext context)
	{
		ModelViewInfoWriter closure = new ModelViewInfoWriter();
		closure.Controller = this;
		closure.Run = run;
		if (this.elementStates != null)
		{
			closure.ViewManager = null;
			if (this.elementStates.TryGetValue(closure.Run, out closure.ViewManager))
			{
				writer.WriteStartElement("ModelViewInfo");
				XmlHelper.A(writer, context, "ViewInfos\\" + closure.Run.Name + "_ModelViewInfo.xml", new Action<XmlWriter, XmlWriteContext>(closure.A));
				writer.WriteEndElement();
			}
		}
	}

	/// <summary>
	/// The closure's fields are set before any callback can use them.
	/// </summary>
	private void WriteViewInfo(ExperimentRunner run, ModelViewManager viewManager, XmlWriter writer, XmlWriteContext context)
	{
		ModelViewStateWriter closure = new ModelViewStateWriter();
		closure.ViewManager = viewManager;
		closure.Writer = writer;
		closure.Context = context;
		closure.Writer.WriteStartElement("ViewInfo");
		// ActiveModel and ActiveView are written only for ActiveRun, and ActiveView only when the
		// view under activeViewKey isn't None.
		if (ActiveRun == run)
		{
			XmlHelper.a(closure.Writer, "ActiveModel", "True");
			Dorvetec.DorvetecEnums.ModelViewType activeView = closure.ViewManager.b(this.activeViewKey);
			if (activeView != Dorvetec.DorvetecEnums.ModelViewType.None)
			{
				XmlHelper.a(closure.Writer, "ActiveView", activeView.ToString());
			}
		}
		// Cached routes are skipped for temporary contexts and when GetGeographicTools().B() is
		// not above zero. Their part sits in a folder named after the model, for example
		// "ViewInfos\Depot\CachedRoutes.dat".
		if (!closure.Context.IsTemporary() && closure.ViewManager.GetGeographicTools().B() > 0)
		{
			closure.Writer.WriteStartElement("CachedRoutes");
			XmlHelper.A(closure.Writer, closure.Context, "ViewInfos\\" + closure.ViewManager.GetModel().Name + "\\CachedRoutes.dat", new Action<Stream>(closure.A));
			closure.Writer.WriteEndElement();
		}
		((EnumSelectorBase<Dorvetec.DorvetecEnums.ModelViewType>)closure.ViewManager).A(new Action<ISelectionProvider>(closure.A));
		closure.Writer.WriteEndElement();
	}

	/// <summary>
	/// Only experiments with an entry in runResults are written. Model "Depot" with experiment
	/// "Sweep" gives the part "ViewInfos\Depot_Sweep_ExperimentViewInfo.xml".
	/// </summary>
	public void WriteExperimentViewInfo(Experiment2 experiment, XmlWriter writer, XmlWriteContext context)
	{
		ExperimentViewInfoWriter closure = new ExperimentViewInfoWriter();
		closure.Controller = this;
		closure.Experiment = experiment;
		if (this.runResults != null)
		{
			closure.ViewSet = null;
			if (this.runResults.TryGetValue(closure.Experiment, out closure.ViewSet))
			{
				writer.WriteStartElement("ExperimentViewInfo");
				XmlHelper.A(writer, context, $"ViewInfos\\{closure.Experiment.Model.Name}_{closure.Experiment.Name}_ExperimentViewInfo.xml", new Action<XmlWriter, XmlWriteContext>(closure.A));
				writer.WriteEndElement();
			}
		}
	}

	private void WriteExperimentViewState(Experiment2 experiment, ExperimentViewSet viewSet, XmlWriter writer, XmlWriteContext context)
	{
		ExperimentViewStateWriter closure = new ExperimentViewStateWriter();
		closure.Writer = writer;
		closure.Context = context;
		closure.Writer.WriteStartElement("ViewInfo");
		// ActiveExperiment and its ActiveView are written only for the experiment
		// GetActiveExperiment returns, and ActiveView only when it isn't None.
		if (GetActiveExperiment() == experiment)
		{
			XmlHelper.a(closure.Writer, "ActiveExperiment", "True");
			Dorvetec.DorvetecEnums.ExperimentViewType experimentViewType = viewSet.b(this.activeViewKey);
			if (experimentViewType != Dorvetec.DorvetecEnums.ExperimentViewType.None)
			{
				XmlHelper.a(closure.Writer, "ActiveView", experimentViewType.ToString());
			}
		}
		viewSet.A(new Action<ISelectionProvider>(closure.A));
		closure.Writer.WriteEndElement();
	}

	private void RaiseFileSaved(string path)
	{
		if (FileSaved != null)
		{
			FileSaved(path);
		}
	}

	private void SaveCurrentProject(CommandItem command)
	{
		// Saves to the current path without a dialog. SaveProject still asks when that path is
		// empty or can't be written.
		SaveProject(GetProjectContext().a(), false, false, null);
	}

	private void UpdateCloseState(CommandItem command)
	{
		command.SetEnabled(true);
		// Disabled with no project, when Bp() is false, or when the content is newer or stained,
		// whatever the major version.
		if (GetProjectContext().A() == null || !GetProjectContext().A().Bp() || GetProjectContext().A().HasNewerContent() || GetProjectContext().A().HasStainedContent())
		{
			command.SetEnabled(false);
		}
	}

	private void UpdateSaveAsEnabled(CommandItem command)
	{
		command.SetEnabled(true);
		// UpdateProjectLoadedState runs first, so the checks below see a non-null
		// GetProjectContext().A().
		UpdateProjectLoadedState(command);
		if (!command.IsEnabled())
		{
			return;
		}
		// Newer or stained content blocks saving only across major versions, the same rule
		// CanCloseProject applies before saving on close.
		if (!GetProjectContext().A().Bp() || ((GetProjectContext().A().HasNewerContent() || GetProjectContext().A().HasStainedContent()) && !GetProjectContext().A().IsSameMajorVersion()))
		{
			command.SetEnabled(false);
		}
	}

	private void SaveProjectInPlace(CommandItem command)
	{
		if (GetProjectContext().A() != null)
		{
			// promptForPath is true, so the file dialog always appears even when the current path
			// is writable.
			SaveProject(GetProjectContext().a(), true, false, null);
		}
	}

	private void CreateNewProject(CommandItem command)
	{
		// CloseProject(true) also resets the views. SwitchProject(null, null) then leaves no
		// project current.
		if (!CloseProject(true))
		{
			return;
		}
		SwitchProject(null, null);
	}

	private void ReloadModels(CommandItem command)
	{
		if (GetProjectContext().A() != null)
		{
			A((IGridObject)GetProjectContext().A(), (PropertyGridContext)null, null);
		}
	}

	private void UpdateProjectLoadedState(CommandItem command)
	{
		command.SetEnabled(true);
		if (GetProjectContext().A() == null)
		{
			command.SetEnabled(false);
		}
	}

	public void SwitchProject(FreeSpaceSteeringModel project, string path)
	{
		// BeforeProjectSwitch sees the incoming project while the old one is still current.
		if (BeforeProjectSwitch != null)
		{
			BeforeProjectSwitch(project);
		}
		// The old project is disposed only when a different object replaces it, so switching to
		// the same instance keeps it alive.
		if (GetProjectContext().A() != null && GetProjectContext().A() != project)
		{
			GetProjectContext().A().Dispose();
		}
		GetProjectContext().A(project);
		GetProjectContext().A(path);
		// The old active-view key would point into the old project's views, so it is cleared.
		this.activeViewKey = null;
		if (GetProjectContext().A() != null)
		{
			// Each run is wired before the project view is attached and the primary host is set to
			// the Overall view.
			for (int i = 0; i < GetProjectContext().A().Bh(); ++i)
			{
				this.WireElement(GetProjectContext().A().c(i));
			}

			AttachView(GetProjectContext().A());
			GetPrimaryViewHost().A(Dorvetec.DorvetecEnums.ProjectViewType.Overall, this.host, string.Empty);
		}
		GetProjectContext().b();
		if (host != null && host.StaticViewContainer != null)
		{
			// With no primary view host the search view is set to null.
			host.StaticViewContainer.SetCurrentSearchView(GetPrimaryViewHost() != null ? GetPrimaryViewHost().cLb : null);
		}
		if (ProjectSwitched != null)
		{
			ProjectSwitched(project);
		}
		A((IGridObject)null, (PropertyGridContext)null, null);
		// ProjectSwitched fires and the selection is cleared before the collection, so the old
		// project's objects can be reclaimed.
		ForceGarbageCollection();
		WriteLog("=== Switch to project " + GetProjectNameOrDefault());
	}

	private void UpdateUndoState(CommandItem command)
	{
		// The long description carries the undo text, and the command is enabled only while
		// CanUndo holds.
		command.SetEnabled(this.GetProjectContext().HUX.CanUndo());
		command.SetLongDescription(this.GetProjectContext().HUX.UndoText());
	}

	private void Undo3(CommandItem command)
	{
		using (this.BeginRefreshBatch())
		{
			// CanUndo is checked again at run time, so a stale enabled state undoes nothing. The
			// refresh batch holds UI updates until the undo is done.
			if (GetProjectContext().HUX.CanUndo())
			{
				this.GetProjectContext().HUX.Undo2();
			}
		}
	}

	private void UpdateRedoState(CommandItem command)
	{
		command.SetEnabled(this.GetProjectContext().HUX.CanRedo());
		command.SetLongDescription(this.GetProjectContext().HUX.RedoText());
	}

	private void Redo(CommandItem command)
	{
		// Same pattern as Undo3: the check is repeated and the redo runs inside one refresh batch.
		using (this.BeginRefreshBatch())
		{
			if (GetProjectContext().HUX.CanRedo())
			{
				this.GetProjectContext().HUX.Redo();
			}
		}
	}

	private void ExitApplication(CommandItem command)
	{
		// A refused close leaves the application running with the project open.
		if (!CloseProject(false))
		{
			return;
		}
		// isClosing is set before the recovery files are deleted and the host is asked to close.
		isClosing = true;
		this.GetViewFactory().DeleteRecoveryFiles();
		if (host != null)
		{
			host.CloseApplication();
		}
	}
	/// <summary>
	/// The state of one SaveProject call that the project's writer calls back: it makes the write
	/// context for the save's mode (the document's model writer, which also writes the materials,
	/// symbols and path decorators the models use) and holds the controller's update lock while
	/// the project is written, so the views refresh once when the save is done.
	/// </summary>
	private sealed class SaveProjectState
	{
		/// <summary>Whether the save writes the view state, as the caller asked.</summary>
		public bool IncludeViewState;
		/// <summary>
		/// Must be set before the writer calls back, since the batch scope comes from it.
		/// </summary>
		public ProjectController Controller;

		internal XmlWriteContext A(XmlWriteContext.XmlWriteModes mode)
		{
			return new global::Displays.ModelWriter(mode);
		}

		internal IDisposable A()
		{
			// The returned scope belongs to whoever called back; disposing it ends the batch
			// update.
			return Controller.BeginBatchUpdate();
		}
	}

	/// <summary>Writes one model's view state into its ViewInfos part (WriteModelViewInfo).</summary>
	private sealed class ModelViewInfoWriter
	{
		public ProjectController Controller;
		public ExperimentRunner Run;
		public ModelViewManager ViewManager;

		internal void A(XmlWriter writer, XmlWriteContext context)
		{
			Controller.WriteViewInfo(Run, ViewManager, writer, context);
		}
	}

	/// <summary>
	/// Writes the cached routes and each persistable view of a model (WriteViewInfo); the view
	/// state restorer reads them back in the same way.
	/// </summary>
	private sealed class ModelViewStateWriter
	{
		public ModelViewManager ViewManager;
		public XmlWriter Writer;
		public XmlWriteContext Context;

		internal void A(Stream stream)
		{
			// Receives the stream for the CachedRoutes part and passes it to SaveCache.
			ViewManager.GetGeographicTools().SaveCache(stream);
		}

		internal void A(ISelectionProvider view)
		{
			// Views that don't implement IViewPersistable are skipped without any output.
			IViewPersistable persistable = view as IViewPersistable;
			if (persistable != null)
			{
				persistable.WriteToXml(Writer, Context);
			}
		}
	}

	/// <summary>Writes one experiment's view state into its ViewInfos part (WriteExperimentViewInfo).</summary>
	private sealed class ExperimentViewInfoWriter
	{
		public ProjectController Controller;
		public Experiment2 Experiment;
		public ExperimentViewSet ViewSet;

		internal void A(XmlWriter writer, XmlWriteContext context)
		{
			Controller.WriteExperimentViewState(Experiment, ViewSet, writer, context);
		}
	}

	/// <summary>Writes each persistable view of an experiment (WriteExperimentViewState).</summary>
	private sealed class ExperimentViewStateWriter
	{
		public XmlWriter Writer;
		public XmlWriteContext Context;

		internal void A(ISelectionProvider view)
		{
			// Same rule as the model views: only IViewPersistable views write XML.
			IViewPersistable persistable = view as IViewPersistable;
			if (persistable != null)
			{
				persistable.WriteToXml(Writer, Context);
			}
		}
	}
}
