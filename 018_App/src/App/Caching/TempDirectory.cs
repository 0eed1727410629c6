/*
 * Owns a uniquely named folder under the system temp path and fills it with files that a
 * replication node is asked to send. RequestModelFileAsync and RequestFileAsync both go through
 * GetOrRequestFileAsync. That method maps the name to a local path with GetFilePath and sends a
 * request carrying this folder's id. It then polls until the final file appears, extending the
 * wait while the matching '.part' file keeps growing. ModelRepository builds its write paths with
 * the same static helpers, so the mapping must stay identical on both sides. Disposal or
 * finalization deletes the whole folder.
 */
namespace App.Caching
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using FenleVio;

    internal class TempDirectory : IDisposable
    {
        /// <summary>
        /// Allowed time without progress, not total time: WaitForFileAsync restarts the clock each
        /// time the part file grows.
        /// </summary>
        private static readonly TimeSpan FileWaitTimeout = TimeSpan.FromMinutes(2);
        private readonly DateTimeOffset createdAt;
        private readonly string directoryPath;
        private readonly string directoryId;

        public TempDirectory()
        {
            // Draws new names until one not already present in the temp path is found; the loop
            // runs at least once because the path starts null, and each name is an underscore plus
            // the code from GenerateRandomCode(6).
            while (this.directoryPath == null || Directory.Exists(this.directoryPath))
            {
                this.directoryId = $"_{(global::App.OwnerGantt.TokenGenerator.GenerateRandomCode(6))}";
                this.directoryPath = Path.Combine(path1: Path.GetTempPath(), path2: this.directoryId);
            }

            Directory.CreateDirectory(path: this.directoryPath);
            this.createdAt = DateTimeOffset.Now;
        }

        public DateTimeOffset CreatedAt
        {
            get
            {
                return this.createdAt;
            }
        }

        ~TempDirectory()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the folder recursively with everything received into it; the disposing flag is
        /// not consulted, so the finalizer path does the same work, and failures such as a file
        /// still open are traced rather than thrown.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                if (this.directoryPath != null)
                {
                    Trace.WriteLine(message: $"Deleting directory '{this.directoryPath}'");
                    Directory.Delete(path: this.directoryPath, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(message: $"Failed to delete {this.directoryPath}. Message: {ex.Message}.");
            }
        }

        public async Task<string> GetOrRequestFileAsync(string fileName, string fileNameId, string projectPath, string messageFileNameId, bool useSubDirectories, IExternalReplicationRunnerNodeClient client, Action<IExternalReplicationRunnerNodeClient, string, string, string> requestAction)
        {
            // Both paths come from the same helpers ModelRepository uses when writing, so the wait
            // below watches exactly the files being written.
            var filePath = TempDirectory.GetFilePath(fileName, fileNameId, projectPath, this.directoryPath, useSubDirectories);
            var partFilePath = TempDirectory.GetPartFilePath(fileName, fileNameId, projectPath, this.directoryPath, useSubDirectories);

            // An already present file skips the request; the wait below then returns at once.
            if (!File.Exists(path: filePath))
            {
                Trace.WriteLine(message: $"{filePath} does not exist, initiating model/file send request");
                // A false result from ReplicationRunnerRequest.TryRun ends with null and no wait takes place.
                if (!ReplicationRunnerRequest.TryRun(
                        () => requestAction(
                            client,
                            fileName,
                            fileNameId,
                            messageFileNameId)))
                {
                    return null;
                }
            }

            // Reached after a successful request too; false means two minutes passed with no
            // growth of the part file.
            if (!await this.WaitForFileAsync(
                    filePath: filePath,
                    partFilePath: partFilePath))
            {
                return null;
            }

            return filePath;
        }

        /// <summary>
        /// Model files use the flattened layout, in which subfolders become dot-joined names, so
        /// every model lands directly in this folder.
        /// </summary>
        public async Task<string> RequestModelFileAsync(string fileName, string fileNameId, string projectPath, string messageFileNameId, IExternalReplicationRunnerNodeClient client)
        {
            const bool useSubDirectories = false;
            var @sendModelMessageReceiver = await this.GetOrRequestFileAsync(
                fileName: fileName,
                fileNameId: fileNameId,
                projectPath: projectPath,
                messageFileNameId: messageFileNameId,
                useSubDirectories: useSubDirectories,
                client: client,
                requestAction: (requestClient, name, timestamp, messageId) => requestClient.InitiateModelRequest(
                    name,
                    timestamp,
                    projectPath,
                    this.directoryId,
                    messageId));
            return @sendModelMessageReceiver;
        }

        /// <summary>
        /// Plain files keep their relative subfolders beneath this folder.
        /// </summary>
        public async Task<string> RequestFileAsync(string fileName, string fileNameId, string projectPath, string messageFileNameId, IExternalReplicationRunnerNodeClient client)
        {
            const bool useSubDirectories = true;
            var @sendFileMessageReceiver = await this.GetOrRequestFileAsync(
                fileName: fileName,
                fileNameId: fileNameId,
                projectPath: projectPath,
                messageFileNameId: messageFileNameId,
                useSubDirectories: useSubDirectories,
                client: client,
                requestAction: (requestClient, name, timestamp, messageId) => requestClient.InitiateFileRequest(
                    name,
                    timestamp,
                    projectPath,
                    this.directoryId,
                    messageId));
            return @sendFileMessageReceiver;
        }

        /// <summary>
        /// With a fileNameId the name is ignored and the result is '&lt;id&gt;.tmp' under
        /// rootDirectory, or under the temp path when that is null; otherwise the name is made
        /// relative, e.g. on Windows 'C:\Proj\sub\a.txt' with projectPath 'C:\Proj' becomes
        /// '\sub\a.txt', is flattened to '.sub.a.txt' and trimmed to 'sub.a.txt', or with
        /// useSubDirectories is trimmed to 'sub\a.txt'.
        /// </summary>
        public static string GetFilePath(string fileName, string fileNameId, string projectPath, string rootDirectory, bool useSubDirectories)
        {
            if (string.IsNullOrWhiteSpace(value: fileNameId))
            {
                if (!string.IsNullOrWhiteSpace(value: projectPath) && fileName.StartsWith(value: projectPath))
                {
                    fileName = fileName.Replace(
                        oldValue: projectPath,
                        newValue: string.Empty);
                }

                // Strips a drive or share root left when projectPath did not match; a bare '\'
                // root is left for the trimming below.
                var pathRoot = Path.GetPathRoot(path: fileName);
                if (!string.IsNullOrWhiteSpace(value: pathRoot) && pathRoot != @"\")
                {
                    fileName = fileName.Replace(
                        oldValue: pathRoot,
                        newValue: string.Empty);
                }

                // The '\\?\' long-path prefix is removed so it does not become part of the local
                // name.
                var longPathPrefix = "\\\\?\\";
                if (fileName.StartsWith(value: longPathPrefix))
                {
                    fileName = fileName.Substring(startIndex: longPathPrefix.Length);
                }

                var pathParts = fileName.Split(
                    separator: '\\');
                // A leading segment still holding a drive colon is dropped, e.g. 'D:\x\y' gives
                // 'x\y'.
                if (pathParts.Length > 0 && pathParts[0].Contains(value: ':'))
                {
                    fileName = String.Join(
                        separator: "\\",
                        values: pathParts.Skip(count: 1));
                }

                if (!useSubDirectories)
                {
                    fileName = fileName.Replace(oldChar: '\\', newChar: '.');
                }

                if (fileName.StartsWith(value: "."))
                {
                    fileName = fileName.Substring(startIndex: 1);
                }

                if (fileName.StartsWith(value: "\\"))
                {
                    fileName = fileName.Substring(startIndex: 1);
                }

                // On platforms with another separator the backslashes become real separators, so
                // nested layouts still create subfolders.
                if (Path.DirectorySeparatorChar != '\\')
                {
                    fileName = fileName.Replace(oldChar: '\\', newChar: Path.DirectorySeparatorChar);
                }

                return Path.Combine(path1: rootDirectory ?? Path.GetTempPath(), path2: fileName);
            }

            return Path.Combine(
                path1: rootDirectory ?? Path.GetTempPath(),
                path2: fileNameId + ".tmp");
        }

        /// <summary>
        /// The writer fills this '.part' file first and renames it to the final path when the copy
        /// is complete.
        /// </summary>
        public static string GetPartFilePath(string fileName, string fileNameId, string projectPath, string rootDirectory, bool useSubDirectories)
        {
            var filePath = TempDirectory.GetFilePath(fileName, fileNameId, projectPath, rootDirectory, useSubDirectories);
            var partFilePath = filePath + ".part";
            return partFilePath;
        }

        /// <summary>
        /// Polls once a second until the final file exists; lastLength starts at -1, so the first
        /// sight of the part file counts as progress even when it is empty, e.g. part lengths 0, 0,
        /// 4096 reset the timer at the first and third checks only.
        /// </summary>
        private async Task<bool> WaitForFileAsync(string filePath, string partFilePath)
        {
            Trace.WriteLine(message: $"Waiting for {filePath} to be available...");
            var lastProgressTime = DateTime.UtcNow;
            long lastLength = -1;
            while (!File.Exists(path: filePath))
            {
                await Task.Delay(delay: TimeSpan.FromSeconds(value: 1));
                if (this.HasFileGrown(filePath: partFilePath, lastLength: ref lastLength))
                {
                    lastProgressTime = DateTime.UtcNow;
                }

                if (DateTime.UtcNow - lastProgressTime > FileWaitTimeout)
                {
                    Trace.WriteLine(message: $"ERROR: More than {FileWaitTimeout.TotalMinutes} minutes have passed, giving up waiting for {filePath} to be available");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports growth only when the length exceeds lastLength and then stores the new length; a
        /// missing file or any I/O error, such as the part file being renamed between checks,
        /// counts as no growth.
        /// </summary>
        private bool HasFileGrown(string filePath, ref long lastLength)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(fileName: filePath);
                    if (fileInfo.Exists && fileInfo.Length > lastLength)
                    {
                        lastLength = fileInfo.Length;
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
