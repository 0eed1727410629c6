/*
 * Starts a separate script host and connects to it over a named pipe or a VM socket, so the caller
 * can get a remote IScriptRunner. With the sandbox option, the constructor either leases a socket
 * from the VM host pool or launches the host in an AppContainer; otherwise it prepares an ordinary
 * host process run with --noAppContainer. The connection is made lazily on the first
 * GetScriptRunner call. That call also starts a receive loop on a long-running task and, for an
 * AppContainer host with a TCP bridge, a task that forwards one TCP client to a pipe inside the
 * container. Dispose tears all of this down and lets the host exit or kills it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using App.Drawing;
using App.ResourceLocations;
using App.Support2;
using Csv;
using Presentation;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using WeltaNor;
using App.OwnerGantt;

namespace AddInContexts;

internal class ScriptHostProcess : IAsyncDisposable, IDisposable
{
    private readonly HostOptions options;
    private readonly HostPaths paths;
    private readonly HostEnvironment environment;
    /// <summary>
    /// When set, the host is given a port, or in an AppContainer a bridge pipe name, for TCP
    /// traffic.
    /// </summary>
    private readonly bool useTcpBridge;
    private RemotingListener remoting;
    private Task receiveTask;
    private readonly ProcessPipeClient pipeClient;
    private readonly ExternalProcessRunner hostRunner;
    private Task bridgeTask;
    /// <summary>
    /// Name the client connects to: a fresh GUID, replaced by the lease's socket key on the VM path
    /// or by the container-qualified path on the AppContainer path.
    /// </summary>
    private readonly string pipeName;
    /// <summary>
    /// True only on the VM host path; it tells ScriptHostConnection to treat pipeName as a socket
    /// key.
    /// </summary>
    private readonly bool useVmSocket;
    private readonly ProcessLauncher.ProcessHandle process;
    private readonly VmHostPool.VmSocketLease socketLease;
    private readonly TcpListener listener;
    /// <summary>
    /// Pipe inside the container that bridged TCP traffic is forwarded to; set only on the
    /// AppContainer path.
    /// </summary>
    private readonly string bridgePipeName;
    /// <summary>
    /// Stays -1 unless useTcpBridge is set, and is passed to a non-sandboxed host as it is.
    /// </summary>
    private readonly int port;
    /// <summary>
    /// Cancelled in Dispose to stop the TCP bridge.
    /// </summary>
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

    public ScriptHostProcess(HostEnvironment environment, bool useTcpBridge, bool dedicated)
    {
        this.environment = environment;
        options = environment.GetOptions();
        paths = environment.GetPaths();
        this.useTcpBridge = useTcpBridge;
        ILogSink logger = environment.GetLogger();
        string scriptDirectory = environment.GetScriptDirectory();
        port = -1;
        if (useTcpBridge)
        {
            port = options.GetPort();
        }
        pipeName = Guid.NewGuid().ToString();

        if (options.UseSandbox())
        {
            if (!Directory.Exists(paths.GetHostDirectory()))
            {
                throw new InvalidOperationException("Script host path '" + paths.GetHostDirectory() + "' does not exist.");
            }
            if (!File.Exists(Path.Combine(paths.GetHostDirectory(), "IxriZo.dll")))
            {
                throw new InvalidOperationException("Script host executable '" + Path.Combine(paths.GetHostDirectory(), "IxriZo.dll") + "' does not exist.");
            }
            // On the VM path no process is started here, and pipeClient, process and listener stay
            // null.
            if (HostFeatures.UseVmHost)
            {
                socketLease = environment.GetVmHostPool().AcquireSocket(dedicated);
                pipeName = socketLease.GetSocketKey();
                useVmSocket = true;
                return;
            }
            if (HostFeatures.SupportsAppContainer)
            {
                // Gives the container access to the script directory, paired with a flag passed as
                // true.
                ProcessLauncher.PrepareContainer("IxriZo4", options.IsDebugLogging() ? logger : null, new[] { (scriptDirectory, true) });
                string portArgument = port.ToString();
                bridgePipeName = Guid.NewGuid().ToString();
                if (useTcpBridge)
                {
                    // In a container the host is told to use the bridge pipe instead of a raw
                    // port; ForwardSocketToPipeAsync later links the port to that pipe.
                    portArgument = "pipe:" + bridgePipeName;
                }
                string arguments = $"\"{paths.GetHostExecutable()}\" {pipeName} \"{paths.GetDataDirectory()}\" \"{environment.GetWorkingDirectory()}\" {portArgument}";
                if (options.IsDebugLogging())
                {
                    arguments += " --debugLogging";
                }
                if (useTcpBridge)
                {
                    // The listener starts before launch so the port is held; every failure path
                    // below stops it again before throwing.
                    listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                }

                const int maxAttempts = 3;
                for (var attempt = 0; attempt < maxAttempts; attempt++)
                {
                    try
                    {
                        if (options.IsDebugLogging())
                        {
                            environment.GetLogger().LogMessage("Starting AppContainer process...");
                        }
                        process = ProcessLauncher.Launch(paths.GetHostExecutable(), arguments, false, logger, options.IsDebugLogging() ? logger : null, "IxriZo4", dedicated);
                        break;
                    }
                    catch (Exception ex) when (ex.Message.Contains("The system cannot find the file specified"))
                    {
                        // Only the "file not found" launch error is retried, up to three attempts
                        // with 100 ms between them; the last such failure and any other exception
                        // are rethrown.
                        if (attempt == maxAttempts - 1)
                        {
                            listener?.Stop();
                            throw;
                        }
                        if (options.IsDebugLogging())
                        {
                            logger.LogMessage($"Attempt {attempt} to start AppContainer process at '{paths.GetHostExecutable()}'.");
                        }
                        Thread.Sleep(100);
                    }
                    catch
                    {
                        listener?.Stop();
                        throw;
                    }
                }

                // Covers a launch that returns null without throwing.
                if (process == null)
                {
                    listener?.Stop();
                    throw new InvalidOperationException("Cannot create ScriptHost AppContainer process for '" + paths.GetHostExecutable() + "'");
                }
                pipeClient = new ProcessPipeClient(process.GetProcessHandle());
                // The host's pipe is addressed through this path, built from the session id and
                // container SID, because the bare GUID would not reach it.
                pipeName = $"\\Sessions\\{process.GetSessionId()}\\AppContainerNamedObjects\\{process.GetContainerSid()}\\{pipeName}";
                Console.WriteLine($"CW: Connecting to pipe {pipeName} on process handle {process.GetProcessHandle()}");
                return;
            }
            throw new InvalidOperationException("Cannot run on operating system " + RuntimeInformation.OSDescription);
        }

        pipeClient = null;
        process = null;
        socketLease = null;
        // Same argument order as the AppContainer path without the executable: pipe name, data
        // directory, working directory, port.
        string hostArguments = $"{pipeName} \"{paths.GetDataDirectory()}\" \"{environment.GetWorkingDirectory()}\" {port} --noAppContainer";
        if (options.IsDebugLogging())
        {
            hostArguments += " --debugLogging";
        }
        string executable = paths.GetHostExecutable();
        // If the host executable is absent, the host assembly is run through dotnet, with its path
        // placed first in the arguments.
        if (!File.Exists(paths.GetHostExecutable()))
        {
            executable = "dotnet";
            hostArguments = "\"" + Path.Combine(paths.GetHostDirectory(), "IxriZo.dll") + "\" " + hostArguments;
        }
        hostRunner = new ExternalProcessRunner(1, executable, hostArguments, false, ExternalProcessRunner.ProcessLaunchMode.Hidden, environment.GetLogger(), null, true, true);
        Console.WriteLine("CW: Connecting to pipe " + pipeName);
    }

    private static async Task ForwardSocketToPipeAsync(TcpListener socketListener, int socketPort, string targetPipeName, CancellationToken token)
    {
        try
        {
            // Cancelling the token stops the listener, which makes the pending accept fail and
            // leaves through finally.
            using var registration = token.Register(() => socketListener.Stop());
            using var client = await socketListener.AcceptTcpClientAsync(); // net48 has no cancellable accept: the registration above stops the listener on cancellation
            var network = client.GetStream();
            // Only one client is accepted; once both copy directions end, finally stops the
            // listener, so later clients are refused.
            var pipe = new NamedPipeClientStream(".", targetPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(token);
            var toPipe = network.CopyToAsync(pipe, 81920, token);
            var fromPipe = pipe.CopyToAsync(network, 81920, token);
            await Task.WhenAll(toPipe, fromPipe);
        }
        finally
        {
            try
            {
                socketListener.Stop();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Error stopping TCP listener on port {socketPort}: {ex.Message}");
            }
        }
    }

    private void EnsureConnected()
    {
        // After a successful connect this returns at once. remoting is assigned only after Connect
        // returns, so a failed connect leaves it null and the next call tries again.
        if (remoting != null)
        {
            return;
        }
        var connection = new ScriptHostConnection(ScriptHostConnection.ConnectionKind.Client, pipeName, useVmSocket);
        var newRemoting = new RemotingListener(connection, null, null, new[]
        {
            typeof(IModel).Assembly,
            typeof(IGridDataExporterDefinition).Assembly,
            typeof(IModelGraphics).Assembly,
            typeof(IScriptRunner).Assembly
        }, null);
        newRemoting.SetName("Local");
        connection.Connect();
        remoting = newRemoting;
        // The receive loop must start after remoting is assigned, because RunReceiveLoop reads the
        // field.
        receiveTask = TaskRunner.RunLongRunning(RunReceiveLoop, null);
        // Needs a launched AppContainer process: on the VM path process is null, and without the
        // sandbox no bridge pipe name exists.
        if (useTcpBridge && options.IsPipeForwardingEnabled() && options.UseSandbox() && RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && process != null)
        {
            string containerPipeName = $"\\Sessions\\{process.GetSessionId()}\\AppContainerNamedObjects\\{process.GetContainerSid()}\\{bridgePipeName}";
            bridgeTask = ForwardSocketToPipeAsync(listener, port, containerPipeName, cancellation.Token);
        }
    }

    public IScriptRunner GetScriptRunner()
    {
        EnsureConnected();
        var runner = remoting.GetRemoteObject<IScriptRunner>();
        // A remote side that offers no IScriptRunner is treated as an error rather than returned
        // as null.
        if (runner == null)
        {
            throw new InvalidOperationException("Could not resolve script runner from remote process.");
        }
        return runner;
    }

    public async ValueTask DisposeAsync()
    {
        // Awaiting the receive loop after Dispose lets any exception from it reach the caller.
        Dispose();
        if (receiveTask != null)
        {
            await receiveTask;
        }
    }

    public void Dispose()
    {
        remoting?.Dispose();
        pipeClient?.Dispose();
        // Cancelling fires the registration in ForwardSocketToPipeAsync, which stops the listener.
        // The bridge then gets up to two seconds to finish, and its errors are ignored.
        cancellation.Cancel();
        try
        {
            bridgeTask?.Wait(TimeSpan.FromSeconds(2));
        }
        catch
        {
        }
        try
        {
            // Also stops a listener whose bridge never started, for example when no connection was
            // made.
            listener?.Stop();
        }
        catch
        {
        }
        process?.Dispose();
        // The host gets half a second to exit on its own before it is killed.
        if (hostRunner?.WaitForExit(TimeSpan.FromMilliseconds(500)) == false)
        {
            hostRunner?.Kill();
        }
        hostRunner?.Dispose();
        // socketLease is set only on the VM path.
        if (HostFeatures.UseVmHost)
        {
            socketLease?.Dispose();
        }
    }

    private void RunReceiveLoop()
    {
        remoting.ReceiveLoop();
    }
}
