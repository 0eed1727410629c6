namespace GalteZa.Extensions
{
	/// <summary>
	/// Exports grid data from model tables and logs.
	/// </summary>
	public interface IGridDataExporter
	{
		OpenExportDataResult OpenData(IGridDataOpenExportDataContext openContext);
		string GetDataSummary(IGridDataSummaryContext context);
	}
}
