/*
 * Receives files pushed through a WCF service and stores them in the temp folder named by each
 * message, using the layout TempDirectory waits on. SendModel and SendFile differ only in
 * flattened versus nested layout, and both run SendModelFileCore. That method checks the target
 * stays inside the temp path, writes the stream to a '.part' file and renames it to the final name
 * once the copy is complete. The waiting side treats only the final name as done, so the rename is
 * what signals arrival.
 */
namespace ZalviRio
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using App.Caching;
    using FenleVio;

    [Obfuscation(Exclude = true)]
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    class ModelRepository : IModelRepository, IDisposable
    {
        public ModelRepository()
        {
            Trace.WriteLine("ModelRepository created");
        }
        public static EndpointAddress Address { get; set; }

        private void SendModelFileCore(string messageFileName, string messageFileNameID, string projectPath, string directoryId, bool bUseSubDirectories, Stream messageFileByteStream)
        {
            Trace.WriteLine("SendModelFileCore started");

            string repositoryDirectory = null;
            // Without a directoryId, files go straight into the temp path.
            if (directoryId != null)
            {
                repositoryDirectory = Path.Combine(Path.GetTempPath(), directoryId);
            }

            string actualFileName = TempDirectory.GetFilePath(messageFileName, messageFileNameID, projectPath, repositoryDirectory, bUseSubDirectories);
            string tempFileName = TempDirectory.GetPartFilePath(messageFileName, messageFileNameID, projectPath, repositoryDirectory, bUseSubDirectories);

            string baseDirectory = repositoryDirectory ?? Path.GetTempPath();
            // Rejects targets that resolve outside their base, e.g. a directoryId of '..\x' or a
            // mapped name containing '..' segments.
            if ((repositoryDirectory != null && !IsWithinDirectory(repositoryDirectory, Path.GetTempPath()))
                || !IsWithinDirectory(actualFileName, baseDirectory)
                || !IsWithinDirectory(tempFileName, baseDirectory))
            {
                Trace.WriteLine($"{actualFileName} is outside of {baseDirectory}, returning");
                return;
            }

            // An existing final or part file means the file is already present or arriving, so
            // this request is dropped.
            if (File.Exists(actualFileName) || File.Exists(tempFileName))
            {
                Trace.WriteLine($"{actualFileName} or {tempFileName} already exist, returning");
                return;
            }

            string tempFileDirectory = Path.GetDirectoryName(tempFileName);

            try
            {
                // Needed for the nested layout, where the part file's subfolders may not exist
                // yet.
                Directory.CreateDirectory(tempFileDirectory);
            }
            catch (System.Exception ex)
            {
                // might get exception if parallel processes attempt the same directory creation
                Trace.WriteLine($"Could not create directory '{tempFileDirectory}'. Message: {ex.Message}");
            }

            Stream fileStream = null;
            try
            {
                // CreateNew with no sharing makes this open fail if another writer created the
                // part file first.
                fileStream = File.Open(tempFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
            }
            catch (IOException)
            {
                // probably already being created by another process
                Trace.WriteLine($"Could not open {tempFileName} for writing, returning");
                return;
            }

            Trace.WriteLine("SendModelFileCore - copying FileByteStream to local file");
            try
            {
                messageFileByteStream.CopyTo(fileStream);
            }
            catch (System.Exception ex)
            {
                // the sending machine may fail or the endpoint may time out during the transfer; the part file
                // is removed so that a retry of the same file is not dropped as a duplicate
                Trace.WriteLine($"ERROR: Exception while trying to copy {messageFileName} to {tempFileName} on the local machine. Exception message: {ex.Message}");
                fileStream.Dispose();
                File.Delete(tempFileName);
                return;
            }

            Trace.WriteLine("SendModelFileCore - copied FileByteStream to local file, disposing stream");
            // The write handle is released before the rename so the move does not act on a file
            // still held open.
            fileStream.Close();
            fileStream.Dispose();

            Trace.WriteLine("SendModelFileCore - disposing FileByteStream");
            messageFileByteStream.Dispose(); // done with stream
            Trace.WriteLine("SendModelFileCore - disposed FileByteStream");

            // The complete file appears under its final name in one step, so a waiter never picks
            // up a half-written final file.
            File.Move(tempFileName, actualFileName);
            Trace.WriteLine($"Moved {tempFileName} to {actualFileName}");

            Trace.WriteLine("SendModelFileCore complete");
        }

        /// <summary>
        /// Compares full paths ordinally, and so case-sensitively, after adding a trailing
        /// separator to the base, so '/tmp/ab' is not counted inside '/tmp/a'; the second test
        /// accepts the base directory itself.
        /// </summary>
        private static bool IsWithinDirectory(string path, string baseDirectory)
        {
            string fullBase = Path.GetFullPath(baseDirectory);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
            {
                fullBase += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal) || fullPath + Path.DirectorySeparatorChar == fullBase;
        }

        public void SendModel(SendModelMessage message)
        {
            this.SendModelFileCore(message.FileName, message.FileNameID, message.ProjectPath, message.DirectoryID, false, message.FileByteStream);
        }

        public void SendFile(SendFileMessage message)
        {
            this.SendModelFileCore(message.FileName, message.FileNameID, message.ProjectPath, message.DirectoryID, true, message.FileByteStream);
        }

        /// <summary>
        /// Only traces; the instance holds no resources of its own.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLine("Disposing ModelRepository");
        }
    }
}
