/*
 * Shares engine meshes for flat or boxed quads among many users, keyed by width, depth and height.
 * GetMesh finds or creates one SharedMeshInfo per distinct size and hands out a MeshHandle that
 * counts a reference on it. The first acquire asks the engine's mesh creator to build a mesh that
 * pulls its vertices from SharedMeshInfo.GetGeometryData. The last release disposes that mesh, but
 * the entry stays in the map, so a later acquire builds it again under a new name. Dispose tears
 * down every shared mesh whether or not handles are still alive.
 */
namespace AutoCompleteUi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AldaLix;
    using OgreBindingInterfaces;
    using App;
    using App.ChartHosting;

    internal class GeometryCache : IDisposable
    {
        private readonly SceneDisplay m_element;
        private readonly Dictionary<MeshKey, SharedMeshInfo> m_sourceMap = new Dictionary<MeshKey, SharedMeshInfo>();

        public GeometryCache(SceneDisplay element)
        {
            m_element = element;
        }

        public IMeshSource GetMesh(double x, double y, double h)
        {
            // Sizes are compared exactly, so dimensions that differ only by rounding get separate
            // meshes.
            var key = new MeshKey(x, y, h);
            SharedMeshInfo source = null;
            if (!m_sourceMap.TryGetValue(key, out source))
            {
                source = new SharedMeshInfo(key, m_element);
                m_sourceMap[key] = source;
            }

            // A new handle is returned on every call; each one adds a reference, so callers must
            // dispose every handle to let the mesh go.
            return new MeshHandle(source);
        }

        public void Dispose()
        {
            foreach (SharedMeshInfo source in m_sourceMap.Values)
            {
                source.Dispose();
            }

            m_sourceMap.Clear();
        }

        private struct MeshKey
        {
            private readonly double m_x;
            private readonly double m_y;
            private readonly double m_h;

            public MeshKey(double x, double y, double h)
            {
                m_x = x;
                m_y = y;
                m_h = h;
            }

            public readonly double Width
            {
                get
                {
                    return m_x;
                }
            }

            public readonly double Depth
            {
                get
                {
                    return m_y;
                }
            }

            public readonly double Height
            {
                get
                {
                    return m_h;
                }
            }

            public override int GetHashCode()
            {
                // Combines the three dimensions with the usual 17/23 scheme: 17 * 23 = 391, plus
                // the width hash, times 23, plus the depth hash, times 23, plus the height hash.
                // Equality falls back to the default field-by-field struct comparison.
                return (((unchecked(((17) * 23) + this.Width.GetHashCode())) * 23) + this.Depth.GetHashCode()) * 23 + this.Height.GetHashCode();
            }
        }

        private class SharedMeshInfo : App.IGeometrySource2, IDisposable
        {
            /// <summary>
            /// Shared across all caches, so mesh names stay distinct even when a key's mesh is
            /// rebuilt.
            /// </summary>
            private static int ms_nameIndex;
            private readonly MeshKey m_key;
            private readonly SceneDisplay m_element;
            private readonly GeometrySource m_geometrySource;
            private int m_refCount;
            private IOgreMeshInfo m_meshInfo;
            public SharedMeshInfo(MeshKey key, SceneDisplay element)
            {
                m_key = key;
                m_element = element;
                m_geometrySource = new GeometrySource(this);
            }

            public string ReadMeshName
            {
                get
                {
                    return m_meshInfo?.MeshName;
                }
            }

            /// <summary>
            /// Only the transition from zero to one reference creates the engine mesh; further
            /// acquires just count.
            /// </summary>
            public void Acquire()
            {
                m_refCount++;
                if (m_refCount == 1)
                {
                    var meshName = "StatusObject::MeshInfo::" + ms_nameIndex++.ToString();
                    m_meshInfo = m_element.GetEngine().GetMeshCreator().SetupStandardMesh(meshName, m_geometrySource);
                }
            }

            public bool Release()
            {
                // Clamped at zero so extra releases cannot push the count negative. The true
                // result means the mesh was freed, and it is returned on every release that leaves
                // the count at zero.
                m_refCount = Math.Max(0, m_refCount - 1);
                if (m_refCount <= 0)
                {
                    Cleanup();
                    return true;
                }
                return false;
            }

            private void Cleanup()
            {
                m_meshInfo?.Dispose();
                m_meshInfo = null;
            }

            public int NumberOfGeometry
            {
                get
                {
                    return 1;
                }
            }

            /// <summary>
            /// Returns the four corners of a rectangle centred on the origin in the y = 0 plane, in
            /// order (-x,-z), (-x,+z), (+x,+z), (+x,-z); the triangles below rely on this order.
            /// </summary>
            private List<Vector3> ComputeSurfaceVertices(double length, double width)
            {
                var x = length;
                var y = width;

                return new List<Vector3>()
                {
                    new Vector3(-x / 2, 0, -y / 2),
                    new Vector3(-x / 2,  0, y / 2),
                    new Vector3(x / 2,  0, y / 2),
                    new Vector3(x / 2,  0, -y / 2)
                };
            }

            /// <summary>
            /// With a height, the texture spans the longer horizontal side and the height; without
            /// one, it spans width by depth.
            /// </summary>
            protected double TextureWidth
            {
                get
                {
                    if (m_key.Height > 0)
                    {
                        return Math.Max(m_key.Width, m_key.Depth);
                    }
                    return m_key.Width;
                }
            }

            protected double TextureHeight
            {
                get
                {
                    if (m_key.Height > 0)
                    {
                        return m_key.Height;
                    }
                    return m_key.Depth;
                }
            }

            /// <summary>
            /// Maps a coordinate centred on zero to 0..1. Example for a flat 4 by 2 quad: corner
            /// (-2, -1) gives ((−2+2)/4, (−1+1)/2) = (0, 0), and corner (2, 1) gives (1, 1).
            /// </summary>
            private Vector2 CreateUV(double x, double y)
            {
                return new Vector2((x + this.TextureWidth / 2) / this.TextureWidth, (y + this.TextureHeight / 2) / this.TextureHeight);
            }

            /// <summary>
            /// The hard-coded triangle indices 0 to 19 assume both lists arrive empty. The output
            /// is one quad at y = Height, plus four side quads from y = 0 to Height when Height is
            /// positive. The filled lists carry the geometry, and GeometryData.Empty is returned.
            /// </summary>
            public GeometryData GetGeometryData(int geometryIndex, IList<PNTCVert> vertices, IList<ushort> triangles)
            {
                var color = ColourValue.White;
                var vertices2d = ComputeSurfaceVertices(m_key.Width, m_key.Depth);
                var offsetVector = new Vector3(0, m_key.Height, 0);
                var vertices3d = vertices2d.Select<Vector3, Vector3>(v => v + offsetVector).ToList();
                var invDir = new Vector2(0, 0);

                // The top face uses fixed corner UVs when the object has height and
                // position-derived UVs when it is flat.
                vertices.Add(new PNTCVert(vertices2d[0] + offsetVector, Vector3.UNIT_Y, color, m_key.Height > 0 ? new Vector2(0, 0) : CreateUV(vertices2d[0].x, vertices2d[0].z)));
                vertices.Add(new PNTCVert(vertices2d[1] + offsetVector, Vector3.UNIT_Y, color, m_key.Height > 0 ? new Vector2(0, 1) : CreateUV(vertices2d[1].x, vertices2d[1].z)));
                vertices.Add(new PNTCVert(vertices2d[2] + offsetVector, Vector3.UNIT_Y, color, m_key.Height > 0 ? new Vector2(1, 1) : CreateUV(vertices2d[2].x, vertices2d[2].z)));
                vertices.Add(new PNTCVert(vertices2d[3] + offsetVector, Vector3.UNIT_Y, color, m_key.Height > 0 ? new Vector2(1, 0) : CreateUV(vertices2d[3].x, vertices2d[3].z)));

                triangles.Add(0);
                triangles.Add(1);
                triangles.Add(2);

                triangles.Add(0);
                triangles.Add(2);
                triangles.Add(3);

                if (m_key.Height > 0)
                {
                    // Only the two side faces that run along the longer horizontal edge get real
                    // UVs; the shorter faces get (0,0). Example: W=4, D=2, H=1 sets swap, so the
                    // ±Z faces are textured. Vertex (-2, 0, 1) at H/2 maps to (0, 1).
                    var swap = m_key.Width > m_key.Depth;

                    // Side vertex v-coordinates use +H/2 for the base corners and -H/2 for the
                    // raised ones, which maps the base to v = 1 and the top edge to v = 0.
                    vertices.Add(new PNTCVert(vertices2d[0], Vector3.NEGATIVE_UNIT_X, color, swap ? invDir : CreateUV(vertices2d[0].z, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices2d[1], Vector3.NEGATIVE_UNIT_X, color, swap ? invDir : CreateUV(vertices2d[1].z, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[1], Vector3.NEGATIVE_UNIT_X, color, swap ? invDir : CreateUV(vertices3d[1].z, -m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[0], Vector3.NEGATIVE_UNIT_X, color, swap ? invDir : CreateUV(vertices3d[0].z, -m_key.Height / 2)));

                    triangles.Add(4);
                    triangles.Add(5);
                    triangles.Add(6);

                    triangles.Add(4);
                    triangles.Add(6);
                    triangles.Add(7);

                    vertices.Add(new PNTCVert(vertices2d[1], Vector3.UNIT_Z, color, !swap ? invDir : CreateUV(vertices2d[1].x, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices2d[2], Vector3.UNIT_Z, color, !swap ? invDir : CreateUV(vertices2d[2].x, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[2], Vector3.UNIT_Z, color, !swap ? invDir : CreateUV(vertices3d[2].x, -m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[1], Vector3.UNIT_Z, color, !swap ? invDir : CreateUV(vertices3d[1].x, -m_key.Height / 2)));

                    triangles.Add(8);
                    triangles.Add(9);
                    triangles.Add(10);

                    triangles.Add(8);
                    triangles.Add(10);
                    triangles.Add(11);

                    vertices.Add(new PNTCVert(vertices2d[2], Vector3.UNIT_X, color, swap ? invDir : CreateUV(-vertices2d[2].z, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices2d[3], Vector3.UNIT_X, color, swap ? invDir : CreateUV(-vertices2d[3].z, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[3], Vector3.UNIT_X, color, swap ? invDir : CreateUV(-vertices3d[3].z, -m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[2], Vector3.UNIT_X, color, swap ? invDir : CreateUV(-vertices3d[2].z, -m_key.Height / 2)));

                    triangles.Add(12);
                    triangles.Add(13);
                    triangles.Add(14);

                    triangles.Add(12);
                    triangles.Add(14);
                    triangles.Add(15);

                    vertices.Add(new PNTCVert(vertices2d[3], Vector3.NEGATIVE_UNIT_Z, color, !swap ? invDir : CreateUV(-vertices2d[3].x, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices2d[0], Vector3.NEGATIVE_UNIT_Z, color, !swap ? invDir : CreateUV(-vertices2d[0].x, m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[0], Vector3.NEGATIVE_UNIT_Z, color, !swap ? invDir : CreateUV(-vertices3d[0].x, -m_key.Height / 2)));
                    vertices.Add(new PNTCVert(vertices3d[3], Vector3.NEGATIVE_UNIT_Z, color, !swap ? invDir : CreateUV(-vertices3d[3].x, -m_key.Height / 2)));

                    triangles.Add(16);
                    triangles.Add(17);
                    triangles.Add(18);

                    triangles.Add(16);
                    triangles.Add(18);
                    triangles.Add(19);
                }

                return GeometryData.Empty;
            }

            /// <summary>
            /// Frees the engine mesh directly, regardless of the reference count.
            /// </summary>
            public void Dispose()
            {
                Cleanup();
            }
        }

        private class MeshHandle : IMeshSource, IDisposable
        {
            private readonly SharedMeshInfo m_source;

            public MeshHandle(SharedMeshInfo source)
            {
                m_source = source;
                m_source.Acquire();
            }

            public string MeshName
            {
                get
                {
                    return m_source.ReadMeshName;
                }
            }

            public void Dispose()
            {
                // The handle frees its reference only; the shared entry remains in the cache's
                // map.
                m_source.Release();
            }
        }
    }
}
