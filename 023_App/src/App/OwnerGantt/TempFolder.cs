using System;
using System.IO;

namespace App.OwnerGantt
{
	/// <summary>
	/// Manages/populates a filesystem directory in which assets are placed. This class heuristically mitigates conflicts.
	/// </summary>
	internal class TempFolder
	{
		#region Private Constants
		/// <summary>
		/// Prefix names are truncated to this length before the GUID and extension are appended.
		/// </summary>
		private const int MaxNameLength = 40;
		#endregion

		#region Public Classes
		/// <summary>
		/// IDisposable class for easily creating temporary directories.
		/// </summary>
		public class TempDirectoryHandle : IDisposable
		{
			private string directoryPath;

			#region Constructors
			public TempDirectoryHandle(string path)
			{
				directoryPath = path;
			}
			#endregion

			public string DirectoryPath
			{
				get { return directoryPath; }
			}

			#region Public Methods
			/// <summary>
			/// Deletion errors, such as files still open, are swallowed, so the directory may
			/// survive disposal.
			/// </summary>
			public void Dispose()
			{
				try
				{
					// Recursively delete if necessary.
					Directory.Delete(directoryPath, true);
				}
				catch { }
			}
			#endregion Public Methods
		}
		#endregion

		#region Private Fields
		private readonly string rootPath;
		/// <summary>
		/// Shared instance rooted at the user's temp path under "Dorvetec"; nothing is created until a
		/// path is requested.
		/// </summary>
		private static readonly TempFolder DefaultInstance = new TempFolder(Path.Combine(Path.GetTempPath(), "Dorvetec"));
		#endregion

		#region Private Properties
		private string RootPath
        {
			get { return rootPath; }
        }
		#endregion

		#region Public Static Properties
		public static TempFolder Default
        {
			get { return DefaultInstance; }
        }
		#endregion

		#region Public Static Methods
		/// <summary>
		/// Nothing is created on disk here; directories appear only on first use.
		/// </summary>
		public static TempFolder Create(string path)
		{
			return new TempFolder(path);
		}
		#endregion Public Static Methods

		#region Constructors
		private TempFolder(string path)
		{
			rootPath = path;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// CreateDirectory is a no-op for existing folders, so repeated calls are harmless.
		/// </summary>
		internal string CreateSubdirectory(string subfolder)
		{
			// Ensure the default base directory exists.
			Directory.CreateDirectory(RootPath);

			string path = GetPath(subfolder);
			Directory.CreateDirectory(path);
			return path;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Only combines paths and creates nothing. An absolute subfolder replaces the root
		/// entirely, per Path.Combine.
		/// </summary>
		public string GetPath(string subfolder)
		{
			return Path.Combine(RootPath, subfolder);
		}

		/// <summary>
		/// Creates a new directory whose name begins with an optional prefix.
		/// </summary>
		public string CreateUniqueDirectory(string prefix = null)
		{
			// The GUID makes names unique, so concurrent callers never share a directory.
			return CreateSubdirectory((prefix ?? string.Empty) + Guid.NewGuid().ToString());
		}

		/// <summary>
		/// Returns a new temporary path in the temporary directory with name of { GUID + '.tmp' }
		/// </summary>
		public string GetTempFile()
		{
			return GetTempFileWithExtension(".tmp");
		}

		/// <summary>
		/// Returns a new path within the temporary directory with name of { GUID + extension }; extension should include the '.'
		/// </summary>
		public string GetTempFileWithExtension(string extension)
		{
			// Only the path is returned; the file itself is not created.
			return Path.Combine(CreateSubdirectory("Temp"), Guid.NewGuid().ToString() + extension);
		}

		public string GetTempFileWithPrefix(string originalName, string extension)
		{
			string path = CreateSubdirectory("Temp");

			// Limit to 40 character print
			if (originalName.Length > MaxNameLength)
			{
				originalName = originalName.Substring(0, MaxNameLength);
			}

			return Path.Combine(path, originalName + Guid.NewGuid().ToString() + extension);
		}

		/// <summary>
		/// Returns a new path within a sub folder of {subfolder}\{guid}_{postfix}{extension}; the guid ensures uniqueness when 
		///  multiple files have identical postfixes.
		/// </summary>
		public string GetSubdirectoryFile(string extension, string subfolder, string postfix = null)
		{
			// A null postfix omits the underscore, giving {guid}{extension}.
			return Path.Combine(CreateSubdirectory(subfolder), Guid.NewGuid().ToString() + (postfix != null ? "_" + postfix : string.Empty) + extension);
		}

		/// <summary>
		/// When disposed, the temporary directory and all contents are deleted.
		/// </summary>
		public TempDirectoryHandle CreateTempDirectory(string prefix = null)
		{
			// Disposing the handle deletes the folder and everything in it.
			return new TempDirectoryHandle(CreateUniqueDirectory(prefix));
		}
		#endregion Public Methods
	}
}
