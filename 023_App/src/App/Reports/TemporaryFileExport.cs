/*
 * Copies a set of files into a new, uniquely named subdirectory and removes that subdirectory on
 * disposal. The constructor creates the directory straight away, and CreateAsync then copies each
 * file to its relative path inside it. Dispose deletes the whole tree recursively.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Helpers;
using BrideLin.DTO;

namespace App.Reports
{
	internal class TemporaryFileExport : IDisposable
	{

		private readonly FileInfoDTO[] files;
		private readonly string directoryPath;
		private readonly Action<string> disposeLog;

		/// <summary>
		/// The constructor is private, so every instance comes from here and is returned only after
		/// all files have been copied.
		/// </summary>
		public static async Task<TemporaryFileExport> CreateAsync(FileInfoDTO[] files, string directory, Action<string> disposeLog = null)
		{
			TemporaryFileExport export = new TemporaryFileExport(files, directory, disposeLog);
			await export.CopyFilesAsync();
			return export;
		}

		private TemporaryFileExport(FileInfoDTO[] file_infos, string current_directory, Action<string> disposeLog)
		{
			files = file_infos;
			// A new GUID folder name keeps separate exports in one parent directory from
			// colliding.
			directoryPath = Path.Combine(current_directory, Guid.NewGuid().ToString("D"));
			this.disposeLog = disposeLog;
			Directory.CreateDirectory(directoryPath);
		}

		private async Task CopyFilesAsync()
		{
			foreach (FileInfoDTO file_info in files)
			{
				string path = GetTargetPath(file_info.RelativePath);
				// Creates any subfolders that the relative path names before the file is opened.
				new FileInfo(path).Directory.Create();
				using (FileStream output = File.OpenWrite(path))
				{
					using (Stream input = await file_info.OpenReadAsync())
					{
						input.CopyTo(output);
					}
				}
			}
		}

		/// <summary>
		/// Resolves the relative path under the export directory and throws when the result escapes
		/// it. For example, "..\x.txt" resolves to a sibling of the export folder and is rejected.
		/// The trailing separator on the prefix stops a sibling such as "&lt;guid&gt;-other" from
		/// passing the check.
		/// </summary>
		private string GetTargetPath(string relativePath)
		{
			string basePath = Path.GetFullPath(Csv.FolderAccessChecker.NormalizePath(directoryPath));
			string fullPath = Path.GetFullPath(Path.Combine(basePath, Csv.FolderAccessChecker.NormalizePath(relativePath)));
			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("File path '" + relativePath + "' lies outside the export directory.");
			}
			return fullPath;
		}

		public string DirectoryPath
		{
			get
			{
				return directoryPath;
			}
		}

		public void Dispose()
		{
			if (disposeLog != null)
			{
				disposeLog("Deleting directory '" + directoryPath + "'...");
			}
			// A failed delete is logged and not rethrown, and the "Deleted" message is still
			// written afterwards.
			try
			{
				Directory.Delete(directoryPath, true);
			}
			catch (Exception ex)
			{
				if (disposeLog != null)
				{
					disposeLog("    Exception deleting directory '" + directoryPath + "': " + ex.ToString());
				}
			}
			if (disposeLog != null)
			{
				disposeLog("Deleted directory '" + directoryPath + "'");
			}
		}
	}
}
