/*
 * Manages temporary directories through the base class's lock-file hooks. Open builds an instance
 * and calls B before returning it. The overrides list subdirectories, map a lock file to its
 * directory, delete directories recursively, pick unused random paths and create a directory while
 * returning a handle to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Configuration;
using Conversion;
using Publishing;

namespace TempDirectories
{
    internal class TempDirectoryLock : TempFileObjectManager
    {
        protected TempDirectoryLock(string rootPath, string tempDir = null)
            : base(rootPath, tempDir) { }

        public static TempDirectoryLock Open(string rootPath, string tempDir = null)
        {
            TempDirectoryLock directoryLock = new TempDirectoryLock(rootPath, tempDir);
            directoryLock.B();
            return directoryLock;
        }

        protected override IEnumerable<string> GetFileObjects(
            string directory,
            string[] patterns
        )
        {
            // The patterns argument is not used, so every subdirectory is returned.
            return Directory.GetDirectories(directory);
        }

        protected override string TransformLockFileToObjectPath(string lockFilePath)
        {
            // Removes the extension, so "tmp/abc.lock" becomes "tmp/abc".
            return Path.ChangeExtension(lockFilePath, null);
        }

        protected override void DeleteFileObject(string path)
        {
            try
            {
                using (PathDecoder.C(path))
                {
                    try
                    {
                        // Any error from the recursive delete is swallowed, and a
                        // DirectoryNotFoundException from the surrounding using is ignored as
                        // well.
                        Directory.Delete(path, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch (DirectoryNotFoundException) { }
        }

        protected override string CreateTempFileObjectPath(string postfix)
        {
            string baseDirectory = this.A().a(this.a());

            string candidate = BuildCandidatePath(baseDirectory, postfix);
            // Draws new random names until no directory exists there. With postfix "log" the name
            // ends in "_log", and with null it has no suffix.
            while (Directory.Exists(candidate))
                candidate = BuildCandidatePath(baseDirectory, postfix);
            return candidate;
        }

        private static string BuildCandidatePath(string baseDirectory, string postfix) =>
            Path.Combine(baseDirectory, RandomNames.A(6) + (postfix != null ? "_" + postfix : string.Empty));

        protected override IDisposable? CreateOpenHandleToFileObject(string path)
        {
            // Runs at most ten attempts. A DirectoryNotFoundException on the first nine waits 50
            // ms and retries, while on the tenth it propagates.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Directory.CreateDirectory(path);
                    var h = PathDecoder.b(path);
                    // If the directory is gone once the handle exists, the handle is disposed and
                    // the loop retries, returning null after ten such attempts.
                    if (Directory.Exists(path))
                        return h;
                    h?.Dispose();
                }
                catch (DirectoryNotFoundException) when (i < 9)
                {
                    Thread.Sleep(50);
                }
            }
            return null;
        }
    }
}
