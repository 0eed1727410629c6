/*
 * Relays bytes between a single-instance named pipe server and a TCP connection on the loopback
 * interface. The constructor picks a port first and then creates the pipe. RelayAsync waits for
 * one pipe client, connects to that port, copies both directions at once until either ends, and
 * then disconnects the pipe.
 */
namespace ScriptHost;

using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32.SafeHandles;
using Python.Runtime;
using GalteZa;

using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using InvalidCastException = System.InvalidCastException;

internal class PipeBridge
{
	private readonly NamedPipeServerStream pipe;

	private readonly int port;

	internal NamedPipeServerStream Pipe() => pipe;

	internal int Port() => port;

	public PipeBridge(string pipeName)
	{
		port = ReserveFreePort();
		pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
	}

	/// <summary>
	/// Binding to port 0 makes the OS pick a free loopback port. The listener is stopped before
	/// returning, so the number is free only when it is read and is not held afterwards.
	/// </summary>
	private static int ReserveFreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return freePort;
	}

	/// <summary>
	/// Because of Conditional, calls to this method are dropped unless DEBUG is defined.
	/// </summary>
	[Conditional("DEBUG")]
	private static void Log(string message)
	{
		Console.WriteLine(message);
	}

	public async Task RelayAsync()
	{
		await Pipe().WaitForConnectionAsync();
		using (TcpClient client = new TcpClient())
		{
			await client.ConnectAsync(IPAddress.Loopback, Port());
			NetworkStream stream = client.GetStream();
			Task pipeToSocket = Pipe().CopyToAsync(stream);
			Task socketToPipe = stream.CopyToAsync(Pipe());
			// When one direction ends, both ends are closed, so the other copy stops too.
			await Task.WhenAny(pipeToSocket, socketToPipe);
			client.Close();
			Pipe().Disconnect();
		}
	}
}
