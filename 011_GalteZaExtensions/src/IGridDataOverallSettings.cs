using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The values of an importer's or exporter's settings: overall and per table.
	/// </summary>
	public interface IGridDataOverallSettings
	{
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
		INamedDorvetecCollection<IGridDataSettings> GridDataSettings { get; }
	}
}
