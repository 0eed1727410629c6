/*
 * Passes messages inside one process through two shared queues: PutMessage enqueues a copy of each
 * message on OutgoingMessages, and GetMessage spins until IncomingMessages yields one or the token
 * is cancelled.
 */
using System.Collections.Concurrent;

namespace DalroBex
{
	public class LocalTransport : IMessageTransport
	{
		public LocalTransport(ConcurrentQueue<byte[]> incomingMessages, ConcurrentQueue<byte[]> outgoingMessages)
		{
			IncomingMessages = incomingMessages;
			OutgoingMessages = outgoingMessages;
		}

		private ConcurrentQueue<byte[]> IncomingMessages { get; }

		private ConcurrentQueue<byte[]> OutgoingMessages { get; }

		public int GetMessage(Span<byte> buffer, CancellationToken ct)
		{
			byte[]? received = null;

			// On cancellation this returns 0, and the buffer must be at least as long as the
			// message or the span copy throws.
			while (!IncomingMessages.TryDequeue(out received) && !ct.IsCancellationRequested)
			{
			}

			if (received != null)
				received.CopyTo(buffer);

			if (received == null)
				return 0;

			return received.Length;
		}

		public void PutMessage(ReadOnlySpan<byte> message)
		{
			// The span cannot be stored past this call, so the bytes are copied into a new array
			// first.
			var copy = new byte[message.Length];
			message.CopyTo(copy);
			OutgoingMessages.Enqueue(copy);
		}

		public void Connect()
		{
		}

		public void WaitForConnection()
		{
		}
	}
}
