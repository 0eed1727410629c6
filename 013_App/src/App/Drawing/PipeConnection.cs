/*
 * Sends and receives length-prefixed messages over a stream. MessageTransport does the framing and
 * locking, and PipeConnection supplies one FileStream, opened on a path, as both its read and
 * write stream. The stream is opened in the constructor, so Connect and WaitForConnection have
 * nothing to do. Reads and writes take separate locks, so one reader and one writer can run at
 * once.
 */
using System;
using System.IO;
using App.Adapters;
using Microsoft.Win32.SafeHandles;

namespace App.Drawing;
internal class PipeConnection : MessageTransport, IDisposable
{
   readonly string path;
   readonly FileStream readStream, writeStream;

   public PipeConnection(string path)
   {
      this.path = path;
      
      // One read-write stream with no sharing serves both directions; in .NET a buffer size of 1
      // turns off FileStream's own buffering.
      FileStream stream = new FileStream(GetPath(), FileMode.Open,
       FileAccess.ReadWrite, FileShare.None, 1);

      readStream = stream;
      writeStream = stream;
   }

   string GetPath() => path;
   FileStream GetReader() => readStream;
   FileStream GetWriter() => writeStream;

   protected override Stream ReadStream => GetReader();
   protected override Stream WriteStream => GetWriter();

   public override void Connect() { }

   public override void WaitForConnection() { }
   
   public void Dispose()
   {
      GetReader().Dispose();
      GetWriter().Dispose();
   }
}

/// <summary>
/// A message pipe over a read stream and a write stream: each message goes as its length in four
/// bytes followed by its bytes, the framing ScriptHostConnection and the script host use.
/// </summary>
internal abstract class MessageTransport : Presentation.IMessagePipe
{
   private readonly object readLock = new object();
   private readonly object writeLock = new object();

   protected abstract Stream ReadStream { get; }
   protected abstract Stream WriteStream { get; }

   public abstract void Connect();
   public abstract void WaitForConnection();

   /// <summary>
   /// Returns the message's length, or 0 once the other side has closed or the stream is
   /// disposed. A message longer than the buffer throws InvalidDataException.
   /// </summary>
   public int GetMessage(Span<byte> buffer, System.Threading.CancellationToken cancellationToken)
   {
      try
      {
         lock (readLock)
         {
            var lengthBytes = new byte[4];
            // Running out of bytes before the four header bytes arrive means the other side
            // closed. A zero-length message also returns 0.
            if (!ReadExactly(lengthBytes, cancellationToken))
            {
               return 0;
            }
            int length = BitConverter.ToInt32(lengthBytes, 0);
            // The length is checked before allocating. InvalidDataException, like
            // OperationCanceledException from cancellation, is not caught below and reaches the
            // caller.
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
      catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
      {
         return 0;
      }
   }

   private bool ReadExactly(byte[] bytes, System.Threading.CancellationToken cancellationToken)
   {
      int total = 0;
      // Stream.Read may return fewer bytes than asked for, so the loop continues until the array
      // is full. A read of 0 means end of stream, and the partial bytes are dropped.
      while (total < bytes.Length)
      {
         cancellationToken.ThrowIfCancellationRequested();
         int read = ReadStream.Read(bytes, total, bytes.Length - total);
         if (read == 0)
         {
            return false;
         }
         total += read;
      }
      return true;
   }

   public void PutMessage(ReadOnlySpan<byte> message)
   {
      lock (writeLock)
      {
         // Header and body are sent with one Write. For example, a 5-byte message becomes a 9-byte
         // frame whose first four bytes hold 5, in machine byte order.
         byte[] frame = new byte[message.Length + 4];
         BitConverter.GetBytes(message.Length).CopyTo(frame, 0);
         message.CopyTo(frame.AsSpan(4));
         WriteStream.Write(frame, 0, frame.Length);
         WriteStream.Flush();
      }
   }
}
