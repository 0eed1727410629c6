using System.Collections.Generic;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Table records as exported, with their columns.
	/// </summary>
	public interface IGridDataExportRecords : IEnumerable<IGridDataExportRecord>
	{
		IEnumerable<IGridDataExportColumnInfo> Columns { get; }
	}
}
