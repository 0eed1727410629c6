/*
 * Builds a data file name: if the folder just above the last segment of a backslash-separated path
 * is a GUID, that GUID is used, otherwise the table name is used.
 */
namespace App.Reports
{
	using System;
	
	internal static class DataFileNaming
	{
		public static string GetDataFileName(string path, string tableName)
		{
			string[] segments = path.Split(new char[] { '\\' });
			Guid id;
			// For example, "a\3f2504e0-4f89-11d3-9a0c-0305e82c3301\b" gives
			// "3f2504e0-4f89-11d3-9a0c-0305e82c3301.data", while "Flow Rate" gives
			// "TableValues_Flow_Rate.data".
			if (segments.Length > 1 && Guid.TryParse(segments[segments.Length - 2], out id))
			{
				return id.ToString() + ".data";
			}
			return "TableValues_" + tableName.Replace(' ', '_') + ".data";
		}
	}
}
