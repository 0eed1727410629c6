/*
 * Sends and receives framed messages over a pair of streams, where each frame is a four-byte
 * length prefix in the machine's byte order followed by the payload. Separate read and write locks
 * keep concurrent callers from interleaving frames. Subclasses supply the streams and the
 * connection steps. They also supply flags that make reads return zero and writes do nothing once
 * the transport is unusable.
 */
using System.IO.Pipes;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Net.Sockets;

namespace DalroBex;

public interface IMessageTransport
{
    int GetMessage(Span<byte> buffer, CancellationToken ct);
    void PutMessage(ReadOnlySpan<byte> message);
    void Connect();
    void WaitForConnection();
}

public abstract class StreamMessageTransport : IMessageTransport
{
    private readonly object _readLock = new();
    private readonly object _writeLock = new();

    protected abstract Stream InStream { get; }

    protected abstract Stream OutStream { get; }

    public abstract void Connect();
    public abstract void WaitForConnection();

    protected virtual bool CanGetMessage
    {
        get => true;
    }

    protected virtual bool CanPutMessage
    {
        get => true;
    }


    /// <summary>
    /// Reads one frame into buffer and returns its payload length. Zero means reading is disabled,
    /// the stream ended, or it failed or was disposed, so an empty message looks the same as none.
    /// </summary>
    public int GetMessage(Span<byte> buffer, CancellationToken ct)
    {
        if(InStream is null)
        {
            throw new InvalidOperationException();
        }

        if (!CanGetMessage)
        {
            return 0;
        }

        try
        {
            var len = 0;
            lock (_readLock)
            {
                var lenbuf = new byte[4];
                var lent = 0;
                // Stream.Read may return fewer bytes than requested, so this loops until all four
                // prefix bytes arrive; a zero read partway through abandons the frame.
                while (lent < lenbuf.Length)
                {
                    var read = InStream.Read(lenbuf, lent, lenbuf.Length - lent);
                    if (read == 0) return 0;
                    lent += read;
                }
                len = BitConverter.ToInt32(lenbuf, 0);
                // An oversized prefix throws rather than returning zero; for example, a length of
                // 5000 with a 4096-byte buffer raises InvalidDataException, which the catches
                // below do not handle.
                if (len < 0 || len > buffer.Length)
                {
                    throw new InvalidDataException($"Message length {len} is outside the range 0 to {buffer.Length}.");
                }

                // The payload is filled completely into a temporary array and then copied to the
                // front of buffer, leaving the rest of buffer untouched.
                var msgbuf = new byte[len];
                int msgt = 0;
                while (msgt < msgbuf.Length)
                {
                    var read = InStream.Read(msgbuf, msgt, msgbuf.Length - msgt);
                    if (read == 0) return 0;
                    msgt += read;
                }

                msgbuf.CopyTo(buffer);
            }
            return len;
        }
        catch (IOException)
        {
            return 0;
        }
        catch (ObjectDisposedException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Prefix and payload go out in a single Write followed by Flush under the write lock, so
    /// frames from different threads stay whole.
    /// </summary>
    public void PutMessage(ReadOnlySpan<byte> message)
    {
        if (OutStream is null)
        {
            throw new InvalidOperationException();
        }

        if (!CanPutMessage)
        {
            return;
        }

        try
        {
            lock(_writeLock)
            {
                // The pool may return a larger array than requested, so only message.Length + 4
                // bytes are written from it.
                var buf = System.Buffers.ArrayPool<byte>.Shared.Rent(message.Length + 4);
                BitConverter.GetBytes(message.Length).CopyTo(buf, 0);
                Span<byte> bufspan = buf.AsSpan();
                message.CopyTo(bufspan[4..]);
                OutStream.Write(buf, 0, message.Length + 4);
                OutStream.Flush();

                System.Buffers.ArrayPool<byte>.Shared.Return(buf);
            }
        }
        catch (IOException e) when(!CanPutMessage)
        {
            // Failures are logged and swallowed only when writing is disabled or the message
            // reports a broken pipe; any other exception reaches the caller.
            Console.WriteLine($"Failed to write message. Exception: {e}");
        }
        catch (IOException e) when (e.Message.Contains("Pipe is broken"))
        {
            Console.WriteLine($"Failed to write message when pipe is broken. Exception: {e}");
        }
        catch (ObjectDisposedException e) when (!CanPutMessage)
        {
            Console.WriteLine($"Failed to write message when object is disposed. Exception: {e}");
        }
    }
}
