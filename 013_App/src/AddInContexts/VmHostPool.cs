/*
 * Keeps a pool of sandbox virtual machines, at most one for each network-access setting, and hands
 * out leases on their script-host sockets. AcquireSocket starts a VM on first demand and waits for
 * READY on its control transport. It then sends a socket's guest name over that transport and
 * waits for READY from the new script host on the socket itself. A disposed lease puts its socket
 * back in the shared free list. A loop started by the constructor sends HEARTBEAT to every VM
 * control transport each minute until Dispose cancels it and tears the VMs down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Drawing;
using Presentation;
using Trace = System.Diagnostics.Trace;

namespace AddInContexts;

[SupportedOSPlatform("linux")]
internal class VmHostPool : IDisposable
{
    private readonly HostEnvironment _environment;
    private readonly Task _heartbeatTask;
    private readonly CancellationTokenSource _cancelHeartbeatTask = new();
    /// <summary>
    /// Guards both lists; AcquireSocket, SendHeartbeats, Dispose and lease disposal all take it.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Free sockets across all VMs; an entry leaves the list while leased and returns when its
    /// lease is disposed.
    /// </summary>
    private readonly List<VmSocketInfo> _availableVmSockets = [];
    private readonly List<(VmLauncher.VirtualMachine vm, ScriptHostConnection vmMessageTransport, bool allowNetworkAccess)> _vms = [];

    public VmHostPool(HostEnvironment environment)
    {
        _environment = environment;
        // The loop runs synchronously until its first await, so its first heartbeat pass, over an
        // empty VM list, happens inside the constructor.
        _heartbeatTask = RunHeartbeatLoop(_cancelHeartbeatTask.Token);
    }

    private void Log(string message)
    {
        // Trace output is gated on the same options check that adds --debugLogging to the VM
        // arguments.
        if (_environment.GetOptions().b())
        {
            Trace.WriteLine(message);
        }
    }
    
    public VmSocketLease AcquireSocket(bool allowNetworkAccess = false)
    {
        lock (_syncRoot)
        {
            // A VM starts only when none exists for the requested setting; later calls reuse it
            // and throw once its sockets are all leased.
            if (!_vms.Any(vm => vm.allowNetworkAccess == allowNetworkAccess))
            {
                var vm = StartVm(_environment, allowNetworkAccess);
                var vmMessageTransport = new ScriptHostConnection(ScriptHostConnection.ConnectionKind.gee, vm.GetControlSocket(), true);
                foreach (var socket in vm.GetSockets())
                {
                    _availableVmSockets.Add(new(vm, vmMessageTransport, socket, allowNetworkAccess));
                }
                _vms.Add((vm, vmMessageTransport, allowNetworkAccess));
                // The VM is already recorded in _vms, so Dispose still tears it down if the READY
                // wait below fails.
                vmMessageTransport.Connect();

                Log("Connecting to primary message transport on VM...");
                
                if (!WaitForReady(vmMessageTransport, TimeSpan.FromMinutes(5)))
                {
                    throw new InvalidOperationException("Did not get READY message from vm host!");
                }
            }

            // This check covers an empty pool; the filtered searches below also throw when only
            // sockets of the other network setting remain.
            if (_availableVmSockets.Count == 0)
            {
                throw new InvalidOperationException("No available sockets on any running VMs to start new script host!");
            }

            VmSocketInfo socketInfo;

            if (allowNetworkAccess)
            {
                socketInfo = _availableVmSockets.FirstOrDefault(s => s.allowNetworkAccess)
                       ?? throw new InvalidOperationException("No available sockets on any running VMs with network access.");
            }
            else
            {
                socketInfo = _availableVmSockets.FirstOrDefault(s => !s.allowNetworkAccess)
                      ?? throw new InvalidOperationException("No available sockets on any running VMs without network access.");
            }
            
            // The socket leaves the free list before the handshake, so a failed handshake leaves
            // it out of the list.
            _availableVmSockets.Remove(socketInfo);

            // Sending the guest name over the control transport asks the VM to start a script host
            // on that socket; the reply arrives as READY on the socket's own connection.
            var startMessage = Encoding.UTF8.GetBytes(socketInfo.socketToInternalId.GetGuestName());
            socketInfo.vmMessageTransport.PutMessage(startMessage);

            // wait for home vm to relay message 
            // startup timeout 

            using var scriptHostTransport = new ScriptHostConnection(ScriptHostConnection.ConnectionKind.gee, socketInfo.socketToInternalId.GetSocketPath(), true);

            // This connection serves only the handshake and is disposed on return; the lease
            // carries just the socket path through GetSocketKey.
            scriptHostTransport.Connect();
            
            if (!WaitForReady(scriptHostTransport, TimeSpan.FromMinutes(5)))
            {
                throw new InvalidOperationException(
                    "Did not get READY message from new script host process!");
            }

            return new(this, socketInfo);
        }
    }

    private bool WaitForReady(IMessagePipe transport, TimeSpan? timeout = null)
    {
        // Only one message of up to 1024 bytes is read, and buffer[..length] decodes exactly the
        // bytes that arrived.
        Span<byte> buffer = new byte[1024];

        Log("Waiting for 'READY' message from transport...");

        var cancellationToken = CancellationToken.None;

        // With no timeout the read waits on CancellationToken.None indefinitely; with five
        // minutes, the source cancels the token after that long.
        CancellationTokenSource? timeoutSource = null;
        var ready = false;

        try
        {
            if (timeout.HasValue)
            {
                timeoutSource = new CancellationTokenSource(timeout.Value);
                cancellationToken = timeoutSource.Token;
            }

            var length = transport.GetMessage(buffer, cancellationToken);

            // this is all strict stuff happening, so no guards with TryParse, etc. but a clean bubble-up of exceptions.

            if (length > 0)
            {
                var message = Encoding.UTF8.GetString(buffer[..length]);

                Log($"Got primary message '{message}'");

                // Any other text, or a zero-length message, returns false without throwing.
                if (message == "READY")
                {
                    ready = true;
                }
            }

        }
        catch (OperationCanceledException)
        {
            // A timeout is written to Trace regardless of the logging flag; other exceptions from
            // GetMessage propagate to the caller.
            Trace.WriteLine($"Timed out waiting {timeout} for READY message from transport!");

            return false;
        }
        finally
        {
            timeoutSource?.Dispose();
        }

        return ready;
    }

    private static VmLauncher.VirtualMachine StartVm(HostEnvironment environment, bool allowNetworkAccess)
    {
        var logSink = environment.GetLogger();
        var dataPath = environment.GetScriptDirectory();

        var options = environment.GetOptions();

        var mounts = new MountTable();

        mounts.SetEntry("IxriZo4", new MountEntry(dataPath, true));

        // {-1} puts the literal -1 into the command line.
        var arguments = $"virtio_control:sandbox.data \"{environment.GetPaths().GetDataDirectory()}\" \"{environment.GetWorkingDirectory()}\" {-1} --noAppContainer";

        if (options.b())
        {
            arguments += " --debugLogging";
        }

        var kernelPath = Path.Combine(environment.GetPaths().GetHostDirectory(), "vmlinuz-microvm");

        // for a MS dev, you can run the host from the dotnet CLI with the built DLL

        var executable = environment.GetPaths().GetHostExecutable();

        if (!File.Exists(environment.GetPaths().GetHostExecutable()))
        {
            executable = "dotnet";
            // The DLL path goes first because dotnet takes the assembly to run as its first
            // argument, ahead of the control arguments.
            arguments = $"\"{Path.Combine(environment.GetPaths().GetHostDirectory(), "IxriZo.dll")}\" " + arguments;
        }

        // Mount tables are passed in this order: the script-data mount, the environment's table,
        // then the paths' table; the processor count and network flag go with them.
        return VmLauncher.A(executable, arguments, logSink, "IxriZo4", kernelPath, null, options.b(), ["/usr/share/Dorvetec", "/usr/share/Dorvetec LLC", "/var/lib/Dorvetec", "/var/lib/Dorvetec LLC"], Environment.ProcessorCount, allowNetworkAccess,

            new MountTable[]
            {
                mounts,
                environment.GetMountTable(),
                environment.GetPaths().GetMountTable()
            });
    }

    private async Task RunHeartbeatLoop(CancellationToken cancellationToken)
    {
        // Cancelling during Task.Delay throws OperationCanceledException and ends the task as
        // canceled; Dispose waits for it and swallows that exception.
        while (!cancellationToken.IsCancellationRequested)
        {
            SendHeartbeats();

            await Task.Delay(HeartbeatSettings.HeartbeatInterval, cancellationToken);
        }
    }

    private void SendHeartbeats()
    {
        // Holding the lock makes a heartbeat pass wait behind any AcquireSocket call still inside
        // its READY waits.
        lock (_syncRoot)
        {
            foreach (var (_, vmMessageTransport, _) in _vms)
            {
                vmMessageTransport.PutMessage(Encoding.UTF8.GetBytes("HEARTBEAT"));
            }
        }
    }
    
    public void Dispose()
    {
        // tell the heartbeat task to stop doing stuff
   
        _cancelHeartbeatTask.Cancel();
   
        // wait for heartbeat task to finish

        try
        {
            _heartbeatTask.Wait();
        }
        catch
        {
            // ignore 
        }
  
        lock (_syncRoot)
        {
            foreach (var (vm, vmMessageTransport, _) in _vms)
            {
                // Each control transport is disposed before the VM it talks to.
                vmMessageTransport.Dispose();

                // this will kill it off if it's still running because we're done with it

                vm.Dispose();
            }

            // After clearing, a lease disposed later adds its socket to the emptied free list.
            _vms.Clear();

            _availableVmSockets.Clear();
        }
    }

    /// <summary>
    /// On Dispose, the lease only returns its socket to the pool's free list; the VM and its
    /// control transport keep running.
    /// </summary>
    public class VmSocketLease : IDisposable
    {
        private readonly VmHostPool _pool;
        private readonly VmSocketInfo _socketInfo;

        internal VmSocketLease(VmHostPool pool, VmSocketInfo socketInfo)
        {
            _pool = pool;
            _socketInfo = socketInfo;
        }

        public string GetSocketKey() => _socketInfo.socketToInternalId.GetSocketPath();

        public void Dispose()
        {
            lock (_pool._syncRoot)
            {
                _pool._availableVmSockets.Add(_socketInfo);
            }
        }
    }

    /// <summary>
    /// Ties a socket to the VM and control transport that serve it, and copies the VM's network
    /// setting so the free list can be filtered without consulting _vms.
    /// </summary>
    internal record VmSocketInfo(
        VmLauncher.VirtualMachine vm,
        ScriptHostConnection vmMessageTransport,
        VmLauncher.VmSocket socketToInternalId,
        bool allowNetworkAccess);
}
