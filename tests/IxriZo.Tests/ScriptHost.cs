using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DalroBex;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using WeltaNor;

namespace IxriZo.Tests;

/// <summary>
/// The script host started as the App's ScriptHostProcess starts it where there is no sandbox
/// (a fresh pipe name or <c>tcp:N</c>, the Python library, the venv folder, the debug port,
/// <c>--noAppContainer</c>), reached through DalroBex's client side with the App's list of
/// interface assemblies.
/// </summary>
internal sealed class ScriptHost : IDisposable
{
    /// <summary>
    /// The Python shared library the host loads: Debian's libpython3.11 in the machine's multiarch
    /// folder (x86_64-linux-gnu or aarch64-linux-gnu), or the file that the IXRIZO_PYTHON_LIB
    /// environment variable names.
    /// </summary>
    internal static string PythonLibrary =>
        Environment.GetEnvironmentVariable("IXRIZO_PYTHON_LIB") is { Length: > 0 } library
            ? library
            : $"/usr/lib/{(RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64")}-linux-gnu/libpython3.11.so.1.0";

    private readonly HostProcess _host;
    private readonly Listener _listener;

    private ScriptHost(string channel)
    {
        _host = new HostProcess(HostProcess.HostDll, channel, PythonLibrary, string.Empty, "-1", "--noAppContainer");

        IMessageTransport transport = channel.StartsWith("tcp:")
            ? new TcpMessageTransport(int.Parse(channel.Substring("tcp:".Length)))
            : new NamedPipeMessageTransport(NamedPipeMessageTransport.Side.Client, channel);
        _listener = new Listener(transport, null, null,
        [
            typeof(IModel).Assembly,
            typeof(IGridDataExporterDefinition).Assembly,
            typeof(IModelGraphics).Assembly,
            typeof(IScriptRunner).Assembly,
        ])
        {
            Name = "Local",
            RemoteCallTimeout = TimeSpan.FromMinutes(1),
        };
        try
        {
            transport.Connect();
        }
        catch (Exception ex)
        {
            _host.Dispose();
            throw new InvalidOperationException("Could not connect to the script host. Its output:\n" + _host.Output, ex);
        }
        _ = Task.Run(_listener.Run);
        Runner = _listener.GetRemoteRootObject<IScriptRunner>()
            ?? throw new InvalidOperationException("The script host sent no script runner.\n" + _host.Output);
    }

    internal static ScriptHost OverPipe() => new(Guid.NewGuid().ToString());

    internal static ScriptHost OverTcp() => new("tcp:" + FreeLoopbackPort());

    internal IScriptRunner Runner { get; }

    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Closing the connection ends the host's listener, and with it the host.
    /// </summary>
    public void Dispose()
    {
        _listener.Dispose();
        _host.WaitForExit(TimeSpan.FromSeconds(10));
        _host.Dispose();
    }
}
