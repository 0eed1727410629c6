/*
 * Announces a replication runner URI by UDP broadcast and answers discovery requests on the same
 * port. The constructor binds a shared socket, starts a background receive loop and sends one
 * announcement. Each matching request received later triggers another announcement. Dispose
 * cancels the token and closes the socket so the loop ends, then waits briefly for it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace App.Caching
{
    internal class UdpDiscoveryBroadcaster : IDisposable
    {
        /// <summary>
        /// Shared by the receive loop and Dispose: cancelling it ends a pending ReceiveAsync and
        /// stops the loop condition.
        /// </summary>
        private readonly CancellationTokenSource cancellationToken = new CancellationTokenSource();

        private readonly Task discoveryResponseTask;
        private readonly UdpClient udpClient;
        private readonly Uri replicationRunnerUri;

        public UdpDiscoveryBroadcaster(Uri replicationRunnerUri)
        {
            // Any failure during setup is only traced, so the object can exist with a null socket
            // or task. Dispose copes with that through its null-conditional calls.
            try
            {

                this.replicationRunnerUri = replicationRunnerUri;

                udpClient = new UdpClient();

                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, optionValue: true);
                // Turning off exclusive use lets other sockets on this machine bind the same port
                // alongside this one.
                udpClient.Client.ExclusiveAddressUse = false;
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 15143));


                discoveryResponseTask = ReceiveLoop(cancellationToken.Token);

                SendBroadcastPing();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Got exception attempting to setup discovery broadcast. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        private void SendBroadcastPing()
        {
            Console.WriteLine($"Broadcasting replication runner address of {replicationRunnerUri} to local network...");
            var broadcastBytes = System.Text.Encoding.ASCII.GetBytes(FenleVio.UdpDiscovery.FormatReplicationRunnerUriPayload(replicationRunnerUri));

            Publishing.BroadcastPayloads.BroadcastBytes(broadcastBytes, 15143);
        }

        private async Task ReceiveLoop(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var packetData = await udpClient.ReceiveAsync(cancellationToken);

                    // Only non-null payloads under 2048 bytes are decoded. Larger packets are
                    // ignored and the loop waits for the next one.
                    if (packetData.Buffer != null && packetData.Buffer.Length < 2048)
                    {
                        var messageReceived = System.Text.Encoding.ASCII.GetString(packetData.Buffer);

                        // The string comparison is exact and ordinal, so any extra bytes, such as
                        // a trailing newline, mean no reply is sent.
                        if (messageReceived == "Dorvetec_Discover_ReplicationRunners")
                        {
                            SendBroadcastPing(); // Send broadcast message back out

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Exception when waiting to receive UDP broadcast! Message: " + ex.Message);
            }
        }

        public void Dispose()
        {
            cancellationToken.Cancel();

            udpClient?.Close();
            udpClient?.Dispose();

            try
            {
                // Waits at most half a second. A loop still running after that is not waited on
                // any further before the token source is disposed.
                discoveryResponseTask?.Wait(TimeSpan.FromSeconds(0.5));
            }
            finally
            {
                cancellationToken.Dispose();
            }
        }
    }
}
