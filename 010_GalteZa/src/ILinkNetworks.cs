using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// The networks a link belongs to; a link joins or leaves a network through Add and Remove.
    /// </summary>
    public interface ILinkNetworks : ICollection<INetworkElementObject>
    {
    }
}
