/*
 * A view over an Ogre camera and viewport that reports its integer size, its double viewport size,
 * its view type, its setup state and its label and node display switches. It also offers
 * invalidation, per-node visibility checks and mapping of points to screen coordinates.
 */
using OgreBindingInterfaces;
using MibeRix;
using System.Drawing;

namespace App
{
    internal interface IViewHost
    {
        IOgreCamera Camera { get; }
        int Width { get; }
        int Height { get; }
        bool RapidRepaint { get; }
        void Invalidate();
        ViewType Type { get; }
        bool IsSetupCorrectly { get; }
        bool Labels { get; }
        bool Nodes { get; }
        bool NodeLabels { get; }
        double ViewportWidth { get; }
        double ViewportHeight { get; }
        IOgreViewport Viewport { get; }
        bool IsVisible(uint nodeId);
        Point PointToScreen(Point point);
    }
}
