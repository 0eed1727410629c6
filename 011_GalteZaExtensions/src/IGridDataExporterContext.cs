namespace GalteZa.Extensions
{
	/// <summary>
	/// The context a grid data exporter is created in.
	/// </summary>
	public interface IGridDataExporterContext
	{
	}
}
