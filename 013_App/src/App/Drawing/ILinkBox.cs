/*
 * A positioned display container that also exposes the axis-aligned box bounding its links.
 */
using AgentPopulations;
using Displays;
using AldaLix;

namespace App.Drawing
{
    internal interface ILinkBox : IDisplayContainer, IPositionedObject
    {
        AxisAlignedBox LinkBounds { get; }
    }
}
