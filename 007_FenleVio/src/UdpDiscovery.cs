using System;

namespace FenleVio;

public static class UdpDiscovery
{
  /// <summary>
  /// Broadcast text that runners listen for on BroadcastPort; both sides must use the same string.
  /// </summary>
  public const string DiscoverReplicationRunnersRequest = "Dorvetec_Discover_ReplicationRunners";

  public const int BroadcastPort = 15143;

  /// <summary>
  /// Where the discovery request and the runners' answers are broadcast: the local network
  /// (255.255.255.255) unless the DORVETEC_DISCOVERY_ADDRESS setting names another broadcast address,
  /// such as the loopback network's 127.255.255.255, which keeps discovery on this machine.
  /// </summary>
  public static System.Net.IPAddress BroadcastAddress => System.Net.IPAddress.Parse(Environment.GetEnvironmentVariable("DORVETEC_DISCOVERY_ADDRESS") ?? "255.255.255.255");

  public static string FormatReplicationRunnerUriPayload(Uri uri)
  {
    return $"Dorvetec_ReplicationRunner_Address::{uri}";
  }

  public static bool TryParseReplicationRunnerUriPayload(string stringData, out Uri uriValue)
  {
    // Must match the prefix in FormatReplicationRunnerUriPayload, or replies will never parse.
    const string prefix = "Dorvetec_ReplicationRunner_Address::";

    // Ordinal versus culture comparison follows the default StartsWith(string) overload; a null
    // stringData throws here.
    if (stringData.StartsWith(prefix))
    {
      var stringUriData = stringData[prefix.Length..];
      // Only absolute URIs are accepted, so a relative or malformed address yields false instead
      // of an exception from new Uri.
      var isValid = Uri.IsWellFormedUriString(stringUriData, UriKind.Absolute);

      if (isValid)
      {
        uriValue = new Uri(stringUriData);
        return true;
      }
    }

    uriValue = null;
    return false;
  }
}
