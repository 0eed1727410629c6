namespace Presentation
{
    /// <summary>
    /// The registry a remoting listener keeps for the references it hands out. The listener
    /// creates one with itself and returns it from GetRegistry; no caller reads anything from it
    /// yet, so it declares no members.
    /// </summary>
    internal class ReferenceRegistry
    {
    }
}
