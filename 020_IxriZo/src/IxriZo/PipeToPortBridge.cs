/*
 * Bridges a named pipe to a loopback TCP port: the constructor picks a free port and creates a
 * single-instance asynchronous pipe server, and CopyFromPipeToPort later joins the two. The port
 * must have a listener by the time the pipe client connects.
 */
using System.Net;
using System.Net.Sockets;
using System.IO.Pipes;
using System.Diagnostics;

namespace IxriZo;

internal class PipeToPortBridge
{
    internal NamedPipeServerStream ServerStream { get; }
    internal int PortNumber { get; }

    public PipeToPortBridge(string pipeName)
    {
        PortNumber = GetOpenPort();
        ServerStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    /// <summary>
    /// Binding to port 0 makes the OS choose a free loopback port, which is read back and then
    /// released so another component can listen on it.
    /// </summary>
    private static int GetOpenPort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Conditional("DEBUG")]
    private static void DebugLog(string msg)
    {
        Console.WriteLine(msg);
    }

    /// <summary>
    /// Waits for one pipe client, then connects to the chosen port and copies bytes both ways; the
    /// task completes only after both copy directions have finished.
    /// </summary>
    public async Task CopyFromPipeToPort()
    {
        await ServerStream.WaitForConnectionAsync();
        
        using TcpClient client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, PortNumber);

        var clientStream = client.GetStream();
        
        // Copy both ways
        await Task.WhenAll([
            ServerStream.CopyToAsync(clientStream),
            clientStream.CopyToAsync(ServerStream),
        ]);
    }
}
