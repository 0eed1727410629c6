using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace IxriZo.Tests;

/// <summary>
/// The script host program run with <c>dotnet</c>, as the App runs it when no IxriZo executable
/// stands beside the dll; its standard output and error are gathered.
/// </summary>
internal sealed class HostProcess : IDisposable
{
    /// <summary>
    /// The host's IxriZo.dll in 020's build output, as the test project's build wrote it down.
    /// </summary>
    internal static string HostDll =>
        Path.GetFullPath(typeof(HostProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "IxriZoDll").Value!);

    private readonly Process _process;
    private readonly StringBuilder _output = new();

    internal HostProcess(string hostDll, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        startInfo.ArgumentList.Add(hostDll);
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        _process = new Process { StartInfo = startInfo };
        _process.OutputDataReceived += (_, e) => Append(e.Data);
        _process.ErrorDataReceived += (_, e) => Append(e.Data);
        _process.Start();
        // After a failure the host waits for a line of input; a closed input lets it end.
        _process.StandardInput.Close();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    private void Append(string? line)
    {
        lock (_output)
        {
            _output.AppendLine(line);
        }
    }

    internal string Output
    {
        get
        {
            lock (_output)
            {
                return _output.ToString();
            }
        }
    }

    /// <summary>
    /// The exit code, or null if the host is still running after the timeout.
    /// </summary>
    internal int? WaitForExit(TimeSpan timeout)
    {
        if (!_process.WaitForExit(timeout))
        {
            return null;
        }
        // Waits for the end of the redirected output too.
        _process.WaitForExit();
        return _process.ExitCode;
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
        }
        _process.Dispose();
    }
}
