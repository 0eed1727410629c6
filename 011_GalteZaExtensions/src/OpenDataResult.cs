using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines the result of opening data for this importer.
	/// </summary>
	public class OpenDataResult
	{
		#region Public properties
		/// <summary>
		/// Gets/sets the GridDataRecord instance if successfully opened.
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
		#endregion

		#region Public static methods to create results
		/// <summary>
		/// Signals that the data operation was successful.
		/// </summary>
		/// <param name="records">Grid data records that will return the data.</param>
		/// <returns>OpenDataResult instance that represents a successful operation.</returns>
		public static OpenDataResult Succeeded(IGridDataRecords records) => new OpenDataResult { Records = records, Result = GridDataOperationResult.Succeeded, Message = null };
		/// <summary>
		/// Signals that the data operation has failed.
		/// </summary>
		/// <param name="failureMessage">Reason for the failure.</param>
		/// <returns>OpenDataResult instance that represents a failed operation.</returns>
		public static OpenDataResult Failed(string failureMessage) => new OpenDataResult { Records = null, Result = GridDataOperationResult.Failed, Message = failureMessage };
		/// <summary>
		/// Signals that the data operation should be tried again at a later time.
		/// </summary>
		/// <param name="notReadyMessage">The message describing why the data was not ready (edge data may need to be deactivated first).</param>
		/// <returns>OpenDataResult instance that represents a data not ready operation.</returns>
		public static OpenDataResult DataNotReady(string notReadyMessage) => new OpenDataResult { Records = null, Result = GridDataOperationResult.DataNotReady, Message = notReadyMessage };
		#endregion
	}
}
