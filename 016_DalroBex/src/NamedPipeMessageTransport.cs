/*
 * Carries messages over named pipes, using either one pipe in both directions or two pipes with
 * one per direction. The constructor only creates the streams. The server side must call
 * WaitForConnection and the client side Connect before use, and InStream and OutStream hand the
 * chosen streams to the base class.
 */
using System.IO.Pipes;

namespace DalroBex
{
	public class NamedPipeMessageTransport : StreamMessageTransport, IDisposable
	{
		public NamedPipeMessageTransport(Side side, string pipeName, bool bBidirectional = false)
		{
			Bidirectional = bBidirectional;

			if (side == Side.Server)
			{
				if (Bidirectional)
				{
					var sharedPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut);
					PipeStreamIn = sharedPipe;
					PipeStreamOut = sharedPipe;
				}
				else
				{
					// The pairs are crossed: for pipe name "x" the server reads "xremote_in",
					// which the client writes, and the client reads "xremote_out".
					PipeStreamIn = new NamedPipeServerStream(pipeName + "remote_in", PipeDirection.InOut);
					PipeStreamOut = new NamedPipeServerStream(pipeName + "remote_out", PipeDirection.InOut);
				}
			}
			else // Client Side
			{
				if (Bidirectional)
				{
					var sharedPipe = new NamedPipeClientStream(pipeName);
					PipeStreamIn = sharedPipe;
					PipeStreamOut = sharedPipe;
				}
				else // unidirectional
				{
					PipeStreamIn = new NamedPipeClientStream(pipeName + "remote_out");
					PipeStreamOut = new NamedPipeClientStream(pipeName + "remote_in");
				}
			}
		}

		private bool Bidirectional { get; }

		protected override bool CanGetMessage => !_bDisposed;

		protected override bool CanPutMessage => !_bDisposed;

		public void Dispose()
		{
			_bDisposed = true;
			PipeStreamIn?.Dispose();
			PipeStreamOut?.Dispose();
		}

		public override void WaitForConnection()
		{
			Console.WriteLine("Server connecting to named pipes...");

			((NamedPipeServerStream)PipeStreamIn).WaitForConnection();
			// This is skipped when both properties share one stream, and the casts fail on a
			// client-side instance.
			if (PipeStreamOut != PipeStreamIn)
				((NamedPipeServerStream)PipeStreamOut).WaitForConnection();
			Console.WriteLine("Server connected to named pipes.");
		}

		public override void Connect()
		{
			Console.WriteLine("Client connecting to named pipes...");

			((NamedPipeClientStream)PipeStreamOut).Connect(DEFAULT_CONNECT_TIMEOUT);

			// Client and server both handle the "remote_in" pipe first, so they pair up in the
			// same order; each Connect throws TimeoutException after 30 seconds.
			if (PipeStreamOut != PipeStreamIn)
				((NamedPipeClientStream)PipeStreamIn).Connect(DEFAULT_CONNECT_TIMEOUT);

			Console.WriteLine("Client connected to named pipes.");
		}

		private PipeStream PipeStreamIn { get; }

		private PipeStream PipeStreamOut { get; }

		protected override Stream InStream => PipeStreamIn;

		protected override Stream OutStream => PipeStreamOut;

		public enum Side
		{
			Server,
			Client
		};

		private bool _bDisposed;

		private const int DEFAULT_CONNECT_TIMEOUT = 30000;
	}
}
