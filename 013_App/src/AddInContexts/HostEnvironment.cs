using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Resources;
using WeltaNor;

namespace AddInContexts;

/// <summary>
/// What a model's script hosts are started with: the host options and paths, the log, the model's
/// script directory and the working directory, which is the Python virtual environment the host
/// loads packages from. Sandboxed hosts on Linux share one VM pool, made on first use.
/// </summary>
internal class HostEnvironment
{
    private readonly HostOptions options;
    private readonly HostPaths paths;
    private readonly ILogSink logger;
    private readonly string scriptDirectory;
    private readonly string workingDirectory;
    private readonly object poolLock = new object();
    private VmHostPool vmHostPool;

    public HostEnvironment(HostOptions options, HostPaths paths, ILogSink logger, string scriptDirectory, string workingDirectory)
    {
        this.options = options;
        this.paths = paths;
        this.logger = logger;
        this.scriptDirectory = scriptDirectory;
        this.workingDirectory = workingDirectory;
    }

    public HostOptions GetOptions() => options;

    public HostPaths GetPaths() => paths;

    public ILogSink GetLogger() => logger;

    public string GetScriptDirectory() => scriptDirectory;

    public string GetWorkingDirectory() => workingDirectory;

    /// <summary>
    /// The VM reads the virtual environment, at the same path, without writing it; packages are
    /// installed from this side.
    /// </summary>
    public MountTable GetMountTable()
    {
        var mounts = new MountTable();
        mounts.SetEntry("IxriZoEnvironment", new MountEntry(workingDirectory, false));
        return mounts;
    }

    public VmHostPool GetVmHostPool()
    {
        lock (poolLock)
        {
            return vmHostPool ??= new VmHostPool(this);
        }
    }

    /// <summary>
    /// Starts a script host for this environment and connects to it. The host is handed out so
    /// the caller can close it; it is set even when connecting fails.
    /// </summary>
    public IScriptRunner CreateValidatingScriptRunner(bool useTcpBridge, out ScriptHostProcess scriptHost, bool dedicated)
    {
        scriptHost = new ScriptHostProcess(this, useTcpBridge, dedicated);
        return scriptHost.GetScriptRunner();
    }

    /// <summary>
    /// Installs the packages with pip into the working directory's virtual environment, making the
    /// environment first when it has no Python yet. Returns an empty string when all went well,
    /// else the output of the step that failed. pip's lines are reported as they come.
    /// </summary>
    public string InstallPackages(IEnumerable<string> packages, IProgress<string> progressReporter)
    {
        var names = packages.ToList();
        if (names.Count == 0)
        {
            return string.Empty;
        }
        var output = new StringBuilder();
        string environmentPython = GetEnvironmentPython();
        if (!File.Exists(environmentPython))
        {
            string basePython = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? Path.Combine(EmbeddedPython.GetRuntimeDirectory(), EmbeddedPython.GetInterpreterName())
                : EmbeddedPython.GetInterpreterName();
            if (RunPython(basePython, $"-m venv \"{workingDirectory}\"", output, progressReporter) != 0)
            {
                return output.ToString();
            }
        }
        string arguments = "-m pip install " + string.Join(" ", names.Select(name => "\"" + name + "\""));
        if (RunPython(environmentPython, arguments, output, progressReporter) != 0)
        {
            return output.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// The same place the script host looks for the environment's Python.
    /// </summary>
    private string GetEnvironmentPython() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? Path.Combine(workingDirectory, "Scripts", "python.exe")
            : Path.Combine(workingDirectory, "bin", "python");

    /// <summary>
    /// Returns the exit code, or -1 when the program could not be started (its message goes into
    /// the output).
    /// </summary>
    private int RunPython(string fileName, string arguments, StringBuilder output, IProgress<string> progressReporter)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        void append(string line)
        {
            if (line == null)
            {
                return;
            }
            lock (output)
            {
                output.AppendLine(line);
            }
            progressReporter?.Report(line);
            if (options.IsDebugLogging())
            {
                logger?.LogMessage(line);
            }
        }
        try
        {
            using var process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (sender, e) => append(e.Data);
            process.ErrorDataReceived += (sender, e) => append(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            return process.ExitCode;
        }
        catch (Win32Exception ex)
        {
            append($"{fileName}: {ex.Message}");
            return -1;
        }
    }
}
