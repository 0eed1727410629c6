namespace AddInLoader
{
    /// <summary>
    /// The addresses of the remote replication runners the settings list; Main sets them at start.
    /// </summary>
    internal static class ReplicationRunnerRegistry
    {
        public static string[] Addresses { get; private set; } = new string[0];

        public static void SetAddresses(string[] addresses)
        {
            Addresses = addresses ?? new string[0];
        }
    }
}
