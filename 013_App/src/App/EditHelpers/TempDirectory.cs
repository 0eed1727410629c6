/*
 * Manages temporary directories whose lifetimes are tracked through lock files, removing stale
 * ones as soon as an instance is created. The overrides plug into the base class: they list
 * candidate subdirectories, map a lock file to its directory by dropping its extension, build new
 * paths, open handles and delete directories recursively. New directories sit under a subdirectory
 * named by GetLockName, each with a random six-character name and an optional postfix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Csv;
using App.ResourceLocations;
using PathResolver = App.OwnerGantt.TempFileLockManager;

namespace App.EditHelpers
{
	/// <summary>
	/// Represents directory as TempFileObject.
	/// </summary>
	internal class TempDirectory : PathResolver
	{

		protected TempDirectory(string name, string tempDir = null) : base(name, tempDir) { }

		public static TempDirectory Create(string name, string tempDir = null)
		{
			var directory = new TempDirectory(name, tempDir);
			// Stale directories are swept before the instance is returned.
			directory.DeleteStaleFiles();
			return directory;
		}
        protected override IEnumerable<string> GetFileObjects(string path, string[] patterns)
        {
            // The patterns are ignored, so every subdirectory is returned.
            return Directory.GetDirectories(path);
        }
        protected override string TransformLockFileToObjectPath(string lockFilePath)
		{
			// For example, "root/ab12cd.lock" maps to "root/ab12cd".
			return Path.ChangeExtension(lockFilePath, null);
		}

		protected override void DeleteFileObject(string path)
        {

            try
			{
				using (DirectoryWriteCheck.AcquireDeleteLock(path))
				{
					try
					{
						// Deletion runs under the delete lock, and any failure here is swallowed.
						Directory.Delete(path, recursive: true);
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
			var rootPath = this.GetTempDirectory().CreateSubdirectory(this.GetLockName());
			var candidatePath = BuildCandidatePath(rootPath, postfix);
			// A fresh random name is drawn until it matches no existing directory.
			while (Directory.Exists(candidatePath))
			{
				candidatePath = BuildCandidatePath(rootPath, postfix);
			}

			return candidatePath;
		}

		private static string BuildCandidatePath(string rootPath, string postfix)
		{
			// For example, code "ab12cd" with postfix "log" gives "ab12cd_log".
			return Path.Combine(rootPath, App.OwnerGantt.TokenGenerator.GenerateRandomCode(6) + ((postfix != null) ? "_" + postfix : string.Empty));
		}

		protected override IDisposable CreateOpenHandleToFileObject(string path)
		{
			for (int attempt = 0; attempt < 10; attempt++)
			{
				try
				{
					Directory.CreateDirectory(path);

					IDisposable handle = DirectoryWriteCheck.OpenHandle(path);
					// The directory may vanish before the handle opens, so it is rechecked, and on
					// failure the handle is released and the loop retries.
					if (Directory.Exists(path))
					{
						return handle;
					}
					if (handle != null)
					{
						handle.Dispose();
					}
				}
				catch (DirectoryNotFoundException) when (attempt < 9)
				{
					// After ten tries this returns null, and on the tenth try a
					// DirectoryNotFoundException propagates.
					System.Threading.Thread.Sleep(50);
				}
			}
			return null;

		}
    }
}
