namespace GalteZa.Extensions
{
	/// <summary>
	/// The settings an importer or exporter defines: once overall, per table and per column.
	/// </summary>
	public interface IGridDataSchema
	{
		IAddInProperties OverallProperties { get; }
		IAddInProperties PerTableProperties { get; }
		IAddInProperties PerColumnProperties { get; }
	}
}
