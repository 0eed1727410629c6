namespace Publishing
{
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Sends a discovery payload to the discovery broadcast address (FenleVio.UdpDiscovery.BroadcastAddress):
    /// every machine of the local network unless the setting names another.
    /// </summary>
    internal static class BroadcastPayloads
    {
        public static void BroadcastBytes(byte[] payload, int port)
        {
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(payload, payload.Length, new IPEndPoint(FenleVio.UdpDiscovery.BroadcastAddress, port));
            }
        }
    }
}
