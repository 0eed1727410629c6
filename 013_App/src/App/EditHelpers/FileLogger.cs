/*
 * Writes a plain-text log file and feeds it with messages from anywhere in the process. The
 * constructor opens the file at the given path, writes a header describing the runtime, OS,
 * culture, special folders and two runtime switches, and then adds a trace listener so Trace
 * output is logged too. LogMessage writes at once when called on the synchronization context
 * captured at construction (or set later with SetSyncContext). From any other context it queues
 * the message under a lock and posts a Flush to that context, which writes the queued messages
 * there. Each line carries the time and the process's private memory in megabytes, which is read
 * at most about once per second. After any write failure the writer is dropped and logging stops
 * without throwing.
 */
namespace App.EditHelpers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using App.ResourceLocations;

	internal class FileLogger : App.Tables.Columns.Logger, IDisposable
	{
		/// <summary>
		/// GetMemoryUsage reuses its cached value until this much time has passed, which limits how
		/// often Process.GetCurrentProcess is queried.
		/// </summary>
		private static readonly TimeSpan MemoryUsageRefreshInterval = TimeSpan.FromSeconds(1);
		private TextWriter traceFile;
		/// <summary>
		/// The "home" context: LogMessage compares it by reference with the caller's current
		/// context to choose between writing directly and queuing.
		/// </summary>
		private SynchronizationContext context;
		private long? lastMemoryUsage;
		private DateTime lastMemoryUsageFetchTime = DateTime.MinValue;
		private readonly object syncLock = new object();
		/// <summary>
		/// Holds messages from other contexts until Flush drains them. It is only touched under
		/// syncLock.
		/// </summary>
		private readonly List<string> queuedMessages = new List<string>();

		public FileLogger(string path)
		{
			// If opening the file or writing the header throws, traceFile is left null so every
			// later Write is skipped. The trace listener is added only when everything before it
			// succeeded.
			try
			{
				context = SynchronizationContext.Current;

				traceFile = new StreamWriter(path);
				traceFile.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));

				traceFile.WriteLine("Dorvetec Version: {0}", GetType().Assembly.GetName().Version?.ToString() ?? "Unknown version");
				traceFile.WriteLine(".NET Version: {0}", Environment.Version);
				traceFile.WriteLine("Dorvetec is 64 bit: {0}", Environment.Is64BitProcess);

				traceFile.WriteLine("Processor count: {0}", Environment.ProcessorCount);
				traceFile.WriteLine("OS Version: {0}", Environment.OSVersion);
				traceFile.WriteLine("OS is 64 bit: {0}", Environment.Is64BitOperatingSystem);

				traceFile.WriteLine("Culture: {0}", CultureInfo.CurrentCulture.Name);
				traceFile.WriteLine("MyDocuments: {0}", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
				traceFile.WriteLine("CommonDocuments: {0}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
				traceFile.WriteLine("ApplicationData: {0}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
				traceFile.WriteLine("CommonApplicationData: {0}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
				traceFile.WriteLine("LocalApplicationData: {0}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				traceFile.WriteLine("GetTempPath(): {0}", Path.GetTempPath());
				traceFile.WriteLine("Dorvetec temp path for 'test': {0}", global::App.OwnerGantt.TempFolder.Default.GetPath("test"));
				traceFile.WriteLine("Switch.System.IO.UseLegacyPathHandling: '{0}'", GetRuntimeSwitch("Switch.System.IO.UseLegacyPathHandling"));
				traceFile.WriteLine("Switch.System.IO.BlockLongPaths: '{0}'", GetRuntimeSwitch("Switch.System.IO.BlockLongPaths"));

				// Track if the process is running under a compatibility layer. This has performance impacts,
				// but can be quite non-obvious.
				var layerVariable = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
				if (!string.IsNullOrWhiteSpace(layerVariable))
				{
					traceFile.WriteLine("WARNING: One or more compatibility flags have been set. They may affect performance: " + layerVariable);
				}

				// From here on, Trace.Write and Trace.WriteLine calls reach LogMessage with a
				// "[TRACE] " prefix, so they follow the same direct-or-queued path.
				Trace.Listeners.Add(new TraceRedirector(this));
			}
			catch
			{
				traceFile = null;
			}
		}

		private class TraceRedirector : TraceListener
		{
			private readonly FileLogger parent;
			public TraceRedirector(FileLogger parent)
			{
				this.parent = parent;
			}

			public override void Write(string msg)
			{
				parent.LogMessage($"[TRACE] {msg}");
			}

			public override void WriteLine(string msg)
			{
				parent.LogMessage($"[TRACE] {msg}");
			}
		}

		public override void LogMessage(string message)
		{
			if (context == SynchronizationContext.Current)
			{
				Write(message, GetMemoryUsage());
			}
			else
			{
				lock (syncLock)
				{
					queuedMessages.Add(message);
					// Only the message that turns an empty queue into one entry posts a callback.
					// Later messages ride on that pending Flush, which takes everything queued by
					// the time it runs. For example, three messages from a worker thread cause one
					// Post and one Flush that writes all three.
					if (queuedMessages.Count == 1)
					{
						context?.Post(MessageCallback, null);
					}
				}
			}
		}

		/// <summary>
		/// Changes which context counts as home for later LogMessage calls. Messages already queued
		/// still wait for a Flush posted to the previous context.
		/// </summary>
		internal void SetSyncContext(SynchronizationContext value)
		{
			context = value;
		}

		internal static bool? GetRuntimeSwitch(string name)
		{
			if (AppContext.TryGetSwitch(name, out bool isEnabled))
			{
				return isEnabled;
			}

			return null;
		}

		private void MessageCallback(object state)
		{
			Flush();
		}

		private long GetMemoryUsage()
		{
			// Refreshes on the first call, or once the cached value is more than
			// MemoryUsageRefreshInterval old.
			if (!lastMemoryUsage.HasValue || (DateTime.Now - lastMemoryUsageFetchTime) > MemoryUsageRefreshInterval)
			{
				lastMemoryUsage = Process.GetCurrentProcess().PrivateMemorySize64;
				lastMemoryUsageFetchTime = DateTime.Now;
			}

			return lastMemoryUsage.Value;
		}

		private void Flush()
		{
			string[] messages;
			lock (syncLock)
			{
				// Copies and clears the queue under the lock, then writes outside it, so threads
				// calling LogMessage are not held up by file I/O.
				messages = new string[queuedMessages.Count];
				for (int i = 0; i < messages.Length; i++)
				{
					messages[i] = queuedMessages[i];
				}

				queuedMessages.Clear();
			}

			foreach (var msg in messages)
			{
				Write(msg, GetMemoryUsage());
			}
		}

		private void Write(string message, long privateMemorySizeBytes)
		{
			if (traceFile != null)
			{
				try
				{
					// Memory is shown in whole megabytes, capped at 9999 and padded to four
					// digits. For example, 1,610,612,736 bytes / 1,048,576 = 1536, which is shown
					// as "[1536 MB]". Flushing after each line keeps the file current if the
					// process ends abruptly.
					traceFile.WriteLine($"({DateTime.Now.ToLongTimeString()}) [{Math.Min(9999, privateMemorySizeBytes / (1024 * 1024)):0000} MB] {message}");
					traceFile.Flush();
				}
				catch
				{
					// Once a write fails, every later Write sees a null traceFile and does
					// nothing.
					traceFile = null;
				}
			}
		}

		public void Dispose()
		{
			if (traceFile != null)
			{
				traceFile.Dispose();
				traceFile = null;
			}
		}
	}
}
