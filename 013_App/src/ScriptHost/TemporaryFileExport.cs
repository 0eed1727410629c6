/*
 * Copies a set of files into a new, uniquely named subdirectory of a temp folder and deletes that
 * subdirectory when disposed. CreateAsync is the only way to build an instance: the private
 * constructor creates the directory, and the copy finishes before the instance is returned. Each
 * file is written at its relative path under that directory, and any folders it needs are created
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrideLin.DTO;
using Csv;

namespace ScriptHost;


/// <summary>
/// Copies all files to a temp directory; deletes the directory when disposed
/// </summary>
internal class TemporaryFileExport : IDisposable
{
	private readonly FileInfoDTO[] files;
	private readonly string directory;
	private readonly Action<string> disposeLog;

	public static async Task<TemporaryFileExport> CreateAsync( FileInfoDTO[] fileInfos, string tempDir, Action<string> disposeLog = null)
	{
		var deleter = new TemporaryFileExport( fileInfos, tempDir, disposeLog );
		await deleter.CopyFilesAsync();
		return deleter;
	}

	private TemporaryFileExport( FileInfoDTO[] fileInfos, string tempDir, Action<string> disposeLog  )
	{
		this.files = fileInfos;
		// A new GUID in "D" format gives each export its own folder.
		this.directory = System.IO.Path.Combine( tempDir, Guid.NewGuid().ToString( "D" ) );
		this.disposeLog = disposeLog;

		Directory.CreateDirectory( this.directory);
	}

	private async Task CopyFilesAsync()
	{
		foreach (var fileInfo in this.files)
		{     
			var fullName = Path.Combine( FolderAccessChecker.NormalizePath( this.directory ), FolderAccessChecker.NormalizePath( fileInfo.RelativePath ) );
			new FileInfo( fullName ).Directory.Create();
			using var dest = File.OpenWrite( fullName );
			using var source = await fileInfo.OpenReadAsync();
			source.CopyTo( dest );
		}
	}

	/// <returns>Name of temporary directory containing copy of all the files</returns>
	public string DirectoryPath => this.directory;

	public void Dispose()
	{
		this.disposeLog?.Invoke($"Deleting directory '{ this.directory }'...");
		try
		{
			// The recursive delete also removes the copied files; any failure is logged instead of
			// thrown.
			Directory.Delete(this.directory, true);
		}
		catch (Exception e)
		{
			this.disposeLog?.Invoke($"    Exception deleting directory '{this.directory}': {e}");
		}
		this.disposeLog?.Invoke($"Deleted directory '{this.directory}'");
	}
}
