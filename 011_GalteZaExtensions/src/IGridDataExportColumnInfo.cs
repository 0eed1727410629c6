using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// One exported column.
	/// </summary>
	public interface IGridDataExportColumnInfo
	{
		string Name { get; }
		string DisplayName { get; }
		Type Type { get; }
		GridDataExportColumnType ColumnType { get; }
		bool IsKey { get; }
		string DefaultString { get; }
		object DefaultValue { get; }
	}
}
