using System;
using System.Diagnostics;
using Resources;

namespace App.Support2
{
    /// <summary>
    /// Runs an outside program: hidden, or with its output and error lines streamed to a log as
    /// they come. It starts at construction when asked to, otherwise on Run, which waits for the
    /// program to end.
    /// </summary>
    internal sealed class ExternalProcessRunner : IDisposable
    {
        private readonly Process process;
        private readonly ProcessLaunchMode mode;
        private readonly ILogSink logger;
        private readonly ILogSink debugLogger;
        private bool started;

        /// <summary>
        /// Callers pass 1 for processCount and true for the eighth argument; what either changes is
        /// not shown by them, so neither is used. logger gets the streamed lines (Trace when null);
        /// debugLogger, when given, also gets the start and the exit code.
        /// </summary>
        public ExternalProcessRunner(int processCount, string fileName, string arguments, bool useShellExecute, ProcessLaunchMode mode, ILogSink logger, ILogSink debugLogger, bool option, bool startNow)
        {
            this.mode = mode;
            this.logger = logger;
            this.debugLogger = debugLogger;
            bool streaming = mode == ProcessLaunchMode.StreamingOutput;
            process = new Process
            {
                StartInfo = new ProcessStartInfo(fileName, arguments)
                {
                    // Streamed output needs redirection, which a shell-started program cannot have.
                    UseShellExecute = useShellExecute && !streaming,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = streaming,
                    RedirectStandardError = streaming,
                },
                EnableRaisingEvents = true,
            };
            if (streaming)
            {
                process.OutputDataReceived += (sender, e) => WriteLine(e.Data, false);
                process.ErrorDataReceived += (sender, e) => WriteLine(e.Data, true);
            }
            if (startNow)
            {
                Start();
            }
        }

        private void WriteLine(string line, bool isError)
        {
            if (line == null)
            {
                return;
            }
            if (logger == null)
            {
                Trace.WriteLine(line);
            }
            else if (isError)
            {
                logger.LogErrorMessage(line);
            }
            else
            {
                logger.LogMessage(line);
            }
        }

        private void Start()
        {
            if (started)
            {
                return;
            }
            debugLogger?.LogMessage("Starting '" + process.StartInfo.FileName + "' " + process.StartInfo.Arguments);
            process.Start();
            started = true;
            if (mode == ProcessLaunchMode.StreamingOutput)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
        }

        /// <summary>
        /// Starts the program if it has not started yet and waits until it ends; returns its exit
        /// code.
        /// </summary>
        public int Run()
        {
            Start();
            process.WaitForExit();
            debugLogger?.LogMessage("'" + process.StartInfo.FileName + "' exited with code " + process.ExitCode);
            return process.ExitCode;
        }

        /// <summary>
        /// True when the program has ended within the timeout, or never started.
        /// </summary>
        public bool WaitForExit(TimeSpan timeout)
        {
            if (!started)
            {
                return true;
            }
            return process.WaitForExit((int)timeout.TotalMilliseconds);
        }

        public void Kill()
        {
            try
            {
                if (started && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // Ended between the check and the kill.
            }
        }

        public void Dispose()
        {
            process.Dispose();
        }

        public enum ProcessLaunchMode
        {
            Hidden,
            StreamingOutput,
        }
    }
}
