/*
 * Agent runtime data for an entity, adding the network it is currently on.
 */
namespace GalteZa
{
    public interface IEntityRuntimeData : IAgentRuntimeData
    {
        INetworkRuntimeData CurrentNetwork { get; }
    }
}
