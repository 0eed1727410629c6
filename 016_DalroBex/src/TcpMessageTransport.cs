/*
 * Implements the stream transport over TCP. With no peer port it acts as a server bound on all
 * IPv4 interfaces; otherwise it acts as a client aimed at the loopback address. The server accepts
 * one connection and sends a single byte of 42. The client keeps retrying for up to two minutes
 * until it receives that byte. Both sides then read and write through one NetworkStream, and
 * Dispose turns off further reads and writes before closing it.
 */
using System.Net;
using System.Net.Sockets;

namespace DalroBex;

public class TcpMessageTransport : StreamMessageTransport, IDisposable
{
    bool _bDisposed = false;

    TimeSpan ClientConnectTotalTimeout { get; } = TimeSpan.FromMinutes(2);

    Socket Socket { get; set; }

    NetworkStream? NetworkStream { get; set; }

    int? OtherPort { get; }
    /// <summary>
    /// A null thisPort binds port 0, letting the OS choose a port that Port then reports; clients
    /// ignore thisPort.
    /// </summary>
    public TcpMessageTransport(int? otherPort = null, int? thisPort = null)
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        if (otherPort is null)//server
        {
            var endpoint = new IPEndPoint(IPAddress.Any, thisPort.GetValueOrDefault());
            Console.WriteLine($"Server binding to endpoint: {endpoint}");
            socket.Bind(endpoint);
            Socket = socket;
        }
        else//client
        {
            OtherPort = otherPort;
            Socket = socket;
        }
    }

    protected override Stream InStream => NetworkStream!;

    protected override Stream OutStream => NetworkStream!;

    /// <summary>
    /// LocalEndPoint is set on a server after Bind, but on a client only after Connect succeeds.
    /// </summary>
    public int Port => ((IPEndPoint)Socket.LocalEndPoint!).Port;

    public override void WaitForConnection()
    {
        Console.WriteLine("Server waiting on connection...");
        try
        {
            Socket.Listen(100);

            Console.WriteLine("Server accepting...");

            // Only the first accepted connection is used; the listening socket is left open and
            // owned by this instance.
            var sock = Socket.Accept();

            Console.WriteLine("Server sending init payload...");

            sock.Send([42]);

            Console.WriteLine("Server creating network stream...");
            // Passing true makes closing the stream also close the accepted socket.
            NetworkStream = new(sock, true);

            Console.WriteLine("Server connected.");
        }
        catch(Exception e)
        {
            // Errors are logged rather than thrown, leaving NetworkStream null, so a later
            // GetMessage or PutMessage throws InvalidOperationException.
            Console.WriteLine($"Got exception waiting for server connection. Exception: {e}");
        }
    }

    public override void Connect()
    {

        if (OtherPort is null)
        {
            throw new InvalidOperationException("Cannot connect from server side");
        }

        Console.WriteLine("Client connecting to tcp port...");
        var endpoint = new IPEndPoint(IPAddress.Loopback, OtherPort!.Value);

        DateTime endCheck = DateTime.UtcNow + ClientConnectTotalTimeout;
        while (DateTime.UtcNow < endCheck)
        {
            try
            {
                Socket.Connect(endpoint);


                byte[] buf = new byte[1];
                // With the two-second timeout, a silent server raises SocketException, which is
                // caught and counts as one failed attempt.
                Socket.ReceiveTimeout = 2000;
                if (Socket.Receive(buf, SocketFlags.None) > 0 && buf[0] == 42)
                {
                    Console.WriteLine("Server indicated readiness");
                    Socket.ReceiveTimeout = 0;
                    break;
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine($"Guest not ready ({ex.SocketErrorCode}). Retrying...");
            }

            // A socket that failed to connect or gave no 42 is replaced, and the loop waits half a
            // second before trying again.
            Socket.Dispose();
            Socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Thread.Sleep(500);
        }

        // Once time runs out, Socket is the fresh unconnected replacement, so this throws.
        if(!Socket.Connected)
        {
            throw new InvalidOperationException($"Could not connect via TCP to server process");
        }

        // This stream does not own the socket, which is why Dispose also disposes Socket itself.
        NetworkStream = new(Socket);
        
        Console.WriteLine("Client connected to tcp.");
    }

    protected override bool CanGetMessage => !_bDisposed;

    protected override bool CanPutMessage => !_bDisposed;

    public void Dispose()
    {
        // The flag is set first so that racing calls return early and PutMessage's filtered
        // catches log errors instead of throwing.
        _bDisposed = true;

        NetworkStream?.Close();
        NetworkStream?.Dispose();
        Socket.Dispose();
    }
}
