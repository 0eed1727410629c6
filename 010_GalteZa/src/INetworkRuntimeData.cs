namespace GalteZa
{
    /// <summary>
    /// Run-time data of a network.
    /// </summary>
    public interface INetworkRuntimeData : IElementData
    {
    }
}
