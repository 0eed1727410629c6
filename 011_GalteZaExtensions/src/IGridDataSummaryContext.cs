using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// What an importer needs to summarise its binding of one table.
	/// </summary>
	public interface IGridDataSummaryContext
	{
		IGridDataOverallSettings Settings { get; }
		string GridDataName { get; }
		IFileServices FileServices { get; }
	}
}
