using App.Processing;

using App.Sessions;

using Grids;

namespace Properties
{
    /// <summary>
    /// Declares no members of its own; all behaviour comes from ElementRunSpaceBase.
    /// </summary>
    public class ForwardingWrapper : ElementRunSpaceBase
    {
        public ForwardingWrapper(AssociatedObject associatedObject, AllocationHost allocationHost, ElementBase element)
            : base(associatedObject, allocationHost, element)
        {
        }
    }
}
