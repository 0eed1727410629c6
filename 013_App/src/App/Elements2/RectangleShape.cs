/*
 * Builds a flat rectangle, optionally raised into a prism by Height, as an entity in a
 * SceneDisplay's scene. The constructor creates a uniquely named mesh fed by a GeometrySource
 * wrapping this object, an entity on that mesh and a child node of the root node. The mesh gets
 * its data back through NumberOfGeometry and GetGeometryData as three geometries: top and bottom
 * fill, side walls, and a styled outline. Setters store values, drop cached pick buffers, rebuild
 * the mesh in place and request a redraw. Subclasses reshape it through GenerateVertices,
 * GenerateLineVertices, IsClosed and ObjectName.
 */
namespace App.Elements2
{
    using AgentPopulations;
    using App.ChartHosting;
    using App.Expressions;
    using App.ModelHelper;
    using OgreBindingInterfaces;
    using EvlaRex;
    using AldaLix;
    using System;
    using System.Collections.Generic;
    using LocalMaterial = App.ChartHosting.MaterialBuilder;

    internal class RectangleShape : ILineConfig, IDrawingElement, SceneDisplay.ISceneObject, App.IGeometrySource2, IMaterialAssigner
    {
        /// <summary>
        /// Prefix for the entity and mesh names; with the instance counter it gives names such as
        /// "Rectangle1" and "Rectangle1::Mesh".
        /// </summary>
        protected virtual string ObjectName
        {
            get
            {
                return "Rectangle";
            }
        }

        /// <summary>
        /// Static and shared by every subclass, so each construction in the process gets a new
        /// number whatever its ObjectName.
        /// </summary>
        private static int instanceCounter;

        private IOgreSceneNode sceneNode;

        private readonly SceneDisplay display;

        private readonly IOgreMeshInfo meshInfo;

        private IOgreEntity entity;

        private readonly GeometrySource geometrySource;

        /// <summary>
        /// Width spans X and Depth spans Z, both centred on the node origin; Height lifts the top
        /// face along Y.
        /// </summary>
        protected double Width;

        protected double Depth;

        protected double Height;

        private uint drawColor;

        private LineStyle lineStyle;

        private double lineWidth;

        private uint fillColor;

        private bool texturedStrip;

        /// <summary>
        /// Kept alongside the node so that Translation and Orientation can report them without
        /// reading the node.
        /// </summary>
        private Vector3 position;

        private Quaternion rotation;

        private IPositionedObject positionedObject;

        /// <summary>
        /// Pick buffers cached by IntersectedBy; null means they must be collected again from the
        /// current geometry.
        /// </summary>
        private CameraGeometry.GeometryBuffers[] intersectionBuffers;

        /// <summary>
        /// One optional material per geometry index 0 to 2; an empty slot makes GetMaterialName
        /// return null.
        /// </summary>
        private LocalMaterial[] materials;

        private const int GeometryCount = 3;

        public RectangleShape(SceneDisplay hosting)
        {
            // Defaults are set before the mesh is created, because the mesh takes its data from
            // this object through geometrySource.
            this.Width = 1.0;
            this.Depth = 1.0;
            this.Height = 1.0;
            this.lineWidth = 1.0;
            this.materials = new LocalMaterial[3];
            this.display = hosting;
            // Pre-increment, so the first shape is numbered 1, e.g. "Rectangle1".
            string text = this.ObjectName + ++RectangleShape.instanceCounter;
            string meshName = text + "::Mesh";
            this.geometrySource = new GeometrySource(this);
            this.meshInfo = this.display.GetEngine().GetMeshCreator().SetupStandardMesh(meshName, this.geometrySource);
            this.entity = this.display.GetSceneManager().CreateEntity(text, meshName);
            // Every sub-entity starts with the lit colour material until SetMaterial assigns
            // another.
            this.entity.SetMaterialName(MaterialNames.LitColorMaterial);
            this.sceneNode = this.display.GetSceneManager().RootSceneNode.CreateChildSceneNode();
            // After attaching, the entity gets query flag 1 so scene queries filtering on that bit
            // can find it.
            this.sceneNode.AttachObject(this.entity);
            ((IOgreMoveableObject)this.entity).QueryFlags = 1u;
        }

        protected uint FillColourValue()
        {
            return this.drawColor;
        }

        protected uint LineColourValue()
        {
            return this.fillColor;
        }

        /// <summary>
        /// Four corners in the y = 0 plane, going round the outline; width 2 and length 4 give
        /// (-1,0,-2), (-1,0,2), (1,0,2), (1,0,-2). The fill fans from point 0, so overrides must
        /// return at least two points in outline order.
        /// </summary>
        protected virtual List<Vector3> GenerateVertices(double width, double length)
        {
            return new List<Vector3>
            {
                new Vector3(-width / 2.0, 0.0, -length / 2.0),
                new Vector3(-width / 2.0, 0.0, length / 2.0),
                new Vector3(width / 2.0, 0.0, length / 2.0),
                new Vector3(width / 2.0, 0.0, -length / 2.0)
            };
        }

        /// <summary>
        /// Points for the outline geometry; overrides can make the outline differ from the filled
        /// area.
        /// </summary>
        protected virtual List<Vector3> GenerateLineVertices(double width, double length)
        {
            return this.GenerateVertices(width, length);
        }

        /// <summary>
        /// When true, point 0 is treated as a hub: side normals point away from it, side walls skip
        /// it, and both fill fans close back to point 1.
        /// </summary>
        protected virtual bool IsClosed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With zero or negative Height the top face sits at y = 0, and there is no bottom face and
        /// no side walls.
        /// </summary>
        protected bool HasHeight()
        {
            return this.Height > 0.0;
        }

        /// <summary>
        /// Textured strips use world units measured from the (-W/2, -D/2) corner; otherwise UVs run
        /// 0 to 1 across the shape, so with width 2 x = -1 gives u = 0 and x = 1 gives u = 1.
        /// </summary>
        private Vector2 GenerateUVCoord(Vector3 vertex)
        {
            if (this.texturedStrip)
            {
                return new Vector2(vertex.x + this.Width / 2.0, vertex.z + this.Depth / 2.0);
            }
            return new Vector2(vertex.x / this.Width + 0.5, vertex.z / this.Depth + 0.5);
        }

        /// <summary>
        /// Appends one wall quad between two outline points: its top edge is shifted by drawOffset
        /// and its bottom lies at the base. It advances startingIndex by 4 and xOffset by the edge
        /// length, so strip U runs along the perimeter.
        /// </summary>
        private void AddTexturedStripPoint(IList<PNTCVert> verts, IList<ushort> indices, List<Vector3> points, int iFrom, int iTo, ColourValue color, Vector3 drawOffset, ref int startingIndex, ref double xOffset)
        {
            Vector3 vector = points[iTo] - points[iFrom];
            // For the edge (-w/2,0,-l/2) to (-w/2,0,l/2) the direction is +Z, and +Z cross +Y
            // gives (-1,0,0), pointing out of that side.
            Vector3 normal = vector.NormalisedCopy.CrossProduct(Vector3.UNIT_Y);
            Vector3 normal2 = normal;
            if (this.IsClosed)
            {
                // For closed shapes each vertex uses its own direction away from point 0, which
                // gives smooth radial shading round the outline.
                normal = (points[iFrom] - points[0]).NormalisedCopy;
                normal2 = (points[iTo] - points[0]).NormalisedCopy;
            }
            double num = (points[iTo] - points[iFrom]).Length;
            // Vertices 0 and 1 form the top edge and 2 and 3 the base; a textured strip puts V = 0
            // on top and V = drawOffset.y at the base.
            verts.Add(new PNTCVert(points[iFrom] + drawOffset, normal, color, this.texturedStrip ? new Vector2(xOffset, 0.0) : new Vector2(0.0, 0.0)));
            verts.Add(new PNTCVert(points[iTo] + drawOffset, normal2, color, this.texturedStrip ? new Vector2(xOffset + num, 0.0) : new Vector2(1.0, 0.0)));
            verts.Add(new PNTCVert(points[iFrom], normal, color, this.texturedStrip ? new Vector2(xOffset, drawOffset.y) : new Vector2(0.0, 1.0)));
            verts.Add(new PNTCVert(points[iTo], normal2, color, this.texturedStrip ? new Vector2(xOffset + num, drawOffset.y) : new Vector2(1.0, 1.0)));
            // The quad's two triangles are (2,3,1) and (1,0,2), so both share the same winding.
            indices.Add((ushort)(startingIndex + 2));
            indices.Add((ushort)(startingIndex + 3));
            indices.Add((ushort)(startingIndex + 1));
            indices.Add((ushort)(startingIndex + 1));
            indices.Add((ushort)startingIndex);
            indices.Add((ushort)(startingIndex + 2));
            startingIndex += 4;
            xOffset += num;
        }

        /// <summary>
        /// Protected so subclasses can rebuild the mesh after changing data their vertex generators
        /// read.
        /// </summary>
        protected void RefreshMesh()
        {
            this.meshInfo.UpdateInPlace();
        }

        private void ApplyParameters(double width, double length, double height, uint drawColor, double lineWidth, LineStyle lineStyle, uint fillColor, bool texturedStrip)
        {
            this.Width = width;
            this.Depth = length;
            this.Height = height;
            this.drawColor = drawColor;
            this.lineWidth = lineWidth;
            this.lineStyle = lineStyle;
            this.fillColor = fillColor;
            this.texturedStrip = texturedStrip;
            // The pick cache is cleared before the rebuild, so the next ray is tested against the
            // new shape.
            this.InvalidateIntersectionsData();
            this.RefreshMesh();
        }

        public virtual void SetParameters(double width, double length, uint drawColor, double orientation, double height, LineStyle lineStyle, uint fillColor, double lineWidth, bool texturedStrip)
        {
            this.ApplyParameters(width, length, lineWidth, drawColor, height, lineStyle, fillColor, texturedStrip);
            // Orientation turns the shape about the vertical axis; it is stored for Orientation
            // before being pushed to the node.
            this.rotation = new Quaternion(orientation, Vector3.UNIT_Y);
            this.sceneNode.Orientation = this.rotation;
            ((IOgreMoveableObject)this.entity).CastShadows = true;
            // The redraw request comes last, after every change is in place.
            this.display.RaiseFrame();
        }

        /// <summary>
        /// Only requests a redraw; nothing here changes how the shape looks.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            this.display.RaiseFrame();
        }

        public void MoveTo(Vector3 location)
        {
            this.position = location;
            // Translation reads the stored position, so both the field and the node are updated.
            this.sceneNode.Position = location;
            this.display.RaiseFrame();
        }

        /// <summary>
        /// Teardown goes in order: unregister, detach the entity before destroying it, unlink the
        /// node from its parent before destroying it by name, then dispose the mesh. After this the
        /// shape must not be used, because entity and sceneNode are null.
        /// </summary>
        public void Destroy()
        {
            if (this.display != null)
            {
                this.display.UnregisterObject(this);
            }
            this.sceneNode.DetachObject(this.entity);
            this.display?.GetSceneManager().DestroyEntity(this.entity);
            this.sceneNode.ParentSceneNode.RemoveChild(this.sceneNode);
            this.display?.GetSceneManager().DestroySceneNode(this.sceneNode.Name);
            this.sceneNode = null;
            this.entity = null;
            ((IDisposable)this.meshInfo).Dispose();
            this.display?.RaiseFrame();
        }

        public IPositionedObject Object
        {
            get
            {
                return this.positionedObject;
            }
            set
            {
                this.positionedObject = value;
            }
        }

        /// <summary>
        /// Hides or shows the whole entity, so all three geometries go together.
        /// </summary>
        public void SetUserLayerVisible(bool visible)
        {
            ((IOgreMoveableObject)this.entity).Visible = visible;
            this.display.RaiseFrame();
        }

        public string MoveableName
        {
            get
            {
                return this.entity.Name;
            }
        }

        private void InvalidateIntersectionsData()
        {
            this.intersectionBuffers = null;
        }

        /// <summary>
        /// Buffers are collected on the first ray after a parameter change and then reused for
        /// later rays.
        /// </summary>
        public SceneDisplay.HitResult IntersectedBy(Ray ray, IOgreViewport viewport)
        {
            if (this.intersectionBuffers == null)
            {
                this.intersectionBuffers = CameraGeometry.CollectGeometry(this);
            }
            return CameraGeometry.PickGeometry(ray, this.intersectionBuffers, this);
        }

        public void ReparentTo(IOgreSceneNode newNode)
        {
            this.sceneNode.ParentSceneNode.RemoveChild(this.sceneNode);
            newNode.AddChild(this.sceneNode);
        }

        /// <summary>
        /// Returns the shape's own node, the same one that ReparentTo moves.
        /// </summary>
        public IOgreSceneNode ParentSceneNode
        {
            get
            {
                return this.sceneNode;
            }
        }

        /// <summary>
        /// Index 0 is fill, 1 is side walls and 2 is the outline; this matches the three material
        /// slots.
        /// </summary>
        public int NumberOfGeometry
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Vertex indices start at 0 for each geometry, so the caller must pass empty lists for
        /// each call. Fill and walls use drawColor.
        /// </summary>
        public GeometryData GetGeometryData(int iGeom, IList<PNTCVert> verts, IList<ushort> indices)
        {
            var color = default(ColourValue);
            color.SetAsARGB(this.drawColor);
            List<Vector3> points = this.GenerateVertices(this.Width, this.Depth);
            Vector3 vector = new Vector3(0.0, this.Height, 0.0);
            if (!this.HasHeight())
            {
                vector = Vector3.ZERO;
            }
            // The top face is a fan from point 0; four points give triangles (0,1,2) and (0,2,3),
            // all facing +Y.
            if (iGeom == 0)
            {
                verts.Add(new PNTCVert(points[0] + vector, Vector3.UNIT_Y, color, this.GenerateUVCoord(points[0] + vector)));
                verts.Add(new PNTCVert(points[1] + vector, Vector3.UNIT_Y, color, this.GenerateUVCoord(points[1] + vector)));
                int i;
                for (i = 2; i < points.Count; i++)
                {
                    verts.Add(new PNTCVert(points[i] + vector, Vector3.UNIT_Y, color, this.GenerateUVCoord(points[i] + vector)));
                    indices.Add(0);
                    indices.Add((ushort)(i - 1));
                    indices.Add((ushort)i);
                }
                // The number of top vertices is also the index at which the bottom face's vertices
                // begin.
                var num = points.Count;
                if (this.IsClosed)
                {
                    // After the loop i equals the point count, so this adds the closing triangle
                    // (0, last, 1).
                    indices.Add(0);
                    indices.Add((ushort)(i - 1));
                    indices.Add(1);
                }
                // The bottom face lies at y = 0 with points in reverse order (0, 3, 2, 1 for a
                // rectangle), which flips the winding so it faces down; four points give (4,5,6)
                // and (4,6,7).
                if (this.HasHeight())
                {
                    verts.Add(new PNTCVert(points[0], Vector3.NEGATIVE_UNIT_Y, color, this.GenerateUVCoord(points[0])));
                    verts.Add(new PNTCVert(points[points.Count - 1], Vector3.NEGATIVE_UNIT_Y, color, this.GenerateUVCoord(points[points.Count - 1])));
                    for (i = 2; i < points.Count; i++)
                    {
                        verts.Add(new PNTCVert(points[points.Count - i], Vector3.NEGATIVE_UNIT_Y, color, this.GenerateUVCoord(points[points.Count - i])));
                        indices.Add((ushort)num);
                        indices.Add((ushort)(i - 1 + num));
                        indices.Add((ushort)(i + num));
                    }
                    if (this.IsClosed)
                    {
                        indices.Add((ushort)num);
                        indices.Add((ushort)(i - 1 + num));
                        indices.Add((ushort)(num + 1));
                    }
                    num += points.Count;
                }
                return new GeometryData(this.GetMaterialName(0));
            }
            else
            {
                if (iGeom == 1)
                {
                    var num = 0;
                    if (this.HasHeight())
                    {
                        double xOffset = 0.0;
                        // An open rectangle gets walls 0→1, 1→2 and 2→3, and the call after the
                        // loop adds 3→0. A closed shape starts at 1 and closes back to 1, which
                        // skips the hub.
                        for (int i = this.IsClosed ? 1 : 0; i < points.Count - 1; i++)
                        {
                            this.AddTexturedStripPoint(verts, indices, points, i, i + 1, color, vector, ref num, ref xOffset);
                        }
                        this.AddTexturedStripPoint(verts, indices, points, points.Count - 1, this.IsClosed ? 1 : 0, color, vector, ref num, ref xOffset);
                    }
                    return new GeometryData(this.GetMaterialName(1));
                }
                else
                {
                    if (iGeom == 2)
                    {
                        // The outline comes from GenerateLineVertices, not the fill points, and
                        // uses the line colour, width and style.
                        LineMeshBuilder.AddStyledLine(verts, indices, this.GenerateLineVertices(this.Width, this.Depth), this.LineColourValue(), this.lineWidth, this.Height, this.lineStyle, 0);
                        return new GeometryData(this.GetMaterialName(2));
                    }
                    // An index outside 0 to 2 yields GeometryData.Empty.
                    return GeometryData.Empty;
                }
            }
        }

        public Vector3 Translation
        {
            get
            {
                return this.position;
            }
        }

        public Vector3 Scale
        {
            get
            {
                // Size lives in the vertices, so the node scale is always one.
                return Vector3.UNIT_SCALE;
            }
        }

        public Quaternion Orientation
        {
            get
            {
                return this.rotation;
            }
        }

        private string GetMaterialName(int iGeom)
        {
            if (this.materials[iGeom] != null)
            {
                // Returns null for an empty slot, which leaves the mesh material unchanged.
                return this.materials[iGeom].A();
            }
            return null;
        }

        /// <summary>
        /// Ignored after Destroy or for an index of 3 or more. A non-null material must be a
        /// MaterialBuilder, or the cast throws InvalidCastException. A null material resets the
        /// sub-entity to the lit colour material.
        /// </summary>
        public void SetMaterial(IList<IDrawingElement> track, int iGeom, IMaterial material)
        {
            if (iGeom < this.NumberOfGeometry && this.entity != null)
            {
                this.materials[iGeom] = (LocalMaterial)material;
                string text = (material == null) ? MaterialNames.LitColorMaterial : ((LocalMaterial)material).A();
                var subEntity = this.entity.GetSubEntity(iGeom);
                // The name is written only when it differs; a null name from A() keeps the current
                // material.
                if (text != null && subEntity.MaterialName != text)
                {
                    subEntity.MaterialName = text;
                }
            }
        }
    }
}
