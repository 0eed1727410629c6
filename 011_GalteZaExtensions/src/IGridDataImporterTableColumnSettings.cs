using GalteZa;
using GalteZa.Graphics;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Represents settings for a specific table's column.
	/// </summary>
	public interface IGridDataImporterTableColumnSettings
	{
		/// <summary>
		/// Gets the name of the column that has these settings.
		/// </summary>
		string ColumnName { get; }

		/// <summary>
		/// Additional properties associated with this column.
		/// </summary>
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
	}
}
