namespace GalteZa.Extensions
{
	/// <summary>
	/// The result of a grid data operation: success, failure, or data not ready (to be tried again later).
	/// Succeeded and Failed are other names of Success and Failure.
	/// </summary>
	public enum GridDataOperationResult
	{
		Success,
		Failure,
		DataNotReady,
		Succeeded = Success,
		Failed = Failure
	}
}
