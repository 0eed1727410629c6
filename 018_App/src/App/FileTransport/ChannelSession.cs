/*
 * Defines an element run space that inherits all its behaviour from ElementRunSpace and only adds
 * a constructor.
 */
using App.Processing;
using Engine;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;

namespace App.FileTransport
{
    internal class ChannelSession : ElementRunSpaceBase
    {
        /// <summary>
        /// The alias types here mean callers pass an ObjectRunSpace and a SimulationRun, which go
        /// unchanged to the base constructor.
        /// </summary>
        public ChannelSession(AssociatedObject associatedObject, AllocationHost allocationHost, App.Elements.Element element) : base(associatedObject, allocationHost, element)
        {
        }
    }
}
