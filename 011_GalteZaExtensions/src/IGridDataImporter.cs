using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Imports grid data into model tables.
	/// </summary>
	public interface IGridDataImporter : IDisposable
	{
		OpenImportDataResult OpenData(IGridDataOpenImportDataContext openContext);
		string GetDataSummary(IGridDataSummaryContext context);
	}
}
