namespace AddInRegistry
{
    /// <summary>
    /// A run's pool kept under its material manager slot. The run creates it on first request;
    /// no code reads anything from it, so it has no members.
    /// </summary>
    internal class EdgeNodePool
    {
    }
}
