/*
 * Hands out temporary file objects, each guarded by a lock file at the same path with the
 * .simiolock extension. The lock is opened with DeleteOnClose, so it is removed once its stream
 * closes. CreateTempFile opens the lock, asks the subclass for an open handle to the object, and
 * records both under syncRoot. ReleaseTempFile and Dispose later close the handle, delete the
 * object and close the lock. DeleteStaleFiles deletes objects in the lock folder that have no lock
 * file, and subclasses define the objects through five abstract hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace App.OwnerGantt
{
	internal abstract class TempFileLockManager : IDisposable
	{
		private const string LockExtension = ".simiolock";

		private readonly TempFolder tempFolder;

		private readonly object syncRoot = new object();

		private readonly List<(string, IDisposable, FileStream)> entries = new List<(string, IDisposable, FileStream)>();

		protected TempFileLockManager(string lockName, string tempDir = null)
		{
			this.lockName = lockName;
			this.tempFolder = ((tempDir != null) ? TempFolder.Create(tempDir) : TempFolder.Default);
		}

		private readonly string lockName;

		public void DeleteStaleFiles()
		{
			string text = this.GetTempDirectory().GetPath(this.GetLockName());
			if (!Directory.Exists(text))
			{
				return;
			}
			string[] files = Directory.GetFiles(text);
			IEnumerable<string> enumerable = this.GetFileObjects(text, files);
			// Objects are listed before the locks are listed again. Because CreateTempFile makes
			// the lock before the object, any live object in the first listing has its lock in the
			// second.
			files = Directory.GetFiles(text);
			List<string> list = (from it in (from file in files
								  where file.EndsWith(".simiolock")
								  select file).ToList<string>()
								 select this.TransformLockFileToObjectPath(it)).ToList<string>();
			// Except keeps only objects that no lock maps back to. A failed deletion is logged and
			// skipped, so one busy file does not stop the sweep.
			using (List<string>.Enumerator enumerator = enumerable.Except(list).ToList<string>().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string text2 = enumerator.Current;
					try
					{
						System.Diagnostics.Trace.WriteLine("Deleting old file object '" + text2 + "'...");
						this.DeleteFileObject(text2);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Could not delete old file object '" + text2 + "'. Message: " + ex.Message);
					}
				}
			}
		}

		public string CreateTempFile(string postfix = null)
		{
			string text = this.CreateTempFileObjectPath(postfix);
			string path = Path.ChangeExtension(text, ".simiolock");
			lock (this.syncRoot)
			{
				// CreateNew throws if the lock already exists, so two callers cannot claim the
				// same path.
				FileStream item = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
				item.Write(new byte[]
				{
					1,
					2,
					3,
					4
				}, 0, 4);
				item.Flush();
				IDisposable item2 = this.CreateOpenHandleToFileObject(text);
				this.entries.Add((text, item2, item));
			}
			return text;
		}

		public void ReleaseTempFile(string path)
		{
			lock (this.syncRoot)
			{
				(string, IDisposable, FileStream) t = (from entry in this.entries
													   where entry.Item1 == path
													   select entry).FirstOrDefault<(string, IDisposable, FileStream)>();
				// With no match FirstOrDefault gives a tuple whose path is null, so an unknown
				// path is ignored.
				if (t.Item1 != null)
				{
					this.DisposeEntry(t.Item1, t.Item2, t.Item3, true);
					this.entries.Remove(t);
				}
			}
		}

		/// <summary>
		/// The handle is closed before the deletion attempt and the lock only after it, so the lock
		/// stays in place until the object is gone or the deletion has failed.
		/// </summary>
		private void DisposeEntry(string path, IDisposable fileStream, FileStream lockStream, bool disposing = true)
		{
			if (disposing && fileStream != null)
			{
				fileStream.Dispose();
			}
			try
			{
				System.Diagnostics.Trace.WriteLine("Deleting temp file object '" + path + "'...");
				this.DeleteFileObject(path);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Could not delete temp file object '" + path + "'. Message: " + ex.Message);
			}
			if (disposing)
			{
				lockStream.Dispose();
			}
		}

		~TempFileLockManager()
		{
			// From the finalizer disposing is false: the streams are left alone and only deletion
			// of each object is attempted.
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			lock (this.syncRoot)
			{
				using (List<(string, IDisposable, FileStream)>.Enumerator enumerator = this.entries.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						(string, IDisposable, FileStream) t = enumerator.Current;
						this.DisposeEntry(t.Item1, t.Item2, t.Item3, disposing);
					}
				}
				this.entries.Clear();
			}
		}

		protected abstract IEnumerable<string> GetFileObjects(string path, string[] files);

		protected abstract string TransformLockFileToObjectPath(string file);

		protected abstract void DeleteFileObject(string file);

		protected abstract string CreateTempFileObjectPath(string postfix);

		protected abstract IDisposable CreateOpenHandleToFileObject(string path);

		protected TempFolder GetTempDirectory()
		{
			return this.tempFolder;
		}

		protected string GetLockName()
		{
			return this.lockName;
		}
	}
}
