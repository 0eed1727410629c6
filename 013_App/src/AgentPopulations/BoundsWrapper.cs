/*
 * Holds an axis-aligned box in a struct, readable either through the Bounds field or the Box
 * property.
 */
using AldaLix;

namespace AgentPopulations
{
    internal struct BoundsWrapper
    {
        public AxisAlignedBox Bounds;

        public AxisAlignedBox Box { get { return Bounds; } }

        public BoundsWrapper(AxisAlignedBox bounds)
        {
            Bounds = bounds;
        }
    }
}
