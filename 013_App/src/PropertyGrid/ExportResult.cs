using System;

namespace PropertyGrid
{
	/// <summary>
	/// The outcome of exporting a table, a log or a whole model's bindings: whether the export ran to
	/// its end, the message it left, whether it was cancelled and whether data was exported.
	/// </summary>
	internal sealed class ExportResult : GalteZa.IDataExportResult
	{
		/// <summary>
		/// The export ran to its end without exporting anything that needs reporting.
		/// </summary>
		public static readonly ExportResult Skipped = new ExportResult(true, null, null, false, false);

		/// <summary>
		/// The export was not done (no binding, or exporting is not enabled).
		/// </summary>
		public static readonly ExportResult NotExported = new ExportResult(false, null, null, false, false);

		/// <summary>
		/// The export was cancelled.
		/// </summary>
		public static readonly ExportResult Aborted = new ExportResult(false, null, null, true, false);

		public static ExportResult CmY => Skipped;

		public static ExportResult Cmx => Aborted;

		private readonly bool succeeded;

		/// <summary>
		/// No caller passes an error yet; the message carries what went wrong.
		/// </summary>
		public ExportResult(bool complete, string message, Exception error, bool cancelled, bool succeeded)
		{
			Complete = complete;
			Message = message;
			Cancelled = cancelled;
			this.succeeded = succeeded;
		}

		/// <summary>
		/// An export that was not a candidate: complete or not as given, with no message.
		/// </summary>
		public ExportResult(bool complete) : this(complete, null, null, false, false)
		{
		}

		public bool Complete { get; }

		public string Message { get; }

		public bool Cancelled { get; }

		public bool Succeeded()
		{
			return succeeded;
		}

		/// <summary>
		/// An export that stopped with an error; the message says why.
		/// </summary>
		public static ExportResult Failure(string message)
		{
			return new ExportResult(false, message, null, false, false);
		}
	}
}
