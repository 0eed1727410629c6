/*
 * Manages .sqlite temp files; Create builds an instance and deletes stale files before returning
 * it.
 */
namespace App.Elements;

internal class SqliteTempFiles : global::App.Tables.Columns.ExtensionTempFileLock
{
	protected SqliteTempFiles(string tempDir = null) : base("SqliteFiles", ".sqlite", tempDir)
	{
	}

	public static SqliteTempFiles Create(string tempDir = null)
	{
		SqliteTempFiles tempFiles = new SqliteTempFiles(tempDir);
		tempFiles.DeleteStaleFiles();
		return tempFiles;
	}
}
