/*
 * Declares a subclass of the element run space that passes its entity, host and element to the
 * base constructor and adds nothing else.
 */
using App.Facility;
using Engine;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;

namespace App.Processing
{
    internal class MarkupNodeAdapter : ElementRunSpaceBase
    {
        public MarkupNodeAdapter(ObjectRunSpace entity, AllocationHost host, App.Elements.Element element) : base(entity, host, element)
        {
        }
    }
}
