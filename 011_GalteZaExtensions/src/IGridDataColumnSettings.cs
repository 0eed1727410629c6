using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The setting values for one column.
	/// </summary>
	public interface IGridDataColumnSettings
	{
		string ColumnName { get; }
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
	}
}
