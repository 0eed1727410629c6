using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The records of a table of the model, read by an importer; dispose when done.
	/// </summary>
	public interface IGridDataOpenImportLocalRecordsContext : IDisposable
	{
		IGridDataExportRecords Records { get; }
	}
}
