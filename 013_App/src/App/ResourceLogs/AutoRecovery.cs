using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AgentStatistics;
using App.ResourceLocations;
using App.Support2;
using Commands;

namespace App.ResourceLogs
{
    /// <summary>
    /// Encapsulates the saving and recovery life-cycle
    /// </summary>
    internal class AutoRecovery
    {
        /// <summary>
        /// Saves to auto recovery file if the user has made modifications to their model.
        /// Saves on a timer.
        /// </summary>
        public AutoRecovery(ProjectController projectController)
        {
            // recoverySaveLock is held only while a recovery save runs (see IsWriteLocked);
            // projectFileLock is held while the recovered copy is written, and SaveToRecovery
            // skips its save while it is held.
            recoverySaveLock = new UpdateLock(null);
            projectFileLock = new UpdateLock(null);
            this.projectController = projectController;  // We're not disposing it

            if (string.IsNullOrWhiteSpace(this.projectController.GetHostWindow()?.RecoveryFilesDirectory))
            {
                recoveryDirectory = null;
            }
            else
            {
                // Each session gets its own GUID subfolder, so several running instances can share
                // one recovery root without overwriting each other's files.
                recoveryDirectory = Path.Combine(this.projectController.GetHostWindow().RecoveryFilesDirectory, Guid.NewGuid().ToString("d"));
                try
                {
                    // If the folder can't be created, recoveryDirectory ends up null and
                    // SaveToRecovery returns early, so the session runs on without recovery saves.
                    Directory.CreateDirectory(recoveryDirectory);
                }
                catch (Exception ex)
                {
                    this.projectController.WriteLog("Failed to create recovery subdirectory...");
                    this.projectController.LogException(ex);  // We'll continue running if we can, although we're not going to get recovery
                    recoveryDirectory = null; // For safety in case CreateDirectory sets it to something partial
                }

                this.projectController.WriteLog("Created recovery subdirectory at '" + (recoveryDirectory ?? "[None]") + "'");
            }

            // Starts the first countdown; nothing starts if the interval setting is zero or
            // missing.
            this.RestartAutoSaveTimer();
        }
   
        /// <summary>
        /// Recovers files from recovery directory.  Anything there was not deleted during shutdown.
        /// </summary>
        public void RecoverPreviousSessions()
        {
            // With no recovery root configured there is nothing to scan, so no prompt is shown.
            if (string.IsNullOrWhiteSpace(projectController.GetHostWindow()?.RecoveryFilesDirectory))
            {
                return;
            }

            // With multiple Simios running we'll have them all intermixed in the directory.
            // Find the ones that exist
            var recoverFromFilePaths = new List<RecoveryCandidate>();
            // Each subfolder holds one session's info file plus one or more timestamped project
            // saves.
            var recoverInfoDirs = Directory.GetDirectories(projectController.GetHostWindow().RecoveryFilesDirectory);
            foreach (var recoverInfoDir in recoverInfoDirs)
            {
                var recoverInfoFilePath = Path.Combine(recoverInfoDir, RecoveryInfoFileName);
                var recoveryFilePaths = Directory.GetFiles(recoverInfoDir, RecoveryFileSearchPattern);
                // A folder with no info file or no Recovery*.simproj file can't be offered, so it
                // is skipped and left on disk.
                if (!File.Exists(recoverInfoFilePath) || recoveryFilePaths == null ||
                    recoveryFilePaths.Length == 0)
                {
                    continue;
                }

                // Get the process ID and name from the first lines.
                int processID = -1;
                var processName = string.Empty;
                // The info file's first line is the PID and its second is the project name, the
                // same order SaveToRecovery writes them in.
                using (var f = new StreamReader(recoverInfoFilePath))
                {
                    var nextLine = f.ReadLine();   // Process ID
                    processName = f.ReadLine();    // Project name
                    // If the first line doesn't parse, processID becomes 0 rather than -1, so the
                    // -1 check below only catches an empty or missing first line.
                    int.TryParse(nextLine, out processID);
                }

                // Get the datetime from the file
                var lastTime = File.GetLastWriteTime(recoverInfoFilePath);

                // Get the most recent recovery file path
                var fileToRecover = recoveryFilePaths.OrderByDescending(p => File.GetLastWriteTime(p)).First();

                // Nothing indicates where to recover from
                if (processID == -1)
                {
                    continue;
                }

                // Find out if that process still exists.    
                // It's not him, so add to my list
                var hostWindow = projectController.GetHostWindow();
                // A folder whose PID still belongs to a running instance is in use by that live
                // session and must not be offered. When the host window is null, nothing is
                // offered.
                if (hostWindow != null && !hostWindow.DorvetecPIDs.Contains(processID))
                {
                    recoverFromFilePaths.Add(new RecoveryCandidate(recoverInfoDir, fileToRecover, processName, processID, lastTime));
                }
            }

            // Nothing available to load
            if (recoverFromFilePaths.Count == 0)
            {
                return;
            }

            // Ask the user who they would like to recover, if anyone
            var candidate = this.projectController.GetHostWindow().PromptForSelection(LocalizedStrings.KQ(), LocalizedStrings.Kp(), recoverFromFilePaths.ToArray()) as RecoveryCandidate;
            if (candidate == null)
            {
                if (this.projectController.GetHostWindow().AskYesNoQuestionAndPreferNo(LocalizedStrings.jy(), null, null))
                {
                    // This deletes only the folders that were offered; skipped folders and ones
                    // owned by running instances are left alone.
                    foreach (var directory in recoverFromFilePaths)
                    {
                        Directory.Delete(directory.DirectoryPath, true);
                    }
                }

                return;
            }

            // If it faults that will be a bad file - don't try to reopen it!
            var openTask = this.projectController.LoadProjectFromSource(candidate.ProjectFilePath, ProjectController.LoadOptions.IncludeHidden | ProjectController.LoadOptions.Validate | ProjectController.LoadOptions.Force);

            if (openTask.IsFaulted)
            {
                this.projectController.WriteLog("Opening file for recovery faulted the task!");
                if (openTask.Exception != null)
                {
                    this.projectController.LogException(openTask.Exception);
                    // Rethrowing leaves the recovery folder in place, so the same candidate is
                    // offered again at the next start.
                    throw openTask.Exception;
                }
                else
                {
                    return;
                }
            }

            // The result is only used if the load finished synchronously; a pending load leaves
            // the recovery folder untouched.
            if (!openTask.IsCompleted)
            {
                this.projectController.WriteLog("Opening file for recovery did not synchronously complete the task!");
                return;
            }


            var success = openTask.Result;

            // Check the name.  If there was an unknown last name it will get a name like "[unknown]" which is invalid, so make it something safe.
            var baseFileName = string.IsNullOrWhiteSpace(candidate.ProjectName) ? "Project" : candidate.ProjectName + "_Recovered";
            var recoverToFileName = baseFileName;
            var suffix = 0;

            // While a file with that name exists, change the name
            while (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                       recoverToFileName + ".spfx")))
            {
                // Probes names until one is unused, e.g. Line_Recovered, then Line_Recovered1,
                // then Line_Recovered2.
                recoverToFileName = baseFileName + ++suffix;
            }

            var recoverToAbsPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    recoverToFileName + ".spfx");

            try
            {
                // Holding projectFileLock stops a timed recovery save from firing while this copy
                // is written.
                using (var lock1 = this.projectFileLock.b())
                {
                    // Creates or truncates an empty target file first, and disposes the stream at
                    // once so SaveProject can open the path.
                    using (var s = projectController.GetHostWindow()?.CreateWriteStream(recoverToAbsPath))
                    {
                    }

                    var recoverSuccess = this.projectController.SaveProject(recoverToAbsPath, false, false, null, true, true, true);

                    if (recoverSuccess)
                    {
                        projectController.GetHostWindow()?.NotifyInformation(string.Format(LocalizedStrings.Ko(), recoverToAbsPath), false);
                    }
                    else
                    {
                        projectController.GetHostWindow()?.NotifyError(string.Format(
                            "There was a problem attempting to save a copy of the recovered project to '{0}'. You should attempt to save it explicitly.",
                            (object)recoverToAbsPath), false);
                    }
                }
            }
            catch (Exception ex)
            {
                var message = string.Format(
                    "There was an exception attempting to save a copy of the recovered project to '{0}'. You should attempt to save it explicitly. Message: {1}",
                    recoverToAbsPath, ex.Message);
                projectController.GetHostWindow()?.NotifyError(message, false);
                projectController.WriteLog(message);
                projectController.LogException(ex); // There's nothing we can do about it, but just log it.
            }

            // Delete the file

            if (!success)
            {
                return;
            }

            // The whole folder goes once the project has loaded, even if the copy failed; the
            // project stays open so the user can save it by hand.
            Directory.Delete(candidate.DirectoryPath, true);
        }


        /// <summary>
        /// Cancels any pending countdown and starts a new one if an auto recovery interval is set.
        /// </summary>
        public void RestartAutoSaveTimer()
        {
            // Set a timer to save.  If one was already there, cancel it
            if (this.countdownHandle != null)
            {
                // This cancels only a handle stored in countdownHandle.
                this.projectController.GetHostWindow()?.CancelCountdown(this.countdownHandle);
                this.countdownHandle = null;
            }

            // MinutesBetweenAutoRecoverySave is in minutes; 5 gives 5 * 60 * 1000 = 300000 ms.
            var interval = projectController.GetHostWindow()?.AppSettingsStorage?.MinutesBetweenAutoRecoverySave ?? 0;
            if (interval > 0)
            {
                // The handle StartCountdown returns is kept so the countdown can be cancelled later.
                this.countdownHandle = projectController.GetHostWindow()?.StartCountdown(interval * 60 * 1000, null, this.OnCountdownElapsed);
            }
        }

        /// <summary>
        /// Restarts the auto save timer.
        /// </summary>
        public void OnSettingsChanged()
        {
            // Stop this timer and set a new one
            this.RestartAutoSaveTimer();
        }

        /// <summary>
        /// Saves to recovery if the setting to save before a run is on.
        /// </summary>
        public void SaveBeforeRunIfEnabled()
        {
            // There's a setting controlling this
            if (projectController.GetHostWindow()?.AppSettingsStorage?.SaveAutoRecoveryBeforeRun ?? false)
            {
                this.SaveToRecovery();
            }
        }


        /// <summary>
        /// Restarts the auto save timer.
        /// </summary>
        public void OnProjectOpened()
        {
            // Stop this timer and set a new one
            this.RestartAutoSaveTimer();
        }

        /// <summary>
        /// Saves to recovery if an auto recovery interval is set.
        /// </summary>
        public void SaveIfIntervalEnabled()
        {
            // There's a setting controlling this
            if (projectController.GetHostWindow()?.AppSettingsStorage?.MinutesBetweenAutoRecoverySave > 0)
            {
                this.SaveToRecovery();
            }
        }

        /// <summary>
        /// The names the project controller calls these under: B when the application settings
        /// were edited, Reset when a project has been loaded, D when the application closes.
        /// </summary>
        public void B() => this.OnSettingsChanged();

        public void Reset() => this.OnProjectOpened();

        public void D() => this.DeleteRecoveryFiles();

        /// <summary>
        /// c when the project itself has been saved: the countdown starts again from now, as it
        /// does when the settings change or a project opens.
        /// </summary>
        public void c() => this.RestartAutoSaveTimer();

        /// <summary>
        /// e when the title is worked out: true while a recovery save runs (the save raises the
        /// state change before and after it so the title can show it).
        /// </summary>
        public bool e() => this.IsWriteLocked;

        /// <summary>
        /// Called when the application shuts down.  Nothing designated to save with the application open, so just delete the folder.
        /// </summary>
        public void DeleteRecoveryFiles()
        {
            // Set a flag so that we don't attempt to save with the application closed.
            this.isShuttingDown = true;
            if (this.countdownHandle != null)
            {
                this.projectController.GetHostWindow()?.CancelCountdown(this.countdownHandle);
                this.countdownHandle = null;
            }

            // Delete recovery directory
            try
            {
                if (!string.IsNullOrWhiteSpace(recoveryDirectory))
                {
                    this.projectController.WriteLog("Deleting recovery path '" + (recoveryDirectory ?? "[None]") + "'");
                    // Only this session's GUID subfolder is removed; other instances' folders are
                    // left alone.
                    Directory.Delete(recoveryDirectory, true);
                    this.projectController.WriteLog("Deleted recovery path '" + (recoveryDirectory ?? "[None]") + "'");
                }
            }
            catch (Exception ex)
            {
                this.projectController.WriteLog("Exception attempting to delete recovery information from '" + recoveryDirectory + "'");
                this.projectController.LogException(ex);
            }
        }

        /// <summary>
        /// Do the saving to recovery
        /// </summary>
        private void SaveAndRestartTimer()
        {
            // The timer is restarted even when the save is skipped or fails, so retries keep
            // happening on the interval.
            this.SaveToRecovery();
            this.RestartAutoSaveTimer(); // Reset the timer
        }

        /// <summary>
        /// Saves to recovery
        /// </summary>
        private void SaveToRecovery()
        {
            var model = projectController.GetProjectContext()?.Document;

            if (model == null)
            {
                return;
            }

            // Bp() returning false makes this return without saving.
            if (!model.Bp())
            {
                return;
            }

            if (this.recoveryDirectory == null)
            {
                return;
            }

            // Don't attempt to save again when it's closing or being closed
            if (isShuttingDown)
            {
                return;
            }

            // If a project open/save/close is in progress, don't write the recovery file
            if (projectFileLock.A())
            {
                return;
            }

            if (projectController.GetHostWindow() == null)
            {
                return;
            }

            try
            {
                // Make sure we write the text file first in case we crash while writing the real file.
                using (var writer = new StreamWriter(Path.Combine(recoveryDirectory, RecoveryInfoFileName), false, Encoding.UTF8))
                {
                    writer.WriteLine(projectController.GetHostWindow().MyPID);
                    writer.WriteLine(projectController.GetProjectContext().Document.Name);
                }

                // Usually just one
                var existing = Directory.GetFiles(recoveryDirectory, RecoveryFileSearchPattern);

                // Avoid a conflict - extremely unlikely, but the backup can save twice in the same second!!!!
                var newFile = Path.Combine(recoveryDirectory, string.Format(RecoveryFileNameFormat, DateTime.UtcNow.ToString("HHmmss")));
                int ctr = 0;
                while (Array.IndexOf(existing, newFile) != -1)
                {
                    // Appends a counter for saves in the same second, e.g.
                    // Recovery1403270.simproj, then Recovery1403271.simproj.
                    newFile = Path.Combine(recoveryDirectory, string.Format(RecoveryFileNameFormat, $"{DateTime.UtcNow:HHmmss}{ctr++}"));
                }

                // Create the file if it doesn't exist yet
                if (!File.Exists(newFile))
                {
                    // Creates or truncates an empty file, and disposes the stream at once before
                    // SaveProject writes to it.
                    using (var s = projectController.GetHostWindow()?.CreateWriteStream(newFile))
                    {
                    }
                }

                // Prevent events from rearing their ugly heads while we save?
                using (var lock1 = this.recoverySaveLock.b())
                {
                    // State-changed is raised before and after the save, so listeners can react to
                    // the IsWriteLocked change.
                    projectController.RaiseStateChanged();
                    if (!projectController.SaveProject(newFile, false, true, null, false, false, false))
                    {
                        projectController.WriteLog("Failed to save recovery to '" + newFile + "'");
                    }
                    else
                    {
                        projectController.GetServices().A<Action>(ModelContext.ModelKeys.dqd)?.Invoke();

                        // Delete the old one
                        try
                        {
                            // Old saves are deleted only after the new one succeeded, so there is
                            // always at least one complete save on disk.
                            foreach (var file in existing)
                            {
                                File.Delete(file);
                                string name = Path.GetFileNameWithoutExtension(file);
                                // Each save may have a companion "<name>.Files" folder, which is
                                // deleted with it.
                                string directory = Path.Combine(Path.GetDirectoryName(file), name + ".Files");
                                if (Directory.Exists(directory))
                                {
                                    Directory.Delete(directory, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            projectController.WriteLog("Exception removing old recovery information in '" + recoveryDirectory + "'");
                            projectController.LogException(ex);
                        }
                    }

                    projectController.RaiseStateChanged();
                }
            }
            catch (Exception ex)
            {
                // Will just try again later
                projectController.WriteLog("There was an exception saving to recovery. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    projectController.WriteLog("Inner exception saving to recovery. Message " + ex.Message + ". Stack trace: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Whether a recovery save is in progress.
        /// </summary>
        public bool IsWriteLocked
        {
            get { return recoverySaveLock.A(); }
        }

        private void OnCountdownElapsed(object state)
        {
            SaveAndRestartTimer();
        }

        private readonly UpdateLock recoverySaveLock;
        private readonly UpdateLock projectFileLock;
        private readonly ProjectController projectController;
        private readonly string recoveryDirectory;

        private bool isShuttingDown;
        private object countdownHandle;

        /// <summary>
        /// One recoverable session as listed in the selection prompt; ToString gives the list text.
        /// </summary>
        private class RecoveryCandidate
        {
            public string DirectoryPath
            {
                get { return this.directoryPath; }
            }

            public string ProjectFilePath
            {
                get { return this.projectFilePath; }
            }

            public string ProjectName
            {
                get { return this.projectName; }
            }

            public int ProcessId
            {
                get { return this.processId; }
            }

            public DateTime LastSavedTime
            {
                get { return this.lastSavedTime; }
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.Kq(), this.ProjectName, this.LastSavedTime);
            }

            public RecoveryCandidate(string directoryPath, string projectFilePath, string projectName, int processId, DateTime lastSavedTime)
            {
                this.directoryPath = directoryPath;
                this.projectFilePath = projectFilePath;
                this.projectName = projectName;
                this.processId = processId;
                this.lastSavedTime = lastSavedTime;
            }

            private readonly string directoryPath;
            private readonly string projectFilePath;
            private readonly string projectName;
            private readonly int processId;
            private readonly DateTime lastSavedTime;
        }

        private const string RecoveryFileNameFormat = "Recovery{0}.simproj";
        private const string RecoveryFileSearchPattern = "Recovery*.simproj";
        private const string RecoveryInfoFileName = "__recoveryinfo.txt";
    }
}
