namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines the result of exporting data.
	/// </summary>
	public class OpenExportDataResult
	{
		/// <summary>The result of the data operation: success, failure, data not ready.</summary>
		public GridDataOperationResult Result { get; set; }
		/// <summary>The reason for the failure.</summary>
		public string Message { get; set; }
	}
}
