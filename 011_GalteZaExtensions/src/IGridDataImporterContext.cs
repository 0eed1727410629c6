namespace GalteZa.Extensions
{
	/// <summary>
	/// The context a grid data importer is created in.
	/// </summary>
	public interface IGridDataImporterContext
	{
	}
}
