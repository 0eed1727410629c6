/*
 * Imports a file by running an external console importer as a child process that writes its
 * results to a temporary zip, which is then loaded into an ImportResult. While the child runs,
 * progress lines from its standard output are parsed and handed to a ProgressDispatcher, which
 * posts them to the SynchronizationContext captured when Import starts. The calling thread waits
 * in 0.1 s slices and runs DoEventsAction between them.
 */
namespace Timeline
{
	using global::AddInRegistry;
	using global::AgentPopulations;
	using global::AgentStatistics;
	using global::App.ResourceLocations;
	using global::Containers;
	using global::Packaging2;
	using global::Presentation;
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;

	internal class ConsoleImporter : IGraphicsImporter
	{
		private readonly string inputPath;

		private readonly string additionalOptions;

		private readonly ModelContext modelContext;

		private System.Text.RegularExpressions.Regex progressRegex;

		private const string ImporterExecutableFormat = "DorvetecImporterConsole{0}.exe";

		/// <summary>
		/// Invoked on the importing thread about every 0.1 s while the child process runs; when
		/// null, nothing is called.
		/// </summary>
		private System.Action doEventsAction;

		public Action? DoEventsAction
		{
			get
			{
				return this.doEventsAction;
			}

			set
			{
				this.doEventsAction = value;
			}
		}

		public ConsoleImporter( ModelContext context, string fileName, string options )
		{
			this.modelContext = context;
			this.inputPath = fileName;
			this.additionalOptions = options;
			if ( this.additionalOptions == null )
			{
				this.additionalOptions = string.Empty;
			}
		}

		public ImportResult Import( IProgressReporter reporter )
		{
			// SynchronizationContext.Current is captured here, so Import expects a thread that has
			// one, since every progress update is posted through it.
			using ( ConsoleImporter.ProgressDispatcher dispatcher = new ConsoleImporter.ProgressDispatcher( reporter, SynchronizationContext.Current ) )
			{
				ImportResult result = ImportResult.Empty;
				string tempFile = global::App.OwnerGantt.TempFolder.Default.GetTempFileWithExtension( ".zip" );
				// CreateNew fails if the name already exists; ReadWrite sharing lets the child
				// write to the file while this handle stays open, and DeleteOnClose removes it
				// when this stream is disposed on every return path.
				using ( System.IO.FileStream fileStream = new System.IO.FileStream( tempFile, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 512, System.IO.FileOptions.DeleteOnClose ) )
				{
					// The input and output paths are each wrapped in quotes, while the options are
					// appended as given, for example /type:sketchup.
					string arguments = string.Format( "\"/input:{0}\" \"/output:{1}\" {2}", this.inputPath, tempFile, this.additionalOptions );
					string directoryName = AppDomain.CurrentDomain.BaseDirectory;
					string executableName = Environment.Is64BitOperatingSystem ? this.Get64BitExecutableName() : this.Get32BitExecutableName();
					// A 32-bit process on a 64-bit system falls back to the 32-bit executable when
					// the 64-bit one is absent; a 64-bit process gets no fallback and fails at the
					// existence check below.
					if ( Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess && !System.IO.File.Exists( System.IO.Path.Combine( directoryName, executableName ) ) )
					{
						executableName = this.Get32BitExecutableName();
					}
					string executablePath = System.IO.Path.Combine( directoryName, executableName );
					if ( !System.IO.File.Exists( executablePath ) )
					{
						result = ImportResult.WithError( $"Could not find importer executable '{executableName}' expected to be located at '{executablePath}'." );
						return result;
					}
					dispatcher.Report( "Importing...", 0.0 );
					using ( System.Diagnostics.Process process = new System.Diagnostics.Process() )
					{
						process.OutputDataReceived += delegate ( object sender, System.Diagnostics.DataReceivedEventArgs args )
						{
							// This runs on an output-reading thread, so exceptions, including a
							// regex match timeout, are logged rather than thrown.
							try
							{
								if ( args.Data != null )
								{
									// A line such as "(42.5) Reading meshes" reports the message
									// Reading meshes at 42.5; lines that do not match, or whose
									// number does not parse, are ignored.
									Match match = this.GetProgressRegex().Match( args.Data );
									if ( match.Success )
									{
										string progressText = match.Groups[ 1 ].Value;
										string message = match.Groups[ 2 ].Value;
										double progressValue = 0.0;
										if ( double.TryParse( progressText, out progressValue ) )
										{
											dispatcher.Report( message, progressValue );
										}
									}
								}
							}
							catch ( Exception ex )
							{
								Trace.TraceError( "Exception running regex and updating progress for console bridge. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace );
							}
						};
						// Output is read only when process and system bitness agree; otherwise no
						// progress lines arrive and only the initial report is seen.
						bool redirectOutput = Environment.Is64BitProcess == Environment.Is64BitOperatingSystem;
						process.StartInfo = new System.Diagnostics.ProcessStartInfo()
						{
							CreateNoWindow = true,
							UseShellExecute = false,
							RedirectStandardOutput = redirectOutput,
							FileName = executablePath,
							Arguments = arguments
						};
						process.Start();
						if ( redirectOutput )
						{
							process.BeginOutputReadLine();
						}
						Task task = Task.Factory.StartNew( delegate
						{
							process.WaitForExit();
						} );
						while ( !task.IsCompleted )
						{
							task.Wait( TimeSpan.FromSeconds( 0.1 ) );
							this.DoEventsAction?.Invoke();
						}
						if ( process.ExitCode != 0 )
						{
							result = ImportResult.WithError( $"Importer executable returned with error code '{process.ExitCode}'. Trying to import the same file again may work." );
							return result;
						}
						try
						{
							// The outer handle is still open with write access and
							// delete-on-close, so this open must share Write and Delete or it
							// fails.
							using ( System.IO.FileStream resultStream = new System.IO.FileStream( tempFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete, 512, System.IO.FileOptions.None ) )
							{
								IContainerFactory containerFactory = new ImportResultsFormat( "ImportResults" );
								if ( result.Load( resultStream, containerFactory, this.modelContext ) )
								{
									return result;
								}
							}
						}
						catch
						{
							result = ImportResult.WithError( $"Could not read from file '{tempFile}'" );
							return result;
						}
						return ImportResult.Empty;
					}
				}
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		private string Get32BitExecutableName()
		{
			return string.Format( "DorvetecImporterConsole{0}.exe", "32" );
		}

		[System.Runtime.CompilerServices.SpecialName]
		private string Get64BitExecutableName()
		{
			return string.Format( "DorvetecImporterConsole{0}.exe", "64" );
		}

		[System.Runtime.CompilerServices.SpecialName]
		private System.Text.RegularExpressions.Regex GetProgressRegex()
		{
			if ( this.progressRegex == null )
			{
				// Built once per importer: group 1 is the text inside the leading parentheses and
				// group 2 is the rest of the line.
				this.progressRegex = new System.Text.RegularExpressions.Regex( "^\\((.+)\\) (.*)$", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds( 5.0 ) );
			}
			return this.progressRegex;
		}
		/// <summary>
		/// Coalesces progress: Report keeps only the latest message and value, and a post is queued
		/// only when none is pending, so a burst of reports produces one callback carrying the
		/// newest values.
		/// </summary>
		private class ProgressDispatcher : IDisposable
		{
			private readonly IProgressReporter reporter;

			private readonly SynchronizationContext context;

			private string message;

			private double progress;

			private int pending;

			private bool disposed;

			public ProgressDispatcher( IProgressReporter reporter, SynchronizationContext context )
			{
				this.reporter = reporter;
				this.context = context;
			}

			public void Report( string message, double progress )
			{
				this.message = message;
				this.progress = progress;
				this.SchedulePost();
			}

			private void SchedulePost()
			{
				if ( Interlocked.CompareExchange( ref this.pending, 1, 0 ) == 0 )
				{
					this.context.Post( ConsoleImporter.ProgressDispatcher.OnPosted, this );
				}
			}

			private static void OnPosted( object state )
			{
				if ( state is ConsoleImporter.ProgressDispatcher dispatcher )
				{
					dispatcher.Deliver();
				}
			}

			private void Deliver()
			{
				// Clearing the flag before reading lets a Report that arrives during delivery
				// queue another post instead of being dropped.
				Interlocked.Exchange( ref this.pending, 0 );
				if ( !this.disposed )
				{
					this.reporter.OnProgress( this.message, this.progress );
				}
			}

			/// <summary>
			/// Set when Import leaves its using block; posts still queued after that deliver
			/// nothing.
			/// </summary>
			public void Dispose()
			{
				this.disposed = true;
			}
		}
	}
}
