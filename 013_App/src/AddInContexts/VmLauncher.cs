using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Resources;

namespace AddInContexts;

/// <summary>
/// Starts the script host inside a QEMU microvm: the kernel boots with the host's command after
/// "--", the mount tables are shared with 9p at the same paths, and the VM gets one virtio serial
/// control port, "sandbox.data", plus one port per processor for script hosts. Each port is a Unix
/// socket that QEMU serves in a folder of its own under the temp path.
/// </summary>
internal static class VmLauncher
{
    public const string ControlPortName = "sandbox.data";
    private const string QemuExecutable = "qemu-system-x86_64";

    /// <summary>
    /// The host reads its control port as "virtio_control:sandbox.data" and each script port by the
    /// guest name its VmSocket carries. Callers pass the product's share and state folders as
    /// directories; how the VM treats them is not shown by the callers, so they are not passed on.
    /// </summary>
    public static VirtualMachine A(string executable, string arguments, ILogSink logSink, string name, string kernelPath, string initialRamDiskPath, bool debugLogging, string[] directories, int processorCount, bool allowNetworkAccess, MountTable[] mountTables)
    {
        if (!File.Exists(kernelPath))
        {
            throw new InvalidOperationException("VM kernel '" + kernelPath + "' does not exist.");
        }
        string socketDirectory = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(socketDirectory);

        var qemuArguments = new StringBuilder();
        qemuArguments.Append($"-M microvm -nodefaults -no-user-config -display none -name {name} -smp {processorCount}");
        qemuArguments.Append($" -kernel \"{kernelPath}\"");
        if (initialRamDiskPath != null)
        {
            qemuArguments.Append($" -initrd \"{initialRamDiskPath}\"");
        }
        qemuArguments.Append(" -device virtio-serial-device");

        string controlSocket = Path.Combine(socketDirectory, ControlPortName + ".sock");
        AppendPort(qemuArguments, "control", ControlPortName, controlSocket);
        var sockets = new List<VmSocket>();
        for (int index = 0; index < processorCount; index++)
        {
            string guestName = "sandbox.script" + index;
            string socketPath = Path.Combine(socketDirectory, guestName + ".sock");
            AppendPort(qemuArguments, "script" + index, guestName, socketPath);
            sockets.Add(new VmSocket(guestName, socketPath));
        }

        int mountIndex = 0;
        foreach (MountTable table in mountTables.Where(table => table != null))
        {
            foreach (KeyValuePair<string, MountEntry> mount in table)
            {
                qemuArguments.Append($" -fsdev local,id=fs{mountIndex},path=\"{mount.Value.Path}\",security_model=none{(mount.Value.Writable ? string.Empty : ",readonly=on")}");
                qemuArguments.Append($" -device virtio-9p-device,fsdev=fs{mountIndex},mount_tag={mount.Key}");
                mountIndex++;
            }
        }

        qemuArguments.Append(allowNetworkAccess ? " -netdev user,id=net0 -device virtio-net-device,netdev=net0" : " -nic none");
        qemuArguments.Append(" -serial stdio");
        qemuArguments.Append($" -append \"console=ttyS0 {(debugLogging ? string.Empty : "quiet ")}-- {executable.Replace("\"", "\\\"")} {arguments.Replace("\"", "\\\"")}\"");

        if (debugLogging)
        {
            logSink?.LogMessage("Starting VM: " + QemuExecutable + " " + qemuArguments);
        }
        var startInfo = new ProcessStartInfo(QemuExecutable, qemuArguments.ToString())
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        var process = new Process { StartInfo = startInfo };
        // The guest's console is read all the time so the VM never blocks on it; it reaches the
        // log only with debug logging on.
        process.OutputDataReceived += (sender, e) =>
        {
            if (e.Data != null && debugLogging)
            {
                logSink?.LogMessage("[vm] " + e.Data);
            }
        };
        process.ErrorDataReceived += (sender, e) =>
        {
            if (e.Data != null)
            {
                logSink?.LogErrorMessage("[vm] " + e.Data);
            }
        };
        try
        {
            process.Start();
        }
        catch
        {
            process.Dispose();
            Directory.Delete(socketDirectory, true);
            throw;
        }
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return new VirtualMachine(process, socketDirectory, controlSocket, sockets);
    }

    private static void AppendPort(StringBuilder qemuArguments, string id, string guestName, string socketPath)
    {
        qemuArguments.Append($" -chardev socket,id={id},path=\"{socketPath}\",server=on,wait=off");
        qemuArguments.Append($" -device virtserialport,chardev={id},name={guestName}");
    }

    /// <summary>
    /// A running VM; disposing it stops QEMU if it still runs and removes its sockets.
    /// </summary>
    internal sealed class VirtualMachine : IDisposable
    {
        private readonly Process process;
        private readonly string socketDirectory;
        private readonly string controlSocket;
        private readonly IReadOnlyList<VmSocket> sockets;

        public VirtualMachine(Process process, string socketDirectory, string controlSocket, IReadOnlyList<VmSocket> sockets)
        {
            this.process = process;
            this.socketDirectory = socketDirectory;
            this.controlSocket = controlSocket;
            this.sockets = sockets;
        }

        /// <summary>
        /// The socket of the VM's control port.
        /// </summary>
        public string GetControlSocket() => controlSocket;

        /// <summary>
        /// The sockets of the VM's script ports.
        /// </summary>
        public IReadOnlyList<VmSocket> GetSockets() => sockets;

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
            try
            {
                Directory.Delete(socketDirectory, true);
            }
            catch (IOException ex)
            {
                Trace.WriteLine($"Could not remove VM sockets in '{socketDirectory}': {ex.Message}");
            }
        }
    }

    /// <summary>
    /// One script port: GetGuestName() is the name the guest sees it under, GetSocketPath() the socket this machine
    /// reaches it through.
    /// </summary>
    internal sealed class VmSocket
    {
        private readonly string guestName;
        private readonly string socketPath;

        public VmSocket(string guestName, string socketPath)
        {
            this.guestName = guestName;
            this.socketPath = socketPath;
        }

        public string GetGuestName() => guestName;

        public string GetSocketPath() => socketPath;
    }
}
