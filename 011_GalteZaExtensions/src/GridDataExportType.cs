namespace GalteZa.Extensions
{
	/// <summary>
	/// What is exported: a table, or a log or table.
	/// </summary>
	public enum GridDataExportType
	{
		Table,
		LogOrTable
	}
}
