/*
 * Runtime node data that can return the shortest-path steps to another node over a given network,
 * each step a link and its ending node.
 */
using System.Collections.Generic;

namespace GalteZa
{
	public interface INodeRuntimeData : IIntelligentObjectRuntimeData, IElementData
	{
		IEnumerable<IShortestPathInformation> GetShortestPathTo(INodeRuntimeData otherNode, INetworkRuntimeData network);
	}
}
