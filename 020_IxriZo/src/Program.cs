/*
 * Entry point of a script host process. With a lone --verify it only checks the embedded Python
 * standard library archive. Otherwise it takes four positional arguments (channel name, Python lib
 * dir, venv dir, debug port) plus optional flags, and picks a message transport from the channel
 * name's prefix. In virtio_control mode it never reaches the listener: it acts as a dispatcher
 * that starts one child copy of itself per guest device name and exits if heartbeats stop. In
 * every other mode it sets up Python and serves a ScriptRunner over the transport until the
 * listener returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalroBex;
using IxriZo;
using Dorvetec.UserDefined.Scripting;

internal static class Program
{
    /// <summary>
    /// Exit codes: 0 on success or when the control channel closes, 1 when an AppContainer was
    /// expected but not found, -1 for argument, transport, verification or child start failures, -2
    /// for any unhandled exception.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            // Verification mode applies only when --verify (in any case) is the sole argument.
            if (args.Length == 1 && string.Compare(args[0], "--verify", ignoreCase: true) == 0)
            {
                try
                {
                    // The archive is looked for at <assembly
                    // dir>/EmbeddedPython/3.12.3-amd64/python312.zip; a missing file makes
                    // OpenRead throw, which the catch below turns into -1.
                    string? assemblyPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                    if (assemblyPath != null)
                    {
                        using FileStream fs = File.OpenRead(Path.Combine(Path.Combine(assemblyPath, ScriptUtils.ScriptHostRelativeEmbeddedPythonPath), ScriptUtils.PythonStdLibZipName));
                        byte[] bytes = new byte[4];
                        int bytesReadCount = 0;
                        // Read may return fewer bytes than requested, so this loops until four
                        // bytes arrive or the stream ends; a file shorter than four bytes leaves
                        // trailing zeros and fails the check.
                        while (bytesReadCount != 4)
                        {
                            int readNow = fs.Read(bytes, bytesReadCount, 4 - bytesReadCount);
                            if (readNow == 0)
                            {
                                break;
                            }
                            bytesReadCount += readNow;
                        }
                        // Any mismatch with the fixed four-byte signature falls through to
                        // EXECUTION FAILED.
                        if (bytes[0] == 0x50 && bytes[1] == 0x4b && bytes[2] == 0x03 && bytes[3] == 0x04)
                        {
                            Console.WriteLine("EXECUTION VERIFIED");
                            return 0;
                        }
                    }
                    else
                    {
                        // Execution then continues to the failure message below and returns -1.
                        Console.WriteLine("Could not get exe name");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Exception when attemping verification: {ex}");
                    return -1;
                }
                Console.WriteLine("EXECUTION FAILED");
                return -1;
            }

            string pipeName = string.Empty;
            string pythonLibDir = string.Empty;
            string venvDir = string.Empty;
            string pyDebugPort = string.Empty;

            // The process must run in an AppContainer unless --noAppContainer is given; on
            // non-Windows systems the check below always fails, so that flag is required there.
            bool expectAppContainer = true;
            bool debugLogging = false;

            // Only the two flags are recognised, case-insensitively; any other extra argument is
            // ignored without a message.
            void ProcessArg(string arg)
            {
                if (string.Compare(arg, "--noAppContainer", ignoreCase: true) == 0)
                {
                    expectAppContainer = false;
                    return;
                }
                
                if (string.Compare(arg, "--debugLogging", ignoreCase: true) == 0)
                {
                    debugLogging = true;
                    return;
                }
            }

            // After printing usage, this waits for a line on standard input before returning -1.
            if (args.Length < 4)
            {
                Console.Error.WriteLine(
                    "Must provide name of named pipe to communicate with, python directory, venv directory, python debugging port");
                Console.Error.WriteLine(
                    $"Received {args.Length} arguments: {string.Join(", ", args.Select(arg => "\"" + arg + "\""))}");
                Console.ReadLine();
                return -1;
            }

            pipeName = args[0];
            pythonLibDir = args[1];
            venvDir = args[2];
            pyDebugPort = args[3];

            // Flags are read only after the four positional values, so a flag placed among the
            // first four is taken as a positional value.
            for (int idx = 4; idx < args.Length; ++idx)
            {
                ProcessArg(args[idx]);
            }

            // The static flag is set before any Listener is constructed.
            Listener.DoDebugLogging = debugLogging;

            PipeToPortBridge? bridge = null;
            int portNumber = -1;
            // The debug port may be "pipe:<name>", which creates a bridge on pipe LOCAL\<name>
            // with a free loopback port, or a plain integer such as 5678 used directly; any other
            // text leaves portNumber at -1.
            if (pyDebugPort.StartsWith("pipe:"))
            {
                string expectingPipe = pyDebugPort.Substring("pipe:".Length);
                expectingPipe = "LOCAL\\" + expectingPipe;
                bridge = new PipeToPortBridge(expectingPipe);
                portNumber = bridge.PortNumber;
            }
            else if (int.TryParse(pyDebugPort, out int parsedPort))
            {
                portNumber = parsedPort;
            }

            Console.WriteLine($"Running on .NET version {Environment.Version} (CLR {RuntimeInformation.FrameworkDescription})");

            // The && short-circuits, so the Win32 token query is made only on Windows. An isolated
            // process gets the LOCAL\ prefix here, before the scheme checks below, so tcp: and
            // virtio: names are recognised only when the process is not isolated.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && ProcessHelpers.IsCurrentProcessIsolated())
            {
                if (debugLogging)
                {
                    Console.WriteLine("Process is isolated");
                }
                pipeName = "LOCAL\\" + pipeName;
            }
            else
            {
                if (debugLogging)
                {
                    Console.WriteLine("Process is NOT isolated");
                }

                if (expectAppContainer)
                {
                    Console.Error.WriteLine(
                        $"This process is not running under an AppContainer, but it was expected to be. Please run this process under an AppContainer.");
                    return 1;
                }
            }

            Console.WriteLine($"Running with python lib dir: {pythonLibDir}, venv dir: {venvDir}, pipe: {pipeName}, debug port: {portNumber}, debug log: {debugLogging}");

            // Process the argument as a pipe name if we can't process it as an int or a named device
            StreamMessageTransport? senderReceiver = null;
            // "tcp:" followed by a non-integer matches none of the schemes and ends up in the
            // named pipe branch, e.g. "tcp:abc" is used as a pipe name.
            if (pipeName.StartsWith("tcp:") && int.TryParse(pipeName.Substring("tcp:".Length), out int tcpPort))
            {
                senderReceiver = new TcpMessageTransport(null, tcpPort);
            }
            else if (pipeName.StartsWith("virtio:"))
            {
                string nameToLookFor = pipeName.Substring("virtio:".Length);
                // Unlike "virtio_control:", whose sixth character is an underscore, this branch
                // gets the virtio: prefix only.
                senderReceiver = GetVirtioTransport(debugLogging, nameToLookFor);
                if (senderReceiver == null)
                {
                    Console.Error.WriteLine("ERROR: Could not resolve '" + pipeName + "' to a communications channel.");
                    return -1;
                }

                // The READY message is sent before the Listener exists, so it is the first message
                // the remote side receives.
                SendReadyMessage(debugLogging, senderReceiver);
            }
            else if (pipeName.StartsWith("virtio_control:"))
            {
                string nameToLookFor = pipeName.Substring("virtio_control:".Length);
                senderReceiver = GetVirtioTransport(debugLogging, nameToLookFor);
                if (senderReceiver == null)
                {
                    Console.Error.WriteLine(
                        "ERROR: Could not resolve '" + pipeName + "' to a communications channel.");
                    return -1;
                }

                SendReadyMessage(debugLogging, senderReceiver);

                // We also need to start a heartbeat timer to kill ourselves if our parent process gets terminated, since this will leave zombie processes behind
                DateTime lastHeartbeat = DateTime.UtcNow;
                // Watchdog that is never awaited: each pass sleeps until HEARTBEAT_CHECK_INTERVAL
                // has passed since the last heartbeat, then exits the process if none has arrived
                // since. Example: heartbeat at T, another at T+5 min; the wake-up at T+20 finds
                // the deadline now at T+25, so it sleeps 5 more minutes. lastHeartbeat is shared
                // with the receive loop below through the closure.
                Task.Run(async () => {
                    while (true)
                    {
                        TimeSpan timeUntilNextCheck = QemuVmScriptHostManagerHeartbeat.HEARTBEAT_CHECK_INTERVAL - (DateTime.UtcNow - lastHeartbeat);
                        if (timeUntilNextCheck > TimeSpan.Zero)
                        {
                            await Task.Delay(timeUntilNextCheck);
                        }
                        
                        if (DateTime.UtcNow >= lastHeartbeat + QemuVmScriptHostManagerHeartbeat.HEARTBEAT_CHECK_INTERVAL)
                        {
                            Console.Error.WriteLine("ERROR: Did not get heartbeat signal. Terminating application.");
                            Environment.Exit(-1);
                        }
                    }
                });

                // Now, in this mode, we process one message at a time to figure out the guest device name to connect to, and then launch a new copy of ourselves to handle the actual script connection and communications
                Span<byte> messageBuffer = new byte[1024];
                // Maps each guest device name to the most recently started child for it.
                var processes = new Dictionary<string, Process>();
                while (true)
                {
                    if (debugLogging)
                    {
                        Console.WriteLine("Waiting for virtio_control guest device name message...");
                    }
                    
                    int messageLength = 0;
                    try
                    {
                        // A zero-length message is taken as the channel closing and ends the
                        // dispatcher with 0; a receive exception is logged, followed by a 500 ms
                        // pause and exit code -1.
                        messageLength = senderReceiver.GetMessage(messageBuffer, CancellationToken.None);

                        if (messageLength == 0)
                        {
                            return 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Exception when getting message: {ex}");
                        Thread.Sleep(500);
                        return -1;
                    }

                    string deviceName = Encoding.UTF8.GetString(messageBuffer.Slice(0, messageLength));
                    // A heartbeat only refreshes the timestamp read by the watchdog, so a device
                    // literally named HEARTBEAT can never get a child.
                    if (deviceName == QemuVmScriptHostManagerHeartbeat.HEARTBEAT_MESSAGE)
                    {
                        lastHeartbeat = DateTime.UtcNow;
                        continue;
                    }
                    
                    if (debugLogging)
                    {
                        Console.WriteLine("Got '" + deviceName + "' virtio_control guest device");
                    }

                    // Each device name has at most one child started by this loop: the old one is
                    // killed, and since Kill does not wait for the exit, a 250 ms pause follows
                    // before the replacement starts.
                    if (processes.TryGetValue(deviceName, out Process? oldProcess))
                    {
                        if (debugLogging)
                        {
                            Console.WriteLine("Killing existing process talking to '" + deviceName + "'...");
                        }
                        oldProcess.Kill();
                        Thread.Sleep(250);
                    }

                    if (debugLogging)
                    {
                        Console.WriteLine("Starting new process to talk to '" + deviceName + "'...");
                    }
                    // The child gets virtio:<device> as its channel, the same directories and the
                    // unparsed debug port text, plus both flags when set, so it takes the virtio
                    // branch above.
                    List<string> extraArgs = new List<string>
                    {
                        $"virtio:{deviceName}",
                        pythonLibDir,
                        venvDir,
                        pyDebugPort,
                    };
                    if (!expectAppContainer)
                    {
                        extraArgs.Add("--noAppContainer");
                    }
                    if (debugLogging)
                    {
                        extraArgs.Add("--debugLogging");
                    }

                    // Prefers the native launcher next to the assembly (IxriZo, or IxriZo.exe on
                    // Windows); if that file is absent it runs "dotnet <assembly path> ...", which
                    // is why the path is inserted as the first argument.
                    string location = typeof(Program).Assembly.Location;
                    string? assemblyDir = Path.GetDirectoryName(location) ?? string.Empty;
                    string executableName = Path.Combine(assemblyDir, "IxriZo");
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        executableName = Path.Combine(assemblyDir, "IxriZo.exe");
                    }
                    
                    if (!File.Exists(executableName))
                    {
                        executableName = "dotnet";
                        extraArgs.Insert(0, location);
                    }

                    Console.WriteLine("Starting child executable via '" + executableName + "'");
                    // Output is redirected only with debug logging, matching the Begin*ReadLine
                    // calls below, which require redirection.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = executableName,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = debugLogging,
                        RedirectStandardError = debugLogging,
                        Environment =
                        {
                            { "DOTNET_SKIP_FIRST_TIME_EXPERIENCE", "1" },
                            { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                            { "DOTNET_SYSTEM_GLOBALIZATION_INVARIANT", "1" },
                        },
                    };
                    foreach (string extraArg in extraArgs)
                    {
                        startInfo.ArgumentList.Add(extraArg);
                    }
                    // A failed start ends the whole dispatcher with -1, not just this device.
                    Process? newProcess = Process.Start(startInfo);
                    if (newProcess == null)
                    {
                        Console.Error.WriteLine("ERROR: Failed to start new script host process");
                        return -1;
                    }

                    // The id is captured once so every forwarded line is prefixed with it, e.g.
                    // "[1234] text" or "[1234 ERROR] text"; a null Data marks the end of the
                    // stream and is skipped.
                    var processId = newProcess.Id;
                    if (debugLogging)
                    {
                        newProcess.OutputDataReceived += (sender, args) =>
                        {
                            if (args.Data == null)
                            {
                                return;
                            }
                            Console.WriteLine($"[{processId}] {args.Data}");
                        };
                        newProcess.BeginOutputReadLine();
                        
                        newProcess.ErrorDataReceived += (sender, args) =>
                        {
                            if (args.Data == null)
                            {
                                return;
                            }
                            Console.WriteLine($"[{processId} ERROR] {args.Data}");
                        };
                        newProcess.BeginErrorReadLine();
                    }
                    
                    // Stash our new process in the process dictionary so we can kill it later if needed, and loop back
                    processes[deviceName] = newProcess;
                }
            }
            else
            {
                // Assume pipe
                senderReceiver = new NamedPipeMessageTransport(NamedPipeMessageTransport.Side.Server, pipeName, false);
            }

            if (senderReceiver == null)
            {
                Console.Error.WriteLine("ERROR: Could not resolve '" + pipeName + "' to a communications channel.");
                return -1;
            }

            // The last argument is a factory that takes the Python.NET global interpreter lock and
            // returns its handle.
            Listener messageListener = new Listener(senderReceiver, null, null, [
                typeof(GalteZa.IModel).Assembly,
                typeof(GalteZa.Extensions.IGridDataExporterDefinition).Assembly,
                typeof(GalteZa.Graphics.IModelGraphics).Assembly,
                typeof(WeltaNor.IScriptRunner).Assembly,
            ], o => Python.Runtime.Py.GIL());
            messageListener.Name = "Remote";

            // Python is set up with the resolved debug port (-1 when none) before the bridge
            // starts copying.
            PythonConfig.SetupPython(pythonLibDir, venvDir, portNumber, debugLogging);

            if (bridge != null)
            {
                // The bridge copy runs in the background while RunWithRootObject blocks; its task
                // is discarded, not awaited.
                _ = bridge.CopyFromPipeToPort();
            }
            
            // Log messages from the runner are written and flushed only when debug logging is on.
            ScriptRunner runner = new ScriptRunner(
                () => {},
                PythonConfig.SetupSitePackages,
                (msg) => {
                    if (debugLogging)
                    {
                        Console.Out.WriteLine(msg);
                        Console.Out.Flush();
                    }
                }
            );

            if (debugLogging)
            {
                Console.WriteLine("Starting script runner with pipe '" + pipeName + "'...");
            }

            // Blocks until the listener returns, after which the process exits with 0.
            messageListener.RunWithRootObject(runner);

            if (debugLogging)
            {
                Console.WriteLine("... closing script runner");
            }
            return 0;
        }
        catch (Exception ex)
        {
            // The exception is written to standard error, then this waits for a line on standard
            // input before returning -2.
            Console.Error.WriteLine(ex);
            Console.ReadLine();
            return -2;
        }
    }

    /// <summary>
    /// Blocks until the remote side connects, then sends the UTF-8 text READY; both virtio modes
    /// call this before any other traffic.
    /// </summary>
    private static void SendReadyMessage(bool debugLogging, StreamMessageTransport remoteSideTransport)
    {
        if (debugLogging)
        {
            Console.WriteLine("Waiting for virtio_control connection...");
        }
        remoteSideTransport.WaitForConnection();
        if (debugLogging)
        {
            Console.WriteLine("Putting 'READY' message on message transport...");
        }
        remoteSideTransport.PutMessage(Encoding.UTF8.GetBytes("READY"));
    }

    /// <summary>
    /// Scans /sys/class/virtio-ports for a port whose "name" file matches, trimmed and
    /// case-insensitively, then opens /dev/&lt;port directory name&gt;. Example:
    /// /sys/class/virtio-ports/vport0p1 named "ctl" maps to /dev/vport0p1. The first match whose
    /// device file exists wins; otherwise null. A missing sysfs directory makes GetDirectories
    /// throw, which Main's outer catch turns into -2.
    /// </summary>
    private static StreamMessageTransport? GetVirtioTransport(bool debugLogging, string virtioName)
    {
        IEnumerable<string> virtioPortDirectories = Directory.GetDirectories("/sys/class/virtio-ports");
        foreach (string virtioPortDir in virtioPortDirectories)
        {
            string virtioPortNameFile = Path.Combine(virtioPortDir, "name");
            if (File.Exists(virtioPortNameFile) && string.Compare(File.ReadAllText(virtioPortNameFile).Trim(), virtioName, ignoreCase: true) == 0)
            {
                string virtioPortName = new DirectoryInfo(virtioPortDir).Name;
                string virtioPortDevice = Path.Combine("/dev", virtioPortName);
                if (File.Exists(virtioPortDevice))
                {
                    // OK, this looks like it should be our device file
                    if (debugLogging)
                    {
                        Console.WriteLine($"Found '{virtioName}' at '{virtioPortDevice}'");
                    }
                    return new FileMessageTransport(virtioPortDevice);
                }
            }
        }

        if (debugLogging)
        {
            Console.WriteLine("Did not find '" + virtioName + "'");
        }
        return null;
    }
}
