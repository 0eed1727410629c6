/*
 * Opens project files: the public entry points either get a path from a host dialog or receive
 * one, and all of them funnel into LoadProjectWithSource. That method checks the path, opens a
 * read stream, picks a container factory from the file name and hands off to
 * ReadProjectStreamAsync. ReadProjectStreamAsync reads the container, inline or on a thread-pool
 * task, asks about older files and shows warnings, and only then resets the current project and
 * switches to the new one. LoadProjectWithSource turns load failures into host notifications and
 * may call itself again with a backup path. ProcessTextAsync separately waits for library load
 * tasks under a progress notification.
 */
#region Using directives

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AddInContexts;
using AgentStatistics;
using App.Diagnostics;
using App.Drawing;
using App.ListViews;
using Containers;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using AddInDataSource = AddInRegistry.AddInDataSource;
using Editing;
using Engine;
using App.Support2;

#endregion

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// Goes through SaveFileAsync, which despite its name only loads. The Recursive option also
        /// makes LoadProjectWithSource show the documentation for the file after a successful read.
        /// </summary>
        public async Task OpenProjectAsync()
        {
            await SaveFileAsync(FileFilterKind.Option4, LoadOptions.Recursive);
        }

        /// <summary>
        /// True maps to the LoadOptions value with numeric value 1 and false to numeric value 0.
        /// The result comes straight from LoadProjectWithSource, called with no original path and
        /// no stream factory.
        /// </summary>
        public async Task<bool> LoadProjectAsync(string filePath, bool flag)
        {
            return await LoadProjectFromSource(filePath, (LoadOptions)(flag ? 1 : 0));
        }

        public async Task<bool> LoadProjectFromSource(string filePath, LoadOptions options)
        {
            return await LoadProjectWithSource(filePath, options, null, null);
        }

        /// <summary>
        /// Asks the host for a file with the given filter once CanCloseProject agrees. Without a
        /// host the path is null, and LoadProjectWithSource then returns false at once.
        /// </summary>
        private async Task SaveFileAsync(FileFilterKind fileFilter, LoadOptions options)
        {
            if (!CanCloseProject())
            {
                return;
            }

            string dialogTitle;
            if (host != null)
            {
                dialogTitle = host.GetOpenFileName(FileDialogMode.Option0, fileFilter);
            }
            else
            {
                dialogTitle = default;
            }

            await LoadProjectFromSource(dialogTitle, options);
        }

        /// <summary>
        /// Returns false only for a blank or nonexistent folder, which is reported to the host. It
        /// returns true when the current project cannot be closed, and true after the dialog
        /// whatever the load outcome.
        /// </summary>
        public async Task<bool> OpenFileAsync(string initialDirectory)
        {
            bool result;
            if (!CanCloseProject())
            {
                result = true;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(initialDirectory) || !Directory.Exists(initialDirectory))
                {
                    host.NotifyError(string.Format(LocalizedStrings.FolderPathNotFound(), initialDirectory), false);
                    result = false;
                }
                else
                {
                    string dialogTitle;
                    if (host != null)
                    {
                        dialogTitle = host.GetOpenFileName(FileDialogMode.Option0, initialDirectory);
                    }
                    else
                    {
                        dialogTitle = default;
                    }
                    // A null choice skips loading, and the load result is never passed back to the
                    // caller.
                    if (dialogTitle != null)
                    {
                        await LoadProjectFromSource(dialogTitle, LoadOptions.Recursive);
                    }

                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// originalPath, when given, is the file name the user meant to open; filePath, such as a
        /// backup copy, is what actually gets read. streamFactory replaces the host's read stream.
        /// Returns true on success or when filePath is already the open project, and false
        /// otherwise.
        /// </summary>
        public async Task<bool> LoadProjectWithSource(string filePath, LoadOptions options, string originalPath, Func<Stream> streamFactory)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            var loaded = false;
            string backupPath = null;
            var openBackup = false;
            // Reopening the file that is already open does nothing and counts as success. This
            // check uses the path as passed in.
            if (filePath == GetProjectContext().GetFilePath())
            {
                return true;
            }

            // Every later step uses whatever path ResolveWritableDependencies returns.
            filePath = ResolveWritableDependencies(filePath);
            var text = filePath;
            if (originalPath != null)
            {
                text = originalPath;
            }

            // The comparison ignores case, so ".SPF" is rejected too. Example: a backup retry with
            // originalPath "model.xyz" checks ".xyz" here, whatever extension the backup file has.
            var extension = Path.GetExtension(text);
            if (NameComparer.EqualsIgnoreCase(extension, ".spf"))
            {
                host.NotifyInformation(string.Format(LocalizedStrings.OldFileNotSupportedMessage(), text, extension), false);
                return false;
            }

            Stream stream = null;
            if (streamFactory != null)
            {
                stream = streamFactory();
            }
            else
            {
                stream = host.CreateReadStream(filePath);
            }

            // The using block disposes the stream on every exit, including the early returns
            // inside the try below.
            using (stream)
            {
                if (stream == null)
                {
                    if (host != null)
                    {
                        host.NotifyError(string.Format(LocalizedStrings.FailedToOpenProject(), filePath), false);
                    }

                    return false;
                }

                // The notification may be null, hence the null-conditional calls; the finally
                // block disposes it on every exit.
                var progress = host.CreateProgressNotification();
                try
                {
                    progress?.OnProgress(string.Format(LocalizedStrings.FileOpenProgress(), Path.GetFileName(filePath)), 0d);
                    FreeSpaceSteeringModel project = null;
                    try
                    {
                        // The factory is chosen from text, so a backup retry still reads in the
                        // format of the original file name.
                        IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(text);
                        if (factory == null)
                        {
                            if (host != null)
                            {
                                host.NotifyError(string.Format(LocalizedStrings.FailedToLoadFile_UnknownExtension(), filePath), false);
                            }

                            return false;
                        }

                        // The flag is cleared before reading, so the catch-all below sees only an
                        // abort raised during this load.
                        GetServices().SetFlag(ModelContext.Flag.LoadAborted, false);

                        var dateTime = DateTime.Now;
                        // The Force option makes the read run inline on the calling thread instead
                        // of on a thread-pool task.
                        project = await ReadProjectStreamAsync(filePath, stream, factory, options.HasFlag(LoadOptions.Force));
                        if (options.HasFlag(LoadOptions.Validate))
                        {
                            project.Validate();
                        }

                        // This is set before the follow-up steps, so an exception thrown by those
                        // steps still leaves loaded true.
                        loaded = true;
                        if (!options.HasFlag(LoadOptions.IncludeHidden))
                        {
                            // IncludeHidden suppresses the saved-file notification for this path.
                            RaiseFileSaved(filePath);
                        }

                        if (options.HasFlag(LoadOptions.Recursive) || project.ShouldShowDocumentation())
                        {
                            host.ShowDocumentationFor(filePath);
                        }

                        WriteLog(string.Format("=== Open file {0}, Time to Load: {1}", filePath, DateTime.Now - dateTime));
                    }
                    catch (WarningException ex)
                    {
                        // Warning and document-load failures report their message, and loaded
                        // stays false. ReadProjectStreamAsync throws DocumentLoadException when
                        // the container load does not succeed.
                        if (host != null)
                        {
                            host.NotifyError(string.Format(LocalizedStrings.FailedToOpenProjectWithReason(), filePath, ex.Message), false);
                        }
                    }
                    catch (DocumentLoadException ex2)
                    {
                        if (host != null)
                        {
                            host.NotifyError(string.Format(LocalizedStrings.FailedToOpenProjectWithReason(), filePath, ex2.Message), false);
                        }
                    }
                    catch (OutOfMemoryException ex3)
                    {
                        // A 64-bit process shows the exception message. A 32-bit process gets a
                        // message specific to running out of memory on x86.
                        if (Environment.Is64BitProcess)
                        {
                            host?.NotifyError(string.Format(LocalizedStrings.FailedToOpenProjectWithReason(), filePath, ex3.Message), false);
                        }
                        else
                        {
                            host?.NotifyError(string.Format(LocalizedStrings.FailedToOpenProjectOutOfMemoryOnX86(), filePath), false);
                        }
                    }
                    catch (CancelLoadException)
                    {
                        // A cancelled load, such as declining to open an older file, ends with no
                        // notification at all.
                        loaded = false;
                    }
                    catch (Exception ex5)
                    {
                        WriteLog(string.Format("LOAD FILE EXCEPTION while loading {0}: {1}", filePath, FormatExceptionDetails(ex5)));
                        // An abort flag raised during the load gets a fixed message and no offer
                        // to open a backup.
                        if (GetServices().IsFlagSet(ModelContext.Flag.LoadAborted))
                        {
                            host.NotifyError(string.Format(LocalizedStrings.FailedToOpenProjectUnhandled(), filePath), false);
                        }
                        else
                        {
                            var text3 = string.Format(LocalizedStrings.FailedToOpenProjectUnexpected(), filePath);
                            // A backup is offered only when the host names one and the user
                            // answers yes. The retry itself runs later, after the stream has been
                            // closed.
                            var backupNameOf = host.GetBackupNameOf(filePath);
                            if (string.IsNullOrEmpty(backupNameOf))
                            {
                                host.NotifyError(text3, false);
                            }
                            else if (host.AskYesNoQuestion(text3 + LocalizedStrings.AskOpenBackupCopyOfProject()))
                            {
                                openBackup = true;
                                backupPath = backupNameOf;
                            }
                        }
                    }
                }
                finally
                {
                    progress?.Dispose();
                }

                stream?.Close();
            }

            // Reached on success and on failure without a backup retry. Memory is collected and
            // the auto-recovery countdown restarts before the result is returned.
            if (!openBackup || backupPath == null)
            {
                ForceGarbageCollection();
                GetViewFactory().OnProjectOpened();
                return loaded;
            }

            // Retries with the backup as filePath and the failed path as originalPath, keeping the
            // same options and reading through the host. Its result is returned directly, so
            // garbage collection and OnProjectOpened run only at the retry's own exit.
            return await LoadProjectWithSource(backupPath, options, filePath, null);
        }

        /// <summary>
        /// The container and view-state restorer are disposed when the using blocks end. That
        /// happens after RequestRestore, and also when a check below throws. runSynchronously
        /// chooses between running the load inline and running it through Task.Run.
        /// </summary>
        public async Task<FreeSpaceSteeringModel> ReadProjectStreamAsync(string filePath, Stream stream, IContainerFactory factory, bool runSynchronously)
        {
            var context = new LoadContext();
            using (context.Container = factory.OpenContainerForRead(stream))
            {
                using (context.Restorer = new ViewStateRestorer(this, context.Container))
                {
                    context.FirstModifierHeld = false;
                    // Comparing with true treats a missing host or input helper as the key not
                    // being held. Shift alone sets the first flag; Control sets the second only
                    // while the engine state is Cancelled.
                    if (host?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Shift) == true)
                    {
                        context.FirstModifierHeld = true;
                    }

                    context.SecondModifierHeld = false;
                    if (GetEngine().GetState() == ProcessState.Cancelled && host?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Control) == true)
                    {
                        context.SecondModifierHeld = true;
                    }

                    context.Project = new FreeSpaceSteeringModel(GetServices());
                    context.Project.FileName = filePath;
                    context.Restorer.SetCurrentModel(context.Project);
                    // Handlers receive the new model before its content is read.
                    BeforeProjectRead?.Invoke(context.Project);
                    var operation = new Func<AddInDataSource.LoadResult>(context.Load);

                    AddInDataSource.LoadResult result;
                    if (runSynchronously)
                    {
                        result = operation();
                    }
                    else
                    {
                        // The rest of this method runs only after the thread-pool load has
                        // finished.
                        result = await Task.Run(operation);
                    }

                    if (!result.Succeeded())
                    {
                        throw new DocumentLoadException(LocalizedStrings.FailedToLoadDocument());
                    }

                    string warnings = null;
                    if (result.Warnings != null)
                    {
                        // Duplicates are removed. Warnings are separated by a blank line, while
                        // dependency warnings below are separated by a single line break.
                        warnings = string.Join(Environment.NewLine + Environment.NewLine, result.Warnings.Distinct());
                    }

                    string dependencyWarnings = null;
                    if (result.DependencyWarnings != null)
                    {
                        dependencyWarnings = string.Join(Environment.NewLine, result.DependencyWarnings.Distinct());
                    }

                    var fileVersion = context.Project.GetFileVersion();
                    var version = GetType().Assembly.GetName().Version;
                    if (context.Project.WasSavedWithOlderVersion())
                    {
                        // Only an explicit No cancels. With no host the comparison is null ==
                        // false, which is false, so loading continues.
                        if (host?.AskYesNoQuestionAndPreferNo(
                                string.Format(LocalizedStrings.AskOpenOlderProjectIntoCurrentSoftware(), context.Project.FileName, fileVersion, version),
                                LocalizedStrings.AskOpenOlderProjectIndoCurrentSoftwareYesButtonText(),
                                LocalizedStrings.AskOpenOlderProjectIndoCurrentSoftwareNoButtonText()) == false)
                        {
                            throw new CancelLoadException();
                        }
                    }

                    // The branches are tried in order. Newer or stained content from a different
                    // major version gets the newer-version warning. Stained but not newer content
                    // within the same major version gets the generic warning header. Whatever
                    // reaches the last branch is newer content within the same major version. With
                    // a null host none of them applies.
                    if (!context.Project.SuppressLoadWarnings())
                    {
                        if ((context.Project.HasNewerContent() || context.Project.HasStainedContent()) && !context.Project.IsSameMajorVersion() && host != null)
                        {
                            host.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadingNewerVersionWarningHeader(),
                                string.Format(LocalizedStrings.LoadingNewerVersionWarning(), context.Project.GetFileVersion()), warnings);
                        }
                        else if (!context.Project.HasNewerContent() && context.Project.HasStainedContent() && host != null)
                        {
                            host.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadWithWarningsHeader(), LocalizedStrings.LoadingNewerFileWarning(), warnings);
                        }
                        else if ((context.Project.HasNewerContent() || context.Project.HasStainedContent()) && host != null)
                        {
                            host.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadWithStainedWarningHeader(), LocalizedStrings.LoadingStainedDetailsWarning(), warnings);
                        }
                    }

                    if (dependencyWarnings != null)
                    {
                        host?.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadWithWarningsHeader(), LocalizedStrings.LoadingExternalDependenciesWarning(), dependencyWarnings);
                    }

                    // One distinct warning becomes the message itself, with empty details. Two or
                    // more go into the details under a generic message. Example: warnings "A","A"
                    // count as one.
                    if (warnings != null)
                    {
                        if (result.Warnings.Distinct().Count() == 1)
                        {
                            host?.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadWithWarningsHeader(), warnings, string.Empty);
                        }
                        else
                        {
                            host?.NotifyInformationExtended(LocalizedStrings.OpenProjectInfoTitle(), LocalizedStrings.LoadWithWarningsHeader(), LocalizedStrings.LoadWithWarningsMessage(), warnings);
                        }
                    }

                    // Nothing before this point changes the open project, so a throw earlier
                    // leaves it in place. The old project is reset only after the reading, the
                    // questions and the warnings are done.
                    ResetProject(false);
                    if (host != null && !string.IsNullOrWhiteSpace(context.Project.GetLoadMessage()))
                    {
                        host.NotifyInformation(context.Project.GetLoadMessage(), false);
                    }

                    SwitchProject(context.Project, filePath);
                    // This request goes to the restorer that was bound to the new model before
                    // loading.
                    context.Restorer.RequestRestore();
                }
            }

            return context.Project;
        }

        /// <summary>
        /// label is used only in the progress text.
        /// </summary>
        public async Task ProcessTextAsync(AddInDataSource.ReferenceList libraries, string label)
        {
            // Only libraries whose model is loaded are awaited. Shared load tasks are awaited
            // once. An empty or missing list completes at once.
            var loadTask = Task.WhenAll((libraries.GetItems() ?? Enumerable.Empty<AddInDataSource.ReferenceItem>())
                .Where(DelegateCache.Instance.IsModelLoaded)
                .Select(DelegateCache.Instance.GetLoadTask)
                .Distinct()
                .ToArray());
            // When the work is already complete, including an empty set, the method returns
            // without creating a progress notification.
            if (loadTask.IsCompleted)
            {
                return;
            }

            using (var progress = host.CreateProgressNotification())
            {
                progress?.OnProgress(string.Format("Loading libraries {0}", label), 0d);
                // The notification is disposed once every distinct load task finishes, or when the
                // await rethrows a failure.
                await loadTask;
            }
        }
    }
}
