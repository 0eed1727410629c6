/*
 * Runtime data of a fixed object, including the nodes associated with it.
 */
using System.Collections.Generic;

namespace GalteZa
{
    public interface IFixedRuntimeData : IIntelligentObjectRuntimeData, IElementData
    {
        IEnumerable<INodeRuntimeData> AssociatedNodes { get; }
    }
}
