/*
 * Declares an internal element run space that adds nothing to its base class and only passes its
 * constructor arguments through.
 */
using App.Processing;

using Engine;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;

namespace Properties
{
    internal class ForwardingWrapper : ElementRunSpaceBase
    {
        /// <summary>
        /// Passes all three arguments to the base constructor unchanged and in the same order, with
        /// no extra work of its own.
        /// </summary>
        public ForwardingWrapper(AssociatedObject associatedObject, AllocationHost allocationHost, App.Elements.Element element)
            : base(associatedObject, allocationHost, element)
        {
        }
    }
}
