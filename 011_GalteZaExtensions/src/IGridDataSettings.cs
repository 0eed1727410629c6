using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The setting values for one table, and for its columns.
	/// </summary>
	public interface IGridDataSettings
	{
		string GridDataName { get; }
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
		INamedDorvetecCollection<IGridDataColumnSettings> ColumnSettings { get; }
	}
}
