/*
 * One step of a shortest path: the link taken and the node it ends at.
 */
namespace GalteZa
{
	public interface IShortestPathInformation
	{
		ILinkRuntimeData Link { get; }
		INodeRuntimeData EndingNode { get; }
	}
}
