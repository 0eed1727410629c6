using System.Collections.Generic;

namespace GalteZa
{
    /// <summary>
    /// The links of a network; a link joins or leaves the network through Add and Remove.
    /// </summary>
    public interface INetworkLinks : ICollection<ILinkObject>
    {
    }
}
