/*
 * Fills in TempFileLockManager's hooks for plain files marked by an extension. Objects are the
 * folder's files with that extension, and a lock maps to its object by swapping .simiolock for it.
 * A handle is a newly created FileStream, and deletion uses File.Delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.OwnerGantt;

namespace App.Tables.Columns
{
	internal class ExtensionTempFileLock : TempFileLockManager
	{
		private readonly string extension;

		private string GetExtension()
		{
			return this.extension;
		}

		public ExtensionTempFileLock(string lockName, string extension, string tempDir = null) : base(lockName, tempDir)
		{
			this.extension = extension;
		}

		protected override IEnumerable<string> GetFileObjects(string path, string[] files)
		{
			return (from file in files
					where file.EndsWith(this.GetExtension())
					select file).ToList<string>();
		}

		protected override string TransformLockFileToObjectPath(string file)
		{
			return Path.ChangeExtension(file, this.GetExtension());
		}

		protected override void DeleteFileObject(string file)
		{
			File.Delete(file);
		}

		protected override string CreateTempFileObjectPath(string postfix)
		{
			return base.GetTempDirectory().GetSubdirectoryFile(this.GetExtension(), this.GetLockName(), postfix);
		}

		protected override IDisposable CreateOpenHandleToFileObject(string path)
		{
			// CreateNew throws if a file already exists at the path, so a reused name fails
			// instead of sharing a file.
			return new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.None);
		}
	}
}
