using App.Processing;
using App.Sessions;
using Grids;

namespace App.FileTransport
{
    /// <summary>
    /// Adds no members; all behavior comes from ElementRunSpaceBase.
    /// </summary>
    public class ChannelSession : ElementRunSpaceBase
    {
        public ChannelSession(AssociatedObject associatedObject, AllocationHost allocationHost, ElementBase element) : base(associatedObject, allocationHost, element)
        {
        }
    }
}
