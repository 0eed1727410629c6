using System;
using System.Diagnostics;

namespace ScriptHost;


internal static class TableFileNaming
{
	/// <summary>
	/// Locates the matching '.data' file that represents the specified data table
	/// </summary>
	public static string BuildDataFileName( string tableModelPath, string tableName)
	{
		Debug.Assert(null != tableModelPath);

		// First look for file with same base name as the DataTable model file. Should be the valid file for download
		var splitTextNames = tableModelPath.Split(@"\");
		// Only the second-to-last path segment is checked, so a model stored in a GUID-named
		// folder gives "<guid>.data" in lowercase, hyphenated form, whatever case the folder name
		// had.
		if (splitTextNames.Length > 1 && Guid.TryParse(splitTextNames[splitTextNames.Length - 2], out var guid))
		{
			return guid.ToString() + ".data";
		}

		// If not found, default to current (30 April 2021) naming convention
		return $"TableValues_{tableName.Replace(' ', '_')}.data";
	}
}
