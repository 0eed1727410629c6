/*
 * A restorable, positioned node that refers to a display container and can be compared for
 * equality with other link nodes.
 */
using System;

using AgentPopulations;
using Displays;

namespace App.Drawing
{
    internal interface ILinkNode : IDisplayRestorable, IPositionedObject, IEquatable<ILinkNode>
    {
        IDisplayContainer ReferencedNode { get; }
    }
}
