namespace AddInContexts;

/// <summary>
/// The settings a script host is started with: the Python debugging port, whether it runs
/// sandboxed, with debug logging, and with its debugging port forwarded into the sandbox.
/// </summary>
internal class HostOptions
{
    private readonly int port;
    private readonly bool useSandbox;
    private readonly bool debugLogging;
    private readonly bool pipeForwarding;

    public HostOptions(int port, bool useSandbox, bool debugLogging, bool pipeForwarding)
    {
        this.port = port;
        this.useSandbox = useSandbox;
        this.debugLogging = debugLogging;
        this.pipeForwarding = pipeForwarding;
    }

    public int GetPort() => port;

    public bool UseSandbox() => useSandbox;

    public bool IsDebugLogging() => debugLogging;

    /// <summary>
    /// The name VmHostPool reads the debug logging flag under.
    /// </summary>
    public bool b() => debugLogging;

    public bool IsPipeForwardingEnabled() => pipeForwarding;
}
