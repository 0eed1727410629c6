using App.Services;

namespace App.Tables.Columns
{
	/// <summary>
	/// A log that writes each message somewhere: a kind of log says where (LogMessage); a
	/// formatted message is formatted first, and an error message goes the same way unless the
	/// kind of log keeps errors apart.
	/// </summary>
	internal abstract class Logger : ILogger, global::Resources.ILogSink
	{
		public abstract void LogMessage(string message);

		public virtual void LogMessage(string message, params object[] objs)
		{
			LogMessage(string.Format(message, objs));
		}

		public virtual void LogErrorMessage(string message)
		{
			LogMessage(message);
		}
	}
}
