/*
 * Recycles ShortestPathNode objects through a free list threaded through NextFree. Acquire also
 * registers the node with its TransferNode and adds it to the network. Release undoes both,
 * skipping a missing node or network, then resets the object before pushing it, so a node taken
 * again comes back with empty link lists.
 */
namespace App.Collections
{
    using System.Runtime.CompilerServices;
    using App.Containers;
    using App.Inventory;

    internal class ShortestPathNodePool
    {
        private ShortestPathNode freeList;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ShortestPathNode Acquire(NetworkRunSpace network, TransferNode node)
        {
            ShortestPathNode ret;

            if (this.freeList == null)
            {
                ret = new ShortestPathNode();
            }
            else
            {
                ret = this.freeList;
                this.freeList = ret.NextFree;
                ret.NextFree = null;
            }

            ret.Initialize(network, node);

            node.A(ret);
            network.AddNode(ret);

            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Release(ShortestPathNode pr)
        {
            pr.GetNode()?.a(pr);
            pr.GetNetwork()?.RemoveNode(pr);

            pr.Reset();

            pr.NextFree = this.freeList;
            this.freeList = pr;
        }
    }
}
