namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines the result of opening data for an importer.
	/// </summary>
	public class OpenImportDataResult
	{
		/// <summary>
		/// The records read, if the data was opened.
		/// </summary>
		public IGridDataRecords Records { get; set; }
		/// <summary>
		/// The result of the data operation: success, failure, data not ready.
		/// </summary>
		public GridDataOperationResult Result { get; set; }
		/// <summary>
		/// The reason for the failure.
		/// </summary>
		public string Message { get; set; }
		/// <summary>
		/// How the records are indexed in time, when they are.
		/// </summary>
		public TimeIndexedGridDataInfo TimeIndexedGridDataInfo { get; set; }

		public static OpenImportDataResult Succeeded(IGridDataRecords records) => new OpenImportDataResult { Records = records, Result = GridDataOperationResult.Success };
		public static OpenImportDataResult Failed(string failureMessage) => new OpenImportDataResult { Result = GridDataOperationResult.Failure, Message = failureMessage };
	}
}
