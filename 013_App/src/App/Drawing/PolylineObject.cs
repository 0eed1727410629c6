/*
 * Wraps one surface of an extrusion, an ordered list of 2D points, as an object that can be drawn,
 * moved, edited through vertex handles and shown in the property grid. It listens to the surface's
 * ListChanged event, clearing its cached bounding box and telling its PolylineDisplayManager that
 * the object changed. PolylineHandle exposes single vertices by index, and PolylineDisplay turns
 * the points into one polygon drawing element coloured by the extrusion. Delete detaches the
 * listener and removes the surface from its extrusion. When that leaves the extrusion empty,
 * Delete also removes the extrusion from the manager's decorator.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Drawing.Design;
using System.Drawing;

namespace App.Drawing
{
    internal class PolylineObject: global::Displays.IDisplayContainer, global::AgentPopulations.IPositionedObject, global::PropertyGrid.IGridObject
    {
        private global::App.Model2.Extrusion extrusion;
        private global::App.Model2.Extrusion.Surface2 surface;
        private global::App.Adapters.PolylineDisplayManager displayManager;
        private System.ComponentModel.ListChangedEventHandler surfaceChangedHandler;
        /// <summary>
        /// False until BoundingBox first computes the bounds, and reset on every surface change so
        /// the next read rebuilds them.
        /// </summary>
        private bool boundsValid;
        private AldaLix.AxisAlignedBox bounds;

        public PolylineObject(global::App.Model2.Extrusion Zone, global::App.Model2.Extrusion.Surface2 Point, global::App.Adapters.PolylineDisplayManager DiagramManager)
        {
            extrusion = Zone;
            displayManager = DiagramManager;

            surface = Point;
            surfaceChangedHandler = new System.ComponentModel.ListChangedEventHandler(this.PointsChanged);
            surface.ListChanged += surfaceChangedHandler;
        }

        void PointsChanged(object Sender, System.ComponentModel.ListChangedEventArgs Eventargs)
        {
            // Cleared before notifying so that any BoundingBox read triggered by the notification
            // recomputes from the new points.
            boundsValid = false;
            displayManager.NotifyChanged((global::Displays.IDisplayContainer)this, global::AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public void Delete(global::AgentPopulations.ChangeKind d)
        {
            // A new delegate with the same target and method compares equal, so this detaches the
            // subscription made in the constructor.
            surface.ListChanged -= new System.ComponentModel.ListChangedEventHandler(this.PointsChanged);
            extrusion.GetSurfaces().Remove(surface);
            // The extrusion is removed only once its last surface is gone; while other surfaces
            // remain it stays in the decorator.
            if (extrusion.GetSurfaces().Count == 0)
            {
                displayManager.Polylines.GetExtrusions().Remove(extrusion);
            }
        }

        /// <summary>
        /// Builds a fresh list on each read with one handle per current vertex; handles from
        /// separate reads still compare equal through PolylineHandle.Equals.
        /// </summary>
        public System.Collections.Generic.List<global::App.Drawing.ILinkNode> Handles 
        {
            get
            {
                System.Collections.Generic.List<global::App.Drawing.ILinkNode> list = new System.Collections.Generic.List<global::App.Drawing.ILinkNode>();
                for (int i = 0; i < surface.Count; i++)
                {
                    list.Add(new PolylineHandle(surface, i));
                }

                return list;
            }
        }
        
        /// <summary>
        /// Refers to a vertex by list and index rather than by value, so moves write back into the
        /// surface and the handle follows whatever point sits at that index.
        /// </summary>
        private class PolylineHandle : global::App.Drawing.ILinkNode, global::Displays.IDisplayRestorable, global::AgentPopulations.IPositionedObject, System.IEquatable<global::App.Drawing.ILinkNode>
        {
            private global::App.Model2.Extrusion.Surface2 vertices;
            private int index;

            public PolylineHandle(global::App.Model2.Extrusion.Surface2 Vertex, int Index)
            {
                vertices = Vertex;
                index = Index;
            }

            public global::Displays.IDisplayContainer Parent { get { return null; } }

            global::Displays.IDisplayContainer global::App.Drawing.ILinkNode.ReferencedNode => Parent;
            public AldaLix.Vector3 Position { get { return global::App.ModelHelper.GeometryConverter.FromPointF(vertices[index]); } }

            public void Offset(AldaLix.Vector3 vect, global::AgentPopulations.SymbolAlignment otype)
            {
                vertices[index] = global::Commands.PointMath.Add(vertices[index], global::App.ModelHelper.GeometryConverter.ToPointF(vect));
            }

            public bool Equals(global::App.Drawing.ILinkNode left)
            {
                PolylineHandle handle = left as PolylineHandle;
                // Equality needs the very same surface instance and the same index, so handles on
                // separate lists with equal points are different.
                return ((handle != null) && (object)handle.vertices == (object)this.vertices && handle.index == this.index);
            }

            public override bool Equals(object right)
            {
                return this.Equals(right as global::App.Drawing.ILinkNode);
            }

            public override int GetHashCode()
            {
                return this.index.GetHashCode() ^ this.vertices.GetHashCode();
            }

            public object GetRestoreData()
            {
                return null;
            }

            public void RestoreTo(object restoreData)
            {
            }
        }

        public global::AgentPopulations.IDisplayInstance CreateDisplayInstance(global::App.ModelHelper.IModelScene gridItemProvider, global::AgentPopulations.ChangeKind customPlacement, global::AgentPopulations.DisplayRole placementSettings, AldaLix.Vector3 offset)
        {
            return new PolylineDisplay(this, gridItemProvider, customPlacement, offset);
        }

        private class PolylineDisplay : global::AgentPopulations.IDisplayInstance
        {
            private PolylineObject objClassInstance;
            private global::App.Expressions.ILineStyled polyGon;
            private AldaLix.Vector3 zOffset;

            /// <summary>
            /// Offset is set before the first UpdateGraphics because that call adds it to every
            /// vertex.
            /// </summary>
            public PolylineDisplay(PolylineObject objClassInstance, global::App.ModelHelper.IModelScene gridItemProvider, global::AgentPopulations.ChangeKind customPlacement, AldaLix.Vector3 offset)
            {
                this.objClassInstance = objClassInstance;
                this.Offset = offset;
                this.polyGon = gridItemProvider.CreatePolygon();
                this.UpdateGraphics(global::AgentPopulations.DisplayGroupKind.Static, gridItemProvider, customPlacement, AldaLix.Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(global::AgentPopulations.DisplayGroupKind selectMode, global::App.ModelHelper.IModelScene gridItemProvider, global::AgentPopulations.ChangeKind customPlacement, AldaLix.Vector3 scale, global::Displays.IDisplayTransform parentDisplay, global::App.Facility.ObjectRunSpace drawInformation, global::AgentPopulations.PlacementContext customPlacementController)
            {
                // Rebuilds the whole vertex list from the surface on each call, so it reflects
                // every point added, removed or moved since the last update.
                System.Collections.Generic.List<AldaLix.Vector3> vertices = new System.Collections.Generic.List<AldaLix.Vector3>();
                foreach (System.Drawing.PointF x in this.objClassInstance.surface)
                {
                    // Each point is converted to 3D and shifted by this display's offset; for
                    // example an offset of (0,1,0) raises the Y component of every vertex by one.
                    vertices.Add(global::App.ModelHelper.GeometryConverter.FromPointF(x) + this.Offset);
                }

                // The colour is read from the owning extrusion on every update, and the signed
                // ARGB value from ToArgb is cast to uint with its bits unchanged.
                polyGon.SetParameters(vertices, (uint)this.objClassInstance.extrusion.GetColor().ToArgb(), 0, EvlaRex.LineStyle.Solid, 0, 1);
            }

            public void DestroyGraphics(global::Displays.IDisplayTransform parent)
            {
                if (polyGon != null)
                {
                    // With a parent transform, the parent destroys the polygon as its child;
                    // without one, the polygon destroys itself.
                    if (parent != null)
                        parent.DestroyChild(polyGon);
                    else
                        polyGon.Destroy();
                    polyGon = null;
                }
            }

            public System.Collections.Generic.IEnumerable<global::App.ModelHelper.IDrawingElement> TopLevelDisplays { get {
                    yield return polyGon;
                    }
                }
            public AldaLix.Vector3 Offset
            {
                get { return this.zOffset; }
                set { this.zOffset = value; }
            }

            public System.Collections.Generic.IEnumerable<global::AgentPopulations.IDisplayInstance> ChildDisplays { get { return null; } }
            public global::Displays.IDisplayContainer Source { get { return (global::Displays.IDisplayContainer)this.objClassInstance; } }

            public System.Collections.Generic.IEnumerable<AldaLix.IMaterial> AppliedMaterials { get { return null; } }
        }

        public void Offset(AldaLix.Vector3 Offset, global::AgentPopulations.SymbolAlignment type)
        {
            System.Drawing.PointF pointf = global::App.ModelHelper.GeometryConverter.ToPointF(Offset);
            // When the converted offset is zero in both X and Y, no vertex is written.
            if (pointf.X != 0 || pointf.Y != 0)
            {
                // Ignore z dimension since we're mapping 3D to 2D here
                for (int i = 0; i < surface.Count; i++)
                {
                    surface[i] = global::Commands.PointMath.Add(surface[i], pointf);
                }
            }
        }

        public AldaLix.Vector3 Position 
        {
            get
            {
                // Average of all vertices: for (0,0), (2,0), (2,2) and (0,2) the sum is (4,4),
                // dividing by 4 gives (2,2), and the result is Vector3(2, 0, 2).
                System.Drawing.PointF center = new System.Drawing.PointF();
                for (int i = 0; i < surface.Count; i++)
                {
                    center = global::Commands.PointMath.Add(center, surface[i]);
                }

                // An empty surface skips the division by zero and yields the origin.
                if (surface.Count > 0)
                {
                    center = global::Commands.PointMath.Divide(center, surface.Count);
                }

                return new AldaLix.Vector3(center.X, 0, center.Y);
            }
        }

        public AldaLix.AxisAlignedBox BoundingBox 
        { 
            get
            {
                if (!boundsValid)
                {
                    // Starts from a fresh box and merges every point, so the cached box matches
                    // the surface as it was when this ran.
                    this.bounds = new AldaLix.AxisAlignedBox();
                    foreach (System.Drawing.PointF point in surface)
                    {
                        this.bounds.Merge(global::App.ModelHelper.GeometryConverter.FromPointF(point));
                    }

                    boundsValid = true;
                }
                return this.bounds;
            }
        }

        public string GetGridObjectClassName()
        {
            return global::App.Support2.LocalizedStrings.ExtrusionName();
        }

        public string GetGridObjectDescription()
        {
            return global::App.Support2.LocalizedStrings.ExtrusionDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return null;
        }

        public global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList initialProperties, global::App.Model.PropertyGridContext pgEditor)
        {
            var category = initialProperties.AddCategory(global::AddInContexts.ResourceStrings.cS());

            // The getter and setter act on the extrusion, so a colour set here applies to every
            // surface of that extrusion; Extrusion.DefaultColor is passed as the default value.
            initialProperties.Add(new global::PropertyGrid.PropertyGridItem(global::App.Support2.LocalizedStrings.Ke(), category, this.extrusion.GetColor(), global::App.Model2.Extrusion.DefaultColor, PropertyGridFeel.none,
                   global::App.Support2.LocalizedStrings.KF(),
                   new global::ValueProviders.GridPropertyBase<System.Drawing.Color>(() =>
                   {
                       return this.extrusion.GetColor();
                   },
                   v =>
                   {
                       this.extrusion.SetColor(v);
                   }, (System.Func<string[]>)null)));

            return initialProperties;
        }
    }
}
