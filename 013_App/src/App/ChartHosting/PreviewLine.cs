/*
 * Draws a single-colour line that follows the pointer while a polyline is being drawn, using a
 * dynamic manual object attached to a new child of the root scene node. The constructor fixes the
 * line's first point at the given world position; AdjustLastPointTo moves the current end, and
 * AddPoint fixes that end and starts a new one. Every change refills the geometry and requests a
 * frame, and Destroy must be the last call.
 */
namespace App.ChartHosting
{
    using System.Collections.Generic;
    using App;
    using App.ModelHelper;
    using OgreBindingInterfaces;
    using AldaLix;

    internal class PreviewLine : IPolylineBuilder
    {
        private static readonly ColourValue LineColour = new ColourValue(1.0, 0.0, 0.0);
        private IOgreSceneManager sceneManager;
        private SceneDisplay display;
        private IOgreSceneNode node;
        private IOgreManualObject manualObject;
        private List<AldaLix.Vector3> points = new List<AldaLix.Vector3>();
        /// <summary>
        /// The node is placed at this position, so stored points are relative to it and the first
        /// point stays at zero.
        /// </summary>
        private readonly AldaLix.Vector3 origin;

        public PreviewLine(SceneDisplay aa, Vector3 ab)
        {
            display = aa;
            sceneManager = display.GetSceneManager();
            // Begin...End here creates section 0 with a single vertex, which Rebuild later refills
            // through BeginUpdate(0).
            manualObject = sceneManager.CreateManualObject("previewline");
            manualObject.Dynamic = true;
            manualObject.EstimateVertexCount(5);
            manualObject.CastShadows = false;
            manualObject.Begin(MaterialNames.ColorMaterial, default(OgreRenderOperation));
            manualObject.Position(ab);
            manualObject.Colour(LineColour);
            manualObject.End();
            node = sceneManager.RootSceneNode.CreateChildSceneNode();
            node.AttachObject(manualObject);
            origin = ab;
            node.Position = ab;
            // A fixed start and a movable end, both at the origin until the first adjustment.
            points.Add(AldaLix.Vector3.ZERO);
            points.Add(AldaLix.Vector3.ZERO);
        }

        private void Rebuild()
        {
            manualObject.BeginUpdate(0);
            foreach (AldaLix.Vector3 point in points)
            {
                manualObject.Position(point);
                manualObject.Colour(LineColour);
            }

            manualObject.End();
            display.RaiseFrame();
        }

        public void AdjustLastPointTo(Vector3 aa)
        {
            // Converts world to node-local coordinates, e.g. origin (10,0,5) and a pointer at
            // (12,0,5) store (2,0,0).
            aa -= origin;
            points[points.Count - 1] = aa;
            Rebuild();
        }

        public void AddPoint()
        {
            // Duplicating the end keeps the current end fixed and makes the copy the point later
            // adjustments move.
            points.Add(points[points.Count - 1]);
            Rebuild();
        }

        public void Destroy()
        {
            node.DetachObject(manualObject);
            sceneManager.DestroyManualObject(manualObject);
            // Both fields are set to null, so any later call on this instance throws.
            manualObject = null;
            sceneManager.RootSceneNode.RemoveChild(node);
            sceneManager.DestroySceneNode(node.Name);
            node = null;
            display.RaiseFrame();
        }
    }
}
