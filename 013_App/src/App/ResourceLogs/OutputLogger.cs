/*
 * Collects text from an experiment runner's debug, results and automation-script events into three
 * line buffers: one for imports, one for exports and one for everything else. It exposes whichever
 * buffer matches the selected content type. Each handler turns its message into timestamped lines
 * and pairs them with a target buffer in a PendingWrite. Writes arriving on the thread that built
 * the logger are applied at once. Others are queued and posted to that thread's synchronization
 * context, and queued writes are drained before any new one, so lines keep their arrival order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AddInContexts;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using Humanizer;
using Humanizer.Localisation;
using Dorvetec.Subdermal;
using App.Support2;

namespace App.ResourceLogs
{
	internal class OutputLogger : IDisposable
	{
		private readonly ProjectController projectController;

		private readonly ExperimentRunner outputSource;

		/// <summary>
		/// Capacity passed to each of the three line buffers.
		/// </summary>
		private const int BufferSize = 500;

		private OutputContentType contentType;

		public EventHandler<OutputChangedEventArgs> ContentTypeChanged;

		/// <summary>
		/// Set while a drain callback is posted but not yet run; guarded by pendingLock so at most
		/// one post is outstanding.
		/// </summary>
		private bool hasPendingWrites;

		/// <summary>
		/// One stopwatch times both import and export runs: a Default message restarts it and a
		/// CSharp message stops it.
		/// </summary>
		private readonly Stopwatch stopwatch = new Stopwatch();

		/// <summary>
		/// Captured on the constructing thread; writes from other threads are marshalled back to
		/// it.
		/// </summary>
		private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

		private readonly object pendingLock = new object();

		private readonly List<PendingWrite> pendingWrites = new List<PendingWrite>();

		private readonly object bufferLock = new object();

		protected readonly RingBuffer<string> importLines = new RingBuffer<string>(BufferSize);

		protected readonly RingBuffer<string> exportLines = new RingBuffer<string>(BufferSize);

		protected readonly RingBuffer<string> otherLines = new RingBuffer<string>(BufferSize);

		public string Title => "Output - " + GetShortenedOutputName(ContentType);

		public OutputContentType ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				// The old buffer is looked up before the field changes so the event can report
				// both lists.
				IBindingList previous = GetBufferFromType(contentType);
				contentType = value;
				ContentTypeChanged?.Invoke(this, new OutputChangedEventArgs(previous, GetBufferFromType(contentType)));
			}
		}

		internal string CurrentDisplayName
		{
			get
			{
				return GetShortenedOutputName(ContentType);
			}
		}

		public RingBuffer<string> CurrentLines
		{
			get
			{
				return GetBufferFromType(ContentType);
			}
		}

		internal static string[] ContentTypeNames
		{
			get
			{
				return Enum.GetValues(typeof(OutputContentType)).Cast<OutputContentType>().Select(GetShortenedOutputName)
					.ToArray();
			}
		}

		public OutputLogger(ProjectController p_Parent, ExperimentRunner outputManager)
		{
			projectController = p_Parent;
			outputSource = outputManager;
			outputSource.DebugModelOutputEvent += OutputManager_DebugOutputEvent;
			outputSource.ResultsModelOutputEvent += OutputManager_ResultsOutputEvent;
			outputSource.AutomationScriptLogEvent += OutputManager_AutomationScriptEvent;
		}

		private static string GetShortenedOutputName(OutputContentType contentType)
		{
			// Puts a space before each run of capitals or digits, then trims the leading one:
			// "DataExports" becomes "Data Exports".
			return Regex.Replace(contentType.ToString(), "([A-Z0-9]+)", " $1", RegexOptions.None, TimeSpan.FromSeconds(2.0)).Trim();
		}

		internal static OutputContentType ParseContentType(string p_Name)
		{
			// Removing spaces reverses GetShortenedOutputName; a name matching no member makes
			// Enum.Parse throw.
			p_Name = p_Name.Replace(" ", string.Empty);
			return (OutputContentType)Enum.Parse(typeof(OutputContentType), p_Name);
		}

		private RingBuffer<string> GetBufferFromType(OutputContentType type)
		{
			// Only the two data types have their own buffer; every other content type shares
			// otherLines.
			return type switch
			{
				OutputContentType.DataImports => importLines, 
				OutputContentType.DataExports => exportLines, 
				_ => otherLines, 
			};
		}

		public void ClearCurrentLines()
		{
			GetBufferFromType(ContentType).Clear();
		}

		public void SaveLog()
		{
			// The default file name is the enum name plus "Log", such as "DataImportsLog"; a null
			// dialog result writes nothing.
			if (projectController.GetHostWindow().GetSaveFileName(FileDialogMode.Option14, $"{ContentType}Log", FileFilterKind.Option0) is { } fileName)
			{
				using TextWriter textWriter = new StreamWriter(fileName);
				foreach (string item in CurrentLines)
				{
					textWriter.WriteLine(item);
				}
			}
		}

		private void HandleChangedThreadSafe(PendingWrite p_Event)
		{
			// With no captured context, or when already on it, the write is applied directly,
			// still under pendingLock so it cannot interleave with a drain.
			if (syncContext == null || syncContext == SynchronizationContext.Current)
			{
				lock (pendingLock)
				{
					HandleChanged(p_Event);
					return;
				}
			}
			lock (pendingLock)
			{
				pendingWrites.Add(p_Event);
				// Only the first queued write posts a drain; later ones join the list until it
				// runs.
				if (!hasPendingWrites)
				{
					hasPendingWrites = true;
					syncContext.Post(SafelyProcessPendingChanges, null);
				}
			}
		}

		private void HandleChanged(PendingWrite p_Event)
		{
			// Earlier queued writes go in first so this one does not jump ahead of them.
			ProcessPendingChanges();
			lock (bufferLock)
			{
				string[] lines = p_Event.Lines;
				foreach (string item in lines)
				{
					p_Event.Target.Add(item);
				}
			}
		}

		private void ProcessPendingChanges()
		{
			if (!hasPendingWrites)
			{
				return;
			}
			// Cleared before the loop so the nested ProcessPendingChanges call inside each
			// HandleChanged returns at once.
			hasPendingWrites = false;
			PendingWrite[] source = pendingWrites.ToArray();
			pendingWrites.Clear();
			PendingWrite[] array = source.ToArray();
			foreach (PendingWrite p_Event in array)
			{
				HandleChanged(p_Event);
			}
		}

		private void OutputManager_DebugOutputEvent(object sender, StatusMessageEventArgs e)
		{
			// A CSharp message ends a model run: the elapsed time is logged in its largest unit,
			// so 90 seconds reads as "1 minute".
			if (e.MessageType == ScriptLanguage.CSharp)
			{
				stopwatch.Stop();
				HandleChangedThreadSafe(new PendingWrite(new string[1] { string.Format(LocalizedStrings.ModelRunCompletionTimeFormat, stopwatch.Elapsed.Humanize(1, null, TimeUnit.Week, TimeUnit.Millisecond)) }, importLines));
				return;
			}
			if (e.MessageType == ScriptLanguage.Default)
			{
				stopwatch.Restart();
				// A Default message starts a run: a blank-line separator entry is added when the
				// buffer already has more than one line, and the message itself is still logged
				// below.
				if (importLines.Count > 1)
				{
					HandleChangedThreadSafe(new PendingWrite(new string[1] { "\n\n\n" }, importLines));
				}
			}
			// Continuation lines get a tab, carriage returns are removed, and trimming drops a
			// trailing newline, so "a\r\nb" becomes the entries "[time] a" and "\tb".
			string[] lines = $"[{DateTime.Now:t}] {e.Output}".Replace("\n", "\n\t").Replace("\r", string.Empty).Trim()
				.Split('\n');
			HandleChangedThreadSafe(new PendingWrite(lines, importLines));
		}

		private void OutputManager_ResultsOutputEvent(object sender, StatusMessageEventArgs e)
		{
			if (e.MessageType == ScriptLanguage.CSharp)
			{
				stopwatch.Stop();
				// A CSharp message carrying text skips the timing line and is logged like any
				// other.
				if (string.IsNullOrEmpty(e.Output))
				{
					HandleChangedThreadSafe(new PendingWrite(new string[1] { string.Format(LocalizedStrings.ModelExportTimeFormat, stopwatch.Elapsed.Humanize(1, null, TimeUnit.Week, TimeUnit.Millisecond)) }, exportLines));
					return;
				}
			}
			else if (e.MessageType == ScriptLanguage.Default)
			{
				stopwatch.Restart();
				if (exportLines.Count > 1)
				{
					HandleChangedThreadSafe(new PendingWrite(new string[1] { "\n\n\n" }, exportLines));
				}
			}
			string[] lines = $"[{DateTime.Now:t}] {e.Output}".Replace("\n", "\n\t").Replace("\r", string.Empty).Trim()
				.Split('\n');
			HandleChangedThreadSafe(new PendingWrite(lines, exportLines));
		}

		private void OutputManager_AutomationScriptEvent(object sender, StringEventArgs e)
		{
			string text = e.Message;
			// If the pattern times out after two seconds, the message is kept as received.
			try
			{
				// Strips bracketed runs of digits, colons and dots plus following whitespace, such
				// as "[12:00:01.5] ", so only the local short-time stamp remains.
				text = Regex.Replace(text, "\\[[\\d:.]*\\]\\s*", string.Empty, RegexOptions.None, TimeSpan.FromSeconds(2.0));
			}
			catch (RegexMatchTimeoutException)
			{
			}
			text = $"[{DateTime.Now:t}] {text}";
			string[] lines = text.Replace("\n", "\n\t").Replace("\r", string.Empty).Trim()
				.Split('\n');
			HandleChangedThreadSafe(new PendingWrite(lines, otherLines));
		}

		public void Dispose()
		{
			// Only detaches handlers; the buffers keep their lines.
			outputSource.DebugModelOutputEvent -= OutputManager_DebugOutputEvent;
			outputSource.ResultsModelOutputEvent -= OutputManager_ResultsOutputEvent;
			outputSource.AutomationScriptLogEvent -= OutputManager_AutomationScriptEvent;
		}

		private void SafelyProcessPendingChanges(object p_Status)
		{
			// Runs on the captured context through Post and takes the same lock as direct writes.
			lock (pendingLock)
			{
				ProcessPendingChanges();
			}
		}

		/// <summary>
		/// Binds lines to the buffer chosen when the event fired, so a queued write still lands in
		/// the right buffer.
		/// </summary>
		private readonly struct PendingWrite
		{
			internal readonly string[] Lines;

			internal readonly RingBuffer<string> Target;

			public PendingWrite(string[] lines, RingBuffer<string> target)
			{
				Lines = lines;
				Target = target;
			}
		}
	}
}
