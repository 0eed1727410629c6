/*
 * Writes timestamped log lines either to a TextWriter or, when none is held, to
 * System.Diagnostics.Trace. A logger comes from an implicit TextWriter conversion or from
 * ForTrace, and the writer it holds decides the destination for every call. Each level method puts
 * a UTC time before the message. It formats with args only when some are given, so a message
 * without args is written literally even if it contains braces. Exception text is not written to
 * either destination; it goes only to the optional ExceptionLogAction callback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CydaTec
{
	public class Logger
	{
		/// <summary>
		/// Null means every level method sends its output to Trace; the field is set once in the
		/// constructor.
		/// </summary>
		private readonly TextWriter _writer;
		private Logger(TextWriter writer)
		{
			_writer = writer;
		}

		/// <summary>
		/// Lets a TextWriter be assigned where a Logger is expected; a null writer yields a logger
		/// that uses Trace, the same as ForTrace.
		/// </summary>
		public static implicit operator Logger(TextWriter writer)
		{
			return new Logger(writer);
		}

		/// <summary>
		/// Callback for logging exceptions
		/// </summary>
		public Action<string> ExceptionLogAction { get; set; }

		/// <summary>
		/// Does nothing when no callback is set; the string is passed on unchanged, without a
		/// timestamp.
		/// </summary>
		public void LogException(string e)
		{
			ExceptionLogAction?.Invoke(e);
		}

		public static readonly Logger ForTrace = new Logger(null);

        /// <summary>
        /// Example: the message "started" logged at 14:03:07.250 UTC becomes "[14:03:07.250]
        /// started".
        /// </summary>
        private static string WithTimestamp(string s) => $"[{DateTime.UtcNow:HH:mm:ss.fff}] {s}";

		public void Information(string format, params object[] args)
		{
            // Information does not call Trace.Flush, unlike Warning and Error.
            if (_writer == null)
			{
				if (args == null || args.Length == 0)
				{
					Trace.TraceInformation(WithTimestamp(format));
				}
				else
				{
					Trace.TraceInformation(WithTimestamp(format), args);
				}
			}
			else
			{
				if (args == null || args.Length == 0)
				{
					_writer.WriteLine(WithTimestamp(format));
				}
				else
				{
					_writer.WriteLine(WithTimestamp(format), args);
				}
			}
		}

		public void Warning(string format, params object[] args)
		{
            if (_writer == null)
			{
				if (args == null || args.Length == 0)
				{
					Trace.TraceWarning(WithTimestamp(format));
				}
				else
				{
					Trace.TraceWarning(WithTimestamp(format), args);
				}
				// Flushing pushes the warning out to the Trace listeners straight away.
				Trace.Flush();
			}
			else
			{
				if (args == null || args.Length == 0)
				{
					_writer.WriteLine(WithTimestamp(format));
				}
				else
				{
					_writer.WriteLine(WithTimestamp(format), args);
				}
			}
		}

		public void Error(string format, params object[] args)
		{
			if (_writer == null)
			{
				if (args == null || args.Length == 0)
				{
					Trace.TraceError(WithTimestamp(format));
				}
				else
				{
					Trace.TraceError(WithTimestamp(format), args);
				}
				Trace.Flush();
			}
			else
			{
				if (args == null || args.Length == 0)
				{
					_writer.WriteLine(WithTimestamp(format));
				}
				else
				{
					_writer.WriteLine(WithTimestamp(format), args);
				}
			}
		}

		/// <summary>
		/// Callers built without the DEBUG symbol have their calls to this method removed at
		/// compile time, so the arguments are not even evaluated there.
		/// </summary>
		[Conditional("DEBUG")]
		public void Debug(string format, params object[] args)
		{
			Information(format, args);
		}

		/// <summary>
		/// Trace output stays synchronous and only writer output is awaited. With args the text is
		/// formatted first with string.Format, because WriteLineAsync takes only a finished string
		/// here.
		/// </summary>
		public async Task InformationAsync(string format, params object[] args)
		{
            if (_writer == null)
            {
                if (args == null || args.Length == 0)
                {
                    Trace.TraceInformation(WithTimestamp(format));
                }
                else
                {
                    Trace.TraceInformation(WithTimestamp(format), args);
                }
            }
			else if (args == null || args.Length == 0)
			{
                await _writer.WriteLineAsync(WithTimestamp(format));
			}
			else
			{
				await _writer.WriteLineAsync(string.Format(WithTimestamp(format), args));
			}
		}

		public async Task WarningAsync(string format, params object[] args)
		{
            if (_writer == null)
			{
				if (args == null || args.Length == 0)
				{
					Trace.TraceWarning(WithTimestamp(format));
				}
				else
				{
					Trace.TraceWarning(WithTimestamp(format), args);
				}
				Trace.Flush();
			}
			else if (args == null || args.Length == 0)
			{
                await _writer.WriteLineAsync(WithTimestamp(format));
			}
			else
			{
				await _writer.WriteLineAsync(string.Format(WithTimestamp(format), args));
			}
		}

		public async Task ErrorAsync(string format, params object[] args)
		{
            if (_writer == null)
			{
				if (args == null || args.Length == 0)
				{
					Trace.TraceError(WithTimestamp(format));
				}
				else
				{
					Trace.TraceError(WithTimestamp(format), args);
				}
				Trace.Flush();
			}
			else if (args == null || args.Length == 0)
			{
                await _writer.WriteLineAsync(WithTimestamp(format));
			}
			else
			{
				await _writer.WriteLineAsync(string.Format(WithTimestamp(format), args));
			}
		}
	}
}
