using System;
using System.Buffers;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Presentation;

namespace App.Drawing;

/// <summary>
/// The App's end of the link to a script host: length-prefixed messages (a four-byte length, then
/// the bytes) over the host's pair of named pipes, or over one socket in both directions, which is
/// how a VM's sockets are reached. The host serves the pipes "&lt;name&gt;remote_in" and
/// "&lt;name&gt;remote_out"; this end writes to the first and reads from the second.
/// </summary>
internal class ScriptHostConnection : IMessagePipe, IDisposable
{
    /// <summary>
    /// Milliseconds each pipe waits for the host on Connect.
    /// </summary>
    private const int ConnectTimeout = 30000;

    private readonly object readLock = new object();
    private readonly object writeLock = new object();
    private readonly ConnectionKind kind;
    private readonly NamedPipeClientStream inStream;
    private readonly NamedPipeClientStream outStream;
    private bool disposed;

    public ScriptHostConnection(ConnectionKind kind, string name, bool bidirectional)
    {
        this.kind = kind;
        if (bidirectional)
        {
            // One pipe or socket carries both directions, so both fields hold the same stream.
            var sharedPipe = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            inStream = sharedPipe;
            outStream = sharedPipe;
        }
        else
        {
            inStream = new NamedPipeClientStream(".", name + "remote_out", PipeDirection.InOut);
            outStream = new NamedPipeClientStream(".", name + "remote_in", PipeDirection.InOut);
        }
    }

    public ConnectionKind GetKind() => kind;

    public void Connect()
    {
        outStream.Connect(ConnectTimeout);
        if (inStream != outStream)
        {
            inStream.Connect(ConnectTimeout);
        }
    }

    /// <summary>
    /// This end only connects; the host waits for it.
    /// </summary>
    public void WaitForConnection()
    {
        Connect();
    }

    /// <summary>
    /// Returns the message's length, or 0 once the other side has closed or this end is disposed.
    /// A message longer than the buffer throws InvalidDataException. Cancellation is checked before
    /// each read and also ends a read that is waiting.
    /// </summary>
    public int GetMessage(Span<byte> buffer, CancellationToken cancellationToken)
    {
        if (disposed)
        {
            return 0;
        }
        try
        {
            using (cancellationToken.Register(() => inStream.Dispose()))
            {
                lock (readLock)
                {
                    var lengthBytes = new byte[4];
                    if (!ReadExactly(lengthBytes, cancellationToken))
                    {
                        return 0;
                    }
                    int length = BitConverter.ToInt32(lengthBytes, 0);
                    if (length < 0 || length > buffer.Length)
                    {
                        throw new InvalidDataException($"Message length {length} is outside the range 0 to {buffer.Length}.");
                    }
                    var message = new byte[length];
                    if (!ReadExactly(message, cancellationToken))
                    {
                        return 0;
                    }
                    message.CopyTo(buffer);
                    return length;
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return 0;
        }
    }

    private bool ReadExactly(byte[] bytes, CancellationToken cancellationToken)
    {
        int total = 0;
        while (total < bytes.Length)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int read = inStream.Read(bytes, total, bytes.Length - total);
            if (read == 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return false;
            }
            total += read;
        }
        return true;
    }

    /// <summary>
    /// A message put after Dispose, or onto a broken pipe, is dropped.
    /// </summary>
    public void PutMessage(ReadOnlySpan<byte> message)
    {
        if (disposed)
        {
            return;
        }
        try
        {
            lock (writeLock)
            {
                byte[] frame = ArrayPool<byte>.Shared.Rent(message.Length + 4);
                try
                {
                    BitConverter.GetBytes(message.Length).CopyTo(frame, 0);
                    message.CopyTo(frame.AsSpan(4));
                    outStream.Write(frame, 0, message.Length + 4);
                    outStream.Flush();
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(frame);
                }
            }
        }
        catch (IOException ex) when (disposed || !outStream.IsConnected)
        {
            Console.WriteLine($"Failed to write message. Exception: {ex}");
        }
        catch (ObjectDisposedException ex) when (disposed)
        {
            Console.WriteLine($"Failed to write message when object is disposed. Exception: {ex}");
        }
    }

    public void Dispose()
    {
        disposed = true;
        inStream.Dispose();
        if (outStream != inStream)
        {
            outStream.Dispose();
        }
    }

    /// <summary>
    /// Client is the App's end of a host's pipes; gee is the kind VmHostPool opens a VM's sockets
    /// with. Both connect to a side that is already serving.
    /// </summary>
    public enum ConnectionKind
    {
        gee,
        Client,
    }
}
