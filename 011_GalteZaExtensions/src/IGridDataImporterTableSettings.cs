using GalteZa;
using GalteZa.Graphics;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Represents settings for a specific table.
	/// </summary>
	public interface IGridDataImporterTableSettings
	{
		/// <summary>
		/// Gets the name of the table that has these settings.
		/// </summary>
		string TableName { get; }

		/// <summary>
		/// Additional properties associated with this table.
		/// </summary>
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }

		/// <summary>
		/// User-defined column settings.
		/// </summary>
		INamedDorvetecCollection<IGridDataImporterTableColumnSettings> ColumnSettings { get; }

	}
}
