/*
 * Draws a wireframe box as a line-list manual object attached to the scene's root node. The
 * constructor creates it with degenerate all-zero geometry, SetParameters later rewrites the same
 * section with real corners, and Destroy detaches and frees it. Every geometry build requests a
 * new frame from the display.
 */
using OgreBindingInterfaces;
using AldaLix;
using System;
using Vector3 = AldaLix.Vector3;

namespace App.Experimentation
{
    using AgentPopulations;
    using App.ChartHosting;
    using App.ModelHelper;
    using Displays;

    /// <summary>
    /// Displays a wireframe bounding box.
    /// </summary>
    class BoundingBoxVisual : IDisplayLine, IDrawingElement
    {
        IOgreManualObject manualObject;
        SceneDisplay display;
        IPositionedObject positionedObject;

        static int instanceCount = 0;

        public BoundingBoxVisual(SceneDisplay sceneDisplay)
        {
            display = sceneDisplay;
            // A static counter gives each instance a distinct object name: BoundingBox1,
            // BoundingBox2 and so on.
            manualObject = display.GetSceneManager().CreateManualObject("BoundingBox" + (++instanceCount).ToString());
            // Twelve edges need 24 indices over the box's 8 corners.
            manualObject.EstimateIndexCount(24);
            manualObject.EstimateVertexCount(8);
            manualObject.Begin(MaterialNames.BoundingBoxMaterial, OgreRenderOperation.LineList);
            BuildGeometry(Vector3.ZERO, Vector3.ZERO, 0);
            manualObject.End();
            display.GetSceneManager().RootSceneNode.AttachObject(manualObject);
        }

        /// <summary>
        /// Corners 0-3 form the base at y = 0, corners 4-7 the top at y = height; min.y and max.y
        /// are ignored. Index order must match this corner order.
        /// </summary>
        void BuildGeometry(Vector3 min, Vector3 max, double height)
        {
            // This corner uses 0 for y, like the other base corners.
            manualObject.Position(new Vector3(min.x, 0, min.z));
            manualObject.Position(new Vector3(max.x, 0, min.z));
            manualObject.Position(new Vector3(min.x, 0, max.z));
            manualObject.Position(new Vector3(max.x, 0, max.z));
            // With min (1,5,2), max (3,9,4) and height 2, corner 4 is (1,2,2) and corner 7 is
            // (3,2,4).
            manualObject.Position(new Vector3(min.x, height, min.z));
            manualObject.Position(new Vector3(max.x, height, min.z));
            manualObject.Position(new Vector3(min.x, height, max.z));
            manualObject.Position(new Vector3(max.x, height, max.z));

            // Each Index pair is one line segment: these four trace the base rectangle 0-1-3-2,
            // the next four the top rectangle, and the last four the vertical edges.
            manualObject.Index(0); manualObject.Index(1);
            manualObject.Index(1); manualObject.Index(3);
            manualObject.Index(3); manualObject.Index(2);
            manualObject.Index(2); manualObject.Index(0);

            manualObject.Index(4); manualObject.Index(5);
            manualObject.Index(5); manualObject.Index(7);
            manualObject.Index(7); manualObject.Index(6);
            manualObject.Index(6); manualObject.Index(4);

            manualObject.Index(0); manualObject.Index(4);
            manualObject.Index(2); manualObject.Index(6);
            manualObject.Index(3); manualObject.Index(7);
            manualObject.Index(1); manualObject.Index(5);

            // This runs between Begin or BeginUpdate and End, so the frame is requested before the
            // geometry is finished.
            display.RaiseFrame();
        }

        public void SetParameters(Vector3 min, Vector3 max, double height)
        {
            // Updates section 0, the only section begun in the constructor, so the vertex and
            // index order stays the same as in the first build.
            manualObject.BeginUpdate(0);
            BuildGeometry(min, max, height);
            manualObject.End();
        }

        public void SetSelected(bool selected)
        {
        }

        public void MoveTo(Vector3 position)
        {
        }
        public void Destroy()
        {
            // The null check makes a second Destroy a no-op.
            if (manualObject != null)
            {
                display.GetSceneManager().RootSceneNode.DetachObject(manualObject);
                display.GetSceneManager().DestroyManualObject(manualObject);
                manualObject = null;
            }
        }

        public IPositionedObject Object
        {
            get { return positionedObject; }
            set { positionedObject = value; }
        }

        public void SetUserLayerVisible(bool value) { }
    }
}
