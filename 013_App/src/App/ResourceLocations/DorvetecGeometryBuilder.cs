/*
 * Converts the primitives a CAD drawing is drawn into (colours, segments, polylines, triangles,
 * quads, quad strips and textured triangles) into vertex and 16-bit index buffers for a 3D view.
 * Each shape maps drawing points through AsVec3, which subtracts the origin, scales, and swaps
 * axes so drawing Z becomes height. It then asks DataForInternal for the buffer keyed by the
 * current colour, geometry type and texture; a fresh buffer is started once 65535 vertices would
 * be exceeded. Filled shapes are written with both windings so both sides show. SetColor must come
 * before the shapes it colours, since the colour goes into the vertices and the buffer key.
 * GraphicsFactoryBase, shared with the counting pass, counts each Create call and reports
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using WW.Cad.Drawing;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Drawing;
using WW.Math;
using WW.Math.Geometry;
using System.Linq;
using Displays;
using AgentPopulations;
using Presentation;
using App.Interop;

namespace App.ResourceLocations
{
    using GeometryBuffer = Displays.GeometryBuffer;

    /// <summary>
    /// Implementation of a Surface Factory that converts WW.CAD 2D drawing entities
    /// to triangles, for display in a 3D Dorvetec view.
    /// </summary>
    class DorvetecGeometryBuilder : GraphicsFactoryBase<GeometryBuffer>
    {
        #region private state

        /// <summary>
        /// Current 3D colour.
        /// </summary>
        AldaLix.ColourValue colour;

        /// <summary>
        /// Geometry buffers keyed by colour, geometry type and texture.
        /// </summary>
        Dictionary<GeometryRecord, GeometryBuffer> buffersByKey = new Dictionary<GeometryRecord, GeometryBuffer>();

        /// <summary>
        /// Buffers that reached the vertex limit. Further geometry with the
        /// same key goes into a new buffer.
        /// </summary>
        List<GeometryBuffer> fullBuffers = new List<GeometryBuffer>();

        /// <summary>
        /// Scale from drawing units to metres.
        /// </summary>
        double unitScale = 1.0;

        /// <summary>
        /// Drawing origin, subtracted from every vertex.
        /// </summary>
        WW.Math.Vector4D origin = WW.Math.Vector4D.Zero;

        #endregion

        /// <summary>
        /// The origin passed in is subtracted from each vertex before scaling; progressModTrigger
        /// is the expected object count that the base class measures progress against.
        /// </summary>
        public DorvetecGeometryBuilder(double scale, ImportOptions options, WW.Math.Vector4D topLeft, IProgressReporter importProperties, string statusFormat, int progressModTrigger, double progressAutoFailPercent)
            : base(options, importProperties, statusFormat)
        {
            unitScale = scale;
            origin = topLeft;
            ProgressModTrigger = progressModTrigger;
            ProgressAutoFailPercent = progressAutoFailPercent;
        }

        /// <summary>
        /// Gathers the live buffers, then the full ones, into a new list on each call; with nothing
        /// drawn the list is empty.
        /// </summary>
        public PenStyle CollectGeometry()
        {
            List<GeometryBuffer> buffers = new List<GeometryBuffer>(buffersByKey.Values);
            buffers.AddRange(fullBuffers);

            return new PenStyle(buffers);
        }

        /// <summary>
        /// Whether the drawing met ACIS / 3DSOLID objects it could not convert. The drawing hands
        /// this builder only the colours, segments, polylines, triangles and quads it draws, never
        /// the solids it skips, so none are seen here.
        /// </summary>
        public bool FoundAcisSolids() => false;

        /// <summary>
        /// Untextured request: a null payload, so a new buffer gets no material.
        /// </summary>
        protected override GeometryBuffer DataFor(AldaLix.GeometryType type, int requiredCapacity)
        {
            return DataForInternal(type, requiredCapacity, new ByteBuffer()
            {
                Payload = null
            });
        }

        /// <summary>
        /// Finds or starts the buffer for the current colour, type and texture data. A buffer that
        /// cannot take requiredCapacity more vertices within 65535 is set aside in fullBuffers, and
        /// a new one takes its key; e.g. 65530 vertices plus a quad's 8 gives 65538, so the quad
        /// starts a new buffer. The texture is built only when a buffer is created.
        /// </summary>
        private GeometryBuffer DataForInternal(AldaLix.GeometryType type, int requiredCapacity, ByteBuffer drawProps)
        {
            var key = new GeometryRecord()
            {
                Colour = colour,
                Geometry = type,
                Data = drawProps
            };

            GeometryBuffer data = null;

            bool createNew = false;
            if (!buffersByKey.TryGetValue(key, out data))
            {
                createNew = true;
            }
            else if (data.Vertices.Count + requiredCapacity > 65535)
            {
                // We can only store 65535 vertices per Datasource3D, because the indices, which refer
                // to vertices in the datasource, are stored as 16-bit integers (UInt16), whose maximum value is 65535.
                fullBuffers.Add(data);
                createNew = true;
            }

            if (createNew)
            {
                data = new GeometryBuffer(null);
                data.Vertices = new List<AldaLix.PNTCVert>();
                data.Indices = new List<ushort>();
                data.GeometryType = type;

                // A material is made only when the request carries image bytes; PayloadOffset is
                // taken as the image width and PayloadLength as its height.
                if (drawProps.Payload != null)
                {
                    // The payload is read in 4-byte groups, one per pixel. Each group r,g,b,a is
                    // rewritten in place as b,g,r,a before it is copied into the Format32bppArgb
                    // bitmap. The caller's array is changed by this loop.
                    for (int i = 0; i < drawProps.Payload.Length; i += 4)
                    {
                        // Convert RGBA to the BGRA memory order of Format32bppArgb.
                        byte r = drawProps.Payload[i];
                        byte g = drawProps.Payload[i + 1];
                        byte b = drawProps.Payload[i + 2];
                        byte a = drawProps.Payload[i + 3];

                        drawProps.Payload[i] = b;
                        drawProps.Payload[i + 1] = g;
                        drawProps.Payload[i + 2] = r;
                        drawProps.Payload[i + 3] = a;
                    }

                    var bmp = new Bitmap(drawProps.PayloadOffset, drawProps.PayloadLength, PixelFormat.Format32bppArgb);

                    BitmapData bmpData = bmp.LockBits(
                        new Rectangle(0, 0, drawProps.PayloadOffset, drawProps.PayloadLength),
                        ImageLockMode.WriteOnly, bmp.PixelFormat);
                    // Copying no more than the smaller of the payload and the locked area keeps
                    // Marshal.Copy inside both; e.g. width 4 and height 2 with a stride of 16 lock
                    // 16 × 2 = 32 bytes.
                    int bufferLength = Math.Abs(bmpData.Stride) * bmpData.Height;
                    Marshal.Copy(drawProps.Payload, 0, bmpData.Scan0,
                           Math.Min(drawProps.Payload.Length, bufferLength));
                    bmp.UnlockBits(bmpData);

                    data.Material = global::AgentModel.FileTextureMaterial.FromBitmap(bmp, "DXFTexture.png");
                }
            }

            // Written back every time, so a newly created buffer replaces the full one under this
            // key.
            buffersByKey[key] = data;
            return data;
        }

        /// <summary>
        /// Maps a drawing point to the view: optional flattening, subtract the origin, scale, then
        /// (X, Z, −Y) so drawing Z becomes height. E.g. origin (10,20,0), scale 0.001 and point
        /// (1010,520,300) give (1,0.5,0.3) and then (1,0.3,−0.5).
        /// </summary>
        private AldaLix.Vector3 AsVec3(WW.Math.Vector4D v)
        {
            if (Options != null && Options.FlattenToGround)
            {
                v.Z = 0;
            }
            var v4 = (v - origin) * unitScale;
            AldaLix.Vector3 ret = new AldaLix.Vector3(v4.X, v4.Z, -v4.Y);

            // A height above 1e10 after conversion is replaced by 0.
            if (ret.y > 10000000000.0)
            {
                ret.y = 0;
            }

            return ret;
        }

        /// <summary>
        /// For directions such as normals: the same axis swap, but no origin or scale; flattening
        /// sets the height component to 0.
        /// </summary>
        private AldaLix.Vector3 AsVec3(WW.Math.Vector3D v)
        {
            return new AldaLix.Vector3((float)v.X, Options != null && Options.FlattenToGround ? 0.0 : (float)v.Z, -(float)v.Y);
        }

        private AldaLix.Vector2 AsVec2(Point2D v)
        {
            return new AldaLix.Vector2((float)v.X, (float)v.Y);
        }

        /// <summary>
        /// Lengths are already in converted units, so with metres the option is read in hundredths:
        /// 5 gives a 0.05 threshold, and a segment of exactly 0.05 is dropped. A zero or negative
        /// option, or no options, keeps every segment.
        /// </summary>
        private bool IsLongEnough(AldaLix.Vector3 v1, AldaLix.Vector3 v2)
        {
            if (Options != null && Options.MinimumLineLength > 0)
            {
                // Ignore segments that are too short.
                var length = (v2 - v1).Length;
                if (length <= Options.MinimumLineLength / 100.0f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sums the lengths between consecutive points only, so the closing edge of a closed
        /// polyline is not counted. With the option on, a single point or an empty list totals 0
        /// and is dropped.
        /// </summary>
        private bool IsLongEnough(AldaLix.Vector3[] vList)
        {
            if (Options != null && Options.MinimumLineLength > 0)
            {
                // Ignore polylines that are too short.
                var length = 0.0;
                for (var i = 0; i <= vList.Length - 2; ++i)
                {
                    var v1 = vList[i];
                    var v2 = vList[i + 1];
                    length += (v2 - v1).Length;
                }

                if (length <= Options.MinimumLineLength / 100.0f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a line list that shares vertices between neighbouring segments; e.g. three points
        /// added at vertex 10 become vertices 10–12 with index pairs (10,11) and (11,12), and
        /// closing adds (12,10).
        /// </summary>
        public override void CreatePolyline(IList<WW.Math.Vector4D> vertex, bool closed)
        {
            if (ImportCancelled())
            {
                return;
            }

            var worldVList = new AldaLix.Vector3[vertex.Count];

            for (var v = 0; v < worldVList.Length; ++v)
            {
                worldVList[v] = AsVec3(vertex[v]);
            }


            if (!IsLongEnough(worldVList))
            {
                return;
            }

            // Requests room for every point at once, so the whole polyline stays in one buffer.
            var dataSource = DataFor(AldaLix.GeometryType.LineList, worldVList.Length);
            var indexBase = dataSource.Vertices.Count;
            // Lines carry a fixed up normal and no texture coordinate.
            dataSource.Vertices.Add(new AldaLix.PNTCVert(worldVList[0], AldaLix.Vector3.UNIT_Y, colour, AldaLix.Vector2.ZERO));

            for (int i = 1; i < worldVList.Length; ++i)
            {
                dataSource.Indices.Add((ushort)(dataSource.Vertices.Count - 1));
                dataSource.Indices.Add((ushort)dataSource.Vertices.Count);
                dataSource.Vertices.Add(new AldaLix.PNTCVert(worldVList[i], AldaLix.Vector3.UNIT_Y, colour, AldaLix.Vector2.ZERO));
            }

            if (closed)
            {
                dataSource.Indices.Add((ushort)(dataSource.Vertices.Count - 1));
                dataSource.Indices.Add((ushort)indexBase);
            }
        }

        /// <summary>
        /// Writes the quad twice, front and back, each as two triangles split along the v0–v2
        /// diagonal, so 8 vertices are requested.
        /// </summary>
        public override void CreateQuad(IList<WW.Math.Vector4D> vertices, IList<bool> edgeVisibility)
        {
            if (ImportCancelled())
            {
                return;
            }

            var v0 = AsVec3(vertices[0]);
            var v1 = AsVec3(vertices[1]);
            var v2 = AsVec3(vertices[2]);
            var v3 = AsVec3(vertices[3]);

            var dataSource = DataFor(AldaLix.GeometryType.Triangles, vertices.Count * 2);

            // The normal comes from the first three corners as cross(v1−v0, v2−v0); the fourth
            // corner does not affect it.
            var n = (v1 - v0);
            n = n.NormalisedCopy;
            var normal = n.CrossProduct((v2 - v0).NormalisedCopy);
            var normalScaled = normal.NormalisedCopy;

            // Indices are added before the vertices, so Vertices.Count here is the index the first
            // new vertex will get.
            dataSource.Indices.Add((ushort)dataSource.Vertices.Count);
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 1));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));

            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 3));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count));

            dataSource.Vertices.Add(new AldaLix.PNTCVert(v0, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v1, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v2, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v3, normalScaled, colour, AldaLix.Vector2.ZERO));

            // Swapping the cross product's operands flips the normal for the back face. The
            // indices below read Vertices.Count after the front four were added, so they point at
            // the back copies: base+6, 5, 4 and base+4, 7, 6.
            n = (v2 - v0);
            n = n.NormalisedCopy;
            normal = n.CrossProduct((v1 - v0).NormalisedCopy);
            normalScaled = normal.NormalisedCopy;

            // Duplicate in reverse, so double-sided.
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 1));
            dataSource.Indices.Add((ushort)dataSource.Vertices.Count);

            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 3));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));

            dataSource.Vertices.Add(new AldaLix.PNTCVert(v0, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v1, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v2, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v3, normalScaled, colour, AldaLix.Vector2.ZERO));
        }

        /// <summary>
        /// Begins a strip by adding the vertex at index from each edge, with no indices yet;
        /// AddQuadToStrip relies on these being the last two vertices in data.
        /// </summary>
        protected override void StartQuadStrip(GeometryBuffer data, int index, IList<WW.Math.Vector4D> firstEdge, IList<WW.Math.Vector4D> secondEdge, WW.Math.Vector3D normal)
        {
            var normalVDorvetec = AsVec3(normal);
            var v0 = AsVec3(firstEdge[index]);
            var v1 = AsVec3(secondEdge[index]);

            data.Vertices.Add(new AldaLix.PNTCVert(v0, normalVDorvetec, colour, AldaLix.Vector2.ZERO));
            data.Vertices.Add(new AldaLix.PNTCVert(v1, normalVDorvetec, colour, AldaLix.Vector2.ZERO));
        }

        /// <summary>
        /// Closes a quad between the previous pair of vertices and the pair at index, using the
        /// strip normal. E.g. after StartQuadStrip added vertices 0 and 1, num is 0 and the quad
        /// uses vertices 0–3, written as (0,1,2),(2,1,3) and again with reversed winding. The new
        /// pair then becomes the previous pair for the next call.
        /// </summary>
        protected override void AddQuadToStrip(GeometryBuffer data, int index, IList<WW.Math.Vector4D> firstEdge, IList<WW.Math.Vector4D> secondEdge, WW.Math.Vector3D normal)
        {
            var b2Dorvetec = AsVec3(normal);
            var v0 = AsVec3(firstEdge[index]);
            var v1 = AsVec3(secondEdge[index]);
            // We are assuming all quads added to a quad strip are individual quads with zero height.
            // This is true at the moment, so we'll add the index entries explictly, without checking.
            int num = data.Vertices.Count - 2;
            data.Indices.Add((ushort)(num + 0));
            data.Indices.Add((ushort)(num + 1));
            data.Indices.Add((ushort)(num + 2));
            data.Indices.Add((ushort)(num + 2));
            data.Indices.Add((ushort)(num + 1));
            data.Indices.Add((ushort)(num + 3));

            data.Indices.Add((ushort)(num + 0));
            data.Indices.Add((ushort)(num + 2));
            data.Indices.Add((ushort)(num + 1));
            data.Indices.Add((ushort)(num + 1));
            data.Indices.Add((ushort)(num + 2));
            data.Indices.Add((ushort)(num + 3));

            data.Vertices.Add(new AldaLix.PNTCVert(v0, b2Dorvetec, colour, AldaLix.Vector2.ZERO));
            data.Vertices.Add(new AldaLix.PNTCVert(v1, b2Dorvetec, colour, AldaLix.Vector2.ZERO));
        }

        /// <summary>
        /// Each segment gets its own two vertices and one index pair, after the same length filter
        /// as polylines.
        /// </summary>
        public override void CreateSegment(WW.Math.Vector4D vertex0, WW.Math.Vector4D vertex1)
        {
            if (ImportCancelled())
            {
                return;
            }

            var v1 = AsVec3(vertex0);
            var v2 = AsVec3(vertex1);

            if (!IsLongEnough(v1, v2))
            {
                return;
            }

            var dataSource = DataFor(AldaLix.GeometryType.LineList, 2);

            dataSource.Indices.Add((ushort)dataSource.Vertices.Count);
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 1));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v1, AldaLix.Vector3.UNIT_Y, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v2, AldaLix.Vector3.UNIT_Y, colour, AldaLix.Vector2.ZERO));
        }

        /// <summary>
        /// Texture bytes are part of the buffer key. Indices from triangleList refer to vertices,
        /// so each is offset by the buffer's vertex count taken before adding. Every triangle is
        /// written in both windings over the same vertices; e.g. base 100 and triangle (0,1,2) give
        /// 100,101,102 then 102,101,100. Vertex k takes textureCoordinates[k] and one shared
        /// normal.
        /// </summary>
        public override void CreateTexturedTriangles(byte[] rgbaData, int imageWidth, int imageHeight, WW.Math.Vector3D normal,
            IList<Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<WW.Math.Vector4D> vertices)
        {
            if (ImportCancelled())
            {
                return;
            }

            var dataSource = DataForInternal(AldaLix.GeometryType.Triangles, vertices.Count, new ByteBuffer()
            {
                Payload = rgbaData,
                PayloadOffset = imageWidth,
                PayloadLength = imageHeight
            });

            ushort baseIndex = (ushort)dataSource.Vertices.Count;

            for (int j = 0; j < triangleList.Count; ++j)
            {
                dataSource.Indices.Add((ushort)(triangleList[j].I0 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I1 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I2 + baseIndex));

                dataSource.Indices.Add((ushort)(triangleList[j].I2 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I1 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I0 + baseIndex));
            }

            var normalV = AsVec3(normal);

            for (int k = 0; k < vertices.Count; ++k)
            {
                dataSource.Vertices.Add(new AldaLix.PNTCVert(AsVec3(vertices[k]), normalV, colour, AsVec2(textureCoordinates[k])));
            }
        }

        /// <summary>
        /// Same as the byte overload, with the RGBA bytes, width and height read from image.
        /// </summary>
        public override void CreateTexturedTriangles(WW.Drawing.IBitmap image, WW.Math.Vector3D normal, IList<Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<WW.Math.Vector4D> vertices)
        {
            if (ImportCancelled())
            {
                return;
            }

            var dataSource = DataForInternal(AldaLix.GeometryType.Triangles, vertices.Count, new ByteBuffer()
            {
                Payload = image.GetRgbaBytes(),
                PayloadOffset = image.Width,
                PayloadLength = image.Height
            });

            ushort baseIndex = (ushort)dataSource.Vertices.Count;

            for (int j = 0; j < triangleList.Count; ++j)
            {
                dataSource.Indices.Add((ushort)(triangleList[j].I0 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I1 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I2 + baseIndex));

                dataSource.Indices.Add((ushort)(triangleList[j].I2 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I1 + baseIndex));
                dataSource.Indices.Add((ushort)(triangleList[j].I0 + baseIndex));
            }

            var normalV = AsVec3(normal);

            for (int k = 0; k < vertices.Count; ++k)
            {
                dataSource.Vertices.Add(new AldaLix.PNTCVert(AsVec3(vertices[k]), normalV, colour, AsVec2(textureCoordinates[k])));
            }
        }

        /// <summary>
        /// Like CreateQuad but for one triangle: three front vertices with normal cross(v1−v0,
        /// v2−v0), then three back vertices with the opposite normal and reversed indices, six in
        /// all.
        /// </summary>
        public override void CreateTriangle(WW.Math.Vector4D vertex0, WW.Math.Vector4D vertex1, WW.Math.Vector4D vertex2, IList<bool> edgeVisibilityList)
        {
            if (ImportCancelled())
            {
                return;
            }

            var v0 = AsVec3(vertex0);
            var v1 = AsVec3(vertex1);
            var v2 = AsVec3(vertex2);

            var dataSource = DataFor(AldaLix.GeometryType.Triangles, 6);

            dataSource.Indices.Add((ushort)dataSource.Vertices.Count);
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 1));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));

            var n = (v1 - v0);
            n = n.NormalisedCopy;
            var normal = n.CrossProduct((v2 - v0).NormalisedCopy);
            var normalScaled = normal.NormalisedCopy;

            dataSource.Vertices.Add(new AldaLix.PNTCVert(v0, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v1, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v2, normalScaled, colour, AldaLix.Vector2.ZERO));

            // Read after the front three were added, so these indices (base+5, base+4, base+3)
            // point at the back copies.
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 2));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 1));
            dataSource.Indices.Add((ushort)(dataSource.Vertices.Count + 0));

            n = (v2 - v0);
            n = n.NormalisedCopy;
            normal = n.CrossProduct((v1 - v0).NormalisedCopy);
            normalScaled = normal.NormalisedCopy;

            dataSource.Vertices.Add(new AldaLix.PNTCVert(v0, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v1, normalScaled, colour, AldaLix.Vector2.ZERO));
            dataSource.Vertices.Add(new AldaLix.PNTCVert(v2, normalScaled, colour, AldaLix.Vector2.ZERO));
        }

        /// <summary>
        /// True when red, green and blue all equal val; alpha is ignored.
        /// </summary>
        private bool ColorAreEq(ArgbColor col, int val)
        {
            return col.R == val && col.G == val && col.B == val;
        }

        /// <summary>
        /// Sets the colour used by later vertices and buffer keys until the next call. Only exact
        /// black or white become grey; e.g. (255,255,255) turns into (128,128,128), but
        /// (255,255,254) is kept.
        /// </summary>
        public override void SetColor(ArgbColor color)
        {
            if (ColorAreEq(color, 0) || ColorAreEq(color, 255))
            {
                // DXF file has colours originating, incorrectly, as being black or white, which in 3D objects
                // is invisible, so convert to a grey.
                color = new ArgbColor(128, 128, 128);
            }
            colour.SetAsARGB(color.ArgbUInt32);
        }
    }
}

namespace App.ResourceLocations
{
    /// <summary>
    /// Base of the factories a CAD drawing is drawn into: keeps the import options, counts the
    /// objects drawn and reports the count through the progress reporter, and leaves the
    /// primitives to the subclass.
    /// </summary>
    abstract class GraphicsFactoryBase<T> : WW.Cad.Drawing.IGraphicsFactory
    {
        /// <summary>
        /// Optional; with null, counting goes on but nothing is reported.
        /// </summary>
        private readonly IProgressReporter progress;
        private readonly string statusFormat;
        private int objectCount;

        protected GraphicsFactoryBase(ImportOptions options, IProgressReporter progress, string statusFormat)
        {
            Options = options;
            this.progress = progress;
            this.statusFormat = statusFormat;
        }

        /// <summary>
        /// May be null; the builder checks it before each option it reads.
        /// </summary>
        public ImportOptions Options { get; }

        /// <summary>
        /// The number of objects the drawing is expected to hold (the counting pass's count); 0
        /// when not known.
        /// </summary>
        public int ProgressModTrigger { get; set; }

        public double ProgressAutoFailPercent { get; set; }

        /// <summary>
        /// The objects drawn so far.
        /// </summary>
        public int ObjectCount() => objectCount;

        /// <summary>
        /// Called as each object is drawn: counts it and reports the count, as a fraction of
        /// ProgressModTrigger when that is known, at each whole percent. The progress reporter
        /// offers no way to cancel, so the import is never cancelled.
        /// </summary>
        protected bool ImportCancelled()
        {
            objectCount++;
            // Reports every ProgressModTrigger / 100 objects, at least every 1. E.g. 2000 reports
            // at 20, 40 and so on, with fraction count/2000 capped at 1; 50 reports every object;
            // 0 or less reports every object with fraction 0.
            if (progress != null && (ProgressModTrigger <= 0 || objectCount % Math.Max(1, ProgressModTrigger / 100) == 0))
            {
                progress.OnProgress(string.Format(statusFormat, objectCount), ProgressModTrigger > 0 ? Math.Min(1.0, (double)objectCount / ProgressModTrigger) : 0.0);
            }
            return false;
        }

        /// <summary>
        /// Returns the container a primitive writes into, given how many more vertices it will add.
        /// </summary>
        protected abstract T DataFor(AldaLix.GeometryType type, int requiredCapacity);

        protected abstract void StartQuadStrip(T data, int index, IList<WW.Math.Vector4D> firstEdge, IList<WW.Math.Vector4D> secondEdge, WW.Math.Vector3D normal);

        protected abstract void AddQuadToStrip(T data, int index, IList<WW.Math.Vector4D> firstEdge, IList<WW.Math.Vector4D> secondEdge, WW.Math.Vector3D normal);

        public abstract void SetColor(ArgbColor color);

        public abstract void CreateSegment(WW.Math.Vector4D vertex0, WW.Math.Vector4D vertex1);

        public abstract void CreatePolyline(IList<WW.Math.Vector4D> vertices, bool closed);

        public abstract void CreateTriangle(WW.Math.Vector4D vertex0, WW.Math.Vector4D vertex1, WW.Math.Vector4D vertex2, IList<bool> edgeVisibility);

        public abstract void CreateQuad(IList<WW.Math.Vector4D> vertices, IList<bool> edgeVisibility);

        public abstract void CreateTexturedTriangles(byte[] rgbaData, int imageWidth, int imageHeight, WW.Math.Vector3D normal,
            IList<Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<WW.Math.Vector4D> vertices);

        public abstract void CreateTexturedTriangles(WW.Drawing.IBitmap image, WW.Math.Vector3D normal, IList<Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<WW.Math.Vector4D> vertices);
    }
}
