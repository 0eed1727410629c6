namespace App.Caching
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;

    /// <summary>
    /// Runs a request to a replication runner node. A request the channel fails or times out on is
    /// traced and reported as false, so the caller gives up on the file instead of waiting for it.
    /// </summary>
    internal static class ReplicationRunnerRequest
    {
        public static bool TryRun(Action request)
        {
            try
            {
                request();
                return true;
            }
            catch (CommunicationException ex)
            {
                Trace.WriteLine(message: $"Request to the replication runner failed. Message: {ex.Message}");
                return false;
            }
            catch (TimeoutException ex)
            {
                Trace.WriteLine(message: $"Request to the replication runner timed out. Message: {ex.Message}");
                return false;
            }
        }
    }
}
