using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// What an exporter needs to export the records of one table or log.
	/// </summary>
	public interface IGridDataOpenExportDataContext
	{
		IGridDataExportRecords Records { get; }
		IGridDataOverallSettings Settings { get; }
		GridDataExportType GridDataType { get; }
		TableExportReason Reason { get; }
		string GridDataName { get; }
		string ProjectFileName { get; }
		/// <summary>A cache kept while the project is open.</summary>
		IAddInDataCache Cache { get; }
		/// <summary>A cache kept for this export session.</summary>
		IAddInDataCache SessionCache { get; }
		IFileServices FileServices { get; }
		/// <summary>The replication the records come from, or null outside an experiment.</summary>
		IGridDataOpenExportReplicationContext ReplicationContext { get; }
	}
}
